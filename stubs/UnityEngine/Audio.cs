// Stand-in for UnityEngine's AudioClip and AudioSource (Unity can't be had here). Nothing is heard:
// every PlayOneShot and Play is recorded in AudioSource.Played for the host to show.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class AudioClip : Object
{
    public float length { get; internal set; }

    public int frequency { get; internal set; } = 44100;

    public int channels { get; internal set; } = 1;

    public int samples => (int)(length * frequency);

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        => new() { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
}

// Host side (no Unity counterpart): one sound that was started.
public readonly record struct AudioPlay(AudioSource Source, AudioClip Clip, float Volume, int Frame);

public sealed class AudioSource : Behaviour
{
    private float _started = float.NegativeInfinity;

    // Host side: every sound played since the last Frames.Reset, oldest first.
    public static List<AudioPlay> Played { get; } = new();

    public AudioClip clip { get; set; }

    public float volume { get; set; } = 1f;

    public float pitch { get; set; } = 1f;

    public bool loop { get; set; }

    public bool isPlaying => clip is not null && (loop ? _started > float.NegativeInfinity : Time.time - _started < clip.length);

    public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

    public void PlayOneShot(AudioClip clip, float volumeScale)
    {
        if (clip is null)
        {
            Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            return;
        }
        Played.Add(new AudioPlay(this, clip, volume * volumeScale, Time.frameCount));
    }

    public void Play()
    {
        if (clip is not null)
        {
            _started = Time.time;
            Played.Add(new AudioPlay(this, clip, volume, Time.frameCount));
        }
    }

    public void Stop() => _started = float.NegativeInfinity;
}
