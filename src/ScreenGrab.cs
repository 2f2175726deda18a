/*
 * A MonoBehaviour that, on Start, shows a saved screenshot sprite from Resources on its
 * SpriteRenderer when one exists. Its GUI button renders the main camera into a temporary 768x1024
 * render texture and writes that image as a PNG into the project's resources folder. A later Start
 * can then load that PNG as the sprite.
 */
using UnityEngine;
using System.IO;

public class ScreenGrab : MonoBehaviour
{	
	public const string PATH_SS_RESOURCES = "arena_screens";
	private const string SSHOT_NAME = "sshot";
	private const string SSHOT_NAME_WITH_EXTENTSION = "sshot.png";
	/// <summary>
	/// This path is relative to the working directory and points at the Resources folder that
	/// PATH_SS_RESOURCES is loaded from.
	/// </summary>
	private const string PATH_TO_SSHOTS = "assets/resources/arena_screens";
	private const int GRAB_WIDTH = 768;
	private const int GRAB_HEIGHT = 1024;

	public static GameObject LoadMe()
	{
		return (GameObject)Instantiate(Resources.Load(PATH_SS_RESOURCES + "/" + "BackRenderer", typeof(GameObject)) as GameObject);
	}


	Sprite _backSprite;
	RenderTexture _renderTexture;
	private void Start()
	{
		 _backSprite = Resources.Load(PATH_SS_RESOURCES + "/" + SSHOT_NAME, typeof(Sprite)) as Sprite;

		if (_backSprite != null )
		{
			Debug.Log("Found sshot sprite, will use it");

			Debug.Log(_backSprite);

			GetComponent<SpriteRenderer>().sprite  = _backSprite;

		}


		_renderTexture =  new RenderTexture(GRAB_WIDTH,GRAB_HEIGHT,0,RenderTextureFormat.ARGB32);

	}
	
	private void Update() 
	{
	
	}
	
	void RenderBack()
	{

	}

	void OnGUI()
	{
		if (GUI.Button(new Rect(0, 0, 100, 100), "grab"))
		{
			Camera camera = Camera.main	;


			// The last argument requests 8 anti-aliasing samples.
			RenderTexture rt = RenderTexture.GetTemporary(ScreenGrab.GRAB_WIDTH,GRAB_HEIGHT,32,RenderTextureFormat.Default , RenderTextureReadWrite.Default, 8);

			camera.targetTexture = rt;

			// The active render texture is saved here and restored in finally, even if rendering
			// or writing throws.
			RenderTexture savedRenderTexture = RenderTexture.active;
			RenderTexture.active = rt;
			try
			{
			camera.Render();



			Texture2D saveTexture = new Texture2D(ScreenGrab.GRAB_WIDTH,GRAB_HEIGHT , TextureFormat.RGB24, false);
			// ReadPixels copies from RenderTexture.active, which is why rt was made active before
			// Render.
			saveTexture.ReadPixels(new Rect(0f, 0f, 768, 1024), 0, 0);
			saveTexture.Apply();


			byte[] result = saveTexture.EncodeToPNG();
			File.WriteAllBytes(PATH_TO_SSHOTS + "/" + SSHOT_NAME_WITH_EXTENTSION, result);
			}
			finally
			{
			
			RenderTexture.active = savedRenderTexture;
			
			camera.targetTexture = null;
			
			RenderTexture.ReleaseTemporary( rt);						
			}

		}
	}
}
