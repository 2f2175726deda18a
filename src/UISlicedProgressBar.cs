/*
 * A sliced NGUI sprite that draws only the fraction currValue of its nine-slice grid. It cuts
 * quads at the fill edge and interpolates their UVs so the borders are cropped rather than
 * stretched. OnUpdate compares each public setting with a private copy and flags the widget as
 * changed, so OnFill rebuilds the geometry. setValue clamps the value to 0..1. Horizontally the
 * fill grows from the left edge, or from the right edge when isInverted is set. Sprites without
 * borders go through NGUI's plain fill.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISlicedProgressBar : UISprite
{
	/// <summary>
	/// oldValue mirrors currValue, and the two differ only until the next OnUpdate notices the
	/// change.
	/// </summary>
	public float oldValue = 1f;
	public float currValue = 1f;
	
	public float pbLeftBorder;
	private float _oldPbLeftBorder;
	public float pbRightBorder = 1f;
	private float _oldPbRightBorder = 1f;
	
	public bool isVertical;
	private bool _oldIsVertical;
	
	public bool isInverted;
	private bool _oldIsInverted;
	
	/// <summary>
	/// Static scratch arrays shared by all instances. Each OnFill overwrites them with the four
	/// slice edges in position and in UV.
	/// </summary>
	private static Vector2[] mTempPos = new Vector2[4];
	private static Vector2[] mTempUVs = new Vector2[4];
	
	public void setValue(float value)
	{
		// Values outside 0..1 are clamped: 1.4 becomes 1 and -0.2 becomes 0. The double overload
		// casts to float first.
		currValue = Mathf.Clamp01(value);
	}
	
	public void setValue(double value)
	{
		setValue((float)value);
	}
	
	public float getValue()
	{
		return currValue;
	}
	
	protected override void OnUpdate()
	{
		// Each tracked field is compared with its private copy. Any difference sets NGUI's
		// mChanged flag so the geometry is rebuilt, and the copy is updated so one change causes
		// one rebuild.
		if (oldValue != currValue)
		{
			oldValue = currValue;
			mChanged = true;
		}
		
		if (_oldPbLeftBorder != pbLeftBorder)
		{
			_oldPbLeftBorder = pbLeftBorder;
			mChanged = true;
		}
		
		if (_oldPbRightBorder != pbRightBorder)
		{
			_oldPbRightBorder = pbRightBorder;
			mChanged = true;
		}
		
		if (_oldIsVertical != isVertical)
		{
			_oldIsVertical = isVertical;
			mChanged = true;
		}
		
		if (_oldIsInverted != isInverted)
		{
			_oldIsInverted = isInverted;
			mChanged = true;
		}
		
		base.OnUpdate();
	}
	
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Vector2> uvs2, BetterList<Color32> cols)
	{
		Texture tex = mainTexture;
		
		if (tex != null)
		{
			// The sprite lookup is cached in mSprite. Outer and inner UV rectangles come from the
			// atlas sprite and its borders, then are converted from pixels to texture coordinates.
			if (mSprite == null) mSprite = atlas.GetSprite(spriteName);
			if (mSprite == null) return;
			
			mOuterUV.Set(mSprite.x, mSprite.y, mSprite.width, mSprite.height);
			mInnerUV.Set(mSprite.x + mSprite.borderLeft, mSprite.y + mSprite.borderTop,
			             mSprite.width - mSprite.borderLeft - mSprite.borderRight, mSprite.height - mSprite.borderBottom - mSprite.borderTop);
			
			mOuterUV = NGUIMath.ConvertToTexCoords(mOuterUV, tex.width, tex.height);
			mInnerUV = NGUIMath.ConvertToTexCoords(mInnerUV, tex.width, tex.height);
		}
		
		if (!mSprite.hasBorder)
		{
			// Borderless sprites go through the base SimpleFill, without the progress clipping
			// done below.
			int firstVert = verts.size;
			SimpleFill(verts, uvs, cols);
			// uvs2 gets one saturation entry for each added vertex.
			for (int i = firstVert; i < verts.size; i++)
			{
				uvs2.Add(new Vector2(finalSaturation, 0f));
			}
			return;
		}
		
		Vector4 dr = drawingDimensions;
		Vector4 br = border * atlas.pixelSize;
		
		// mTempPos holds the four slice edges. Entries 0 and 3 are the outer drawing rectangle,
		// and entries 1 and 2 are inset by the border scaled by the atlas pixel size. For example,
		// a drawing x range of 0 to 200 with left and right borders of 10 gives x edges 0, 10, 190
		// and 200.
		mTempPos[0].x = dr.x;
		mTempPos[0].y = dr.y;
		mTempPos[3].x = dr.z;
		mTempPos[3].y = dr.w;
		
		mTempPos[1].x = mTempPos[0].x + br.x;
		mTempPos[1].y = mTempPos[0].y + br.y;
		
		mTempPos[2].x = mTempPos[3].x - br.z;
		mTempPos[2].y = mTempPos[3].y - br.w;
		
		// Ignore the pixel offset -- it's already taken into account
		mTempUVs[0] = new Vector2(mOuterUV.xMin, mOuterUV.yMin);
		mTempUVs[1] = new Vector2(mInnerUV.xMin, mInnerUV.yMin);
		mTempUVs[2] = new Vector2(mInnerUV.xMax, mInnerUV.yMax);
		mTempUVs[3] = new Vector2(mOuterUV.xMax, mOuterUV.yMax);
		
		Color32 col32 = finalColor;
		
		// The fill range always comes from the horizontal extent dr.x to dr.z, in the vertical
		// branch as well.
		float range1W = dr.x;
		float range2W = dr.z;
		float range1Value = isInverted ? 1f - currValue : currValue;
		
		if (!isVertical)
		{
			for (int x = 0; x < 3; ++x)
			{
				int x2 = x + 1;
				
				for (int y = 0; y < 3; ++y)
				{
					// When fillCenter is off, the centre cell (1,1) is skipped, which leaves a
					// hollow frame.
					if (!fillCenter && x == 1 && y == 1) continue;
					int y2 = y + 1;
					
					// Fill window: in normal mode it spans from the left edge to left + width ×
					// value. In inverted mode it spans from left + width × (1 − value) to the
					// right edge. With edges 0 to 200 and value 0.25, normal mode gives 0 to 50
					// and inverted mode gives 150 to 200.
					float newX1 = isInverted ? range1W + (range2W - range1W) * range1Value : range1W;
					float newX2 = isInverted ? range2W : range1W + (range2W - range1W) * range1Value;
					
					//Quad not visible, continue
					if (mTempPos[x].x > newX2) continue;
					if (mTempPos[x2].x < newX1) continue;

					// Quads that are partly inside are clipped to the window. With a window of 0
					// to 50, the middle column 10 to 190 becomes 10 to 50, and the right column
					// 190 to 200 was already skipped above.
					float quadX1 = Mathf.Max(mTempPos[x].x, newX1);
					float quadX2 = Mathf.Min(mTempPos[x2].x, newX2);
					
					verts.Add(new Vector3(quadX2, mTempPos[y].y, 0f));
					verts.Add(new Vector3(quadX2, mTempPos[y2].y, 0f));
					verts.Add(new Vector3(quadX1, mTempPos[y2].y, 0f));
					verts.Add(new Vector3(quadX1, mTempPos[y].y, 0f));
					
					// UVs are interpolated linearly across the slice by the clipped fraction.
					// Clipping the column 10 to 190 at 50 moves 40/180 of the way from that
					// column's starting UV to its ending UV.
					float tempUVx1 = mTempUVs[x].x + (mTempUVs[x2].x - mTempUVs[x].x) * ((quadX1 - mTempPos[x].x) / (mTempPos[x2].x - mTempPos[x].x));
					float tempUVx2 = mTempUVs[x].x + (mTempUVs[x2].x - mTempUVs[x].x) * ((quadX2 - mTempPos[x].x) / (mTempPos[x2].x - mTempPos[x].x));
					
					uvs.Add(new Vector2(tempUVx2, mTempUVs[y].y));
					uvs.Add(new Vector2(tempUVx2, mTempUVs[y2].y));
					uvs.Add(new Vector2(tempUVx1, mTempUVs[y2].y));
					uvs.Add(new Vector2(tempUVx1, mTempUVs[y].y));
					
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					
					// Each emitted quad adds four vertices, four UVs, four saturation entries and
					// four colours, so the four lists stay the same length.
					cols.Add(col32);
					cols.Add(col32);
					cols.Add(col32);
					cols.Add(col32);

				}
			}
		}
		else
		{
			// Vertical mode keeps full column widths and clips rows instead, testing row edges
			// against the negated horizontal window (-newX2 to -newX1). mTempPos.Length − 1 is 3,
			// so the grid is the same 3x3.
			for (int x = 0; x < mTempPos.Length - 1; ++x)
			{
				int x2 = x + 1;
				
				for (int y = 0; y < mTempPos.Length - 1; ++y)
				{
					if (!fillCenter && x == 1 && y == 1) continue;
					int y2 = y + 1;
					
					float newX1 = isInverted ? range1W + (range2W - range1W) * range1Value : range1W;
					float newX2 = isInverted ? range2W : range1W + (range2W - range1W) * range1Value;
					
					//Quad not visible, continue
					if (mTempPos[y].y < -newX2) continue;
					if (mTempPos[y2].y > -newX1) continue;

					float quadY1 = Mathf.Min(mTempPos[y].y, -newX1);
					float quadY2 = Mathf.Max(mTempPos[y2].y, -newX2);

					verts.Add(new Vector3(mTempPos[x].x, quadY2, 0f));
					verts.Add(new Vector3(mTempPos[x2].x, quadY2, 0f));
					verts.Add(new Vector3(mTempPos[x2].x, quadY1, 0f));
					verts.Add(new Vector3(mTempPos[x].x, quadY1, 0f));
					
					// The same UV interpolation as the horizontal case, applied along y to the
					// clipped row edges.
					float tempUVy1 = mTempUVs[y].y + (mTempUVs[y2].y - mTempUVs[y].y) * ((quadY1 - mTempPos[y].y) / (mTempPos[y2].y - mTempPos[y].y));
					float tempUVy2 = mTempUVs[y].y + (mTempUVs[y2].y - mTempUVs[y].y) * ((quadY2 - mTempPos[y].y) / (mTempPos[y2].y - mTempPos[y].y));
					
					uvs.Add(new Vector2(mTempUVs[x].x, tempUVy2));
					uvs.Add(new Vector2(mTempUVs[x2].x, tempUVy2));
					uvs.Add(new Vector2(mTempUVs[x2].x, tempUVy1));
					uvs.Add(new Vector2(mTempUVs[x].x, tempUVy1));
					
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					uvs2.Add(new Vector2(finalSaturation, 0f));
					
					cols.Add(col32);
					cols.Add(col32);
					cols.Add(col32);
					cols.Add(col32);
				}
			}
		}
	}
}
