/*
 * Swaps a unit's shaders and plays clips on its skinned mesh for death, disappearance, late
 * disappearance and appearance, and also switches the unit to phantom shaders. Awake caches the
 * shaders in statics, takes the dissolve texture and any unassigned clips from
 * BattleSettings.Dissolve, and sets IsValid and per-clip flags. The public Play* methods check
 * those flags and call the private Play, which sets IsPlaying and hides the normal renderers. Stop
 * reverses Play, while the Finish* methods only freeze the clip's last frame and clear IsPlaying.
 * All visual changes go through the UnitBehaviour on the same GameObject.
 */
using UnityEngine;

/// <summary>
/// Play dead unit animation.
/// Exports UnitDeathEffect
/// </summary>
[AddComponentMenu("Dalvavia/UnitDeathEffect")]
public class UnitDeathEffect : MonoBehaviour
{
    /// <summary>
    /// IsValid is set only in Awake and stays false if the UnitBehaviour, any shader or the
    /// dissolve texture is missing. IsPlaying is set by Play and cleared by Stop or
    /// StopAndSampleLastFrame.
    /// </summary>
    public bool IsValid { get; private set; }           ///< True if component IsValid
    public bool IsPlaying { get; private set; }         ///< True if component is playing some animation

    /// <summary>
    /// Found by name with Shader.Find in Awake; if a name matches no shader available at runtime,
    /// the component is invalid.
    /// </summary>
    public const string DISSOLVE_SHADER_NAME = "TgPipeline/Dynamic_Diffuse_cutout.cgfx";                    ///< Name of shader for this component
    public const string PHANTOM_SHADER_NAME = "Custom/Rim_Add";                                            ///< Name of shader for this component
    public const string FAINT_PHANTOM_SHADER_NAME = "Custom/Rim_Add_Soft";                                 ///< Name of shader for this component

    [SerializeField]
    private GameObject m_effect;                        ///< Effect played while dissolving

    [SerializeField]
    private AnimationClip m_clip;                       ///< Unit dying animation

    [SerializeField]
    private AnimationClip m_disappearanceClip;          ///< Unit disapeareance animation

    [SerializeField]
    private AnimationClip m_secDisappearanceClip;       ///< Unit secondary disapeareance animation

    [SerializeField]
    private AnimationClip m_appearanceClip;             ///< Unit appearance animation

    [SerializeField]
    private Color m_color = Color.white;                ///< Alternation color of unit

    /// <summary>
    /// Indexes IsClipValid. NUM is the array size, so any new clip must come before it.
    /// </summary>
    enum ClipsUsed
    {
        DEATH,
        DISAPPEARANCE,
        SEC_DISAPPEARANCE,
        APPEARANCE,
        NUM
    }
    /// <summary>
    /// Set per clip in Awake; a false entry makes the matching Play* call do nothing.
    /// </summary>
    private bool[] IsClipValid;

    private UnitBehaviour m_unitBehaviour;                // m_unitBehaviour reference

    /// <summary>
    /// The static shader fields are shared by all instances, so Shader.Find runs only until the
    /// first successful lookup.
    /// </summary>
    private static Shader m_dissolveShader;               // shader used in animation
    /// Dissolve texture. Should be specified in BattleSettings
    private Texture2D m_dissolveTexture;                  

    private static Shader m_phantomShader;
    private static Shader m_faintPhantomShader;

    private GameObject m_effectInstance;                 // Effect instance of m_effect
    /// <summary>
    /// Stop needs it to stop the same clip that Play started.
    /// </summary>
    private AnimationClip m_lastPlayedClip;              ///< Clip that plays now

