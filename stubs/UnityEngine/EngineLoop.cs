// Host-side stand-in for Unity's player loop: advances frames and runs messages, coroutines and deferred destroys.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public static class EngineLoop
{
    internal enum Phase
    {
        Idle,
        FixedUpdate,
        AfterFixed,
        Update,
        Coroutines,
        LateUpdate,
        EndOfFrame,
        Destroy
    }

    private sealed class PendingDestroy
    {
        public Object target;
        public float due;
    }

    // Float clocks are compared with this much slack so that e.g. 50 steps of 0.02 reach 1 second.
    internal const float TimeSlack = 1e-4f;

    internal static Phase phase;
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
    private static double time;
    private static double unscaledTime;

    public static float FrameTime { get; private set; } = 0.02f;

    // Raised once per frame after LateUpdate; hosts feed input here. Reset clears the handlers.
    public static event Action OnFrame;

    public static void Reset(int seed = 1, float frameTime = 0.02f)
    {
        phase = Phase.Destroy;
        foreach (GameObject go in objects.ToArray())
            if (go.transform.parent == null)
                go.DestroyNow();
        foreach (GameObject go in objects.ToArray())
            go.DestroyNow();
        objects.Clear();
        behaviours.Clear();
        coroutines.Clear();
        destroys.Clear();
        OnFrame = null;
        phase = Phase.Idle;
        FrameTime = frameTime;
        time = 0;
        unscaledTime = 0;
        Time.time = 0f;
        Time.deltaTime = 0f;
        Time.fixedTime = 0f;
        Time.fixedDeltaTime = frameTime;
        Time.unscaledTime = 0f;
        Time.unscaledDeltaTime = 0f;
        Time.realtimeSinceStartup = 0f;
        Time.timeSinceLevelLoad = 0f;
        Time.timeScale = 1f;
        Time.frameCount = 0;
        Random.InitState(seed);
    }

    public static void Step()
    {
        Time.frameCount++;
        unscaledTime += FrameTime;
        time += FrameTime * Time.timeScale;
        Time.unscaledDeltaTime = FrameTime;
        Time.unscaledTime = (float)unscaledTime;
        // Real time here follows the simulated unscaled clock, unlike Unity, where
        // realtimeSinceStartup reads the wall clock.
        Time.realtimeSinceStartup = (float)unscaledTime;
        Time.deltaTime = FrameTime * Time.timeScale;
        Time.time = (float)time;
        Time.timeSinceLevelLoad = (float)time;
        Time.fixedDeltaTime = FrameTime;
        Time.fixedTime = (float)time;
        behaviours.RemoveAll(b => b.destroyed);

        StartPass();
        // FixedUpdate runs exactly once per frame, with fixedDeltaTime equal to the frame time.
        // Unity instead runs it zero or more times a frame, as many fixed timesteps as fit the
        // elapsed time.
        if (Time.timeScale > 0f)
        {
            float dt = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            Pass(Phase.FixedUpdate, m => m.FixedUpdate);
            Time.deltaTime = dt;
            RunCoroutines(Phase.AfterFixed);
        }
        StartPass();
        Pass(Phase.Update, m => m.Update);
        RunCoroutines(Phase.Coroutines);
        Pass(Phase.LateUpdate, m => m.LateUpdate);
        phase = Phase.Idle;
        OnFrame?.Invoke();
        RunCoroutines(Phase.EndOfFrame);
        RunDestroys();
        phase = Phase.Idle;
    }

    public static void RunFrames(int n)
    {
        for (int i = 0; i < n; i++)
            Step();
    }

    // Steps whole frames until the given (unscaled) time has passed.
    public static void Run(float seconds)
    {
        RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));
    }

    internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

    internal static void ScheduleDestroy(Object target, float delay)
    {
        destroys.Add(new PendingDestroy { target = target, due = Time.time + Math.Max(0f, delay) });
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
    {
        if (routine == null)
        {
            Debug.LogError("Coroutine couldn't be started: the routine is null.");
            return null;
        }
        if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(owner, routine);
        coroutines.Add(c);
        c.Advance();
        return c;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
        foreach (Coroutine c in coroutines)
            if (c.owner == owner)
                c.done = true;
    }

    // A coroutine waiting on one that just finished resumes in the same frame, as in Unity.
    internal static void ResumeWaitersOf(Coroutine finished)
    {
        foreach (Coroutine c in coroutines.ToArray())
            if (c.WaitsOn(finished) && !c.owner.destroyed)
                c.Advance();
    }

    private static void StartPass()
    {
        foreach (MonoBehaviour mb in behaviours.ToArray())
            if (!mb.started && mb.awoken && mb.isActiveAndEnabled)
                Lifecycle.Begin(mb);
    }

    private static void Pass(Phase p, Func<Messages, MethodInfo> pick)
    {
        phase = p;
        foreach (MonoBehaviour mb in behaviours.ToArray())
        {
            if (!mb.started || !mb.isActiveAndEnabled)
                continue;
            MethodInfo m = pick(Messages.For(mb.GetType()));
            if (m != null)
                Lifecycle.Call(mb, m);
        }
    }

    private static void RunCoroutines(Phase p)
    {
        phase = p;
        foreach (Coroutine c in coroutines.ToArray())
        {
            if (c.done)
                continue;
            if (c.owner.destroyed)
                c.done = true;
            else if (c.Ready(p))
                c.Advance();
        }
        coroutines.RemoveAll(c => c.done);
    }

    private static void RunDestroys()
    {
        phase = Phase.Destroy;
        for (int guard = 0; guard < 64; guard++)
        {
            List<PendingDestroy> due = destroys.FindAll(d => Time.time + TimeSlack >= d.due);
            if (due.Count == 0)
                break;
            destroys.RemoveAll(due.Contains);
            foreach (PendingDestroy d in due)
                if (!d.target.destroyed)
                    d.target.DestroyNow();
        }
    }
}
