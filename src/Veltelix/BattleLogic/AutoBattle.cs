/*
 * Runs a battle between two heroes as a simulation, advancing a RoundSystem on a fresh
 * BattlefieldLogic and recording start and end events. The BattleViewContainer.Mock flag is set
 * during setup and run steps and restored afterwards, so code depending on that flag sees it set.
 * Callers construct the battle, call Run once, then call Update until IsDone or Breaked. Reset
 * rebuilds everything so Run can be called again. The static GetWinner overloads wrap this cycle
 * to decide an outcome in one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Veltelix.BattleLogic
{
    public class AutoBattle
    {
        private HeroLogic m_agressor = null;
        HeroLogic m_defender = null;
        private RoundSystem m_roundSystem = null;
        private static Random Random = new Random(DateTime.Now.Millisecond);
        private BattlefieldLogic m_battlefield = null;
        /// <summary>
        /// Events in order: one start event from Run, then an end event from Update or Break.
        /// </summary>
        private List<BattleEventArgs> m_eventsArgs = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public AutoBattle(HeroLogic agressorHero, HeroLogic defenderHero)
        {
            bool mock = BattleViewContainer.Mock;
            BattleViewContainer.Mock = true;

            m_agressor = agressorHero;
            m_defender = defenderHero;
            m_battlefield = new BattlefieldLogic();
            m_roundSystem = new RoundSystem(new GlyphGenerator(), null);
            m_roundSystem.AivsAi = true;
            m_eventsArgs = new List<BattleEventArgs>();
            // This static handler is overwritten by every constructed AutoBattle; the installed
            // handler does nothing.
            BattleCalculator.UnitEvent = OnUnitEvent;

            BattleViewContainer.Mock = mock;
        }

        public bool IsRun { get; private set; }
        public bool IsDone { get; private set; }
        public bool Breaked { get; private set; }
        public HeroLogic Agressor { get { return m_agressor; } }
        public HeroLogic Defender { get { return m_defender; } }
        public ReadOnlyCollection<BattleEventArgs> EventsArgs { get { return m_eventsArgs.AsReadOnly(); } }

        /// <summary>
        /// Plays a full battle in one call. The loop stops when the battle ends, is broken, or runs
        /// past one second of real time; a timeout breaks the battle and logs a warning. The
        /// aggressor wins only if the battle was not broken and it still has living units. Timeouts
        /// and every other outcome count for the defender.
        /// </summary>
        public static UnitSide GetWinner(HeroLogic agressorHero, HeroLogic defenderHero)
        {
            bool mock = BattleViewContainer.Mock;
            BattleViewContainer.Mock = true;

            AutoBattle auto = new AutoBattle(agressorHero, defenderHero);
            float timeout = UnityEngine.Time.realtimeSinceStartup;
            auto.Run();
            while (!auto.IsDone && !auto.Breaked)
            {
                auto.Update();
                if (UnityEngine.Time.realtimeSinceStartup - timeout > 1f)
                {
                    auto.Break();
                    UnityEngine.Debug.LogWarning("Battle Timeout");
                    break;
                }
            }

            BattleViewContainer.Mock = mock;

            if (!auto.Breaked && auto.Agressor.AliveUnits.Count > 0)
            {
                return UnitSide.Agressor;
            }
            else
            {
                return UnitSide.Defender;
            }
        }

        /// <summary>
        /// The aggressor faces each boss army in turn as a separate defender hero and must win
        /// every fight; the first loss returns Defender. Between fights the aggressor is rebuilt
        /// with MakeNew(true). With no armies the aggressor wins.
        /// </summary>
        public static UnitSide GetWinner(HeroLogic agressorHero, BossData boss)
        {
            bool mock = BattleViewContainer.Mock;
            BattleViewContainer.Mock = true;

            for (int i = 0; i < boss.Armies.Count; i++)
            {
                UnitLogic[] units = new UnitLogic[boss.Armies[i].Units.Count];

                bool isArmyWithBossUnit = boss.Armies[i].GetBossUnit() != null;
                for (int b = 0; b < units.Length; b++)
                {
                    var unit = boss.Armies[i].Units[b];
                    // Skipped slots stay null in the units array.
                    if (unit == null || unit.Id == -1 || unit.Data == null)
                    {
                        continue;
                    }
                    UnitVariation variation = UnitVariation.Common;
                    // Boss and Minion variations apply only in an army that contains a boss unit;
                    // other armies use Common.
                    if (isArmyWithBossUnit)
                    {
                        variation = unit.IsBossUnit ? UnitVariation.Boss : UnitVariation.Minion;
                    }
                    units[b] = new UnitLogic(unit.Id, unit.Level, variation);
                }

                HeroLogic defenderHero = new HeroLogic(boss.Name, UnitSide.Defender, 0, units);

                if (GetWinner(agressorHero, defenderHero) == UnitSide.Defender)
                {
                    BattleViewContainer.Mock = mock;
                    return UnitSide.Defender;
                }
                agressorHero = agressorHero.MakeNew(true);
            }

            BattleViewContainer.Mock = mock;
            return UnitSide.Agressor;
        }

        public AutoBattle MakeNew()
        {
            return new AutoBattle(m_agressor.MakeNew(false), m_defender.MakeNew(false));
        }

        /// <summary>
        /// Rebuilds the heroes, and disposes and recreates the battlefield and round system, so Run
        /// can be called again.
        /// </summary>
        public void Reset()
        {
            m_agressor = m_agressor.MakeNew(false);
            m_defender = m_defender.MakeNew(false);

            bool mock = BattleViewContainer.Mock;
            BattleViewContainer.Mock = true;

            m_battlefield.Dispose();
            m_battlefield = new BattlefieldLogic();
            m_roundSystem.Dispose();
            m_roundSystem = new RoundSystem(new GlyphGenerator(), null);
            m_roundSystem.AivsAi = true;
            m_eventsArgs.Clear();

            BattleViewContainer.Mock = mock;

            IsRun = false;
            IsDone = false;
            Breaked = false;
        }

        public void Run()
        {
            bool mock = BattleViewContainer.Mock;
            BattleViewContainer.Mock = true;

            // Run is allowed once per setup; Reset clears IsRun.
            if (IsRun)
            {
                throw new ArgumentException("Run battle failed");
            }

            // Both heroes are attached to the battlefield before the round system starts with
            // them.
            m_agressor.OnBattleStart(m_battlefield);
            m_defender.OnBattleStart(m_battlefield);
            m_roundSystem.Start(m_agressor, m_defender, m_battlefield);

            // The start event carries MakeNew(false) results of both heroes, taken at battle
            // start.
            m_eventsArgs.Add(new BattleStartEventArgs(null, m_agressor.MakeNew(false), m_defender.MakeNew(false)));

            BattleViewContainer.Mock = mock;

            IsRun = true;
            IsDone = false;
            Breaked = false;
        }

        public void Update()
        {
            if (IsRun == false)
            {
                return;
            }

            // Each call runs one round-system step, then checks whether either side is out of
            // living units.
            m_roundSystem.Update();

            if (m_agressor.HasAliveUnits == false || m_defender.HasAliveUnits == false)
            {
                m_eventsArgs.Add(new BattleEndEventArgs(null, m_agressor, m_defender));
                IsDone = true;
            }
        }

        public void Break()
        {
            // Breaking a battle that has not started or has already finished does nothing.
            if (IsRun && !IsDone)
            {
                m_eventsArgs.Add(new BattleEndEventArgs(null, m_agressor, m_defender));
                Breaked = true;
            }
        }

        /// <summary>
        /// Lists each non-null unit by name and state, for example "Agressor: Knight (Alive),
        /// Archer (Dead), " with a trailing separator.
        /// </summary>
        public string GetHeroInfoAsString(UnitSide side)
        {
            string info = string.Format("{0}: ", side);
            HeroLogic hero = side == UnitSide.Agressor ? m_agressor : m_defender;
            foreach (var unit in hero.AllUnits)
            {
                if (unit == null)
                {
                    continue;
                }
                info += string.Format("{0} ({1}), ", unit.UnitData.Name, unit.IsDead ? "Dead" : "Alive");
            }
            return info;
        }

        private void OnUnitEvent(object sender, UnitEventArgs args)
        {
        }
    }
}
