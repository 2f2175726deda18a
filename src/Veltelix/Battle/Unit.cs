/*
 * Connects a battle logic unit to its scene object and its presentation: the health bar, animation
 * player, combat text and behaviour component. The GameObject setter must run after construction
 * and before most other calls, because it wires the animation player, combat text, behaviour, skin
 * and status-condition handlers, and methods such as Show, Hide and Dispose rely on that.
 * SendEvent queues unit events and forwards them to the behaviour at once. ProcessEvents later
 * drains the queue and matches each event against the passive abilities, limiting uses, rolling
 * chance and calling OnUsePassiveAbility. Overridden logic hooks for damage, heal, bonuses, death
 * and resurrection update the health bar, combat text and animation, and raise the wounded and
 * death events.
 */
using Veltelix.BattleLogic;
using Veltelix.Effects;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Veltelix.Battle
{
	public class Unit : UnitLogic
	{
		public delegate void OnDeathHandler(Unit deadUnit, Unit attacker);

		public delegate void OnWoundedHandler(Unit unit);

		public delegate void OnProvocationHandler(Unit unit);

		public Unit.OnDeathHandler OnDeathEvent;

		public Unit.OnWoundedHandler OnWoundedEvent;

		public Unit.OnProvocationHandler OnProvocationEvent;

		/// <summary>
		/// ProcessEvent counts and tries a passive ability only when this is set; a true result
		/// shows the ability's name as combat text.
		/// </summary>
		public Func<Unit, PassiveAbility, IUnitEvent, bool> OnUsePassiveAbility;

		private UnitInstance m_instance;

		private UnitPos m_position;

		private GameObject m_gameObject;

		private UnitHealthBar m_healthBar;

		private UnitAnimPlayer m_animPlayer;

		/// <summary>
		/// This holds the last point the unit was turned toward. SetPosition resets it to zero, so
		/// any nonzero target turns the unit again.
		/// </summary>
		private Vector3 m_lookAtPos;

		/// <summary>
		/// Use counts are indexed like UnitInstance.PassiveAbilities and compared against
		/// TimesToUse.
		/// </summary>
		private int[] m_passiveAbilityUsages;

		private Queue<IUnitEvent> m_events;

		private bool m_paused;

		private UnitDeathEffect m_unitDeadEffect;

		private UnitCombatText m_combatText;

		private UnitBehaviour m_behaviour;

		private UnitConditionTrigger m_conditionTrigger;

		/// <summary>
		/// When this is false, UpdateLookAtPos changes neither the rotation nor m_lookAtPos.
		/// </summary>
		private bool m_canUpdateLookAtPos;

		public UnitInstance UnitInstance
		{
			get
			{
				return this.m_instance;
			}
		}

		public string Name
		{
			get
			{
				return base.UnitData.Name;
			}
		}

		public string Desc
		{
			get
			{
				return base.UnitData.Desc;
			}
		}

		public UnitPos Position
		{
			get
			{
				return this.m_position;
			}
		}

		public bool AbilityPlaying
		{
			get;
			set;
		}

		public UnitBehaviour Behaviour
		{
			get
			{
				return this.m_behaviour;
			}
		}

		public UnitCombatText CombatText
		{
			get
			{
				return this.m_combatText;
			}
		}

		public bool CanUpdateLookAtPos
		{
			get
			{
				return this.m_canUpdateLookAtPos;
			}
			set
			{
				this.m_canUpdateLookAtPos = value;
			}
		}

		public UnitAnimPlayer AnimPlayer
		{
			get
			{
				return this.m_animPlayer;
			}
		}

		public bool IsIdle
		{
			get
			{
				return this.m_animPlayer.IsIdle;
			}
		}

		public bool IsDamage
		{
			get
			{
				return this.m_animPlayer.IsDamage;
			}
		}

		public Vector3 EffectScale
		{
			get
			{
				return this.m_animPlayer.EffectScale;
			}
		}

		public Vector3 HealthBarScale
		{
			get
			{
				return this.m_animPlayer.HealthBarScale;
			}
		}

		public float Thickness
		{
			get
			{
				return this.m_animPlayer.Thickness;
			}
		}

		public Vector3 LookAtPosition
		{
			get
			{
				return this.m_lookAtPos;
			}
		}

		/// <summary>
		/// Before GameObject is assigned, this returns the origin and logs a warning.
		/// </summary>
		public Vector3 WorldPosition
		{
			get
			{
				if (this.GameObject == null)
				{
					Debug.LogWarning("Unit not instantiated");
					return Vector3.zero;
				}
				return this.GameObject.transform.position;
			}
		}

		public Quaternion WorldRotation
		{
			get
			{
				if (this.GameObject == null)
				{
					Debug.LogWarning("Unit not instantiated");
					return Quaternion.identity;
				}
				return this.GameObject.transform.rotation;
			}
		}

		public GameObject GameObject
		{
			get
			{
				return this.m_gameObject;
			}
			set
			{
				// Reassignment is only logged, and the rest of the setter runs for the new object.
				if (this.m_gameObject != null)
				{
					Debug.LogError("Unit already instantiated. Rewrite value (m_gameObject)");
				}
				this.m_gameObject = value;
				// AnimPlayer may be absent. UnitAnimPlayer then reports HasComponent false and
				// ignores calls, including the volume set below.
				this.m_animPlayer.SetComponent(this.m_gameObject.GetComponent<AnimPlayer>());
				if (!this.m_animPlayer.HasComponent)
				{
					Debug.LogWarning("Missing Component: AnimPlayer. Unit: " + base.UnitData.Prefab);
				}
				this.m_animPlayer.SetVolume(BattleSettings.GetEffectSoundVolume(base.Side));
				this.m_unitDeadEffect = this.m_gameObject.GetComponent<UnitDeathEffect>();
				this.m_combatText.SetComponent(this.m_gameObject.GetComponent<CombatTextSpawner>());
				if (!this.m_combatText.HasComponent)
				{
					Debug.LogWarning("Missing Component: CombatTextSpawner. Unit: " + base.UnitData.Prefab);
				}
				// A plain UnitBehaviour is added when none exists, so later code can use
				// m_behaviour without checking for null.
				this.m_behaviour = this.m_gameObject.GetComponent<UnitBehaviour>();
				if (this.m_behaviour == null)
				{
					this.m_behaviour = this.m_gameObject.AddComponent<UnitBehaviour>();
					Debug.LogWarning("Unit Behaviour missing: " + this.m_gameObject.name);
				}
				this.m_behaviour.Mode = UnitBehaviour.ModeType.Battle;
				this.m_behaviour.SetSkin(this.m_instance.UnitData.Skin);
				this.m_conditionTrigger = this.m_gameObject.GetComponent<UnitConditionTrigger>();
				// When the prefab has a trigger component, status added, updated and removed
				// notifications are routed to it.
				if (this.m_conditionTrigger != null)
				{
					base.StatusManager.Added += new UnitStatusManager.AddEventHandler(this.m_conditionTrigger.OnUnitConditionAdded);
					base.StatusManager.Updated += new UnitStatusManager.UpdateEventHandler(this.m_conditionTrigger.OnUnitConditionUpdated);
					base.StatusManager.Removed += new UnitStatusManager.RemoveEventHandler(this.m_conditionTrigger.OnUnitConditionRemoved);
				}
				UnitConditionTrigger.AttachTo(this, BattleSettings.UnitConditionTrigger);
				iTween.Init(this.m_gameObject);
			}
		}

		public UnitHealthBar HealthBar
		{
			get
			{
				return this.m_healthBar;
			}
		}

		public Unit(UnitInstance instance, UnitSide side, UnitPos position) : base(instance)
		{
			this.m_combatText = new UnitCombatText();
			this.m_canUpdateLookAtPos = true;
			this.m_healthBar = new UnitHealthBar();
			this.m_animPlayer = new UnitAnimPlayer();
			this.m_lookAtPos = Vector3.zero;
			this.m_events = new Queue<IUnitEvent>();
			// A missing UnitData is rejected here, before any other state is set from the
			// instance.
			if (instance.UnitData == null)
			{
				throw new ArgumentException("unitId = " + instance.UnitId);
			}
			base.SetSide(side);
			this.m_instance = instance;
			this.m_position = position;
			// The array is sized to the passive ability count so that ProcessEvent can index it in
			// step with the list.
			this.m_passiveAbilityUsages = new int[this.UnitInstance.PassiveAbilities.Count];
		}

		public void CreateGameObjects()
		{
			// Agressor maps to colour type 0, and any other side maps to 1.
			int colorType = ((base.Side != UnitSide.Agressor) ? 1 : 0);
			this.HealthBar.CreateGameObject(this.WorldPosition, this.HealthBarScale, (CellHP.HpColorType)colorType, this.MaxHealth);
		}

		public bool UseAutoAbility(int callbackId)
		{
			this.PlayAnim(this.AutoAbility.Animation, callbackId);
			GameObject effect = BattleEffect.Instantiate(this.AutoAbility.CasterEffect, this.WorldPosition, this.WorldRotation, this.EffectScale, BattleSettings.GetEffectSoundVolume(base.Side), "Default");
			if (effect != null)
			{
				this.m_behaviour.EffectAnchor.Add(effect, this.AutoAbility.CasterEffectAnchor, true, new Vector3?(this.LookAtPosition));
			}
			this.m_combatText.OnAutoAbility(this.AutoAbility.Name);
			return true;
		}

		public bool UseSpecialAbility(int callbackId)
		{
			this.PlayAnim(this.SpecialAbility.Animation, callbackId);
			GameObject effect = BattleEffect.Instantiate(this.SpecialAbility.CasterEffect, this.WorldPosition, this.WorldRotation, this.EffectScale, BattleSettings.GetEffectSoundVolume(base.Side), "Default");
			if (effect != null)
			{
				int localCallbackId = callbackId;
				// The id is copied into a local for the lambda. The caster effect is destroyed
				// once the unit is dead while AnimationCallbacks still contains this callback id.
				effect.GetComponent<EffectPlayOnce>().SetConditionToDestroy(() => this.IsDead && AnimationCallbacks.ContainsId(localCallbackId));
				this.m_behaviour.EffectAnchor.Add(effect, this.SpecialAbility.CasterEffectAnchor, true, new Vector3?(this.LookAtPosition));
			}
			// The ability name is not shown when IsWowTextEnabled is true for this unit.
			if (BattleSettings.CombatText.IsEnabled(CombatTextType.SpecialAbility) && !BattleSettings.CombatText.IsWowTextEnabled(this))
			{
				this.m_combatText.OnSpecialAbility(this.SpecialAbility.Name);
			}
			return true;
		}

		public void SetPosition(UnitPos position)
		{
			this.m_position = position;
			this.m_lookAtPos = Vector3.zero;
		}

		protected override void OnHealthBonusChanged(int delta)
		{
			base.OnHealthBonusChanged(delta);
			this.m_combatText.OnHealthBonus(delta);
		}

		protected override void OnAttackBonusChanged(int delta)
		{
			base.OnAttackBonusChanged(delta);
			this.m_combatText.OnAttackBonus(delta);
		}

		protected override void OnHeal(int value, HealInfo healInfo)
		{
			// A zero heal updates neither the health bar nor the text.
			if (value == 0)
			{
				return;
			}
			this.UpdateHealthBar();
			this.m_combatText.OnHeal(value, healInfo);
		}

		protected override void OnDamage(int damage, int absrobed, Damage damageInfo)
		{
			base.OnDamage(damage, absrobed, damageInfo);
			// OnWoundedEvent fires when this hit takes health from above half of MaxHealth to half
			// or below, treating Health + damage as the value before the hit. For example, with
			// MaxHealth 100, damage 20 and Health 40, the previous value is 60; 60 > 50 and 40 <=
			// 50, so the event fires, but a later hit starting from 40 does not. Integer division
			// rounds down, so MaxHealth 5 gives a threshold of 2.
			int halfHealth = base.MaxHealth / 2;
			int health = this.Health + damage;
			if (health > halfHealth && this.Health <= halfHealth && this.OnWoundedEvent != null)
			{
				this.OnWoundedEvent(this);
			}
			// The caster is passed as null when it is not a Unit.
			this.OnDamage(damage, absrobed, damageInfo.Caster as Unit, damageInfo);
		}

		protected override void OnDeath(int damage, int absorbed, Damage damageInfo)
		{
			base.OnDeath(damage, absorbed, damageInfo);
			int halfHealth = base.MaxHealth / 2;
			int health = this.Health + damage;
			// This is the same half-health check, so a killing blow that starts above half also
			// raises OnWoundedEvent before the death handling.
			if (health > halfHealth && this.Health <= halfHealth && this.OnWoundedEvent != null)
			{
				this.OnWoundedEvent(this);
			}
			this.OnDeath(damage, absorbed, damageInfo.Caster as Unit, damageInfo);
		}

		public void SendEvent(IUnitEvent unitEvent)
		{
			if (unitEvent == null)
			{
				return;
			}
			this.m_events.Enqueue(unitEvent);
			// The behaviour sees the event immediately, while passive abilities see it only when
			// ProcessEvents runs.
			if (this.m_behaviour != null)
			{
				this.m_behaviour.SendEvent(unitEvent);
			}
		}

		public void ProcessEvents()
		{
			if (this.m_events.Count == 0)
			{
				return;
			}
			// The loop runs until the queue is empty, so any event enqueued during processing is
			// handled in the same call.
			while (this.m_events.Count != 0)
			{
				IUnitEvent unitEvent = this.m_events.Dequeue();
				// Events reaching a dead unit are dropped, except a Death event with Param 3.
				bool flag = unitEvent.Type == UnitEventType.Death && unitEvent.Param == 3;
				if (!base.IsDead || flag)
				{
					this.ProcessEvent(unitEvent);
				}
			}
		}

		public void ProcessEvent(IUnitEvent unitEvent)
		{
			if (unitEvent == null)
			{
				return;
			}
			int count = this.UnitInstance.PassiveAbilities.Count;
			for (int i = 0; i < count; i++)
			{
				// The check is repeated for each ability, so if the unit dies partway through, the
				// remaining abilities are skipped, with the same Death/Param 3 exception.
				bool flag = unitEvent.Type == UnitEventType.Death && unitEvent.Param == 3;
				if (!base.IsDead || flag)
				{
					PassiveAbility passiveAbility = this.UnitInstance.PassiveAbilities[i];
					// Abilities without data are logged and skipped. Otherwise an ability is
					// eligible while TimesToUse is 0 or greater than its use count, and both its
					// event type and its parameter must match the event.
					if (passiveAbility.AbilityData == null)
					{
						UnityEngine.Debug.LogError(string.Concat(new object[]
						{
							"Unit ",
							this.UnitInstance.UnitData.Id,
							". Invalid Passive ability ",
							passiveAbility.Id
						}));
					}
					else if (passiveAbility.AbilityData.TimesToUse == 0 || passiveAbility.AbilityData.TimesToUse > this.m_passiveAbilityUsages[i])
					{
						if (passiveAbility.AbilityData.EventType == unitEvent.Type)
						{
							if (passiveAbility.AbilityData.EventParam == unitEvent.Param)
							{
								if (this.OnUsePassiveAbility != null)
								{
									// The use is counted before the chance roll, so a failed roll
									// or an empty target list still uses up one of TimesToUse;
									// with TimesToUse 1, a failed roll means the ability never
									// triggers.
									this.m_passiveAbilityUsages[i]++;
									this.TryUsePassiveAbility(passiveAbility, unitEvent);
								}
							}
						}
					}
				}
			}
		}

		private void TryUsePassiveAbility(PassiveAbility ability, IUnitEvent reason)
		{
			// The integer Random.Range excludes its upper bound, so roll is 1 to 100. A chance of
			// 30 passes on rolls 1 to 30, and a chance of 100 or more always passes.
			int roll = UnityEngine.Random.Range(1, 101);
			int chance = ability.GetChance();
			if (roll > chance)
			{
				return;
			}
			bool hasSelfAction = false;
			bool hasTargets = true;
			foreach (AbilityAction abilityAction in ability.AbilityData.Actions)
			{
				if (abilityAction.Side == ActionSide.Self)
				{
					hasSelfAction = true;
				}
			}
			// Only AutoAbility and SpecialAbility events carry targets. For any other event,
			// hasTargets stays true and the ability is tried without target checks.
			List<ICell> targets = null;
			if (reason.Type == UnitEventType.AutoAbility)
			{
				UnitEvent.AutoAbility autoAbility = (UnitEvent.AutoAbility)reason;
				targets = autoAbility.Targets;
			}
			if (reason.Type == UnitEventType.SpecialAbility)
			{
				UnitEvent.SpecialAbility specialAbility = (UnitEvent.SpecialAbility)reason;
				targets = specialAbility.Targets;
			}
			if (targets != null)
			{
				// Targets whose unit is dead are removed, and i-- keeps the index on the element
				// that shifted into the removed slot; empty cells are kept. The event's own list
				// is changed in place, and this unit's cell is appended when any action has Side
				// Self.
				for (int i = 0; i < targets.Count; i++)
				{
					if (!targets[i].IsEmpty)
					{
						if (targets[i].Unit.IsDead)
						{
							targets.RemoveAt(i--);
						}
					}
				}
				if (hasSelfAction)
				{
					targets.Add(base.Cell);
				}
				hasTargets = (targets.Count != 0);
			}
			// OnUsePassiveAbility is not checked for null here because ProcessEvent only calls
			// this method when it is set.
			if (hasTargets && this.OnUsePassiveAbility(this, ability, reason))
			{
				this.m_combatText.OnPassiveAbility(ability.AbilityData.Name);
			}
		}

		public void UpdateAnim()
		{
			// The model of a dead unit is hidden, with its effects left running, once no animation
			// plays on its skinned mesh. Once the health bar is visible and has stopped animating,
			// the bar, the shadow occluder and every renderer's shadows are turned off.
			if (base.IsDead)
			{
				if (!this.m_behaviour.IsAnimationPlayingOnSkinnedMesh())
				{
					this.Hide(false);
				}
				if (this.HealthBar.IsVisible && !this.HealthBar.IsAnimating)
				{
					this.HealthBar.Hide();
					OccludeShadow componentInChildren = this.GameObject.GetComponentInChildren<OccludeShadow>();
					if (componentInChildren != null)
					{
						componentInChildren.Hide();
					}
					Renderer[] componentsInChildren = this.GameObject.GetComponentsInChildren<Renderer>();
					foreach (Renderer renderer in componentsInChildren)
					{
						renderer.castShadows = false;
						renderer.receiveShadows = false;
					}
				}
			}
			else
			{
				this.m_animPlayer.UpdatePlayingAnim(base.Side);
			}
		}

		public void UpdateLookAtPos(Vector3 target, float time, AnimationCurve easeType)
		{
			if (this.GameObject == null)
			{
				return;
			}
			if (!this.m_canUpdateLookAtPos)
			{
				return;
			}
			// Only a changed target starts a new tween, so repeated calls with the same point do
			// not restart the rotation.
			if (this.m_lookAtPos != target)
			{
				this.m_lookAtPos = target;
				TgTween.LookAt(this.GameObject.transform, target, time, 0f, false, easeType, null, null, null);
			}
		}

		public bool HasAnim(UnitAnim animation)
		{
			return this.m_animPlayer.HasAnim(animation);
		}

		public void PlayAnim(UnitAnim animation)
		{
			this.PlayAnim(animation, -1);
		}

		private void PlayAnim(UnitAnim animation, int callbackId)
		{
			// Playing any animation other than Death or Damage on a dead unit is logged, but the
			// animation is still requested.
			if (base.IsDead && animation != UnitAnim.Death && animation != UnitAnim.Damage)
			{
				Debug.LogWarning(string.Format("PlayAnim '{0}' failed: Unit '{1}' is dead!", animation, this.Name));
			}
			this.m_animPlayer.Play(animation, callbackId);
		}

		/// <summary>
		/// Stops any death effect, makes the behaviour appear, loops Idle, and shows and refreshes
		/// the health bar.
		/// </summary>
		protected override void OnResurrection()
		{
			this.m_animPlayer.StopAnyDeathEffect();
			this.Behaviour.Appear(null, null, null);
			this.AnimPlayer.Play(UnitAnim.Idle, true);
			this.HealthBar.Show();
			this.UpdateHealthBar();
		}

		private void OnDamage(int totalDamage, int absorbed, Unit attacker, Damage damageInfo)
		{
			// Zero damage plays no damage animation, and the behaviour can also refuse the
			// interruption.
			if (totalDamage != 0 && this.Behaviour != null && this.Behaviour.CanInterruptPlayingAnimation)
			{
				this.PlayAnim(UnitAnim.Damage);
			}
			if (absorbed > 0)
			{
				this.m_combatText.OnAbsorb(absorbed);
			}
			this.UpdateHealthBar();
			this.m_combatText.OnDamage(totalDamage, damageInfo);
		}

		private void OnDeath(int totalDamage, int absorbed, Unit attacker, Damage damageInfo)
		{
			// A unit without a scene object shows nothing here and also raises no OnDeathEvent.
			if (this.GameObject == null)
			{
				return;
			}
			this.HealthBar.StopAnimation();
			this.HealthBar.SetHealth(0f);
			this.HealthBar.SetShield(0f, 0f);
			if (base.Cell.HasGlyph)
			{
				base.Cell.Glyph.View.HideEffect();
			}
			if (this.m_conditionTrigger != null)
			{
				this.m_conditionTrigger.OnUnitKilled(this, damageInfo);
			}
			if (absorbed > 0)
			{
				this.m_combatText.OnAbsorb(absorbed);
			}
			this.m_combatText.OnDeath(totalDamage, damageInfo);
			if (this.OnDeathEvent != null)
			{
				this.OnDeathEvent(this, attacker);
			}
			// With death animations turned off, the unit plays Damage and the death effect, if
			// there is one, plays the death.
			if (BattleSettings.PlayDeathEnabled)
			{
				this.PlayAnim(UnitAnim.Death);
			}
			else
			{
				this.PlayAnim(UnitAnim.Damage);
				if (this.m_animPlayer.DeathEffect != null)
				{
					this.m_animPlayer.DeathEffect.PlayDeath();
				}
			}
		}

		private void UpdateHealthBar()
		{
			// Health is sent as a fraction of MaxHealth, so 30 of 120 gives 0.25. The shield is
			// sent as the raw absorb amount together with the shield's MaxValue, or 0 when there
			// is no absorb shield.
			float maxHealth = (float)this.MaxHealth;
			int maxShield;
			if (base.StatusManager.AbsorbShield != null)
			{
				maxShield = base.StatusManager.AbsorbShield.MaxValue;
			}
			else
			{
				maxShield = 0;
			}
			float healthValue = (float)this.Health / maxHealth;
			float shieldValue = base.StatusManager.Absorb;
			this.HealthBar.SetHealthTimed(healthValue);
			this.HealthBar.SetShieldTimed(shieldValue, maxShield);
		}

		public void SetPaused(bool paused)
		{
			this.m_animPlayer.SetPaused(paused);
			// Effects attached through the behaviour's anchor are paused together with the
			// animation.
			if (this.m_behaviour != null)
			{
				this.m_behaviour.EffectAnchor.SetPause(paused);
			}
		}

		public void SetWorldPosition(Vector3 position)
		{
			this.m_gameObject.transform.position = position;
		}

		public void SetCombatTextEnabled(bool enabled)
		{
			this.m_combatText.Enabled = enabled;
		}

		public void Show()
		{
			this.m_behaviour.SetSkinnedMeshRenderersActive(true);
			this.m_behaviour.SetMeshRenderersActive(true);
			this.m_behaviour.SetParticleSystemsActive(true);
			this.m_behaviour.EffectAnchor.enabled = true;
			OccludeShadow componentInChildren = this.GameObject.GetComponentInChildren<OccludeShadow>();
			if (componentInChildren != null)
			{
				componentInChildren.Show();
			}
			if (this.HealthBar != null)
			{
				this.HealthBar.Show();
			}
		}

		/// <summary>
		/// Passing false keeps the effect anchor enabled; UpdateAnim does this for dead units so
		/// attached effects keep playing.
		/// </summary>
		public void Hide(bool hideEffects = true)
		{
			this.m_behaviour.SetSkinnedMeshRenderersActive(false);
			this.m_behaviour.SetMeshRenderersActive(false);
			this.m_behaviour.SetParticleSystemsActive(false);
			if (hideEffects)
			{
				this.m_behaviour.EffectAnchor.enabled = false;
			}
			if (this.GameObject != null)
			{
				OccludeShadow componentInChildren = this.GameObject.GetComponentInChildren<OccludeShadow>();
				if (componentInChildren != null)
				{
					componentInChildren.Hide();
				}
			}
			if (this.HealthBar != null)
			{
				this.HealthBar.Hide();
			}
		}

		/// <summary>
		/// With a character pool, the AnimQueue component is removed, the object is hidden and
		/// returned to the pool, and m_gameObject is cleared. Without a pool, the object is
		/// destroyed. Resetting Mode first requires the behaviour that the GameObject setter
		/// creates.
		/// </summary>
		public override void Dispose()
		{
			this.m_animPlayer.StopAnyDeathEffect();
			base.StatusManager.Dispose();
			this.m_behaviour.Mode = UnitBehaviour.ModeType.Default;
			if (this.GameObject != null)
			{
				if (EtherWorldCore.CharsPool != null)
				{
					AnimQueue component = this.GameObject.GetComponent<AnimQueue>();
					if (component != null)
					{
						UnityEngine.Object.Destroy(component);
					}
					this.Hide(true);
					EtherWorldCore.CharsPool.ReturnToPool(this.GameObject.gameObject);
					this.m_gameObject = null;
				}
				else
				{
					UnityEngine.Object.Destroy(this.GameObject.gameObject);
				}
			}
			this.HealthBar.DestroyGameObject();
		}
	}
}
