/*
 * Shows either one featured offer banner or a grid of goods packages for a chosen store category.
 * Callers set storeLayout, goods, serverTimeRequestTask and the featured fields. Showing the
 * window builds up to three category buttons and opens the banner when both featured objects are
 * set, otherwise the first category. Packages are filtered by time window, sales count, platform
 * and sale clearance, then drawn into a pool of ShopPackageItem instances that grows by cloning
 * the first one. A coroutine rechecks the category star markers every second, and the grid's
 * column count follows the scroll panel width.
 */
using Veltelix.Common;
using Logic;
using SharedTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopWindow : UIWindow
{
	/// <summary>
	/// Pairs a category's star marker with the limited placeholders that keep it lit; _checkTime
	/// hides the marker once that list is empty.
	/// </summary>
	public class TimerCheckerData
	{
		public GameObject marker;

		public List<StorePlaceHolder> placeholders;
	}

	public enum Mode
	{
		NotInit,
		FeaturedPackage,
		Category
	}

	[SerializeField]
	private UIScrollView _scrollView;

	[SerializeField]
	private UIGrid _packageGrid;

	[SerializeField]
	private int _packageItemWidth;

	[SerializeField]
	private int _packageItemHeight;

	[SerializeField]
	private int _minSidePadding;

	[SerializeField]
	private ShopWindowFeaturedBanner _featuredPackage;

	[SerializeField]
	private List<ShopPackageItem> _packageItems;

	[GameTag(Tag_UIForm.Shop_CloseButton)]
	[SerializeField]
	private UIButton2 _closeButton;

	[GameTag(Tag_UIForm.Shop_Category01, Tag_UIForm.Shop_Category02, Tag_UIForm.Shop_Category03)]
	[SerializeField]
	private List<ShopCategoryButton> _categoryButtons;

	[GameTag(Tag_UIForm.Shop_SpecialButton)]
	[SerializeField]
	private UICheckbox _specialPackageButton;

	[SerializeField]
	private UILabel _titleLabel;

	[SerializeField]
	private List<GameObject> _categoryStars;

	/// <summary>
	/// Starts at Category, but onAwake and onWindowHidden reset it to NotInit, so the first
	/// _setMode after showing always switches views.
	/// </summary>
	private ShopWindow.Mode _mode = ShopWindow.Mode.Category;

	private static readonly int CATEGORY_MAX = 3;

	private int _lastViewWidth;

	/// <summary>
	/// Collects buy buttons only from package items active in the hierarchy, in pool order.
	/// </summary>
	[GameTag(Tag_UIForm.Shop_BuyButton01, Tag_UIForm.Shop_BuyButton02, Tag_UIForm.Shop_BuyButton03)]
	private List<UIButton2> buyButtons
	{
		get
		{
			List<UIButton2> list = new List<UIButton2>();
			if (this._packageItems != null)
			{
				for (int i = 0; i < this._packageItems.Count; i++)
				{
					if (this._packageItems[i].gameObject.activeInHierarchy)
					{
						list.Add(this._packageItems[i].buyButton);
					}
				}
			}
			return list;
		}
	}

	public StoreLayout storeLayout
	{
		get;
		set;
	}

	public List<GoodsPackage> goods
	{
		get;
		set;
	}

	public PagedCategory selectedPagedCategory
	{
		get;
		private set;
	}

	public bool tutorialShop
	{
		get;
		set;
	}

	public ServerTimeRequestTask serverTimeRequestTask;

	public ShopWindow.Mode ShopMode
	{
		get
		{
			return this._mode;
		}
	}

	public OfferPackage featuredOffer;

	public GoodsPackage featuredGoods;

	[NonSerialized]
	public string featuredOfferTextureId;

	private void _setGridParameters(int viewWidth)
	{
		// Example: viewWidth 1000 and item width 300 give 3 columns and 100 spare pixels, which is
		// 33 extra per cell, so cellWidth is 333 and corner padding 166.5. A width narrower than
		// one item gives 0 columns and leaves the grid unchanged.
		int columns = viewWidth / this._packageItemWidth;
		if (columns == 0)
		{
			return;
		}
		int spareWidth = viewWidth - columns * this._packageItemWidth;
		int extraWidth = spareWidth / columns;
		this._packageGrid.arrangement = UIGrid.Arrangement.Horizontal;
		this._packageGrid.sorted = true;
		this._packageGrid.maxPerLine = columns;
		this._packageGrid.cellWidth = (float)(this._packageItemWidth + extraWidth);
		this._packageGrid.cellHeight = (float)this._packageItemHeight;
		this._packageGrid.cornerPadding = Vector3.right * this._packageGrid.cellWidth / 2f;
		this._packageGrid.Reposition();
		this._scrollView.ResetPosition();
	}

	private void _disableAllPackageItems()
	{
		foreach (ShopPackageItem current in this._packageItems)
		{
			current.gameObject.SetActive(false);
		}
	}

	private void _setMode(ShopWindow.Mode mode)
	{
		// The same mode is ignored, so calling it again does not refresh the banner content.
		if (mode == this._mode)
		{
			return;
		}
		// First hides the view of the mode being left; NotInit hides both because neither is known
		// to be off.
		switch (this._mode)
		{
		case ShopWindow.Mode.FeaturedPackage:
			this._featuredPackage.gameObject.SetActive(false);
			break;
		case ShopWindow.Mode.Category:
			this._scrollView.gameObject.SetActive(false);
			break;
		case ShopWindow.Mode.NotInit:
			this._scrollView.gameObject.SetActive(false);
			this._featuredPackage.gameObject.SetActive(false);
			break;
		}
		this._mode = mode;
		switch (this._mode)
		{
		case ShopWindow.Mode.FeaturedPackage:
			this._titleLabel.text = TextStorage.GetText("Shop_FeaturedBanner");
			this._featuredPackage.gameObject.SetActive(true);
			this._featuredPackage.setContent(this.featuredOffer, this.featuredGoods, this.featuredOfferTextureId);
			break;
		// Category mode only shows the scroll view; callers fill it through _setPackages.
		case ShopWindow.Mode.Category:
			this._scrollView.gameObject.SetActive(true);
			break;
		}
	}

	private MyCoroutine _checkTimeRoutine;

	private void _startTimerChecker(List<ShopWindow.TimerCheckerData> timerList)
	{
		// Only one checker runs at a time; the previous list is abandoned when a new one starts.
		if (this._checkTimeRoutine != null)
		{
			this._checkTimeRoutine.stopCoroutine();
		}
		this._checkTimeRoutine = this.StartCoroutineExt(this._checkTime(timerList));
	}

	private IEnumerator _checkTime(List<ShopWindow.TimerCheckerData> timerList)
	{
		while (timerList.Count > 0)
		{
			yield return new WaitForSeconds(1f);
			// Each second drops placeholders that no longer pass filterLimitedElements. When a
			// category has none left, its star is hidden and the entry removed, with i stepped
			// back so the next entry is not skipped. The coroutine ends when the list is empty.
			for (int i = 0; i < timerList.Count; i++)
			{
				timerList[i].placeholders.RemoveAll((StorePlaceHolder ph) => !this.filterLimitedElements(ph));
				if (timerList[i].placeholders.Count == 0)
				{
					timerList[i].marker.SetActive(false);
					timerList.RemoveAt(i);
					i--;
				}
			}
		}
	}

	private void _setCategoryButtons()
	{
		List<ShopWindow.TimerCheckerData> list = new List<ShopWindow.TimerCheckerData>();
		// Button count is the smallest of the category count, CATEGORY_MAX and the buttons
		// present, so extra categories get no button; _categoryStars needs at least that many
		// entries.
		int num = Mathf.Min(this.storeLayout.pagedCategories.Count, ShopWindow.CATEGORY_MAX);
		num = Mathf.Min(num, this._categoryButtons.Count);
		for (int i = 0; i < num; i++)
		{
			PagedCategory cat = this.storeLayout.pagedCategories[i];
			ShopWindow.TimerCheckerData timerCheckerData = new ShopWindow.TimerCheckerData();
			this._categoryButtons[i].gameObject.SetActive(true);
			this._categoryButtons[i].name = string.Format("Category_{0}", i);
			this._categoryButtons[i].setLayoutAndCategory(null, cat);
			// The star is decided from the page layout at the same index i as the category.
			List<StorePlaceHolder> list2 = this.storeLayout.pageLayouts[i].goodsPlaceholders.FindAll(new Predicate<StorePlaceHolder>(this.filterLimitedElements));
			bool flag = list2.Count > 0;
			if (flag)
			{
				timerCheckerData.marker = this._categoryStars[i];
				timerCheckerData.placeholders = list2.ToList<StorePlaceHolder>();
				list.Add(timerCheckerData);
			}
			this._categoryStars[i].SetActive(flag);
		}
		// Buttons beyond the category count are hidden.
		for (int j = num; j < this._categoryButtons.Count; j++)
		{
			this._categoryButtons[j].gameObject.SetActive(false);
		}
		this._startTimerChecker(list);
	}

	private bool filterLimitedElements(StorePlaceHolder placeholder)
	{
		// Count-limited placeholders qualify while units sold is below maxCount, whatever the
		// time. Others qualify only when time-limited and the server time lies within
		// minTime..maxTime inclusive, so unlimited placeholders never light a star.
		if (placeholder.isCountLimit)
		{
			StoreItemState orCreateStoreItemState = UserData.Stats.GetOrCreateStoreItemState(placeholder.id);
			return orCreateStoreItemState.unitsSold < placeholder.maxCount;
		}
		return placeholder.isTimeLimit && this.serverTimeRequestTask.currentTime >= placeholder.minTime && this.serverTimeRequestTask.currentTime <= placeholder.maxTime;
	}

	private bool filterPackages(StorePlaceHolder placeholder)
	{
		// Here both time bounds are exclusive: a server time equal to minTime or maxTime hides the
		// package. Count-limited packages are hidden once sold out, and unlimited ones always
		// pass.
		if (placeholder.isTimeLimit)
		{
			if (this.serverTimeRequestTask.currentTime <= placeholder.minTime)
			{
				return false;
			}
			if (this.serverTimeRequestTask.currentTime >= placeholder.maxTime)
			{
				return false;
			}
		}
		if (placeholder.isCountLimit)
		{
			StoreItemState orCreateStoreItemState = UserData.Stats.GetOrCreateStoreItemState(placeholder.id);
			if (orCreateStoreItemState.unitsSold >= placeholder.maxCount)
			{
				return false;
			}
		}
		return true;
	}

	private void _setPackages()
	{
		string languageKey = TextStorage.Language.GetLanguageKey();
		// The title uses the category name for the current language key, or empty text when that
		// language is missing.
		if (this.selectedPagedCategory.goodsCategory.ContainsKey(languageKey))
		{
			this._titleLabel.text = this.selectedPagedCategory.goodsCategory[languageKey];
		}
		else
		{
			this._titleLabel.text = string.Empty;
		}
		this._disableAllPackageItems();
		bool flag = false;
		int itemIndex = 0;
		// itemIndex runs across all pages of the category, so packages from every page share one
		// run of pool items.
		using (List<int>.Enumerator enumerator = this.selectedPagedCategory.pageNumbers.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				int current = enumerator.Current;
				PageLayout pageLayout = this.storeLayout.pageLayouts[current];
				// Ordering by the limited flag descending puts time- or count-limited placeholders
				// ahead of the rest.
				List<StorePlaceHolder> list = (from x in pageLayout.goodsPlaceholders.Where(new Func<StorePlaceHolder, bool>(this.filterPackages))
				orderby x.isTimeLimit || x.isCountLimit descending
				select x).ToList<StorePlaceHolder>();
				int num = 0;
				if (!this.tutorialShop)
				{
					// Outside the tutorial shop, packages for unsupported platforms are dropped,
					// as are those not cleared for sale unless the user's ApproveStatus is set.
					list.RemoveAll((StorePlaceHolder x) => !PlatformChecker.isCurrentPlatformSupported(x.platforms) || (!x.clearedForSale && (!x.clearedForSale && !UserData.Stats.ApproveStatus)));
				}
				foreach (StorePlaceHolder current2 in list)
				{
					// Positions are rewritten as 0, 1, 2 in the current order, so the sort that
					// follows keeps this order.
					current2.position = num;
					num++;
				}
				list.Sort((StorePlaceHolder p1, StorePlaceHolder p2) => p1.position - p2.position);
				for (int i = 0; i < list.Count; i++)
				{
					StorePlaceHolder place = list[i];
					// Placeholders whose goodsId matches no entry in goods are skipped and take no
					// pool item.
					GoodsPackage goodsPackage = Enumerable.FirstOrDefault<GoodsPackage>(this.goods, (GoodsPackage pkg) => pkg.goodsId == place.goodsId);
					if (goodsPackage != null)
					{
						ShopPackageItem shopPackageItem;
						// The pool grows by cloning the first item under the same parent, so it
						// must hold at least one item. flag records the growth so traverseTree
						// runs once at the end.
						if (this._packageItems.Count <= itemIndex)
						{
							shopPackageItem = (UnityEngine.Object.Instantiate(this._packageItems[0]) as ShopPackageItem);
							shopPackageItem.transform.parent = this._packageItems[0].transform.parent;
							shopPackageItem.transform.localPosition = Vector3.zero;
							shopPackageItem.transform.localScale = Vector3.one;
							this._packageItems.Add(shopPackageItem);
							flag = true;
						}
						else
						{
							shopPackageItem = this._packageItems[itemIndex];
						}
						shopPackageItem.gameObject.SetActive(true);
						shopPackageItem.name = "PackageItem_" + itemIndex;
						shopPackageItem.setPackageAndPlaceHolder(goodsPackage, Enumerable.FirstOrDefault<GoodsPackage>(this.goods, (GoodsPackage pkg) => pkg.goodsId == place.additionalGoodsId), place, this.serverTimeRequestTask);
						itemIndex++;
					}
				}
			}
		}
		this._packageGrid.Reposition();
		this._scrollView.ResetPosition();
		if (flag)
		{
			this.traverseTree();
		}
		this.propagateColor();
	}

	private void _setViewWidth()
	{
		// Uses the width of the panel's final clip region. The grid is rebuilt only when that
		// width changes, using the width minus padding on both sides.
		int clipWidth = Mathf.RoundToInt(this._scrollView.panel.finalClipRegion.z);
		if (clipWidth != this._lastViewWidth)
		{
			this._setGridParameters(clipWidth - 2 * this._minSidePadding);
			this._lastViewWidth = clipWidth;
		}
	}

	public void setContent()
	{
		this._setCategoryButtons();
		// The featured button is enabled only when both the featured offer and its goods are set.
		this._specialPackageButton.isEnabled = (this.featuredOffer != null && this.featuredGoods != null);
		// If the featured content is gone while it is selected, the first category is checked and
		// opened instead.
		if (!this._specialPackageButton.isEnabled && this._specialPackageButton.isChecked)
		{
			this._categoryButtons[0].setChecked(true, false);
			this._onCategoryButtonClicked(this._categoryButtons[0]);
		}
		switch (this._mode)
		{
		case ShopWindow.Mode.Category:
			this._setPackages();
			break;
		case ShopWindow.Mode.FeaturedPackage:
			this._featuredPackage.setContent(this.featuredOffer, this.featuredGoods, this.featuredOfferTextureId);
			break;
		}
	}

	protected override void onWindowShow()
	{
		// In the Building state the OPEN event is fired here, matched by the CLOSE event in
		// onWindowHide.
		if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
		{
			EoUIRoot.fireEvent(PvPArenaWindow.OPEN, new object[0]);
		}
		// Anchors are updated before the clip width is read, so the grid is sized for the current
		// layout.
		this._scrollView.panel.UpdateAnchors();
		this._setViewWidth();
		this._setCategoryButtons();
		this._specialPackageButton.isEnabled = (this.featuredOffer != null && this.featuredGoods != null);
		if (this._specialPackageButton.isEnabled)
		{
			this._specialPackageButton.setChecked(true, false);
			this._setMode(ShopWindow.Mode.FeaturedPackage);
		}
		else
		{
			this._categoryButtons[0].setChecked(true, false);
			this._onCategoryButtonClicked(this._categoryButtons[0]);
		}
		// These increments are undone in onWindowHidden, and the two must stay paired.
		ImagesCache.Instance.textureUserCounter = ImagesCache.Instance.textureUserCounter + 1;
		EoUIRoot.get<ResourcesPanel>().zLayer++;
		this.zLayer++;
		if (this.featuredOffer != null)
		{
			// Each showing counts as one prompt of the featured offer and restarts its cooldown
			// from the offer's cooldown value.
			Logic.OffersLogic.getOfferState(this.featuredOffer.id).promptedCount += 1;
			Logic.OffersLogic.getOfferState(this.featuredOffer.id).cooldownValue = this.featuredOffer.cooldown;
		}
		EoUIRoot.repositionWindows();
	}

	protected override void onWindowHide()
	{
		// Stops the star checker so it does not keep running while the window is closed.
		if (this._checkTimeRoutine != null)
		{
			this._checkTimeRoutine.stopCoroutine();
		}
		if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Building)
		{
			EoUIRoot.fireEvent(PvPArenaWindow.CLOSE, new object[0]);
		}
		else if (EtherWorldCore.worldState == EtherWorldCore.EtherWorldState.Fusion)
		{
			UnitTableWindowDefault unitTableWindowDefault = EoUIRoot.get<UnitTableWindowDefault>();
			if (unitTableWindowDefault.isActive())
			{
				unitTableWindowDefault.UpdateCardsList();
			}
		}
		BossWindow bossWindow = EoUIRoot.get<BossWindow>();
		if (bossWindow.isActive())
		{
			bossWindow.updateUnitCounter();
		}
	}

	protected override void onWindowHidden()
	{
		// Texture references are released before the texture user count drops.
		foreach (ShopPackageItem current in this._packageItems)
		{
			current.clearTextureReferences();
		}
		ImagesCache.Instance.textureUserCounter = ImagesCache.Instance.textureUserCounter - 1;
		// The reset makes the next show's _setMode call hide both views before opening one.
		this._mode = ShopWindow.Mode.NotInit;
		EoUIRoot.get<ResourcesPanel>().zLayer--;
		this.zLayer--;
		EoUIRoot.repositionWindows();
	}

	protected override void onWindowUpdate()
	{
		this._setViewWidth();
	}

	private void _onCategoryButtonClicked(ShopCategoryButton button)
	{
		this.selectedPagedCategory = button.pagedCategory;
		this._setMode(ShopWindow.Mode.Category);
		this._setPackages();
	}

	protected override void onAwake()
	{
		this._mode = ShopWindow.Mode.NotInit;
		// Back input is bound to the close button, which hides the window with animation.
		base.bindInputEvent(UIWindow.InputEvent.ButtonBack, this._closeButton);
		this._closeButton.onAction += delegate
		{
			this.hide(UIWindow.WindowMode.Animated);
		};
		this._specialPackageButton.onStateChange += delegate(bool state, UICheckbox.Source source)
		{
			// Only changes from Source.Select switch the view, and other sources are ignored; the
			// setChecked calls in this class open the view directly instead.
			if (source != UICheckbox.Source.Select)
			{
				return;
			}
			this._setMode(ShopWindow.Mode.FeaturedPackage);
		};
		this._categoryButtons.ForEach(delegate(ShopCategoryButton item)
		{
			item.onStateChange += delegate(bool state, UICheckbox.Source source)
			{
				if (source != UICheckbox.Source.Select)
				{
					return;
				}
				this._onCategoryButtonClicked(item);
			};
		});
	}
}
