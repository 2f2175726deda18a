/*
 * Drives one unit's legacy Animation component. A UnitAnim request is mapped to an AnimName and
 * resolved through m_variations to a clip state, which is then played or crossfaded along with its
 * sound, death-effect handling and an optional ability callback event. Unless the request loops,
 * an idle state is queued, and an outside call to UpdatePlayingAnim crossfades into it once the
 * current state's remaining time fits within the fade length. OnEnable must run first: it finds
 * the Animation, sound player, death effect and event receiver, and loads the optional reference
 * player whose settings override or back the local ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Veltelix.Battle;

public class AnimPlayer : MonoBehaviour
{
    /// <summary>
    /// Each time Idle starts, its configured speed is multiplied by a random factor between these
    /// bounds, so a speed of 1.0 becomes anything from 0.9 to 1.1.
    /// </summary>
    private const float MinIdleNormalizedSpeed = 0.9f;
    private const float MaxIdleNormalizedSpeed = 1.1f;

    #region Fields

    /// <summary>
    /// Player on the prefab loaded from m_referenceName; when present it supplies crossfade
    /// settings, effect and health bar scales and thickness, and backs m_variations.
    /// </summary>
    AnimPlayer m_reference;

    [SerializeField]
    string m_referenceName = string.Empty;

    [SerializeField]
    float m_effectScale = 1f;

    [SerializeField]
    float m_healthBarScale = 1f;

    [SerializeField]
    float m_unitThickness = 3f;

    [SerializeField]
    AnimVariations m_variations = new AnimVariations();

    [SerializeField]
    AnimCrossFade m_animCrossFade = new AnimCrossFade();

    [SerializeField]
    AnimSounds m_animSounds = new AnimSounds();

    [SerializeField]
    AnimEffects m_animEffects = new AnimEffects();

    Animation m_component;
    AnimationState m_playingAnim;
    AnimEventReciever m_eventsReciever;
    UnitDeathEffect m_deathEffect;
    SoundPlayer m_soundPlayer;

    /// <summary>
    /// Follow-up state and its name that UpdatePlayingAnim crossfades into; both stay null while
    /// looping or when the idle lookup returns the state already playing.
    /// </summary>
    AnimationState m_nextAnim;
    AnimName? m_nextAnimName;
    UnitAnim? m_unitAnim;
    AnimName? m_animName;
    /// <summary>
    /// When true, Update replays m_animName whenever the component stops; Play clears it if the
    /// requested state is missing.
    /// </summary>
    bool m_loop;
    /// <summary>
    /// Set by SetPaused; while true, Update does nothing and GetAnimState leaves state speeds
    /// untouched.
    /// </summary>
    bool m_paused;
    bool m_modelViewer;

    /// <summary>
    /// Times of ability events already added, keyed by clip instance id; it is static, so every
    /// player using the same clip sees the same list and AddEvent does not stack duplicate events
    /// on that clip.
    /// </summary>
    static Dictionary<int, List<float>> ExistingAbilityUsingEvents = new Dictionary<int, List<float>>();

    #endregion

    #region Properties

    /// <summary>
    /// Если true, запуск любой анимации, кроме смерти, останавливает идущий эффект смерти/исчезновения
    /// </summary>
    public bool PlayStopsDissapearing { get; set; }

    /// <summary>
    /// Null whenever the component is not playing, even though m_unitAnim keeps the last request.
    /// </summary>
    public UnitAnim? PlayingUnitAnim
    {
        get
        {
            if (IsPlaying)
                return m_unitAnim;
            return null;
        }
    }

    public Animation AnimComponent { get { return m_component; } }

    public AnimationState PlayingAnim { get { return m_playingAnim; } }

    /// <summary>
    /// Crossfade settings come from the reference when one is loaded, while effects and sounds
    /// below always stay local.
    /// </summary>
    AnimCrossFade CrossFade { get { return m_reference != null ? m_reference.m_animCrossFade : m_animCrossFade; } }

    AnimEffects Effects { get { return m_animEffects; } }

    AnimSounds Sounds { get { return m_animSounds; } }

    public UnitDeathEffect DeathEffect { get { return m_deathEffect; } }


    public string ReferenceName { get { return m_referenceName; } }

    /// <summary>
    /// Reads and writes go to the reference's field when one is loaded, so a change made there is
    /// seen by every player sharing that reference.
    /// </summary>
    public float EffectScale
    {
        get
        {
            return m_reference != null ? m_reference.m_effectScale : m_effectScale;
        }
        private set
        {
            if (m_reference != null)
            {
                m_reference.m_effectScale = value;
            }
            else
            {
                m_effectScale = value;
            }
        }
    }

	/// <summary>
	/// Loops Idle_fusion, falling back to looping Idle when no Idle_fusion variation is configured.
	/// </summary>
	public void PlayIdleFusion(){
		if(m_variations.GetAllAnimFileNames(AnimName.Idle_fusion).Count == 0){
			Play (UnitAnim.Idle,true);
		}else{
			Play (UnitAnim.Idle_fusion,true);
		}
	}

    public float HealthBarScale
    {
        get
        {
            return m_reference != null ? m_reference.m_healthBarScale : m_healthBarScale;
        }
        private set
        {
            if (m_reference != null)
            {
                m_reference.m_healthBarScale = value;
            }
            else
            {
                m_healthBarScale = value;
            }
        }
    }

    public float UnitThickness
    {
        get
        {
            return m_reference != null ? m_reference.m_unitThickness : m_unitThickness;
        }
        private set
        {
            if (m_reference != null)
            {
                m_reference.m_unitThickness = value;
            }
            else
            {
                m_unitThickness = value;
            }
        }
    }


    public bool IsPlaying
    {
        get
        {
            return m_component != null && m_component.isPlaying;
        }
    }

    public bool IsIdle
    {
        get
        {
            return m_animName.HasValue && m_animName.Value == AnimName.Idle;
        }
    }

    /// <summary>
    /// True when nothing is playing, when the state has no action delay, or once its time has
    /// passed the delay; for example, a delay of 0.4 s gives false at time 0.3 s and true at 0.5 s.
    /// </summary>
    public bool PlayingAnimEventHappens
    {
        get
        {
            if (PlayingAnim == null)
                return true;

            float actionDelay = CrossFade.GetActionDelay(PlayingAnim.name);
            if (actionDelay == 0f)
                return true;

            return PlayingAnim.time > actionDelay;
        }
    }

    #endregion


    #region Monobehaviour

    void OnDestroy()
    {
        m_reference = null;
    }

    /// <summary>
    /// Full setup runs only on the first enable; afterwards m_component is already set, and
    /// re-enabling just switches all effect objects off.
    /// </summary>
    void OnEnable()
    {
        if (m_component != null)
        {
            Effects.DisableAllEffects();
            return;
        }

        m_component = animation != null ? animation : GetComponentInChildren<Animation>();

        if (m_soundPlayer == null)
            m_soundPlayer = GetComponent<SoundPlayer>();

        if (m_deathEffect == null)
            m_deathEffect = GetComponent<UnitDeathEffect>();

        // The reference must load before the receiver is wired, since CrossFade then reads the
        // reference's settings.
        LoadReference();

        Effects.InitTrailArcs(gameObject);
        Effects.InitEffects(gameObject);

        if (m_component != null)
        {
            m_eventsReciever = m_component.gameObject.GetComponent<AnimEventReciever>();
            if (m_eventsReciever == null)
                m_eventsReciever = m_component.gameObject.AddComponent<AnimEventReciever>();

            // The receiver checks event times against the same delays that AddEvent uses to place
            // them.
            m_eventsReciever.GetActionDelay = CrossFade.GetActionDelay;

            foreach (AnimationState state in m_component)
            {
                // int.MinValue differs from -1, so AddEvent goes ahead and pre-registers an event
                // at every state's action delay.
                AddEvent(state, int.MinValue);
            }
        }

        // These flags are reached only on the first enable, so SetModelViewer must come after it
        // for its value to stick.
        PlayStopsDissapearing = true;
        m_modelViewer = false;
    }

    void Update()
    {
        if (m_component == null || m_component.gameObject == null || m_paused)
            return;

        Effects.Update(m_component);

        // m_animName has a value here because m_loop survives only a Play that found its state;
        // the replay picks a variation again and registers no callback.
        if (!m_component.isPlaying && m_loop)
            Play(m_animName.Value);
    }

    #endregion


    #region Public Method

    /// <summary>
    /// Leaves m_reference unchanged when the name is empty or the loaded object is null.
    /// </summary>
    public void LoadReference()
    {
        if (m_referenceName != string.Empty)
        {
            var refGO = DataLoader.LoadUnit(m_referenceName) as GameObject;
            if (refGO != null)
                m_reference = refGO.GetComponent<AnimPlayer>();
        }

        if (m_reference != null)
        {
            m_variations.Reference = m_reference.m_variations;
        }
    }


    public void SetModelViewer()
    {
        m_modelViewer = true;
    }

    public bool HasAnim(AnimName animName)
    {
        return GetAnimState(animName) != null ? true : false;
    }

    public void Play(UnitAnim unitAnim)
    {
        Play(unitAnim, -1);
    }

    public void Play(UnitAnim unitAnim, int callbackId)
    {
        Play(unitAnim, callbackId, false);
    }

    public void Play(UnitAnim unitAnim, bool loop)
    {
        Play(unitAnim, -1, loop);
    }

    /// <summary>
    /// Same as Play with a callback id, but uses the fixed variation instead of a varied one.
    /// </summary>
    public void PlayFixed(UnitAnim unitAnim, int callbackId)
    {
        Play(unitAnim, callbackId, false, false);
    }

    public void Play(UnitAnim unitAnim, int callbackId, bool loop)
    {
        Play(unitAnim, callbackId, loop, true);
    }

    /// <summary>
    /// Sets m_loop before the inner Play because that call clears it when the state is missing.
    /// Afterwards it drops any queued follow-up and, unless looping, queues the idle state unless
    /// the idle lookup returns the state just started.
    /// </summary>
    void Play(UnitAnim unitAnim, int callbackId, bool loop, bool variety)
    {
        AnimName animName = AnimName.Idle;
        animName = GetAnimNameByUnitState(unitAnim);

        m_loop = loop;
        Play(animName, callbackId, variety);

        m_nextAnim = null;
        m_nextAnimName = null;
        m_unitAnim = unitAnim;

        if (m_loop)
            return;

        AnimName nextAnimName = GetAnimNameByUnitState(UnitAnim.Idle);
        AnimationState nextAnim = null;
        nextAnim = GetAnimState(nextAnimName);

        if (nextAnim != m_playingAnim)
        {
            m_nextAnimName = nextAnimName;
            m_nextAnim = nextAnim;
        }
    }

    void Play(AnimName animName)
    {
        Play(animName, -1);
    }

	/// <summary>
	/// Plays, samples and stops Idle to pose the model without leaving it animating; an Idle state
	/// and the component must exist.
	/// </summary>
	public void SampleIdle(){
		AnimationState idleAnim = GetAnimState(AnimName.Idle);
		m_component.Play(idleAnim.name);
		m_component.Sample();
		m_component.Stop();
	}

    void Play(AnimName animName, int callbackId, bool variety = true)
    {
        AnimationState state = null;

        if (variety)
        {
            state = GetAnimState(animName);
        }
        else
        {
            state = GetAnimState(animName, false);
        }

        if (state == null)
        {
            Debug.LogWarning("Set animation loop FALSE for animation " + animName);
            // Clearing m_loop stops Update from retrying the missing animation every frame.
            m_loop = false;
            return;
        }

        if (m_component.isPlaying && m_playingAnim == null)
        {
            Debug.LogWarning("Error");
        }

        // -1 means no callback; any other id is stored on the receiver, and an event is ensured on
        // the clip.
        if (callbackId != -1)
        {
            AddEvent(state, callbackId);
        }

        if (animName == AnimName.Idle)
        {
            // Applied after GetAnimState has reset the speed to its configured value, so factors
            // do not compound across replays.
            state.speed *= Random.Range(MinIdleNormalizedSpeed, MaxIdleNormalizedSpeed);
        }

        if (m_component.isPlaying && m_playingAnim != null)
        {
            // Fade length depends on the pair of state names; time is reset so that a state reused
            // while still live restarts from its beginning.
            float fadeLength = CrossFade.GetFadeLength(m_playingAnim.name, state.name);
            state.time = 0f;

            m_component.CrossFade(state.name, fadeLength);
        }
        else
        {
            m_component.Play(state.name);
        }

        // Death starts the death effect; when PlayStopsDissapearing is set, any other animation
        // stops a running death or disappearance effect one fixed step later.
        if (m_deathEffect != null)
        {
            if (animName == AnimName.Death)
            {
                m_deathEffect.PlayDeath();
            }
            else if (m_deathEffect.IsPlaying && PlayStopsDissapearing)
            {
                StartCoroutine(StopPlayDeath());
            }
        }

        PlaySound(state.name);

        // Recorded last because the crossfade lookup above needs the previous state.
        m_animName = animName;
        m_playingAnim = state;
    }

    /// <summary>
    /// Looks the clip up by state name and hands it to the sound player, which OnEnable must have
    /// found.
    /// </summary>
    public void PlaySound(string animationName)
    {
        AudioClip sound = Sounds.GetClip(animationName);
        m_soundPlayer.Play(sound);
    }


    public void PlayDisappearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.PlayDisappearance();
    }

    public void PlayLateDisappearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.PlayLateDisappearance();
    }


    public void PlayAppearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.PlayAppearance();
    }


    public void StopAnyDeathEffect()
    {
        if (m_deathEffect != null)
            m_deathEffect.StopDeath();
    }


    public void FinishDisappearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.FinishDisappearance();
    }

    public void FinishLateDisappearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.FinishLateDisappearance();
    }


    public void FinishAppearance()
    {
        if (m_deathEffect != null)
            m_deathEffect.FinishAppearance();
    }

    IEnumerator StopPlayDeath()
    {
        yield return new WaitForFixedUpdate();
        StopAnyDeathEffect();
    }

    public void SwitchToPhantom()
    {
        m_deathEffect.SwitchToPhantom();
    }

    public void SwitchToFaintPhantom()
    {
        m_deathEffect.SwitchToFaintPhantom();
    }

    public void SwitchBackFromPhantom()
    {
        m_deathEffect.SwitchBackFromPhantom();
    }

    /// <summary>
    /// Starts Idle when nothing is playing. Otherwise, if a follow-up is queued and the remaining
    /// time fits within the fade, it crossfades into it: with length 1.2 s, time 1.0 s and fade
    /// 0.25 s, the remaining 0.2 is at most 0.25, so it switches.
    /// </summary>
    public void UpdatePlayingAnim(Veltelix.BattleLogic.UnitSide unitSide)
    {
        if (!m_component.isPlaying)
        {
            Play(UnitAnim.Idle);
        }
        else if (m_nextAnim != null)
        {
            float fadeLength = CrossFade.GetFadeLength(m_playingAnim.name, m_nextAnim.name);
            if (fadeLength >= (m_playingAnim.length - m_playingAnim.time))
            {
                m_component.CrossFade(m_nextAnim.name, fadeLength);

                AudioClip sound = Sounds.GetClip(m_nextAnim.name);
                m_soundPlayer.Play(sound);

                m_unitAnim = UnitAnim.Idle;
                m_animName = m_nextAnimName.Value;
                m_playingAnim = m_nextAnim;

                m_nextAnim = null;
                m_nextAnimName = null;

                // Looks idle up again so that a different variation can follow, queuing it only
                // when it differs from the state just started.
                AnimName nextAnimName = GetAnimNameByUnitState(UnitAnim.Idle);
                AnimationState nextAnim = null;
                nextAnim = GetAnimState(nextAnimName);

                if (nextAnim != m_playingAnim)
                {
                    m_nextAnimName = nextAnimName;
                    m_nextAnim = nextAnim;
                }
            }
        }

    }


    /// <summary>
    /// Pausing zeroes every state's speed; resuming restores configured speeds from CrossFade, so
    /// any random idle factor is dropped.
    /// </summary>
    public void SetPaused(bool paused)
    {
        if (m_component == null)
            return;

        m_paused = paused;

        if (!m_paused)
        {
            foreach (AnimationState state in m_component)
                state.speed = CrossFade.GetSpeed(state.name);
        }
        else
        {
            foreach (AnimationState state in m_component)
                state.speed = 0f;
        }

        Effects.SetPaused(m_paused);
    }


    public void SetVolume(float volume)
    {
        m_soundPlayer.Volume = volume;
    }
    #endregion

    #region Private Method

    /// <summary>
    /// Ensures a clip event at the state's action delay and sets the receiver's pending id, even
    /// when an event at that time already exists.
    /// </summary>
    void AddEvent(AnimationState animState, int callbackId)
    {
        if (animState == null)
        {
            Debug.LogWarning("AddEvent failed. AnimationState is null");
            return;
        }

        if (callbackId == -1)
            return;

        // Keyed by clip rather than state, since clip events live on the clip shared by every
        // state and player using it.
        int stateId = animState.clip.GetInstanceID();

        m_eventsReciever.AbilityUsingCallbackId = callbackId;
        if (!ExistingAbilityUsingEvents.ContainsKey(stateId))
            ExistingAbilityUsingEvents[stateId] = new List<float>();

        float actionDelay = CrossFade.GetActionDelay(animState.name);
        // A delay past the clip end moves to 5% of its length, and a delay equal to the length
        // moves to 95%; for a 2 s clip, a 3 s delay becomes 0.1 s and a 2 s delay becomes 1.9 s.
        if (actionDelay > animState.length)
        {
            Debug.LogError(string.Format("ActionDelay ({0}) greater then animClip length ({1}). Name '{2}'", actionDelay, animState.length, name));
            actionDelay = animState.length * 0.05f;
        }
        else if (actionDelay == animState.length)
        {
            actionDelay -= actionDelay * 0.05f;
        }

        // An event counts as present when a recorded time lies within 1e-4 s, the same tolerance
        // the receiver uses.
        bool delayFree = true;
        foreach (float delay in ExistingAbilityUsingEvents[stateId])
        {
            if (actionDelay >= delay - 1e-4f && actionDelay <= delay + 1e-4f)
                delayFree = false;
        }

        if (delayFree)
        {
            AnimationEvent callbackEvent = new AnimationEvent();
            callbackEvent.functionName = AnimEventReciever.AbilityUsingFunctionName;
            callbackEvent.time = actionDelay;

            animState.clip.AddEvent(callbackEvent);

            ExistingAbilityUsingEvents[stateId].Add(actionDelay);
        }
    }

    /// <summary>
    /// Picks a varied or fixed variation and returns null when there is none or when the component
    /// has no state of that name; otherwise it resets speed to the configured value unless paused.
    /// </summary>
    AnimationState GetAnimState(AnimName animName, bool variaty = true)
    {
        AnimVariations.Variation variation = null;
        if (variaty)
        {
            variation = m_variations.GetAnimFileName(animName);
        }
        else
        {
            variation = m_variations.GetFixedAnimFileName(animName);
        }

        if (variation == null)
            return null;

        AnimationState state = m_component[variation.Name];
        if (state == null)
        {
            Debug.LogError("Clip with name " + variation.Name + " not exist [" + m_component.gameObject.name + "]");
            return null;
        }

        if (!m_paused)
        {
            state.speed = CrossFade.GetSpeed(state.name);
        }

        return state;
    }

    /// <summary>
    /// Unmapped values log an error and fall back to Idle.
    /// </summary>
    public static AnimName GetAnimNameByUnitState(UnitAnim unitAnim)
    {
        switch (unitAnim)
        {
            case UnitAnim.Attack: return AnimName.Attack;
            case UnitAnim.Attack2: return AnimName.Attack2;
            case UnitAnim.Attack3: return AnimName.Attack3;
            case UnitAnim.Cast: return AnimName.Cast;
			case UnitAnim.Cast2: return AnimName.Cast2;
            case UnitAnim.Damage: return AnimName.Damage;
            case UnitAnim.Death: return AnimName.Death;
            case UnitAnim.Idle: return AnimName.Idle;
			case UnitAnim.Idle_fusion: return AnimName.Idle_fusion;
            default:
                Debug.LogError(string.Format("Case for {0} not implemented", unitAnim));
                return AnimName.Idle;
        }
    }

    public List<string> GetAnimFileNames(UnitAnim unitAnim)
    {
        return m_variations.GetAllAnimFileNames(GetAnimNameByUnitState(unitAnim));
    }

    /// <summary>
    /// Empties only the record of added event times; events already on clips stay on them.
    /// </summary>
    public static void ClearAbilityCallbacks()
    {
        ExistingAbilityUsingEvents.Clear();
    }

    #endregion
}
