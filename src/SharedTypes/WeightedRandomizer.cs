using System.Collections.Generic;

namespace SharedTypes
{
    /// <summary>
    /// Picks one of the items it was given, each with a chance in proportion to its weight. Set
    /// on an item already held replaces its weight and name; items keep the order they were first
    /// set in. desc names the item in logs and takes no part in the pick.
    /// </summary>
    public class WeightedRandomizer<T>
    {
        private readonly List<KeyValuePair<T, float>> m_data = new List<KeyValuePair<T, float>>();
        private readonly List<string> m_names = new List<string>();

        public int Count
        {
            get { return m_data.Count; }
        }

        /// <summary>
        /// The items with their weights, in the order they were set.
        /// </summary>
        public IEnumerable<KeyValuePair<T, float>> Data
        {
            get { return m_data; }
        }

        public void Set(T stuff, float weight, string desc = "")
        {
            for (int i = 0; i < m_data.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(m_data[i].Key, stuff))
                {
                    m_data[i] = new KeyValuePair<T, float>(stuff, weight);
                    m_names[i] = desc;
                    return;
                }
            }
            m_data.Add(new KeyValuePair<T, float>(stuff, weight));
            m_names.Add(desc);
        }

        /// <summary>
        /// The desc the item was set with, for logs; null for an item not held.
        /// </summary>
        public string GetName(T stuff)
        {
            for (int i = 0; i < m_data.Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(m_data[i].Key, stuff))
                    return m_names[i];
            }
            return null;
        }

        /// <summary>
        /// Items of weight 0 or less are never picked; with no item of positive weight the
        /// default of T (null for a class) is returned.
        /// </summary>
        public T Next()
        {
            float total = 0f;
            foreach (var pair in m_data)
            {
                if (pair.Value > 0f)
                    total += pair.Value;
            }
            if (total <= 0f)
                return default(T);

            // The roll falls in [0, total): with weights 1 and 3, rolls below 1 pick the first item.
            float roll = (float)(RandomStatic.NextDouble() * total);
            T last = default(T);
            foreach (var pair in m_data)
            {
                if (pair.Value <= 0f)
                    continue;
                if (roll < pair.Value)
                    return pair.Key;
                roll -= pair.Value;
                last = pair.Key;
            }
            // Float rounding can leave the roll just past the last weight.
            return last;
        }
    }
}
