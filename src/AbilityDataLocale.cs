/*
 * Builds NGUI color-tagged text for an ability: its name in the configured name color, and its
 * description with the numeric placeholders filled in. Each description argument is an expression
 * evaluated against a unit, the ability level and its result modifier. The result is rounded to an
 * integer and substituted into the localized format string. The two GetColoredDesc overloads
 * differ only in which kind of unit the expression sees.
 */
using UnityEngine;
using System.Collections.Generic;
using Veltelix.Common;
using Veltelix.BattleLogic;

public static class AbilityDataLocale
{
    public static string GetColoredName(this Ability ab)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.abilityNameColor);
        return string.Format("[{0}]{1}[-]", colorCode, ab.Name);
    }

    public static string GetColoredDesc(this Ability ab, UnitInstance ui)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.abilityDescColor);

        List<string> args = new List<string>();
        foreach (string argExpr in ab.AbilityData.DescriptionArgs)
        {
            // Adding 0.5 before the int cast rounds halves up for non-negative results, so 12.5
            // becomes 13 and 12.4 becomes 12.
            int result = (int)(AbilityExpression.GetResult(argExpr, ui, ab.Level, ab.ResultModifier) + 0.5f);
            args.Add(result.ToString());
        }

        string abDesc = string.Empty;
        try
        {
            abDesc = string.Format(ab.Desc, args.ToArray());
        }
        catch
        {
            // If the format string is malformed or there are too few arguments, the description
            // stays empty but the color tags are still returned.
            UnityEngine.Debug.LogError("Parse ability description failed, id = " + ab.Id);
        }
        
        return string.Format("[{0}]{1}[-]", colorCode, abDesc);
    }

    public static string GetColoredDesc(this Ability ab, Veltelix.Battle.Unit unit)
    {
        string colorCode = NGUITools.EncodeColor(GameParamStorage.uiParam.abilityDescColor);

        List<string> args = new List<string>();
        foreach (string argExpr in ab.AbilityData.DescriptionArgs)
        {
            // The same unit is passed for both unit parameters of the expression.
            var result = (int) (AbilityExpression.GetResult(argExpr, unit, unit, ab.Level, ab.ResultModifier) + 0.5f);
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
