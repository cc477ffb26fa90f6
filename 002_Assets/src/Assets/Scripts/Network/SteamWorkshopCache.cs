/*
 * Keyed lookup over a dictionary: Get returns null for a missing key, while Add throws on a key
 * already present.
 */
using System.Collections.Generic;

public class TCache<TKey, TValue> where TValue : class
{
    private Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
    public TValue Get(TKey key)
    {
        if (values.TryGetValue(key, out TValue value))
        {
            return value;
        }
        return default;
    }

    public void Add(TKey key, TValue value)
    {
        values.Add(key, value);
    }

    public void Clear()
    {
        values.Clear();
    }
}
