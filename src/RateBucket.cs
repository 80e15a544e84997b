using System;
using System.Collections.Generic;

namespace MuchBetterEmotes;

// A token bucket: allows a burst of up to its size, then refills at a steady rate per second.
internal sealed class RateBucket
{
    private readonly int _size;
    private readonly float _rate;
    private float _tokens;
    private float _time;

    /// <summary>
    /// Starts full, so a new player gets the full burst right away.
    /// </summary>
    public RateBucket(int size, float rate)
    {
        _size = size;
        _rate = rate;
        _tokens = size;
    }

    /// <summary>
    /// Size and rate count only when the bucket is first made for an index; later calls reuse that
    /// bucket.
    /// </summary>
    public static bool TakeToken(Dictionary<int, RateBucket> buckets, int index, float now, int size, float rate)
    {
        if (!buckets.TryGetValue(index, out RateBucket bucket))
        {
            bucket = new RateBucket(size, rate);
            buckets[index] = bucket;
        }

        return bucket.Take(now);
    }

    public bool Take(float now)
    {
        // Refills for the elapsed time, capped at the size; a clock going backwards adds nothing.
        // For example, 8 tokens, 0.25 seconds at 20 per second gives min(128, 8 + 5) = 13.
        _tokens = Math.Min(_size, _tokens + Math.Max(0f, now - _time) * _rate);
        _time = now;
        if (_tokens < 1f)
        {
            return false;
        }

        _tokens--;
        return true;
    }
}
