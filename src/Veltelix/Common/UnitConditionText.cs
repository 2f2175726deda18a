/*
 * Turns battle status conditions into display text for NGUI labels. Name strings live in static
 * fields tagged with TextStorage.Link keys, which the static constructor passes to
 * TextStorage.CreateLinks. Description keys are formatted on each call with the caller's
 * parameters, and colours come from GameParamStorage.uiParam. SetConditionTags scans a string for
 * bracketed condition names and replaces each with its coloured name. For each one it registers a
 * range on a UILabelHyperLinker that reports the condition back to the caller.
 */
using System;
using System.Text;
using UnityEngine;
using Veltelix.BattleLogic;

namespace Veltelix.Common
{
    public static class UnitConditionText
    {
        /// <summary>
        /// The key for each name field is given in its Link attribute.
        /// </summary>
        [TextStorage.Link("battle_status_might_name")]        public static string s_mightNameText;
        [TextStorage.Link("battle_status_weakness_name")]     public static string s_weaknessNameText;
        [TextStorage.Link("battle_status_regeneration_name")] public static string s_regenerationNameText;
        [TextStorage.Link("battle_status_curse_name")]        public static string s_curseNameText;
        [TextStorage.Link("battle_status_poison_name")]       public static string s_poisonNameText;
        [TextStorage.Link("battle_status_ignite_name")]       public static string s_igniteNameText;
        [TextStorage.Link("battle_status_shock_name")]        public static string s_shockNameText;
        [TextStorage.Link("battle_status_absorbShield_name")] public static string s_absorbShieldNameText;
        [TextStorage.Link("battle_status_attack_name")]       public static string s_attackText;
        [TextStorage.Link("battle_status_provocation_name")]  public static string s_provokeText;

        /// <summary>
        /// Descriptions are kept as keys because their text takes parameters, which GetDescText
        /// formats on each call.
        /// </summary>
        private static string s_mightDescKey         = "battle_status_might_desc";
        private static string s_weaknessDescKey      = "battle_status_weakness_desc";
        private static string s_regenerationDescKey  = "battle_status_regeneration_desc";
        private static string s_curseDescKey         = "battle_status_curse_desc";
        private static string s_poisonDescKey        = "battle_status_poison_desc";
        private static string s_igniteDescKey        = "battle_status_ignite_desc";
        private static string s_shockDescKey         = "battle_status_shock_desc";
        private static string s_absorbShieldDescKey  = "battle_status_absorbShield_desc";
        private static string s_provokeDescKey       = "battle_status_provocation_desc";

        static UnitConditionText()
        {
            // A static constructor runs before any other static member is used, so the linked name
            // fields are set before any Get* method reads them.
            TextStorage.CreateLinks(typeof(UnitConditionText));
        }

        public static Color GetColor(UnitCondition condition)
        {
            switch (condition)
            {
            case UnitCondition.Might:
                return GameParamStorage.uiParam.statusMightColor;
            case UnitCondition.Regeneration:
                return GameParamStorage.uiParam.statusRegenerationColor;
            case UnitCondition.Weakness:
                return GameParamStorage.uiParam.statusWeaknessColor;
            case UnitCondition.Curse:
                // Curse uses the wound colour setting.
                return GameParamStorage.uiParam.statusWoundColor;
            case UnitCondition.Poison:
                return GameParamStorage.uiParam.statusPoisonColor;
            case UnitCondition.Ignite:
                return GameParamStorage.uiParam.statusIgniteColor;
            case UnitCondition.Shock:
                return GameParamStorage.uiParam.statusShockColor;
            case UnitCondition.Shield:
                return GameParamStorage.uiParam.statusAbsorbShieldColor;
            case UnitCondition.Provocation:
                 return GameParamStorage.uiParam.statusProvokeColor;
            default:
                // None and any condition not listed fall back to white.
                return Color.white;
            }
        }

        public static string GetNameText(UnitCondition condition)
        {
            switch (condition)
            {
            case UnitCondition.Might:
                return s_mightNameText;
            case UnitCondition.Weakness:
                return s_weaknessNameText;
            case UnitCondition.Regeneration:
                return s_regenerationNameText;
            case UnitCondition.Curse:
                return s_curseNameText;
            case UnitCondition.Shield:
                return s_absorbShieldNameText;
            case UnitCondition.Poison:
                return s_poisonNameText;
            case UnitCondition.Ignite:
                return s_igniteNameText;
            case UnitCondition.Shock:
                return s_shockNameText;
            case UnitCondition.Provocation:
                return s_provokeText;
            }
            // None and any condition not listed get an empty name.
            return string.Empty;
        }

