// Stand-in for the UI kit's BetterList<T>: a growable list whose backing array ("buffer") and
// item count ("size") are open to its users.
using System;

public class BetterList<T>
{
    /// <summary>The backing array; it is larger than size once items were added.</summary>
    public T[] buffer;

    /// <summary>The number of items in use at the front of buffer.</summary>
    public int size;

    public BetterList()
    {
        buffer = new T[0];
    }

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    public void Add(T item)
    {
        if (size == buffer.Length)
            Array.Resize(ref buffer, Math.Max(32, buffer.Length * 2));
        buffer[size++] = item;
    }

    /// <summary>Forgets the items and keeps the buffer for reuse.</summary>
    public void Clear()
    {
        size = 0;
    }
}
