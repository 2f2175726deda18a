using System.Collections;
using UnityEngine;

/// <summary>
/// Takes a picture of the screen at the end of a frame; when asked to share it, hands it to the
/// Facebook world sharing, which uploads its bytes. Finished tells when the picture is taken.
/// </summary>
public class ScreenshotManager : MonoBehaviour
{
	public bool Finished { get; private set; }

	public IEnumerator MakeSshotAngGetBytes(bool share)
	{
		Finished = false;

		// The screen is complete only once the frame has been drawn.
		yield return new WaitForEndOfFrame();

		Texture2D snap = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		snap.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		snap.Apply();

		if (share)
			Social.FBOpenGraph.Instance.ShareWorldImage(snap);

		Finished = true;
	}
}
