/*
 * Inspector-set curves, delays, durations, zoom values and offsets for an automatic build
 * sequence, each exposed through a plain getter. The class carries ProtoContract, but no field has
 * a ProtoMember tag, so the values come from Unity serialization.
 */
using ProtoBuf;
using System;
using UnityEngine;

[Serializable, ProtoContract]
public class MgAutoBuildParam : GameParamBase
{
	/// <summary>
	/// Curves and the clip are asset references that stay null until assigned in the inspector.
	/// </summary>
	[SerializeField] private AnimationCurve _autoBuildZoomOutEaseCurve;
	[SerializeField] private float _autoBuildZoomOutDelay;
	[SerializeField] private float _autoBuildZoomOutDuration;
	[SerializeField] private float _autoBuildZoomOutDistance;
	[SerializeField] private AnimationCurve _autoBuildMoveEaseCurve;
	[SerializeField] private AnimationCurve _autoBuildScaleEaseCurve;
	[SerializeField] private AnimationClip _autoBuildModuleAnimation;
	/// <summary>
	/// Offset applied to the start position, as a 3D vector with no bound applied.
	/// </summary>
	[SerializeField] private Vector3 _autoBuildStartingPosOffset;
	[SerializeField] private float _autoBuildDelayBeforeStarting;
	[SerializeField] private float _autoBuildBlockDuration;
	[SerializeField] private float _autoBuildBlockDelay;
	[SerializeField] private float _autoBuildDelayBeforeClosing;
	[SerializeField] private float _autoBuildDelayBetweenZones;
	[SerializeField] private float _autoBuildCameraDurationBeforeAutoBuild;
	[SerializeField] private float _autoBuildCameraAddDuration;
	/// <summary>
	/// A 2D screen position. Its units are set by the code that reads it.
	/// </summary>
	[SerializeField] private Vector2 _autoBuildZoneScreenPosition;
    [SerializeField] private float _autoBuildCloseInZoom;
    [SerializeField] private float _autoBuildMaxZoom;
    [SerializeField] private float _autoBuildDistForMaxZoom;
    [SerializeField] private float _autoBuildAutoLootDelay;
    [SerializeField] private float _autoBuildMessageDelay;
	/// <summary>
	/// The only field with a non-zero default. All other floats start at 0.
	/// </summary>
	[SerializeField] private float _autoBuildAutoActivateBuildingsDelay = 0.5f;

	public AnimationCurve autoBuildZoomOutEaseCurve { get { return _autoBuildZoomOutEaseCurve; } }
	public float autoBuildZoomOutDelay { get { return _autoBuildZoomOutDelay; } }
	public float autoBuildZoomOutDuration { get { return _autoBuildZoomOutDuration; } }
	public float autoBuildZoomOutDistance { get { return _autoBuildZoomOutDistance; } }
	public AnimationCurve autoBuildMoveEaseCurve { get { return _autoBuildMoveEaseCurve; } }
	public AnimationCurve autoBuildScaleEaseCurve { get { return _autoBuildScaleEaseCurve; } }
	public AnimationClip autoBuildModuleAnimation { get { return _autoBuildModuleAnimation; } }
	public Vector3 autoBuildStartingPosOffset { get { return _autoBuildStartingPosOffset; } }
	/// <summary>
	/// Returns _autoBuildDelayBeforeStarting under this getter name.
	/// </summary>
	public float autoBuildDelayBeforeStaring { get { return _autoBuildDelayBeforeStarting; } }
	public float autoBuildBlockDuration { get { return _autoBuildBlockDuration; } }
	public float autoBuildBlockDelay { get { return _autoBuildBlockDelay; } }
	public float autoBuildDelayBeforeClosing { get { return _autoBuildDelayBeforeClosing; } }
	public float autoBuildDelayBetweenZones { get { return _autoBuildDelayBetweenZones; } }
	public Vector2 autoBuildZoneScreenPosition { get { return _autoBuildZoneScreenPosition; } }
	public float autoBuildCameraDurationBeforeAutoBuild { get { return _autoBuildCameraDurationBeforeAutoBuild; } }
	public float autoBuildCameraAddDuration { get { return _autoBuildCameraAddDuration; } }
    public float autoBuildCloseInZoom { get { return _autoBuildCloseInZoom; } }
    public float autoBuildMaxZoom { get { return _autoBuildMaxZoom; } }
    public float autoBuildDistForMaxZoom { get { return _autoBuildDistForMaxZoom; } }
    public float autoBuildAutoLootDelay { get { return _autoBuildAutoLootDelay; } }
    public float autoBuildMessageDelay { get { return _autoBuildMessageDelay; } }
	public float autoBuildAutoActivateBuildingsDelay { get { return _autoBuildAutoActivateBuildingsDelay; } }

    /// <summary>
    /// No bounds are enforced, so negative delays or durations pass through and errorCount never
    /// changes here.
    /// </summary>
    public override void tryValidate()
    {
    }
}
