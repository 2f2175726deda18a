/*
 * Gives each game feature its own bit so that a set of features fits in one int. Features combine
 * with | and are tested with &.
 */
namespace SharedTypes
{
    using System;

    [Flags]
    public enum GameFeature
    {
        None = 0,
        /// <summary>
        /// Bit value 2 has no member: SwapArrows is 1 and EtherlordsHand is 4.
        /// </summary>
        SwapArrows = 1,
        EtherlordsHand = 4,
        Strike = 8,
        BattleRetreat = 16,
        BattleRepick = 32,
        SellCreature = 64,
        Leaderboards = 128,
        Fusion = 256,
        Shop = 512,
        Social = 1024,
        DeckBuilding = 2048,
        MetagameCamera = 4096,
        BlockRepick = 8192,
        ExcellentFusion = 16384,
        EtherWind = 32768,
        FightAgainOnVictory = 65536,
        ShowFusionWarnings = 131072,
        UnitDrop = 262144,
        ExitToMap = 524288,
        ShowCrystals = 1048576,
        AutoBattle = 2097152,
        ChatWindow = 4194304,
        FingerTapHint = 8388608,
        MgAutoBuilding = 16777216,
        QuestIcon = 33554432,

        /// <summary>
        /// int.MaxValue sets bits 0 to 30, which covers every feature above, up to QuestIcon at 1
        /// &lt;&lt; 25.
        /// </summary>
        All = int.MaxValue
    }
}
