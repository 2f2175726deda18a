/*
 * Drives the bottom navigation panel of the metagame screen. Touch press, drag and release events
 * from each child button go to handlers that track which button is under the finger. On release
 * they start a coroutine that runs that button's action, which is an arena, battle, fusion, store
 * or social transition. Show and update callbacks gate button colliders on feature flags. Every
 * 300 real-time seconds they poll arena data to light a new-enemies marker. A GUI update event
 * refreshes the unit count and the mailbox badge, and boss and quest events show or hide the panel
 * after configured delays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Logic;

using Veltelix.Common;

using Common.Logger;
using EtherGUI;

public class MetagameBottomPanel : UIWindow
{

    //
    // Attributes
    //

    [SerializeField]
    [GameTag(Tag_UIForm.Metagame_Leaderboards)]
    private MetagameBottomPanelButton _buildingButton;
    
    [SerializeField]
    [GameTag(Tag_UIForm.Metagame_Battle)]
    private MetagameBottomPanelButton _battleButton;
    
    [GameTag(Tag_UIForm.Metagame_Fusion)]
    [SerializeField]
    private MetagameBottomPanelButton _fusionButton;
    
    [SerializeField]
    [GameTag(Tag_UIForm.Metagame_Shop)]
    private MetagameBottomPanelButton _shopButton;

    [GameTag(Tag_UIForm.Metagame_Social)]
    [SerializeField]
    private MetagameBottomPanelButton _socialButton;
    
    [SerializeField]
    private UILabel _bossLabel;
    
    [SerializeField]
    private UILabel _numberOfUnitsLabel;
    
    [SerializeField]
    private Transform[] _armyPath;
    
    [SerializeField]
    private Transform[] _crystalLootPath;
    
    [SerializeField]
    private Transform[] _runeLootPath;
    
    [SerializeField]
    private GameObject _messageBoxObject = null;

    [SerializeField]
    private UILabel _messageBoxLabel = null;

    [SerializeField]
    private GameObject _newGoodsMarker;

    [SerializeField]
    private GameObject _newArenaEnemiesMarker;

    /// <summary>
    /// GameObject last seen under the touch. Drag updates it, so release acts on the button the
    /// finger ends on, which may differ from the one pressed.
    /// </summary>
    private GameObject _lastTouch;
    private MetagameBottomPanelButton _activeButton;
    /// <summary>
    /// Filled once in onAwake from all child buttons, including inactive ones.
    /// </summary>
    private List<MetagameBottomPanelButton> _buttons;

    private float _nextArenaEnemiesUpdateTime;
    /// <summary>
    /// Seconds of real time between arena polls in onWindowUpdate.
    /// </summary>
    public static float ArenaEnemiesUpdateDelay = 300f;
    /// <summary>
    /// Starts at float.MaxValue so the first poll after showing the window can never count as an
    /// increase.
    /// </summary>
    private float _lastPickTimeLeft = float.MaxValue;

    private PvPArenaWindow _pvpArenaWindow;
    
    
    
    private static readonly Logger _log = Logger.get(typeof(MetagameBottomPanel), false);
    
    public static UIForm.Event EVT_PUSH = UIForm.Event.get("mg_panel_push");

    public static UIForm.Event EVT_ACTIVE_PUSH = UIForm.Event.get("mg_panel_active_push");

    public static UIForm.Event EVT_MOVE_OFF = UIForm.Event.get("mg_panel_move_off");

    public static UIForm.Event EVT_ACTIVE_MOVE_OFF = UIForm.Event.get("mg_panel_active_move_off");

    public static UIForm.Event EVT_RELEASE = UIForm.Event.get("mg_panel_release");

    public static UIForm.Event EVT_DEACTIVE = UIForm.Event.get("mg_panel_deactive");

    public static UIForm.Event EVT_UNIT_ADDED = UIForm.Event.get("mg_panel_unit_added");

    public static UIForm.Event EVT_HIDE_PANEL = UIForm.Event.get("mg_panel_hide");

    public static UIForm.Event EVT_SHOW_PANEL = UIForm.Event.get("mg_panel_show");

    public static UIForm.Event EVT_ENABLE = UIForm.Event.get("BTN_ENABLE");

    public static UIForm.Event EVT_DISABLE = UIForm.Event.get("BTN_DISABLE");

    /// <summary>
    /// Units in the collection minus those still waiting in loot. For example, 12 owned with 3
    /// uncollected gives 9.
    /// </summary>
    protected int collectedUnits
    {
        get
        {
            return UserData.UnitCollection.Count - LootManager.UnitsNotCollected;
        }
    }
    
    
    //
    // Methods
    //

    private void SetNewGoodsMarker(bool isActive)
    {
        // The marker only appears when the shop button is clickable, so a disabled feature hides
        // it.
        ui_setActiveRec(_newGoodsMarker, isActive && _shopButton.collider.enabled);
    }

    private void SetNewArenaEnemiesMarker(bool isActive)
    {
        ui_setActiveRec(_newArenaEnemiesMarker, isActive && _buildingButton.collider.enabled);
    }

    private IEnumerator _onButtonAction(MetagameBottomPanelButton button)
    {
        // A button already active is deactivated and replaced only when one exists. After a GUI
        // update event clears it, nothing is replaced here.
        Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_RELEASE);
        if (_activeButton != null)
        {
            _activeButton.playAnimation(EVT_DEACTIVE);
            _activeButton = button;
        }

        
        // When collecting pending units returns true, a collider window stays up for 1.5 seconds
        // before the button's action runs.
        if (LootManager.collectAllUnits(false))
        {
            EoUIRoot.get<ColliderWindow>().show(UIWindow.WindowMode.Animated);
            yield return new WaitForSeconds(1.5f);
            EoUIRoot.get<ColliderWindow>().hide(UIWindow.WindowMode.Animated);
        }
        
        
        if (button == _buildingButton)
        {
            Kontagent.InterfaceLog.OnArenaButton();

            if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
            {
                GameCore.Session.TaskManager.addTask(new ArenaPvPManager.StartArenaPvPUI());
                // The arena marker is cleared a second after the arena task is queued, not at
                // once.
                yield return new WaitForSeconds(1);
                SetNewArenaEnemiesMarker(false);
            }
            else
            {
                string offlineHeader = TextStorage.GetText("offline_header");
                LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("leaderboard_unavailable_offline"), String.Empty, offlineHeader);
            }
        } 
        else if (button == _battleButton)
        {
            MetagameGui.TransitionToDefaultBattle();
            Kontagent.InterfaceLog.OnBattleButton();
        }
        else if (button == _fusionButton)
        {
            MetagameGui.TransitionToFusion();
            Kontagent.InterfaceLog.OnFusionButton();
        }
        else if (button == _shopButton)
        {
            MetagameGui.TransitionToStore();
        }
        else if (button == _socialButton)
        {
            if (RemoteWebService.IsOnline && GameCore.Session.IsValid)
            {
                EoUIRoot.get<SocialWindow>().show();
                Kontagent.InterfaceLog.OnSocialButton();
            }
            else 
            {
                string offlineHeader = TextStorage.GetText("offline_header");
                LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("social_unavailable_offline"), String.Empty, offlineHeader);
            }
        }
    }

    private IEnumerator _coroutine()
    {
        while (_activeButton != null && _activeButton.isAnimationPlaying()) {
            yield return 0;
        }
    }

    private void _onButtonPress(MetagameBottomPanelButton button, Boolean isPressed)
    {
        // A press on the already active button plays no push animation or sound.
        if (isPressed) {
            _lastTouch = button.gameObject;
            if (_activeButton != button) {
                button.clearAnimationQueue();
                button.queueAnimation(EVT_PUSH);
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_PRESS);
            }
            
        } else {
            // Uses the last touched object rather than the pressed button. If the finger ended
            // over a non-button, GetComponent gives null and nothing runs.
            MetagameBottomPanelButton toActivate =
                (_lastTouch == null) ? null : _lastTouch.GetComponent<MetagameBottomPanelButton>();
            
            if (toActivate != null && toActivate != _activeButton) {
                toActivate.queueAnimation(EVT_MOVE_OFF);
                StartCoroutine(_onButtonAction(toActivate));
            }
            
            _lastTouch = null;
        }
    }

    private void _onButtonDrag(MetagameBottomPanelButton button, Vector2 drag)
    {
        var current = UICamera.currentTouch.current;
        
        // Reacts only when the finger crosses onto a different object. The old one gets a move-off
        // animation and the new one a push with sound.
        if (_lastTouch != current) {
            MetagameBottomPanelButton previous =
                (_lastTouch == null) ? null : _lastTouch.GetComponent<MetagameBottomPanelButton>();
            
            MetagameBottomPanelButton next =
                (current == null) ? null : current.GetComponent<MetagameBottomPanelButton>();
            
            // The active button is excluded on both sides so its state animation is never
            // disturbed by dragging across it.
            if (previous == _activeButton)
                previous = null;
            
            if (next == _activeButton)
                next = null;
            
            if (previous != null)
                previous.queueAnimation(EVT_MOVE_OFF);
            
            if (next != null)
            {
                next.clearAnimationQueue();
                next.queueAnimation(EVT_PUSH);
                Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.BUTTON_PRESS);
            }
            
            // Stored even when current is not a button, so a later release over it triggers no
            // action.
            _lastTouch = current;
        }
    }

    private void _assignHandlers(MetagameBottomPanelButton button)
    {
        getEventListener(button).onPress += (go, pressed) => {
            _onButtonPress(button, pressed);
        };

        getEventListener(button).onDrag += (go, drag) => {
            _onButtonDrag(button, drag);
        };
    }

    /// <summary>
    /// Sets isActive true only on the matching button. Passing null clears the flag on every
    /// button.
    /// </summary>
    private void _setActiveButton(MetagameBottomPanelButton button)
    {
        _activeButton = button;
        
        foreach (MetagameBottomPanelButton b in _buttons)
            b.isActive = b == button;
        return;
    }

    private void _setArenaButtonState()
    {
        // The arena button is clickable only when the leaderboards feature is on and the arena
        // tutorial is either completed or currently started.
        _buildingButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Leaderboards) &&
            ( UserData.Stats.ArenaTutorialCompleted || GameTutorial.CurrentArenaState == GameTutorial.ArenaState.Started );
    }
  
    
    protected override void onWindowShow()
    {
        traverseTree();
        // The update event runs before sampling. Its _setActiveButton(null) leaves every button
        // inactive, so sampling shows each at the last frame of its deactivate animation.
        fireEvent(UIForm.Event.updateGUIEvent);
        sampleButtonStates();
        
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building) {
            sampleAnimation(EVT_SHOW_PANEL, UIForm.SampleMethod.LastFrame, true);
        }

        _setArenaButtonState();
        
        _fusionButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Fusion);
        _shopButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Shop);
        _socialButton.collider.enabled = GameCore.isFeatureEnabled(SharedTypes.GameFeature.Social);

        SetNewGoodsMarker(UserData.Stats.AnyNewGoods());
        SetNewArenaEnemiesMarker(false);
        // Resetting the poll baseline and deadline means the first arena check comes one full
        // delay after each show.
        _lastPickTimeLeft = float.MaxValue;
        _nextArenaEnemiesUpdateTime = Time.realtimeSinceStartup + ArenaEnemiesUpdateDelay;

    }

    protected override void onWindowUpdate()
    {
        _buildingButton.UpdateView();
        _fusionButton.UpdateView();
        _shopButton.UpdateView();
        _socialButton.UpdateView();
        _battleButton.UpdateView();
        
        if(RemoteWebService.IsOnline && GameCore.Session.IsValid) {
            EoUIRoot.get<SocialNetworksWindow>().CheckLoginTask();
            
            if (_pvpArenaWindow == null)
                _pvpArenaWindow = EoUIRoot.get<PvPArenaWindow>();

            // The poll runs only when the arena window is closed and the arena button is enabled.
            // The deadline is pushed forward even when no arena info has arrived yet.
            if (Time.realtimeSinceStartup > _nextArenaEnemiesUpdateTime
                && !_pvpArenaWindow.isActive()
                && _buildingButton.collider.enabled)
            {
                ArenaPvPManager.RequestArenaPvPData req = ArenaPvPManager.RequestArenaPvPData.getCachedRequestOrCreate();
                if (ArenaPvPManager.arenaInfo != null && ArenaPvPManager.arenaInfo.arenaInfo != null)
                {
                    int pickTimeLeft = ArenaPvPManager.arenaInfo.arenaInfo.pickEndTime - ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
                    int seasonTimeLeft = ArenaPvPManager.arenaInfo.arenaInfo.seasonEndTime - ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;

                    // The marker lights when the remaining pick time has grown since the last
                    // poll, meaning a new pick period began. For example, 20 seconds left before
                    // and 3600 now with the season still running gives true.
                    if (_lastPickTimeLeft < pickTimeLeft && pickTimeLeft > 0 && seasonTimeLeft > 0)
                    {
                        SetNewArenaEnemiesMarker(true);
                    }
                    _lastPickTimeLeft = pickTimeLeft;
                }

                _nextArenaEnemiesUpdateTime = Time.realtimeSinceStartup + ArenaEnemiesUpdateDelay;
            }
        }
    }

    
    protected override void onEvent(UIForm.Event evt, params System.Object[] args)
    {
        if (evt == UIForm.Event.updateGUIEvent) {
            _setActiveButton(null);

            _setArenaButtonState();
            
            _numberOfUnitsLabel.text = collectedUnits.ToString();

            if (UserData.Stats.MailBox.InboxCount > 0)
            {
                // Empty goods entries are gathered first and removed after the loop, so the
                // Entries enumeration is not changed while it runs.
                var toRemove = new List<MailboxEntry>();
                foreach (var entry in UserData.Stats.MailBox.Entries)
                {
                    if (entry.MessageType == MailboxEntry.Type.Goods)
                    {
                        var goodsPackage = Spark.Deserialize<SharedTypes.GoodsPackage>(entry.serializedData);
                        if (goodsPackage.content.Count == 0)
                            toRemove.Add(entry);
                    }
                }
                foreach (var entry in toRemove)
                    UserData.Stats.MailBox.Remove(entry);

                // The badge count is read again after the cleanup, so removed empty packages are
                // not counted.
                if (UserData.Stats.MailBox.InboxCount > 0)
                {
                    ui_setActiveRec(_messageBoxObject, true);
                    _messageBoxLabel.text = "" + UserData.Stats.MailBox.InboxCount;
                }
                else
                {
                    ui_setActiveRec(_messageBoxObject, false);
                }
            }
            else
            {
                ui_setActiveRec(_messageBoxObject, false);
            }
        } else if (evt == EoUIRoot.EVT_BOSS_SPAWNED_EVENT) {
            // Boss spawn undoes one lock taken on quest completion, then shows the panel after the
            // configured delay.
            if (isLocked)
                windowLock--;

            CoroutineTask.startWaitForSeconds(GameParamStorage.mgEffectsParam.bossSpawnShowUIDelay, () =>
                                                {
                                                    playAnimation(EVT_SHOW_PANEL);
                                                });
        } else if (evt == EoUIRoot.EVT_QUEST_COMPLETED_EVENT) {
            // Quest completion locks the window and hides the panel after a delay, to be paired
            // with a later boss-spawn unlock.
            windowLock++;

            CoroutineTask.startWaitForSeconds(GameParamStorage.mgEffectsParam.questCompletedHideUIDelay, () =>
                                                {
                                                    playAnimation(EVT_HIDE_PANEL);
                                                });
        }
    }

    protected override void onEnable()
    {
        _lastTouch = null;
    }
    
    protected override void onAwake()
    {
        _buttons = new List<MetagameBottomPanelButton>();
        
        foreach (MetagameBottomPanelButton button in this.GetComponentsInChildren<MetagameBottomPanelButton>(true))
            _buttons.Add(button);
        
        foreach (MetagameBottomPanelButton b in _buttons)
            _assignHandlers(b);

        // New-goods state is refreshed on layout revisions, but only while the panel is active.
        GameCore.Session.globalEventSystem.addListener<Ether.Events.LayoutRevisionUpdated>(onLayoutRevisionUpdated);
        return;
    }
    
    private void onLayoutRevisionUpdated(Ether.Events.LayoutRevisionUpdated evt)
    {
        if (isActive())
            SetNewGoodsMarker(UserData.Stats.AnyNewGoods());
    }

    protected override void onInitEvents()
    {
        registerEvent(EVT_PUSH);
        registerEvent(EVT_MOVE_OFF);
        registerEvent(EVT_RELEASE);
        registerEvent(EVT_DEACTIVE);
        registerEvent(EVT_UNIT_ADDED);
        registerEvent(EVT_HIDE_PANEL);
        registerEvent(EVT_SHOW_PANEL);
        registerEvent(MetagamePanel.MG_HUD_BLOCK_DISABLE);
        registerEvent(MetagamePanel.MG_HUD_BLOCK_ENABLE);
        registerEvent(EVT_DISABLE);
        registerEvent(EVT_ENABLE);
        registerEvent(PvPArenaWindow.OPEN);
        registerEvent(PvPArenaWindow.CLOSE);
    }

    public void sampleButtonStates()
    {
        foreach (MetagameBottomPanelButton button in _buttons)
            button.sampleAnimationState();
    }

    public UIFormEventListener getBattleButtonListener()
    {
        var listener = getEventListener(_battleButton);
        // Returns null when the button's listener is inactive, so callers must check before
        // attaching.
        if (!ui_isActive(listener))
            return null;

        return listener;
    }
    
    public UIFormEventListener getShopButtonListener()
    {
        var listener = getEventListener(_shopButton);
        if (!ui_isActive(listener))
            return null;

        return listener;
    }
    
    public UIFormEventListener getArenaButtonListener()
    {
        var listener = getEventListener(_buildingButton);
        if (!ui_isActive(listener))
            return null;

        return listener;
    }
    
    
    //
    // Properties
    //

    public List<Vector3> armyScreenPath
    {
        get
        {
            // Screen points are recomputed from the configured transforms on every read.
            return this.getPathScreenPoints(_armyPath);
        }
    }
    
    public List<Vector3> crystalLootScreenPath
    {
        get
        {
            return this.getPathScreenPoints(_crystalLootPath);
        }
    }
    
    public List<Vector3> runeLootScreenPath
    {
        get
        {
            return this.getPathScreenPoints(_runeLootPath);
        }
    }
    
}
