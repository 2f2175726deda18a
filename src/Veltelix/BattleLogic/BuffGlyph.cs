/*
 * Glyph that, when activated on a unit, adds the buff it was built with to that unit's status
 * manager.
 */
namespace Veltelix.BattleLogic
{
	public class BuffGlyph : GlyphBase
	{
		private IBuff m_buff;

		public BuffGlyph(UnitRace race, IBuff buff)
			: base(race)
		{
			m_buff = buff;
		}

		public BuffType Type
		{
			get
			{
				return m_buff.Type;
			}
		}

		protected override void OnActivate(IUnit target)
		{
			target.StatusManager.Add(m_buff);
		}
	}
}
