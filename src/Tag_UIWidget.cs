/// <summary>
/// Tags for all UIWidgets.
/// </summary>
public enum Tag_UIWidget
{
    /// <summary>
    /// Widget tags start at 10100, above every Tag_UIForm value (the highest is 8404), so the two
    /// enums' numbers do not overlap.
    /// </summary>
    Resource_GoldLabel                          = 10100,
    Resource_EtherLabel                         = 10101,
    Resource_HeartLabel                         = 10102,
    Resource_FriendPointsLabel                  = 10103,
    Metagame_ProgressLabel                      = 10104,
    Metagame_ActiveBlock                        = 10105,
    Resource_CrystalsLabel                      = 10106,

    /// <summary>
    /// At 10199, MissionBriefing_GlyphPanel sits just below the 10200-10201 pair.
    /// </summary>
    MissionBriefing_GlyphPanel                  = 10199,
    MissionBriefing_EtherWind                   = 10200,
    MissionMap_EtherWind                        = 10201
}
