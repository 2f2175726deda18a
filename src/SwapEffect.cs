/*
 * Plays the visual for a battle unit that changes slots. The unit's own transform is tweened to
 * the destination while a clone of it appears there, a mesh generated along the path curve is
 * shown, and a particle effect and a sound play. The component sits on the unit next to
 * UnitBehaviour. Start builds a separate mesh object, while the clone and the particle effect are
 * created on first use and reused after that. Update hides the mesh once its animation stops,
 * deactivates the clone once its skinned animation ends, and keeps the particles on the unit;
 * OnDestroy removes these separate objects.
 */
using System;
using UnityEngine;
using Veltelix.Battle;
using Veltelix.BattleLogic;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SwapEffect : MonoBehaviour
{
    /// <summary>
    /// Line leaves the path curve null, while Front and Back select the front or back path curves
    /// from BattleSettings.Swap.
    /// </summary>
    public enum Mode
    {
        Line = 0,
        Front = 1,
        Back = 2
    }

    /// <summary>
    /// True from the moment Play enables the renderer until Update sees that the mesh animation has
    /// stopped.
    /// </summary>
    public bool IsPlaying
    {
        get { return m_meshRenderer != null && m_meshRenderer.enabled; }
    }

    private UnitBehaviour m_unitBehaviour = null;
    private UnitBehaviour m_unitCloneBehaviour = null;
    private GameObject m_effect = null;
    private ParticleSystem[] m_effectParticles = null;

    private MeshRenderer m_meshRenderer = null;
    private MeshFilter m_meshFilter = null;
    private Mesh m_mesh = null;
    private Animation m_meshAnimation = null;

    /// <summary>
    /// Play depends on the renderer, filter and Animation that Start creates here.
    /// </summary>
    private void Start()
    {
        m_unitBehaviour = GetComponent<UnitBehaviour>();
        if (m_unitBehaviour == null)
        {
            Debug.LogError("Unit Behaviour component not found");
        }

        // The mesh object is not parented to the unit, so it stays put while the unit moves; it
        // goes under the effects pool when one exists.
        GameObject meshGameObject = new GameObject("Swap Effect Mesh");
        meshGameObject.transform.position = Vector3.zero;
        meshGameObject.transform.rotation = Quaternion.identity;
        if (EtherWorldCore.AbilityEffectsPool != null)
        {
            meshGameObject.transform.parent = EtherWorldCore.AbilityEffectsPool.transform;
        }

        m_meshRenderer = meshGameObject.AddComponent<MeshRenderer>();
        m_meshFilter = meshGameObject.AddComponent<MeshFilter>();
        m_meshAnimation = meshGameObject.AddComponent<Animation>();

        // Each instance renders with its own copy of the configured material.
        m_meshRenderer.material = new Material(BattleSettings.Swap.MeshMaterial);
        m_meshRenderer.enabled = false;
    }

    private void Update()
    {
        // Keeps the particle effect on the moving unit every frame while the effect is active.
        if (m_effect != null && m_effect.activeInHierarchy)
        {
            m_effect.transform.position = transform.position;
        }

        if (m_meshAnimation != null && m_meshAnimation.gameObject != null)
        {
            // Hides the mesh as soon as its animation is not playing, so with no mesh clip
            // configured it disappears on the next Update.
            if (!m_meshAnimation.isPlaying)
            {
                m_meshRenderer.enabled = false;
            }
        }

        if (m_unitCloneBehaviour != null && m_unitCloneBehaviour.gameObject != null)
        {
            // The clone at the destination is deactivated rather than destroyed once its skin
            // animation ends, so the next Play can reuse it.
            if (!m_unitCloneBehaviour.IsAnimationPlayingOnSkinnedMesh())
            {
                m_unitCloneBehaviour.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Frees the generated mesh; Play calls this before building a new mesh, and OnDestroy calls it
    /// for the last one.
    /// </summary>
    private void EnsureMeshDestroyed()
    {
        if (m_mesh != null)
        {
            Destroy(m_mesh);
        }
    }

    /// <summary>
    /// The mesh object, clone and effect are not children of this unit, so destroying the unit
    /// would leave them in place without these calls.
    /// </summary>
    private void OnDestroy()
    {
        EnsureMeshDestroyed();

        if (m_unitCloneBehaviour != null && m_unitCloneBehaviour.gameObject != null)
        {
            Destroy(m_unitCloneBehaviour.gameObject);
            m_unitCloneBehaviour = null;
        }

        if (m_meshRenderer != null && m_meshRenderer.gameObject != null)
        {
            Destroy(m_meshRenderer.gameObject);
            m_meshRenderer = null;
            m_meshFilter = null;
            m_meshAnimation = null;
        }

        if (m_effect != null && m_effect.gameObject != null)
        {
            Destroy(m_effect.gameObject);
            m_effect = null;
        }
    }

    private void EnsureUnitCloneExist()
    {
        if (m_unitCloneBehaviour == null || m_unitCloneBehaviour.gameObject == null)
        {
            // Instantiate copies the unit's whole GameObject, and the copy's SwapEffect is
            // destroyed so the clone doesn't build its own mesh and clone.
            m_unitCloneBehaviour = Instantiate(m_unitBehaviour) as UnitBehaviour;
            Destroy(m_unitCloneBehaviour.SwapEffect);

            // Only the clone's skinned meshes stay visible: particle emission is turned off, plain
            // mesh renderers are disabled, shadows are turned off and the clone material is
            // applied.
            foreach (ParticleSystem particleSystem in m_unitCloneBehaviour.GetComponentsInChildren<ParticleSystem>())
            {
                particleSystem.enableEmission = false;
            }
            foreach (MeshRenderer meshRenderer in m_unitCloneBehaviour.GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.enabled = false;
            }
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in m_unitCloneBehaviour.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                skinnedMeshRenderer.castShadows = false;
                skinnedMeshRenderer.receiveShadows = false;
            }
            m_unitCloneBehaviour.SetMaterial(BattleSettings.Swap.UnitCloneMaterial);
        }
    }

    /// <summary>
    /// Returns without invoking onComplete when the positions match. A long move means Left to
    /// Right or Right to Left; for example, Left to Center is short and uses the short curve, time
    /// and segment count.
    /// </summary>
    public void Play(Mode mode, UnitSide unitSide, UnitPos currentPosition, UnitPos newPosition, Action onComplete)
    {
        if (currentPosition == newPosition) { return; }

        bool longDistance = ((currentPosition == UnitPos.Left && newPosition == UnitPos.Right) || (currentPosition == UnitPos.Right && newPosition == UnitPos.Left));
        Play(unitSide, currentPosition, newPosition, mode, longDistance, onComplete);
    }

    private void Play(UnitSide unitSide, UnitPos currentPosition, UnitPos newPosition, Mode mode, bool longDistance, System.Action onComplete)
    {
        // If the unit already stands at end, nothing plays and onComplete is not invoked, although
        // the clone has already been ensured.
        EnsureUnitCloneExist();

        // Row 1 of WorldPos holds the Agressor slots and row 0 the other side's, indexed by the
        // UnitPos value.
        var end = unitSide == UnitSide.Agressor ? BattlefieldView.WorldPos[1, (int)newPosition] : BattlefieldView.WorldPos[0, (int)newPosition];

        if (transform.position == end) { return; }

        // create swapeffect unit clone
        m_unitCloneBehaviour.gameObject.SetActive(true);
        m_unitCloneBehaviour.transform.localScale = m_unitBehaviour.transform.localScale;
        m_unitCloneBehaviour.transform.position = end;
        m_unitCloneBehaviour.transform.rotation = m_unitBehaviour.transform.rotation;
        m_unitCloneBehaviour.PlayAnimationOnSkinnedMesh(BattleSettings.Swap.UnitCloneSkinAnimation);

        // Backward is relative to the side: for Agressor it is a move to a lower UnitPos value,
        // and for the other side a move to a higher one. It mirrors the path curve and flips the
        // mesh offset.
        bool backward = unitSide == UnitSide.Agressor ? currentPosition > newPosition : currentPosition < newPosition;

        // create mesh
        m_meshRenderer.enabled = true;
        var bounds = m_unitBehaviour.GetBounds();
        // The mesh object sits at the origin, one unit above the unit's bounds center. Its
        // rotation faces from the unit toward end and is then turned 90° or 270° about Y depending
        // on the side.
        m_meshFilter.transform.position = new Vector3(0, bounds.center.y + 1, 0);
        
        m_meshFilter.transform.rotation = Quaternion.LookRotation(end - transform.position);
        m_meshFilter.transform.rotation *= unitSide == UnitSide.Agressor ? Quaternion.Euler(0, 90, 0) : Quaternion.Euler(0, 270, 0);
        
        // Rotation about Z by MeshZLocalRotation, handed to GenerateMesh.
        var rot = mode == Mode.Front || mode == Mode.Back ? Quaternion.Euler(0, 0, BattleSettings.Swap.MeshZLocalRotation) : Quaternion.Euler(0, 0, BattleSettings.Swap.MeshZLocalRotation);

        // The same curve drives both the tween offset and the mesh shape, so the mesh follows the
        // unit's path.
        AnimationCurve meshCurve;
        if (longDistance)
        {
            meshCurve = null;
            if (mode == Mode.Front) { meshCurve = BattleSettings.Swap.LongFrontPath; }
            else if (mode == Mode.Back) { meshCurve = BattleSettings.Swap.LongBackPath; }
            if (meshCurve != null) { if (backward) { meshCurve = MirrorCurve(meshCurve); } }

            // Moves this unit's own transform to end after MoveDelay, and onComplete is handed to
            // the tween.
            TgTween.MoveTo(transform, end, BattleSettings.Swap.LongPathTime, BattleSettings.Swap.MoveDelay, false, Space.World, null, meshCurve, null, null, null, onComplete);

            // The previous mesh is destroyed first, so repeated swaps don't keep earlier meshes;
            // the new mesh spans from start to end with the height of the unit's bounds.
            EnsureMeshDestroyed();
            m_mesh = CurveToMesh.GenerateMesh(transform.position, end, meshCurve, null, bounds.size.y, BattleSettings.Swap.LongMeshSegments, rot);
            m_meshFilter.mesh = m_mesh;
        }
        else
        {
            meshCurve = null;
            if (mode == Mode.Front) { meshCurve = BattleSettings.Swap.ShortFrontPath; }
            else if (mode == Mode.Back) { meshCurve = BattleSettings.Swap.ShortBackPath; }
            if (meshCurve != null) { if (backward) { meshCurve = MirrorCurve(meshCurve); } }

            TgTween.MoveTo(transform, end, BattleSettings.Swap.ShortPathTime, BattleSettings.Swap.MoveDelay, false, Space.World, null, meshCurve, null, null, null, onComplete);
			EnsureMeshDestroyed();
			m_mesh = CurveToMesh.GenerateMesh(transform.position, end, meshCurve, null, bounds.size.y, BattleSettings.Swap.ShortMeshSegments, rot);
			m_meshFilter.mesh = m_mesh;
        }

        if (BattleSettings.Swap.MeshAnimation)
        {
            // The clip is looked up by name and added to the Animation component on first use.
            AnimationState animationState = m_meshAnimation[BattleSettings.Swap.MeshAnimation.name];
            if (animationState == null) { m_meshAnimation.AddClip(BattleSettings.Swap.MeshAnimation, BattleSettings.Swap.MeshAnimation.name); }
            m_meshAnimation.Play(BattleSettings.Swap.MeshAnimation.name);
        }

        // bring meshes closer to camera
        if (backward)
            m_meshFilter.transform.Translate(Vector3.back * 2);
        else
            m_meshFilter.transform.Translate(Vector3.forward * 2);

        // reset rotation
        m_meshFilter.transform.rotation = Quaternion.identity;

        // The unit's own skin animation is optional and plays only when one is configured.
        if (BattleSettings.Swap.UnitSkinAnimation != null)
        {
            m_unitBehaviour.PlayAnimationOnSkinnedMesh(BattleSettings.Swap.UnitSkinAnimation);
        }
        // Creates or restarts the particle effect at the unit's current position.
        CreateEffect();

        Audio.Sound sound = GameConst.GetSound(MgSound.BATTLE_SWAP_EFFECT);
        if (unitSide == UnitSide.Agressor)
        {
            Audio.SoundManager.Singleton.PlaySoundOneShot(sound);
        }
        else
        {
            // Enemy swaps play at EnemySwapVolume, and that volume is set on a new Sound filled by
            // Copy rather than on the Sound that GetSound returned.
            Audio.Sound clone = new Audio.Sound();
            clone.Copy(sound);
            clone.Volume = BattleSettings.Sound.EnemySwapVolume;
            Audio.SoundManager.Singleton.PlaySoundOneShot(clone);
        }
    }

    private void CreateEffect()
    {
        // Nothing plays when no prefab is configured.
        if (BattleSettings.Swap.EffectPrefab == null) { return; }

        if (m_effect == null)
        {
            m_effect = Instantiate(BattleSettings.Swap.EffectPrefab) as GameObject;
            // The particle systems, inactive ones included, are cached once for later restarts.
            m_effectParticles = m_effect.GetComponentsInChildren<ParticleSystem>(true);
        }
        else
        {
            // On reuse, switching the object off and on with particle time reset to 0 replays the
            // effect from its start.
            m_effect.SetActive(false);
            foreach (ParticleSystem particle in m_effectParticles) { particle.time = 0; }
            m_effect.SetActive(true);
        }
        m_effect.transform.position = transform.position;
    }

    /// <summary>
    /// Keeps key times and tangent modes and negates values and tangents, which flips the path
    /// offset to the other side; for example, a key (0.5, 1.2) with out tangent 3 becomes (0.5,
    /// -1.2) with out tangent -3.
    /// </summary>
    private AnimationCurve MirrorCurve(AnimationCurve curve)
    {
        AnimationCurve result = new AnimationCurve();
        foreach (Keyframe key in curve.keys)
        {
            Keyframe newKey = new Keyframe(key.time, -key.value);
            newKey.tangentMode = key.tangentMode;
            newKey.inTangent = -key.inTangent;
            newKey.outTangent = -key.outTangent;
            result.AddKey(newKey);
        }
        return result;
    }
}
