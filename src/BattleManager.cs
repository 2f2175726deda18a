using UnityEngine;
using Ether.Events;

/// <summary>
/// Keeps the PvP opponents coming: the local pool of armies is filled from the server when the
/// player enters a location and after each PvP battle, whenever it is empty or was made for
/// another mission, and a repick asks the server for a new opponent. The answer comes as a
/// PvpEnemyRepickedEventData on the session's event system, with the opponent kept as the stored
/// PvP enemy.
/// </summary>
public static class BattleManager
{
    public static void init()
    {
        if (LocalApvpPool.NeedUpdate)
        {
            LocalApvpPool.GetArmiesFromDB();
        }
    }

    public static void onPvpBattleFinished(bool isVictory)
    {
        Debug.Log("PvP battle finished, victory: " + isVictory);
        init();
    }

    /// <summary>
    /// Searches an opponent for the current mission, interval and streak, the streak counted as
    /// LocalApvpPool counts it.
    /// </summary>
    public static void repickPvPEnemy()
    {
        int streak = Battle.CurrentChest == null ? 0 : (Battle.CurrentStreak - 1);

        PvPManagerProxy.remoteInstance.onSearchEnemyForAsyncPvp(UserData.Stats.CurrentMissionId,
                                                                UserData.Stats.PvPIntervalType,
                                                                streak,
                                                                LocalApvpPool.LoadRealPlayersOnly,
                                                                (army, status) =>
        {
            if (army != null)
            {
                LocalData.Instance.ApvpEnemyData = army;
            }
            GameCore.Session.globalEventSystem.dispatch(new PvpEnemyRepickedEventData(army, status));
        });
    }
}