        public static string GetColoredNameText(UnitCondition condition)
        {
            var name = GetNameText(condition);
            var color = GetColor(condition);
            // Wraps the name in NGUI colour markup: the hex colour in brackets starts the colour
            // and [-] ends it.
            return String.Format("[{0}]{1}[-]", NGUIText.EncodeColor(color), name);
        }

        public static string GetDescText(UnitCondition condition, params string[] p)
        {
            var key = string.Empty;
            switch (condition)
            {
            case UnitCondition.Might:
                key = s_mightDescKey;
                break;
            case UnitCondition.Weakness:
                key = s_weaknessDescKey;
                break;
            case UnitCondition.Regeneration:
                key = s_regenerationDescKey;
                break;
            case UnitCondition.Curse:
                key = s_curseDescKey;
                break;
            case UnitCondition.Shield:
                key = s_absorbShieldDescKey;
                break;
            case UnitCondition.Poison:
                key = s_poisonDescKey;
                break;
            case UnitCondition.Ignite:
                key = s_igniteDescKey;
                break;
            case UnitCondition.Shock:
                key = s_shockDescKey;
                break;
            case UnitCondition.Provocation:
                key = s_provokeDescKey;
                break;
            }
            // The caller's parameters go with the key to TextStorage.ParseAndFormat.
            return TextStorage.ParseAndFormat(key, p);
        }

        public static UnitCondition Parse(string s)
        {
            var result = UnitCondition.None;

            // Text shorter than three characters, such as "[]", cannot hold a name. The first and
            // last characters are then dropped without checking them; SetConditionTags passes
            // either an empty string or text that starts with '[' and ends with ']'.
            if (s.Length < 3)
                return result;

            // strip '[' and ']'
            s = s.Substring(1, s.Length - 2);

            // Parse string s into the enum.
            try
            {
                // Any text that is not an enum member name throws; the empty catch turns that into
                // None. Numeric text such as "[2]" is not a member name, so it gives None as well.
                if (Enum.IsDefined(typeof(UnitCondition), s))
                    result = (UnitCondition)Enum.Parse(typeof(UnitCondition), s);
            }
            catch {}

            return result;
        }

        public static string SetConditionTags(UILabelHyperLinker label, string s, Action<UnitCondition> onAction)
        {
            // Text outside brackets goes straight to buildResult. From a '[' up to the next ']',
            // characters collect in rangeBuilder, and startWrite points at whichever builder is
            // active.
            var rangeBuilder = new StringBuilder();
            var buildResult  =  new StringBuilder();
            var startWrite   = buildResult;

            // Clears ranges from earlier calls, so the label keeps only the links for this string.
            label.clearRanges();

            foreach (var ch in s)
            {
                if (ch == '[')
                    startWrite = rangeBuilder;

                startWrite.Append(ch);

                if (ch == ']')
                {
                    // Example: for "Gain [Might] now", "Gain " is copied, then "[Might]" is
                    // gathered, parsed to Might and replaced by its coloured name. Tags such as
                    // "[-]" or NGUI colour codes parse to None and are copied back unchanged.
                    var conditionSubstr = rangeBuilder.ToString();
                    var condition       = Parse(conditionSubstr);
                    var coloredText     = string.Empty;

                    if (condition == UnitCondition.None)
                    {
                        coloredText = conditionSubstr;
                    }
                    else
                    {
                        coloredText = UnitConditionText.GetColoredNameText(condition);

                        // The range covers the coloured markup as placed in the output, from its
                        // first to its last character inclusive, so it also counts the colour
                        // codes.
                        var startIndex = buildResult.Length;
                        var endIndex   = startIndex + coloredText.Length - 1;
                        // condition is declared inside the loop body, so each callback captures
                        // its own value.
                        label.addRange(startIndex, endIndex, () => onAction(condition));
                    }

                    buildResult.Append(coloredText);
                    rangeBuilder  = new StringBuilder();
                    // A fresh builder for the next tag. A ']' with no open '[' leaves rangeBuilder
                    // empty, which parses to None and adds nothing.
                    startWrite    = buildResult;
                }
            }

            label.calculateNow = true;
            return buildResult.ToString();
        }
    }
}
