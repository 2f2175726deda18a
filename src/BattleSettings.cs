/*
 * Holds battle tuning values and asset references in one ScriptableObject asset and exposes them
 * through static getters. Each getter goes through the private Instance property: it calls
 * DataLoader.Run(false) while no asset has registered itself, then returns whatever m_instance
 * holds, which stays null if no BattleSettings has been enabled. OnEnable registers the asset and
 * sets the flag that stops further DataLoader.Run calls. Related values are grouped into nested
 * [Serializable] classes. Several of these map enum values to prefabs or effects, log an error and
 * return null for unhandled values. IsOverkill and GetEffectSoundVolume derive small values from
 * the stored settings.
 */
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Veltelix.Effects;
using System;
using System.Collections.Generic;
using static TgTween;
using UnityEngine;

/// <summary>
/// Battle configuration asset. Code reads it through the static properties below rather than
/// holding a reference to the asset.
/// </summary>
public class BattleSettings : ScriptableObject {
	/// <summary>
	/// Each group starts with its field initializer values, so a newly created asset has these
	/// defaults before it is edited.
	/// </summary>
	[SerializeField] private HeroAbilitySettings m_heroAbilitySettings = new HeroAbilitySettings();
	[SerializeField] private AbilityPredictionSettings m_abilityPredictionSettings = new AbilityPredictionSettings();
	[SerializeField] private ManaSettings m_manaSettings = new ManaSettings();
	[SerializeField] private AiSettings m_aiSettings = new AiSettings();
	[SerializeField] private TimersSettings m_timersSettings = new TimersSettings();
	[SerializeField] private SoundSettings m_soundSettings = new SoundSettings();
	[SerializeField] private ConditionSettings m_conditionSettings = new ConditionSettings();
	[SerializeField] private EtherStormSettings m_etherStormSettings = new EtherStormSettings();
	[SerializeField] private CombatTextSettings m_combatText = new CombatTextSettings();
	[SerializeField] private HealthBarSettings m_healthBar = new HealthBarSettings();
	[SerializeField] private GlyphSettings m_glyph = new GlyphSettings();
	[SerializeField] private SwapSettings m_swap = new SwapSettings();
	[SerializeField] private HitSettings m_hitEffect = new HitSettings();
	[SerializeField] private DissolveSettings m_dissolve = new DissolveSettings();

	/// <summary>
	/// Paired with m_lookAtTargetEaseType and exposed as LookAtTargetTime and LookAtTargetEaseType.
	/// </summary>
	[SerializeField]
	private float m_lookAtTargetTime = 0.4f;

	/// <summary>
	/// EaseType comes from the static import of TgTween and supplies an AnimationCurve value.
	/// </summary>
	[SerializeField]
	private AnimationCurve m_lookAtTargetEaseType = EaseType.Linear;

	[SerializeField]
	private float m_waitAfterGameOver;

	[SerializeField]
	private Color m_fresnelColor = Color.yellow;

	[SerializeField]
	private float m_fresnelOutlineStrength = 1;

	[SerializeField]
	private Color m_deckbuildingOutlineColor = Color.green;

	[SerializeField]
	private Shader m_deckbuildingOutlineShader;

	[SerializeField]
	private float m_deckbuildingOutlineWidth;

	/// <summary>
	/// Percentage of max health used by IsOverkill; 0 turns the overkill check off entirely.
	/// </summary>
	[SerializeField]
	private int m_overkillHpPercent = 35;

	[SerializeField]
	private bool m_playDeathEnabled = true;

	[SerializeField]
	private EoCamera m_camera;

	[SerializeField]
	private TweenCam.CameraController m_cameraController;

	[SerializeField]
	private bool m_cameraRotationEnabled;

	[SerializeField]
	private bool m_cameraAnimEnabled = true;

	[SerializeField]
	private string m_abilityAppearEffect;

	[SerializeField]
	private ArenaCell m_arenaCellPrefab;

	[SerializeField]
	private GameObject m_repickEffect;

	[SerializeField]
	private AnimationClip m_repickUnitAppear;

	[SerializeField]
	private AnimationClip m_repickUnitDisappear;

	[SerializeField]
	private UnitConditionTrigger m_unitConditionTrigger;

	/// <summary>
	/// Static registration shared by every static getter; assigned only in OnEnable.
	/// </summary>
	private static BattleSettings m_instance;
	/// <summary>
	/// Tracked apart from m_instance and cleared only in OnEnable, and nothing in this class sets
	/// it back to true. Once any asset has registered, Instance never calls DataLoader.Run again.
	/// </summary>
	private static bool m_instanceIsNull = true;
	/// <summary>
	/// All public static members except ChestPrefab read through this getter, so each of them can
	/// trigger DataLoader.Run on first use.
	/// </summary>
	private static BattleSettings Instance {
		get {
			if (m_instanceIsNull) {
				// Runs on every access until some BattleSettings asset's OnEnable has executed. If
				// that never happens, the getter returns null and callers fail when they
				// dereference it.
				DataLoader.Run(false);
			}
			return m_instance;
		}
	}

