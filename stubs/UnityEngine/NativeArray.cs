// Stand-in for Unity.Collections.NativeArray<T> (Unity can't be had here): a typed view over a
// byte buffer, so Texture2D.GetPixelData can hand out the texture's real pixel bytes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections;

public enum Allocator
{
    Invalid,
    None,
    Temp,
    TempJob,
    Persistent,
}

public enum NativeArrayOptions
{
    UninitializedMemory,
    ClearMemory,
}

public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
{
    private byte[]? _bytes;
    private readonly int _length;

    public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
    {
        _bytes = new byte[length * Unsafe.SizeOf<T>()];
        _length = length;
    }

    public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
    {
        CopyFrom(array);
    }

    // A view over bytes owned elsewhere (a texture's pixels): writes go straight to them.
    internal NativeArray(byte[] bytes)
    {
        if (bytes.Length % Unsafe.SizeOf<T>() != 0)
        {
            throw new ArgumentException($"Type {typeof(T)} ({Unsafe.SizeOf<T>()} bytes) does not divide the data size {bytes.Length}.");
        }
        _bytes = bytes;
        _length = bytes.Length / Unsafe.SizeOf<T>();
    }

    private Span<T> Span => _bytes is null
        ? throw new ObjectDisposedException("The NativeArray has been deallocated.")
        : MemoryMarshal.Cast<byte, T>(_bytes.AsSpan());

    public int Length => _length;

    public bool IsCreated => _bytes is not null;

    public T this[int index]
    {
        get => Span[index];
        set => Span[index] = value;
    }

    public T[] ToArray() => Span.ToArray();

    public void CopyFrom(T[] array)
    {
        if (array.Length != _length)
        {
            throw new ArgumentException("source and destination length must be the same");
        }
        array.AsSpan().CopyTo(Span);
    }

    public void CopyTo(T[] array)
    {
        if (array.Length != _length)
        {
            throw new ArgumentException("source and destination length must be the same");
        }
        Span.CopyTo(array);
    }

    public void Dispose() => _bytes = null;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
