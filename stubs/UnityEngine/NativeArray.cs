// Stand-in for Unity.Collections.NativeArray<T>: a copy of the data it was made from.
namespace Unity.Collections;

public struct NativeArray<T> where T : struct
{
    private readonly T[] _items;

    internal NativeArray(T[] items)
    {
        _items = items;
    }

    public T[] ToArray() => (T[])_items.Clone();
}