	/// <summary>
	/// Whichever asset was enabled most recently becomes the shared instance.
	/// </summary>
	private void OnEnable() {
		m_instance = this;
		m_instanceIsNull = false;

		// Replaces any serialized shader reference on every enable. Shader.Find returns null when
		// the named shader is not available in the running player.
		m_deckbuildingOutlineShader = Shader.Find("TgPipeline/Dynamic_Diffuse_Outline_Saturate");
	}

	/// <summary>
	/// Returns the nested settings object itself, not a copy, so state set through it (e.g.
	/// Timers.InfinitePlayerTurn) is visible to every later caller.
	/// </summary>
	public static HeroAbilitySettings HeroAbility {
		get { return Instance.m_heroAbilitySettings; }
	}

	public static AbilityPredictionSettings AbilityPrediction {
		get { return Instance.m_abilityPredictionSettings; }
	}

	public static ManaSettings Mana {
		get { return Instance.m_manaSettings; }
	}

	public static AiSettings Ai {
		get { return Instance.m_aiSettings; }
	}

	public static TimersSettings Timers {
		get { return Instance.m_timersSettings; }
	}

	public static SoundSettings Sound {
		get { return Instance.m_soundSettings; }
	}

	public static ConditionSettings Condition {
		get { return Instance.m_conditionSettings; }
	}

	public static EtherStormSettings EtherStorm {
		get { return Instance.m_etherStormSettings; }
	}

	public static HealthBarSettings HealthBar {
		get { return Instance.m_healthBar; }
	}

	public static GlyphSettings Glyph {
		get { return Instance.m_glyph; }
	}

	public static SwapSettings Swap {
		get { return Instance.m_swap; }
	}

	public static HitSettings HitEffect {
		get { return Instance.m_hitEffect; }
	}

	public static DissolveSettings Dissolve {
		get { return Instance.m_dissolve; }
	}

	public static float LookAtTargetTime {
		get { return Instance.m_lookAtTargetTime; }
	}

	public static AnimationCurve LookAtTargetEaseType {
		get { return Instance.m_lookAtTargetEaseType; }
	}

	public static float WaitAfterGameOver {
		get { return Instance.m_waitAfterGameOver; }
	}

	public static Color FresnelColor {
		get { return Instance.m_fresnelColor; }
	}

	public static float FresnelOutlineStrength {
		get { return Instance.m_fresnelOutlineStrength; }
	}

	public static Color DeckbuildingOutlineColor {
		get { return Instance.m_deckbuildingOutlineColor; }
	}

	public static float DeckbuildingOutlineWidth {
		get { return Instance.m_deckbuildingOutlineWidth; }
	}

	public static Shader DeckbuildingOutlineShader {
		get { return Instance.m_deckbuildingOutlineShader; }
	}

	public static bool PlayDeathEnabled {
		get { return Instance.m_playDeathEnabled; }
	}

	public static EoCamera Camera {
		get { return Instance.m_camera; }
	}

	public static TweenCam.CameraController CameraController {
		get { return Instance.m_cameraController; }
	}

	public static bool CameraRotationEnabled {
		get { return Instance.m_cameraRotationEnabled; }
	}

	public static bool CameraAnimationEnabled {
		get { return Instance.m_cameraAnimEnabled; }
	}

	public static string AbilityAppearEffect {
		get { return Instance.m_abilityAppearEffect; }
	}

	public static ArenaCell ArenaCellPrefab {
		get { return Instance.m_arenaCellPrefab; }
	}

	public static CombatTextSettings CombatText {
		get { return Instance.m_combatText; }
	}

	public static GameObject RepickEffect {
		get { return Instance.m_repickEffect; }
	}

	public static AnimationClip RepickUnitAppear {
		get { return Instance.m_repickUnitAppear; }
	}

	public static AnimationClip RepickUnitDisappear {
		get { return Instance.m_repickUnitDisappear; }
	}

	/// <summary>
	/// Does not use Instance: each access loads the unit through DataLoader again. It logs an error
	/// and returns null when the load does not produce a GameObject, and GetComponent also yields
	/// null if the loaded object has no ChestBehaviour.
	/// </summary>
	public static ChestBehaviour ChestPrefab {
		get {
			var go = DataLoader.LoadUnit("eo_army_chest_bind") as GameObject;
			if (go == null) {
				Debug.LogError("Load 'eo_army_chest_bind' failed");
				return null;
			}
			return go.GetComponent<ChestBehaviour>();
		}
	}

