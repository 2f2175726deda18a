using System;
using UnityEngine;
///
/// A helper script to make it easy to create characters with their heads in circles
/// for use on score screens, leader boards, etc
///

public class UICharacterAvatar : UISprite
{
	Material mMaterial;
	
	[HideInInspector][SerializeField] public int mRadius = 55;

	int mLastRadius = Int32.MinValue;
	
	/// <summary>
	/// Builds a private copy of the atlas material with the radial shader, so the circle clip
	/// doesn't alter other sprites sharing the atlas.
	/// </summary>
	public override Material material
	{
		get
		{
			if (base.material != null)
			{
				if (mMaterial == null)
				{
					mMaterial = new Material(base.material);
					mMaterial.shader = Shader.Find("Unlit/Transparent Colored Radial");
				}
			}
			else if (mMaterial != null)
			{
				// Destroys the copy but keeps the reference, so the destroyed material is still
				// returned.
				GameObject.Destroy(mMaterial);
			}
			
			return mMaterial;
		}
	}
	
	public void SetMaterialProperties() 
	{
		if (material == null)
			return;

		UISpriteData sprite = GetAtlasSprite ();
		if (sprite == null)
			return;
		
		Rect rect = new Rect(sprite.x, sprite.y, sprite.width, sprite.height);
		// Negative radii become 0.
		mRadius = Mathf.Clamp(mRadius, 0, Int32.MaxValue);
		
		// texture should be square, so this should be OK...
		if (mMaterial.mainTexture != base.material.mainTexture)
			mMaterial.mainTexture = base.material.mainTexture;
		
		mMaterial.SetFloat ("_scaleX", mMaterial.mainTexture.width);
		mMaterial.SetFloat ("_scaleY", mMaterial.mainTexture.height);
		
		mMaterial.SetFloat ("_centerX", rect.center.x ); 
		mMaterial.SetFloat ("_centerY", rect.center.y );
		// Radius is in atlas pixels; with pixelSize 0.5, a radius of 55 gives 110.
		mMaterial.SetFloat ("_radius", mRadius / atlas.pixelSize);
	}

	protected override void OnUpdate () 
	{
		base.OnUpdate();
		// Shader values are only refreshed when the sprite reports a change.
		if (mChanged)
		{
			SetMaterialProperties();
		}
	}
}
