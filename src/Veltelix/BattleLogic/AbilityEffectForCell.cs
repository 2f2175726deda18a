/*
 * Records the glyph changes one ability cast makes to a single cell, as a list of races whose
 * glyphs are removed and a list of races whose glyph marks are added. AddAction reports whether it
 * recorded anything, and AbilityEffect keeps a new cell entry only when it did.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.BattleLogic
{
    public class AbilityEffectForCell
    {
        private IUnit m_caster;
        private ICell m_target;
        /// <summary>
        /// Every RaceFlag value, cached once so each AddGlyphMark call can test them against the
        /// action's flag.
        /// </summary>
        private readonly static RaceFlag[] s_raceFlags = (RaceFlag[])Enum.GetValues(typeof(RaceFlag));

        private List<UnitRace> m_removedGlyphs = new List<UnitRace>();
        private List<UnitRace> m_addedGlyphMarks = new List<UnitRace>();

        /// <summary>
        /// Scratch list reused across calls to avoid allocating; it is cleared at the start of each
        /// AddGlyphMark.
        /// </summary>
        private readonly List<UnitRace> localVar_unitRaces = new List<UnitRace>();
        public AbilityEffectForCell(IUnit caster, ICell target, AbilityType abilityType)
        {
            m_caster = caster;
            m_target = target;
        }

        public ICell Target { get { return m_target; } }
        public IList<UnitRace> RemovedGlyphs { get { return m_removedGlyphs; } }
        public IList<UnitRace> AddedGlyphMarks { get { return m_addedGlyphMarks; } }

        private readonly static Random s_random = new Random(DateTime.Now.Millisecond + 43);
        public bool AddAction(AbilityAction action, AbilityType abilityType, int abilityLevel)
        {
            switch (action.Type)
            {
                case ActionType.RemoveGlyph:
                    {
                        UnitRace removeRace = action.GetRace();
                        m_removedGlyphs.Add(removeRace);
                        return true;
                    }
                case ActionType.AddGlyphMark:
                    {
                        localVar_unitRaces.Clear();
                        RaceFlag flag = action.GetRaceFlag();
                        int i;
                        for (i = 0; i < s_raceFlags.Length; i++)
                        {
                            // Keeps only values whose bits are all set in the action's flag; with
                            // Chaot|Vital, Chaot and Vital pass and Kinet is skipped.
                            if((s_raceFlags[i] & flag) != s_raceFlags[i])
                                continue;

                            // Only these three values map to a race; any other value that passes
                            // adds nothing.
                            switch (s_raceFlags[i])
                            {
                                case RaceFlag.Chaot: localVar_unitRaces.Add(UnitRace.Chaot); break;
                                case RaceFlag.Kinet: localVar_unitRaces.Add(UnitRace.Kinet); break;
                                case RaceFlag.Vital: localVar_unitRaces.Add(UnitRace.Vital); break;
                            }
                        }

                        // With no matching race nothing is recorded, so a new entry is dropped by
                        // AbilityEffect.
                        if (localVar_unitRaces.Count == 0)
                            return false;

                        // Next excludes its upper bound, so with two candidates rnd is 0 or 1 and
                        // one mark is added.
                        int rnd = s_random.Next(0, localVar_unitRaces.Count);
                        m_addedGlyphMarks.Add(localVar_unitRaces[rnd]);
                        return true;
                    }
            }
            return false;
        }
    }
}
