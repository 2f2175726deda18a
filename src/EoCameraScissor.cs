using UnityEngine;

public class EoCameraScissor : MonoBehaviour 
{
	private const float BOTTOM_MARGIN_ERROR_PIXELS = -4;
	private const float TOP_MARGIN_ERROR_PIXELS = 0;
	/// <summary>
	/// While this is true, OnPreRender always returns early and the viewport is never changed.
	/// </summary>
	private bool DISABLE_SCISSORS = true;

	private static Rect m_cameraClipRect = new Rect(0, 0, 1.0f, 1.0f);
	public static Rect clipRect { get { return m_cameraClipRect; } set { m_cameraClipRect = value; } }

	private void OnPreRender()
	{
		if (Application.platform == RuntimePlatform.WindowsEditor)
			return;
		if (DISABLE_SCISSORS)
			return;

		Vector2 abilityPanelSize = EoUIRoot.getWindowPixelSize<AbilityPanel>();
		Vector2 battleTopPanelSize = EoUIRoot.getWindowPixelSize<BattleTopPanel>();

		// The ability panel's height becomes the clip rect's y offset and the top panel's height
		// is taken off the height; the -4 shrinks the first by four pixels.
		float top = (abilityPanelSize.y + BOTTOM_MARGIN_ERROR_PIXELS) / Screen.height;
		float bottom = (battleTopPanelSize.y + TOP_MARGIN_ERROR_PIXELS) / Screen.height;
		float height = (1 - top - bottom);
		m_cameraClipRect = new Rect(0, top, 1.0f, height);

		SetScissorRect(camera, m_cameraClipRect);
	}

	/// <summary>
	/// r is in normalized viewport units. It is clamped to 0..1, then the camera's default
	/// projection is remapped so the full frustum renders inside r and is cut rather than squeezed.
	/// </summary>
	public static void SetScissorRect(Camera cam, Rect r)
	{
		if (r.x < 0)
		{
			r.width += r.x;
			r.x = 0; // clamp to 0
		}
		
		if (r.y < 0)
		{
			r.height += r.y;
			r.y = 0; // clamp to 0
		}
		
		r.width = Mathf.Min(1 - r.x, r.width);
		r.height = Mathf.Min(1 - r.y, r.height);
		
		// Set the rect value using the scissor rect. This will make 
		// the camera to stop rendering outside the scissor recsangle
		cam.rect = new Rect(0, 0, 1, 1);
		cam.ResetProjectionMatrix();
		Matrix4x4 origMatrix = cam.projectionMatrix;
		cam.rect = r;
		
		// Calculate the scissor transformation matrix.
		Matrix4x4 scaleMatrix = Matrix4x4.TRS(new Vector3(r.x, r.y, 0), 
		                                      Quaternion.identity, 
		                                      new Vector3(r.width, r.height, 1));
		
		// Scales clip space by 1/size: for a height of 0.5 the y scale is 2 and the offset is 1.
		Matrix4x4 scaleTranslateMatrix = Matrix4x4.TRS(new Vector3(1/r.width - 1, 
		                                           1/r.height - 1, 
		                                           0), 
		                               Quaternion.identity, 
		                               new Vector3(1/r.width, 
		                                           1/r.height, 1));
		
		// Moves the scaled image back by the rect's offset. A width or height of zero divides by
		// zero.
		Matrix4x4 cropMatrix = Matrix4x4.TRS(new Vector3(-r.x * 2 / r.width, 
		                                                 -r.y * 2 / r.height, 
		                                                 0),
		                                     Quaternion.identity, 
		                                     Vector3.one);
		
		var m = origMatrix;
		
		// Apply the calculated transformations to the camera's matrix.
		// If the camera was rendering to a render texture then the order of these transformations would 
		// be reversed, but this does not render to a texture hence the reversed order.
		cam.projectionMatrix = cropMatrix * scaleTranslateMatrix * m;
	}
}
