/*
 * On enable, plays Idle, then plays the chosen animation once after m_animationDelay seconds, and
 * afterwards returns to Idle whenever the player stops.
 */
using UnityEngine;
using Veltelix.Battle;

public class UnitAnimDebug : MonoBehaviour
{
    [SerializeField]
    AnimPlayer m_animPlayer;
    [SerializeField]
    UnitAnim m_animation = UnitAnim.Attack;
    [SerializeField]
    float m_animationDelay = 1f;
    float m_animationPlayTime;

    void OnEnable()
    {
        // 첫번째 에니메이션을 bind위해 꼭 한번 play 해줌
        if (m_animPlayer != null)
            m_animPlayer.Play(UnitAnim.Idle);
        m_animationPlayTime = Time.time + m_animationDelay;
    }

    void Update()
    {
        if (m_animPlayer == null)
            return;
       
        if (!float.IsNaN(m_animationPlayTime) && Time.time >= m_animationPlayTime)
        {
            m_animPlayer.Play(m_animation);
            // NaN marks the one-shot as spent, so the first branch is skipped until OnEnable sets
            // a new time.
            m_animationPlayTime = float.NaN;
        }
        else if (!m_animPlayer.IsPlaying)
        {
			m_animPlayer.Play(UnitAnim.Idle);
        }
    }

}
