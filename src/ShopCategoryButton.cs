/*
 * A checkbox for one paged shop category that shows the category image. It finds its ShopWindow
 * ancestor once and caches it. Outside the tutorial shop, the image is a downloaded texture from
 * ImagesCache; inside it, imageLinkId is used as a sprite name. If there is no link or no cached
 * texture, both image widgets are hidden.
 */
using UnityEngine;

public class ShopCategoryButton : UICheckbox
{
	[SerializeField]
	private UITexture _image;
	[SerializeField]
	private UISprite _spriteImage;
	public SharedTypes.PagedCategory pagedCategory
	{
		get;
		private set;
	}
	protected ShopWindow categoryWindow;
	private void _cacheCategoryWindow()
	{
		if (this.categoryWindow != null)
		{
			return;
		}
		// Walks up the parents and keeps the nearest ShopWindow. If none is found, the field stays
		// null and the search runs again on the next call.
		for (Transform parent = base.transform.parent; parent != null; parent = parent.parent)
		{
			this.categoryWindow = parent.gameObject.GetComponent<ShopWindow>();
			if (this.categoryWindow != null)
			{
				break;
			}
		}
	}
	private void _setImage()
	{
		this._cacheCategoryWindow();
		if (!string.IsNullOrEmpty(this.pagedCategory.imageLinkId))
		{
			if (!this.categoryWindow.tutorialShop)
			{
				// An image that is not cached yet falls through to the code below, which hides
				// both widgets.
				Texture2D image = ImagesCache.Instance.GetImage(this.pagedCategory.imageLinkId);
				if (image != null)
				{
					UIForm.ui_setActiveRec(this._image, true);
					UIForm.ui_setActiveRec(this._spriteImage, false);
					ImagesCache.SetUITextureAndSize(this._image, image);
					return;
				}
			}
			else
			{
				UIForm.ui_setActiveRec(this._image, false);
				UIForm.ui_setActiveRec(this._spriteImage, true);
				// In the tutorial shop, the same id is treated as an atlas sprite name and sized
				// pixel-perfect.
				this._spriteImage.spriteName = this.pagedCategory.imageLinkId;
				this._spriteImage.MakePixelPerfect();
				return;
			}
		}
		UIForm.ui_setActiveRec(this._image, false);
		UIForm.ui_setActiveRec(this._spriteImage, false);
	}
	public void setLayoutAndCategory(SharedTypes.PageLayout pageLayout, SharedTypes.PagedCategory pagedCategory)
	{
		// Stores the category before _setImage, which reads its imageLinkId.
		this.pagedCategory = pagedCategory;
		this._setImage();
	}
	public void clearTextureReferences()
	{
		// Releases the texture reference so the downloaded image is not held by this button.
		this._image.mainTexture = null;
	}
}
