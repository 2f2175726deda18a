using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shield logic for ShieldEffect prefab.
/// To control the shield's appearance and disappearance, just call Appear and Disappear.
/// To control the position of the shield, you must set GetTargetPosition.
/// </summary>
public class ShieldEffect : MonoBehaviour
{    
    /// <summary>
    /// The threashold of y position for the center game object of the shield effect.
    /// The effect should not be too low to the battle field.
    /// </summary>
    [SerializeField] private float m_minPosy = 3f;

    /// <summary>
    /// Game objects
    /// </summary>
    [SerializeField] private GameObject m_center = null;
    [SerializeField] private GameObject m_bottom = null;
    [SerializeField] private GameObject m_particleStart = null;
    [SerializeField] private GameObject m_particleEnd = null;


    /// <summary>
    /// Delegate to return the target position.
    /// </summary>
    public Func<Vector3> GetTargetPosition = null;

    /// <summary>
    /// The animations inside the game object.
    /// They will be set using Awake.
    /// Key: The Animation component of the child object
    /// Value:
    /// [0]: in animation
    /// [1]: idle animation
    /// [2]: out animation
    /// </summary>
    private Dictionary<Animation, string[]> m_animations = new Dictionary<Animation, string[]>();

    /// <summary>
    /// Current state of the shield.
    /// </summary>
    private State m_state = State.Idle;
    /// <summary>
    /// The order Appear, Idle, Disappear matches the start, idle and end slots in each name array
    /// and is used as its index.
    /// </summary>
    private enum State
    {
        Appear,
        Idle,
        Disappear
    }

    /// <summary>
    /// Initial scale, local
    /// </summary>
    Vector3 m_baseScale = Vector3.one;

    /// <summary>
    /// awake
    /// </summary>
    void Awake()
    {
        m_baseScale = transform.localScale;

        m_animations = new Dictionary<Animation, string[]>();
        Animation[] animations = GetComponentsInChildren<Animation>();
        foreach (Animation animation in animations)
        {
            // Each child Animation gets three slots; a clip with none of the suffixes is ignored
            // and its slot stays null, so that state plays nothing there.
            m_animations.Add(animation, new string[3]);
            string[] animNames = m_animations[animation];

            foreach (AnimationState animState in animation)
            {
                if (animState == null)
                {
                    continue;
                }

                string clipName = animState.clip.name;
                if (clipName.EndsWith("start"))
                {
                    animNames[0] = clipName;
                    continue;
                }

                if (clipName.EndsWith("idle"))
                {
                    animNames[1] = clipName;
                    continue;
                }

                if (clipName.EndsWith("end"))
                {
                    animNames[2] = clipName;
                    continue;
                }
            }
        }

        if (m_particleStart != null)
        {
            m_particleStart.SetActive(false);
        }

        if (m_particleEnd != null)
        {
            m_particleEnd.SetActive(false);
        }
    }

    void OnEnable()
    {
        // Reset scale
        transform.localScale = m_baseScale;
    }

    void OnDisable()
    {
        // Clear GetTargetPosition delegate reference
        GetTargetPosition = null;
    }

    /// <summary>
    /// Appear
    /// </summary>
    public void Appear()
    {
        m_state = State.Appear;
        PlayAnim(State.Appear);

        if (m_particleStart != null)
        {
            m_particleStart.SetActive(true);
        }
        if (m_particleEnd != null)
        {
            m_particleEnd.SetActive(false);
        }
    }

    /// <summary>
    /// Disappear
    /// </summary>
    public void Disappear()
    {
        m_state = State.Disappear;
        PlayAnim(State.Disappear);

        if (m_particleEnd != null)
        {
            m_particleEnd.SetActive(true);
        }
        if (m_particleStart != null)
        {
            m_particleStart.SetActive(false);
        }

    }

    /// <summary>
    /// Late update
    /// </summary>
    void LateUpdate()
    {
        // Without a target the state machine does not run, so a shield that never gets one is
        // never returned to the pool.
        if (GetTargetPosition == null)
        {
            return;
        }

        switch (m_state)
        {
            case State.Appear:
                {
                    // Idle starts on each Animation once it stops, so parts whose start clip has
                    // ended loop while others finish.
                    PlayIdleIfNotPlaying();
                    if (!IsAnyAnimPlaying(State.Appear))
                    {
                        m_state = State.Idle;
                    }
                }
                break;
            case State.Idle:
                PlayIdleIfNotPlaying();
                break;
            case State.Disappear:
                {
                    if (!IsAnyAnimPlaying(State.Disappear))
                    {
                        // The target is dropped before returning to the pool so a reused shield
                        // starts with none.
                        GetTargetPosition = null;

                        if (EtherWorldCore.AbilityEffectsPool != null)
                        {
                            EtherWorldCore.AbilityEffectsPool.ReturnToPool(gameObject);
                        }
                        else
                        {
                            Destroy(gameObject);
                        }
                        return;
                    }
                }
                break;
        }

        // Make the shield rises with the target

        Vector3 targetPos = GetTargetPosition();
        if (m_center != null)
        {
            // The center never goes below m_minPosy: a target at y 1 with the default 3 puts the
            // center at y 3.
            m_center.transform.position = targetPos.y < m_minPosy ? new Vector3(targetPos.x, m_minPosy, targetPos.z) : targetPos;
        }

        if (m_bottom != null)
        {
            // The bottom follows only horizontally and keeps its height.
            m_bottom.transform.position = new Vector3(targetPos.x, m_bottom.transform.position.y, targetPos.z);
        }

        return;
    }

    /// <summary>
    /// Play animation
    /// </summary>
    /// <param name="state"></param>
    void PlayAnim(State state)
    {
        foreach (KeyValuePair<Animation, string[]> pair in m_animations)
        {
            string animName = pair.Value[(int)state];
            if (animName != null)
            {
                pair.Key.Play(animName);
            }
        }
    }

    /// <summary>
    /// Play idle animation if it isn't playing now
    /// </summary>
    void PlayIdleIfNotPlaying()
    {
        foreach (KeyValuePair<Animation, string[]> pair in m_animations)
        {
            string animName = pair.Value[(int)State.Idle];
            // isPlaying checks any clip on that Animation, so a running start or end clip is not
            // cut off by idle.
            if (animName != null && !pair.Key.isPlaying)
            {
                pair.Key.Play(animName);
            }
        }
    }

    /// <summary>
    /// Check if any animation of the state is playing
    /// </summary>
    /// <param name="state"></param>
    /// <returns></returns>
    bool IsAnyAnimPlaying(State state)
    {
        foreach (KeyValuePair<Animation, string[]> pair in m_animations)
        {
            string animName = pair.Value[(int)state];
            if (animName != null && pair.Key.IsPlaying(animName))
            {
                return true;
            }
        }

        return false;
    }
}