    private void Awake()
    {
        // Allocated before any early return, so the Play* methods can index it even when Awake
        // stops early.
        IsClipValid = new bool[(int)ClipsUsed.NUM];

        // Get m_unitBehaviour reference
        m_unitBehaviour = GetComponent<UnitBehaviour>();        
        if (m_unitBehaviour == null)
        {
            Debug.LogError("UnitBehaviour not found");
            // Returns with IsValid still false, so Play and Stop do nothing.
            return;
        }

        // Find shader
        if (m_dissolveShader == null)
        {
            m_dissolveShader = Shader.Find(DISSOLVE_SHADER_NAME);
        }
        if (m_dissolveShader == null)
        {
            Debug.LogError("Shader " + DISSOLVE_SHADER_NAME + " not exist");
            IsValid = false;
            return;
        }

        if (m_phantomShader == null)
        {
            m_phantomShader = Shader.Find(PHANTOM_SHADER_NAME);
        }
        if (m_phantomShader == null)
        {
            Debug.LogError("Shader " + PHANTOM_SHADER_NAME + " not exist");
            IsValid = false;
            return;
        }
        if (m_faintPhantomShader == null)
        {
            m_faintPhantomShader = Shader.Find(FAINT_PHANTOM_SHADER_NAME);
        }
        if (m_faintPhantomShader == null)
        {
            Debug.LogError("Shader " + FAINT_PHANTOM_SHADER_NAME + " not exist");
            IsValid = false;
            return;
        }

        m_dissolveTexture = BattleSettings.Dissolve.Texture;
        if (m_dissolveTexture == null)
        {
            Debug.LogError("UnitDeath dissolve texture not assigned");
            IsValid = false;
            return;
        }


        // Valid once the shaders and texture exist. A clip still missing after the
        // BattleSettings.Dissolve fallback disables only its own Play* method.
        IsValid = true;

        if (m_clip == null)
        {
            m_clip = BattleSettings.Dissolve.Clip;
        }
        if (m_clip == null)
        {
            Debug.LogError("UnitDeath death animation clip not assigned");
        }
        else
        {
            IsClipValid[(int)ClipsUsed.DEATH] = true;
        }

        if (m_disappearanceClip == null)
        {
            m_disappearanceClip = BattleSettings.Dissolve.DisappearanceClip;
        }
        if (m_disappearanceClip == null)
        {
            Debug.LogError("UnitDeath disappearance animation clip not assigned");
        }
        else
        {
            IsClipValid[(int)ClipsUsed.DISAPPEARANCE] = true;
        }

        if (m_secDisappearanceClip == null)
        {
            m_secDisappearanceClip = BattleSettings.Dissolve.SecDisappearanceClip;
        }
        if (m_secDisappearanceClip == null)
        {
            Debug.LogError("UnitDeath late disappearance animation clip not assigned");
        }
        else
        {
            IsClipValid[(int)ClipsUsed.SEC_DISAPPEARANCE] = true;
        }

        if (m_appearanceClip == null)
        {
            m_appearanceClip = BattleSettings.Dissolve.AppearanceClip;
        }
        if (m_appearanceClip == null)
        {
            Debug.LogError("UnitDeath appearance animation clip not assigned");
        }
        else
        {
            IsClipValid[(int)ClipsUsed.APPEARANCE] = true;
        }
    }

    /// Play dissolve effect
    /// 
    /// Material of unit is changed to the dissolve shader,
    /// which allows the effect of dissolving unit.
    /// 
    /// In addition it is possible to play some effect
    private void Play(AnimationClip clip, bool playEffect = true)
    {
        if (!IsValid)
        {
            Debug.LogWarning("Play unit dead effect failed");
            return;
        }

        // A second Play before Stop or a Finish* call is ignored, so the first clip keeps running.
        if (IsPlaying)
        {
            Debug.LogWarning("Unit dead effect already playing");
            return;
        }
        IsPlaying = true;

        m_lastPlayedClip = clip;

        // Change unit shader
        m_unitBehaviour.SetShader(m_dissolveShader, null);
        // After the shader switch, every material gets the shared dissolve texture and this
        // component's tint.
        m_unitBehaviour.ForEachMaterial((Material material) =>
        {
            // texture
            material.SetTexture("_Dissolve", m_dissolveTexture);
            // color
            material.SetColor("_Color", m_color);
        });

        // Play animation
        m_unitBehaviour.PlayAnimationOnSkinnedMesh(clip);

        // Deactivate mesh renderers to avoid double mesh in scene
        m_unitBehaviour.SetMeshRenderersActive(false);

        // Deactivate particle systems
        m_unitBehaviour.SetParticleSystemsActive(false);

        // Play effect
        if (playEffect && m_effect != null)
        {
            // Only PlayDeath passes playEffect as true. The instance sits at the unit's origin as
            // a child and is kept in m_effectInstance so Stop can destroy it.
            var effect = (GameObject)GameObject.Instantiate(m_effect);
            effect.transform.parent = gameObject.transform;
            effect.transform.localPosition = Vector3.zero;
            effect.transform.localRotation = Quaternion.identity;
            effect.AddComponent<EffectPlayOnce>();
            m_effectInstance = effect;
        }
    }

