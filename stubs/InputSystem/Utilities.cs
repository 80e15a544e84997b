// Stand-in for Unity Input System's ReadOnlyArray<T>: a read-only view of a list.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities;

public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
{
    private readonly IReadOnlyList<TValue> m_List;

    /// <summary>
    /// Takes any read-only list and keeps a reference to it without copying, whereas Unity's
    /// constructors take an array, optionally with a start index and a length.
    /// </summary>
    public ReadOnlyArray(IReadOnlyList<TValue> list)
    {
        m_List = list;
    }

    public int Count => m_List?.Count ?? 0;

    public TValue this[int index] => m_List != null ? m_List[index] : throw new System.IndexOutOfRangeException();

    public IEnumerator<TValue> GetEnumerator()
    {
        for (int i = 0; i < Count; i++)
        {
            yield return m_List[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
