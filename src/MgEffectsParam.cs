/*
 * Holds effect settings as private serialized fields that Unity fills from the asset, each exposed
 * through a getter-only property, so other code reads them but never writes them. The only code
 * here that changes a field is tryValidate, which runs the base class's checks and then restores a
 * usable collapse list, counting that change in errorCount. CollapseDistribution holds the one
 * piece of logic: it turns a share into evenly spaced indices among a given count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// Timing and look of the metagame's effects: the camera and island moves, the zone sphere, the
/// world collapse, the outline glow and the windows that follow a quest or an ability. It holds
/// the automatic building's settings too, as MgAutoBuildParam does. Like those, the effects are
/// read from the Unity asset only and have no protobuf field numbers.
/// </summary>
[Serializable, ProtoContract]
public class MgEffectsParam : MgAutoBuildParam
{
    /// <summary>
    /// Delays, durations, sizes and alphas are stored as given: nothing here checks their ranges,
    /// so a negative delay or a zero duration reaches the effect code unchanged.
    /// </summary>
    [SerializeField] private float _cameraMoveDelay;
    [SerializeField] private iTween.EaseType _cameraMoveEaseType;
    [SerializeField] private AnimationCurve _islandMoveCurve;
    /// <summary>
    /// Vector3 values are kept exactly as stored; nothing normalizes _islandRotation or
    /// _collapseVector.
    /// </summary>
    [SerializeField] private Vector3 _islandRotation;
    [SerializeField] private iTween.EaseType _islandRotationEaseType;
    [SerializeField] private float _initialSphereSize;
    [SerializeField] private float _finalSphereSize;
    [SerializeField] private float _initialSphereAlpha;
    [SerializeField] private float _finalSphereAlpha;
    [SerializeField] private float _sphereSpawnDelay;
    [SerializeField] private float _sphereSpawnDuration;
    [SerializeField] private float _sphereAlphaDelay;
    [SerializeField] private float _sphereAlphaDuration;
    [SerializeField] private AnimationCurve _sphereAnimationCurve;
    [SerializeField] private AnimationCurve _sphereAlphaAnimationCurve;
    [SerializeField] private float _backgroundInitialAlpha;
    [SerializeField] private float _backgroundFinalAlpha;
    [SerializeField] private float _backgroundDelay;
    [SerializeField] private float _backgroundDuration;
    /// <summary>
    /// Created here, so the field already holds a ShakeCamera before any asset data is applied.
    /// </summary>
    [SerializeField] private ShakeCamera _cameraShake = new ShakeCamera();
    [SerializeField] private float _collapseDelayBeforeStarting;
    [SerializeField] private float _collapseDelay;
    [SerializeField] private float _collapseDuration;
    [SerializeField] private Vector3 _collapseVector;
    [SerializeField] private AnimationCurve _collapseEaseCurve;
    /// <summary>
    /// Starts empty; tryValidate replaces a null or empty list with one holding a single default
    /// entry.
    /// </summary>
    [SerializeField] private List<CollapseDistribution> _collapseDist = new List<CollapseDistribution>();
    [SerializeField] private AnimationCurve _outlineGlowOnBlockPlacedCurve;
    [SerializeField] private AnimationCurve _outlineGlowOnZoneCompletedCurve;
    [SerializeField] private float _blockPhantomDelay;
    [SerializeField] private float _unitSpawnDelay;
    [SerializeField] private float _bossSpawnShowUIDelay;
    [SerializeField] private float _fingerTapHintDelay;
    [SerializeField] private float _bonusBlocksMessageDelay;
    [SerializeField] private float _storyDialogDelay;
    [SerializeField] private float _questCompletedAutoLootDelay;
    [SerializeField] private float _questCompletedCameraDelay;
    [SerializeField] private float _questCompletedCameraDuration;
    [SerializeField] private float _questCompletedHideUIDelay;
    [SerializeField] private float _questCompletedMessageDelay;
    [SerializeField] private float _wowWindowRarityDelay;
    [SerializeField] private float _wowWindowRarityDuration;
    [SerializeField] private bool _unitRenderLoadAsync;
    [SerializeField] private float _mgAbilityWindowTransitionDelay;
    [SerializeField] private float _mgAbilityWindowTransitionDuration;
    [SerializeField] private AnimationCurve _mgAbilityWindowTransitionCurve;
    [SerializeField] private float _mgAbilityWindowAlphaDelay;
    [SerializeField] private float _mgAbilityWindowAlphaDuration;
    [SerializeField] private AnimationCurve _mgAbilityWindowAlphaCurve;
    [SerializeField] private float _mgAbilityWindowShowAbilityDelay;
    [SerializeField] private float _mgAbilityWindowShowButtonsDelay;
    [SerializeField] private float _mgAbilityWindowHideWorldDelay;
    [SerializeField] private float _mgAbilityWindowChangeLayerDelay;
    [SerializeField] private float _mgAbilityWindowWowTextDelay;

    /// <summary>
    /// The getters return the stored values directly. Curves and cameraShake are reference types,
    /// so changing one through its getter changes it for every reader of these settings.
    /// </summary>
    public float cameraMoveDelay { get { return _cameraMoveDelay; } }
    public iTween.EaseType cameraMoveEaseType { get { return _cameraMoveEaseType; } }
    public AnimationCurve islandMoveCurve { get { return _islandMoveCurve; } }
    public Vector3 islandRotation { get { return _islandRotation; } }
    public iTween.EaseType islandRotationEaseType { get { return _islandRotationEaseType; } }
    public float initialSphereSize { get { return _initialSphereSize; } }
    public float finalSphereSize { get { return _finalSphereSize; } }
    public float initialSphereAlpha { get { return _initialSphereAlpha; } }
    public float finalSphereAlpha { get { return _finalSphereAlpha; } }
    public float sphereSpawnDelay { get { return _sphereSpawnDelay; } }
    public float sphereSpawnDuration { get { return _sphereSpawnDuration; } }
    public float sphereAlphaDelay { get { return _sphereAlphaDelay; } }
    public float sphereAlphaDuration { get { return _sphereAlphaDuration; } }
    public AnimationCurve sphereAnimationCurve { get { return _sphereAnimationCurve; } }
    public AnimationCurve sphereAlphaAnimationCurve { get { return _sphereAlphaAnimationCurve; } }
    public float backgroundInitialAlpha { get { return _backgroundInitialAlpha; } }
    public float backgroundFinalAlpha { get { return _backgroundFinalAlpha; } }
    public float backgroundDelay { get { return _backgroundDelay; } }
    public float backgroundDuration { get { return _backgroundDuration; } }
    public ShakeCamera cameraShake { get { return _cameraShake; } }
    public float collapseDelayBeforeStarting { get { return _collapseDelayBeforeStarting; } }
    public float collapseDelay { get { return _collapseDelay; } }
    public float collapseDuration { get { return _collapseDuration; } }
    public Vector3 collapseVector { get { return _collapseVector; } }
    public AnimationCurve collapseEaseCurve { get { return _collapseEaseCurve; } }
    /// <summary>
    /// AsReadOnly wraps the list without copying it, so callers cannot add or remove entries yet
    /// still see the entry that tryValidate adds. Each read makes a new wrapper.
    /// </summary>
    public ReadOnlyCollection<CollapseDistribution> collapseDist { get { return _collapseDist.AsReadOnly(); } }
    public AnimationCurve outlineGlowOnBlockPlacedCurve { get { return _outlineGlowOnBlockPlacedCurve; } }
    public AnimationCurve outlineGlowOnZoneCompletedCurve { get { return _outlineGlowOnZoneCompletedCurve; } }
    public float blockPhantomDelay { get { return _blockPhantomDelay; } }
    public float unitSpawnDelay { get { return _unitSpawnDelay; } }
    public float bossSpawnShowUIDelay { get { return _bossSpawnShowUIDelay; } }
    public float fingerTapHintDelay { get { return _fingerTapHintDelay; } }
    public float bonusBlocksMessageDelay { get { return _bonusBlocksMessageDelay; } }
    public float storyDialogDelay { get { return _storyDialogDelay; } }
    public float questCompletedAutoLootDelay { get { return _questCompletedAutoLootDelay; } }
    public float questCompletedCameraDelay { get { return _questCompletedCameraDelay; } }
    public float questCompletedCameraDuration { get { return _questCompletedCameraDuration; } }
    public float questCompletedHideUIDelay { get { return _questCompletedHideUIDelay; } }
    public float questCompletedMessageDelay { get { return _questCompletedMessageDelay; } }
    public float wowWindowRarityDelay { get { return _wowWindowRarityDelay; } }
    public float wowWindowRarityDuration { get { return _wowWindowRarityDuration; } }
    public bool unitRenderLoadAsync { get { return _unitRenderLoadAsync; } }
    public float mgAbilityWindowTransitionDelay { get { return _mgAbilityWindowTransitionDelay; } }
    public float mgAbilityWindowTransitionDuration { get { return _mgAbilityWindowTransitionDuration; } }
    public AnimationCurve mgAbilityWindowTransitionCurve { get { return _mgAbilityWindowTransitionCurve; } }
    public float mgAbilityWindowAlphaDelay { get { return _mgAbilityWindowAlphaDelay; } }
    public float mgAbilityWindowAlphaDuration { get { return _mgAbilityWindowAlphaDuration; } }
    public AnimationCurve mgAbilityWindowAlphaCurve { get { return _mgAbilityWindowAlphaCurve; } }
    public float mgAbilityWindowShowAbilityDelay { get { return _mgAbilityWindowShowAbilityDelay; } }
    public float mgAbilityWindowShowButtonsDelay { get { return _mgAbilityWindowShowButtonsDelay; } }
    public float mgAbilityWindowHideWorldDelay { get { return _mgAbilityWindowHideWorldDelay; } }
    public float mgAbilityWindowChangeLayerDelay { get { return _mgAbilityWindowChangeLayerDelay; } }
    public float mgAbilityWindowWowTextDelay { get { return _mgAbilityWindowWowTextDelay; } }

    /// <summary>
    /// Base checks run first; this class then adds exactly one to errorCount when the collapse list
    /// had no entries.
    /// </summary>
    public override void tryValidate()
    {
        base.tryValidate();
        // A null list is first replaced by an empty one and then gets the default entry like any
        // empty list, so the null case also counts as one error.
        if (_collapseDist == null)
            _collapseDist = new List<CollapseDistribution>();
        // The collapse picks a layer's distribution by index, so it needs at least one.
        if (_collapseDist.Count == 0)
        {
            _collapseDist.Add(new CollapseDistribution());
            errorCount++;
        }
    }

    /// <summary>
    /// How often, within one layer of the collapsing world, the next falling piece waits one more
    /// step: at stepShare of the layer's pieces, spread evenly.
    /// </summary>
    [Serializable]
    public class CollapseDistribution
    {
        /// <summary>
        /// Defaults to 1, so the entry that tryValidate adds puts a step at every index.
        /// </summary>
        [SerializeField] private float _stepShare = 1f;

        /// <summary>
        /// The indices among count pieces at which a step is taken: stepShare 0.5 of 6 gives 0, 2
        /// and 4; 1 gives every index and 0 none.
        /// </summary>
        public List<int> getNumbers(int count)
        {
            var numbers = new List<int>();
            // Rounds the share to a whole number of steps and clamps it to 0 through count. Count
            // 10 with share 0.25 gives 2.5, which Mathf.RoundToInt rounds to the even 2; a share
            // above 1 gives count, and one below 0 gives 0.
            int steps = Mathf.Clamp(Mathf.RoundToInt(count * _stepShare), 0, count);
            // With zero steps, including when count is 0, the loop never runs, so the division
            // below never divides by zero.
            for (int i = 0; i < steps; i++)
            {
                // Integer division spreads the steps evenly: count 10 with 3 steps gives 0, 3 and
                // 6, since 10/3 and 20/3 truncate. Because steps is at most count, the indices
                // rise strictly and stay below count.
                numbers.Add(i * count / steps);
            }
            return numbers;
        }
    }
}
