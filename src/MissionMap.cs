/*
 * Horizontal mission map window that lays out one MissionMapLayout per episode side by side inside
 * a scroll view, snaps to the selected episode when shown, and slides background widgets for a
 * parallax effect. onAwake sorts the layouts by episode order and places them _episodeWidth apart.
 * onWindowShow decides which layouts are active, loads their content, moves the panel onto the
 * selected layout, and queues offers, dialogs and music. The centering helper's callback then
 * keeps SelectedEpisodeId and _episode in step as the user scrolls. _missions reads nodes from the
 * layout matching _episode, and onWindowUpdate recomputes parallax every frame from the scroll
 * position.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class MissionMap : UIWindow
{
    /// <summary>
    /// Static, so all instances share it. _parallaxWidgets clears and refills it on each access to
    /// avoid a new list per frame, and the read-only wrapper it returns sees those later refills.
    /// </summary>
    private static readonly List<UIWidget> _parralaxWidgetsList = new List<UIWidget>();
    [SerializeField]
    public float parallaxCoeff = 1;

    [SerializeField]
    private Transform _parallaxParent;

    [SerializeField]
    private int _episodeWidth;

    [SerializeField]
    private int _edgeWidth;

    [SerializeField]
    private UIScrollView _scrollView;

    [SerializeField]
    private NavigationWidget _navigationWidget;

    [SerializeField]
    public MissionMapNode missionMapNormalNodePrefab;
    [SerializeField]
    public MissionMapNode missionMapSideNodePrefab;
    [SerializeField]
    public MissionMapNode missionMapFinalNodePrefab;

    
    /// <summary>
    /// Set on show from SelectedEpisodeId and by the centering callback; while null, _missions is
    /// empty and no episode dialog is queued.
    /// </summary>
    private GameEpisode _episode;
    /// <summary>
    /// Number of layouts, used to get the maximum scroll distance (count - 1) * _episodeWidth.
    /// </summary>
    private int _layoutsCount;

    /// <summary>
    /// Walks the current episode's nodes in sorted order and returns the listener of the first
    /// Available one; returns null when there is no episode, no matching layout or no available
    /// node.
    /// </summary>
    public UIFormEventListener getFirstNodePressListener()
    {
        foreach (MissionMapNode node in _missions)
        {
            if (node != null && node.state == MissionMapNode.State.Available)
            {
                return getEventListener(node);
            }
        }

        return null;
    }

    [GameTag(Tag_UIForm.EpMap_Mission01, Tag_UIForm.EpMap_Mission02, Tag_UIForm.EpMap_Mission03, Tag_UIForm.EpMap_Mission04, Tag_UIForm.EpMap_Mission05, Tag_UIForm.EpMap_Mission06, Tag_UIForm.EpMap_Mission07,
                    Tag_UIForm.EpMap_Mission08, Tag_UIForm.EpMap_Mission09, Tag_UIForm.EpMap_Mission10)]
    public ReadOnlyCollection<MissionMapNode> _missions
    {
        get
        {
            // Each access runs getLayouts and then a linear scan for the layout whose episodeId
            // equals _episode.Id; an empty collection is returned when no episode is set or no
            // layout matches.
            if (_episode == null)
            {
                return new List<MissionMapNode>().AsReadOnly();
            }
            
            
            List<MissionMapLayout> layouts = getLayouts();
            MissionMapLayout layout = null;

            for (int i = 0; i < layouts.Count; i++)
            {
                if (layouts[i] != null && layouts[i].episodeId == _episode.Id)
                {
                    layout = layouts[i];
                    break;
                }
            }
            if (layout == null)
            {
                return new List<MissionMapNode>().AsReadOnly();
            }
            else
            {
                return layout.GetSortedNodes();
            }
        }
    }

    private ReadOnlyCollection<UIWidget> _parallaxWidgets
    {
        get
        {
            _parralaxWidgetsList.Clear();
            // Only direct children of _parallaxParent are checked, and children without a UIWidget
            // are skipped.
            for (int i = 0; i < _parallaxParent.childCount; i++)
            {
                UIWidget widget = _parallaxParent.GetChild(i).GetComponent<UIWidget>();

                if (widget != null)
                {
                    _parralaxWidgetsList.Add(widget);
                }
            }
            return _parralaxWidgetsList.AsReadOnly();
        }
    }

    private float _scrollViewRelativePos
    {
        get
        {
            // Layouts sit at positive x, so scrolling right moves the scroll view negative; the
            // sign flip makes the position grow from 0 at the first layout to maxPos at the last.
            // Example: 4 layouts 1000 wide at x = -1500 gives 1500 / 3000 = 0.5.
            float curPos = -1f * _scrollView.transform.localPosition.x;
            float maxPos = (_layoutsCount - 1) * _episodeWidth;
            return curPos / maxPos;
        }
    }

    /// <summary>
    /// Handed to each layout through loadContent. In Building or Boss state, tapping the current
    /// mission only queues a transition that closes the map. Tapping any other mission queues a
    /// briefing, preceded by its story dialog if one is pending and not automatic.
    /// </summary>
    private void _onClickMissionButton(GameObject pressedObj, GameMission mission)
    {
        if (EoUIRoot.instance != null)
        {
            Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.MISSION_MAP_NODE_CLICK);

            if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building || EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Boss)
            {
                if (mission.Id == UserData.Stats.CurrentMissionId)
                {
                    Logic.TransitionTask.addTransitionTask
                        (
                            delegate
                            {
                                hide();
                                EoUIRoot.get<TransitionEffectWindow>().hideDelayed();
                            }
                        );
                    return;
                }
            }

            // The task check keeps repeated taps from queuing a second briefing. Outside
            // Building/Boss, tapping the current mission only plays the sound.
            if (UserData.Stats.CurrentMissionId != mission.Id && !GameCore.Session.TaskManager.hasTaskOfType<Logic.ShowMissionBriefingWindowTask>(false))
            {
                if ((UserData.Stats.MissionIdToShowDialog.Contains(mission.Id)) && !mission.storyDialogAuto)
                {
                    _showMissionDialog(mission);
                }
            
                GameCore.Session.TaskManager.addTask(new Logic.ShowMissionBriefingWindowTask(mission));
            }
        }
    }

    protected override void onAwake()
    {
        zLayer = 1;
        // Resets the scroll so layout positions below are measured from the start of the map.
        _scrollView.transform.localPosition = Vector3.zero;

        UICenterOnChild2 center = _scrollView.GetComponent<UICenterOnChild2>();
        // Runs each time the centering helper settles on a child. That child must carry a
        // MissionMapLayout, whose episode then becomes the selected one.
        center.onCenteredChanged = delegate
        {
            if (EoUIRoot.instance != null)
            {
                MissionMapLayout child = center.centeredObject.GetComponent<MissionMapLayout>();

                UserData.Stats.SelectedEpisodeId = child.episodeId;
                _episode = GameEpisode.Get(child.episodeId);
            
                _setNavigation();
            }
        };
        
        List<MissionMapLayout> layouts = getLayouts();
        _layoutsCount = layouts.Count;
        
        // Sorts by position in GameParamStorage.gameEpisodes. An episode that List.IndexOf cannot
        // find gets -1 and sorts first.
        layouts.Sort((i1, i2) => GameParamStorage.gameEpisodes.IndexOf(GameEpisode.Get(i1.episodeId)) -
                                        GameParamStorage.gameEpisodes.IndexOf(GameEpisode.Get(i2.episodeId)));

        for (int i = 0; i < layouts.Count; i++)
        {
            layouts[i].transform.parent = _scrollView.transform;
            // Example: with _episodeWidth 1024 the third layout (i = 2) lands at x = 2048.
            layouts[i].transform.localPosition = Vector3.right * i * _episodeWidth;
        }

        bindInputEvent(InputEvent.ButtonBack, () => GameCore.Instance.minimizeApp());
    }
    
    protected override void onWindowUpdate()
    {
        // Runs every frame because drag and spring motion move the scroll view between shows.
        _setParallaxPosition();
    }

    protected override void onWindowShow()
    {
        // Each result triggers its offer once; resetting to None stops the next show from firing
        // it again.
        if (UserData.Stats.lastMissionStatus == LastMissionStatus.FailedMeta)
        {
            Logic.OffersLogic.triggerNormalSlot(SharedTypes.OfferSlots.Mission_Lose);
            UserData.Stats.lastMissionStatus = LastMissionStatus.None;
        }

        if (UserData.Stats.lastMissionStatus == LastMissionStatus.Victory)
        {
            Logic.OffersLogic.triggerNormalSlot(SharedTypes.OfferSlots.Mission_Win);
            UserData.Stats.lastMissionStatus = LastMissionStatus.None;            
        }
        
        _episode = GameEpisode.Get(UserData.Stats.SelectedEpisodeId);

        Logic.OffersLogic.triggerRateUsSlot();

        EoUIRoot.get<LoadingWindow>().hide();

        PlayHavenHelper.reportTag(PlayHavenHelper.Tag.game_launch);

        GameMission mission = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId);

        // The indexes are zero-based, so this matches the first main mission of the second episode
        // (episodeIndex 1, mainMissionIndex 0).
        if (mission.episodeIndex + 1 == 2 && mission.mainMissionIndex + 1 == 1)
        {
            PlayHavenHelper.reportTag(PlayHavenHelper.Tag.tutorial_finished);
        }

        if (mission.episodeIndex + 1 == 3 && mission.mainMissionIndex + 1 == 6)
        {
            PlayHavenHelper.reportTag(PlayHavenHelper.Tag.loyal_user);
        }

        AndroidUtils.AndroidBridge.Instance().CheckGoogleQuestsNews();


        // Chooses one friend mission to mark on the map. Only friends with an avatar and a known
        // mission count, and only if they are at most missionMapFriendEpisodeMaxDiff episodes
        // ahead. The lowest episode wins, and within it the highest main mission. Example: player
        // in episode 2 with max diff 1 and friends at 3/4, 3/7 and 5/1: 5/1 is skipped and 3/7 is
        // chosen.
        GameMission nearestUnlockedFriend = null;
        int episodeIndex = GameMission.Get(UserData.Stats.MaxUnlockedMainMissionId).episodeIndex;
        
        foreach (var friend in GameCore.Session.SocialManager.friendLists.friendList)
        {
            if (string.IsNullOrEmpty(friend.avatar))
            {
            }
            else
            {
                GameMission friendMission = GameMission.Get(friend.MaxUnlockedMissionId);

                if (friendMission == null)
                {
                    continue;
                }

                if (friendMission.episodeIndex > episodeIndex + GameParamStorage.uiParam.missionMapFriendEpisodeMaxDiff)
                {
                    continue;
                }

                if (nearestUnlockedFriend == null)
                {
                    nearestUnlockedFriend = friendMission;
                }
                else if (friendMission.episodeIndex < nearestUnlockedFriend.episodeIndex)
                {
                    nearestUnlockedFriend = friendMission;
                }
                else if (friendMission.episodeIndex == nearestUnlockedFriend.episodeIndex && friendMission.mainMissionIndex > nearestUnlockedFriend.mainMissionIndex)
                {
                    nearestUnlockedFriend = friendMission;
                }
            }
        }

        List<MissionMapLayout> layouts = getLayouts();
        // Falls back to the first layout found, so at least one layout must exist under the
        // window.
        MissionMapLayout selectedLayout = layouts[0];

        foreach (MissionMapLayout layout in layouts)
        {
            if (!layout)
            {
                continue;
            }

            var episode = GameEpisode.Get(layout.episodeId);
            GameMission lastUnlockedMission = episode.firstMission.previousMission;
            // A layout is shown if its episode has no mission before its first one, that earlier
            // mission is completed, the chosen friend has reached this episode, or
            // alwayShowMissionMap is set.
            layout.gameObject.SetActive(lastUnlockedMission == null || UserData.Stats.CompletedMissions.Contains(lastUnlockedMission.Id) || (nearestUnlockedFriend != null && nearestUnlockedFriend.episodeIndex >= episode.firstMission.episodeIndex)
                || GameParamStorage.uiParam.alwayShowMissionMap);

            // activeInHierarchy also needs every parent active, not just the layout itself.
            if (layout.gameObject.activeInHierarchy)
            {
                if (!layout.isLoaded)
                {
                    // Content is built once per layout; setContent still runs on every show to
                    // refresh it and the friend marker.
                    layout.loadContent(_onClickMissionButton, this);
                }
                layout.setContent(nearestUnlockedFriend);
            }

            if (_episode != null)
            {
                if (layout.episodeId == _episode.Id)
                {
                    selectedLayout = layout;
                }
            }
                
        }
        

        // чтобы кнопки не "всплывали" на секунду
        _scrollView = GetComponentInChildren<UIScrollView>();
        // Clears leftover drag momentum so the panel does not keep moving after the snap below.
        _scrollView.currentMomentum = Vector3.zero;

        _scrollView.restrictWithinPanel = false; // prevent ClampOffset from manipulating bounds

        Vector3[] corners = _scrollView.panel.worldCorners;
        // The midpoint of opposite panel corners is the panel's center in world space.
        Vector3 screenCenter = (corners[2] + corners[0]) * 0.5f;
        Transform parentTranform = _scrollView.panel.cachedTransform;


        // Both points are taken into the panel's local space, so their difference is how far the
        // panel must move to put the selected layout in the center.
        Vector3 childCenter = parentTranform.InverseTransformPoint(selectedLayout.transform.position);
        Vector3 panelCenter = parentTranform.InverseTransformPoint(screenCenter);

        Vector3 offset = childCenter - panelCenter;


        // Axes the scroll view cannot move on are zeroed so the snap never shifts the panel along
        // them.
        if (!_scrollView.canMoveHorizontally) offset.x = 0f;
        if (!_scrollView.canMoveVertically) offset.y = 0f;
        offset.z = 0f;

        SpringPanel springPanel = _scrollView.panel.GetComponent<SpringPanel>();
        // A running spring would pull the panel back toward its old target after the manual move.
        if (springPanel != null)
        {
            springPanel.enabled = false;
        }

        // Shifting the panel and setting clipOffset to the opposite of its position keeps the clip
        // area over the moved content, which scrolls the view in one step.
        _scrollView.panel.cachedGameObject.transform.localPosition = parentTranform.localPosition - offset;
        _scrollView.panel.clipOffset = -_scrollView.panel.cachedGameObject.transform.localPosition;

        if (_episode != null)
        {
            UserData.Stats.SelectedEpisodeId = _episode.Id;
        }

        EoUIRoot.get<MissionMapBottomPanel>().show();

        // The episode dialog is skipped when no episode is selected.
        if (_episode != null && GameEpisode.Get(_episode.Id).showStoryDialog)
        {
            _showEpisodeDialog();
        }

        // Automatic mission dialogs are queued here for every pending mission; the others wait for
        // a click on that mission.
        foreach (var missionId in UserData.Stats.MissionIdToShowDialog)
        {
            var dialogMission = GameMission.Get(missionId);
            if (dialogMission!= null && dialogMission.storyDialogAuto)
            {
                _showMissionDialog(dialogMission);
            }
        }
        
        UICenterOnChild2 center = _scrollView.GetComponent<UICenterOnChild2>();
        // Lets the centering helper lock onto the child now under the center after the manual
        // snap.
        center.Recenter();

        _setNavigation();

        if (UserData.Stats.TutorialCompleted)
        {
            GoogleServicesMenu menu = EoUIRoot.get<GoogleServicesMenu>();
            menu.showForMissionMap();
        }

        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
        {
            // If the preferred ambient set fails to load, the VITAL set is loaded instead for the
            // mission map.
            if (!Data.MetagameData.isMusicLoaded && !Data.MetagameData.loadMusic(LocalData.Instance.MissionMapAmbientSoundType, Data.MetagameData.MusicPackType.MissionMap))
            {
                Data.MetagameData.loadMusic(SharedTypes.SettingType.VITAL, Data.MetagameData.MusicPackType.MissionMap);
            }
        }

        // True only before any progress: tutorial on, first tutorial not done, no completed
        // missions and stage 0. In that case map music is not started.
        bool firstTimeTutorial = GameTutorial.Enabled && !UserData.Stats.FirstTutorialCompleted
            && UserData.Stats.CompletedMissions.Count == 0 && UserData.Stats.TutorialStage == 0;

        if (!firstTimeTutorial)
        {
            Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.MissionMap);
        }
    }

    protected override void onWindowShown()
    {
        // In Building and Boss states the resources panel is hidden while the map is up;
        // onWindowHide shows it again.
        switch (EtherWorldCore.worldState)
        {
            case EtherWorldCore.EtherWorldState.Building:
            case EtherWorldCore.EtherWorldState.Boss:
                   EoUIRoot.get<ResourcesPanel>().hide(WindowMode.NotAnimated);
                break;
        }
    }

    protected override void onWindowHide()
    {
        EoUIRoot.get<MissionMapBottomPanel>().hide();

        switch (EtherWorldCore.worldState)
        {
            case EtherWorldCore.EtherWorldState.Building:
            case EtherWorldCore.EtherWorldState.Boss:
                EoUIRoot.get<ResourcesPanel>().show(WindowMode.NotAnimated);
                break;
        }
        
    }

    protected override void onWindowHidden()
    {
        GoogleServicesMenu menu = EoUIRoot.get<GoogleServicesMenu>();
        menu.hide();

        // removeContent runs on every layout, but UnloadUnusedAssets runs only if at least one
        // layout had loaded content.
        if (EoUIRoot.UNLOAD_MISSION_MAP_ON_HIDE)
        {
            bool unloadAll = false;
            foreach (MissionMapLayout layout in getLayouts())
            {
                unloadAll |= layout.isLoaded;
                layout.removeContent();
            }

            if (unloadAll)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        // Restores the metagame music in Building state, which onWindowShow replaced with map
        // music.
        if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
        {
            Audio.MusicManager.PlayMusicAndAmbient(Audio.MusicManager.MusicType.Metagame);
        }
    }

    private void _setNavigation()
    {
        // Passes the selected episode's position and the episode count; List.IndexOf gives -1 if
        // the id is not listed.
        _navigationWidget.setValue(GameParamStorage.gameEpisodeIds.IndexOf(UserData.Stats.SelectedEpisodeId), GameParamStorage.gameEpisodeIds.Count);
    }

    private void _showEpisodeDialog()
    {
        // Shown once overall: the flag is set only in the callback after the dialog ends. The
        // caller must ensure _episode is not null.
        if (!UserData.Stats.LastEpisodeDialogShown && GameEpisode.Get(_episode.Id).storyTexts.Count > 0)
        {
            Logic.StoryDialogMessageTask.addTask(0, Logic.StoryDialogMessageTask.Type.EpisodeDialog,
            delegate
            {
                UserData.Stats.LastEpisodeDialogShown = true;
            });
        }
    }

    private void _showMissionDialog(GameMission mission)
    {
        // The pending id is removed only when the dialog finishes, so a dialog that never ends is
        // offered again later.
        Logic.StoryDialogMessageTask.addTask(mission.Id, Logic.StoryDialogMessageTask.Type.MissionDialog,
        delegate
        {
            UserData.Stats.MissionIdToShowDialog.Remove(mission.Id);
        });
    }

    public List<MissionMapLayout> getLayouts()
    {
        // Passing true includes inactive layouts. A fresh list is returned on each call, so
        // callers may sort it freely.
        return new List<MissionMapLayout>(GetComponentsInChildren<MissionMapLayout>(true));
    }

    private void _setParallaxPosition()
    {
        foreach (UIWidget widget in _parallaxWidgets)
        {
            // maximumDif is how much wider the widget is than one episode. With coeff 1 the offset
            // runs from +maximumDif/2 at the start to -maximumDif/2 at the end. Example: width
            // 3072, episode 1024 gives 2048, so +1024 at 0 and -1024 at 1.
            float maximumDif = widget.width - _episodeWidth;
            float widgetPosX = (0.5f - _scrollViewRelativePos) * maximumDif * parallaxCoeff;
            // The clamp keeps the widget's edges inside the view when parallaxCoeff is above 1.
            widgetPosX = Mathf.Clamp(widgetPosX, -maximumDif / 2, maximumDif / 2);

            widget.transform.localPosition = new Vector3(widgetPosX, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Maps value 0..1 to a scroll from the first to the last layout and applies parallax at once,
    /// without waiting for a window update.
    /// </summary>
    public void editor_setRelativePos(float value)
    {
        _layoutsCount = getLayouts().Count;
        float maxPos = (_layoutsCount - 1) * _episodeWidth;
        _scrollView.transform.localPosition = new Vector3(Mathf.Lerp(0, -maxPos, value), 0, 0);

        _setParallaxPosition();
    }
    
    /// <summary>
    /// Same ordering and spacing as onAwake, but without reparenting or resetting the scroll view.
    /// </summary>
    public void repositionLayouts()
    {
        List<MissionMapLayout> layouts = getLayouts();
        layouts.Sort((i1, i2) => GameParamStorage.gameEpisodes.IndexOf(GameEpisode.Get(i1.episodeId)) -
                                GameParamStorage.gameEpisodes.IndexOf(GameEpisode.Get(i2.episodeId)));

        for (int i = 0; i < layouts.Count; i++)
        {
            layouts[i].transform.localPosition = Vector3.right * i * _episodeWidth;
        }
    }

    /// <summary>
    /// Loads content of layouts unlocked by completion alone. Unlike onWindowShow it ignores the
    /// friend and always-show rules and does not check isLoaded first.
    /// </summary>
    public void loadedUnlockedLayouts()
    {
        foreach (MissionMapLayout layout in getLayouts())
        {
            if (!layout)
            {
                continue;
            }

            var episode = GameEpisode.Get(layout.episodeId);
            GameMission lastUnlockedMission = episode.firstMission.previousMission;
            if (lastUnlockedMission == null || UserData.Stats.CompletedMissions.Contains(lastUnlockedMission.Id))
            {
                layout.loadContent(_onClickMissionButton, this);
            }
        }

    }

}
