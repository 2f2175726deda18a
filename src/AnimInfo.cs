using UnityEngine;

/// <summary>
/// Per-frame animation sampling state, kept as current, previous, start and end values so changes
/// between frames can be worked out.
/// </summary>
public struct AnimInfo
{
    /// <summary>
    /// Current normalized time.
    /// </summary>
    public float currentNormalizedTime;

    /// <summary>
    /// Previous normalized time.
    /// </summary>
    public float previousNormalizedTime;

    /// <summary>
    /// Weight of the animation.
    /// </summary>
    public float currentWeight;

    /// <summary>
    /// Contributing weight of the animation.
    /// </summary>
    public float contributingWeight;

    public Vector3 currentPosition;
    public Vector3 previousPosition;
    public Vector3 startPosition;
    public Vector3 endPosition;

    public Vector3 currentAxis;
    public Vector3 previousAxis;
    public Vector3 startAxis;
    public Vector3 endAxis;

    /// <summary>
    /// Accumulated rotation, separate from the axis fields.
    /// </summary>
    public Quaternion totalRotation;
}
