/*
 * Shared base for glyphs: it stores the race, fetches a view from BattleViewContainer at
 * construction, and lets Activate run a subclass effect only once. Activate skips dead units
 * without marking the glyph activated, so a later call on a living unit can still fire it. A
 * second activation only logs an error. Dispose releases the view.
 */
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.BattleLogic
{
	public abstract class GlyphBase : IGlyph
	{
		private bool m_activated;

		private UnitRace m_race = UnitRace.NoRace;
		private IGlyphView m_view;

		public GlyphBase(UnitRace race)
		{
			m_race = race;

			m_view = BattleViewContainer.GetGlyph(this);
		}

		public bool Activated
		{
			get
			{
				return m_activated;
			}
		}

		public UnitRace Race
		{
			get
			{
				return m_race;
			}
		}

		public IGlyphView View
		{
			get
			{
				return m_view;
			}
		}

		public void Activate(IUnit unit)
		{
			if (Activated)
			{
				Debug.LogError(string.Format("Glyph of type '{0}' already activated", GetType()));
				return;
			}

			if (!unit.IsDead)
			{
				OnActivate(unit);
				m_view.OnActivate(unit);
				m_activated = true;
			}
		}

		public void Dispose()
		{
			if (m_view != null)
			{
				m_view.Dispose();
				m_view = null;
			}
		}

		protected abstract void OnActivate(IUnit unit);
	}
}
