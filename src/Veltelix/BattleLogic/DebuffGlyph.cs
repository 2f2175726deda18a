/*
 * Glyph that, when activated on a unit, adds the debuff it was built with to that unit's status
 * manager; Type reports that debuff's type.
 */
using System;

namespace Veltelix.BattleLogic
{
	public class DebuffGlyph : GlyphBase
	{
		private IDebuff m_debuff;

		public DebuffGlyph(UnitRace race, IDebuff debuff)
			: base(race)
		{
			m_debuff = debuff;
		}

		public DebuffType Type
		{
			get
			{
				return m_debuff.Type;
			}
		}

		protected override void OnActivate(IUnit target)
		{
			target.StatusManager.Add(m_debuff);
		}
	}
}
