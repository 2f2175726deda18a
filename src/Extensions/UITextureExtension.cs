/*
 * Assigns a texture loaded through ResourcesEx to a UITexture, and creates an unlit material only
 * when the UITexture has none.
 */
using UnityEngine;

namespace Extensions
{
	public static class UITextureExtension
	{
		public static void setImage( this UITexture texture, string path )
		{
			if ( texture.material == null )
			{
				texture.material = new Material( Shader.Find( "Unlit/Texture" ) );
			}
			// An existing material keeps its shader and only its main texture changes. A loaded
			// asset that is not a Texture is assigned as null.
			texture.material.mainTexture = ResourcesEx.Load( path ) as Texture;
		}

		public static void setImageTransparent( this UITexture texture, string path )
		{
			if ( texture.material == null )
			{
				texture.material = new Material( Shader.Find( "Unlit/Transparent Colored" ) );
			}
			texture.material.mainTexture = ResourcesEx.Load( path ) as Texture;
		}
	}
}