	public static UnitConditionTrigger UnitConditionTrigger {
		get { return Instance.m_unitConditionTrigger; }
	}

	/// <summary>
	/// Compares the magnitude of currHealth with a rounded percentage of maxHealth. Example with
	/// the default 35 and maxHealth 200: threshold = (int)(0.5 + 70) = 70, so currHealth -70 or 70
	/// returns true and -69 returns false.
	/// </summary>
	public static bool IsOverkill(int currHealth, int maxHealth) {
		// 'Overkill' battle message is disabled.
		if (Instance.m_overkillHpPercent == 0) {
			return false;
		}

		// Adding 0.5 before the int cast rounds non-negative products to the nearest integer.
		// Example: maxHealth 30 gives 10.5 + 0.5 = 11.0, so the threshold is 11.
		var threshold = (int)(0.5f + (float)maxHealth * Instance.m_overkillHpPercent / 100f);
		// Math.Abs lets health below zero count by how far it went past zero.
		return Mathf.Abs(currHealth) >= threshold;
	}

	/// <summary>
	/// Aggressor-side effects play at full volume 1. Every other side uses Sound.EnemyVolume
	/// (default 0.8).
	/// </summary>
	public static float GetEffectSoundVolume(UnitSide unitSide) {
		return unitSide == UnitSide.Agressor ? 1 : Sound.EnemyVolume;
	}

	/// <summary>
	/// Two independent flags, read only through their getters.
	/// </summary>
	[Serializable]
	public class AbilityPredictionSettings {
		[SerializeField] private bool m_ignoreCurse;
		[SerializeField] private bool m_minAoeValue;

		public bool IgnoreCurse {
			get { return m_ignoreCurse; }
		}

		public bool MinAoeValue {
			get { return m_minAoeValue; }
		}
	}

	/// <summary>
	/// Swap chances and the suicide health value are stored here as given; this class applies no
	/// ranges or clamping.
	/// </summary>
	[Serializable]
	public class AiSettings {
		[SerializeField] private int m_swapChance3 = 100;
		[SerializeField] private int m_swapChance2 = 100;
		[SerializeField] private int m_swapChance1 = 50;
		[SerializeField] private float m_minHealthForSuicide = 0.5f;

		public int SwapChance3 {
			get { return m_swapChance3; }
		}

		public int SwapChance2 {
			get { return m_swapChance2; }
		}

		public int SwapChance1 {
			get { return m_swapChance1; }
		}

		public float MinHealthForSuicide {
			get { return m_minHealthForSuicide; }
		}
	}

	/// <summary>
	/// One CombatText asset per kind of battle message, a flags mask choosing which kinds are
	/// shown, and a list of enemy variations allowed to show wow text.
	/// </summary>
	[Serializable]
	public class CombatTextSettings {
		[SerializeField] private float m_delay = 0.3f;
		[SerializeField] private CombatText m_default;
		[SerializeField] private CombatText m_heal;
		[SerializeField] private CombatText m_damage;
		[SerializeField] private CombatText m_damageVital;
		[SerializeField] private CombatText m_damageChaot;
		[SerializeField] private CombatText m_damageKinet;
		[SerializeField] private CombatText m_chargeHeal;
		[SerializeField] private CombatText m_chargeDamage;
		[SerializeField] private CombatText m_chargeDamageChaot;
		[SerializeField] private CombatText m_chargeDamageKinet;
		[SerializeField] private CombatText m_chargeDamageVital;
		[SerializeField] private CombatText m_absorb;
		[SerializeField] private CombatText m_paramBonus;
		[SerializeField] private CombatText m_autoAbility;
		[SerializeField] private CombatText m_specialAbility;
		[SerializeField] private CombatText m_passiveAbility;
		[SerializeField] private CombatText m_conditionAdded;
		[SerializeField] private CombatText m_conditionRemoved;
		[SerializeField] private CombatText m_might;
		[SerializeField] private CombatText m_weakness;
		/// <summary>
		/// By default only heal, damage and special-ability texts are enabled.
		/// </summary>
		[SerializeField] private CombatTextType m_enabledTypes = CombatTextType.Heal | CombatTextType.Damage | CombatTextType.SpecialAbility;
		[SerializeField] private List<UnitVariation> m_enemyWowTexts = new List<UnitVariation>();

		public float Delay {
			get { return m_delay; }
		}

		public CombatText Default {
			get { return m_default; }
		}

		public CombatText Heal {
			get { return m_heal; }
		}

		public CombatText Damage {
			get { return m_damage; }
		}

		public CombatText DamageVital {
			get { return m_damageVital; }
		}

		public CombatText DamageChaot {
			get { return m_damageChaot; }
		}

		public CombatText DamageKinet {
			get { return m_damageKinet; }
		}

