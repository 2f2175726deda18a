/// <summary>
/// Tags for all UIForms.
/// </summary>
public enum Tag_UIForm
{
    /// <summary>
    /// Values are explicit and grouped by screen into ranges: 2000s battle briefing, 3000s
    /// metagame, 4000s episode map, 5000s fusion, 6000s deck building, and 7000 and up for later
    /// panels. A new tag should take an unused value inside its screen's range.
    /// </summary>
    BattleBriefing_StartBattle                  = 2000,
    /// <summary>
    /// Steps of 10 leave nine free values between neighbours, e.g. 2001-2009 after StartBattle.
    /// </summary>
    BattleBriefing_RepickEnemy                  = 2010,
    BattleBriefing_RepickPlayer                 = 2020,
    BattleBriefing_Retreat                      = 2030,
    BattleBriefing_EtherlordsHand               = 2040,
    BattleBriefing_Deckbuilding                 = 2050,

    /// <summary>
    /// The ability panel tags are consecutive (2101-2104), so there is no free value between them.
    /// </summary>
    AbilityPanel_Slot1                          = 2101,
    AbilityPanel_Slot2                          = 2102,
    AbilityPanel_Slot3                          = 2103,
    AbilityPanel_EtherlordsHand                 = 2104,

    SwapArrow_Left                              = 2201,
    SwapArrow_Center                            = 2202,
    SwapArrow_Right                             = 2203,

    Metagame_Leaderboards                       = 3000,
    Metagame_Fusion                             = 3010,
    Metagame_Battle                             = 3020,
    Metagame_Shop                               = 3030,
    Metagame_Social                             = 3040,
    Metagame_Quest                              = 3050,
    Metagame_Joker                              = 3060,
    Metagame_ExitToMap                          = 3070,
    Metagame_AutoBuild                          = 3080,

    /// <summary>
    /// Mission tags step by 10, so MissionNN = 4000 + 10 × (NN − 1), e.g. Mission05 = 4000 + 40 =
    /// 4040.
    /// </summary>
    EpMap_Mission01                             = 4000,
    EpMap_Mission02                             = 4010,
    EpMap_Mission03                             = 4020,
    EpMap_Mission04                             = 4030,
    EpMap_Mission05                             = 4040,
    EpMap_Mission06                             = 4050,
    EpMap_Mission07                             = 4060,
    EpMap_Mission08                             = 4070,
    EpMap_Mission09                             = 4080,
    EpMap_Mission10                             = 4090,

    /// <summary>
    /// Slot tags are consecutive from 5000, so SlotNN = 5000 + NN − 1, e.g. Slot03 = 5002.
    /// DeckBuilding (6000) and Glyph (8000) slots follow the same rule.
    /// </summary>
    Fusion_Slot01                               = 5000,
    Fusion_Slot02                               = 5001,
    Fusion_Slot03                               = 5002,
    Fusion_Slot04                               = 5003,
    Fusion_Slot05                               = 5004,

    /// <summary>
    /// Apply and Back sit at 5100 and 5101, a separate block from the slots, so up to 100 slot
    /// values fit below them.
    /// </summary>
    Fusion_Apply                                = 5100,
    Fusion_Back                                 = 5101,

    DeckBuilding_Slot01                         = 6000,
    DeckBuilding_Slot02                         = 6001,
    DeckBuilding_Slot03                         = 6002,
    DeckBuilding_Slot04                         = 6003,
    DeckBuilding_Slot05                         = 6004,

    PassiveAbility_Apply                        = 7000,
    PassiveAbility_Sell                         = 7001,

    Glyph_Slot01                                = 8000,
    Glyph_Slot02                                = 8001,
    Glyph_Slot03                                = 8002,
    Glyph_Slot04                                = 8003,
    Glyph_Slot05                                = 8004,

    /// <summary>
    /// The shop tags split into 100-wide blocks: categories in the 8100s, buy buttons in the 8200s
    /// and the other shop tags in the 8300s.
    /// </summary>
    Shop_Category01                             = 8100,
    Shop_Category02                             = 8101,
    Shop_Category03                             = 8102,

    Shop_BuyButton01                            = 8200,
    Shop_BuyButton02                            = 8201,
    Shop_BuyButton03                            = 8203,

    Shop_CategoryList                           = 8300,
    Shop_PackegeList                            = 8301,
    Shop_CloseButton                            = 8302,
    Shop_SpecialButton                          = 8303,

    /// <summary>
    /// The ArenaPvp buttons are consecutive from 8400, the highest block in this enum.
    /// </summary>
    ArenaPvp_BattleButton01                     = 8400,
    ArenaPvp_BattleButton02                     = 8401,
    ArenaPvp_BattleButton03                     = 8402,
    ArenaPvp_BattleButton04                     = 8403,
    ArenaPvp_BattleButton05                     = 8404
}
