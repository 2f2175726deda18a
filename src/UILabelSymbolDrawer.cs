/*
 * Shows the symbols embedded in a UILabel's text as separate UISprite children. When calculateNow
 * is set, the next Update wraps and prints the label text and collects each symbol's quad. It then
 * assigns one pooled sprite per symbol, growing the pool as needed and hiding leftovers. Sprites
 * are reused across calls rather than destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UILabel))]
public class UILabelSymbolDrawer : UIForm
{
	public bool calculateNow;
	[SerializeField]
	protected List<UISprite> sprites = new List<UISprite>();
	protected BetterList<Vector3> verts = new BetterList<Vector3>();
	protected BetterList<Vector2> uvs = new BetterList<Vector2>();
	protected BetterList<Color32> colors = new BetterList<Color32>();
	protected BetterList<BMSymbolVertices> symbols = new BetterList<BMSymbolVertices>();
	public UILabel label { get; private set; }
	protected string processedText
	{
		get { return label.processedText; }
	}
	/// <summary>
	/// Returns the first position holding value, or -1 when it is absent.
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
	UISprite _createSprite()
	{
		// Adds a child sprite with no atlas and an empty name; _processText fills both in before
		// the sprite is shown.
		var newSprite = NGUITools.AddSprite(this.gameObject, null, string.Empty);
		sprites.Add(newSprite);
		return newSprite;
	}
	void _processText()
	{	//NGUIText.PrintExactCharacterPositions is not good UX for this.
		BetterList<int> newSymbolIndices = new BetterList<int>();
		string prevText = label.text;
		label.ProcessText();
		NGUIText.Update(false);
		string p;
		bool reTraverseTree = false;
		if (NGUIText.WrapText(label.text, out p, false, newSymbolIndices))
		{
			verts.Clear();
			uvs.Clear();
			colors.Clear();
			symbols.Clear();
			// Font settings are refreshed after wrapping and before Print, which fills symbols
			// with the vertex indices of each symbol quad.
			label.UpdateNGUIText(label.defaultFontSize, label.width, label.height);
			NGUIText.Print(p, verts, uvs, colors, null, symbols);
			label.ApplyOffset(verts, 0);

			// New sprites change the child hierarchy, so traverseTree runs once after the whole
			// pass rather than per sprite.
			while (sprites.Count < this.symbols.size)
			{
				this._createSprite();
				reTraverseTree = true;
			}
			int j = 0;
			for (; j < this.symbols.size; j++)
			{
				var sprite = this.sprites[j];
				var symbolVert = this.symbols[j];
				sprite.gameObject.SetActive(true);
				sprite.atlas = symbolVert.symbol.atlas;
				sprite.spriteName = symbolVert.symbol.spriteName;
				sprite.MakePixelPerfect();
				var v0 = verts[symbolVert.v[0]];
				var v1 = verts[symbolVert.v[1]];
				var v2 = verts[symbolVert.v[2]];
				var v3 = verts[symbolVert.v[3]];
				// Centre of the quad plus the symbol's offset; corners (0,0), (10,0), (10,10) and
				// (0,10) give (5,5).
				sprite.transform.localPosition = (v0 + v1 + v2 + v3) / 4 + symbolVert.symbol.positionOffset;
				sprite.color = symbolVert.symbol.color;
			}
			// j continues from the symbol count, so only surplus sprites are hidden.
			for (; j < sprites.Count; j++)
			{
				sprites[j].gameObject.SetActive(false);
			}
		}
		if (reTraverseTree)
		{
			this.traverseTree();
		}
	}
	void Awake()
	{
		this.label = this.GetComponent<UILabel>();
		if (this.label == null)
		{
			this.label = this.gameObject.AddComponent<UILabel>();
		}

	}
	void Update()
	{
		if (this.calculateNow)
		{
			this._processText();
			this.calculateNow = false;
		}
	}
}
