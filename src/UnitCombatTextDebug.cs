/*
 * Pushes m_text with m_prefab through the sibling CombatTextSpawner: once when the inspector flag
 * m_fire is ticked, or repeatedly while m_autoFire is on, at most once per m_autoFireDelay seconds
 * of real time.
 */
using System;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(CombatTextSpawner))]
public class UnitCombatTextDebug : MonoBehaviour
{
    [SerializeField]
    bool m_fire;
    [SerializeField]
    bool m_autoFire;
    [SerializeField]
    float m_autoFireDelay = 0.5f;
    [SerializeField]
    CombatText m_prefab;
    [SerializeField]
    string m_text = "Test";

    CombatTextSpawner m_combatText;
    Color color = Color.white;
    float m_lastFireTime;
    private void Awake()
    {
        m_combatText = GetComponent<CombatTextSpawner>();
    }

    private void Update()
    {
        if (m_combatText == null || m_prefab == null)
            return;

        // && binds tighter than ||, so m_fire pushes regardless of the delay; it is cleared right
        // after the push.
        if (m_fire || m_autoFire && Time.realtimeSinceStartup > m_lastFireTime + m_autoFireDelay)
        {
            if (CameraController.BattleCamera == null)
                CameraController.BattleCamera = Camera.main;

            m_combatText.Push(m_prefab, m_text);
            m_fire = false;
            m_lastFireTime = Time.realtimeSinceStartup;
        }
    }
}
