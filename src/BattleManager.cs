using SharedTypes;
using Ether.Events;
using static SharedConsts;

/// <summary>
/// The PvP opponents of the current location. The opponent picked for a location is kept in
/// LocalData until a fight with it starts; a new location starts without one. A repick asks the
/// server for an opponent for the mission, the interval of strength the player is in and the
/// streak, keeps it and tells the battle through PvpEnemyRepickedEventData.
/// </summary>
public static class BattleManager
{
    public static void init()
    {
        LocalData.Instance.ApvpEnemyData = null;
    }

    public static void repickPvPEnemy()
    {
        PvPManagerProxy.remoteInstance.onSearchEnemyForAsyncPvp(
            UserData.Stats.CurrentMissionId,
            UserData.Stats.PvPIntervalType,
            Battle.CurrentStreak,
            LocalApvpPool.LoadRealPlayersOnly,
            (army, status) =>
            {
                if (status == ServerResponseCodes.OK && army != null)
                    LocalData.Instance.ApvpEnemyData = army;
                GameCore.Session.globalEventSystem.dispatch(new PvpEnemyRepickedEventData(army, status));
            });
    }
}