    void Update()
    {
        if (m_effectInstance == null)
            return;
    }

    public void PlayDeath()
    {
        if (IsClipValid[(int)ClipsUsed.DEATH])
            Play(m_clip, true);
    }

    public void PlayDisappearance()
    {
        if (IsClipValid[(int)ClipsUsed.DISAPPEARANCE])
            Play(m_disappearanceClip, false);
    }

    public void PlayLateDisappearance()
    {
        if (IsClipValid[(int)ClipsUsed.SEC_DISAPPEARANCE])
            Play(m_secDisappearanceClip, false);
    }

    public void PlayAppearance() 
    {
        if (IsClipValid[(int)ClipsUsed.APPEARANCE])
            Play(m_appearanceClip, false);
    }

    public void Stop()
    {
        if (!IsValid)
            return;

        if (!IsPlaying)
            return;
      
        // Restore mesh rendering
        m_unitBehaviour.SetMeshRenderersActive(true);
        // Undoes Play: renderers and particles come back on, then the clip is stopped and the
        // default shader restored.
        m_unitBehaviour.SetParticleSystemsActive(true);

        // Restore material
        m_unitBehaviour.StopAnimationOnSkinnedMesh(m_lastPlayedClip);
        m_unitBehaviour.SetDefaultShader();

        // Destroy effect instance
        if (m_effectInstance != null)
        {
            // DestroyImmediate removes the instance at once instead of at frame end. Unity's
            // overloaded null check also treats an object that is already destroyed as null.
            Object.DestroyImmediate(m_effectInstance);
            m_effectInstance = null;
        }

        IsPlaying = false;
    }

    public void StopDeath()
    {
        // Same as Stop; it does not check which clip was playing.
        Stop();
    }

    public void SwitchToPhantom()
    {
        // Neither checks IsValid nor changes IsPlaying; a rim power of 1 is written to every
        // material after the shader switch.
        m_unitBehaviour.SetShader(m_phantomShader, null);
        m_unitBehaviour.ForEachMaterial((Material material) =>
        {
            var rimPower = 1.0f;
            material.SetFloat("_RimPower", rimPower);
        });
    }
    public void SwitchToFaintPhantom()
    {
        // Uses the faint phantom shader, setting _Power instead of _RimPower.
        m_unitBehaviour.SetShader(m_faintPhantomShader, null);
        m_unitBehaviour.ForEachMaterial((Material material) =>
        {
            var power = 0.75f;
            material.SetFloat("_Power", power);
        });
    }

    public void SwitchBackFromPhantom()
    {
        // Uses SetPreviousShader, unlike Stop, which uses SetDefaultShader.
        m_unitBehaviour.SetPreviousShader();
    }

    public void FinishDisappearance()
    {
        StopAndSampleLastFrame(m_disappearanceClip);
    }
    public void FinishLateDisappearance()
    {
        StopAndSampleLastFrame(m_secDisappearanceClip);
    }
    public void FinishAppearance() 
    {
        StopAndSampleLastFrame(m_appearanceClip);
    }

    /// <summary>
    /// Leaves renderers, particles, shader and any effect instance as Play set them. Because
    /// IsPlaying becomes false, a following Stop returns at once.
    /// </summary>
    public void StopAndSampleLastFrame(AnimationClip clip)
    {
        m_unitBehaviour.StopAndSampleLastFrameOnSkinnedMesh(clip);
        IsPlaying = false;
    }
}
