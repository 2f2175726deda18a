// Stand-in for the UI kit's label presets (UILabel.ApplyPreset): a label takes the font, size,
// overflow, alignment, colour, effect and gradient of the preset of the game's UILabelSettings that
// its presetId names; with no such preset it stays as it is. Compiled into the game's assembly, as
// it reads the game's UILabelSettings.
public static class UILabelPreset
{
    public static void ApplyPreset(this UILabel label)
    {
        if (UILabelSettings.instance == null)
            return;
        UILabelSettings.Preset preset = UILabelSettings.getPresetLinearSearch(label.presetId);
        if (preset == null)
            return;
        label.bitmapFont = preset.nguiFont;
        label.fontSize = preset.fontSize;
        label.overflowMethod = preset.overflowMethod;
        label.alignment = preset.alignment;
        label.color = preset.color;
        label.effectStyle = preset.effectStyle;
        label.effectColor = preset.effectColor;
        label.effectDistance = preset.effectDistance;
        label.applyGradient = preset.applyGradient;
        label.gradientTop = preset.gradientTop;
        label.gradientBottom = preset.gradientBottom;
    }
}
