/*
 * Drives a unit's presentation in Unity: Awake caches its renderers, bones, animations and
 * particle systems, and later calls swap materials and shaders, play dissolve appear and disappear
 * sequences, and keep a box collider turned toward the battle camera. The first valid Mode
 * assignment runs OnInit, which builds the collider and records start bounds; until then Update,
 * LateUpdate and the fresnel setter do nothing. In Battle mode, events queued by SendEvent are
 * drained each LateUpdate and dispatched to virtual hooks for subclasses. Each shader change
 * pushes the replaced shader and its playing clip onto a stack that SetPreviousShader pops, while
 * SetDefaultShader puts back the materials cached in Awake. Renderers in
 * m_renderersWithConstMaterial are skipped by the material, shader, fresnel and most animation
 * calls.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using UnityEngine;

public class UnitBehaviour : MonoBehaviour
{
    /// <summary>
    /// Looked up once in Awake with Shader.Find; if no such shader is found, m_dissolveShader stays
    /// null and both dissolve coroutines end at once without running their callbacks.
    /// </summary>
    private const string DISSOLVE_SHADER_NAME = "TgPipeline/Dynamic_Diffuse_cutout.cgfx";

    /// <summary>
    /// Pairs a shader with the clip that was playing when it was replaced, so SetPreviousShader can
    /// reapply both together.
    /// </summary>
    private class ShaderInfo
    {
        public ShaderInfo(Shader shader, AnimationClip animationClip)
        {
            this.shader = shader;
            this.animationClip = animationClip;
        }

        public Shader shader { get; private set; }

        public AnimationClip animationClip { get; private set; }
    }
    /// <summary>
    /// NotInitialized is zero and so is the default value of m_mode, which keeps IsInit false until
    /// Mode is first assigned.
    /// </summary>
    public enum ModeType
    {
        NotInitialized = 0,
        Default,
        Battle
    }

    [SerializeField]
    private UnitSize m_unitSize = UnitSize.Medium;
    public UnitSize Size { get { return m_unitSize; } }

    private ModeType m_mode;
    /// <summary>
    /// Assignment goes through SetMode, which rejects NotInitialized and runs OnInit the first time
    /// a valid mode is set.
    /// </summary>
    public ModeType Mode
    {
        get { return m_mode; }
        set { SetMode(value); }
    }
    public bool IsInit { get { return m_mode != ModeType.NotInitialized; } }

    public bool FresnelActive
    {
        get { return m_fresnelActive; }
        set { SetFresnelActive(value); }
    }

    public Animation Animation { get { return m_animation; } }
    public AnimPlayer AnimPlayer { get { return m_animPlayer; } }
    public UnitEffectAnchor EffectAnchor { get { return m_effectAnchor; } }
    public SwapEffect SwapEffect { get { return m_swapEffect; } }
    public Collider Collider { get { return m_collider; } }
    /// <summary>
    /// Virtual, so subclasses can replace the rule that forwards the AnimPlayer flag.
    /// </summary>
    public virtual bool CanInterruptPlayingAnimation { get { return m_animPlayer.PlayingAnimEventHappens; } }

    /// <summary>
    /// Captured once in OnInit from the first skinned renderer; it is a default Bounds when the
    /// unit has no skinned renderers.
    /// </summary>
    public Bounds StartBounds { get { return m_startBounds; } }

    // base
    protected virtual void OnInit()
    {
        // Must run before the first Update after init, because UpdateCollider dereferences
        // m_collider without a null check; the early return in InitCollider keeps repeated calls
        // from adding a second collider.
        InitCollider();
        m_startBounds = GetBounds();
 	}

    // MonoBehaviour

    protected virtual void Awake()
    {
        // The Animation is searched among children, while the other components are looked up only
        // on this object; any that are missing stay null.
        m_animation = GetComponentInChildren<Animation>();
        m_animPlayer = GetComponent<AnimPlayer>();
        m_effectAnchor = GetComponent<UnitEffectAnchor>();
        m_swapEffect = GetComponent<SwapEffect>();
        m_unitSkin = GetComponent<UnitSkin>();
        // This scale is the reference that Appear shrinks from and grows back to, and that
        // Disappear shrinks toward.
        m_startScale = transform.localScale;

        m_dissolveShader = Shader.Find(DISSOLVE_SHADER_NAME);
        m_dissolveTexture = BattleSettings.Dissolve.Texture;

        // Order matters: skinned renderers must be cached before InitShaders copies their shared
        // materials and before GetCenterBone reads their bones.
        InitMeshRenderers();
        InitSkinnedMeshRenderers();
        InitParticleSystem();
        InitShaders();
        
        // Becomes null when no skinned renderer has any non-null bone; UpdateCollider moves the
        // collider to this bone every frame.
        m_center = GetCenterBone();
    }

    protected virtual void OnEnable()
    {
        // Clears queued events and saved shaders so nothing from before the component was disabled
        // is replayed.
        m_events.Clear();
        m_shadersStack.Clear();
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDisable()
    {
        if (!IsInit)
            return;
    }

    protected virtual void OnDestroy()
    {
        // destroy components added from code
        foreach (var component in m_componentsAddedFromCode)
        {
            // The list holds only the Animation components InitSkinnedMeshRenderers had to add, so
            // components that came with the prefab are left alone.
            Destroy(component);
        }
        m_componentsAddedFromCode.Clear();

        m_shadersStack.Clear();

        // The collider is only created by OnInit, so a unit that never got a mode has nothing to
        // reset.
        if (!IsInit)
            return;

        ResetCollider();
    }

    protected virtual void Update()
    {
        if (!IsInit)
            return;

        UpdateCollider();
    }

    protected virtual void LateUpdate()
    {
        if (!IsInit)
            return;

        // SendEvent refuses events outside Battle mode, so the queue is only drained here.
        if (m_mode == ModeType.Battle)
            ProcessUnitEvents();
    }

    // control

    public void Appear(GameObject effectPrefab = null, Action onStart = null, Action onDone = null)
    {
        // Starts the unit at the reduced scale so the tween in onStart grows it back; for example,
        // a start scale of (2,2,2) with UnitScale 0.5 begins at (1,1,1) and ends at (2,2,2).
        transform.localScale = m_startScale * BattleSettings.Dissolve.UnitScale;

        // If the coroutine ends early because the dissolve shader, texture or clip is missing,
        // neither callback runs and the scale set above is left as is.
        StartCoroutine(AppearCoroutine(
            BattleSettings.RepickUnitAppear,
            onStart: () => {
                // The gameObject check guards against spawning the effect after the unit has been
                // destroyed during the frames the coroutine waits.
                if (effectPrefab != null && gameObject != null)
                {
                    var effect = Instantiate(effectPrefab, transform.position, Quaternion.identity) as GameObject;
                    if (effect != null)
                    {
                        // The spawned effect is not parented to the unit, so it stays where the
                        // unit stood when the dissolve began.
                        effect.AddComponent<EffectPlayOnce>();
                    }
                }
                TgTween.ScaleTo(transform, m_startScale, 
                                BattleSettings.Dissolve.AppearScaleTime, 
                                BattleSettings.Dissolve.AppearScaleDelay, 
                                false, 
                                BattleSettings.Dissolve.AppearScaleEaseType, 
                                null);
                if (onStart != null)
                    onStart();
            },
            onDone: () => {
                if (onDone != null)
                    onDone();
            }));
    }

    public void Disappear(GameObject effectPrefab = null, Action onStart = null, Action onDone = null)
    {
        StartCoroutine(DisappearCoroutine(
            BattleSettings.RepickUnitDisappear,
            onStart: () => {
                if (effectPrefab != null)
                {
                    var effect = Instantiate(effectPrefab, transform.position, Quaternion.identity) as GameObject;
                    if (effect != null)
                    {
                        effect.AddComponent<EffectPlayOnce>();
                    }
                }
                // Unlike Appear, the scale is not reset first; the tween starts from the current
                // scale and shrinks toward the reduced one.
                TgTween.ScaleTo(transform, m_startScale * BattleSettings.Dissolve.UnitScale, 
                                BattleSettings.Dissolve.DisappearScaleTime, 
                                BattleSettings.Dissolve.DisappearScaleDelay, 
                                false, 
                                BattleSettings.Dissolve.DisappearScaleEaseType, 
                                null);
                if (onStart != null)
                    onStart();
            },
            onDone: () => {
                if (onDone != null)
                    onDone();
            }));
    }

    /// <summary>
    /// Queued events are handled in the next LateUpdate, not at the time of the call.
    /// </summary>
    public void SendEvent(IUnitEvent unitEvent)
    {
        if (m_mode != ModeType.Battle)
        {
            Debug.LogWarning("SendEvent available only in " + ModeType.Battle + " Mode");
            return;
        }
        m_events.Enqueue(unitEvent);
    }

    /// <summary>
    /// Reuses one scratch list to filter out const-material renderers, but ToArray still returns a
    /// new array on each call.
    /// </summary>
    public SkinnedMeshRenderer[] GetSkinnedMeshRenderers()
    {
        m_renderers.Clear();
        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            m_renderers.Add(m_skinnedMeshRenderers[i]);
        }
        return m_renderers.ToArray();
    }

    public void SetSkinnedMeshRenderersActive(bool active)
    {
        foreach (var renderer in m_skinnedMeshRenderers)
        {
            renderer.enabled = active;
        }
    }

    /// <summary>
    /// Only renderers that were enabled and active at Awake are in the array, so passing true never
    /// turns on meshes that started disabled; destroyed renderers are skipped by the Unity null
    /// check.
    /// </summary>
    public void SetMeshRenderersActive(bool active)
    {
        foreach (var renderer in m_meshRenderers)
        {
            if (renderer)
                renderer.enabled = active;
        }
    }

    /// <summary>
    /// Toggles emission only, so particles already emitted keep playing out.
    /// </summary>
    public void SetParticleSystemsActive(bool active)
    {
        foreach (var particle in m_particleSystems)
        {
            particle.enableEmission = active;
        }
    }

    /// <summary>
    /// Averages the positions of all non-null bones of all skinned renderers; a bone shared by two
    /// renderers counts twice. Bones at (0,0,0) and (2,0,0) give (1,0,0).
    /// </summary>
    public Vector3 GetMeshCenter()
    {
        int count = 0;
        Vector3 pos = Vector3.zero;
        foreach (var bones in m_skinnedMeshBones)
        {
            foreach (var bone in bones)
            {
                if (bone == null)
                    continue;

                pos += bone.position;
                count++;
            }
        }

        // With no bones at all, the origin is returned instead of dividing by zero.
        return (count == 0)
            ? Vector3.zero
            : pos / count;
    }

    /// <summary>
    /// Picks the bone nearest to GetMeshCenter; because the comparison is strict, the first bone
    /// found wins a tie, and null is returned when there are no bones.
    /// </summary>
    public Transform GetCenterBone()
    {
        var meshCenter = GetMeshCenter();

        Transform closestBone = null;
        float closestDistance = float.MaxValue;
        foreach (var bones in m_skinnedMeshBones)
        {
            foreach (var bone in bones)
            {
                if (bone == null)
                    continue;
                
                var dist = Vector3.Distance(meshCenter, bone.position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestBone = bone;
                }
            }
        }

        return closestBone;
    }

    /// <summary>
    /// Index i links each Animation to its renderer because InitSkinnedMeshRenderers fills both
    /// arrays in the same loop.
    /// </summary>
    public void PlayAnimationOnSkinnedMesh(AnimationClip clip)
    {
        if (clip == null)
            return;
        
        for (int i = 0; i < m_skinnedMeshAnimations.Length; ++i)
        {
            var animation = m_skinnedMeshAnimations[i];
            if (animation == null)
            {
                Debug.LogWarning("PlayAnimationOnSkinnedMesh: animation == null, name = '" + name + "'");
                continue;
            }

            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            string clipName = clip.name;
            // The clip is registered under its own name the first time, then rewound so each call
            // plays it from the start.
            if (animation.GetClip(clipName) == null)
            {
                animation.AddClip(clip, clipName);
            }
            animation.Rewind(clipName);
            animation.Play(clipName);
        }
    }

    /// <summary>
    /// Checks every skinned-mesh Animation, including those on const-material renderers, and is
    /// true if any clip plays on any of them.
    /// </summary>
    public bool IsAnimationPlayingOnSkinnedMesh()
    {
        foreach (var animation in m_skinnedMeshAnimations)
        {
            if (animation.isPlaying)
                return true;
        }
        return false;
    }

    public bool IsAnimationPlayingOnSkinnedMesh(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;

        foreach (var animation in m_skinnedMeshAnimations)
        {
            if (animation.IsPlaying(name))
                return true;
        }
        return false;
    }

    public void StopAnimationOnSkinnedMesh(AnimationClip clip)
    {
        if (clip == null)
        {
            Debug.LogWarning("Animation clip is null");
            return;
        }

        foreach (var animation in m_skinnedMeshAnimations)
        {
            if (animation)
                animation.Stop(clip.name);
        }
    }
    
    /// <summary>
    /// Stops every clip on each non-const mesh, then poses its object at the clip's last frame by
    /// sampling at clip.length seconds.
    /// </summary>
    public void StopAndSampleLastFrameOnSkinnedMesh(AnimationClip clip)
    {
        if (clip == null)
        {
            Debug.LogWarning("Animation clip is null");
            return;
        }

        for (int i = 0; i < m_skinnedMeshAnimations.Length; ++i)
        {
            var animation = m_skinnedMeshAnimations[i];
            if (animation == null)
            {
                Debug.LogWarning("Animation is null");
                continue;
            }
            
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            animation.Stop();
            animation.gameObject.SampleAnimation(clip, clip.length);
        }
    }
    public void SetMaterial(Material material)
    {
        if (material == null)
            return;

        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            m_skinnedMeshRenderers[i].material = material;
        }
    }

    /// <summary>
    /// Reading .material gives each renderer its own material instance, so changes made through the
    /// action do not touch the shared material that SetDefaultShader restores.
    /// </summary>
    public void ForEachMaterial(Action<Material> action)
    {
        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            action(m_skinnedMeshRenderers[i].material);
        }
    }

    /// <summary>
    /// A null shader is ignored and nothing is pushed; the previous shader animation is removed
    /// from every mesh before the new one is added and played.
    /// </summary>
    public void SetShader(Shader shader, AnimationClip shaderAnimation = null)
    {
        if (shader == null)
            return;

        // save previous shader only if unit not in hit effect
        if (m_skinnedMeshRenderers.Length > 0)
        {
            // If several states are playing, the last one enumerated wins; the clip stays null
            // when none plays.
            AnimationClip animationClip = null;
            // Takes the clip of a state that is playing on the first mesh, and only while that
            // animation component is enabled.
            foreach (AnimationState state in m_skinnedMeshAnimations[0])
            {
                if (m_skinnedMeshAnimations[0].enabled && m_skinnedMeshAnimations[0].IsPlaying(state.name))
                {
                    animationClip = state.clip;
                }
            }

            if (!BattleSettings.HitEffect.Contains(animationClip))
            {
                // Only the first renderer's current shader is recorded; SetPreviousShader later
                // reapplies it to every non-const renderer.
                m_shadersStack.Push(new ShaderInfo(m_skinnedMeshRenderers[0].material.shader, animationClip));
            }
        }

        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            // change shader
            m_skinnedMeshRenderers[i].material.shader = shader;

            // remove previous shader animation
            if (m_shaderAnimation != null && m_skinnedMeshAnimations[i] != null)
            {
                m_skinnedMeshAnimations[i].RemoveClip(m_shaderAnimation);
            }
            
            // add new shader animation
            if (shaderAnimation != null)
            {
                m_skinnedMeshAnimations[i].AddClip(shaderAnimation, shaderAnimation.name);
                m_skinnedMeshAnimations[i].Play(shaderAnimation.name);
            }
        }

        // Remembered so the next SetShader or SetDefaultShader call can remove this clip from the
        // meshes.
        m_shaderAnimation = shaderAnimation;
    }

    public void SetPreviousShader()
    {
        // With nothing saved, the cached default materials are used instead.
        if (m_shadersStack.Count == 0)
        {
            SetDefaultShader();
            return;
        }

        var shaderInfo = m_shadersStack.Pop();
        // SetShader pushes the shader being replaced, so unless a hit-effect clip is playing the
        // stack keeps its size and a second call switches back.
        SetShader(shaderInfo.shader, shaderInfo.animationClip);
    }

    /// <summary>
    /// Replaces each renderer's instance material with the shared one from Awake, which drops any
    /// fresnel or dissolve settings made on the instance; the shader stack is not cleared.
    /// </summary>
    public void SetDefaultShader()
    {
        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_skinnedMeshRenderers[i] == null)
                continue;

            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            // restore default shader
            if (m_defaultShaders != null)
            {
                m_skinnedMeshRenderers[i].material = m_defaultShaders[i];
            }

            // remove previous shader animation
            if (m_shaderAnimation != null && m_skinnedMeshAnimations[i] != null)
            {
                // Every clip on the mesh is stopped, not just the shader animation, before that
                // clip is removed.
                m_skinnedMeshAnimations[i].Stop();
                m_skinnedMeshAnimations[i].RemoveClip(m_shaderAnimation);
            }
        }

        // reassign skin shader
        if (m_unitSkin != null)
            m_unitSkin.SetCurrent();

        m_shaderAnimation = null;
    }

    /// <summary>
    /// Does nothing when the unit has no UnitSkin; otherwise the OnSkinSetted hook runs after the
    /// skin is applied.
    /// </summary>
    public void SetSkin(UnitSkinType skinType)
    {
        if (m_unitSkin == null)
            return;

        m_unitSkin.Set(skinType);
        OnSkinSetted(skinType);
    }

    protected virtual void OnSkinSetted(UnitSkinType skinType) {}

    public bool IsSkinAssigned(UnitSkinType skinType)
    {
        return m_unitSkin != null && m_unitSkin.IsAssigned(skinType);
    }

    /// <summary>
    /// Returns the world bounds of the first skinned renderer only, or a default Bounds when there
    /// is none.
    /// </summary>
    public Bounds GetBounds()
    {
        return (m_skinnedMeshRenderers != null && m_skinnedMeshRenderers.Length > 0) 
            ? m_skinnedMeshRenderers[0].bounds 
            : default(Bounds);
    }

	// helpers
    private void SetMode(ModeType mode)
    {
        switch (mode)
        {
            case ModeType.NotInitialized:
                Debug.LogError("Set " + ModeType.NotInitialized + " Mode not available.");
                return;

            default:
                // OnInit runs before m_mode is assigned, so IsInit is still false inside it and it
                // runs only on the first valid assignment.
                if (!IsInit)
                    OnInit();
                break;
        }

        m_mode = mode;
        switch (mode)
        {
            case ModeType.Default:
                // Both modes leave the collider disabled; UpdateCollider still moves it, because
                // it checks activeInHierarchy rather than enabled.
                SetColliderActive(false);
                SetDefaultShader();
                // Default mode puts back the default materials and destroys the effects held by
                // the anchor.
                EffectAnchor.DestroyAll();
                break;

            case ModeType.Battle:
                SetColliderActive(false);
                EffectAnchor.EnsureFolderExist();
                break;

            // Reached only by a value outside the declared members, since NotInitialized returned
            // earlier.
            default:
                Debug.LogError(string.Format("Case for {0} not implemented", mode));
                break;
        }
     }

    /// <summary>
    /// Passing false excludes inactive objects, and the enabled check drops disabled renderers, so
    /// the array reflects what was visible at Awake.
    /// </summary>
    private void InitMeshRenderers()
    {
        var meshRenderers = new List<MeshRenderer>();
        foreach (var renderer in GetComponentsInChildren<MeshRenderer>(false))
        {
            if (renderer.enabled)
                meshRenderers.Add(renderer);
        }

        m_meshRenderers = meshRenderers.ToArray();
    }
    
    private void InitSkinnedMeshRenderers()
    {
        m_skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        // These arrays match m_skinnedMeshRenderers in length and index, which the material and
        // animation loops rely on.
        m_skinnedMeshBones = new Transform[m_skinnedMeshRenderers.Length][];
        m_skinnedMeshAnimations = new Animation[m_skinnedMeshRenderers.Length];
        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            m_skinnedMeshBones[i] = m_skinnedMeshRenderers[i].bones;
            m_skinnedMeshAnimations[i] = m_skinnedMeshRenderers[i].GetComponent<Animation>();
            if (m_skinnedMeshAnimations[i] == null)
            {
                // Each renderer needs its own Animation to play shader and dissolve clips; added
                // ones are recorded so OnDestroy can remove them.
                m_skinnedMeshAnimations[i] = m_skinnedMeshRenderers[i].gameObject.AddComponent<Animation>();
                m_componentsAddedFromCode.Add(m_skinnedMeshAnimations[i]);
            }
        }
    }

    private void InitParticleSystem()
    {
        m_particleSystems = GetParticleSystems();
    }

    /// <summary>
    /// Virtual so subclasses can choose which particle systems SetParticleSystemsActive toggles.
    /// </summary>
    protected virtual ParticleSystem[] GetParticleSystems()
    {
        return GetComponentsInChildren<ParticleSystem>(false);
    }

    private void InitShaders()
    {
        // Stores the shared materials before any code reads .material and creates instances.
        m_defaultShaders = new Material[m_skinnedMeshRenderers.Length];
        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
            m_defaultShaders[i] = m_skinnedMeshRenderers[i].sharedMaterial;
    }

    private void InitCollider()
    {
        if (m_collider != null)
            return;

        var colliderObj = new GameObject("BoxCollider");
        var boxCollider = colliderObj.AddComponent<BoxCollider>();
        boxCollider.transform.parent = gameObject.transform;
        boxCollider.transform.localPosition = Vector3.zero;
        boxCollider.transform.localRotation = Quaternion.identity;
        // The box has zero depth along local z, so after LookAt turns z toward the camera its flat
        // face points at the camera.
        boxCollider.size = new Vector3(9, 9, 0);

        m_collider = boxCollider;
        m_colliderTransform = boxCollider.transform;
    }

    private void SetColliderActive(bool active)
    {
        if (m_collider != null && m_collider.gameObject != null)
        {
            m_collider.enabled = active;
        }
    }

    private void UpdateCollider()
    {
        // update collider transform to look at battle camera
        if (!m_collider.gameObject.activeInHierarchy)
            return;

        // Keeps the collider on the center bone, then turns it toward the battle camera when one
        // exists.
        m_colliderTransform.position = m_center.position;
        if (CameraController.BattleCamera != null && 
            CameraController.BattleCamera.gameObject != null)
        {
            m_colliderTransform.LookAt(CameraController.BattleCamera.transform.position);
        }
    }

    private void ResetCollider()
    {
        // Destroys the child object made in InitCollider and clears both references, so a later
        // InitCollider would build a new one.
        if (m_collider != null)
        {
            if (m_collider.gameObject != null)
                Destroy(m_collider.gameObject);
            m_collider = null;
            m_colliderTransform = null;
        }
    }

    // fresnel

    private void SetFresnelActive(bool active)
    {
        // Requires an initialised unit; setting the current value again returns early without
        // touching the materials.
        if (!IsInit)
        {
            Debug.LogWarning("SetFresnelActive not available in " + ModeType.NotInitialized + " Mode");
            return;
        }
        if (m_fresnelActive == active)
            return;

        // Turning off writes white and zero strength; turning on writes the colour and strength
        // from BattleSettings.
        var color = (!active) ? Color.white : BattleSettings.FresnelColor;
        var strength = (!active) ? 0.0f : BattleSettings.FresnelOutlineStrength;

        for (int i = 0; i < m_skinnedMeshRenderers.Length; ++i)
        {
            if (m_renderersWithConstMaterial.Contains(m_skinnedMeshRenderers[i]))
                continue;

            m_skinnedMeshRenderers[i].material.SetColor("_FresnelColor", color);
            m_skinnedMeshRenderers[i].material.SetFloat("_OutlineStrength", strength);
        }

        m_fresnelActive = active;
    }

    // appear/disappear

    private IEnumerator AppearCoroutine(AnimationClip clip, Action onStart, Action onDone)
    {
        // Missing shader, texture or clip ends the coroutine before anything changes.
        if (m_dissolveShader == null || m_dissolveTexture == null || clip == null)
            yield break;
        var animationName = clip.name;

        // Skinned renderers are switched on first so the dissolve is visible from its first frame.
        SetSkinnedMeshRenderersActive(true);

        SetShader(m_dissolveShader);
        ForEachMaterial(material => {
            material.SetTexture("_Dissolve", m_dissolveTexture);
        });
        PlayAnimationOnSkinnedMesh(clip);

        // One frame passes before plain meshes and particles are hidden; onStart then gets its own
        // frame before the loop polls the clip each frame until no mesh plays it.
        yield return null;
        SetMeshRenderersActive(false);
        SetParticleSystemsActive(false);

        if (onStart != null)
        {
            onStart();
            yield return null;
        }

        while (IsAnimationPlayingOnSkinnedMesh(animationName))
        {
            yield return null;
        }

        // Ends by restoring default materials and showing meshes and particles again before
        // onDone.
        SetDefaultShader();
        SetMeshRenderersActive(true);
        SetParticleSystemsActive(true);

        if (onDone != null)
            onDone();
    }

    private IEnumerator DisappearCoroutine(AnimationClip clip, Action onStart, Action onDone)
    {
        // Same steps as AppearCoroutine, but at the end the dissolve shader stays applied and
        // meshes and particles stay hidden.
        if (m_dissolveShader == null || m_dissolveTexture == null || clip == null)
            yield break;
        var clipName = clip.name;

        SetShader(m_dissolveShader);
        ForEachMaterial(material => {
            material.SetTexture("_Dissolve", m_dissolveTexture);
        });
        PlayAnimationOnSkinnedMesh(clip);

        yield return null;
        SetMeshRenderersActive(false);
        SetParticleSystemsActive(false);

        if (onStart != null)
        {
            onStart();
            yield return null;
        }

        while (IsAnimationPlayingOnSkinnedMesh(clipName))
        {
            yield return null;
        }

        if (onDone != null)
            onDone();
    }

    // event processing
    private void ProcessUnitEvents()
    {
        // Drains the whole queue in one frame; an event queued while a handler runs is handled in
        // the same loop.
        while (m_events.Count > 0)
        {
            var evt = m_events.Dequeue();
            switch (evt.Type)
            {
                case Veltelix.Battle.UnitEventType.AddCondition:
                {
                    UnitCondition condition = (UnitCondition)evt.Param;
                    OnAddCondition(condition);
                    break;
                }
                case Veltelix.Battle.UnitEventType.RemoveCondition:
                {
                    UnitCondition condition = (UnitCondition)evt.Param;
                    OnRemoveCondition(condition);
                    break;
                }
                case Veltelix.Battle.UnitEventType.Spawn:
                {
                    OnSpawn();
                    break;
                }
                case Veltelix.Battle.UnitEventType.Death:
                {
                    // The parameter is compared as an int with UnitEventSide.Self, so only this
                    // unit's own death triggers OnDeath.
                    if ((int)evt.Param == (int)Veltelix.Battle.UnitEventSide.Self)
                        OnDeath();
                    break;
                }
            }
        }
    }

    protected virtual void OnSpawn() { }
    
    protected virtual void OnDeath()
    {
        // Clearing the queue ends the drain loop, so events queued behind a death are dropped;
        // overrides need to call the base to keep this.
        m_events.Clear();
    }

    protected virtual void OnAddCondition(UnitCondition condition) { }

    protected virtual void OnRemoveCondition(UnitCondition condition) { }

    // fields

    [SerializeField]
    private List<SkinnedMeshRenderer> m_renderersWithConstMaterial = new List<SkinnedMeshRenderer>();

    private Bounds m_startBounds;

    /// <summary>
    /// Filled in Awake; the bone and Animation arrays below share its indexing.
    /// </summary>
    private SkinnedMeshRenderer[] m_skinnedMeshRenderers;
    private Transform[][] m_skinnedMeshBones;
    private Animation[] m_skinnedMeshAnimations;

    private MeshRenderer[] m_meshRenderers;
    private ParticleSystem[] m_particleSystems;

    /// <summary>
    /// Shaders replaced by SetShader, popped by SetPreviousShader; cleared on enable and destroy.
    /// </summary>
    private Stack<ShaderInfo> m_shadersStack = new Stack<ShaderInfo>();
    private Material[] m_defaultShaders;
    private AnimationClip m_shaderAnimation;

    private Transform m_center;

    private Animation m_animation;
    private AnimPlayer m_animPlayer;
    private UnitEffectAnchor m_effectAnchor;
    private SwapEffect m_swapEffect;
    private UnitSkin m_unitSkin;

    // collision
    private Collider m_collider;
    private Transform m_colliderTransform;

    private Vector3 m_startScale = Vector3.one;

    /// <summary>
    /// The capacity of ten is only the starting size; the queue grows as needed.
    /// </summary>
    private Queue<IUnitEvent> m_events = new Queue<IUnitEvent>(10);

    private List<Behaviour> m_componentsAddedFromCode = new List<Behaviour>();

    // dissolve
    private Shader m_dissolveShader;
    private Texture2D m_dissolveTexture;
    
    private bool m_fresnelActive;

    /// <summary>
    /// Scratch list reused by GetSkinnedMeshRenderers on each call.
    /// </summary>
    List<SkinnedMeshRenderer> m_renderers = new List<SkinnedMeshRenderer>();
}
