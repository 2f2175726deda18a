// Stand-in for the UI kit's text layout (NGUIText): the settings a label hands over, word wrapping
// and printing into vertex lists, and colour codes. The stand-in has no glyph tables, so it
// measures every character as a cell half the font size wide and one font size high; a symbol of
// the font is as wide as its sprite scaled to the font size. "[RRGGBB]" starts a colour and "[-]"
// ends it; neither takes room.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
        Justified,
    }

    public static UIFont bitmapFont;
    public static int fontSize = 16;
    public static int rectWidth = 1000000;
    public static int rectHeight = 1000000;
    public static Alignment alignment = Alignment.Left;
    public static int spacingX;
    public static int spacingY;
    public static Color tint = Color.white;

    /// <summary>The size text is laid out at, and the height of one line, as the last Update set them.</summary>
    public static float finalSize = 16f;
    public static float finalLineHeight = 16f;

    /// <summary>Takes the current settings into the sizes that wrapping and printing use.</summary>
    public static void Update(bool request)
    {
        finalSize = fontSize;
        finalLineHeight = fontSize + spacingY;
    }

    /// <summary>"RRGGBB" in hex for the colour's red, green and blue.</summary>
    public static string EncodeColor(Color c)
    {
        Color32 c32 = c;
        return c32.r.ToString("X2") + c32.g.ToString("X2") + c32.b.ToString("X2");
    }

    /// <summary>
    /// Breaks the text into lines no wider than rectWidth, at spaces where it can; symbolIndices
    /// (when given) gets, for each character of the result, the index of the character of text it
    /// came from (-1 for a line break the wrap put inside a word). False when the lines are higher
    /// than rectHeight.
    /// </summary>
    public static bool WrapText(string text, out string finalText, bool keepCharCount, BetterList<int> symbolIndices)
    {
        Update(false);
        var result = new System.Text.StringBuilder(text.Length + 8);
        var sources = new List<int>(text.Length + 8);
        float lineWidth = 0f;
        int lineStartInResult = 0;
        int lastSpaceInResult = -1;
        float widthAfterLastSpace = 0f;
        int lines = 1;
        int i = 0;
        while (i < text.Length)
        {
            char ch = text[i];
            int markup = MarkupLength(text, i);
            if (markup > 0)
            {
                for (int k = 0; k < markup; k++)
                {
                    result.Append(text[i + k]);
                    sources.Add(i + k);
                }
                i += markup;
                continue;
            }
            if (ch == '\n')
            {
                result.Append(ch);
                sources.Add(i);
                lines++;
                lineWidth = 0f;
                lineStartInResult = result.Length;
                lastSpaceInResult = -1;
                i++;
                continue;
            }
            BMSymbol symbol = bitmapFont != null ? bitmapFont.MatchSymbol(text, i) : null;
            int length = symbol != null ? symbol.sequence.Length : 1;
            float w = symbol != null ? SymbolWidth(symbol) : GlyphWidth(ch);
            if (lineWidth + w > rectWidth && result.Length > lineStartInResult && ch != ' ')
            {
                if (lastSpaceInResult >= 0)
                {
                    // The last space of the line becomes the break.
                    result[lastSpaceInResult] = '\n';
                    lineStartInResult = lastSpaceInResult + 1;
                    lineWidth = widthAfterLastSpace;
                }
                else
                {
                    result.Append('\n');
                    sources.Add(-1);
                    lineStartInResult = result.Length;
                    lineWidth = 0f;
                }
                lastSpaceInResult = -1;
                lines++;
            }
            if (ch == ' ')
            {
                lastSpaceInResult = result.Length;
                widthAfterLastSpace = 0f;
            }
            else if (lastSpaceInResult >= 0)
            {
                widthAfterLastSpace += w;
            }
            for (int k = 0; k < length; k++)
            {
                result.Append(text[i + k]);
                sources.Add(i + k);
            }
            lineWidth += w;
            i += length;
        }
        finalText = result.ToString();
        if (symbolIndices != null)
        {
            symbolIndices.Clear();
            foreach (int source in sources)
                symbolIndices.Add(source);
        }
        return lines * finalLineHeight - spacingY <= rectHeight;
    }

    /// <summary>
    /// Lays the text out from the top left, down and to the right, aligned in rectWidth: each
    /// visible character and symbol adds one quad (four vertices, with texture coordinates and
    /// colours). indices (when given) gets the character index of each vertex; symbols (when
    /// given) gets each symbol with the indices of its quad.
    /// </summary>
    public static void Print(string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols,
        BetterList<int> indices, BetterList<BMSymbolVertices> symbols)
    {
        Update(false);
        var colors = new Stack<Color>();
        colors.Push(tint);
        float y = 0f;
        int lineStart = 0;
        while (lineStart <= text.Length)
        {
            int lineEnd = text.IndexOf('\n', lineStart);
            if (lineEnd < 0)
                lineEnd = text.Length;
            float x = AlignedStart(MeasureLine(text, lineStart, lineEnd));
            int i = lineStart;
            while (i < lineEnd)
            {
                int markup = MarkupLength(text, i);
                if (markup > 0)
                {
                    if (markup == 3)
                    {
                        if (colors.Count > 1)
                            colors.Pop();
                    }
                    else
                    {
                        colors.Push(ParseColor(text, i + 1, colors.Peek().a));
                    }
                    i += markup;
                    continue;
                }
                BMSymbol symbol = bitmapFont != null ? bitmapFont.MatchSymbol(text, i) : null;
                float w = symbol != null ? SymbolWidth(symbol) : GlyphWidth(text[i]);
                if (symbol != null || text[i] != ' ')
                {
                    int first = verts.size;
                    verts.Add(new Vector3(x, y - finalSize, 0f));
                    verts.Add(new Vector3(x, y, 0f));
                    verts.Add(new Vector3(x + w, y, 0f));
                    verts.Add(new Vector3(x + w, y - finalSize, 0f));
                    uvs.Add(new Vector2(0f, 0f));
                    uvs.Add(new Vector2(0f, 1f));
                    uvs.Add(new Vector2(1f, 1f));
                    uvs.Add(new Vector2(1f, 0f));
                    Color32 c = symbol != null ? symbol.color : colors.Peek();
                    for (int k = 0; k < 4; k++)
                    {
                        cols.Add(c);
                        if (indices != null)
                            indices.Add(i);
                    }
                    if (symbol != null && symbols != null)
                        symbols.Add(new BMSymbolVertices { symbol = symbol, v = new[] { first, first + 1, first + 2, first + 3 } });
                }
                x += w;
                i += symbol != null ? symbol.sequence.Length : 1;
            }
            y -= finalLineHeight;
            lineStart = lineEnd + 1;
        }
    }

    /// <summary>The width of the widest line and the height of all lines.</summary>
    public static Vector2 CalculatePrintedSize(string text)
    {
        Update(false);
        float widest = 0f;
        int lines = 0;
        int lineStart = 0;
        while (lineStart <= text.Length)
        {
            int lineEnd = text.IndexOf('\n', lineStart);
            if (lineEnd < 0)
                lineEnd = text.Length;
            widest = Mathf.Max(widest, MeasureLine(text, lineStart, lineEnd));
            lines++;
            lineStart = lineEnd + 1;
        }
        return new Vector2(widest, lines * finalLineHeight - spacingY);
    }

    private static float MeasureLine(string text, int start, int end)
    {
        float width = 0f;
        int i = start;
        while (i < end)
        {
            int markup = MarkupLength(text, i);
            if (markup > 0)
            {
                i += markup;
                continue;
            }
            BMSymbol symbol = bitmapFont != null ? bitmapFont.MatchSymbol(text, i) : null;
            width += symbol != null ? SymbolWidth(symbol) : GlyphWidth(text[i]);
            i += symbol != null ? symbol.sequence.Length : 1;
        }
        return width;
    }

    private static float AlignedStart(float lineWidth)
    {
        switch (alignment)
        {
            case Alignment.Center:
                return System.MathF.Round((rectWidth - lineWidth) * 0.5f);
            case Alignment.Right:
                return rectWidth - lineWidth;
            default:
                return 0f;
        }
    }

    private static float GlyphWidth(char ch)
    {
        return finalSize * 0.5f + spacingX;
    }

    private static float SymbolWidth(BMSymbol symbol)
    {
        UISpriteData sprite = symbol.atlas != null ? symbol.atlas.GetSprite(symbol.spriteName) : null;
        if (sprite == null || sprite.height == 0)
            return finalSize + spacingX;
        return finalSize * sprite.width / sprite.height + spacingX;
    }

    /// <summary>8 for "[RRGGBB]", 3 for "[-]", else 0.</summary>
    private static int MarkupLength(string text, int i)
    {
        if (text[i] != '[')
            return 0;
        if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
            return 3;
        if (i + 7 < text.Length && text[i + 7] == ']')
        {
            for (int k = 1; k <= 6; k++)
                if (!System.Uri.IsHexDigit(text[i + k]))
                    return 0;
            return 8;
        }
        return 0;
    }

    private static Color ParseColor(string text, int start, float alpha)
    {
        int rgb = System.Convert.ToInt32(text.Substring(start, 6), 16);
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);
    }
}
