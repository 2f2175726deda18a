/*
 * Runs a booster made of three draggable rings that must all spin and then stop before it opens. A
 * drag on any ring starts all three rotating, as does a back-key release while every ring rests
 * idle. Each ring then gets a coroutine that lets it spin freely for a randomized time and then
 * stops it. Each ring's stop-completed callback adds to one counter, and the third stop fires
 * onRingsStopped. Before the first drag, Update counts the booster's lifetime to bring up a hint
 * arrow; BoomEffectStart later plays the opening effects and shows the unit's rarity text.
 */
using UnityEngine;
using System.Collections;

using SoundManager = Audio.SoundManager;

public class BoosterBehaviour : MonoBehaviour
{
    [SerializeField]
    BoosterRingBehaviour TopRing;

    [SerializeField]
    BoosterRingBehaviour MidRing;

    [SerializeField]
    BoosterRingBehaviour BottomRing;

    [SerializeField]
    GameObject BrokenRing;

    [SerializeField]
    GameObject FlashEffects;

    [SerializeField]
    float m_firstArrowDelay = 0.5f;

    [SerializeField]
    float m_arrowDelay = 5.0f;

    [SerializeField]
    Animation hideRings;

    [SerializeField]
    Animation sphereBoom;

    /// <summary>
    /// Static, so it gates drags on every booster at once. OnEnable turns it back on, and every
    /// drag handler returns early while it is false.
    /// </summary>
    public static bool InputEnabled
    {
        get; set;
    }

    /// <summary>
    /// Invoked when the third ring finishes stopping; if it is null, only a warning is logged.
    /// </summary>
    public System.Action onRingsStopped;

    int m_maxCounters = 3;

    int m_counter;

    /// <summary>
    /// Set by the first accepted drag. From then on Update no longer counts lifetime or shows the
    /// hint arrow.
    /// </summary>
    bool m_opened;

    float m_lifeTime;

    /// <summary>
    /// Shared by all boosters. It starts at 1 and grows with every accepted drag, so only a booster
    /// shown before any drag uses the short first-arrow delay.
    /// </summary>
    static int s_boosterNumber = 1;

    FocusWidget m_focusWidget;

    public UnitInstance unitInstance
    {
        get; set;
    }

    public BoosterSkin skin
    {
        get; private set;
    }