		public CombatText ChargeHeal {
			get { return m_chargeHeal; }
		}

		public CombatText ChargeDamage {
			get { return m_chargeDamage; }
		}

		public CombatText ChargeDamageVital {
			get { return m_chargeDamageVital; }
		}

		public CombatText ChargeDamageChaot {
			get { return m_chargeDamageChaot; }
		}

		public CombatText ChargeDamageKinet {
			get { return m_chargeDamageKinet; }
		}

		public CombatText Absorb {
			get { return m_absorb; }
		}

		public CombatText ParamBonus {
			get { return m_paramBonus; }
		}

		public CombatText AutoAbility {
			get { return m_autoAbility; }
		}

		public CombatText SpecialAbility {
			get { return m_specialAbility; }
		}

		public CombatText PassiveAbility {
			get { return m_passiveAbility; }
		}

		public CombatText ConditionAdded {
			get { return m_conditionAdded; }
		}

		public CombatText ConditionRemoved {
			get { return m_conditionRemoved; }
		}

		public CombatText Might {
			get { return m_might; }
		}

		public CombatText Weakness {
			get { return m_weakness; }
		}

		/// <summary>
		/// True only when every flag in the argument is set in the mask. A combined argument fails
		/// if any one of its flags is missing, and a zero argument always returns true.
		/// </summary>
		public bool IsEnabled(CombatTextType combatText) {
			return (m_enabledTypes & combatText) == combatText;
		}

		/// <summary>
		/// Aggressor units always qualify. Other units qualify only if their Variation is in
		/// m_enemyWowTexts, so an empty list disables wow text for every non-aggressor.
		/// </summary>
		public bool IsWowTextEnabled(IUnit unit) {
			if (unit.Side == UnitSide.Agressor) {
				return true;
			}
			return m_enemyWowTexts.Contains(unit.Variation);
		}

		/// <summary>
		/// The same side test as IsWowTextEnabled: aggressor units get AbilityName and all other
		/// sides get BossAbilityName.
		/// </summary>
		public WowTextEffect.Mode GetAbilityTextMode(IUnit unit) {
			if (unit.Side == UnitSide.Agressor) {
				return WowTextEffect.Mode.AbilityName;
			}

			return WowTextEffect.Mode.BossAbilityName;
		}
	}

	/// <summary>
	/// Stores one prefab per supported buff and debuff type, looked up with the GetPrefab
	/// overloads.
	/// </summary>
	[Serializable]
	public class ConditionSettings {
		[SerializeField] private BuffBehaviour m_mightPrefab;
		[SerializeField] private BuffBehaviour m_regenerationPrefab;
		[SerializeField] private BuffBehaviour m_absorbShieldPrefab;
		[SerializeField] private BuffBehaviour m_provokePrefab;
		[SerializeField] private BuffBehaviour m_reflectionPrefab;

		[SerializeField] private DebuffBehaviour m_weaknessPrefab;
		[SerializeField] private DebuffBehaviour m_poisonPrefab;
		[SerializeField] private DebuffBehaviour m_ignitePrefab;
		[SerializeField] private DebuffBehaviour m_shockPrefab;
		[SerializeField] private DebuffBehaviour m_woundPrefab;
		[SerializeField] private DebuffBehaviour m_stunPrefab;

		/// <summary>
		/// Defaults to string.Empty, not null, so an unset asset still returns a non-null string.
		/// </summary>
		[SerializeField] private string m_reflectionReceiverEffect = string.Empty;

		public string ReflectionReceiverEffect {
			get { return m_reflectionReceiverEffect; }
		}

		/// <summary>
		/// The field names differ from the enum names: IncreaseAttack maps to the might prefab and
		/// HealOverTime to regeneration. Any other BuffType logs an error and returns null, and a
		/// mapped case can also return null if its prefab is unassigned.
		/// </summary>
		public BuffBehaviour GetPrefab(BuffType buffType) {
			switch (buffType) {
				case BuffType.IncreaseAttack: return m_mightPrefab;
				case BuffType.HealOverTime: return m_regenerationPrefab;
				case BuffType.AbsorbShield: return m_absorbShieldPrefab;
				case BuffType.Provocation: return m_provokePrefab;
				case BuffType.Reflection: return m_reflectionPrefab;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", buffType));
					return null;
			}
		}

		/// <summary>
		/// DecreaseAttack maps to the weakness prefab and DecreaseDefence to the wound prefab.
		/// Unlisted debuff types log an error and return null.
		/// </summary>
		public DebuffBehaviour GetPrefab(DebuffType debuffType) {
			switch (debuffType) {
				case DebuffType.DecreaseAttack: return m_weaknessPrefab;
				case DebuffType.Poison: return m_poisonPrefab;
				case DebuffType.Ignite: return m_ignitePrefab;
				case DebuffType.Shock: return m_shockPrefab;
				case DebuffType.DecreaseDefence: return m_woundPrefab;
				case DebuffType.Stun: return m_stunPrefab;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", debuffType));
					return null;
			}
		}
	}

