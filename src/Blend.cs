using System;
using System.Collections.Generic;

namespace MuchBetterEmotes;

/// <summary>
/// Holds one weight per input; a fade moves them linearly from their start values to the target.
/// </summary>
internal sealed class Blend
{
    private readonly float[] _start;
    private readonly float[] _weights;

    private float _time;
    private float _duration;

    public Blend(int count)
    {
        _start = new float[count];
        _weights = new float[count];
        // A new blend starts fully on the rest input at index 0.
        _weights[0] = 1f;
    }

    /// <summary>The input being blended towards.</summary>
    public int Target { get; private set; }

    /// <summary>True while a fade is under way.</summary>
    public bool Fading { get; private set; }

    /// <summary>The blend weight of each input.</summary>
    public IReadOnlyList<float> Weights { get => _weights; }

    /// <summary>The summed blend weight of the given inputs.</summary>
    public float Share(int[] inputs)
    {
        float share = 0f;
        for (int i = 0; i < inputs.Length; i++)
            share += _weights[inputs[i]];
        return share;
    }

    /// <summary>Fades the model towards one input over the given number of seconds.</summary>
    public void FadeTo(int input, float duration)
    {
        // Snapshots current weights so a fade begun mid-fade starts from where the model is.
        Array.Copy(_weights, _start, _weights.Length);
        Target = input;
        _time = 0f;
        _duration = duration;
        Fading = true;
    }

    /// <summary>Cuts straight to a single input with no fade.</summary>
    public void Snap(int input)
    {
        Array.Clear(_weights, 0, _weights.Length);
        // Rest keeps the same 0.001 floor as KeepFloor; snapping to input 0 leaves its weight at
        // 0.999.
        _weights[0] = Constants.Rig.Floor;
        _weights[input] = 0.999f;
        Target = input;
        Fading = false;
    }

    /// <summary>Moves the current fade forward by the given number of seconds.</summary>
    public void Update(float dt)
    {
        if (!Fading)
            return;

        _time += dt;
        // A zero duration gives an infinite or NaN ratio; Min treats infinity as 1, finishing in
        // one step.
        float progress = Math.Min(1f, _time / _duration);
        for (int i = 0; i < _weights.Length; i++)
            _weights[i] = (_start[i] * (1f - progress)) + (i == Target ? progress : 0f);

        if (Target != 0)
            KeepFloor();

        if (progress >= 1f)
            Fading = false;
    }

    // Keeps the rest input at a small floor, scaling the other inputs so the total stays the same.
    private void KeepFloor()
    {
        float rest = _weights[0];
        if (rest >= Constants.Rig.Floor)
            return;

        // Example: rest 0.0005 scales the others by 0.999 / 0.9995, so with rest raised to 0.001
        // the total stays 1.
        float rescale = 0.999f / (1f - rest);
        for (int i = 1; i < _weights.Length; i++)
            _weights[i] *= rescale;
        _weights[0] = Constants.Rig.Floor;
    }
}
