/*
 * Wraps an optional AnimPlayer component so that Unit can call it before one is attached or when
 * the prefab lacks it. Every call is guarded by HasComponent and becomes a no-op or returns a
 * default when the component is missing: Vector3.one scales, thickness 3, a null death effect,
 * HasAnim false and IsIdle true. HasComponent relies on Unity's null comparison, so a destroyed
 * component also counts as absent.
 */
using Veltelix.BattleLogic;
using UnityEngine;

namespace Veltelix.Battle
{
	public class UnitAnimPlayer
	{
		private AnimPlayer m_animPlayer;

		public bool HasComponent
		{
			get
			{
				return this.m_animPlayer != null && this.m_animPlayer.gameObject != null;
			}
		}

		public UnitAnim? PlayingAnim
		{
			get
			{
				UnitAnim? result;
				if (this.HasComponent)
				{
					result = this.m_animPlayer.PlayingUnitAnim;
				}
				else
				{
					result = null;
				}
				return result;
			}
		}

		public bool IsIdle
		{
			get
			{
				// No playing animation, including a missing component, counts as idle.
				return this.PlayingAnim == null || this.PlayingAnim.Value == UnitAnim.Idle;
			}
		}

		public bool IsDamage
		{
			get
			{
				return this.PlayingAnim != null && this.PlayingAnim.Value == UnitAnim.Damage;
			}
		}

		public Vector3 EffectScale
		{
			get
			{
				if (!this.HasComponent)
				{
					return Vector3.one;
				}
				// The single scale value from AnimPlayer is applied evenly on all three axes;
				// HealthBarScale does the same.
				return new Vector3(this.m_animPlayer.EffectScale, this.m_animPlayer.EffectScale, this.m_animPlayer.EffectScale);
			}
		}

		public Vector3 HealthBarScale
		{
			get
			{
				if (!this.HasComponent)
				{
					return Vector3.one;
				}
				return new Vector3(this.m_animPlayer.HealthBarScale, this.m_animPlayer.HealthBarScale, this.m_animPlayer.HealthBarScale);
			}
		}

		public float Thickness
		{
			get
			{
				if (!this.HasComponent)
				{
					return 3f;
				}
				return this.m_animPlayer.UnitThickness;
			}
		}

		public void SetComponent(AnimPlayer animPlayer)
		{
			this.m_animPlayer = animPlayer;
		}

		public UnitDeathEffect DeathEffect
		{
			get
			{
				if (!this.HasComponent)
				{
					return null;
				}
				return this.m_animPlayer.DeathEffect;
			}
		}

		public bool HasAnim(UnitAnim animation)
		{
			if (!this.HasComponent)
			{
				return false;
			}
			// The UnitAnim is first mapped to the AnimPlayer's own animation name, which is then
			// looked up on the component.
			AnimName animName = AnimPlayer.GetAnimNameByUnitState(animation);
			return this.m_animPlayer.HasAnim(animName);
		}

		public void UpdatePlayingAnim(UnitSide unitSide)
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.UpdatePlayingAnim(unitSide);
			}
		}

		public void Play(UnitAnim animation, int callbackId)
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.Play(animation, callbackId);
			}
		}

		public void Play(UnitAnim unitAnim, bool loop)
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.Play(unitAnim, loop);
			}
		}

		public void StopAnyDeathEffect()
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.StopAnyDeathEffect();
			}
		}

		public void SetVolume(float volume)
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.SetVolume(volume);
			}
		}

		public void SwitchToPhantom()
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.SwitchToPhantom();
			}
		}

		public void SwitchBackFromPhantom()
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.SwitchBackFromPhantom();
			}
		}

		public void SetPaused(bool paused)
		{
			if (this.HasComponent)
			{
				this.m_animPlayer.SetPaused(paused);
			}
		}
	}
}
