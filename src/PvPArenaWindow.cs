/*
 * Runs the arena window, which has a battle view listing enemies and three leaderboards (local,
 * global, friends), chosen by checkboxes, plus a row for the player's own entry. On show, the data
 * state comes from whether arena info is cached, and a coroutine starts that steps a state machine
 * once per frame. The state machine requests arena data through a task, accepts it only when the
 * season or pick number changes, waits until the season or pick ends, and then resets the views
 * and requests again. _setMode hides the previous mode's views and shows the new ones. The
 * leaderboard setters fill the player row only when the data state is Valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Veltelix.Common;
using Logic;
using static SharedConsts;
using SharedTypes;
using static UserData;

public class PvPArenaWindow : UIWindow
{
    #region Constants
    public static readonly UIForm.Event OPEN = UIForm.Event.get("PVP_ARENA_OPEN");
    public static readonly UIForm.Event CLOSE = UIForm.Event.get("PVP_ARENA_CLOSE");

    /// <summary>
    /// Delays added to Time.realtimeSinceStartup: PICK_REFRESH_DELAY after a pick ends,
    /// PICK_REFRESH_INTERVAL when new data still has the same season and pick, and
    /// SEASON_REFRESH_INTERVAL after a season ends or when no data arrived.
    /// </summary>
    public static int PICK_REFRESH_DELAY = 3;
    public static int PICK_REFRESH_INTERVAL = 15;
    public static int SEASON_REFRESH_INTERVAL = 300; /*!< Сколько ждать в случае проблем с данными.*/
    #endregion

    #region Fields
    /// <summary>Вражеские рейтинги.</summary>
    [SerializeField]
    private PvPArenaEnemyList _enemyList;
    /// <summary>Локальный лидерборд.</summary>
    [SerializeField]
    private LeaderboardList _localLeaderboard;
    /// <summary>Глобальный лидерборд.</summary>
    [SerializeField]
    private LeaderboardList _globalLeaderboard;
    /// <summary>Лидерборд друзей.</summary>
    [SerializeField]
    private LeaderboardList _friendLeaderboard;
    /// <summary>Кнопка закрыть.</summary>
    [SerializeField]
    private UIButton2 _closeButton;
    /// <summary>Кнопка выбора боя.</summary>
    [SerializeField]
    private UICheckbox _battleButton;
    /// <summary>Кнопка выбора локального рейтинга.</summary>
    [SerializeField]
    private UICheckbox _localLeaderboardButton;
    /// <summary>Кнопка выбора глобального рейтинга.</summary>
    [SerializeField]
    private UICheckbox _globalLeaderboardButton;
    /// <summary>Кнопка выбора рейтинга друзей.</summary>
    [SerializeField]
    private UICheckbox _friendLeaderboardButton;
    /// <summary>Информация о сезоне.</summary>
    [SerializeField]
    private UILabel _seasonInfoLabel;
    /// <summary>Информация о выборе.</summary>
    [SerializeField]
    private UILabel _pickInfoLabel;
    /// <summary>Текст заголовка.</summary>
    [SerializeField]
    private UILabel _titleLabel;
    /// <summary>Окно заголовка.</summary>
    [SerializeField]
    private GameObject _titlePanel;
    /// <summary>Текущий игрок в любом из лидербордов.</summary>
    [SerializeField]
    private LeaderboardListNode _playerLeaderboardNode;
    /// <summary>нижний оранжевый элемент для бойцов.</summary>
    [SerializeField]
    private LeaderboardListNode _playerArmyNode;
    /// <summary>Self rating.</summary>
    [SerializeField]
    private LocalizedLabel _playerArmyRating;
    /// <summary>Верхняя панель с анимацией волны.</summary>
    [SerializeField]
    private LeaderboardTopPanel _topPanel;

    /// <summary>
    /// Pending refresh task. While it is non-null in UpdateRequired, no further task is queued; its
    /// callback moves the state to DataUpdated.
    /// </summary>
    private ArenaPvPManager.UpdateArenaPvPUI _updateDataTask;
    /// <summary>
    /// Sorted friend records from the last successful request, used to look up the player's own
    /// position.
    /// </summary>
    private List<LeaderboardRecord> _friendLeaderboardData;
    /// <summary>
    /// Handle for the polling coroutine, started in onWindowShow and stopped in onWindowHide.
    /// </summary>
    private MyCoroutine _updateDataStateCoroutine;
    #endregion

    #region Properties
    /// <summary>Возвращает обработчик переключения на локальный рейтинг.</summary>
    public UICheckbox.OnStateChange GetLeaderboardsDelegate()
    {
        // Returns null when the checkbox is not assigned; the getters below follow the same
        // pattern.
        if (this._localLeaderboardButton != null)
        {
            return this._localLeaderboardButton.onStateChange;
        }

        return null;
    }

    /// <summary>Возвращает обработчик переключения на режим боя.</summary>
    public UICheckbox.OnStateChange GetBattleDelegate()
    {
        if (this._battleButton != null)
        {
            return this._battleButton.onStateChange;
        }

        return null;
    }

    public Action GetCloseAction()
    {
        if (this._closeButton != null)
        {
            return this._closeButton.onAction;
        }

        return null;
    }

    /// <summary>
    /// Get action for battle button for first enemy on Arena.
    /// </summary>
    public Action GetFirstEnemyBattleAction()
    {
        // Null when no enemy battle button is currently active.
        if (this.ActiveBattleButtons != null && this.ActiveBattleButtons.Count > 0)
        {
            return this.ActiveBattleButtons[0].onAction;
        }

        return null;
    }

    /// <summary>Режим показа.</summary>
    protected Mode mode { get; private set; }
    /// <summary>Состояние данных.</summary>
    protected DataState dataState { get; set; }

    /// <summary>
    /// Arena data currently shown. It is compared with ArenaPvPManager.arenaInfo to detect a new
    /// season or pick.
    /// </summary>
    public PvPArenaPlayerInfo arenaInfo { get; set; }
    /// <summary>Get action buttons with tag "ArenaPvp_BattleButtonXX".</summary>
    [GameTag(Tag_UIForm.ArenaPvp_BattleButton01, Tag_UIForm.ArenaPvp_BattleButton02,
        Tag_UIForm.ArenaPvp_BattleButton03, Tag_UIForm.ArenaPvp_BattleButton04, Tag_UIForm.ArenaPvp_BattleButton05)]
    private List<UIButton2> ActiveBattleButtons
    {
        get
        {
            // Taken from the enemy list's active entries, so index 0 is the first enemy shown.
            return this._enemyList.GetActiveBattleButtons();
        }
    }
    #endregion

    #region Methods
    private void _onDataUpdated()
    {
        PvPArenaPlayerInfo info = ArenaPvPManager.arenaInfo;
    }

    public int pickTimeLeft
    {
        get
        {
            // End time minus cached server time, e.g. an end of 1000 at time 940 gives 60; the
            // result is negative once the end has passed. Requires arenaInfo to be set.
            return this.arenaInfo.arenaInfo.pickEndTime - ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
        }
    }

    public int seasonTimeLeft
    {
        get
        {
            return this.arenaInfo.arenaInfo.seasonEndTime - ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
        }
    }

    /// <summary>Закончился ли выбор соперников.</summary>
    protected bool hasPickEnded
    {
        // A remaining time of zero already counts as ended.
        get { return this.pickTimeLeft <= 0; }
    }

    /// <summary>Закончился ли сезон.</summary>
    protected bool hasSeasonEnded
    {
        get { return this.seasonTimeLeft <= 0; }
    }

    private IEnumerator _updateDataState()
    {
        // Real-time deadline; until it passes, each frame skips the state machine. 0 lets the
        // first step run at once.
        float waitUntil = 0f;
        while (true)
        {
            // Yielding first means one step per frame, starting on the frame after the coroutine
            // starts.
            yield return null;
            // Losing the online or authorized status closes the window and ends the loop.
            if (!OnlineStatus.isOnlineAndAuthorized)
            {
                this.hide(WindowMode.Animated);
                yield break;
            }
            if (waitUntil > Time.realtimeSinceStartup)
            {
                continue;
            }

            switch (this.dataState)
            {
                case DataState.UpdateRequired:
                    // Only one task is queued; following frames stay in UpdateRequired until its
                    // callback switches the state.
                    if (this._updateDataTask == null)
                    {
                        this._updateDataTask = new ArenaPvPManager.UpdateArenaPvPUI(() => { this.dataState = DataState.DataUpdated; });
                        GameCore.Session.TaskManager.addTask(this._updateDataTask);
                    }
                    break;
                case DataState.DataUpdated:
                    // DataUpdated is set only by the task's callback, so the task is present here;
                    // an Invalid result closes the window.
                    if (this._updateDataTask.state == ArenaPvPManager.UpdateArenaPvPUI.State.Invalid)
                    {
                        this.hide(WindowMode.Animated);
                        yield break;
                    }
                    else
                    {
                        this._updateDataTask = null;
                    }
                    var currentArenaInfo = ArenaPvPManager.arenaInfo;
                    // No data at all: request again after the long interval.
                    if (currentArenaInfo == null)
                    {
                        this.dataState = DataState.UpdateRequired;
                        waitUntil = Time.realtimeSinceStartup + SEASON_REFRESH_INTERVAL;
                        continue;
                    }

                    // The first data received is accepted as it is.
                    if (this.arenaInfo == null)
                    {
                        this.dataState = DataState.Valid;
                    }
                    else
                    {
                        // Data with the same season and pick numbers is treated as not yet rolled
                        // over and requested again: after the season interval if the season has
                        // ended, otherwise after the pick interval.
                        if (currentArenaInfo.arenaInfo.seasonNum != this.arenaInfo.arenaInfo.seasonNum ||
                            currentArenaInfo.arenaInfo.pickNum != this.arenaInfo.arenaInfo.pickNum)
                        {
                            this.dataState = DataState.Valid;
                        }
                        else
                        {
                            this.dataState = DataState.UpdateRequired;
                            if (this.hasSeasonEnded)
                                waitUntil = Time.realtimeSinceStartup + SEASON_REFRESH_INTERVAL;
                            else
                                waitUntil = Time.realtimeSinceStartup + PICK_REFRESH_INTERVAL;
                        }
                    }

                    if (this.dataState == DataState.Valid)
                    {
                        // Adopts the new data, reloads the enemy list and redraws the active
                        // leaderboard; Battle mode has no case here.
                        this.arenaInfo = currentArenaInfo;
                        this._initContent();
                        switch (this.mode)
                        {
                            case Mode.FriendLeaderboard:
                                this._setFriendLeaderboard();
                                break;
                            case Mode.GlobalLeaderboard:
                                this._setGlobalLeaderboard();
                                break;
                            case Mode.LocalLeaderboard:
                                this._setLocalLeaderboard();
                                break;
                        }
                    }

                    break;
                case DataState.Valid:
                    if (this.hasSeasonEnded)
                    {
                        this.dataState = DataState.SeasonEnded;
                    }
                    else if (this.hasPickEnded)
                    {
                        this.dataState = DataState.PickEnded;
                    }
                    else
                    {
                        // Waits for the nearer of the two ends, e.g. a season left of 500 and a
                        // pick left of 40 gives a re-check in 40.
                        waitUntil = Time.realtimeSinceStartup + Mathf.Min(this.seasonTimeLeft, this.pickTimeLeft);
                    }
                    break;
                case DataState.PickEnded:
                    // When a pick ends, the enemy list is told, and new data is requested after a
                    // short delay.
                    this._enemyList.onPickEnded();
                    this.dataState = DataState.UpdateRequired;
                    waitUntil = Time.realtimeSinceStartup + PICK_REFRESH_DELAY;
                    break;
                case DataState.SeasonEnded:
                    // When a season ends, all views are reset and the next request waits for the
                    // long interval.
                    this._onSeasonEnded();
                    this.dataState = DataState.UpdateRequired;
                    waitUntil = Time.realtimeSinceStartup + SEASON_REFRESH_INTERVAL;
                    break;
            }
        }
    }

    private void _setPlayerFriendLeaderboardData()
    {
        this._playerLeaderboardNode.gameObject.SetActive(true);
        this._playerLeaderboardNode.showRewards = false;
        // The player's position comes from their own record in _friendLeaderboardData, which
        // _requestFriendLeaderboardRecords always appends. Scores are the global points, the same
        // value used in that record.
        this._playerLeaderboardNode.setContent(new LeaderboardListRecord(
            new LeaderboardRecord
            {
                clientId = GameCore.clientId,
                playerName = Stats.PlayerName,
                position = this._friendLeaderboardData.Find((i) => { return i.clientId == GameCore.clientId; }).position,
                scores = this.arenaInfo.playerGlobalPoints
        }));
        this._playerLeaderboardNode.traverseTree();
        this._playerLeaderboardNode.propagateColor();
    }

    private void _requestFriendLeaderboardRecords(int skip, int count, Action<List<LeaderboardRecord>, ServerResponseCodes> callback)
    {
        // The friend list arrives as one page: any nonzero skip gets NoData, so paging stops after
        // the first request.
        if (skip != 0)
        {
            callback(null, ServerResponseCodes.NoData);
            return;
        }

        LeaderboardsServiceProxy.remoteInstance.GetFriendRecords((data, code) =>
        {
            if (code != ServerResponseCodes.OK)
            {
                callback(null, code);
            }
            else
            {
                //Уберем тех, с кем уже не друзья
                for (int i = 0; i < data.Count; ++i)
                {
                    var friend = GameCore.Session.SocialManager.friendLists.friendList.Find((FriendInfo f) => { return f.friend_Id == data[i].clientId; });
                    if (friend == null)
                    {
                        // Decrementing i makes the loop revisit the slot that the next element
                        // moved into.
                        data.RemoveAt(i--);
                        continue;
                    }
                    data[i].playerName = friend.name;
                    // Negative scores are shown as 0.
                    data[i].scores = Mathf.Max(0, data[i].scores);
                    data[i].army = friend.deck;
                    data[i].avatar = friend.avatar;
                }

                // The player is added so they are ranked among their friends.
                data.Add(new LeaderboardRecord()
                {
                    clientId = GameCore.clientId,
                    playerName = Stats.PlayerName,
                    scores = this.arenaInfo.playerGlobalPoints,
                    army = UserData.UnitCollection.GetDeck(),
                    avatar = Stats.Avatar,
                });

                //Сортируем
                data.Sort((LeaderboardRecord r1, LeaderboardRecord r2) =>
                {
                    if (r1.scores != r2.scores)
                    {
                        return r2.scores.CompareTo(r1.scores);
                    }
                    return r1.clientId.CompareTo(r2.clientId);
                });

                for (int i = 0; i < data.Count; ++i)
                {
                    // Positions are zero-based indices after sorting.
                    data[i].position = i;
                }

                callback(data, code);

                // Stored after the list is fed; the player row is refreshed only if the friend tab
                // is still selected and the window is active.
                this._friendLeaderboardData = data;
                if (this.mode == Mode.FriendLeaderboard && windowState == WindowState.Active)
                    this._setPlayerFriendLeaderboardData();
            }
        });
    }

    /// <summary>Устанавливает локальный рейтинг.</summary>
    private void _setLocalLeaderboard()
    {
        this._titlePanel.SetActive(false);
        this._localLeaderboard.gameObject.SetActive(true);
        // The list is shown at once, but the player row waits for Valid data.
        if (this.dataState == DataState.Valid)
        {
            if (!this._localLeaderboard.hasData)
            {
                // The first page is requested only when the list is empty, so switching tabs
                // reuses records already loaded.
                this._localLeaderboard.requestFirstRecordsFromServer();
            }

            this._playerLeaderboardNode.gameObject.SetActive(true);
            // Rewards are shown only on the local leaderboard's player row.
            this._playerLeaderboardNode.showRewards = true;
            this._playerLeaderboardNode.setContent(new LeaderboardListRecord(
                new LeaderboardRecord
                {
                    clientId = GameCore.clientId,
                    playerName = Stats.PlayerName,
                    position = this.arenaInfo.playerLocalPosition,
                    scores = this.arenaInfo.playerLocalPoints
            }));
            this._playerLeaderboardNode.traverseTree();
            this._playerLeaderboardNode.propagateColor();
        }
    }

    /// <summary>Устанавливает глобальный рейтинг.</summary>
    private void _setGlobalLeaderboard()
    {
        this._titlePanel.SetActive(true);
        this._titleLabel.text = TextStorage.GetText("PvPArena_GlobalLeaderboardTitle");
        this._globalLeaderboard.gameObject.SetActive(true);
        if (this.dataState == DataState.Valid)
        {
            if (!this._globalLeaderboard.hasData)
            {
                this._globalLeaderboard.requestFirstRecordsFromServer();
            }

            this._playerLeaderboardNode.gameObject.SetActive(true);
            this._playerLeaderboardNode.showRewards = false;
            this._playerLeaderboardNode.setContent(new LeaderboardListRecord(
                new LeaderboardRecord
                {
                    clientId = GameCore.clientId,
                    playerName = Stats.PlayerName,
                    position = this.arenaInfo.playerGlobalPosition,
                    scores = this.arenaInfo.playerGlobalPoints
            }));
            this._playerLeaderboardNode.traverseTree();
            this._playerLeaderboardNode.propagateColor();
        }
    }

    /// <summary>Устанавливает нижний оранжевый элемент для бойцов.</summary>
    private void _setBattleLeaderboard()
    {
        if (this.dataState == DataState.Valid)
        {
            this._playerArmyNode.gameObject.SetActive(true);
            this._playerArmyNode.setContent(new LeaderboardListRecord(
                new LeaderboardRecord
                {
                    clientId = GameCore.clientId,
                    playerName = Stats.PlayerName,
                }));
            // The rating shown is RatingProcessor.calcEffect of the current deck.
            _playerArmyRating.localize(0, RatingProcessor.calcEffect(UserData.UnitCollection.GetDeck()));
            this._playerArmyNode.traverseTree();
            this._playerArmyNode.propagateColor();
        }
    }

    /// <summary>Устанавливает рейтинг друзей.</summary>
    private void _setFriendLeaderboard()
    {
        this._titlePanel.SetActive(true);
        this._titleLabel.text = TextStorage.GetText("PvPArena_FriendLeaderboardTitle");
        this._friendLeaderboard.gameObject.SetActive(true);
        if (this.dataState == DataState.Valid)
        {
            if (!this._friendLeaderboard.hasData)
            {
                this._friendLeaderboard.requestFirstRecordsFromServer();
            }

            // Without friend data yet, the request callback fills the player row once it arrives.
            if (this._friendLeaderboardData != null)
            {
                this._setPlayerFriendLeaderboardData();
            }
        }
    }

    /// <summary>Применяет состояние.</summary>
    private void _setMode(Mode mode)
    {
        // Selecting the current mode again does nothing, so nothing is re-requested.
        if (this.mode == mode)
        {
            return;
        }

        // Hides the old mode's views. NotInit, the mode after awake and after hidden, hides every
        // view.
        switch (this.mode)
        {
            case Mode.Battle:
                this._enemyList.gameObject.SetActive(false);
                this._playerArmyNode.gameObject.SetActive(false);
                break;
            case Mode.LocalLeaderboard:
                this._localLeaderboard.gameObject.SetActive(false);
                this._playerLeaderboardNode.gameObject.SetActive(false);
                break;
            case Mode.GlobalLeaderboard:
                this._globalLeaderboard.gameObject.SetActive(false);
                this._playerLeaderboardNode.gameObject.SetActive(false);
                break;
            case Mode.FriendLeaderboard:
                this._friendLeaderboard.gameObject.SetActive(false);
                this._playerLeaderboardNode.gameObject.SetActive(false);
                break;
            case Mode.NotInit:
                this._enemyList.gameObject.SetActive(false);
                this._localLeaderboard.gameObject.SetActive(false);
                this._globalLeaderboard.gameObject.SetActive(false);
                this._playerLeaderboardNode.gameObject.SetActive(false);
                this._friendLeaderboard.gameObject.SetActive(false);
                this._playerArmyNode.gameObject.SetActive(false);
                break;
        }

        this.mode = mode;
        switch (mode)
        {
            case Mode.Battle:
                // The title panel is hidden in battle mode even though its label text is set.
                this._titlePanel.SetActive(false);
                this._titleLabel.text = TextStorage.GetText("PvPArena_Enemies");
                this._enemyList.gameObject.SetActive(true);
                this._setBattleLeaderboard();
                break;
            case Mode.LocalLeaderboard:
                this._setLocalLeaderboard();
                break;
            case Mode.GlobalLeaderboard:
                this._setGlobalLeaderboard();
                break;
            case Mode.FriendLeaderboard:
                this._setFriendLeaderboard();
                break;
        }
    }

    // фактичечки обнуляет состояние
    private void _onSeasonEnded()
    {
        // Resets every list, hides the player row and drops the friend data; used when a season
        // ends and on show without cached info.
        this._enemyList.onSeasonEnded();
        this._localLeaderboard.onSeasonEnded();
        this._globalLeaderboard.onSeasonEnded();
        this._friendLeaderboard.onSeasonEnded();
        this._playerLeaderboardNode.gameObject.SetActive(false);
        this._friendLeaderboardData = null;
    }

    /// <summary>Заполняет содержимое.</summary>
    private void _initContent()
    {
        // Loads content only when data exists and neither the pick nor the season has ended; the
        // null check runs first, so the time getters are safe to call.
        if (this.arenaInfo != null && !this.hasPickEnded && !this.hasSeasonEnded)
        {
            this._localLeaderboard.cycleEndTimeStamp = this.arenaInfo.arenaInfo.seasonEndTime;

            this._enemyList.cycleEndTimeStamp = this.arenaInfo.arenaInfo.pickEndTime;
            this._enemyList.addData(this.arenaInfo.enemyList.list);
            this._enemyList.updateList(0f);
        }
    }

    /// <summary>Событие показа.</summary>
    protected override void onWindowShow()
    {
        EoUIRoot.fireEvent(OPEN);
        if (this._topPanel != null)
        {
            this._topPanel.gameObject.SetActive(false);
        }

        // Drops any task reference left from an earlier showing.
        this._updateDataTask = null;
        // With no cached info, the views are reset and data is requested straight away.
        if (this.arenaInfo == null)
        {
            this._onSeasonEnded();
            this.dataState = DataState.UpdateRequired;
        }
        else
        {
            this.dataState = DataState.Valid;
        }

        this._initContent();
        // Every show starts in battle mode. The same-mode check ignores a repeated Battle request
        // from the checkbox.
        this._setMode(Mode.Battle);
        this._battleButton.setChecked(true);

        // Incremented here and decremented in onWindowHidden; the two must stay paired.
        ++ImagesCache.Instance.textureUserCounter;
        this._updateDataStateCoroutine = this.StartCoroutineExt(this._updateDataState());
    }

    /// <summary>Вызывается один раз при создании события.</summary>
    protected override void onInitEvents()
    {
        registerEvent(OPEN);
        registerEvent(CLOSE);
    }

    /// <summary>Событие скрытия.</summary>
    protected override void onWindowHide()
    {
        EoUIRoot.fireEvent(CLOSE);
        this._topPanel.stopEffect();
        // Stops polling so no state changes happen while the window is closing.
        this._updateDataStateCoroutine.stopCoroutine();
    }

    /// <summary>Событие сворачивания.</summary>
    protected override void onWindowHidden()
    {
        this._enemyList.clearData();
        this._localLeaderboard.clearData();
        this._localLeaderboard.clearContexts();
        this._globalLeaderboard.clearData();
        this._globalLeaderboard.clearContexts();
        this._friendLeaderboard.clearData();
        this._friendLeaderboard.clearContexts();

        this._friendLeaderboardData = null;
        this._updateDataTask = null;

        --ImagesCache.Instance.textureUserCounter;

        // Resetting to NotInit makes the next show's _setMode hide every view before entering
        // Battle.
        this.mode = Mode.NotInit;
    }

    /// <summary>Вызывается при первом показе.</summary>
    protected override void onAwake()
    {
        this.mode = Mode.NotInit;

        this._closeButton.onAction += () =>
        {
            this.hide(WindowMode.Animated);
        };

        this._battleButton.onStateChange = (bool state, UICheckbox.Source source) =>
        {
            // Only manual clicks switch the mode; programmatic checks are ignored by these
            // handlers.
            if (source == UICheckbox.Source.Manual)
            {
                this._setMode(Mode.Battle);
            }
        };

        this._localLeaderboardButton.onStateChange += (bool state, UICheckbox.Source source) =>
        {
            if (source == UICheckbox.Source.Manual)
            {
                this._setMode(Mode.LocalLeaderboard);
            }
        };

        this._globalLeaderboardButton.onStateChange += (bool state, UICheckbox.Source source) =>
        {
            if (source == UICheckbox.Source.Manual)
            {
                this._setMode(Mode.GlobalLeaderboard);
            }
        };

        this._friendLeaderboardButton.onStateChange += (bool state, UICheckbox.Source source) =>
        {
            if (source == UICheckbox.Source.Manual)
            {
                this._setMode(Mode.FriendLeaderboard);
            }
        };

        // The local and global lists fetch from the server proxy; the friend list goes through the
        // filtering method above.
        this._localLeaderboard.requestLeaderboard = LeaderboardsServiceProxy.remoteInstance.GetLocalRecords;
        this._globalLeaderboard.requestLeaderboard = LeaderboardsServiceProxy.remoteInstance.GetGlobalRecords;
        this._friendLeaderboard.requestLeaderboard = this._requestFriendLeaderboardRecords;

        // The back input triggers the close button.
        this.bindInputEvent(InputEvent.ButtonBack, this._closeButton);
    }
    #endregion

    #region Inner types
    /// <summary>Режим отображения.</summary>
    protected enum Mode
    {
        /// <summary>Не инициализировано.</summary>
        NotInit,
        /// <summary>Режим боя.</summary>
        Battle,
        /// <summary>Локальный рейтинг.</summary>
        LocalLeaderboard,
        /// <summary>Глобальный рейтинг.</summary>
        GlobalLeaderboard,
        /// <summary>Рейтинг друзей.</summary>
        FriendLeaderboard,
    }
    /// <summary>
    /// Flow in _updateDataState: UpdateRequired goes to DataUpdated through the task callback, then
    /// to Valid or back to UpdateRequired. Valid moves to PickEnded or SeasonEnded, and both return
    /// to UpdateRequired.
    /// </summary>
    protected enum DataState
    {
        /// <summary>Данные актуальны.</summary>
        Valid,
        /// <summary>Сезон кончился - конец.</summary>
        SeasonEnded,
        /// <summary>Смена списка соперников - попробуем обновить через пару секунд.</summary>
        PickEnded,
        /// <summary>Данные требуют обновления - закинуть в таск.</summary>
        UpdateRequired,
        /// <summary>Данные уже обновлены - валидировать.</summary>
        DataUpdated,
    }
    #endregion
}
