/// <summary>
/// Extension that trims a name to GameParamStorage.uiParam.briefingNameMaxLength and appends "...":
/// with a maximum of 5, "Commander" becomes "Comma...". Null or empty input is first replaced by a
/// fixed placeholder.
/// </summary>
public static class ShortName
{
    private static readonly string NAME_SHORT_TEMPLATE = "{0}...";

    public static string getNameShortcut(this string longName)
    {
        if (string.IsNullOrEmpty(longName))
            longName = "Null or empty";

        int maxLength = GameParamStorage.uiParam.briefingNameMaxLength;
        if (longName.Length > maxLength)
            return string.Format(NAME_SHORT_TEMPLATE, longName.Substring(0, maxLength));
        return longName;
    }
}
