/*
 * Fills one row of a leaderboard scroll list from a record. The record is either a real player
 * entry or a spinner placeholder that carries only a position. setContent resets the node to small
 * mode, passes the record to the small and big panels, and picks frame sprites by position. For
 * the row at position 0 it also starts a countdown label and docks the shared top panel above
 * itself. The avatar is fetched only on the first expansion, and the loaded texture (or the
 * unit-avatar fallback) is cached so that a big panel created later receives the same state
 * through OnBigPanelAdded.
 */
using UnityEngine;
using System.Collections.Generic;
using Social;
using Veltelix.Common;

public class LeaderboardListRecord : ScrollableItemData
{
	/// <summary>
	/// Builds a Normal entry that wraps a full leaderboard record.
	/// </summary>
	public LeaderboardListRecord(SharedTypes.LeaderboardRecord record)
	{
		type = Type.Normal;
		this.record = record;
	}

	/// <summary>
	/// Builds a Spinner placeholder whose fresh record holds only the position, so the frame lookup
	/// and the position-0 check in setContent still work for it.
	/// </summary>
	public LeaderboardListRecord(int position)
	{
		type = Type.Spinner;
		SharedTypes.LeaderboardRecord rec = new SharedTypes.LeaderboardRecord();
		rec.position = position;
		this.record = rec;
	}

    public SharedTypes.LeaderboardRecord record { get; private set; }

    public Type type { get; private set; }

    public enum Type
	{
		Normal,
		Spinner
	}
}

public class LeaderboardListNode : PlayerListNodeBase<LeaderboardListRecord, LeaderboardListNodePanel>
{
    #region Serialized variables
    [SerializeField]
	GameObject _nameAndScores;

	[SerializeField]
	GameObject _spinner;

    [SerializeField]
    UILabel _timerLabel;

    [SerializeField]
    UISprite _frameLeftPart;

    [SerializeField]
    UISprite _frameRightPart;

    [SerializeField]
    UISprite _frameLeftPart2;

    [SerializeField]
    UISprite _frameRightPart2;

    [SerializeField]
    int _height;

    [SerializeField]
    LeaderboardTopPanel _topPanel;
    #endregion

    /// <summary>
    /// Copied from the parent LeaderboardList when this node shows position 0; the countdown
    /// formats the time left until this value.
    /// </summary>
    public int cycleEndTimeStamp;
    /// <summary>
    /// Server time of the last label refresh, so the text is rebuilt once per server-time change
    /// rather than every frame.
    /// </summary>
    private int _lastCurrentTime;

    private bool _updateTimer = false;
    private string _timerLabelTemplate = string.Empty;
	
	/// <summary>
	/// Reset on every setContent so a node recycled for a new record loads that record's avatar on
	/// its next expansion.
	/// </summary>
	private bool _avatarRequested = false;
	
	/// <summary>
	/// Copies of what was given to the big panel, replayed in OnBigPanelAdded when the big panel
	/// appears after content or avatar already arrived.
	/// </summary>
	private SharedTypes.LeaderboardRecord _bigPanelContent;
	private Texture2D _bigPanelAvatar;
	private bool _bigPanelUnitAvatar;

	/// <summary>
	/// Write-only and forwarded to whichever panels exist; a panel reads the flag when its content
	/// is next set, so it must be set before setContent to change the reward images.
	/// </summary>
	public bool showRewards {
		set {
			if (smallPanel != null) {
				smallPanel.showRewards = value;
			}
			if (bigPanel != null) {
				bigPanel.showRewards = value;
			}
		}
	}
	
	public override int height {
		get {
			return this._height;
		}
		protected set {
			this._height = value;
		}
	}

    public override void setContent(LeaderboardListRecord data)
    {
        // Every reuse starts from small mode so an expanded state from the previous record does
        // not carry over.
        resetToSmallMode();
		
		_avatarRequested = false;

		switch (data.type)
		{
			case LeaderboardListRecord.Type.Normal:
				_nameAndScores.SetActive(true);
				_spinner.SetActive(false);

				if (smallPanel != null)
				{
					smallPanel.setContent(data.record);
				}

				if (_bigPanel != null)
				{
					_bigPanel.setContent(data.record);
				}
				// Stored even when the big panel does not exist yet, so it can be replayed later.
				_bigPanelContent = data.record;

				// Spinner rows hide the expand collider so a placeholder cannot be expanded.
				if (expandCollider != null)
					expandCollider.gameObject.SetActive(true);
				break;
			case LeaderboardListRecord.Type.Spinner:
				_nameAndScores.SetActive(false);
				_spinner.SetActive(true);
				
				if (smallPanel != null)
				{
					smallPanel.setSpinner();
				}

				if (_bigPanel != null)
				{
					_bigPanel.setSpinner();
				}

				if (expandCollider != null)
					expandCollider.gameObject.SetActive(false);
				break;
		}

        // Runs only when all four sprites are assigned; both left parts and both right parts get
        // the same names from the frame chosen by position.
        if (_frameLeftPart != null && _frameRightPart != null && _frameLeftPart2 != null && _frameRightPart2 != null)
        {
            LeaderboardNodeFrame frame = GameParamStorage.uiParam.getLeaderboardFrameByPosition(data.record.position);
            _frameLeftPart.spriteName = frame.leftPart;
            _frameRightPart.spriteName = frame.rightPart;
            _frameLeftPart2.spriteName = frame.leftPart;
            _frameRightPart2.spriteName = frame.rightPart;
        }

        // Cleared first so a recycled node that used to be at position 0 stops ticking unless the
        // branch below turns it on again.
        _updateTimer = false;
        if (_timerLabel != null)
        {
            if (data.record.position == 0)
            {
                bool isActive = true;
                _timerLabel.gameObject.SetActive(true);
                cycleEndTimeStamp = NGUITools.FindInParents<LeaderboardList>(gameObject).cycleEndTimeStamp;
                Dictionary<string, string> timerTooltip = Logic.ArenaPvPManager.leagueData.leaderboardTooltip;
                string language = TextStorage.Language.GetLanguageKey();
                // With no template for the current language, the label is hidden and the timer
                // stays off.
                if (timerTooltip.TryGetValue(language, out _timerLabelTemplate))
                {
                    _updateTimer = true;
                    _doUpdateTimer();
                    _timerLabel.ProcessText();
                }
                else
                {
                    isActive = false;
                    _timerLabel.gameObject.SetActive(false);
                }

                if (_topPanel != null)
                {
                    // With the label shown, the panel sits 20 units above the label's top edge;
                    // for example, a label 30 high at y 10 gives 60. Without the label it uses a
                    // fixed 70.
                    float yPos = isActive ? 20 + _timerLabel.height + _timerLabel.cachedTransform.localPosition.y : 70f;
                    // The single top panel is reparented under whichever node currently shows
                    // position 0, and other nodes check this parent before touching it.
                    _topPanel.transform.parent = this.cachedTransform;
                    _topPanel.transform.localPosition = Vector3.up*yPos;
                    _topPanel.gameObject.SetActive(true);
                    traverseTree();
                    _topPanel.SetContent();
                }
            }
            else
            {
                // Hides the panel only when this node owns it, so a recycled node does not hide a
                // panel that now belongs to the node showing position 0.
                if (_topPanel != null && (_topPanel.transform.parent == this.cachedTransform))
                {
                    _topPanel.gameObject.SetActive(false);
                }
                _timerLabel.gameObject.SetActive(false);
            } 
        }
    }

