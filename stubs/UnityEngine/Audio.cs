// Stand-in for UnityEngine's AudioClip and AudioSource. Nothing is heard: every PlayOneShot is
// recorded in AudioSource.Played for the host to show.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class AudioClip : Object
{
    public float length { get; internal set; }
}

public sealed class AudioSource : Behaviour
{
    // Host side: every clip played, oldest first.
    public static List<AudioClip> Played { get; } = new();

    public void PlayOneShot(AudioClip clip) => Played.Add(clip);
}
