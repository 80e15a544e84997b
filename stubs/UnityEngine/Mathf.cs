// Stand-in for UnityEngine.Mathf.
using System;

namespace UnityEngine;

/// <summary>
/// Float and int helpers for clamping, interpolating with a clamped factor, stepping toward a
/// target, wrapping into a range and rounding, built on System.Math and MathF.
/// </summary>
public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public const float Rad2Deg = 180f / MathF.PI;

    public static float Abs(float f) => Math.Abs(f);

    public static int Abs(int value) => Math.Abs(value);

    public static float Min(float a, float b) => a < b ? a : b;

    public static int Min(int a, int b) => a < b ? a : b;

    public static float Max(float a, float b) => a > b ? a : b;

    public static int Max(int a, int b) => a > b ? a : b;

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

    public static float Clamp01(float value) => Clamp(value, 0f, 1f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

    public static float MoveTowards(float current, float target, float maxDelta)
        => Abs(target - current) <= maxDelta ? target : current + (target >= current ? maxDelta : -maxDelta);

    public static float Sin(float f) => MathF.Sin(f);

    public static float Cos(float f) => MathF.Cos(f);

    public static float Floor(float f) => MathF.Floor(f);

    // Unity rounds halves to even, as Math.Round does.

    public static int RoundToInt(float f) => (int)MathF.Round(f);

    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
}