	/// <summary>
	/// Replays the cached record and avatar into a big panel created late; a real texture takes
	/// precedence over the unit-avatar fallback.
	/// </summary>
	protected override void OnBigPanelAdded(LeaderboardListNodePanel addedPanel)
	{
		if (_bigPanelContent != null) {
			addedPanel.setContent(_bigPanelContent);
		}
		
		if (_bigPanelAvatar != null)
		{
			addedPanel.setAvatar(_bigPanelAvatar);
		}
		else if (_bigPanelUnitAvatar)
		{
			addedPanel.setUnitAvatar();
		}
	}

    /// <summary>
    /// Formatting errors are logged rather than thrown so the update loop keeps running; the
    /// timestamp is stored even after a failure, so formatting is retried only at the next
    /// server-time change.
    /// </summary>
    private void _doUpdateTimer()
    {
        if(_updateTimer)
        {
            int newTimeStamp = Logic.ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
            if(_lastCurrentTime != newTimeStamp)
            {
                try {
                    _timerLabel.ApplyPreset();
                    _timerLabel.text = string.Format(_timerLabelTemplate, Logic.ServerTimeRequestTask.getCachedRequestOrCreate().getTimerString(cycleEndTimeStamp));
                }
                catch (System.Exception e) {
                    Debug.LogError(e.Message + ", " + e.StackTrace);
                }
                _timerLabel.MarkAsChanged();
                _lastCurrentTime = newTimeStamp;
            }
        }
    }
	
	protected override void onAvatarLoaded(object param, Texture2D textureData)
	{
		// The this == null check catches a destroyed Unity object when the load callback arrives
		// after the node is gone.
		if (this == null || !gameObject.activeInHierarchy)
			return;
		
		_bigPanelAvatar = null;
		_bigPanelUnitAvatar = false;
		
		// A null texture means the load failed or there was no URL; both panels fall back to the
		// unit avatar. This runs before the URL check, so it applies whatever URL was asked for.
		if (!textureData)
		{
			if (smallPanel != null)
			{
				smallPanel.setUnitAvatar();
			}
			
			if (_bigPanel != null)
			{
				_bigPanel.setUnitAvatar();
			}
			_bigPanelUnitAvatar = true;
			return;
		}
		
		string url = param as string;
		// Drops a texture whose URL no longer matches the record shown, since the node may have
		// been recycled while the load was in flight.
		if (linkToData == null || linkToData.Value == null || linkToData.Value.record == null || linkToData.Value.record.avatar != url)
			return;
		
		if (smallPanel != null)
		{
			smallPanel.setAvatar(textureData);
		}
		
		if (_bigPanel != null)
		{
			_bigPanel.setAvatar(textureData);
		}
		_bigPanelAvatar = textureData;
	}

	public override void onExpandedMode()
	{
		if (!_avatarRequested) {
			if (bigPanel != null) {
				// The URL is passed as the callback parameter, and onAvatarLoaded compares it
				// against the record current at arrival.
				if (!string.IsNullOrEmpty(linkToData.Value.record.avatar)) {
					GameCore.Instance.GetComponent<SocialNetworkApi>().LoadAvatar(linkToData.Value.record.avatar, 0, onAvatarLoaded, linkToData.Value.record.avatar);
				}
				else
				{
					// An empty avatar URL goes straight to the unit-avatar fallback.
					onAvatarLoaded(null, null);
				}
			}
			_avatarRequested = true;
		}
	}

    protected override void onUpdate()
    {
        base.onUpdate();
        _doUpdateTimer();
    }

    protected override void onDisable()
    {
        base.onDisable();
        if (_topPanel != null)
        {
            if (_topPanel.transform.parent == this.cachedTransform)
            {
                _topPanel.gameObject.SetActive(false);
            }
        }
		
		// Clears the cached big-panel state so a reused node does not replay old data.
		_bigPanelContent = null;
		_bigPanelAvatar = null;
		_bigPanelUnitAvatar = false;
    }
}
