using UnityEngine;

/// <summary>
/// Health bar drawn on the ground under a unit's cell: a health strip in the side's colour and a
/// shield strip over it. Each strip is a renderer whose material cuts the filled part off at a
/// fraction (0 empty, 1 full) and draws the given number of sections. Timed changes move the
/// cutoff towards the new value over BattleSettings.HealthBar.TimeToChange seconds.
/// </summary>
public class CellHP : MonoBehaviour
{
    /// <summary>
    /// Ally is the player's own side, Enemy any other side.
    /// </summary>
    public enum HpColorType
    {
        Ally,
        Enemy,
    }

    private const string CutoffProperty = "_Cutoff";
    private const string SectionsProperty = "_Sections";
    private const string ColorProperty = "_Color";

    [SerializeField] private Renderer m_health;
    [SerializeField] private Renderer m_shield;

    private readonly Strip m_healthStrip = new Strip();
    private readonly Strip m_shieldStrip = new Strip();

    public bool IsVisible
    {
        get { return gameObject.activeSelf; }
    }

    public bool IsHealthAnimating
    {
        get { return m_healthStrip.IsAnimating; }
    }

    public bool IsShieldEnabled
    {
        get { return m_shield != null && m_shield.enabled; }
        set { if (m_shield != null) m_shield.enabled = value; }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetColor(HpColorType color)
    {
        Color top = color == HpColorType.Ally ? BattleSettings.HealthBar.AllyTopColor : BattleSettings.HealthBar.EnemyTopColor;
        if (m_health != null) m_health.material.SetColor(ColorProperty, top);
        if (m_shield != null) m_shield.material.SetColor(ColorProperty, BattleSettings.HealthBar.ShieldColor);
    }

    public void SetHealthSectionsNumber(int sections)
    {
        if (m_health != null) m_health.material.SetFloat(SectionsProperty, sections);
    }

    public void SetShieldSectionsNumber(int sections)
    {
        if (m_shield != null) m_shield.material.SetFloat(SectionsProperty, sections);
    }

    public void SetHealthCutoff(float value)
    {
        m_healthStrip.Set(value);
        Apply(m_health, m_healthStrip);
    }

    public void SetHealthCutoffTimed(float value)
    {
        m_healthStrip.Start(value, BattleSettings.HealthBar.TimeToChange);
    }

    public void SetShieldCutoff(float value)
    {
        m_shieldStrip.Set(value);
        Apply(m_shield, m_shieldStrip);
    }

    public void SetShieldCutoffTimed(float value)
    {
        m_shieldStrip.Start(value, BattleSettings.HealthBar.TimeToChange);
    }

    /// <summary>
    /// Jumps to the value the animation was heading for.
    /// </summary>
    public void StopHealthAnim()
    {
        m_healthStrip.Set(m_healthStrip.Target);
        Apply(m_health, m_healthStrip);
    }

    public void StopShieldAnim()
    {
        m_shieldStrip.Set(m_shieldStrip.Target);
        Apply(m_shield, m_shieldStrip);
    }

    private void Update()
    {
        if (m_healthStrip.IsAnimating)
        {
            m_healthStrip.Step(Time.deltaTime);
            Apply(m_health, m_healthStrip);
        }
        if (m_shieldStrip.IsAnimating)
        {
            m_shieldStrip.Step(Time.deltaTime);
            Apply(m_shield, m_shieldStrip);
        }
    }

    private static void Apply(Renderer renderer, Strip strip)
    {
        if (renderer != null) renderer.material.SetFloat(CutoffProperty, strip.Value);
    }

    /// <summary>
    /// One strip's fill: the shown value, and while animating the value it moves to at a steady
    /// speed.
    /// </summary>
    private class Strip
    {
        public float Value { get; private set; }
        public float Target { get; private set; }
        public bool IsAnimating { get; private set; }
        private float m_speed;

        public void Set(float value)
        {
            Value = Mathf.Clamp01(value);
            Target = Value;
            IsAnimating = false;
        }

        public void Start(float value, float time)
        {
            Target = Mathf.Clamp01(value);
            if (time <= 0f || Target == Value)
            {
                Set(Target);
                return;
            }
            m_speed = Mathf.Abs(Target - Value) / time;
            IsAnimating = true;
        }

        public void Step(float deltaTime)
        {
            float step = m_speed * deltaTime;
            Value = Target > Value ? Mathf.Min(Value + step, Target) : Mathf.Max(Value - step, Target);
            if (Value == Target)
                IsAnimating = false;
        }
    }
}
