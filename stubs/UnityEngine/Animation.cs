// Stand-in for UnityEngine's AnimationClip and Animator (Unity can't be had here): a clip is a
// name and a length; an Animator keeps the parameters and layer weights set on it.
using System.Collections.Generic;

namespace UnityEngine;

public sealed class AnimationClip : Object
{
    public float length { get; internal set; } = 1f;

    public float frameRate { get; set; } = 60f;

    public bool isLooping { get; internal set; }
}

public sealed class Animator : Behaviour
{
    private readonly Dictionary<string, object> _parameters = new();
    private readonly Dictionary<int, float> _layerWeights = new();

    public float speed { get; set; } = 1f;

    public void SetBool(string name, bool value) => _parameters[name] = value;

    public bool GetBool(string name) => _parameters.TryGetValue(name, out object? v) && v is bool b && b;

    public void SetInteger(string name, int value) => _parameters[name] = value;

    public int GetInteger(string name) => _parameters.TryGetValue(name, out object? v) && v is int i ? i : 0;

    public void SetFloat(string name, float value) => _parameters[name] = value;

    public float GetFloat(string name) => _parameters.TryGetValue(name, out object? v) && v is float f ? f : 0f;

    public void SetTrigger(string name) => _parameters[name] = true;

    public void ResetTrigger(string name) => _parameters[name] = false;

    // Layer 0 is the base layer, always at full weight.
    public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;

    public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
}
