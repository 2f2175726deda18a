/*
 * Renders one leaderboard record into a single panel of a node. It shows the name (marked as the
 * player's own when the clientId matches), army effect and units, the 1-based position, the score,
 * and optionally reward and medal images looked up from the player's current league.
 * LeaderboardListNode sets showRewards and then calls setContent or setSpinner.
 */
using UnityEngine;
using Veltelix.Common;

public class LeaderboardListNodePanel : PlayerListNodePanelBase
{
	[SerializeField]
	UILabel _positionLabel;

	[SerializeField]
	UITexture _positionTexture;

	[SerializeField]
	UILabel _scoresLabel;

	[SerializeField]
	UITexture _rewardTexture;

    [SerializeField]
    bool _showRewards = false;

    /// <summary>
    /// Chooses between the two text keys used to mark the player's own row.
    /// </summary>
    [SerializeField]
    bool _youColored = false;
	
	public bool showRewards {
		get {
			return _showRewards;
		}
		set {
			_showRewards = value;
		}
	}
	
	private void _setPosition(SharedTypes.LeaderboardRecord data)
	{
		if (_positionLabel != null)
		{
			// Positions are stored 0-based, so position 0 is shown as "1".
			_positionLabel.text = (data.position + 1).ToString();
		}
	}

	private void _setScores(SharedTypes.LeaderboardRecord data)
	{
		if (_scoresLabel != null)
		{
			_scoresLabel.gameObject.SetActive(true);
			_scoresLabel.text = data.scores.ToString();
		}
	}
	
	private void _setImage(SharedTypes.LeaderboardRecord data)
	{
		// Both images are hidden first so they stay hidden on every early return below.
		if (_rewardTexture != null) {
			_rewardTexture.gameObject.SetActive(false);
		}

        if (_positionTexture != null)
        {
            _positionTexture.gameObject.SetActive(false);
        }

        if (!_showRewards)
        {
            return;
        }

		int currentLeagueId = Logic.ArenaPvPManager.arenaInfo.playerLeagueId;
        SharedTypes.LeagueInfo currentLeagueData = Logic.ArenaPvPManager.leagueData.leagues.Find(x => x.Id == currentLeagueId);
		if (currentLeagueData == null)
		{
			return;
		}
		
		// Rewards are walked in order as consecutive bands of reward.count positions. With counts
		// 1, 2, 5: position 0 falls in the first band, positions 1–2 in the second, and positions
		// 3–7 in the third. Position 8 or above matches no band and shows no image. Entries with
		// zero score never get an image.
		int position = data.position;
		int offset = 0;
		if (data.scores != 0)
		{
			
			foreach (SharedTypes.LeagueReward reward in currentLeagueData.leagueRewards)
			{
				if (offset + reward.count > position)
				{
					string language = TextStorage.Language.GetLanguageKey();
					if (_rewardTexture != null && !string.IsNullOrEmpty(reward.imageLinkId))
					{
						// Images appear only if already present in the cache; otherwise they stay
						// hidden.
						Texture2D texture = ImagesCache.Instance.GetImage(reward.imageLinkId);
						if (texture != null)
						{
							_rewardTexture.gameObject.SetActive(true);
							ImagesCache.SetUITextureAndSize(_rewardTexture, texture);
						}
					}
				    if (_positionTexture != null && !string.IsNullOrEmpty(reward.medalLinkId))
				    {
				        Texture2D texture = ImagesCache.Instance.GetImage(reward.medalLinkId);
				        if (texture != null)
				        {
				            _positionTexture.gameObject.SetActive(true);
				            ImagesCache.SetUITextureAndSize(_positionTexture, texture);
				        }
				    }
					break;
				}
				else
				{
					offset += reward.count;
				}
			}
		}
	}
	
	public override void setName(string name)
	{
		if (nameLabel != null)
		{
			nameLabel.text = name;
		}
	}

	public void setContent(SharedTypes.LeaderboardRecord data)
    {
		string name = ShortName.getNameShortcut(data.playerName);

		if (data.clientId == GameCore.clientId)
		{
			setName(TextStorage.ParseAndFormat(_youColored ? "PvPArena_PlayerNameColored" : "PvPArena_PlayerName", name));
		}
		else
		{

			setName(name);
		}
		setEffect(data.army);
		setUnits(data.army);
		_setPosition(data);
		_setScores(data);
		_setImage(data);

		// The avatar stays hidden until the node loads one and calls setAvatar or setUnitAvatar.
		if (avatarTexture != null) {
			avatarTexture.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Placeholder state: hides the score and the reward image, leaving the other widgets as they
	/// were.
	/// </summary>
	public void setSpinner()
	{
		_scoresLabel.gameObject.SetActive(false);
		if (_rewardTexture != null)
		{
			_rewardTexture.gameObject.SetActive(false);
		}
	}
}
