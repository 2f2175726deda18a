/*
 * Shows a single offer package in one of three modes. The caller sets offerPackage, goodsPackage,
 * textureId, mode and the time pair before showing it. onWindowShow fills in the name, text,
 * image, price or OK label, and close button, and plays a sound chosen by offer slot. In Normal
 * mode, each update redraws a countdown to the offer's maxTime. The buy button queues a purchase
 * task chosen by mode, the close button reports a decline in Normal mode, and both call onClose.
 * ImagesCache.textureUserCounter goes up on show and back down once the window is hidden.
 */
using System;
using UnityEngine;
using Veltelix.Common;

public class ShopOfferWindow : UIWindow
{
	public enum Mode
	{
		/// <summary>
		/// Info shows an OK button that only closes, and always shows the close button; Normal buys
		/// through OfferPurchaseLogicTask and runs the timer; Ether buys through
		/// EtherPackagePurchaseLogicTask.
		/// </summary>
		Info,
		Normal,
		Ether
	}
	public SharedTypes.OfferPackage offerPackage
	{
		get;
		set;
	}
	public SharedTypes.GoodsPackage goodsPackage
	{
		get;
		set;
	}
	public string textureId
	{
		get;
		set;
	}
	/// <summary>
	/// Called when the window is closed by either button; onWindowHide clears it so it cannot fire
	/// for a later offer.
	/// </summary>
	public Action onClose
	{
		get;
		set;
	}
	public int serverTime
	{
		get;
		set;
	}
	/// <summary>
	/// Compared with Time.realtimeSinceStartup rounded to whole seconds, so it should be a reading
	/// of that clock taken when serverTime was obtained.
	/// </summary>
	public int localTime
	{
		get;
		set;
	}
	public ShopOfferWindow.Mode mode
	{
		get;
		set;
	}
	public bool unloadTexturesOnHide
	{
		get;
		set;
	}
	[SerializeField]
	private UIButton2 _buyButton;
	[SerializeField]
	private UILabel _nameLabel;
	[SerializeField]
	private UILabel _textLabel;
	[SerializeField]
	private UIButton2 _closeButton;
	[SerializeField]
	private UILabel _timerLabel;
	[SerializeField]
	private UITexture _image;
	[SerializeField]
	private UILabelSymbolDrawer _priceLabel;
	[SerializeField]
	private string _goldCurrencyIcon;
	[SerializeField]
	private string _etherCurrencyIcon;
	[SerializeField]
	private string _honorPointsIcon;
	[SerializeField]
	private UISprite _spriteCloseFrame;
	/// <summary>
	/// Last displayed hours, minutes and seconds, so the label is rewritten only when the value
	/// changes.
	/// </summary>
	private int _lasth;
	private int _lastm;
	private int _lasts;
	private void _setName()
	{
		string languageKey = Veltelix.Common.TextStorage.Language.GetLanguageKey();
		string text;
		// A missing translation for the current language leaves the label empty.
		if (!this.offerPackage.name.TryGetValue(languageKey, out text))
		{
			text = string.Empty;
		}
		this._nameLabel.text = text;
	}
	private void _setText()
	{
		string languageKey = Veltelix.Common.TextStorage.Language.GetLanguageKey();
		string text;
		if (!this.offerPackage.desc.TryGetValue(languageKey, out text))
		{
			text = string.Empty;
		}
		this._textLabel.text = text;
	}
	private void _setImage()
	{
		Texture2D image = ImagesCache.Instance.GetImage(this.textureId);
		if (image != null)
		{
			UIForm.ui_setActiveRec(this._image, true);
			ImagesCache.SetUITextureAndSize(this._image, image);
			return;
		}
		UIForm.ui_setActiveRec(this._image, false);
	}
	private void _setCloseButton(bool force = false)
	{
		if (force || this.mode == ShopOfferWindow.Mode.Info)
		{
			UIForm.ui_setActiveRec(this._closeButton, true);
			UIForm.ui_setActiveRec(this._spriteCloseFrame, true);
		}
		else
		{
			// A free package hides the close button and its frame, so the offer can only be
			// accepted.
			bool isFree = this.goodsPackage.resourceType == SharedTypes.UserResource.FREE;
			UIForm.ui_setActiveRec(this._closeButton, !isFree);
			UIForm.ui_setActiveRec(this._spriteCloseFrame, !isFree);
		}
	}
	private bool _checkAndSetTimer()
	{
		int maxTime = this.offerPackage.maxTime;
		// Estimates the current server time by adding the real time elapsed since localTime. For
		// example, serverTime 1000, localTime 50 and a clock at 80 give 1030; with maxTime 4690
		// the 3660 seconds left show as 01:01:00.
		int num = this.serverTime + (Mathf.RoundToInt(Time.realtimeSinceStartup) - this.localTime);
		int num2 = Mathf.Max(maxTime - num, 0);
		// Returns false once the offer has expired and leaves the label at its last value.
		if (num2 <= 0)
		{
			return false;
		}
		int num3 = num2 / 3600;
		int num4 = (num2 - num3 * 3600) / 60;
		int num5 = num2 - num3 * 3600 - num4 * 60;
		if (this._lasth != num3 || this._lastm != num4 || this._lasts != num5)
		{
			this._timerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", num3, num4, num5);
			this._lasth = num3;
			this._lastm = num4;
			this._lasts = num5;
		}
		return true;
	}
	private void _playShowSound()
	{
		if (this.offerPackage != null)
		{
			// The Daily_Reward_Offer and insufficient-ether slots get their own sounds; every
			// other slot gets the default, and a null package plays nothing.
			switch (this.offerPackage.slot)
			{
			case SharedTypes.OfferSlots.Daily_Reward_Offer:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.DAILY_REWARD_WINDOW_SHOW);
				break;
			case SharedTypes.OfferSlots.Insufficient_Ether:
			case SharedTypes.OfferSlots.Insufficient_Ether_Winds:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.ETHER_OFFER_WINDOW_SHOW);
				break;
			default:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.WINDOW_SHOW_DEFAULT);
				break;
			}
		}
	}
	private void _playHideSound()
	{
		if (this.offerPackage != null)
		{
			switch (this.offerPackage.slot)
			{
			case SharedTypes.OfferSlots.Daily_Reward_Offer:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.DAILY_REWARD_WINDOW_HIDE);
				break;
			case SharedTypes.OfferSlots.Insufficient_Ether:
			case SharedTypes.OfferSlots.Insufficient_Ether_Winds:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.ETHER_OFFER_WINDOW_HIDE);
				break;
			default:
				Audio.SoundManager.Singleton.PlaySoundOneShot(MgSound.WINDOW_HIDE_DEFAULT);
				break;
			}
		}
	}
	protected override void onWindowUpdate()
	{
		if (this.mode != ShopOfferWindow.Mode.Normal)
		{
			return;
		}
		if (this.windowState == UIWindow.WindowState.Active || this.windowState == UIWindow.WindowState.ShowAnimation)
		{
			this._checkAndSetTimer();
		}
	}
	protected override void onWindowShow()
	{
		ImagesCache.Instance.textureUserCounter++;
		this._setName();
		this._setText();
		this._setImage();
		if (!this.offerPackage.isInfo)
		{
			// Info offers show a localized OK instead of a price, and calculateNow makes the label
			// drawer update right away.
			ShopHelper.setPriceAndCurrency(this.goodsPackage, this._priceLabel);
		}
		else
		{
			this._priceLabel.label.text = Veltelix.Common.TextStorage.GetText("LOC_OK");
			this._priceLabel.calculateNow = true;
		}
		this._setCloseButton(false);
		this._playShowSound();
	}
	protected override void onWindowHide()
	{
		// Cleared before the hide sound, so any onClose must already have been called by the
		// button handlers.
		this.onClose = null;
		this._playHideSound();
	}
	protected override void onWindowHidden()
	{
		this.textureId = string.Empty;
		this._image.mainTexture = null;
		// Undoes the increment from onWindowShow once the texture is released.
		ImagesCache.Instance.textureUserCounter--;
	}
	protected override void onAwake()
	{
		// Assigned with = rather than +=, so this replaces any existing handler; the back-button
		// handler below calls it directly.
		this._buyButton.onAction = delegate
		{
			switch (this.mode)
			{
			case ShopOfferWindow.Mode.Normal:
				GameCore.Session.TaskManager.addTask(new Logic.OfferPurchaseLogicTask(this.offerPackage, this.goodsPackage), null);
				break;
			case ShopOfferWindow.Mode.Ether:
				GameCore.Session.TaskManager.addTask(new Logic.EtherPackagePurchaseLogicTask(this.offerPackage, this.goodsPackage), null);
				break;
			case ShopOfferWindow.Mode.Info:
				if (this.onClose != null)
				{
					this.onClose();
				}
				this.hide(UIWindow.WindowMode.Animated);
				break;
			}
			this.hide(UIWindow.WindowMode.Animated);
		};
		this._closeButton.onAction += delegate
		{
			switch (this.mode)
			{
			case ShopOfferWindow.Mode.Normal:
			{
				// Reports the decline with goods id 0 when there is no goods package.
				int goodsId = (this.goodsPackage != null) ? this.goodsPackage.goodsId : 0;
				Kontagent.ShopLog.OnOfferDeclined(goodsId);
				break;
			}
			}
			if (this.onClose != null)
			{
				this.onClose();
			}
			this.hide(UIWindow.WindowMode.Animated);
		};
		base.bindInputEvent(UIWindow.InputEvent.ButtonBack, delegate
		{
			if (this.offerPackage == null)
			{
				return;
			}
			// For the daily reward, back acts like the buy button, so it claims the reward instead
			// of dismissing it; otherwise it acts like close.
			if (this.offerPackage.slot == SharedTypes.OfferSlots.Daily_Reward_Offer)
			{
				this._buyButton.onAction();
			}
			else
			{
				this._closeButton.onAction();
			}
		});
	}
}
