/*
 * Array-backed binary min-heap in which the children of slot i are 2i + 1 and 2i + 2. Each item's
 * HeapIndex mirrors its slot, so Contains and RemoveAt need no search. Add sifts up. Removal moves
 * the last item into the gap and sifts it both ways, and a removed item's HeapIndex becomes −1.
 */
using System;

// An item a Heap can hold: it knows its place in the heap and compares by priority (smaller comes first).
public interface IHeapItem<T> : IComparable<T>
{
    int HeapIndex { get; set; }
}

// Binary min-heap with a fixed capacity, used as the open set of the path finding.
public class Heap<T> where T : class, IHeapItem<T>
{
    private T[] items;
    private int count;

    public Heap(int maxSize)
    {
        // The capacity is fixed; adding beyond it runs past the array.
        items = new T[maxSize];
    }

    public int Count => count;

    public void Add(T item)
    {
        item.HeapIndex = count;
        items[count++] = item;
        SortUp(item);
    }

    public T RemoveFirst()
    {
        T first = items[0];
        RemoveAt(0);
        return first;
    }

    public void RemoveAt(int index)
    {
        T removed = items[index];
        count--;
        // Removing the last slot needs no re-sorting.
        if (index < count)
        {
            T last = items[count];
            Place(last, index);
            // The moved item may be smaller than its new parent or larger than its children, so
            // both directions are tried.
            SortUp(last);
            SortDown(last);
        }
        items[count] = null;
        removed.HeapIndex = -1;
    }

    public bool Contains(T item)
    {
        int i = item.HeapIndex;
        // The slot check rejects a stale or foreign index that points at a different item.
        return i >= 0 && i < count && items[i] == item;
    }

    private void Place(T item, int index)
    {
        items[index] = item;
        item.HeapIndex = index;
    }

    private void SortUp(T item)
    {
        while (item.HeapIndex > 0)
        {
            int index = item.HeapIndex;
            T parent = items[(index - 1) / 2];
            // Ties stop the climb, so an equal item stays below the one already there.
            if (item.CompareTo(parent) >= 0) return;
            Place(parent, index);
            Place(item, (index - 1) / 2);
        }
    }

    private void SortDown(T item)
    {
        while (true)
        {
            int index = item.HeapIndex, child = index * 2 + 1;
            if (child >= count) return;
            // Picks the smaller child, so the parent ends up no larger than either child.
            if (child + 1 < count && items[child + 1].CompareTo(items[child]) < 0) child++;
            if (items[child].CompareTo(item) >= 0) return;
            Place(items[child], index);
            Place(item, child);
        }
    }
}
