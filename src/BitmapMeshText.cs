/*
 * Renders Text as a mesh of textured quads laid out from a BitmapFont, and runs in the editor as
 * well as in play mode. Update rebuilds the mesh through ApplyChanges when Text or Anchor differ
 * from the last built values, and reapplies the shader colours when they change. GenerateLineMesh
 * places glyphs line by line, using the block size and anchor offset taken from normalizedSize and
 * offset. Format repeatedly sets Text and rebuilds to wrap words within screen margins.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
[ExecuteInEditMode]
public class BitmapMeshText : MonoBehaviour {

    /// <summary>
    /// Shader property names written by ApplyColorChanges.
    /// </summary>
    private const string ColorProperty = "_Color";
    private const string ShadowColorProperty = "_ShadowColor";

    public BitmapFont Font;

    public string Text;
    /// <summary>
    /// Text and anchor as of the last build. Update compares them with the public fields to decide
    /// whether to rebuild.
    /// </summary>
    private string renderedText;
    public TextAnchor Anchor;

    private TextAnchor lastAnchor;

    /// <summary>
    /// The most recently generated mesh, released here. Play mode uses Destroy, while edit mode
    /// needs DestroyImmediate.
    /// </summary>
    private Mesh m_meshToDestroy;

    void OnDestroy() {
        if (Application.isPlaying) {
            Destroy(m_meshToDestroy);
        }
        else {
            DestroyImmediate(m_meshToDestroy);
        }
    }

    public Vector3 normalizedSize {
        get {
            // Width and height of the whole text block, measured over its split lines at
            // m_renderSize.
            return Font.CalculateSize(BitmapFont.SplitIntoLines(Text), new Vector2(m_renderSize.x, m_renderSize.y));
        }
    }

    /// <summary>
    /// Shifts the layout origin so that the anchor point sits at local zero. Lower anchors move up
    /// by the full height and middle ones by half. Right anchors move left by the full width and
    /// centre ones by half. Upper and left anchors stay at 0. For example, a size of (4, 2) with
    /// MiddleCenter gives (-2, 1, 0).
    /// </summary>
    public Vector3 offset {
        get {
            Vector3 ret = new Vector3();

            #region up lettering
            if (Anchor == TextAnchor.LowerCenter || Anchor == TextAnchor.LowerLeft || Anchor == TextAnchor.LowerRight) {
                ret.y = this.normalizedSize.y;
            }
            if (Anchor == TextAnchor.MiddleCenter || Anchor == TextAnchor.MiddleLeft || Anchor == TextAnchor.MiddleRight) {
                ret.y = this.normalizedSize.y / 2f;
            }
            #endregion
            #region right lettering
            if (Anchor == TextAnchor.LowerRight || Anchor == TextAnchor.MiddleRight || Anchor == TextAnchor.UpperRight) {
                ret.x = -this.normalizedSize.x;
            }
            if (Anchor == TextAnchor.LowerCenter || Anchor == TextAnchor.MiddleCenter || Anchor == TextAnchor.UpperCenter) {
                ret.x = -this.normalizedSize.x / 2f;
            }
            #endregion

            return ret;
        }
    }

    public Bounds bounds {
        get {
            Vector3 size = this.normalizedSize;
            // Text extends right and down from offset, so the centre is offset plus half the width
            // and minus half the height. For example, a size of (4, 2) with UpperLeft gives a
            // centre of (2, -1) before localScale and localPosition map it into the parent's
            // space.
            return new Bounds(
                Vector3.Scale(
                    this.offset +
                    (Vector3.Scale(size, Vector3.right + Vector3.down) / 2f),
                    this.transform.localScale
                ) + this.transform.localPosition,
                Vector3.Scale(size, this.transform.localScale)
            );
        }
    }

    public Color Color = Color.white;
    private Color _currColor = Color.white;

    public Color ShadowColor = Color.black;
    private Color _currShadowColor = Color.black;


    [SerializeField]
    public int _renderQueue = 10000;

    /// <summary>
    /// In play mode this writes to renderer.material, a per-renderer copy, so that other objects
    /// sharing the material keep their colours. In the editor it writes to sharedMaterial instead.
    /// The _curr fields are updated so that Update stops reapplying.
    /// </summary>
    private void ApplyColorChanges() {
        if (Application.isPlaying) {
            this.renderer.material.SetColor(ColorProperty, this.Color);
        }
        else {
            this.renderer.sharedMaterial.SetColor(ColorProperty, this.Color);
        }
        _currColor = Color;

        if (Application.isPlaying) {
            this.renderer.material.SetColor(ShadowColorProperty, this.ShadowColor);
        }
        else {
            this.renderer.sharedMaterial.SetColor(ShadowColorProperty, this.ShadowColor);
        }
        _currShadowColor = ShadowColor;
    }

    /// <summary>
    /// Decomposes characters to FormD, drops the non-spacing marks, then recomposes. For example,
    /// "é" splits into "e" plus a combining accent, and only "e" is kept.
    /// </summary>
    private static String RemoveDiacritics(String text) {
        var normalizedString = text.Normalize(NormalizationForm.FormD);
        var stringBuilder = new StringBuilder();

        foreach (var c in normalizedString) {
            var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
            if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark) {
                stringBuilder.Append(c);
            }
        }

        return (stringBuilder.ToString().Normalize(NormalizationForm.FormC));
    }

    /// <summary>
    /// Rebuilds the mesh and materials from Text. When the font asks for it, Text itself is
    /// rewritten first, and renderedText records the rewritten value, so Update does not rebuild
    /// again on the next frame.
    /// </summary>
    public void ApplyChanges() {
        Vector3 i_renderSize = m_renderSize;
        Vector2 worldSize = new Vector2(i_renderSize.x,
                                        i_renderSize.y
                                        );
        Vector3 position = new Vector3(0f, 0f, 0f);

        if (Font.RemoveDiacritics) {
            this.Text = RemoveDiacritics(this.Text);
        }
        if (Font.Capitalize) {
            this.Text = this.Text.ToUpper();
        }

        List<string> lines = BitmapFont.SplitIntoLines(this.Text);
        // offset and normalizedSize read Text, so they reflect the transformed string.
        Mesh mesh = GenerateLineMesh(offset, normalizedSize.x, lines, i_renderSize);

        MeshFilter mf = GetComponent<MeshFilter>();

        // The previous mesh is released before it is replaced, so each rebuild leaves only one
        // mesh alive.
        if (mf.sharedMesh != null) {
            if (Application.isPlaying) {
                Destroy(mf.sharedMesh);
            }
            else {
                DestroyImmediate(mf.sharedMesh);
            }
        }

        mf.mesh = mesh;

        // GenerateLineMesh always sets one submesh, so only the material for page 0 is used.
        Material[] materials = new Material[mesh.subMeshCount];
        for (int i = 0; i < mesh.subMeshCount; i++) {
            materials[i] = Font.GetPageMaterial(i);
            materials[i].renderQueue = _renderQueue;
        }
        this.renderer.materials = materials;


        this.renderedText = this.Text;
        this.lastAnchor = this.Anchor;

        this.ApplyColorChanges();
    }

    /// <summary>
    /// Word-wraps Text when its rendered extent on screen, through ToScreenSpace, reaches into the
    /// left or right tenth of the screen width, then greedily refills lines word by word, rebuilding
    /// the mesh for each candidate line.
    /// </summary>
    public void Format(Camera camera) {
        if (camera == null) {
            return;
        }
        this.ApplyChanges();

        Rect screenRect = ToScreenSpace(this.renderer.bounds, camera);
        // Margin test: the text fits if its left edge is at or beyond a tenth of the screen width
        // and its right edge is within nine tenths. For example, on a 1000-pixel screen it fits
        // when x is at least 100 and xMax is at most 900.
        if (screenRect.x < Screen.width / 10f || screenRect.xMax > Screen.width * 9f / 10f) {
            // Words are split on single spaces, and each candidate line rebuilds the mesh so that
            // its real width can be measured.
            string[] words = this.Text.Split(' ');
            this.Text = string.Empty;

            string strCurrLine = words[0];
            List<string> newText = new List<string>(words.Length);
            // 1st word must go any way (so as not to break while)
            // so start from second word
            for (int i = 1; i < words.Length; i++) {
                this.Text = string.Format("{0} {1}", strCurrLine, words[i]);
                this.ApplyChanges();

                screenRect = ToScreenSpace(this.renderer.bounds, camera);
                // If adding the word overflows the margins, the current line is closed and the
                // word starts a new line. A single word that is too wide still stands alone on its
                // line.
                if (screenRect.x < Screen.width / 10f || screenRect.xMax > Screen.width * 9f / 10f) {
                    newText.Add(strCurrLine);
                    strCurrLine = words[i];
                }
                else {
                    strCurrLine = this.Text;
                }
            }
            // add last line
            newText.Add(strCurrLine);

            // The lines are joined with newlines. The result is not built here; Update rebuilds it
            // on a later frame because Text now differs from renderedText.
            this.Text = string.Empty;
            for (int j = 0; j < newText.Count; ++j) {
                this.Text += string.Format("{0}{1}",
                                           j == 0 ? string.Empty : "\n",
                                           newText[j]
                                            );
            }
        }
    }

    /// <summary>
    /// Projects the bottom-left and top-right corners at the bounds' centre depth. Format reads
    /// only the rect's x and xMax.
    /// </summary>
    private static Rect ToScreenSpace(Bounds bounds, Camera camera) {
        Vector3 min = camera.WorldToScreenPoint(new Vector3(bounds.min.x,
                                                            bounds.min.y,
                                                            bounds.center.z));
        Vector3 max = camera.WorldToScreenPoint(new Vector3(bounds.max.x,
                                                            bounds.max.y,
                                                            bounds.center.z));
        return new Rect(min.x, Screen.height - min.y, max.x - min.x, min.y - max.y);
    }

    void Awake() {
        // Builds the mesh as soon as the component awakes, if a font is set.
        Update();
    }

    void OnEnable() {
        this.ApplyChanges();
    }

    void Update() {

        // Without a font nothing can be measured, so both rebuild and recolouring wait until one
        // is assigned.
        if (Font == null) {
            return;
        }

        if (renderedText != Text || lastAnchor != Anchor) {
            ApplyChanges();
        }
        if (_currColor != Color || _currShadowColor != ShadowColor) {
            this.ApplyColorChanges();
        }
    }

    /// <summary>
    /// Corners of a unit quad in the order bottom-left, top-left, top-right, bottom-right. quadUvs
    /// uses the same order, and quadTriangles joins them as 0-1-2 and 2-3-0.
    /// </summary>
    private Vector3[] quadVerts = new Vector3[] {
            new Vector3 (0f, 0f),
            new Vector3 (0f, 1f),
            new Vector3 (1f, 1f),
            new Vector3 (1f, 0f)
        };

    private Vector2[] quadUvs = new Vector2[] {
            new Vector2 (0f, 0f),
            new Vector2 (0f, 1f),
            new Vector2 (1f, 1f),
            new Vector2 (1f, 0f)
        };

    private int[] quadTriangles = new int[] {
            0, 1, 2, 2, 3, 0
        };

    /// <summary>
    /// Nothing in this class changes this value, so layout uses one unit per Font.Size and one unit
    /// of line height.
    /// </summary>
    private Vector3 m_renderSize = Vector3.one;

    /// <summary>
    /// Reused buffers, cleared on each build to avoid allocating new lists.
    /// </summary>
    private List<int> localVar_triangles = new List<int>();
    private List<Vector3> localVar_vertices = new List<Vector3>();
    private List<Vector2> localVar_uvs = new List<Vector2>();
    private List<Vector2> localVar_uv2 = new List<Vector2>();

    /// <summary>
    /// Builds one quad per character. Each line is placed by Anchor inside the block width: centred
    /// lines start at (width minus line width) / 2, right-aligned lines at width minus line width,
    /// and others at the left edge. Glyph sizes and offsets are scaled by renderSize / Font.Size.
    /// uv2 holds each corner's position without the pen position p.
    /// </summary>
    private Mesh GenerateLineMesh(Vector3 position, float width, List<string> lines, Vector3 renderSize) {

        // pre alloc
        localVar_triangles.Clear();
        localVar_vertices.Clear();
        localVar_uvs.Clear();
        localVar_uv2.Clear();

        Vector3 p = position;
        Vector3 scale = renderSize / Font.Size;

        // generate verticies, uv, and triangles
        int numLines = 0;
        foreach (string line in lines) {
            ++numLines;
            if (Anchor == TextAnchor.LowerCenter || Anchor == TextAnchor.MiddleCenter || Anchor == TextAnchor.UpperCenter) {
                float lineWidth = Font.CalculateSize(line, renderSize).x;
                p.x = position.x + ((width - lineWidth) / 2f);
            }
            else if (Anchor == TextAnchor.LowerRight || Anchor == TextAnchor.MiddleRight || Anchor == TextAnchor.UpperRight) {
                float lineWidth = Font.CalculateSize(line, renderSize).x;
                p.x = position.x + (width - lineWidth);
            }
            else {
                p.x = position.x;
            }
            for (int c = 0; c < line.Length; ++c) {
                char charCode = line[c];

                BitmapChar bitmapChar = Font.GetBitmapChar(charCode);

                // Base vertex index for this glyph, so that its triangle indices point at its own
                // four vertices.
                int i = localVar_vertices.Count;

                // uvs
                Rect rect = this.Font.GetUVRect(bitmapChar);
                Vector2 size = new Vector2(rect.width, rect.height), offsetS = new Vector2(rect.x, rect.y);
                for (int j = 0; j < this.quadUvs.Length; j++) {
                    this.localVar_uvs.Add(Vector2.Scale(quadUvs[j], size) + offsetS);
                }

                // verts
                Vector3 charSize = Vector2.Scale(bitmapChar.Size, scale);
                Vector3 charOffset = Vector2.Scale(bitmapChar.Offset, scale);

                // We need to move, characters downwards since the verts are renderered from bottom of char
                charOffset.y = (renderSize.y) - (charOffset.y + charSize.y) - (renderSize.y * numLines);

                // append the verts as specified by the BitmapChar struct
                for (int j = 0; j < this.quadVerts.Length; j++) {
                    Vector3 pos = Vector3.Scale(this.quadVerts[j], charSize) + p + charOffset;
                    localVar_vertices.Add(pos);

                    Vector3 pos2 = Vector3.Scale(this.quadVerts[j], charSize) + charOffset;
                    localVar_uv2.Add(new Vector2(pos2.x, pos2.y));
                }

                // append the square tris
                for (int j = 0; j < this.quadTriangles.Length; j++) {
                    this.localVar_triangles.Add(quadTriangles[j] + i);
                }

                float kern = 0f;
                // Kerning is looked up only against the next character, so the last character in a
                // line advances by XAdvance alone.
                if (c < line.Length - 1) {
                    kern = Font.GetKerning(charCode, line[c + 1]);
                }

                p.x += (bitmapChar.XAdvance + kern) * scale.x;
            }
        }

        Mesh mesh = new Mesh();
        mesh.name = gameObject.name;
        mesh.vertices = localVar_vertices.ToArray();
        mesh.uv = localVar_uvs.ToArray();
        mesh.uv2 = localVar_uv2.ToArray();
        mesh.subMeshCount = 1;
        mesh.SetTriangles(localVar_triangles.ToArray(), 0);

        // Remembered so that OnDestroy can release this mesh.
        m_meshToDestroy = mesh;

        return mesh;
    }
}