    void Awake()
    {
        skin = GetComponent<BoosterSkin>();
        BrokenRing.SetActive(false);

        // Set onDrag behaviour for rings
        TopRing.onLeftDrag = delegate
        {
            // This also covers the back-key path in Update, which calls these same handlers.
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }
            // Across all six handlers, the dragged ring turns with direction false on a left drag
            // and true on a right drag, and its neighbours take the opposite. So Top and Bottom
            // always share a direction and Mid runs against them.
            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        TopRing.onRightDrag = delegate
        {
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }
            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        // All three rings report into one counter, so the booster opens on the number of stops,
        // not on which ring stopped.
        TopRing.onStopCompleted = mf_onRingStopped;

        MidRing.onLeftDrag = delegate
        {
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }

            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        MidRing.onRightDrag = delegate
        {
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }
            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        MidRing.onStopCompleted = mf_onRingStopped;

        BottomRing.onLeftDrag = delegate
        {
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }
            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        BottomRing.onRightDrag = delegate
        {
            if (!BoosterBehaviour.InputEnabled) {
                return;
            }
            OnStartRotating();

            // first ring always rotate with rotation dir
            TopRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            // trigger ring idle rotation if it was not locked
            mf_onRingIdleSeconds(TopRing);

            // second ring rotate with another dir
            MidRing.StartRotating(false, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(MidRing);

            // other rotate with first ring dir
            BottomRing.StartRotating(true, GameParamStorage.boosterParam.ringSpeedCurve, true);

            mf_onRingIdleSeconds(BottomRing);
        };

        BottomRing.onStopCompleted = mf_onRingStopped;
    }

    void OnEnable()
    {
        m_focusWidget = EoUIRoot.get<FocusWidget>();

        InputEnabled = true;
    }

    /// <summary>
    /// Plays the sphere and ring-hiding animations together, enables the flash and broken-ring
    /// objects, then shows the rarity banner. Nothing here waits for the animations to finish.
    /// </summary>
    public void BoomEffectStart()
    {
        sphereBoom.Play();
        hideRings.Play();
        FlashEffects.SetActive(true);
        BrokenRing.SetActive(true);

        ShowRarityText();
    }

    void ShowRarityText()
    {
        if (unitInstance == null) {
            return;
        }

        string rarityText = null;

        // The unit's rarity is turned into a string and placed between the fixed prefix and suffix
        // to form the text key. A missing or empty text, or no WowTextEffect window, shows
        // nothing.
        rarityText = Veltelix.Common.TextStorage.GetText("UnitLocale_Rarity_" + unitInstance.Rarity + "_Full");

        if (!string.IsNullOrEmpty(rarityText)) {
            var effect = EoUIRoot.get<WowTextEffect>();

            if (effect != null) {
                effect.show(WowTextEffect.Mode.Rarity, rarityText, Color.white, GameParamStorage.mgEffectsParam.wowWindowRarityDelay, GameParamStorage.mgEffectsParam.wowWindowRarityDuration);
            }
        }
    }

    void Update()
    {
        // The back key acts as a drag only while no ring is locked and all three sit idle, so it
        // cannot interrupt a spin in progress.
        if (!TopRing.isLocked &&
            TopRing.state == BoosterRingBehaviour.RingState.idle &&
            !MidRing.isLocked &&
            MidRing.state == BoosterRingBehaviour.RingState.idle &&
            !BottomRing.isLocked &&
            BottomRing.state == BoosterRingBehaviour.RingState.idle &&
            Input.GetKeyUp(UIWindow.getKeyCodeForInput(UIWindow.InputEvent.ButtonBack))) {
            // The direction comes from the parity of whole seconds since startup. For example,
            // 12.7 s truncates to 12, which is even, giving a left drag; 13.2 s gives a right
            // drag.
            if ((int)Time.realtimeSinceStartup % 2 == 0) {
                MidRing.onLeftDrag();
            }
            else {
                MidRing.onRightDrag();
            }

            return;
        }

        if (m_opened) {
            return;
        }

        m_lifeTime += Time.deltaTime;

        // A booster shown after any drag waits m_arrowDelay (5 s by default) for the hint arrow,
        // while one shown while the count is still 1 waits m_firstArrowDelay (0.5 s). Past the
        // delay, the arrow is switched on again every frame until a drag.
        if (s_boosterNumber > 1) {
            if (m_lifeTime > m_arrowDelay && m_focusWidget != null) {
                m_focusWidget.SetActive(FocusEffectType.Arrow, true);
            }
        }
        else if (m_lifeTime > m_firstArrowDelay && m_focusWidget != null) {
            m_focusWidget.SetActive(FocusEffectType.Arrow, true);
        }
    }

    void OnStartRotating()
    {
        // Runs on every accepted drag, not only the first, so the shared count rises once per
        // drag.
        m_opened = true;
        ++s_boosterNumber;

        SoundManager.Singleton.PlaySoundOneShot(MgSound.BOOSTER_SLIDE);

        if (m_focusWidget != null) {
            m_focusWidget.SetActive(FocusEffectType.Arrow, false);
        }

        StoryWindow storyWindow = EoUIRoot.get<StoryWindow>();

        if (storyWindow != null) {
            storyWindow.hide(UIWindow.WindowMode.Animated);
        }
    }

    void mf_onRingIdleSeconds(BoosterRingBehaviour boosterRing)
    {
        StartCoroutine(mf_waitUntilRingIdleSeconds(boosterRing));
    }

    /// <summary>
    /// Polls once per frame until the ring reports idleRotating. It then lets the ring spin for
    /// ringIdleRotateTime shifted by a random amount in [-deviation, deviation], so 3 s with a 0.5
    /// deviation gives 2.5 to 3.5 s, and finally asks it to stop. A ring that never reaches
    /// idleRotating keeps this coroutine waiting.
    /// </summary>
    IEnumerator mf_waitUntilRingIdleSeconds(BoosterRingBehaviour boosterRing)
    {
        while (boosterRing.state != BoosterRingBehaviour.RingState.idleRotating) {
            yield return null;
        }

        float idleTime = GameParamStorage.boosterParam.ringIdleRotateTime;
        float dev = GameParamStorage.boosterParam.ringIdleRotateDeviation;
        idleTime += Random.Range(-dev, dev);

        yield return new WaitForSeconds(idleTime);

        boosterRing.StopRotating();
    }

    /// <summary>
    /// Counts completed stops, and the booster opens only when the count equals three: the open
    /// sound plays and onRingsStopped is called. Any further stop pushes the count past three and
    /// triggers nothing.
    /// </summary>
    void mf_onRingStopped()
    {
        m_counter++;

        if (m_counter == m_maxCounters) {
            SoundManager.Singleton.PlaySoundOneShot(MgSound.BOOSTER_OPEN);

            if (onRingsStopped != null) {
                onRingsStopped();
            }
            else {
                Debug.LogWarning("onRingsStopped = null");
            }
        }
    }
}
