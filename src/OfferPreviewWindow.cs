/*
 * Shows a store offer for one placeholder, with either one goods package or two. SetContent fills
 * in the description, image, layout and prices, and for consumables starts a countdown to the next
 * day. It expects to run before the window shows, because onWindowShow and onWindowUpdate read
 * m_placeHolder without a null check. Each buy button goes through buySmth, which checks
 * connectivity and the ether balance before it queues a PurchaseLogicTask. Every frame,
 * onWindowUpdate tracks the count and time limits and disables the buy buttons once either runs
 * out. Events for crystal purchases and for the 24-hour timer redraw the window through
 * SetContent.
 */
using System;
using UnityEngine;
using Veltelix.Common;

public class OfferPreviewWindow : UIWindow
{
	/// <summary>
	/// Formats the remaining time for the time-limited offer. SetContent clears it each time it
	/// runs.
	/// </summary>
	private TimeChecker timeChecker = new TimeChecker();
	[SerializeField]
	private UIButton2 m_button_1;
	[SerializeField]
	private UILabelSymbolDrawer m_button_1_price;
	[SerializeField]
	private UIButton2 m_button_2;
	[SerializeField]
	private UILabelSymbolDrawer m_button_2_price;
	[SerializeField]
	private UITexture m_goodsTexture;
	[SerializeField]
	private GameObject m_oneButtonLayout;
	[SerializeField]
	private GameObject m_twoButtonLayout;
	[SerializeField]
	private UIButton2 m_buttonSingle;
	[SerializeField]
	private UILabelSymbolDrawer m_buttonSingle_price;
	[SerializeField]
	private UIButton2 m_buttonClose;
	[SerializeField]
	private UILabel m_desc;
	[SerializeField]
	private BitmapMeshText m_quantityText;
	[SerializeField]
	private TimerBehaviour m_timer;
	[SerializeField]
	private UILabel m_countLeft;
	[SerializeField]
	private UILabel m_timeLeft;
	[SerializeField]
	private UISprite m_timeSprite;
	/// <summary>
	/// Goods for the single button, or for the left button in the two-button layout.
	/// </summary>
	private SharedTypes.GoodsPackage m_goodsPackage1;
	/// <summary>
	/// When null, the one-button layout is used; otherwise this package drives the right button and
	/// the quantity text.
	/// </summary>
	private SharedTypes.GoodsPackage m_goodsPackage2;
	private SharedTypes.StorePlaceHolder m_placeHolder;
	private Logic.ServerTimeRequestTask m_serverRequestTask;
	/// <summary>
	/// Owning shop window. SetContent overwrites it on every call, and refreshes from events pass
	/// null, so after any refresh it is null.
	/// </summary>
	private ShopWindow categoryWindow;
	/// <summary>
	/// Set by SetBuyButtonDisabled; while true, onWindowUpdate stops all per-frame checks.
	/// </summary>
	private bool _disabled;
	/// <summary>
	/// Starts at -1 so the first update always writes the count label, because unitsSold is never
	/// below zero.
	/// </summary>
	private int lastCount = -1;
	private void mf_purchaseGoods(SharedTypes.GoodsPackage goodsPackage)
	{
		GameCore.Session.TaskManager.addTask(new Logic.PurchaseLogicTask(null, goodsPackage, goodsPackage.quantity, this.m_placeHolder.id), null);
	}
	public void SetContent(SharedTypes.GoodsPackage goodsPackage1, SharedTypes.GoodsPackage goodsPackage2, SharedTypes.StorePlaceHolder storePlaceHolder, Logic.ServerTimeRequestTask storeRequestTask, ShopWindow _categoryWindow = null)
	{
		// Clears the timer's cached time so the first time-limit check after new content redraws
		// the label.
		this.timeChecker.ClearTime();
		this.categoryWindow = _categoryWindow;
		this.m_serverRequestTask = storeRequestTask;
		this.m_goodsPackage1 = goodsPackage1;
		this.m_goodsPackage2 = goodsPackage2;
		this.m_placeHolder = storePlaceHolder;
		string languageKey = Veltelix.Common.TextStorage.Language.GetLanguageKey();
		Texture2D image = ImagesCache.Instance.GetImage(this.m_placeHolder.imageLinkId);
		this.m_desc.text = this.m_placeHolder.desc.GetSafe(languageKey);
		// If the image is not cached yet, the texture keeps whatever active state and content it
		// already had.
		if (image != null)
		{
			UIForm.ui_setActiveRec(this.m_goodsTexture, true);
			ImagesCache.SetUITextureAndSize(this.m_goodsTexture, image);
		}
		// The layout is chosen only by whether a second package exists; the single-button price
		// always comes from package one.
		if (this.m_goodsPackage2 == null)
		{
			this.m_twoButtonLayout.SetActive(false);
			this.m_oneButtonLayout.SetActive(true);
			ShopHelper.setPriceAndCurrency(this.m_goodsPackage1, this.m_buttonSingle_price);
		}
		else
		{
			this.m_twoButtonLayout.SetActive(true);
			this.m_oneButtonLayout.SetActive(false);
			// The quantity badge shows only the second package's amount, for example "x5" for a
			// quantity of 5.
			this.m_quantityText.Text = "x" + this.m_goodsPackage2.quantity;
			ShopHelper.setPriceAndCurrency(this.m_goodsPackage1, this.m_button_1_price);
			ShopHelper.setPriceAndCurrency(this.m_goodsPackage2, this.m_button_2_price);
		}
		if (goodsPackage1.IsConsumables())
		{
			this.m_timer.gameObject.SetActive(true);
			// Converts the server time to a DateTime, moves it to StartOfDay and adds one day, so
			// the timer counts down to the day boundary that follows the server's current time.
			DateTime dateTime = SharedTypes.TimeManager.getDateTimeFromUnixTime(this.m_serverRequestTask.serverTime).StartOfDay().AddDays(1.0);
			int num = SharedTypes.TimeManager.convertDateTimeToUnixTime(dateTime);
			this.m_timer.setTimeTo(num);
			// The shared GoodsUpdaterTimer24 instance gets the same limit, so the two countdowns
			// end together.
			GoodsUpdaterTimer24.instance.timeLimit = num;
			GoodsUpdaterTimer24.instance.timerActive = true;
			// Today's purchased amount shown in the timer text. Crystal goods are checked first,
			// then ether-wind goods, and it stays 0 when a package has neither.
			int num2 = 0;
			if (goodsPackage1.crystalGoods.Count > 0)
			{
				num2 = UserData.Stats.crystalsToday;
			}
			else if (goodsPackage1.etherWindGoods.Count > 0)
			{
				num2 = UserData.Stats.etherWindToday;
			}
			this.m_timer.setString(Veltelix.Common.TextStorage.ParseAndFormat("Offer_timer_key", new object[]
			{
				num2
			}));
			this.m_timer.setServerTime(this.m_serverRequestTask);
		}
		else
		{
			this.m_timer.gameObject.SetActive(false);
		}
	}
	protected override void onWindowShow()
	{
		// The limit indicators follow the placeholder flags each time the window opens, and
		// buttons left disabled by an earlier showing are enabled again.
		UIForm.ui_setActiveRec(this.m_timeLeft, this.m_placeHolder.isTimeLimit);
		UIForm.ui_setActiveRec(this.m_countLeft, this.m_placeHolder.isCountLimit);
		UIForm.ui_setActiveRec(this.m_timeSprite, this.m_placeHolder.isTimeLimit);
		this.SetBuyButtonDisabled(false);
	}
	protected override void onEvent(UIForm.Event evt, params object[] args)
	{
		// Only redraws once SetContent has stored a placeholder and a server task. The category
		// window is passed as null here.
		if (evt == UIForm.Event.updateGUIEvent && this.m_placeHolder != null && this.m_serverRequestTask != null)
		{
			this.SetContent(this.m_goodsPackage1, this.m_goodsPackage2, this.m_placeHolder, this.m_serverRequestTask, null);
		}
	}
	protected override void onAwake()
	{
		if (this.m_button_1 != null)
		{
			// The two-button and single-button handlers both read the package fields when clicked,
			// so they pick up packages set by later SetContent calls.
			this.m_button_1.onAction += delegate
			{
				this.buySmth("buy 2", this.m_goodsPackage1);
			};
		}
		if (this.m_button_2 != null)
		{
			this.m_button_2.onAction += delegate
			{
				this.buySmth("buy 2", this.m_goodsPackage2);
			};
		}
		if (this.m_buttonSingle != null)
		{
			this.m_buttonSingle.onAction += delegate
			{
				this.buySmth("buy single", this.m_goodsPackage1);
			};
		}
		if (this.m_buttonClose != null)
		{
			this.m_buttonClose.onAction += delegate
			{
				base.hide(UIWindow.WindowMode.Animated);
			};
		}
		// The hardware back button behaves like the close button.
		base.bindInputEvent(UIWindow.InputEvent.ButtonBack, this.m_buttonClose);
		// Both listeners are added once, on awake, and redraw this window whenever their events
		// fire.
		GameCore.Session.globalEventSystem.addListener<Ether.Events.CrystalsBought>(new Action<Ether.Events.CrystalsBought>(this._onCrystalsBought));
		GameCore.Session.globalEventSystem.addListener<Ether.Events.Timer24Complete>(new Action<Ether.Events.Timer24Complete>(this._onTimerCompleted));
	}
	private void buySmth(string logMessage, SharedTypes.GoodsPackage goodsPackage)
	{
		// When offline, shows a no-connection message and closes this window and the owning shop
		// window instead of buying.
		if (!Logic.OnlineStatus.isOnlineAndAuthorized)
		{
			string text = Veltelix.Common.TextStorage.GetText("MsgStoreNoConnectionTitle");
			EtherGUI.LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("shop_unavailable_offline"), string.Empty, text, null);
			this.hide(UIWindow.WindowMode.Animated);
			if (this.categoryWindow != null)
			{
				this.categoryWindow.hide(UIWindow.WindowMode.Animated);
			}
		}
		else
		{
			// The purchase is wrapped so it can run at once or be handed to the ether offer flow
			// as a continuation.
			Action action = delegate
			{
				GameCore.Session.TaskManager.addTask(new Logic.PurchaseLogicTask(null, goodsPackage, goodsPackage.quantity, this.m_placeHolder.id), null);
			};
			if (goodsPackage.resourceType == SharedTypes.UserResource.ETHER)
			{
				// Ether prices for consumables come from GetActualCrystalsCost instead of the
				// fixed cost, which _onCrystalsBought keeps updated.
				int num = goodsPackage.cost;
				if (goodsPackage.IsConsumables())
				{
					num = goodsPackage.GetActualCrystalsCost();
				}
				if (UserData.Stats.IsResEnough(SharedTypes.UserResource.ETHER, num))
				{
					action.Invoke();
				}
				else
				{
					// Not enough ether: opens the ether offer for the required amount, passing the
					// purchase to run afterwards.
					MetagameGui.TransitionToEtherOffer(num, action);
				}
			}
			else
			{
				action.Invoke();
			}
			// Logs only on the online path.
			Debug.Log(logMessage);
		}
	}
	private void _onCrystalsBought(Ether.Events.CrystalsBought evt)
	{
		if (this.m_placeHolder != null && this.m_serverRequestTask != null)
		{
			if (this.m_goodsPackage1 != null)
			{
				// Recomputes crystal prices from the amount just bought and the order of the
				// highest unlocked main mission, then redraws so the buttons and timer text
				// reflect it.
				this.m_goodsPackage1.UpdateCrystalsCost(evt.quantity, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
			}
			if (this.m_goodsPackage2 != null)
			{
				this.m_goodsPackage2.UpdateCrystalsCost(evt.quantity, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
			}
			this.SetContent(this.m_goodsPackage1, this.m_goodsPackage2, this.m_placeHolder, this.m_serverRequestTask, null);
		}
	}
	private void _onTimerCompleted(Ether.Events.Timer24Complete evt)
	{
		if (this.m_placeHolder != null && this.m_serverRequestTask != null)
		{
			// SetContent runs first because it calls setTimeTo itself. The following line then
			// moves the limit forward by 86400 seconds, one day, and would be overwritten if the
			// order were reversed.
			this.SetContent(this.m_goodsPackage1, this.m_goodsPackage2, this.m_placeHolder, this.m_serverRequestTask, null);
			this.m_timer.setTimeTo(this.m_timer.timeLimit + 86400);
		}
	}
	protected override void onWindowHidden()
	{
		// Drops the texture reference when hidden so the window does not keep the downloaded image
		// alive.
		this.m_goodsTexture.mainTexture = null;
	}
	protected override void onWindowUpdate()
	{
		if (this._disabled)
		{
			return;
		}
		// Skips all limit checks while an owning shop window exists but is neither active nor
		// animating in.
		if (this.categoryWindow != null && this.categoryWindow.windowState != UIWindow.WindowState.Active && this.categoryWindow.windowState != UIWindow.WindowState.ShowAnimation)
		{
			return;
		}
		if (this.m_placeHolder.isCountLimit)
		{
			SharedTypes.StoreItemState orCreateStoreItemState = UserData.Stats.GetOrCreateStoreItemState(this.m_placeHolder.id);
			if (this.lastCount != orCreateStoreItemState.unitsSold)
			{
				this.lastCount = orCreateStoreItemState.unitsSold;
				// The label shows units sold against the maximum, for example " 3/5" after the
				// localized prefix, and is rewritten only when the sold count changes.
				this.m_countLeft.text = Veltelix.Common.TextStorage.GetText("count_left") + string.Format(" {0}/{1}", orCreateStoreItemState.unitsSold, this.m_placeHolder.maxCount);
			}
			// Reaching or passing maxCount disables buying; because _disabled is then set, later
			// frames return early.
			if (orCreateStoreItemState.unitsSold >= this.m_placeHolder.maxCount)
			{
				this.SetBuyButtonDisabled(true);
			}
		}
		if (!this.m_placeHolder.isTimeLimit)
		{
			return;
		}
		string text;
		// False means maxTime has passed on the server clock. The label is still written with
		// whatever text the checker produced.
		if (!this.timeChecker.CheckAndSetTimer(this.m_placeHolder.maxTime, this.m_serverRequestTask.currentTime, out text))
		{
			this.SetBuyButtonDisabled(true);
		}
		this.m_timeLeft.text = text;
	}
	private void SetBuyButtonDisabled(bool flag)
	{
		// Only buttons in the active layout are touched. The flag is stored either way and gates
		// onWindowUpdate.
		if (UIForm.ui_isActive(this.m_button_1))
		{
			this.m_button_1.isEnabled = !flag;
		}
		if (UIForm.ui_isActive(this.m_button_2))
		{
			this.m_button_2.isEnabled = !flag;
		}
		if (UIForm.ui_isActive(this.m_buttonSingle))
		{
			this.m_buttonSingle.isEnabled = !flag;
		}
		this._disabled = flag;
	}
}
