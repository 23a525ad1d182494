using System.Collections.Generic;
using UnityEngine;

namespace ElnoTix.Util
{
    // Sound effects by key. No clips ship with the plug-in, so a key with no clip plays nothing.
    internal static class Sfx
    {
        internal static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();
        private static GameObject host;

        internal static void Play(string key, float volume = 1f, float pitch = 1f, float delay = 0f)
        {
            if (!Clips.TryGetValue(key, out AudioClip clip) || clip == null) return;
            if (host == null)
            {
                host = new GameObject("GV_Sfx");
                Object.DontDestroyOnLoad(host);
            }
            // A source per sound, so each keeps its own pitch and delay; it goes once played.
            AudioSource source = host.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.PlayDelayed(delay);
            Object.Destroy(source, delay + clip.length / Mathf.Max(0.01f, pitch));
        }
    }
}