	/// <summary>
	/// Clips, texture and scale tweens for units appearing and disappearing. Each delay and time
	/// has a matching ease curve that defaults to linear.
	/// </summary>
	[Serializable]
	public class DissolveSettings {
		[SerializeField] private GameObject m_effect;
		[SerializeField] private AnimationClip m_clip;
		[SerializeField] private AnimationClip m_disappearanceClip;
		[SerializeField] private AnimationClip m_secDisappearanceClip;
		[SerializeField] private AnimationClip m_appearanceClip;
		[SerializeField] private Texture2D m_dissolveTexture;
		[SerializeField] private float m_unitScale = 0.1f;
		[SerializeField] private float m_appearScaleDelay;
		[SerializeField] private float m_appearScaleTime = 0.3f;
		[SerializeField] private AnimationCurve m_appearScaleEaseType = EaseType.Linear;
		[SerializeField] private float m_disappearScaleDelay = 0.3f;
		[SerializeField] private float m_disappearScaleTime = 0.3f;
		[SerializeField] private AnimationCurve m_disappearScaleEaseType = EaseType.Linear;

		public GameObject Effect {
			get { return m_effect; }
		}

		public AnimationClip Clip {
			get { return m_clip; }
		}

		public AnimationClip DisappearanceClip {
			get { return m_disappearanceClip; }
		}

		public AnimationClip SecDisappearanceClip {
			get { return m_secDisappearanceClip; }
		}

		public AnimationClip AppearanceClip {
			get { return m_appearanceClip; }
		}

		public Texture2D Texture {
			get { return m_dissolveTexture; }
		}

		public float UnitScale {
			get { return m_unitScale; }
		}

		public float AppearScaleDelay {
			get { return m_appearScaleDelay; }
		}

		public float AppearScaleTime {
			get { return m_appearScaleTime; }
		}

		public AnimationCurve AppearScaleEaseType {
			get { return m_appearScaleEaseType; }
		}

		public float DisappearScaleDelay {
			get { return m_disappearScaleDelay; }
		}

		public float DisappearScaleTime {
			get { return m_disappearScaleTime; }
		}

		public AnimationCurve DisappearScaleEaseType {
			get { return m_disappearScaleEaseType; }
		}
	}

	/// <summary>
	/// Only stores the per-round bonus, its cap and the starting round; the bonus arithmetic is not
	/// done here.
	/// </summary>
	[Serializable]
	public class EtherStormSettings {
		[SerializeField] private float m_damageBonusPerRound = 0.1f;
		[SerializeField] private float m_maxDamageBonus = 1;
		[SerializeField] private int m_startInRound = 2;

		public float DamageBonusPerRound {
			get { return m_damageBonusPerRound; }
		}

		public float MaxDamageBonus {
			get { return m_maxDamageBonus; }
		}

		public int StartInRound {
			get { return m_startInRound; }
		}
	}

	/// <summary>
	/// Stores glyph prefabs and effects per race plus spawn tuning. The four race lookups below
	/// share one switch pattern.
	/// </summary>
	[Serializable]
	public class GlyphSettings {
		[SerializeField] private GlyphBehaviour m_chargeChaotPrefab;
		[SerializeField] private GlyphBehaviour m_chargeKinetPrefab;
		[SerializeField] private GlyphBehaviour m_chargeVitalPrefab;
		[SerializeField] private GlyphTransitionUpEffect m_chaotTransitionPrefab;
		[SerializeField] private GlyphTransitionUpEffect m_kinetTransitionPrefab;
		[SerializeField] private GlyphTransitionUpEffect m_vitalTransitionPrefab;
		[SerializeField] private bool m_spawnTogether;
		[SerializeField] private GameObject m_chaotChargeEffect;
		[SerializeField] private GameObject m_kinetChargeEffect;
		[SerializeField] private GameObject m_vitalChargeEffect;
		[SerializeField] private GameObject m_chaotPassiveChargeEffect;
		[SerializeField] private GameObject m_kinetPassiveChargeEffect;
		[SerializeField] private GameObject m_vitalPassiveChargeEffect;
		[SerializeField] private int m_critChance = 5;
		[SerializeField] private bool m_canSpawnInFirstRound = true;
		[SerializeField] private int m_glyphsCount = 2;
		[SerializeField] private int m_healValue = 100;
		[SerializeField] private float m_activationDelay = 0.5f;

		public int CritChance {
			get { return m_critChance; }
		}

		public bool SpawnTogether {
			get { return m_spawnTogether; }
		}

