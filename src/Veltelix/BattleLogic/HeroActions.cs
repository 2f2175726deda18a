/*
 * Builds the four hero turn actions, each a private ActionBase subclass reached only through
 * IHeroAction. ActionBase runs each action once: Execute starts it, IsRun stays true until OnDone,
 * and after that IsDone stays true and further Execute calls do nothing. The ability and swap
 * actions finish when the hero invokes their success or failure callback; SkipTurn finishes at
 * once.
 */
namespace Veltelix.BattleLogic
{
	public static class HeroActions
	{
		public static IHeroAction GetAutoAbility(IHero hero, UnitPos casterPos)
		{
			return new AutoAbilityAction(hero, casterPos);
		}

		public static IHeroAction GetSpecialAbility(IHero hero, UnitPos casterPos)
		{
			return new SpecialAbilityAction(hero, casterPos);
		}

		public static IHeroAction GetSwap(IHero hero, UnitPos currentUnitPos, UnitPos newUnitPos)
		{
			return new SwapAction(hero, currentUnitPos, newUnitPos);
		}

		public static IHeroAction GetSkipTurn(IHero hero)
		{
			return new SkipTurn(hero);
		}

		private abstract class ActionBase
		{
			protected IHero m_hero;

			protected bool m_isDone;
			protected bool m_isRun;

			public ActionBase(IHero hero)
			{
				m_hero = hero;
			}

			public bool IsRun
			{
				get { return m_isRun; }
			}

			public bool IsDone
			{
				get { return m_isDone; }
			}

			public void Execute()
			{
				// Both flags guard the call, so an Execute while running or after completion is
				// ignored. m_isRun is set before OnExecute, so a callback that fires synchronously
				// inside it still leaves the action done.
				if (m_isRun || m_isDone)
					return;

				m_isRun = true;

				OnExecute();
			}

			protected void OnDone()
			{
				m_isRun = false;
				m_isDone = true;
			}

			protected abstract void OnExecute();
		}

		private class AutoAbilityAction : ActionBase, IHeroAction
		{
			private UnitPos m_casterPos;

			public AutoAbilityAction(IHero hero, UnitPos casterPos)
				: base(hero)
			{
				m_casterPos = casterPos;
			}

			public HeroActionType ActionType
			{
				get { return HeroActionType.AutoAbility; }
			}

			protected override void OnExecute()
			{
				m_hero.UseAutoAbility(m_casterPos, OnSuccess, OnFail);
			}

			private void OnSuccess(AbilityResult abilityResult)
			{
				// The caster's auto-attack buffs and debuffs tick only if it survived. The finally
				// block notifies the hero and completes the action even when the caster is dead or
				// a tick throws.
				IUnit caster = abilityResult.Caster;
				try
				{
					if (caster.IsDead)
						return;

					caster.StatusManager.Tick(BuffTickType.AutoAttack);
					caster.StatusManager.Tick(DebuffTickType.AutoAttack);
				}
				finally
				{
					m_hero.OnAutoAbilityUsed(abilityResult);
					OnDone();
				}
			}

			private void OnFail(IUnit caster)
			{
				OnDone();
			}

			void IHeroAction.Execute()
			{
				// The explicit interface members forward to the base, so calls through IHeroAction
				// pass the same run-once guard.
				Execute();
			}

			bool IHeroAction.IsRun
			{
				get { return IsRun; }
			}

			bool IHeroAction.IsDone
			{
				get { return IsDone; }
			}
		}

		private class SpecialAbilityAction : ActionBase, IHeroAction
		{
			private UnitPos m_casterPos;

			public SpecialAbilityAction(IHero hero, UnitPos casterPos)
				: base(hero)
			{
				m_casterPos = casterPos;
			}

			public HeroActionType ActionType
			{
				get { return HeroActionType.SpecialAbility; }
			}

			protected override void OnExecute()
			{
				m_hero.UseSpecialAbility(m_casterPos, OnSuccess, OnFail);
			}

			private void OnSuccess(AbilityResult abilityResult)
			{
				// Unlike the auto ability, no status ticks happen here; the hero is only notified
				// before the action completes.
				m_hero.OnSpecialAbilityUsed(abilityResult);
				OnDone();
			}

			private void OnFail(IUnit caster)
			{
				OnDone();
			}

			void IHeroAction.Execute()
			{
				Execute();
			}

			bool IHeroAction.IsRun
			{
				get { return IsRun; }
			}

			bool IHeroAction.IsDone
			{
				get { return IsDone; }
			}
		}

		private class SwapAction : ActionBase, IHeroAction
		{
			private UnitPos m_currentUnitPos;

			private UnitPos m_newUnitPos;

			public SwapAction(IHero hero, UnitPos currentUnitPos, UnitPos newUnitPos)
				: base(hero)
			{
				m_currentUnitPos = currentUnitPos;
				m_newUnitPos = newUnitPos;
			}

			public HeroActionType ActionType
			{
				get { return HeroActionType.Swap; }
			}

			protected override void OnExecute()
			{
				m_hero.UseSwap(m_currentUnitPos, m_newUnitPos, OnSuccess, OnFail);
			}

			private void OnSuccess(IUnit unit)
			{
				// Success and failure both just complete the swap.
				OnDone();
			}

			private void OnFail(IUnit unit)
			{
				OnDone();
			}

			void IHeroAction.Execute()
			{
				Execute();
			}

			bool IHeroAction.IsRun
			{
				get { return IsRun; }
			}

			bool IHeroAction.IsDone
			{
				get { return IsDone; }
			}
		}

		private class SkipTurn : ActionBase, IHeroAction
		{
			public SkipTurn(IHero hero)
				: base(hero)
			{
			}

			public HeroActionType ActionType
			{
				get { return HeroActionType.SkipTurn; }
			}

			protected override void OnExecute()
			{
				// Skipping zeroes the hero's mana and completes at once, with no hero callback
				// involved.
				m_hero.Mana = 0;
				OnDone();
			}

			void IHeroAction.Execute()
			{
				Execute();
			}

			bool IHeroAction.IsRun
			{
				get { return IsRun; }
			}

			bool IHeroAction.IsDone
			{
				get { return IsDone; }
			}
		}
	}
}
