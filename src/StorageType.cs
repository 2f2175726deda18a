/// <summary>
/// Kinds of stored data. Values are implicit, so declaration order sets each number.
/// </summary>
public enum StorageType
{
    Units,
    Abilities,
    PassiveAbilities,
    Bosses,
    Quests,
    Logic,
    Dialogs,
    StoreItems,
    Buildings,
    Layouts,
    Chests,
    Achievments,
    LeaderBoards,
    GameEpisodes,
    GameMissions
}