		public bool CanSpawnInFirstRound {
			get { return m_canSpawnInFirstRound; }
		}

		public int GlyphsCount {
			get { return m_glyphsCount; }
		}

		public int HealValue {
			get { return m_healValue; }
		}

		public float ActivationDelay {
			get { return m_activationDelay; }
		}

		/// <summary>
		/// Handles Chaot, Kinet and Vital only. Any other race value logs an error and returns
		/// null, so callers must handle a null result.
		/// </summary>
		public GameObject GetChargeEffect(UnitRace race) {
			switch (race) {
				case UnitRace.Chaot: return m_chaotChargeEffect;
				case UnitRace.Kinet: return m_kinetChargeEffect;
				case UnitRace.Vital: return m_vitalChargeEffect;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", race));
					return null;
			}
		}

		/// <summary>
		/// Same three-race mapping as GetChargeEffect, but for the passive charge variants.
		/// </summary>
		public GameObject GetPassiveChargeEffect(UnitRace race) {
			switch (race) {
				case UnitRace.Chaot: return m_chaotPassiveChargeEffect;
				case UnitRace.Kinet: return m_kinetPassiveChargeEffect;
				case UnitRace.Vital: return m_vitalPassiveChargeEffect;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", race));
					return null;
			}
		}

		/// <summary>
		/// Same three-race mapping, returning the charge glyph prefab.
		/// </summary>
		public GlyphBehaviour GetChargePrefab(UnitRace race) {
			switch (race) {
				case UnitRace.Chaot: return m_chargeChaotPrefab;
				case UnitRace.Kinet: return m_chargeKinetPrefab;
				case UnitRace.Vital: return m_chargeVitalPrefab;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", race));
					return null;
			}
		}

		/// <summary>
		/// Same three-race mapping, returning the transition-up effect prefab.
		/// </summary>
		public GlyphTransitionUpEffect GetTransitionPrefab(UnitRace race) {
			switch (race) {
				case UnitRace.Chaot: return m_chaotTransitionPrefab;
				case UnitRace.Kinet: return m_kinetTransitionPrefab;
				case UnitRace.Vital: return m_vitalTransitionPrefab;
				default:
					Debug.LogError(string.Format("Case for {0} not implemented", race));
					return null;
			}
		}
	}

	/// <summary>
	/// AbilityId and UnitId default to -1 until they are set on the asset.
	/// </summary>
	[Serializable]
	public class HeroAbilitySettings {
		[SerializeField] private float m_delay;
		[SerializeField] private int m_abilityId = -1;
		[SerializeField] private int m_unitId = -1;
		[SerializeField] private float m_castTime = 1.5f;

		public int AbilityId {
			get { return m_abilityId; }
		}

		public int UnitId {
			get { return m_unitId; }
		}

		public float Delay {
			get { return m_delay; }
		}

		public float CastTime {
			get { return m_castTime; }
		}
	}

	/// <summary>
	/// m_animationIds and m_animationClips are parallel lists: the id at index i selects the clip
	/// at index i.
	/// </summary>
	[Serializable]
	public class HitSettings {
		[SerializeField] private AnimationClip m_defaultAnimation;
		[SerializeField] private List<int> m_animationIds = new List<int>();
		[SerializeField] private List<AnimationClip> m_animationClips = new List<AnimationClip>();

		/// <summary>
		/// Linear search; the first matching id wins when ids repeat. The clip list must be at
		/// least as long as the id list, or a match past its end throws. Unknown ids fall back to
		/// the default clip, which may itself be null.
		/// </summary>
		public AnimationClip GetClip(int id) {
			for (int i = 0; i < m_animationIds.Count; i++) {
				if (m_animationIds[i] == id) {
					return m_animationClips[i];
				}
			}

			return m_defaultAnimation;
		}

