/*
 * Wraps a CellHP health bar made from the BattleSettings prefab and placed under the scene's
 * HealthBar folder. Every method other than CreateGameObject does nothing, or returns false, until
 * CreateGameObject has run. Health is passed in as a fraction. Shield is passed in as an absolute
 * value with a maximum, and the wrapper converts it to a fraction and turns the shield display on
 * or off.
 */
using UnityEngine;

public class UnitHealthBar
{
    private CellHP      m_gameObject;
    private Transform   m_transform;

    public void CreateGameObject(Vector3 position, Vector3 scale, CellHP.HpColorType color, int maxHealth)
    {
        m_gameObject = (CellHP)Object.Instantiate(BattleSettings.HealthBar.Prefab, position, Quaternion.identity);
        m_transform  = m_gameObject.transform;
        m_transform.parent = Veltelix.Common.SceneFolder.Get("HealthBar");
        m_transform.localScale    = scale;
        // Lifts the bar 0.01 along its own up axis after it has been placed at the given position.
        m_transform.Translate(0, 0.01f, 0);

        // A new bar starts full, with the shield hidden, and its sections come from the unit's
        // maximum health.
        SetHealth(1.0f);
        SetShield(0.0f, 0.0f);
        m_gameObject.SetHealthSectionsNumber(CellHPParameters.GetSectionsNumber((uint)maxHealth));
        m_gameObject.SetColor(color);
    }

    public bool GameObjectCreated
    {
        get { return m_gameObject != null; }
    }

    public bool IsVisible
    {
        get { return GameObjectCreated && m_gameObject.IsVisible; }
    }

    public bool IsAnimating
    {
        get { return GameObjectCreated && m_gameObject.IsHealthAnimating; }
    }

    public void Show()
    {
        if (GameObjectCreated) m_gameObject.Show();
    }

    public void Hide()
    {
        if (GameObjectCreated) m_gameObject.Hide();
    }

    public void SetHealth(float health)
    {
        if (GameObjectCreated) 
            m_gameObject.SetHealthCutoff(health);
    }

    public void SetHealthTimed(float health)
    {
        if (GameObjectCreated) 
            m_gameObject.SetHealthCutoffTimed(health);
    }

    public void SetShield(float value, float maxValue)
    {
        if (!GameObjectCreated) 
            return;

        // A negative maximum becomes 0, and the value is held between 0 and the maximum. Because
        // of this, a value of 1 or more implies a maximum of at least 1, so the division never
        // sees a zero maximum.
        maxValue = Mathf.Clamp(maxValue, 0, float.MaxValue);
        value = Mathf.Clamp(value, 0, maxValue);

        // Shield values below 1, such as 0.5, hide the shield. For value 30 and maximum 120, the
        // cutoff is 0.25 and the sections come from 120.
        if (value >= 1)
        {
            m_gameObject.IsShieldEnabled = true;
            m_gameObject.SetShieldSectionsNumber(CellHPParameters.GetSectionsNumber((uint)maxValue));
            m_gameObject.SetShieldCutoff(value / maxValue);
        }
        else
        {
            m_gameObject.IsShieldEnabled = false;
        }
    }

    /// <summary>
    /// Applies the same clamping and visibility rule as SetShield, but animates the cutoff change
    /// instead of setting it at once.
    /// </summary>
    public void SetShieldTimed(float value, float maxValue)
    {
        if (!GameObjectCreated) 
            return;

        maxValue = Mathf.Clamp(maxValue, 0, float.MaxValue);
        value = Mathf.Clamp(value, 0, maxValue);

        if (value >= 1)
        {
            m_gameObject.IsShieldEnabled = true;
            m_gameObject.SetShieldSectionsNumber(CellHPParameters.GetSectionsNumber((uint)maxValue));
            m_gameObject.SetShieldCutoffTimed(value / maxValue);
        }
        else
        {
            m_gameObject.IsShieldEnabled = false;
        }
    }

    public void SetWorldPosition(float x, float z)
    {
        if (GameObjectCreated)
            m_transform.position = new Vector3(x, m_transform.position.y, z);
    }

    public void StopAnimation()
    {
        if (GameObjectCreated)
        {
            // Stops both the health and shield animations together.
            m_gameObject.StopHealthAnim();
            m_gameObject.StopShieldAnim();
        }
    }

    public void DestroyGameObject()
    {
        if (GameObjectCreated && m_gameObject.gameObject != null)
            Object.Destroy(m_gameObject.gameObject);
    }
}
