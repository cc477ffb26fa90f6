using System;

// A list over a plain array that hands out its items without checks; it grows only when made resizable.
public class FastList<T>
{
    private T[] items;
    private int count;
    private readonly bool resizable;

    public FastList(int capacity, bool resizable = true)
    {
        items = new T[Math.Max(1, capacity)];
        this.resizable = resizable;
    }

    public int Count => count;

    public T this[int index]
    {
        get { return items[index]; }
        set { items[index] = value; }
    }

    public void Add(T item)
    {
        if (count == items.Length)
        {
            if (!resizable) throw new InvalidOperationException("FastList is full (capacity " + items.Length + ")");
            Array.Resize(ref items, items.Length * 2);
        }
        items[count++] = item;
    }

    // Removes the item at index, keeping the order of the rest
    public void Remove(int index)
    {
        count--;
        Array.Copy(items, index + 1, items, index, count - index);
        items[count] = default(T);
    }

    public void Clear()
    {
        Array.Clear(items, 0, count);
        count = 0;
    }

    public T[] ToArray()
    {
        T[] result = new T[count];
        Array.Copy(items, result, count);
        return result;
    }
}
