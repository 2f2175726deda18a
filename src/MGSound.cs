/// <summary>
/// Sounds names.
/// </summary>
public enum MgSound
{
    /// <summary>
    /// Every value is explicit, so declaration order does not affect numbering, and UNKNOWN = 0 is
    /// also what an unset MgSound field holds.
    /// </summary>
    UNKNOWN = 0,
    PHANTOM_PLACE = 1,
    BLOCK_PLACE = 2,
    BLOCK_RECYCLE = 3,
    BUTTON_DEFAULT = 10,
    BUTTON_QUEST = 11,
    BUTTON_SPECIAL_ABILITY = 13,
    /// <summary>
    /// The values are not grouped by number: 114 sits among the 10-13 buttons, so a new entry must
    /// be checked against the whole list for a free value, not just against its neighbours.
    /// </summary>
    BUTTON_SPECIAL_ABILITY_LOCKED = 114,
    BUTTON_SPECIAL_ABILITY_RELEASE = 137,
    BUTTON_BUY = 113,
    BUTTON_PRESS = 135,
    BUTTON_RELEASE = 136,
    BUTTON_SHOP_CATEGORY = 139,
    BUTTON_FRIEND_CATEGORY = 232,
    /// <summary>
    /// These are 15 and 16, while the rare and promo crystals jump to 117-118 and 170-171. Any
    /// unused value is valid, but C# lets two members share one value, and a shared value would
    /// make them indistinguishable.
    /// </summary>
    COMMON_CRYSTAL_SPAWN = 15,
    COMMON_CRYSTAL_CLICK = 16,
    RARE_CRYSTAL_SPAWN = 117,
    RARE_CRYSTAL_CLICK = 118,
    PROMO_CRYSTAL_SPAWN = 170,
    PROMO_CRYSTAL_CLICK = 171,
    BATTLE_VICTORY = 120,
    BATTLE_DEFEAT = 121,
    BATTLE_FIGHT = 123,
    BATTLE_BOSS = 127,
    BATTLE_ROUND = 128,
    BATTLE_SWAP_ARROW = 129,
    BATTLE_SWAP_EFFECT = 130,
    BATTLE_SWAP_MESSAGE = 131,
    BATTLE_ABILITY_MESSAGE = 132,
    UNIT_BUBBLE_CLICK = 138,
    RAIN_AMBIENT = 24,
    MANA_FILL = 25,
    /// <summary>
    /// LOCATION_COMPLETE (122) fills the gap between BATTLE_DEFEAT 121 and BATTLE_FIGHT 123, even
    /// though it is listed much later.
    /// </summary>
    LOCATION_COMPLETE = 122,
    UNIT_WINDOW_SHOW = 140,
    UNIT_WINDOW_SHARE = 141,
    UNIT_WINDOW_HIDE = 142,
    UNIT_WINDOW_SLIDE = 143,
    BATTLE_BRIEFING_SHOW = 144,
    BATTLE_BRIEFING_EHAND = 145,
    BATTLE_BRIEFING_START_BAT = 146,
    BATTLE_BRIEFING_DECKBD = 147,
    BATTLE_BRIEFING_RETREAT = 148,
    BATTLE_BRIEFING_REPICK = 149,
    BATTLE_BRIEFING_DECKBD_CLOSE = 150,
    BATTLE_BRIEFING_DECKBD_CLICK = 151,
    BATTLE_BRIEFING_UNIT_HIGHLIGHT = 213,
    BATTLE_ETHERLORD_ABILITY = 157,
    MISSION_COMPLETE_QUEST_MSG = 153,
    WINDOW_SHOW_DEFAULT = 159,
    WINDOW_HIDE_DEFAULT = 160,
    SHOP_PURCHASE = 161,
    SHOP_PURCHASE_FREE = 192,
    SHOP_SHOW = 162,
    SHOP_HIDE = 163,
    SHOP_ITEM_INFO_SHOW = 184,
    SHOP_ITEM_INFO_HIDE = 185,
    FRIENDS_WINDOW_SHOW = 186,
    FRIENDS_WINDOW_HIDE = 187,
    EVENT_WINDOW_SHOW = 164,
    EVENT_WINDOW_HIDE = 165,
    EVENT_WINDOW_SLIDE = 166,
    DAILY_REWARD_WINDOW_SHOW = 193,
    DAILY_REWARD_WINDOW_HIDE = 194,
    MISSION_MAP_SLIDE = 195,
    MISSION_MAP_NODE_CLICK = 216,
    BOOSTER_SHOW = 167,
    BOOSTER_SLIDE = 168,
    BOOSTER_OPEN = 169,
    COLLECT_REWARD_GOLD = 172,
    COLLECT_REWARD_ETHER = 173,
    COLLECT_REWARD_HONOR = 174,
    COLLECT_REWARD_HEARTS = 175,
    COLLECT_REWARD_CRYSTALS = 176,
    COLLECT_REWARD_ETHERWIND = 177,
    COLLECT_REWARD_CREATURE = 178,
    COLLECT_REWARD_JOKER = 233,
    AGRESSOR_PORTAL_SPAWN = 180,
    AGRESSOR_PORTAL_IDLE = 181,
    DEFENDER_PORTAL_SPAWN = 182,
    DEFENDER_PORTAL_IDLE = 183,
    FUSION_BASE_SELECT = 188,
    FUSION_FEEDER_SELECT = 189,
    FUSION_EFFECT = 190,
    FUSION_AMBIENT = 191,
    FUSION_ADD_EXP = 196,
    FUSION_EFFECT_EXCELLENT = 197,
    FUSION_BASE_DESELECT = 198,
    FUSION_FEEDER_DESELECT = 199,
    FUSION_BACK = 200,
    FUSION_SHOP = 201,
    FUSION_APPLY = 202,
    FUSION_LEVEL_UP = 203,
    FUSION_ON_CELL_CLICK = 204,
    FUSION_EXCELLENT_GLOW = 205,
    FUSION_EXCELLENT_GLOW_IDLE = 206,
    FUSION_EXP_BONUS_ON_SELECT = 207,
    FUSION_ON_SHOW_DECK = 208,
    DIALOG_WINDOW_SHOW = 209,
    DIALOG_WINDOW_HIDE = 210,
    LOCATION_DEBRIEFING_SUCCESS_SHOW = 211,
    LOCATION_DEBRIEFING_FAILED_SHOW = 212,
    QUEST_WINDOW_SHOW = 214,
    QUEST_WINDOW_HIDE = 215,
    AUTOBUILDING_BLOCK = 217,
    AUTOBUILDING_COLLAPSE = 218,
    FIGHT_FOR_MATTER = 219,
    FACEBOOK_REWARD_WINDOW_SHOW = 220,
    FACEBOOK_REWARD_WINDOW_HIDE = 221,
    MISSION_BRIEFING_SHOW = 222,
    MISSION_BRIEFING_HIDE = 223,
    /// <summary>
    /// This is 226, although it is listed before 224 and 225, so sorting by numeric value will not
    /// match the order written here.
    /// </summary>
    MISSION_BRIEFING_GLOW = 226,
    ETHER_OFFER_WINDOW_SHOW = 224,
    ETHER_OFFER_WINDOW_HIDE = 225,
    PASSIVE_ABILITY_WINDOW_SHOW = 227,
    PASSIVE_ABILITY_WINDOW_HIDE = 228,
    PASSIVE_SKILL_NEW = 229,
    /// <summary>
    /// At 236 this is the largest value, yet it is listed before 230-235, so the next value above
    /// all members is 237.
    /// </summary>
    PASSIVE_SKILL_APPLY = 236,
    CHAT_MESSAGE_SEND = 230,
    CHAT_MESSAGE_RECEIVE = 231,
    BUILDING_ACTIVATE = 234,
    BUILDING_DISABLE = 235
}
