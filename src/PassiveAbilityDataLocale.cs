/*
 * Builds NGUI color-tagged name and description text for passive abilities. Description
 * placeholders are filled from expressions evaluated with the ability level and result modifier,
 * with or without a unit depending on the overload, and then rounded to integers. A format failure
 * is logged with the ability id and yields empty text inside the color tags.
 */
using UnityEngine;
using System.Collections.Generic;
using Veltelix.Common;
using Veltelix.BattleLogic;

public static class PassiveAbilityDataLocale
{
    public static string GetColoredName(this PassiveAbility ab)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.passiveAbilityNameColor);
        return string.Format("[{0}]{1}[-]", colorCode, ab.Name);
    }

    public static string GetColoredDesc(this PassiveAbility ab, UnitInstance ui)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.passiveAbilityDescColor);

        List<string> args = new List<string>();
        foreach(PassiveAbilityData.AbilityDescriptionArg argExpr in ab.AbilityData.DescriptionArgs)
        {
            // Adding 0.5 and then truncating turns 7.5 into 8 and 7.49 into 7.
            int result = (int)(AbilityExpression.GetResult(argExpr.Expression, ui, ab.Level, ab.ResultModifier) + 0.5f);
            args.Add(result.ToString());
        }

        string abDesc = string.Empty;
        try
        {
            abDesc = string.Format(ab.Desc, args.ToArray());
        }
        catch
        {
            UnityEngine.Debug.LogError("Parse ability description failed, id = " + ab.Id);
        }

        return string.Format("[{0}]{1}[-]", colorCode, abDesc);
    }

    /// <summary>
    /// Without a unit, each expression is evaluated from the level and modifier alone; isCurrent
    /// switches to the color used for the current passive ability.
    /// </summary>
    public static string GetColoredDesc(this PassiveAbility ab, bool isCurrent = false)
    {
        string colorCode = NGUITools.EncodeColor(isCurrent
            ? GameParamStorage.uiParam.currentPassiveAbilityDescColor
            : GameParamStorage.uiParam.passiveAbilityDescColor);

        List<string> args = new List<string>();
        foreach (PassiveAbilityData.AbilityDescriptionArg argExpr in ab.AbilityData.DescriptionArgs)
        {
            int result = (int)(AbilityExpression.GetResult(argExpr.Expression, ab.Level, ab.ResultModifier) + 0.5f);
            args.Add(result.ToString());
        }

        string abDesc = string.Empty;
        try
        {
            abDesc = string.Format(ab.Desc, args.ToArray());
        }
        catch
        {
            UnityEngine.Debug.LogError("Parse ability description failed, id = " + ab.Id);
        }

        return string.Format("[{0}]{1}[-]", colorCode, abDesc);
    }
}
