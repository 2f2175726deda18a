/*
 * Draws the material's main texture as a screen-space quad after the camera renders. Awake
 * allocates the mesh and its arrays once. OnPostRender sets up a pixel matrix, and DrawMesh then
 * refills the four vertices, UVs and colours, uploads them and draws at once.
 */
using UnityEngine;

public class GraphicsTest : MonoBehaviour {

	public Material mTexMaterial;

	protected Mesh mMesh;
	protected Vector3[] mVertexs;
	protected Vector3[] mNormals;
	protected Vector2[] mUVCoords;
	protected Color[] mColors;
	protected int[] mTriIndices;
	
	// Use this for initialization
	void Awake () {

		mMesh = new Mesh();
		
		mVertexs = new Vector3[4];
		mNormals = new Vector3[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
		mUVCoords = new Vector2[4];
		mColors = new Color[] { Color.white, Color.white, Color.white, Color.white };
		// Two triangles (0,1,3) and (1,2,3) with the same winding cover the whole quad.
		mTriIndices = new int[] { 0, 1, 3, 1, 2, 3 };
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        
	}
    void OnPostRender()
    {
        if (mTexMaterial == null)
            return;

        GL.PushMatrix();

        // One unit is one pixel here. Because bottom is Screen.height and top is 0, the origin is
        // the top-left corner and y grows downward.
        GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);

        Texture theTexture = mTexMaterial.GetTexture("_MainTex");
		Rect aDstRect = new Rect(0, 0, theTexture.width, theTexture.height);
		// The full 0..1 UV range shows the whole texture at its native pixel size.
		Rect aSrcRect = new Rect(0, 0, 1, 1);

		DrawMesh(aDstRect, theTexture, aSrcRect, Color.white);

		GL.PopMatrix();
    }
    
    private void DrawMesh(Rect theDstRect, Texture theTexture, Rect theSrcRect, Color theColor)
    {		
		mVertexs[0] = new Vector3(theDstRect.xMin, theDstRect.yMin, 10);
		mVertexs[1] = new Vector3(theDstRect.xMax, theDstRect.yMin, 10);
		mVertexs[2] = new Vector3(theDstRect.xMax, theDstRect.yMax, 10);
		mVertexs[3] = new Vector3(theDstRect.xMin, theDstRect.yMax, 10);
			
		// V is flipped against the vertices: the top edge (yMin on screen, since y grows downward)
		// takes yMax. This keeps the image upright.
		mUVCoords[0] = new Vector2(theSrcRect.xMin, theSrcRect.yMax);
		mUVCoords[1] = new Vector2(theSrcRect.xMax, theSrcRect.yMax);
		mUVCoords[2] = new Vector2(theSrcRect.xMax, theSrcRect.yMin);
		mUVCoords[3] = new Vector2(theSrcRect.xMin, theSrcRect.yMin);
						
		for (int i = 0; i < 4; i++) 
		{
			mColors[i] = theColor;
		}
		
		mMesh.Clear();
		
		mMesh.vertices = mVertexs;	
		mMesh.uv = mUVCoords;	
		mMesh.uv1 = mUVCoords;	
		mMesh.uv2 = mUVCoords;
		mMesh.colors = mColors;	
		mMesh.triangles = mTriIndices;
		mMesh.normals = mNormals;
		mMesh.RecalculateBounds();
		
		// DrawMeshNow draws with the pass that is currently set, so SetPass must come first.
		mTexMaterial.SetPass(0);
		// This position moves the quad 10 pixels right and 10 pixels down in the pixel space.
		Graphics.DrawMeshNow(mMesh, new Vector3(10, 10, 0), Quaternion.identity);
    }
}
