// Stand-in for UnityEngine's AudioClip and AudioSource: settings are held, no sound is played.
namespace UnityEngine;

public sealed class AudioClip : Object
{
    public float length { get; internal set; }
    public int frequency { get; internal set; } = 44100;
    public int channels { get; internal set; } = 1;
    public int samples { get; internal set; }
}

public sealed class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public float pitch { get; set; } = 1f;
    public bool loop { get; set; }
    public bool mute { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    public bool isPlaying => false;

    public void Play()
    {
    }

    public void PlayDelayed(float delay)
    {
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
    {
    }

    public void Stop()
    {
    }

    public void Pause()
    {
    }
}
