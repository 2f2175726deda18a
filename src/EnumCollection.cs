/*
 * Provides a fixed-size map keyed by enum values, plus the helpers that make it work.
 * EnumCollection stores each value in an array slot at its key's position in the enum's sorted
 * value list. It records which slots are in use in one 64-bit mask, so a lookup is a binary search
 * plus a bit test. EnumExtensions supplies the sorted value lists and the comparers; its static
 * constructor registers comparers for a set of battle and grid enums. Any other key enum needs
 * SetComparer first, or Compare throws. It also adds flag helpers for int-backed enums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Veltelix.BattleLogic;

public class EnumCollection<TKey, TValue> where TKey : struct, IComparable, IFormattable, IConvertible
{
    /// <summary>
    /// Shared by every instance of the same closed generic type; filled on the first construction
    /// and reused after that.
    /// </summary>
    static private TKey[] EnumValues;
    static private IComparer<TKey> Comparer;
    /// <summary>
    /// Bounded by the 64 bits of m_keys, one bit per enum value.
    /// </summary>
    static private int MaxEnumSize = 64;

    /// <summary>
    /// Bit i is set when the key at EnumValues[i] is present; m_count tracks the number of set
    /// bits.
    /// </summary>
    private long m_keys;
    private TValue[] m_values;
    private int m_count;
    /// <summary>
    /// Slot expected to be read next: after reading index i it holds i + 1, wrapping to 0 past the
    /// last value.
    /// </summary>
    private int m_indexCache;

    private Enumerable<TKey> m_enumerableKeys;
    private Enumerable<TValue> m_enumerableValues;

    /// <summary>
    /// Throws ArgumentException when TKey is not an enum, has no values, or has more than 64.
    /// </summary>
    public EnumCollection()
    {
        if (!typeof(TKey).IsEnum)
        {
            throw new ArgumentException();
        }

        if (EnumValues == null)
        {
            EnumValues = EnumExtensions.GetSortedValues<TKey>();
        }

        if (EnumValues.Length == 0)
        {
            throw new ArgumentException(string.Format("Enum of type '{0}' is empty", typeof(TKey)));
        }
        if (EnumValues.Length > MaxEnumSize)
        {
            throw new ArgumentException(string.Format("Max Enum size = {0}", MaxEnumSize));
        }

        Comparer = EnumExtensions.GetComparer<TKey>();
        m_values = new TValue[EnumValues.Length];

        // Both wrappers are created once per instance and reused for every enumeration of Keys and
        // Values.
        m_enumerableKeys = new Enumerable<TKey>(new KeysEnumerator(this));
        m_enumerableValues = new Enumerable<TValue>(new ValuesEnumerator(this));

        Array.BinarySearch(EnumValues, default(TKey), Comparer);
    }

    public int Count
    {
        get { return m_count; }
    }

    public IEnumerable<TKey> Keys
    {
        get { return m_enumerableKeys; }
    }

    public IEnumerable<TValue> Values
    {
        get { return m_enumerableValues; }
    }

    public TValue this[TKey key]
    {
        get
        {
            // we try optimization with cached index and EnumValues array iteration for cached indexes
            var index = (m_keys & (1L << (m_indexCache % MaxEnumSize))) == 0 || Comparer.Compare(EnumValues[m_indexCache], key) != 0 ? GetIndexOf(key) : m_indexCache;
            // When the cached slot is occupied and holds this key, the binary search is skipped.
            // For example, in a three-value enum, reading index 2 sets the cache to 0, so a
            // following read of the first key needs no search. A defined but absent key throws
            // KeyNotFoundException, while an undefined key throws ArgumentException from
            // GetIndexOf.
            if ((m_keys & (1L << (index % MaxEnumSize))) == 0)
            {
                throw new KeyNotFoundException("The given key is not exist");
            }

            m_indexCache = index + 1;
            if (m_indexCache >= EnumValues.Length)
            {
                m_indexCache = 0;
            }

            return m_values[index];
        }
        set
        {
            // The setter checks the slot just read (the cache minus one, wrapping to the last
            // index), so a read followed by a write of the same key skips the search.
            var lastCacheIndex = m_indexCache - 1;
            if (lastCacheIndex < 0)
            {
                lastCacheIndex = EnumValues.Length - 1;
            }

            var index = (m_keys & (1L << (lastCacheIndex % MaxEnumSize))) == 0 || Comparer.Compare(EnumValues[lastCacheIndex], key) != 0 ? GetIndexOf(key) : lastCacheIndex;
            m_values[index] = value;
            // Writing a new key sets its bit and counts it; overwriting a present key leaves Count
            // unchanged.
            if ((m_keys & (1L << (index % MaxEnumSize))) == 0)
            {
                m_keys |= 1L << (index % MaxEnumSize);
                m_count++;
            }
        }
    }

    public void Add(TKey key, TValue value)
    {
        var index = GetIndexOf(key);
        // Unlike the indexer setter, Add refuses a key that is already present.
        if ((m_keys & (1L << (index % MaxEnumSize))) != 0)
        {
            throw new ArgumentException("An element with the same key already exists");
        }
        m_keys |= 1L << (index % MaxEnumSize);
        m_values[index] = value;
        m_count++;
    }

    public void Remove(TKey key)
    {
        var index = GetIndexOf(key);

        // Removing an absent key does nothing; otherwise the slot is reset to default so the array
        // no longer holds the old value.
        if ((m_keys & (1L << (index % MaxEnumSize))) == 0)
        {
            return;
        }
        m_keys &= ~(1L << (index % MaxEnumSize));
        m_values[index] = default(TValue);
        m_count--;
    }

    public void Clear()
    {
        // Resets every slot, not just occupied ones, then clears the mask in one step.
        for (int i = 0; i < m_values.Length; i++)
        {
            m_values[i] = default(TValue);
        }
        m_keys = 0;
        m_count = 0;
    }

    public bool ContainsKey(TKey key)
    {
        var index = GetIndexOf(key);
        return (m_keys & (1L << (index % MaxEnumSize))) != 0;
    }

    private int GetIndexOf(TKey key)
    {
        // Binary search needs EnumValues sorted in the order Comparer defines; the registered
        // comparers and List.Sort both order by underlying value.
        var index = Array.BinarySearch(EnumValues, key, Comparer);
        if (index < 0)
        {
            throw new ArgumentException(string.Format("The key {0} is not defined in the Enum type '{1}'.", key, typeof(TKey)));
        }
        return index;
    }

    private class KeysEnumerator : Enumerator<TKey>
    {
        public KeysEnumerator(EnumCollection<TKey, TValue> collection) : base(collection) { }
        /// <summary>
        /// m_position indexes EnumValues, so keys come out in sorted enum order.
        /// </summary>
        public override TKey Current { get { return EnumValues[m_position]; } }
    }

    private class ValuesEnumerator : Enumerator<TValue>
    {
        public ValuesEnumerator(EnumCollection<TKey, TValue> collection) : base(collection) { }
        public override TValue Current { get { return m_collection.m_values[m_position]; } }
    }

    private abstract class Enumerator<TEnumerator> : IEnumerator, IEnumerator<TEnumerator>
    {
        protected EnumCollection<TKey, TValue> m_collection;

        public Enumerator(EnumCollection<TKey, TValue> collection)
        {
            m_collection = collection;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public abstract TEnumerator Current { get; }

        protected int m_position = -1;
        /// <summary>
        /// Advances past the current slot, then skips unset bits until it reaches an occupied slot
        /// or the end; it returns false once the position reaches the array length.
        /// </summary>
        public bool MoveNext()
        {
            ++m_position;
            for (int i = m_position; i < EnumValues.Length; ++i)
            {
                if ((m_collection.m_keys & (1L << (i % MaxEnumSize))) != 0)
                {
                    break;
                }
                ++m_position;
            }

            return m_position < EnumValues.Length;
        }

        public void Reset()
        {
            m_position = -1;
        }

        public virtual void Dispose()
        {
        }
    }

    private class Enumerable<TEnumerable> : IEnumerable, IEnumerable<TEnumerable>
    {
        private Enumerator<TEnumerable> m_enumerator;
        public Enumerable(Enumerator<TEnumerable> enumerator)
        {
            m_enumerator = enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Each call resets and returns the same enumerator object, so two enumerations of one
        /// collection share one position.
        /// </summary>
        public IEnumerator<TEnumerable> GetEnumerator()
        {
            m_enumerator.Reset();
            return m_enumerator;
        }
    }
}

public static class EnumExtensions
{
    /// <summary>
    /// Holds one comparer per enum type in static fields; constructing an instance replaces both
    /// the stored instance and the stored function.
    /// </summary>
    private class Comparer<T> : IComparer<T>, IEqualityComparer<T> where T : struct, IComparable, IFormattable, IConvertible
    {
        static Comparer<T> m_instance;
        static Func<T, T, int> m_comparer;

        public Comparer(Func<T, T, int> comparer)
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException();
            }

            m_instance = this;
            m_comparer = comparer;
        }

        static Comparer()
        {
        }

        public static Comparer<T> Instance
        {
            get
            {
                if (m_instance == null)
                {
                    // With no registered function the instance still exists, but its Compare
                    // throws ArgumentException.
                    new Comparer<T>(null);
                }
                return m_instance;
            }
        }

        public int Compare(T x, T y)
        {
            if (m_comparer != null)
            {
                return m_comparer(x, y);
            }
            throw new ArgumentException(string.Format("Comparer for Enum of type '{0}' not exist", typeof(T)));
        }

        public bool Equals(T x, T y)
        {
            return Compare(x, y) == 0;
        }

        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }

    private class SortedValues<T> where T : struct, IComparable, IFormattable, IConvertible
    {
        static T[] m_values;
        public SortedValues()
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException();
            }

            // Rejects enums with two names for one value, since slot positions must map one-to-one
            // to values.
            var sortedItems = new List<T>();
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                if (sortedItems.Contains((T)value))
                {
                    throw new ArgumentException("Non-unique enum values");
                }
                sortedItems.Add((T)value);
            }

            sortedItems.Sort();

            m_values = sortedItems.ToArray();
        }

        static SortedValues()
        {
        }

        public static T[] Values
        {
            get
            {
                if (m_values == null)
                {
                    new SortedValues<T>();
                }

                // Returns a fresh copy on each call, so callers cannot change the cached order.
                var vals = new T[m_values.Length];
                for (int i = 0; i < m_values.Length; ++i)
                {
                    vals[i] = m_values[i];
                }

                return vals;
            }
        }
    }

    /// <summary>
    /// Runs before the first use of any EnumExtensions member and registers comparers and sorted
    /// lists for these enums.
    /// </summary>
    static EnumExtensions()
    {
        // Each lambda orders by underlying value: equal gives 0, smaller gives -1, larger gives 1.
        SetComparer<UnitSide>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<UnitPos>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<UnitParam>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<UnitCondition>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<ActionSide>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<ActionTarget>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<ActionType>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<WorldGridSharedTypes.OutlineBlockType>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
        SetComparer<WorldGridSharedTypes.GridItemType>((x, y) => x == y ? 0 : x <= y ? -1 : 1);
    }

    /// <summary>
    /// Calling this empty method is enough to make the static constructor run.
    /// </summary>
    static public void Init()
    {
    }

    /// <summary>
    /// Registers both the comparer and the sorted value list for T; a later call for the same T
    /// replaces the comparer.
    /// </summary>
    static public void SetComparer<T>(Func<T, T, int> comparer) where T : struct, IComparable, IFormattable, IConvertible
    {
        new Comparer<T>(comparer);
        new SortedValues<T>();
    }

    static public IComparer<T> GetComparer<T>() where T : struct, IComparable, IFormattable, IConvertible
    {
        return Comparer<T>.Instance;
    }

    static public IEqualityComparer<T> GetEqualityComparer<T>() where T : struct, IComparable, IFormattable, IConvertible
    {
        return Comparer<T>.Instance;
    }

    static public T[] GetSortedValues<T>() where T : struct, IComparable, IFormattable, IConvertible
    {
        return SortedValues<T>.Values;
    }

    /// <summary>
    /// Tests that every bit of value is set in type: 0b0110 with 0b0100 gives true, and with 0b1001
    /// gives false. Unboxing to int fails for enums not backed by int, and that returns false.
    /// </summary>
    static public bool Has<T>(this Enum type, T value)
    {
        try
        {
            return (((int)(object)type & (int)(object)value) == (int)(object)value);
        }
        catch
        {
            return false;
        }
    }

    static public bool Is<T>(this Enum type, T value)
    {
        try
        {
            // Compares the int values; an enum not backed by int returns false instead of
            // throwing.
            return (int)(object)type == (int)(object)value;
        }
        catch
        {
            return false;
        }
    }

    static public T Add<T>(this Enum type, T value)
    {
        try
        {
            // Sets the bits of value: 0b0010 | 0b0100 gives 0b0110, unboxed back to T; cast
            // failures are rethrown as ArgumentException.
            return (T)(object)(((int)(object)type | (int)(object)value));
        }
        catch (Exception ex)
        {
            throw new ArgumentException(
                string.Format(
                    "Could not append value from enumerated type '{0}'",
                    typeof(T).Name
                    ), ex);
        }
    }

    static public T Remove<T>(this Enum type, T value)
    {
        try
        {
            // Clears the bits of value: 0b0110 with 0b0100 gives 0b0010.
            return (T)(object)(((int)(object)type & ~(int)(object)value));
        }
        catch (Exception ex)
        {
            throw new ArgumentException(
                string.Format(
                    "Could not remove value from enumerated type '{0}'",
                    typeof(T).Name
                    ), ex);
        }
    }
}
