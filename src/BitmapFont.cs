using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bitmap font asset for BitmapMeshText: glyphs and kernings in font pixels, one material per page
/// texture, and the line size (Size) that maps font pixels to the text's render size.
/// </summary>
public class BitmapFont : ScriptableObject
{
	/// <summary>
	/// Line height in font pixels.
	/// </summary>
	public float Size = 32f;
	/// <summary>
	/// Size of the page textures in pixels, for turning glyph rects into UVs.
	/// </summary>
	public Vector2 TextureSize = new Vector2(256f, 256f);

	public bool RemoveDiacritics;
	public bool Capitalize;

	public BitmapChar[] Chars = new BitmapChar[0];
	public BitmapCharKerning[] Kernings = new BitmapCharKerning[0];
	public Material[] PageMaterials = new Material[0];

	private Dictionary<int, BitmapChar> m_charsById;

	/// <summary>
	/// A character the font lacks gives an empty glyph that takes no room.
	/// </summary>
	public BitmapChar GetBitmapChar(int charCode)
	{
		if (m_charsById == null)
		{
			m_charsById = new Dictionary<int, BitmapChar>(Chars.Length);
			foreach (BitmapChar c in Chars)
				m_charsById[c.Id] = c;
		}

		BitmapChar bitmapChar;
		return m_charsById.TryGetValue(charCode, out bitmapChar) ? bitmapChar : new BitmapChar { Id = charCode };
	}

	public float GetKerning(char first, char second)
	{
		float amount = 0f;
		foreach (BitmapCharKerning k in Kernings)
		{
			if (k.FirstChar == first && k.SecondChar == second)
				amount += k.Amount;
		}
		return amount;
	}

	/// <summary>
	/// The glyph's rect on its page in UV space, whose origin is at the bottom left.
	/// </summary>
	public Rect GetUVRect(BitmapChar bitmapChar)
	{
		return new Rect(bitmapChar.Position.x / TextureSize.x,
		                1f - (bitmapChar.Position.y + bitmapChar.Size.y) / TextureSize.y,
		                bitmapChar.Size.x / TextureSize.x,
		                bitmapChar.Size.y / TextureSize.y);
	}

	public Material GetPageMaterial(int page)
	{
		return PageMaterials[page];
	}

	/// <summary>
	/// Width of one line at renderSize (the pen advance with kerning, as the mesh is built) and one
	/// line's height.
	/// </summary>
	public Vector2 CalculateSize(string line, Vector2 renderSize)
	{
		float width = 0f;
		for (int c = 0; c < line.Length; ++c)
		{
			float kern = c < line.Length - 1 ? GetKerning(line[c], line[c + 1]) : 0f;
			width += GetBitmapChar(line[c]).XAdvance + kern;
		}
		return new Vector2(width * renderSize.x / Size, renderSize.y);
	}

	/// <summary>
	/// The widest line's width and the height of all lines.
	/// </summary>
	public Vector3 CalculateSize(List<string> lines, Vector2 renderSize)
	{
		float width = 0f;
		foreach (string line in lines)
			width = Mathf.Max(width, CalculateSize(line, renderSize).x);
		return new Vector3(width, renderSize.y * lines.Count, 0f);
	}

	/// <summary>
	/// Splits on line breaks ("\n", with or without "\r"); null gives no lines.
	/// </summary>
	public static List<string> SplitIntoLines(string text)
	{
		var lines = new List<string>();
		if (text == null)
			return lines;

		foreach (string line in text.Split('\n'))
			lines.Add(line.TrimEnd('\r'));
		return lines;
	}
}
