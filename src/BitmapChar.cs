using System;
using UnityEngine;

/// <summary>
/// One glyph of a BitmapFont, in font pixels: where it sits on its page texture (Position, Size,
/// top-left origin), how it is shifted from the pen position (Offset) and how far the pen then
/// moves (XAdvance).
/// </summary>
[Serializable]
public class BitmapChar
{
	public int Id;
	public Vector2 Position;
	public Vector2 Size;
	public Vector2 Offset;
	public float XAdvance;
}

/// <summary>
/// Extra pen movement between two given characters.
/// </summary>
[Serializable]
public class BitmapCharKerning
{
	public int FirstChar;
	public int SecondChar;
	public float Amount;
}
