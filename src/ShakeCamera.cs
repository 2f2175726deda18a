/*
 * Holds serialized shake settings and, when Action is called, passes them to the EoCamera
 * component on the main camera. It does nothing when there is no main camera, and it only logs a
 * warning when that camera lacks EoCamera.
 */
using System;

using UnityEngine;

[Serializable]
public class ShakeCamera
{
    [SerializeField]
    private float m_delay;
    [SerializeField]
    private float m_x = 1.0f;
    [SerializeField]
    private float m_y = 1.0f;
    [SerializeField]
    private float m_time = 1.0f;
    [SerializeField]
    private iTween.EaseType m_easeType = iTween.EaseType.easeInQuint;

    public float x { get { return m_x; } }
    public float y { get { return m_y; } }
    public float duration { get { return m_time; } }
    public float delay { get { return m_delay; } }
    public iTween.EaseType EaseType { get { return m_easeType; } }

    public void Action()
    {
        if (Camera.main == null) return;

        var cam = Camera.main.GetComponent<EoCamera>();
        if (cam == null)
        {
            Debug.LogWarning("Shake camera failed. EoCamera component required");
            return;
        }

        // The arguments go in the order x, y, time, delay, ease type, which differs from the order
        // of the field declarations.
        cam.Shake(m_x, m_y, m_time, m_delay, m_easeType);
    }
}
