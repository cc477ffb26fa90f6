// Helpers on arrays.
public static class ArrayExtensions
{
    // Same length and equal elements in the same order (two nulls are equal)
    public static bool AreEqual<T>(this T[] a, T[] b)
    {
        if (a == null || b == null) return a == null && b == null;
        if (a.Length != b.Length) return false;
        for (int i = 0; i < a.Length; i++)
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(a[i], b[i])) return false;
        return true;
    }

    // Shuffles the array in place (Fisher-Yates) and returns it
    public static T[] ShuffleArray<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = array[i];
            array[i] = array[j];
            array[j] = temp;
        }
        return array;
    }
}
