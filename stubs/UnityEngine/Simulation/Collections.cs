// Stand-in for Unity's Unity.Collections (NativeArray, Allocator): a NativeArray backed by a managed array.
using System;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;

        public NativeArray(int length, Allocator allocator) { items = new T[length]; }

        public int Length => items != null ? items.Length : 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
    }
}
