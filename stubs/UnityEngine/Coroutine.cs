// Stand-in for UnityEngine's coroutine types: Coroutine, YieldInstruction and the Wait* instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public sealed class WaitForFixedUpdate : YieldInstruction
{
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;

    public virtual void Reset()
    {
    }
}

// One running coroutine: a stack of enumerators (nested ones run to completion first) and what it waits on.
public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour owner;
    private readonly IEnumerator root;
    private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    private object waitingOn;
    private int yieldFrame;
    private EngineLoop.Phase yieldPhase;
    private float resumeAt;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        root = routine;
        stack.Push(routine);
    }

    internal bool WaitsOn(Coroutine other) => !done && waitingOn == other;

    internal void Stop() => done = true;

    internal bool Ready(EngineLoop.Phase phase)
    {
        bool later = Time.frameCount > yieldFrame;
        switch (waitingOn)
        {
            case WaitForFixedUpdate _:
                return phase == EngineLoop.Phase.AfterFixed && (later || yieldPhase == EngineLoop.Phase.FixedUpdate);
            case WaitForEndOfFrame _:
                return phase == EngineLoop.Phase.EndOfFrame && (later || yieldPhase != EngineLoop.Phase.EndOfFrame);
            case WaitForSeconds _:
                return phase == EngineLoop.Phase.Coroutines && later && Time.time + EngineLoop.TimeSlack >= resumeAt;
            case Coroutine other:
                return phase == EngineLoop.Phase.Coroutines && other.done;
            case CustomYieldInstruction custom:
                if (phase != EngineLoop.Phase.Coroutines || !later)
                    return false;
                try
                {
                    return !custom.keepWaiting;
                }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    done = true;
                    return false;
                }
            default:
                return phase == EngineLoop.Phase.Coroutines && later;
        }
    }

    internal void Advance()
    {
        while (!done)
        {
            if (stack.Count == 0)
            {
                done = true;
                EngineLoop.ResumeWaitersOf(this);
                return;
            }
            IEnumerator top = stack.Peek();
            bool moved;
            try
            {
                moved = top.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, owner);
                done = true;
                return;
            }
            if (!moved)
            {
                stack.Pop();
                continue;
            }
            object y = top.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction))
            {
                stack.Push(nested);
                continue;
            }
            waitingOn = y;
            yieldFrame = Time.frameCount;
            yieldPhase = EngineLoop.phase;
            if (y is WaitForSeconds w)
                resumeAt = Time.time + w.seconds;
            return;
        }
    }
}
