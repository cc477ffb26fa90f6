using System.Collections.Generic;

// A HashSet that several threads may use at once (every call takes a lock).
public class ConcurrentHashSet<T>
{
    private readonly HashSet<T> set = new HashSet<T>();

    public bool Add(T item)
    {
        lock (set) return set.Add(item);
    }

    public bool Contains(T item)
    {
        lock (set) return set.Contains(item);
    }

    public void Clear()
    {
        lock (set) set.Clear();
    }
}
