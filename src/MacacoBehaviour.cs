/*
 * Switches the unit to an astral shader, and optionally spawns an effect, for as long as a named
 * trigger animation plays. When the animation stops, the previous shader comes back and the effect
 * is released. Awake sets IsValid only when the shader can be found and its animation clip is
 * assigned. The enable, disable and update hooks do nothing unless IsValid and the base IsInit are
 * both true. Update compares the current playing state with m_isTriggerAnimPlaying, so
 * SetAstralShader and ResetAstralShader each run once per start or stop of the trigger animation.
 */
using UnityEngine;

public class MacacoBehaviour : UnitBehaviour
{
    private const string ASTRAL_SHADER_NAME = "Custom/rim_alpha_astral";

    [SerializeField]
    private GameObject m_fxAstralPrefab;

    [SerializeField]
    private AnimationClip m_astralShaderAnimClip;

    [SerializeField]
    private string m_triggerAnimName = string.Empty;

    /// <summary>
    /// This is the last observed playing state of the trigger animation, and the start and stop
    /// detection in Update depends on it.
    /// </summary>
    private bool m_isTriggerAnimPlaying;

    private Shader m_astralShader;

    private GameObject m_astralEffect;

    public bool IsValid
    {
        get;
        private set;
    }

    /// <summary>
    /// While the trigger animation runs, this returns false, so Unit.OnDamage does not start its
    /// damage animation over it.
    /// </summary>
    public override bool CanInterruptPlayingAnimation
    {
        get
        {
            if (!base.CanInterruptPlayingAnimation)
            {
                return false;
            }
            return !Animation.IsPlaying(m_triggerAnimName);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_astralShader = Shader.Find(ASTRAL_SHADER_NAME);
        if (m_astralShader == null)
        {
            Debug.LogError(string.Concat("Shader ", ASTRAL_SHADER_NAME, " not exist"));
            IsValid = false;
            return;
        }
        if (m_astralShaderAnimClip == null)
        {
            Debug.LogError("Astral shader animation clip not assigned");
            IsValid = false;
            return;
        }
        IsValid = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!IsValid || !IsInit)
        {
            return;
        }
        // This only resyncs the flag, so an animation already playing when the object is enabled
        // does not count as a new start; the shader is not applied here.
        m_isTriggerAnimPlaying = Animation.IsPlaying(m_triggerAnimName);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (!IsValid || !IsInit)
        {
            return;
        }
        // Disabling always restores the shader and releases any spawned effect.
        ResetAstralShader();
    }

    protected override void Update()
    {
        base.Update();
        if (!IsValid || !IsInit)
        {
            return;
        }
        if (Animation.IsPlaying(m_triggerAnimName) && !m_isTriggerAnimPlaying)
        {
            m_isTriggerAnimPlaying = true;
            SetAstralShader();
        }
        if (!Animation.IsPlaying(m_triggerAnimName) && m_isTriggerAnimPlaying)
        {
            m_isTriggerAnimPlaying = false;
            ResetAstralShader();
        }
    }

    private void SetAstralShader()
    {
        SetShader(m_astralShader, m_astralShaderAnimClip);
        if (m_fxAstralPrefab != null)
        {
            if (EtherWorldCore.AbilityEffectsPool != null)
            {
                // The effect is taken from the pool by prefab name when a pool exists and
                // instantiated otherwise. ResetAstralShader releases it through the same branch.
                m_astralEffect = EtherWorldCore.AbilityEffectsPool.CreateFromPool(m_fxAstralPrefab.name, base.transform.position, base.transform.rotation);
            }
            else
            {
                m_astralEffect = (GameObject)Instantiate(m_fxAstralPrefab, base.transform.position, base.transform.rotation);
            }
            EffectAnchor.Add(m_astralEffect, EffectAnchorType.None, false, null);
        }
    }

    private void ResetAstralShader()
    {
        // The previous shader is left in place while the death effect plays, but the spawned
        // effect is still released and the reference cleared.
        if (!AnimPlayer.DeathEffect.IsPlaying)
        {
            SetPreviousShader();
        }
        if (m_astralEffect != null)
        {
            if (EtherWorldCore.AbilityEffectsPool != null)
            {
                EtherWorldCore.AbilityEffectsPool.ReturnToPool(m_astralEffect);
            }
            else
            {
                Destroy(m_astralEffect);
            }
            m_astralEffect = null;
        }
    }
}
