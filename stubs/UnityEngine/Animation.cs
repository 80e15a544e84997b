// Stand-in for UnityEngine's AnimationClip and Animator: a clip is a
// name and a length; an Animator only has a speed.

namespace UnityEngine;

public sealed class AnimationClip : Object
{
    public float length { get; internal set; } = 1f;

    public bool isLooping { get; internal set; }
}

public sealed class Animator : Behaviour
{
    public float speed { get; set; } = 1f;
}
