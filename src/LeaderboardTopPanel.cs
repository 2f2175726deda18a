/*
 * Header panel shown above the first list row. It displays the league icon and localized title for
 * the player's league, a countdown to the cycle end, an info button that opens PvPArenaInfoWindow,
 * and particle and glow effects. The owning node reparents and positions it, then calls
 * SetContent. SetContent reads the end time from _localLeaderboard, fetches the icon from the
 * image cache, and starts the countdown if a template exists for the current language. onUpdate
 * then refreshes the timer once per server-time change.
 */
using System.Collections.Generic;
using UnityEngine;
using Veltelix.Common;

public class LeaderboardTopPanel : UIForm
{
    [SerializeField]
    private UIButton2 _infoButton;

    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UITexture _leagueIcon;

    [SerializeField]
    private UILabel _timerLabel;

    /// <summary>
    /// Source of the cycle end time; it is read on each SetContent, so its value must be set before
    /// that call.
    /// </summary>
    [SerializeField]
    private LeaderboardList _localLeaderboard;

    [SerializeField]
    private List<UIWindowParticles> _psEffect;

    [SerializeField]
    private GameObject _glowEffect;

    private bool _updateTimer = false;
    private int _lastCurrentTime;

    private int _cycleEndTimeStamp;

    private string _timerLabelTemplate = string.Empty;
    /// <summary>
    /// Replaced only when a league with an image link is found; otherwise the previous texture is
    /// kept and shown again.
    /// </summary>
    private Texture2D _leagueTexture;

    protected override void onAwake()
    {
        base.onAwake();
        getEventListener(_infoButton).onClick = go => EoUIRoot.get<PvPArenaInfoWindow>().show(UIWindow.WindowMode.Animated, null);
    }

    protected override void onUpdate()
    {
        base.onUpdate();
        DoUpdateTimer();
    }

    public void SetContent()
    {
        SharedTypes.PvPArenaPlayerInfo playerInfo = Logic.ArenaPvPManager.arenaInfo;
        // A null arenaInfo yields null league data, which leads to an empty title.
        SharedTypes.LeagueInfo data = playerInfo == null ? null : Logic.ArenaPvPManager.leagueData.leagues.Find(x => x.Id == playerInfo.playerLeagueId);

        _cycleEndTimeStamp = _localLeaderboard.cycleEndTimeStamp;

        string language = TextStorage.Language.GetLanguageKey();

        if (data != null && !string.IsNullOrEmpty(data.imageLinkId))
        {
            _leagueTexture = ImagesCache.Instance.GetImage(data.imageLinkId);
        }

        SetImage();

        if (Logic.ArenaPvPManager.leagueData.leaderboardTimerTooltip.TryGetValue(language, out _timerLabelTemplate))
        {
            _updateTimer = true;
            DoUpdateTimer();
            _timerLabel.ProcessText();
        }
        else
        {
            // With no template for the language, the label is hidden and ticking stops.
            _updateTimer = false;
            _timerLabel.gameObject.SetActive(false);
        }

        // The title falls back to an empty string when there is no league or no name in the
        // current language.
        _titleLabel.text = data == null || !data.name.ContainsKey(language) ? string.Empty : data.name[language];
        playEffect();
    }

    /// <summary>
    /// Restarts every particle emitter through the show event and turns the glow on; stopEffect
    /// reverses both.
    /// </summary>
    public void playEffect()
    {
        foreach (UIWindowParticles particle in _psEffect)
        {
            particle.onEvent(Event.showEvent);
        }

        _glowEffect.gameObject.SetActive(true);
    }

    public void stopEffect()
    {
        foreach (UIWindowParticles particle in _psEffect)
        {
            particle.StopEmission();
        }

        _glowEffect.gameObject.SetActive(false);
    }

    private void SetImage()
    {
        if (_leagueTexture != null)
        {
            _leagueIcon.gameObject.SetActive(true);
            ImagesCache.SetUITextureAndSize(_leagueIcon, _leagueTexture);
        }
        else
        {
            _leagueIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the text only when server time changes; format errors are logged, and the timestamp
    /// is stored anyway.
    /// </summary>
    private void DoUpdateTimer()
    {
        if (!_updateTimer)
        {
            return;
        }

        int newTimeStamp = Logic.ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
        if (_lastCurrentTime != newTimeStamp)
        {
            try
            {
                _timerLabel.ApplyPreset();
                _timerLabel.text = string.Format(_timerLabelTemplate,
                    Logic.ServerTimeRequestTask.getCachedRequestOrCreate().getTimerString(_cycleEndTimeStamp));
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
