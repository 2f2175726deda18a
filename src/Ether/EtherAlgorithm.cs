using System.Collections.Generic;
using SharedTypes;

namespace Ether
{
    /// <summary>
    /// Helpers of the metagame's block logic.
    /// </summary>
    public static class EtherAlgorithm
    {
        /// <summary>
        /// Puts the items in a random order, each order as likely as any other.
        /// </summary>
        public static void Shuffle<T>(IList<T> items)
        {
            for (int i = items.Count - 1; i > 0; --i)
            {
                int k = RandomStatic.Next(i + 1);
                T v = items[k];
                items[k] = items[i];
                items[i] = v;
            }
        }
    }
}
