/*
 * Record and node for one opponent row, where the record just wraps an army description. The node
 * always stays in big mode: it fills the panel with the army name, effect and deck, and loads the
 * army icon as the avatar. Like the leaderboard node, the node at index 0 shows a countdown taken
 * from the parent PvPArenaEnemyList and docks the shared LeaderboardTopPanel above itself. The
 * battle button starts a rating battle against the army bound at click time.
 */
using UnityEngine;
using System.Collections.Generic;
using Veltelix.Common;

public class PvPArenaEnemyListRecord : ScrollableItemData
{
    public PvPArenaEnemyListRecord(SharedTypes.ArmyDescription army)
    {
        this.army = army;
    }
    
    public SharedTypes.ArmyDescription army { get; private set; }
}

public class PvPArenaEnemyListNode : PlayerListNodeBase<PvPArenaEnemyListRecord, PvPArenaEnemyListNodePanel>
{
    [SerializeField]
    private UILabel _timerLabel;

    [SerializeField]
    private LeaderboardTopPanel _topPanel;

    public int cycleEndTimeStamp;
    private int _lastCurrentTime;
    private bool _updateTimer = false;
    private string _timerLabelTemplate = string.Empty;

    protected override void onAvatarLoaded(object param, Texture2D textureData)
    {
        // Guards against a destroyed or inactive node when the icon load returns late.
        if (this == null || !gameObject.activeInHierarchy)
            return;

        // A failed load or empty icon falls back to the unit avatar before any URL check.
        if (!textureData)
        {
            bigPanel.setUnitAvatar();
            return;
        }

        string url = param as string;
        // Ignores a texture whose URL no longer matches the army shown, since the node may have
        // been recycled.
        if (linkToData == null || linkToData.Value == null || linkToData.Value.army == null || linkToData.Value.army.armyIcon != url)
            return;

        bigPanel.setAvatar(textureData);
    }

    public override void setContent(PvPArenaEnemyListRecord data)
    {
        // A record without an army leaves the node showing whatever it held before.
        if (data.army == null)
        {
            return;
        }

        // Rows stay in big mode because onAwake removes the shrink click handler.
        resetToBigMode();
        bigPanel.setContent(data.army);
        if (!string.IsNullOrEmpty(data.army.armyIcon))
        {
            GameCore.Instance.GetComponent<Social.SocialNetworkApi>().LoadAvatar(data.army.armyIcon, 0, onAvatarLoaded, data.army.armyIcon);
        }
        else
        {
            onAvatarLoaded(null, null);
        }

        _updateTimer = false;
        if (_timerLabel != null)
        {
            // Uses the record's list index, so only the first item gets the timer and top panel.
            if (data.index == 0)
            {
                bool isActive = true;
                _timerLabel.gameObject.SetActive(true);
                cycleEndTimeStamp = NGUITools.FindInParents<PvPArenaEnemyList>(gameObject).cycleEndTimeStamp;
                Dictionary<string, string> timerTooltip = Logic.ArenaPvPManager.leagueData.enemyListTooltip;
                string language = Veltelix.Common.TextStorage.Language.GetLanguageKey();
                if (timerTooltip.TryGetValue(language, out _timerLabelTemplate))
                {
                    _updateTimer = true;
                    _doUpdateTimer();
                }
                else
                {
                    isActive = false;
                    _timerLabel.gameObject.SetActive(false);
                }

                if (_topPanel != null)
                {
                    // Same offset as the leaderboard node: 20 above the label's top, or 70 without
                    // the label.
                    float yPos = isActive ? 20 + _timerLabel.height + _timerLabel.cachedTransform.localPosition.y : 70f;
                    _topPanel.transform.parent = this.cachedTransform;
                    _topPanel.transform.localPosition = Vector3.up * yPos;
                    _topPanel.gameObject.SetActive(true);
                    traverseTree();
                    _topPanel.SetContent();
                    
                }
            }
            else
            {
                if (_topPanel != null && (_topPanel.transform.parent == this.cachedTransform))
                {
                    _topPanel.gameObject.SetActive(false);
                }
                _timerLabel.gameObject.SetActive(false);
            }
        }
    }

    protected override void onAwake()
    {
        base.onAwake();

        bigPanel.battleButton.onAction += () =>
        {
            // Reads linkToData when clicked, so the battle targets the army the node holds at that
            // moment.
            MetagameLocation.StartPvPRatingBattle(linkToData.Value.army);
        };

        if (shrinkCollider != null)
        {
            // Removing the click handler keeps rows from being shrunk.
            getEventListener(shrinkCollider).onClick = null;
        }
    }

    private void _doUpdateTimer()
    {
        if (_updateTimer)
        {
            int newTimeStamp = Logic.ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
            if (_lastCurrentTime != newTimeStamp)
            {
                try
                {
                    _timerLabel.ApplyPreset();
                    _timerLabel.text = string.Format(_timerLabelTemplate, Logic.ServerTimeRequestTask.getCachedRequestOrCreate().getTimerString(cycleEndTimeStamp));
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e.Message + ", " + e.StackTrace);
                }
                _timerLabel.MarkAsChanged();
                _lastCurrentTime = newTimeStamp;
            }
        }
    }

    protected override void onUpdate()
    {
        base.onUpdate();
        _doUpdateTimer();
    }

    protected override void onDisable()
    {
        if (_topPanel != null)
        {
            // Hides the shared top panel only if this node currently owns it.
            if (_topPanel.transform.parent == this.cachedTransform)
            {
                _topPanel.gameObject.SetActive(false);
            }
        }
    }
}

public class PvPArenaEnemyListNodePanel : PlayerListNodePanelBase
{
    /// <summary>
    /// Exposed so PvPArenaEnemyList can gather active battle buttons.
    /// </summary>
    [SerializeField] private UIButton2 _battleButton;

    public void setContent(SharedTypes.ArmyDescription army)
    {
        setName(army.armyName);
        setEffect(army.deck);
        setUnits(army.deck);
        // The avatar stays hidden until onAvatarLoaded sets it.
        avatarTexture.gameObject.SetActive(false);
    }

    public UIButton2 battleButton
    {
        get { return _battleButton; }
    }
}
