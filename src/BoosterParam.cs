using System;
using UnityEngine;

/// <summary>
/// Timing of the booster's appearance and its rings' spin, and where the booster models of each
/// skin lie.
/// </summary>
[Serializable]
public class BoosterParam : GameParamBase
{
    [SerializeField] private float _boosterAppearanceTime = 0.5f;
    [SerializeField] private float _boosterDisappearanceTime = 0.5f;
    /// <summary>
    /// Speed of a spinning ring over the spin.
    /// </summary>
    [SerializeField] private AnimationCurve _ringSpeedCurve;
    /// <summary>
    /// A ring spins idle this long, give or take ringIdleRotateDeviation, before it stops.
    /// </summary>
    [SerializeField] private float _ringIdleRotateTime;
    [SerializeField] private float _ringIdleRotateDeviation;
    [SerializeField] private float _ringStopTime;
    /// <summary>
    /// Resource path of the booster model by BoosterSkinType, so indexing by (int)skinType assumes
    /// the enum values run from 0 with no gaps.
    /// </summary>
    [SerializeField] private string[] _iconPaths = new string[Enum.GetValues(typeof(SharedTypes.BoosterSkinType)).Length];

    public float boosterAppearanceTime { get { return _boosterAppearanceTime; } }
    public float boosterDisappearanceTime { get { return _boosterDisappearanceTime; } }
    public AnimationCurve ringSpeedCurve { get { return _ringSpeedCurve; } }
    public float ringIdleRotateTime { get { return _ringIdleRotateTime; } }
    public float ringIdleRotateDeviation { get { return _ringIdleRotateDeviation; } }
    public float ringStopTime { get { return _ringStopTime; } }

    /// <summary>
    /// The resource path of the booster model of a skin.
    /// </summary>
    public string GetIconPath(SharedTypes.BoosterSkinType skinType)
    {
        return _iconPaths[(int)skinType];
    }

    public override void tryValidate()
    {
        clampL(ref _boosterAppearanceTime, 0f);
        clampL(ref _boosterDisappearanceTime, 0f);
        clampL(ref _ringIdleRotateTime, 0f);
        // The deviation is subtracted from the idle time, which must not go below 0.
        clamp(ref _ringIdleRotateDeviation, 0f, _ringIdleRotateTime);
        clampL(ref _ringStopTime, 0f);
    }
}