		/// <summary>
		/// Null never matches, even though the default clip or a list entry may be unassigned. The
		/// default clip is checked first, then each listed clip using Unity's object equality.
		/// </summary>
		public bool Contains(AnimationClip clip) {
			if (clip == null) {
				return false;
			}

			if (m_defaultAnimation == clip) {
				return true;
			}

			for (int i = 0; i < m_animationClips.Count; i++) {
				if (m_animationClips[i] == clip) {
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Timing, arrow and mesh settings for the swap effect, with separate curve, time and segment
	/// values for short and long paths.
	/// </summary>
	[Serializable]
	public class SwapSettings {
		[SerializeField] private float m_delay;
		[SerializeField] private float m_textDelay;
		[SerializeField] private float m_moveDelay;
		[SerializeField] private SwapArrowPanel2 m_arrowPanel;
		[SerializeField] private float m_arrowHighlightDelay = 5;
		[SerializeField] private float m_arrowPushDistance = 1.5f;
		[SerializeField] private float m_arrowPushTime = 0.05f;
		[SerializeField] private float m_arrowHideDelay;
		[SerializeField] private float m_arrowHideDelayAfterPush = 0.25f;
		/// <summary>
		/// Each path curve defaults to two keys at value 0 (time 0 and 1), which is flat until
		/// edited in the asset.
		/// </summary>
		[SerializeField] private AnimationCurve m_shortFrontPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		[SerializeField] private AnimationCurve m_shortBackPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		[SerializeField] private float m_shortPathTime = 0.2f;
		[SerializeField] private int m_shortMeshSegments = 10;
		[SerializeField] private AnimationCurve m_longFrontPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		[SerializeField] private AnimationCurve m_longBackPath = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
		[SerializeField] private float m_longPathTime = 0.4f;
		[SerializeField] private int m_longMeshSegments = 20;
		[SerializeField] private float m_meshZLocalRotation;
		[SerializeField] private Material m_meshMaterial;
		[SerializeField] private Material m_unitCloneMaterial;
		[SerializeField] private AnimationClip m_meshAnimation;
		[SerializeField] private AnimationClip m_unitCloneSkinAnimation;
		[SerializeField] private AnimationClip m_unitSkinAnimation;
		[SerializeField] private GameObject m_effectPrefab;

		public float Delay {
			get { return m_delay; }
		}

		public float MoveDelay {
			get { return m_moveDelay; }
		}

		public float TextDelay {
			get { return m_textDelay; }
		}

		public SwapArrowPanel2 ArrowPanel {
			get { return m_arrowPanel; }
		}

		public float ArrowHighlightDelay {
			get { return m_arrowHighlightDelay; }
		}

		public float ArrowPushDistance {
			get { return m_arrowPushDistance; }
		}

		public float ArrowPushTime {
			get { return m_arrowPushTime; }
		}

		public float ArrowHideDelay {
			get { return m_arrowHideDelay; }
		}

		public float ArrowHideDelayAfterPush {
			get { return m_arrowHideDelayAfterPush; }
		}

		public AnimationCurve ShortFrontPath {
			get { return m_shortFrontPath; }
		}

		public AnimationCurve ShortBackPath {
			get { return m_shortBackPath; }
		}

		public float ShortPathTime {
			get { return m_shortPathTime; }
		}

		public int ShortMeshSegments {
			get { return m_shortMeshSegments; }
		}

		public AnimationCurve LongFrontPath {
			get { return m_longFrontPath; }
		}

		public AnimationCurve LongBackPath {
			get { return m_longBackPath; }
		}

		public float LongPathTime {
			get { return m_longPathTime; }
		}

		public int LongMeshSegments {
			get { return m_longMeshSegments; }
		}

		public float MeshZLocalRotation {
			get { return m_meshZLocalRotation; }
		}

		public Material MeshMaterial {
			get { return m_meshMaterial; }
		}

		public Material UnitCloneMaterial {
			get { return m_unitCloneMaterial; }
		}

		public AnimationClip MeshAnimation {
			get { return m_meshAnimation; }
		}

		public AnimationClip UnitCloneSkinAnimation {
			get { return m_unitCloneSkinAnimation; }
		}

		public AnimationClip UnitSkinAnimation {
			get { return m_unitSkinAnimation; }
		}

		public GameObject EffectPrefab {
			get { return m_effectPrefab; }
		}
	}

	/// <summary>
	/// Mana limits, regeneration and costs. MinValue is fixed at 0 and is not stored in the asset.
	/// </summary>
	[Serializable]
	public class ManaSettings {
		[SerializeField] private int m_extraRegenValue;
		[SerializeField] private int m_maxValue = 1;
		[SerializeField] private int m_regenPerRound = 1;
		[SerializeField] private int m_extraRegenPerRound = 1;
		[SerializeField] private int m_abilityCost = 1;
		[SerializeField] private int m_changeUnitPosCost = 1;

		public int MinValue {
			get { return 0; }
		}

		public int MaxValue {
			get { return m_maxValue; }
		}

		public int RegenPerRound {
			get { return m_regenPerRound; }
		}

		public int ExtraRegenValue {
			get { return m_extraRegenValue; }
		}

		public int ExtraRegenPerRound {
			get { return m_extraRegenPerRound; }
		}

		public int AbilityCost {
			get { return m_abilityCost; }
		}

		public int ChangeUnitPosCost {
			get { return m_changeUnitPosCost; }
		}
	}

	/// <summary>
	/// Turn timers and battle pacing delays, plus one runtime-only switch for an unlimited player
	/// turn.
	/// </summary>
	[Serializable]
	public class TimersSettings {
		/// <summary>
		/// Private and without SerializeField, so it is not saved in the asset and starts false. It
		/// changes only through the InfinitePlayerTurn setter.
		/// </summary>
		private bool m_infinitePlayerTurn;
		[SerializeField] private float m_playerTurnDuration = 4;
		[SerializeField] private float m_aiTurnDuration = 4;
		[SerializeField] private float m_activeStageDelay = 0.5f;
		[SerializeField] private float m_roundEndDelay = 0.3f;
		[SerializeField] private float m_startBattleDelay = 2.2f;
		[SerializeField] private float m_minAttackTime = 0.75f;
		[SerializeField] private float m_autoAttackReflectionRoundTime = 0.75f;
		[SerializeField] private float m_swapWait;
		[SerializeField] private float m_abilityTextDelay = 0.3f;
		[SerializeField] private float m_reflectionAfterSpecialTime = 0.3f;
		[SerializeField] private float m_delayBeforeAbility = 0.2f;
		[SerializeField] private float m_delayAfterAbility = 1.2f;
		[SerializeField] private float m_autoAttackCamera = 1.25f;
		[SerializeField] private float m_defaultSpecialAbilityCameraDuration = 0.5f;

		public bool InfinitePlayerTurn {
			// True when the serialized player turn duration is 0 or the runtime flag is set.
			// Setting false therefore cannot make the turn finite while the duration is 0.
			get { return m_playerTurnDuration == 0 || m_infinitePlayerTurn; }
			set { m_infinitePlayerTurn = value; }
		}

		public float PlayerTurnDuration {
			get { return m_playerTurnDuration; }
		}

		public float AiTurnDuration {
			get { return m_aiTurnDuration; }
		}

		public float ActiveStageDelay {
			get { return m_activeStageDelay; }
		}

		public float RoundEndDelay {
			get { return m_roundEndDelay; }
		}

		public float StartBattleDelay {
			get { return m_startBattleDelay; }
		}

		public float MinAttackTime {
			get { return m_minAttackTime; }
		}

		public float SwapWait {
			get { return m_swapWait; }
		}

		public float AbilityTextDelay {
			get { return m_abilityTextDelay; }
		}

		public float DelayBeforeAbility {
			get { return m_delayBeforeAbility; }
		}

		public float DelayAfterAbility {
			get { return m_delayAfterAbility; }
		}

		public float AutoAttackCamera {
			get { return m_autoAttackCamera; }
		}

		public float DefaultSpecialAbilityCameraDuration {
			get { return m_defaultSpecialAbilityCameraDuration; }
		}

		public float AutoAttackReflectionRoundTime {
			get { return m_autoAttackReflectionRoundTime; }
		}

		public float ReflectionAfterSpecialTime {
			get { return m_reflectionAfterSpecialTime; }
		}
	}

	/// <summary>
	/// Volumes and a replay interval, returned as stored.
	/// </summary>
	[Serializable]
	public class SoundSettings {
		[SerializeField] private float m_enemyVolume = 0.8f;
		[SerializeField] private float m_enemySwapVolume = 0.8f;
		[SerializeField] private float m_nextPlayAfter = 0.2f;

		public float EnemyVolume {
			get { return m_enemyVolume; }
		}

		public float EnemySwapVolume {
			get { return m_enemySwapVolume; }
		}

		public float NextPlayAfter {
			get { return m_nextPlayAfter; }
		}
	}

	/// <summary>
	/// The default colors all have alpha 0.
	/// </summary>
	[Serializable]
	public class HealthBarSettings {
		[SerializeField] private CellHP m_prefab;

		[SerializeField] private float m_timeToChange = 0.5f;
		[SerializeField] private Color m_allyTopColor = new Color(0f, 1f, 0f, 0f);
		[SerializeField] private Color m_enemyTopColor = new Color(1f, 0f, 0f, 0f);
		[SerializeField] private Color m_shieldColor = new Color(0f, 0f, 1f, 0f);

		public CellHP Prefab {
			get { return m_prefab; }
		}

		public float TimeToChange {
			get { return m_timeToChange; }
		}

		public Color AllyTopColor {
			get { return m_allyTopColor; }
		}

		public Color EnemyTopColor {
			get { return m_enemyTopColor; }
		}

		public Color ShieldColor {
			get { return m_shieldColor; }
		}
	}

	/// <summary>
	/// Pairs a side with a position. Both are set by the constructor or by deserialization, and the
	/// public API only reads them.
	/// </summary>
	[Serializable]
	public class UnitSidePos {
		[SerializeField] private UnitSide m_side;
		[SerializeField] private UnitPos m_position;

		public UnitSidePos(UnitSide side, UnitPos position) {
			m_side = side;
			m_position = position;
		}

		public UnitSide Side {
			get { return m_side; }
		}

		public UnitPos Position {
			get { return m_position; }
		}
	}
}
