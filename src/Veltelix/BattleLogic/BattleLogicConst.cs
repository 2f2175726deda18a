/*
 * Holds bounds for unit stats and a shared System.Random with a 0 to 100 roll helper.
 */
using System;

namespace Veltelix.BattleLogic
{
    public static class BattleLogicConst
    {
        /// <summary>
        /// Seeded from the millisecond part of the current time, 0 to 999.
        /// </summary>
        public static Random Random = new Random(DateTime.Now.Millisecond);

        public static int MinMaxHealth
        {
            get { return 0; }
        }

        public static int MaxMaxHealth
        {
            get { return int.MaxValue; }
        }

        public static int MinAttack
        {
            get { return 1; }
        }

        public static int MaxAttack
        {
            get { return int.MaxValue; }
        }

        public static float MinNormalizedHealthForSuicide
        {
            get { return 0.5f; }
        }

        /// <summary>
        /// Next's upper bound is exclusive, so the results run from 0 to 100 inclusive.
        /// </summary>
        public static int GetRandomFrom0To100()
        {
            return Random.Next(0, 101);
        }
    }
}
