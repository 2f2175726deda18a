/*
 * Shows an avatar either as a sprite from the sprite widget's atlas or as a downloaded texture.
 * setAvatarFromUrlOrSprite treats its argument as a sprite name when the atlas has that sprite,
 * and otherwise passes it to SocialNetworkApi.LoadAvatar. The load callback swaps the visible
 * widget to the texture and, when _isRadial is set, pushes the radius values into the texture
 * material's shader.
 */
using Social;
using UnityEngine;

public class AvatarController : UIForm
{
	[SerializeField]
	private UITexture _textureAvatar;

	[SerializeField]
	private UISprite _spriteAvatar;

	[SerializeField]
	private bool _isRadial;

	[SerializeField]
	private float _radius;

	private void _setTextureRadius()
	{
		// The cast applies to _radius before doubling, so a radius of 12.7 gives 12 * 2 = 24
		// pixels, while the shader still receives 12.7 and 25.4.
		this._textureAvatar.width = (int)this._radius * 2;
		this._textureAvatar.height = (int)this._radius * 2;
		this._textureAvatar.material.SetFloat("_radius", this._radius);
		this._textureAvatar.material.SetFloat("_scaleX", this._radius * 2f);
		this._textureAvatar.material.SetFloat("_scaleY", this._radius * 2f);
		this._textureAvatar.material.SetFloat("_centerX", this._radius);
		this._textureAvatar.material.SetFloat("_centerY", this._radius);
	}

	private void _setSpriteRadius()
	{
		// Runs only when the sprite widget is a UICharacterAvatar; scale and centre then come from
		// the texture's own pixel size rather than the radius.
		UICharacterAvatar uICharacterAvatar = this._spriteAvatar as UICharacterAvatar;
		if (uICharacterAvatar != null)
		{
			this._textureAvatar.width = (int)this._radius * 2;
			this._textureAvatar.height = (int)this._radius * 2;
			this._textureAvatar.material.SetFloat("_radius", this._radius);
			this._textureAvatar.material.SetFloat("_scaleX", (float)(this._textureAvatar.mainTexture.width * 2));
			this._textureAvatar.material.SetFloat("_scaleY", (float)(this._textureAvatar.mainTexture.height * 2));
			this._textureAvatar.material.SetFloat("_centerX", (float)(this._textureAvatar.mainTexture.width / 2));
			this._textureAvatar.material.SetFloat("_centerY", (float)(this._textureAvatar.mainTexture.height / 2));
		}
	}

	public void setAvatarFromUrlOrSprite(string urlOrSprite)
	{
		// The sprite is shown first, so an empty string or a pending download leaves the sprite
		// widget visible.
		UIForm.ui_setActiveRec(this._spriteAvatar, true);
		UIForm.ui_setActiveRec(this._textureAvatar, false);
		if (!string.IsNullOrEmpty(urlOrSprite))
		{
			if (this._spriteAvatar.atlas.GetSprite(urlOrSprite) != null)
			{
				this._spriteAvatar.spriteName = urlOrSprite;
			}
			else
			{
				GameCore.Instance.GetComponent<SocialNetworkApi>().LoadAvatar(urlOrSprite, 0, delegate(object obj, Texture2D texture)
				{
					// The download can finish after this form is hidden; the result is then
					// dropped and the sprite stays.
					if (!UIForm.ui_isActive(this))
					{
						return;
					}
					if (!texture)
					{
						return;
					}
					UIForm.ui_setActiveRec(this._spriteAvatar, false);
					UIForm.ui_setActiveRec(this._textureAvatar, true);
					this._textureAvatar.mainTexture = texture;
					if (this._isRadial)
					{
						this._setTextureRadius();
					}
				}, null);
			}
		}
	}
}
