/*
 * Turns a unit's data into display strings: localized race names, race sprite names, rarity keys,
 * a colored tag list, and a colored name and description. Text comes from TextStorage keys and
 * colors come from GameParamStorage.uiParam, wrapped in NGUI color tags.
 */
using UnityEngine;
using System.Text;
using Veltelix.Common;
using Common.Logger;
using Veltelix.BattleLogic;

public static class UnitDataLocale
{
	#region Consts
	private const string RaceChaots = "UnitLocale_Race_Chaots";
	private const string RaceVitals = "UnitLocale_Race_Vitals";
	private const string RaceKinets = "UnitLocale_Race_Kinets";
	private const string RaceNoRace = "UnitLocale_Race_NoRace";
	#endregion

    private static readonly Logger _log = Logger.get(typeof(UnitDataLocale), false);

    /// <summary>
    /// These templates produce keys, not text: rarity 3 gives "UnitLocale_Rarity_3_Full",
    /// "UnitLocale_Rarity_3" or "UnitLocale_Rarity_3_Sprite", and the rarity methods below return
    /// these keys as they are, without a TextStorage lookup.
    /// </summary>
    private static readonly string CrtRarityFull = "UnitLocale_Rarity_{0}_Full";
    private static readonly string CrtRarity = "UnitLocale_Rarity_{0}";
    private static readonly string CrtRaritySprite = "UnitLocale_Rarity_{0}_Sprite";

    private static readonly string CrtDescWithTags = "UnitLocale_TagsAndDescription";

    public static string GetRaceString(this UnitData ud)
    {
        switch (ud.Race)
        {
            case UnitRace.Chaot:
                return TextStorage.GetText(RaceChaots);
            case UnitRace.Vital:
                return TextStorage.GetText(RaceVitals);
            case UnitRace.Kinet:
                return TextStorage.GetText(RaceKinets);
            case UnitRace.NoRace:
                return TextStorage.GetText(RaceNoRace);
            // Any race without a text key is logged as an error and yields an
            // empty string.
            default:
                _log.Error("Wrong race value={0}", ud.Race);
                return string.Empty;
        }
    }

    public static string GetRaceSpriteName(this UnitData ud)
    {
        switch (ud.Race)
        {
            case UnitRace.Chaot:
                return GameParamStorage.uiParam.chaotRaceSprite;
            case UnitRace.Kinet:
                return GameParamStorage.uiParam.kinetRaceSprite;
            case UnitRace.Vital:
                return GameParamStorage.uiParam.vitalRaceSprite;
            // NoRace has no sprite, so it yields an empty name without logging, unlike an unknown
            // race.
            case UnitRace.NoRace:
                return string.Empty;
            default:
                _log.Error("Not implemented for race={0}", ud.Race);
                return string.Empty;
        }
    }

    public static string GetRaritySpriteName(this UnitData ud)
    {
        return string.Format(CrtRaritySprite, ud.Rarity);
    }
    
    public static string GetRarityName(this UnitData ud)
    {
        return string.Format(CrtRarityFull, ud.Rarity);
    }

    public static string GetRarityShortName(this UnitData ud)
    {
        return string.Format(CrtRarity, ud.Rarity);
    }

    /// <summary>
    /// Wraps all tags in one tag-color span. Each tag is shown through its "UnitTag_" text key, or
    /// as the raw tag name when no such key exists, and every tag, the last one included, is
    /// followed by the delimiter text.
    /// </summary>
    public static string GetTagString(this UnitData ud)
    {
        string TagDelimeter = TextStorage.GetText("UnitTag_Delimeter");
        string tagColor = NGUITools.EncodeColor(GameParamStorage.uiParam.unitTagColor);
        StringBuilder tagsBuilder = new StringBuilder();

        tagsBuilder.Append('[').Append(tagColor).Append(']');

        var tags = ud.Tags.GetTags();
        for (int i = 0; i < tags.Count; i++)
        {
			string tagLocKey = "UnitTag_" + tags[i];
            string tagLocStr = string.Empty;
			if (!TextStorage.TryGetText(tagLocKey, out tagLocStr))
			{
				tagLocStr = tags[i];
			}
            tagsBuilder.Append(tagLocStr);
            tagsBuilder.Append(TagDelimeter);
        }

        tagsBuilder.Append("[-]");
        return tagsBuilder.ToString();
    }

    public static string GetColoredName(this UnitData ud)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.unitNameColor);
        return string.Format("[{0}]{1}[-]", colorCode, ud.Name);
    }

    public static string GetDescriptionWithTags(this UnitData ud)
    {
        string descColor = NGUITools.EncodeColor(GameParamStorage.uiParam.unitDescColor);
        string tags = ud.GetTagString();
        string desc = string.Format("[{0}]{1}[-]", descColor, ud.Desc);

        // An empty tag string returns the plain colored description; otherwise the tags and the
        // description are both placed into the tags-and-description template.
        return string.IsNullOrEmpty(tags)
            ? desc
            : TextStorage.ParseAndFormat(CrtDescWithTags, ud.GetTagString(), desc);
    }
}
