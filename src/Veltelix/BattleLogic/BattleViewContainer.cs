/*
 * Factory that hands out view objects for battle logic: glyphs, cells, the battlefield, the round
 * system, and buff and debuff displays. A single static Mock flag, shared by every caller, chooses
 * between mock views and the Veltelix.Battle view controllers. Each call builds a new view, and
 * managers keep the one they got. Setting Mock therefore affects only views created afterwards; a
 * BuffManager built before the flag changes keeps its original view.
 */
using Veltelix.Battle;
using UnityEngine;

namespace Veltelix.BattleLogic
{
    public static class BattleViewContainer
    {
        /// <summary>
        /// Static and shared by all callers; it starts false, so real controllers are built unless
        /// a caller sets it.
        /// </summary>
        private static bool m_mock;

        public static bool Mock
        {
            get
            {
                return m_mock;
            }
            set
            {
                m_mock = value;
            }
        }

        public static IGlyphView GetGlyph(IGlyph glyph)
        {
            if (Mock == true)
            {
                return new GlyphViewMock();
            }

            // Real views receive the logic object they display.
            return new Battle.GlyphView(glyph);
        }

        public static ICellView GetCell(ICell cell)
        {
            if (Mock == true)
            {
                return new CellViewMock();
            }

            return new CellViewController(cell);
        }

        public static IBattlefieldView GetBattlefield(BattlefieldLogic battlefield)
        {
            if (Mock == true)
            {
                return new BattlefieldViewMock();
            }

            return new Battle.BattlefieldView(battlefield);
        }

        public static IRoundSystemView GetRoundSystem(IRoundSystem roundSystem)
        {
            if (Mock == true)
            {
                return new RoundSystemViewMock();
            }

            return new Battle.RoundSystemView(roundSystem); 
        }

        public static IBuffView GetBuff(IUnit owner)
        {
            if (Mock == true)
            {
                return new BuffViewMock();
            }

            // owner is passed with an "as" cast, so any IUnit other than Veltelix.Battle.Unit
            // reaches the controller as null.
            return new BuffViewController(owner as Veltelix.Battle.Unit); 
        }

        public static IDebuffView GetDebuff(IUnit owner)
        {
            if (Mock == true)
            {
                return new DebuffViewMock();
            }

            return new DebuffViewController(owner as Veltelix.Battle.Unit); 
        }
    }
}
