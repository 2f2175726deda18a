/*
 * Scroll list of arena opponents. addData wraps each army in a record; when none are left, it
 * shows a status label with a localized countdown to cycleEndTimeStamp, which onUpdate refreshes
 * while _noEnemies is set. onSeasonEnded and onPickEnded empty the list and replace the status
 * with fixed messages, which stops the countdown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Veltelix.Common;

public class PvPArenaEnemyList : ScrollableList<PvPArenaEnemyListRecord, PvPArenaEnemyListNode>
{
    public int cycleEndTimeStamp;

    [SerializeField]
    private UILabel _statusLabel;

    private int _lastCurrentTime;

    /// <summary>
    /// Decides whether onUpdate keeps reformatting the status countdown.
    /// </summary>
    private bool _noEnemies = true;
    private string _noEnemiesStatusTemplate = string.Empty;

    public void addData(IEnumerable<SharedTypes.ArmyDescription> data)
    {
        // An empty sequence switches to the status view instead of adding rows.
        if (!data.Any())
        {
            Dictionary<string, string> noEnemiesStatusTooltip = Logic.ArenaPvPManager.leagueData.allEnemiesDefeatedTooltip;
            string language = TextStorage.Language.GetLanguageKey();

            if (noEnemiesStatusTooltip.TryGetValue(language, out _noEnemiesStatusTemplate))
            {
                _noEnemies = true;
                _statusLabel.gameObject.SetActive(true);
                _setNoEnemiesStatus();
            }
            else
            {
                _statusLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            _statusLabel.gameObject.SetActive(false);
            _noEnemies = false;
            // Calls the base overload that takes records, not this method again.
            addData(data.Select(d => new PvPArenaEnemyListRecord(d)));
        }
    }

    public void onSeasonEnded()
    {
        clearData();
        updateList(0f);
        _noEnemies = false;
        _statusLabel.gameObject.SetActive(true);
        _statusLabel.text = TextStorage.GetText("PvPArena_EnemyListSeasonEndedMessage");
    }

    public void onPickEnded()
    {
        clearData();
        updateList(0f);
        _noEnemies = false;
        _statusLabel.gameObject.SetActive(true);
        _statusLabel.text = TextStorage.GetText("PvPArena_EnemyListPickEndedMessage");
    }

    /// <summary>
    /// Collects the battle buttons from the big panels of the currently active nodes.
    /// </summary>
    public List<UIButton2> GetActiveBattleButtons()
    {
        var result = new List<UIButton2>();
        foreach (PvPArenaEnemyListNode node in activeNodes)
        {
            result.Add(node.bigPanel.battleButton);
        }
        return result;
    }

    /// <summary>
    /// Rebuilds the status text only when server time changes; unlike the node timers, it applies
    /// no preset and does not mark the label changed.
    /// </summary>
    private void _setNoEnemiesStatus()
    {
        int newTimeStamp = Logic.ServerTimeRequestTask.getCachedRequestOrCreate().currentTime;
        if (_lastCurrentTime != newTimeStamp)
        {
            try
            {
                _statusLabel.text = string.Format(_noEnemiesStatusTemplate,
                    Logic.ServerTimeRequestTask.getCachedRequestOrCreate().getTimerString(cycleEndTimeStamp));
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + ", " + e.StackTrace);
            }

            _lastCurrentTime = newTimeStamp;
        }
    }

    protected override void onUpdate()
    {
        base.onUpdate();
        if (_noEnemies)
        {
            _setNoEnemiesStatus();
        }
    }
}
