/*
 * Drives the main metagame window, which has fusion, battle and shop buttons, a unit counter and a
 * delayed finger-tap hint. Each button click fires its window event, asks MetagameGui for the
 * transition, and then recomputes which buttons are clickable from the current world state. A
 * click on the boss collider acts as the battle button. Showing the window refreshes the buttons
 * and the counter, optionally shows the chat window and restarts the hint coroutine; disabling the
 * window stops the coroutine and hides the hint.
 */
using System.Collections;

public class BossWindow : UIWindow
{
    public static UIForm.Event EVT_FUSION_BUTTON_CLICKED = UIForm.Event.get("boss_window_fusion_button_clicked");
    public static UIForm.Event EVT_SHOP_BUTTON_CLICKED = UIForm.Event.get("boss_window_shop_button_clicked");
    public static UIForm.Event EVT_BATTLE_BUTTON_CLICKED = UIForm.Event.get("boss_window_battle_button_clicked");

    private enum BossPanelState
    {
        FUSION = 0,
        SHOP = 1,
        BATTLE = 2
    }

    /// <summary>
    /// Null when the world is in neither the fusion state nor the battle arena state.
    /// </summary>
    private BossPanelState? currentPanelState;

    [UnityEngine.SerializeField]
    private UIButton2 m_fusionButton;
    
    [UnityEngine.SerializeField]
    private UIButton2 m_battleButton;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_bossCollider;
    
    [UnityEngine.SerializeField]
    private UIButton2 m_shopButton;

    [UnityEngine.SerializeField]
    private UISprite m_shopButtonBackground;

    [UnityEngine.SerializeField]
    private UISprite m_shopButtonIcon;
    
    [UnityEngine.SerializeField]
    private UILabel m_unitCounter;

    [UnityEngine.SerializeField]
    private UnityEngine.Transform m_fingerTapHintParent;

    private MyCoroutine m_showFingerTapHintCoroutine;

    void _onFusionClick()
    {
        fireEvent(EVT_FUSION_BUTTON_CLICKED);
        MetagameGui.TransitionToFusion();
        _updateButtonsState();
    }

    void _onBattleClick()
    {
        fireEvent(EVT_BATTLE_BUTTON_CLICKED);
        MetagameGui.TransitionToDefaultBattle();
        _updateButtonsState();
    }

    void _onShopClick()
    {
        fireEvent(EVT_SHOP_BUTTON_CLICKED);
        MetagameGui.TransitionToStore();
        _updateButtonsState();
    }

    /// <summary>
    /// Maps the world state to a panel state, disables the button for the screen already shown, and
    /// gates the shop button on the Shop feature; the shop button's look then follows its collider.
    /// </summary>
    void _updateButtonsState()
    {
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Fusion)
        {
            currentPanelState = BossPanelState.FUSION;
        }
        else if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.BattleArena)
        {
            currentPanelState = BossPanelState.BATTLE;
        }
        else
        {
            currentPanelState = null;
        }
     
        switch (currentPanelState)
        {
            case BossPanelState.BATTLE:
                m_battleButton.collider.enabled = false;
                m_fusionButton.collider.enabled = true;
                m_shopButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Shop);
                break;
            case BossPanelState.FUSION:
                m_fusionButton.collider.enabled = false;
                m_shopButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Shop);
                m_battleButton.collider.enabled = true;
                break;
            case BossPanelState.SHOP:
                m_shopButton.collider.enabled = false;
                m_battleButton.collider.enabled = true;
                m_fusionButton.collider.enabled = true;
                break;
            default:
                m_shopButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Shop);
                m_battleButton.collider.enabled = true;
                m_fusionButton.collider.enabled = true;
                break;
        }

        // The shop sprites are styled from the collider's final state, so a shop disabled by the
        // feature flag looks the same as one disabled because it is the current screen.
        if (m_shopButton.collider.enabled)
        {
            m_shopButtonBackground.saturate = 1;
            m_shopButtonBackground.color = UnityEngine.Color.white;
            m_shopButtonIcon.color = UnityEngine.Color.white;
        }
        else
        {
            m_shopButtonBackground.saturate = 0;
            m_shopButtonBackground.color = GameParamStorage.uiParam.disabledButtonBackgroundColor;
            m_shopButtonIcon.color = GameParamStorage.uiParam.disabledButtonIconColor;
        }
    }

    /// <summary>
    /// Waits the given number of seconds, then shows the hint only if the FingerTapHint feature is
    /// enabled; otherwise it switches the hint off.
    /// </summary>
    IEnumerator ShowFingerTapHint_C(float delay)
    {
        yield return new UnityEngine.WaitForSeconds(delay);
        m_fingerTapHintParent.gameObject.SetActive(GameCore.isFeatureEnabled(SharedTypes.GameFeature.FingerTapHint));
    }

    void HideFingerTapHint()
    {
        // Stopping the pending coroutine keeps a hint from appearing after the window has been
        // hidden or shown again.
        if (m_showFingerTapHintCoroutine != null)
        {
            m_showFingerTapHintCoroutine.stopCoroutine();
            m_showFingerTapHintCoroutine = null;
        }

        m_fingerTapHintParent.gameObject.SetActive(false);
    }

    protected override void onEvent(UIForm.Event evt, params object[] args)
    {
        if (evt == UIForm.Event.updateGUIEvent)
        {
            return;
        }
    }

    protected override void onInitEvents()
    {
        base.onInitEvents();
        registerEvent(EVT_SHOP_BUTTON_CLICKED);
        registerEvent(EVT_FUSION_BUTTON_CLICKED);
        registerEvent(EVT_BATTLE_BUTTON_CLICKED);
    }

    protected override void onAwake()
    {
        m_battleButton.onAction += _onBattleClick;
        m_fusionButton.onAction += _onFusionClick;
        m_shopButton.onAction += _onShopClick;
        // Back on this window minimizes the app instead of closing anything.
        bindInputEvent(UIWindow.InputEvent.ButtonBack, () =>
        {
            GameCore.Instance.minimizeApp();
        });
        // Tapping the boss itself behaves exactly like the battle button.
        getEventListener(m_bossCollider).onClick = delegate { _onBattleClick(); };
    }

    protected override void onWindowShow()
    {
        _updateButtonsState();
        updateUnitCounter();
        if(GameCore.isFeatureEnabled(SharedTypes.GameFeature.ChatWindow))
        {
            EoUIRoot.get<ChatWindow>().show();
        }
        // Clearing any previous hint first leaves at most one delayed hint pending per show.
        HideFingerTapHint();
        m_showFingerTapHintCoroutine =
            this.StartCoroutineExt(ShowFingerTapHint_C(GameParamStorage.mgEffectsParam.fingerTapHintDelay));
    }

    public void updateUnitCounter()
    {
        // Counts the units in the collection minus those LootManager reports as not collected; for
        // example, 40 entries with 3 not collected shows 37.
        m_unitCounter.text = (UserData.UnitCollection.Count - LootManager.UnitsNotCollected).ToString();
    }

    protected override void onDisable()
    {
        base.onDisable();
        HideFingerTapHint();
    }
}
