/*
 * Glyph that makes a unit of its own race's charge available again, or heals a unit of any other
 * race by a percentage of its maximum health.
 */
using System;

namespace Veltelix.BattleLogic
{
	public class ChargeGlyph : GlyphBase
	{
		public ChargeGlyph(UnitRace race)
			: base(race)
		{
		}

		protected override void OnActivate(IUnit target)
		{
			if (target.UnitData.Race == Race)
			{
				target.Charge = UnitChargeState.Available;
			}
			else
			{
				HealInfo healInfo = new HealInfo(null, target, AbilityType.Auto);
				// HealValue is a percent of MaxHealth: MaxHealth 250 and HealValue 20 give 250 /
				// 100 * 20 = 50.
				healInfo.Value = (int)Math.Round(target.MaxHealth / 100.0f * BattleSettings.Glyph.HealValue, 1);
				target.Heal(healInfo);
			}
		}
	}
}
