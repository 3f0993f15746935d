// Stand-in for Il2CppInterop's array wrappers: a managed array behind the same surface.
using System.Collections;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public class Il2CppArrayBase<T> : IEnumerable<T>
{
    private readonly T[] _items;

    /// <summary>
    /// Keeps the caller's managed array, where Il2CppInterop's arrays live in native memory.
    /// </summary>
    public Il2CppArrayBase(T[] items) => _items = items;

    public int Length => _items.Length;
    public T this[int index] => _items[index];

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public sealed class Il2CppStructArray<T> : Il2CppArrayBase<T> where T : unmanaged
{
    public Il2CppStructArray(T[] items) : base(items)
    {
    }
}
