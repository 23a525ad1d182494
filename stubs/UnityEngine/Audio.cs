// Stand-in for UnityEngine's AudioClip and AudioSource: settings are held, no sound is played.
namespace UnityEngine;

public sealed class AudioClip : Object
{
    public float length { get; internal set; }
}

public sealed class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;

    public void PlayDelayed(float delay)
    {
    }
}
