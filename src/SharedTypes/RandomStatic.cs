namespace SharedTypes
{
    /// <summary>
    /// One random source shared by the whole game, so that rolls made from many places draw from
    /// a single sequence.
    /// </summary>
    public static class RandomStatic
    {
        private static readonly System.Random s_random = new System.Random();

        /// <summary>
        /// A value in [0, maxValue).
        /// </summary>
        public static int Next(int maxValue)
        {
            return s_random.Next(maxValue);
        }

        /// <summary>
        /// A value in [minValue, maxValue).
        /// </summary>
        public static int Next(int minValue, int maxValue)
        {
            return s_random.Next(minValue, maxValue);
        }

        /// <summary>
        /// A value in [0, 1).
        /// </summary>
        public static double NextDouble()
        {
            return s_random.NextDouble();
        }
    }
}
