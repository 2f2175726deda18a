/*
 * Decides whether an AI side should swap two of its units and which swap to make. SelectOption
 * takes candidates from the public GetOptions sorted by descending DeltaScore, picks at random
 * among those tied for the best score, and returns that option only if a second roll falls below
 * its UseChance. The public GetOptions proposes moving a living, unstunned unit onto a same-side
 * cell that holds a glyph of its race. The private overload scores every swap between three ally
 * slots against three enemy slots with GetPositionValue. Both overloads fill the shared list
 * localVar_options and return a copy of it.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    public class SwapAi
    {
        /// <summary>
        /// One candidate swap between two positions with the side's score before and after it; only
        /// their difference is used for sorting and for the chance.
        /// </summary>
        public class Option
        {
            /// <summary>
            /// Orders options by ascending DeltaScore; both GetOptions overloads reverse the sorted
            /// list to put the best first.
            /// </summary>
            public readonly static IComparer<Option> DeltaScoreComparer = new DelataScoreIComparer();

            public Option(UnitPos unitPos1, UnitPos unitPos2, int currentScore, int scoreAfterSwap)
            {
                UnitPos1 = unitPos1;
                UnitPos2 = unitPos2;
                CurrentScore = currentScore;
                ScoreAfterSwap = scoreAfterSwap;
            }

            public UnitPos UnitPos1 { get; private set; }
            public UnitPos UnitPos2 { get; private set; }
            public int CurrentScore { get; private set; }
            public int ScoreAfterSwap { get; private set; }
            public int DeltaScore { get { return ScoreAfterSwap - CurrentScore; } }
            public bool IsPositive { get { return (ScoreAfterSwap - CurrentScore) > 0; } }
            /// <summary>
            /// A delta of zero or less gives 0, and since SelectOption's roll is never negative,
            /// such an option is never returned.
            /// </summary>
            public int UseChance { get { return DeltaScore > 0 ? BattleSettings.Ai.SwapChance1 : 0; } }

            private class DelataScoreIComparer : IComparer<Option>
            {
                public int Compare(Option x, Option y)
                {
                    if ((x == null) || (y == null))
                        return -1;
                    return x.DeltaScore.CompareTo(y.DeltaScore);
                }
            }
        }

        /// <summary>
        /// Shared by both GetOptions overloads and cleared at the start of each; 9 is only the
        /// initial capacity.
        /// </summary>
        private readonly List<Option> localVar_options = new List<Option>(9);

        private const int Left = 0;
        private const int Center = 1;
        private const int Right = 2;

        /// <summary>
        /// 3x3 table for the private GetOptions: the row is the ally now at left, center or right,
        /// and the column is the value that ally would have standing at left, center or right.
        /// </summary>
        private readonly int[][] localVar_positionValuePerUnit = new[] { new int[3], new int[3], new int[3] };
        /// <summary>
        /// Glyph cell for each position of the side, indexed by the position's integer value; a
        /// null slot means no glyph there.
        /// </summary>
        private readonly ICell[] localVar_cellsWithGlyphs = new ICell[3];
        private static readonly Random s_random = new Random(DateTime.Now.Millisecond);
        public Option SelectOption(UnitSide side, IList<ICell> allCells)
        {
            Option[] options = GetOptions(side, allCells);
            if (options.Length == 0)
            {
                return null;
            }

            // Выбор случайного варианта
            int bestScore = options[0].DeltaScore;
            int i = 0, j, n;
            // Options are sorted best first, so this loop stops at the first option scoring lower
            // than options[0] and n ends as the count of options tied for the best; deltas 1,1,1
            // give n = 3 and rnd in 0..2, while deltas 2,1 give n = 1 and rnd = 0.
            for (n = 1; n < options.Length; n++)
            {
                var last = options[n];
                if (last.DeltaScore != bestScore)
                {
                    break;
                }
            }
            int count = n;
            j = count - 1;

            int rnd = s_random.Next(i, j + 1);

            var rndOption = options[rnd];

            // Cмотрим шанс перестановки
            int chance = s_random.Next(0, 101);
            // The roll is 0..100 inclusive, so an option with UseChance 40 is returned for rolls 0
            // to 39, 40 of 101 outcomes; otherwise no swap is made.
            if (rndOption.UseChance > chance)
            {
                return rndOption;
            }

            return null;
        }
        public Option[] GetOptions(UnitSide side, IList<ICell> allCells)
        {

            int i;
            // Clears slots left from the previous call so a position with no glyph this time is
            // not taken for one.
            for (i = 0; i < localVar_cellsWithGlyphs.Length; i++)
            {
                localVar_cellsWithGlyphs[i] = null;
            }

            // Расматриваем только варианты замены юнитов на глифы
            localVar_options.Clear();

            // Заполняем массив ячеек с глифами
            foreach (var cell in allCells)
            {
                if ((cell.Side != side) || !cell.HasGlyph)
                    continue;

                // The position becomes an index into the three-slot array, so it must be 0, 1 or
                // 2; a later cell with the same position replaces an earlier one.
                localVar_cellsWithGlyphs[(int)cell.Position] = cell;
            }

            foreach (var unitCell in allCells)
            {
                if (unitCell.Side != side)
                    continue;

                // Нас интересуют только юниты
                if (unitCell.IsEmpty || unitCell.Unit.IsDead || unitCell.Unit.HasCondition(UnitCondition.Stun))
                    continue;

                UnitRace race = unitCell.Unit.UnitData.Race;

                // Если есть глиф такой же расы уже нет необходиимости менять юнита на глиф
                if (unitCell.HasGlyph && (unitCell.Glyph.Race == race))
                    continue;

                // For each glyph cell of the side, a glyph already matched by the unit standing on
                // it is left alone, and a glyph of this unit's race yields a swap from the unit's
                // position to the glyph's position.
                for (i = 0; i < localVar_cellsWithGlyphs.Length; i++)
                {
                    // Расматриваем только возможные варианты
                    if (localVar_cellsWithGlyphs[i] == null)
                        continue;

                    ICell glyphCell = localVar_cellsWithGlyphs[i];

                    // Если в ячейке есть юнит и если это юнит той же расы - пропускаем
                    if (!glyphCell.IsEmpty && (glyphCell.Unit.UnitData.Race == glyphCell.Glyph.Race))
                        continue;

                    // Если глиф такой же расы как и юнита, добавляем вариант
                    if (glyphCell.Glyph.Race == race)
                        localVar_options.Add(new Option(unitCell.Position, (UnitPos)i, 0, 1));
                }
            }

            // если есть хоть один вариант с перестановкой - сортируем по убыванию
            if (localVar_options.Count != 0)
            {
                // Sort gives ascending order and Reverse makes it descending, which SelectOption
                // needs to find the best run at the front. Options here are all built with scores
                // 0 and 1, so every one has DeltaScore 1, they all tie, and SelectOption picks
                // among all of them uniformly.
                localVar_options.Sort(Option.DeltaScoreComparer);
                localVar_options.Reverse();
            }

            // ToArray copies, so the returned array keeps its contents when the next call clears
            // localVar_options.
            return localVar_options.ToArray();
        }
        /// <summary>
        /// Each ally present adds two options, one swapping it with each other position; the
        /// current score sums the two allies' values where they stand, and the after score sums
        /// them at each other's positions. An absent ally keeps a zero row, so a swap into an empty
        /// slot counts only the moved ally. When both allies of a pair are present their swap
        /// appears twice, once from each side, with equal scores.
        /// </summary>
        private Option[] GetOptions(UnitElement?[] allies, UnitElement?[] enemies)
        {
            localVar_options.Clear();

            // Rows of absent allies are not rewritten below, so the reset keeps values from the
            // previous call out of them.
            foreach (var array in localVar_positionValuePerUnit)
                for (int i = 0; i < array.Length; i++)
                    array[i] = 0;

            // Both arrays must hold exactly three slots, one per position; otherwise an
            // ArgumentException is thrown.
            if ((allies.Length != enemies.Length) || (allies.Length != 3))
                throw new ArgumentException();

            int[] a = localVar_positionValuePerUnit[0]; //allies[0]
            int[] b = localVar_positionValuePerUnit[1]; //allies[1]
            int[] c = localVar_positionValuePerUnit[2]; //allies[2]

            if (allies[0] != null)
            {
                UnitElement element = allies[0].Value;
                a[0] = GetPositionValue(UnitPos.Left, element, enemies);
                a[1] = GetPositionValue(UnitPos.Center, element, enemies);
                a[2] = GetPositionValue(UnitPos.Right, element, enemies);
            }
            if (allies[1] != null)
            {
                UnitElement element = allies[1].Value;
                b[0] = GetPositionValue(UnitPos.Left, element, enemies);
                b[1] = GetPositionValue(UnitPos.Center, element, enemies);
                b[2] = GetPositionValue(UnitPos.Right, element, enemies);
            }
            if (allies[2] != null)
            {
                UnitElement element = allies[2].Value;
                c[0] = GetPositionValue(UnitPos.Left, element, enemies);
                c[1] = GetPositionValue(UnitPos.Center, element, enemies);
                c[2] = GetPositionValue(UnitPos.Right, element, enemies);
            }

            if (allies[0] != null)
            {
                // With a[0] = -1, a[1] = 1, b[0] = 1 and b[1] = 0, the current score is -1 + 0 =
                // -1 and the score after the swap is 1 + 1 = 2, so DeltaScore is 3.
                Option left2Center = new Option(UnitPos.Left, UnitPos.Center, a[0] + b[1], a[1] + b[0]);
                localVar_options.Add(left2Center);

                Option left2Right = new Option(UnitPos.Left, UnitPos.Right, a[0] + c[2], a[2] + c[0]);
                localVar_options.Add(left2Right);
            }
            if (allies[1] != null)
            {
                Option center2Left = new Option(UnitPos.Center, UnitPos.Left, b[1] + a[0], b[0] + a[1]);
                localVar_options.Add(center2Left);

                Option center2Right = new Option(UnitPos.Center, UnitPos.Right, b[1] + c[2], b[2] + c[1]);
                localVar_options.Add(center2Right);
            }
            if (allies[2] != null)
            {
                Option right2Center = new Option(UnitPos.Right, UnitPos.Center, c[2] + b[1], c[1] + b[2]);
                localVar_options.Add(right2Center);

                Option right2Left = new Option(UnitPos.Right, UnitPos.Left, c[2] + a[0], c[0] + a[2]);
                localVar_options.Add(right2Left);
            }

            if (localVar_options.Count != 0)
            {
                localVar_options.Sort(Option.DeltaScoreComparer);
                localVar_options.Reverse();
            }

            return localVar_options.ToArray();
        }
        /// <summary>
        /// Scores an element at a position against the enemy in the same slot, falling back to the
        /// other slots in order: Left checks 0, 1, 2, Center checks 1, 0, 2 and Right checks 2, 1,
        /// 0. Returns 0 when all three enemy slots are empty, and throws ArgumentException unless
        /// there are exactly three.
        /// </summary>
        public static int GetPositionValue(UnitPos position, UnitElement unit, UnitElement?[] enemies)
        {
            if (enemies.Length != 3)
                throw new ArgumentException();

            if (position == UnitPos.Left)
            {
                if (enemies[0] != null)
                    return UnitElementTable.CompareElements(unit, enemies[0].Value);
                if (enemies[1] != null)
                    return UnitElementTable.CompareElements(unit, enemies[1].Value);
                if (enemies[2] != null)
                    return UnitElementTable.CompareElements(unit, enemies[2].Value);
            }

            if (position == UnitPos.Center)
            {
                if (enemies[1] != null)
                    return UnitElementTable.CompareElements(unit, enemies[1].Value);
                if (enemies[0] != null)
                    return UnitElementTable.CompareElements(unit, enemies[0].Value);
                if (enemies[2] != null)
                    return UnitElementTable.CompareElements(unit, enemies[2].Value);
            }

            if (position == UnitPos.Right)
            {
                if (enemies[2] != null)
                    return UnitElementTable.CompareElements(unit, enemies[2].Value);
                if (enemies[1] != null)
                    return UnitElementTable.CompareElements(unit, enemies[1].Value);
                if (enemies[0] != null)
                    return UnitElementTable.CompareElements(unit, enemies[0].Value);
            }

            return 0;
        }
    }
}
