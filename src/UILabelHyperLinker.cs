/*
 * Makes chosen character ranges of a sibling UILabel clickable. Callers register ranges with
 * addRange, then set calculateNow, and the next Update rebuilds a list of boxes for each range.
 * The boxes are built in the label's local space from the glyph vertices NGUI prints for the
 * wrapped text. OnClick maps the UICamera hit point into the same space and runs the action of the
 * first block whose box contains it. The boxes only reflect the last recalculation, so text or
 * size changes need calculateNow set again.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UILabel))]
public class UILabelHyperLinker : MonoBehaviour
{
	public class Block
	{
		/// <summary>
		/// Indices into label.text as passed to addRange; clamped in place on each recalculation.
		/// </summary>
		public Range originalRange;
		public Action clickAction;
		/// <summary>
		/// Positions in the wrapped text found for originalRange; either end is -1 when no matching
		/// position exists.
		/// </summary>
		public Range wrappedRange;
		public List<Bounds> boundsList = new List<Bounds>();
	}

	public class Range
	{
		public int startIndex { get; private set; }
		public int endIndex { get; private set; }
		public Range(int startIndex, int endIndex)
		{
			this.startIndex = startIndex;
			this.endIndex = endIndex;
		}
		/// <summary>
		/// Clamps both ends into 0..length and keeps endIndex at least startIndex. With length 20,
		/// (10, 5) becomes (10, 10) and (3, 50) becomes (3, 20).
		/// </summary>
		public void validateRange(int length)
		{
			startIndex = Mathf.Clamp(startIndex, 0, length);
			endIndex = Mathf.Clamp(endIndex, startIndex, length);
		}
	}

	public bool calculateNow;
	/// <summary>
	/// Multiplies each glyph box's half-size, so (4, 5, 0) becomes (10, 10, 0) and taps just beside
	/// a glyph still count.
	/// </summary>
	public Vector3 extentScaler = new Vector3(2.5f, 2f, 1f);
	protected BetterList<Vector3> verts = new BetterList<Vector3>();
	protected BetterList<Vector2> uvs = new BetterList<Vector2>();
	protected BetterList<Color32> colors = new BetterList<Color32>();
	protected BetterList<int> indices = new BetterList<int>();
	protected List<Block> blocks = new List<Block>();
	public UILabel label { get; private set; }
	public void addRange(int startIndex, int endIndex, Action clickAction)
	{
		blocks.Add(new Block() { originalRange = new Range(startIndex, endIndex), clickAction = clickAction });
	}
	public void clearRanges()
	{
		blocks.Clear();
	}
	protected string processedText
	{
		get { return label.processedText; }
	}
	/// <summary>
	/// Linear search returning the first position holding value, or -1 if none does.
	/// </summary>
	protected static int getFirst(BetterList<int> list, int value)
	{
		for (int i = 0; i < list.size; i++)
		{
			if (list[i] == value) { return i; }
		}
		return -1;
	}

	protected static int getLast(BetterList<int> list, int value)
	{
		for (int i = list.size - 1; i > -1; i--)
		{
			if (list[i] == value) { return i; }
		}
		return -1;
	}
	void _recalculateBounds()
	{	//NGUIText.PrintExactCharacterPositions is not good UX for this.
		BetterList<int> newSymbolIndices = new BetterList<int>();
		string prevText = label.text;
		label.UpdateNGUIText(label.defaultFontSize, label.width, label.height);
		NGUIText.Update(false);
		string p;
		if (NGUIText.WrapText(label.text, out p, false, newSymbolIndices))
		{
			foreach (var block in this.blocks)
			{
				var range = block.originalRange;
				range.validateRange(prevText.Length);
				// The code treats newSymbolIndices as the original character index of each wrapped
				// position, so the first and last matches span the range after wrapping has
				// inserted characters.
				var startIndex = getFirst(newSymbolIndices, range.startIndex);
				var endIndex = getLast(newSymbolIndices, range.endIndex);
				block.wrappedRange = new Range(startIndex, endIndex);
				block.boundsList.Clear();
				verts.Clear();
				uvs.Clear();
				colors.Clear();
				indices.Clear();
				// Printed again for every block into the shared buffers, with indices read as the
				// character index of each vertex in ascending order.
				NGUIText.Print(p, verts, uvs, colors, indices, null);
				label.ApplyOffset(verts, 0);

				int j = 0;
				for (int i = startIndex; i < endIndex + 1; i++)
				{
					Bounds bounds = default(Bounds);
					// j only moves forward, so each character's vertices are collected in one
					// pass; j restarts at 0 for each block.
					for (; indices.size > j && indices[j] < i; j++) { }
					if (indices.size > j && indices[j] == i)
					{
						bounds = new Bounds(verts[j++], Vector3.zero);
					}

					while (indices.size > j && indices[j] == i)
					{
						bounds.Encapsulate(verts[j++]);
					}
					// A character with no vertices keeps zero extents and gets no box, and so does
					// a -1 start when no match was found.
					bounds.extents = Vector3.Scale(bounds.extents, extentScaler);
					if (bounds.extents != Vector3.zero)
					{
						block.boundsList.Add(bounds);
					}
				}
			}
		}
	}
	void OnClick()
	{
		var clickPoint = UICamera.lastHit.point;
		// Bounds were built in this transform's local space, so the hit point is converted before
		// testing.
		var localPoint = this.transform.InverseTransformPoint(clickPoint);
		foreach (var block in blocks)
		{
			foreach (var bounds in block.boundsList)
			{
				if (bounds.Contains(localPoint))
				{
					if (block.clickAction != null)
					{
						block.clickAction();
					}
					// Stops at the first containing box, so where ranges overlap, the earliest
					// added block wins.
					return;
				}
			}
		}
	}
	void Awake()
	{
		this.label = this.GetComponent<UILabel>();
		if (this.label == null)
		{
			this.label = this.gameObject.AddComponent<UILabel>();
		}
		// UICamera delivers OnClick through a collider hit, and autoResizeBoxCollider keeps the
		// box sized to the label.
		var coll = this.collider as BoxCollider;
		if (coll == null)
		{
			coll = this.gameObject.AddComponent<BoxCollider>();
		}
		this.label.autoResizeBoxCollider = true;
	}
	void Update()
	{
		// One-shot request flag, cleared after a single recalculation.
		if (this.calculateNow)
		{
			this._recalculateBounds();
			this.calculateNow = false;
		}
	}
}
