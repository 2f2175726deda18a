/*
 * Scales a unit's GameObject relative to the scale it had on Awake, and restores that scale when
 * the component is disabled. SetScale re-enables the component so that the next disable resets it.
 * The four serialized factors are read-only presets for callers to pass in.
 */
using UnityEngine;

/// <summary>
/// Задает масштаб GameObject-а унита при открытом попапе интерфейса
/// </summary>
[AddComponentMenu("Dalvavia/UnitScaleTo")]
public class UnitScaleTo : MonoBehaviour
{
    #region Params

    [SerializeField] private float m_scaleUp = 1.5f;

    [SerializeField] private float m_scaleDown = 0.6f;

    [SerializeField] private float m_scaleFusionFground = 2f;

    [SerializeField] private float m_scaleFusionBground = 1.1f;

    public Vector3 BaseScale { get; private set; }

    public Vector3 CurrScale
    {
        get{ return transform.localScale; }
    }

    public bool IsBaseScale
    {
        // Unity's Vector3 equality is approximate, so tiny float drift still counts as the base
        // scale.
        get{ return transform.localScale == BaseScale; }
    }

    public float ScaleUp
    {
        get { return m_scaleUp; }
    }

    public float ScaleDown
    {
        get { return m_scaleDown; }
    }

    public float ScaleFusionFground
    {
        get { return m_scaleFusionFground; }
    }

    public float ScaleFusionBground
    {
        get { return m_scaleFusionBground; }
    }

    #endregion

    #region impl

    private void Awake()
    {
        BaseScale = gameObject.transform.localScale;
    }

    /// <summary>
    /// Устанавливаем масштаб GameObject-а унита.
    /// </summary>
    /// <param name="scale">Новый масштаб</param>
    public void SetScale(float scale)
    {
        enabled = true;
        // Multiplies the base scale rather than the current one, so repeated calls don't compound.
        // A factor of 1.5 on a base of (1,1,1) always gives (1.5,1.5,1.5).
        transform.localScale = BaseScale * scale;
    }

    /// <summary>
    /// Мы выключаем компонент -> восстанавливаем базовый масштаб GameObject-а
    /// </summary>
    private void OnDisable()
    {
        transform.localScale = BaseScale;
    }

    #endregion
}
