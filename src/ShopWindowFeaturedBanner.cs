/*
 * Shows one featured offer: its description in the current language, a cached image and the goods
 * price, with a buy button that queues an offer purchase. setContent stores the packages and
 * texture id and refreshes all three parts. The buy handler reads the stored packages, so
 * setContent must run before a purchase.
 */
using Veltelix.Common;
using Logic;
using SharedTypes;
using UnityEngine;

public class ShopWindowFeaturedBanner : UIForm
{
	[SerializeField]
	private UITexture _texture;

	[SerializeField]
	private UIButton2 _buyButton;

	[SerializeField]
	private UILabel _textLabel;

	[SerializeField]
	private UILabelSymbolDrawer _priceLabel;

	public OfferPackage offerPackage;

	public GoodsPackage goodsPackage;

	public string textureId;

	private void _setText()
	{
		string languageKey = TextStorage.Language.GetLanguageKey();
		string text;
		// Falls back to empty text when there is no offer or no description for the language key.
		if (this.offerPackage == null || !this.offerPackage.desc.TryGetValue(languageKey, out text))
		{
			text = string.Empty;
		}
		this._textLabel.text = text;
	}

	private void _setImage()
	{
		if (this.offerPackage != null && this.goodsPackage != null)
		{
			// The image is shown only when both packages are set and the cache has an image under
			// textureId; otherwise the texture widget is hidden.
			Texture2D image = ImagesCache.Instance.GetImage(this.textureId);
			if (image != null)
			{
				this._texture.gameObject.SetActive(true);
				ImagesCache.SetUITextureAndSize(this._texture, image);
			}
			else
			{
				this._texture.gameObject.SetActive(false);
			}
		}
		else
		{
			this._texture.gameObject.SetActive(false);
		}
	}

	public void setContent(OfferPackage offerPackage, GoodsPackage goodsPackage, string textureId)
	{
		this.offerPackage = offerPackage;
		this.goodsPackage = goodsPackage;
		this.textureId = textureId;
		this._setText();
		this._setImage();
		ShopHelper.setPriceAndCurrency(goodsPackage, this._priceLabel);
	}

	protected override void onAwake()
	{
		this._buyButton.onAction += delegate
		{
			GameCore.Session.TaskManager.addTask(new OfferPurchaseLogicTask(this.offerPackage, this.goodsPackage), null);
		};
	}
}
