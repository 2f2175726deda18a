/*
 * Shows one shop offer in a UI slot and starts its purchase. A caller fills the slot through
 * setPackageAndPlaceHolder, which stores the package, its added package, the placeholder and the
 * server-time task, then redraws the price, image, name, sale badge and time-limit widgets.
 * onAwake wires the buy button, buy collider and info button to actions that read those stored
 * values at click time. It also subscribes to global crystal-purchase and 24-hour timer events
 * that redraw the price, and OnDestroy removes those listeners. Each frame onUpdate checks count
 * and time limits and can lock the buy button until the slot is filled again.
 */
using System;
using Veltelix.Common;
using Ether.Events;
using EtherGUI;
using Logic;
using SharedTypes;
using UnityEngine;


public class ShopPackageItem : UIForm
{
    [SerializeField] private UITexture         _texture;
    [SerializeField] private UISprite          _imageSprite;
    [SerializeField] private UILabel           _descriptionLabel;

    [SerializeField] private UIButton2       _buyButton;
    [SerializeField] private GameObject      _buyCollider;
    [SerializeField] private Collider        _infoButton;
    [SerializeField] private UILabelSymbolDrawer _priceLabel;
    [SerializeField] private UILabel           _quantityLabel;
    [SerializeField] private GameObject          _saleWidget;

    [SerializeField] private UILabel             _timeLabel;
    [SerializeField] private GameObject          _timeLimitSprite;
    
    protected ShopWindow     categoryWindow;
    /// <summary>
    /// Reset on each fill; onUpdate uses it to build the countdown text and to report when the time
    /// limit has run out.
    /// </summary>
    private   TimeChecker    timeChecker = new TimeChecker();
    /// <summary>
    /// Once true, onUpdate skips every check; only a fill with a non-null package and placeholder
    /// sets it back to false.
    /// </summary>
    private   bool           _disabled;

    private static UIForm.Event EVT_OUTDATE = UIForm.Event.get("EVT_OUTDATED");

    public StorePlaceHolder  placeHolder  { get; private set; }
    public GoodsPackage      package      { get; private set; }
    public GoodsPackage      packageAdd   { get; private set; }
    public UIButton2         buyButton    { get { return _buyButton; } }

    public ServerTimeRequestTask storeRequestTime { get; private set; }

    /// <summary>
    /// Returns false for an empty slot, so no id matches it.
    /// </summary>
    public bool isThisPackage(int packageId)
    {
        return this.package != null && package.goodsId == packageId;
    }

    protected override void onInitEvents()
    {
        this.registerEvent(ShopPackageItem.EVT_OUTDATE);
    }

    /// <summary>
    /// Walks up from the direct parent and keeps the first ancestor that has a ShopWindow. If none
    /// is found the field stays null, and the search runs again on the next call.
    /// </summary>
    private void _cacheCategoryWindow()
    {
        if (categoryWindow != null)
            return;
        
        Transform curTransform = transform.parent;
        while (curTransform != null)
        {
            categoryWindow = curTransform.gameObject.GetComponent<ShopWindow>();
            if (categoryWindow != null)
                break;
            
            curTransform = curTransform.parent;
        }
    }

    private void _setQuantity()
    {
    }
    
    /// <summary>
    /// A non-empty icon id is a sprite name in the tutorial shop and an image-cache key otherwise.
    /// An empty id, or a cache miss, hides both the texture and the sprite.
    /// </summary>
    private void _setImage()
    {
        string strLanguage = Veltelix.Common.TextStorage.Language.GetLanguageKey();

        _cacheCategoryWindow();

        if (!string.IsNullOrEmpty(placeHolder.iconLinkId))
        {
            if (!this.categoryWindow.tutorialShop)
            {
                var iimage = ImagesCache.Instance.GetImage(placeHolder.iconLinkId);
                if (iimage != null)
                {
                    ui_setActiveRec(_texture, true);
                    ui_setActiveRec(_imageSprite, false);
                    ImagesCache.SetUITextureAndSize(_texture, iimage);
                    return;
                }
            }
            else
            {
                ui_setActiveRec(_texture, false);
                ui_setActiveRec(_imageSprite, true);
                _imageSprite.spriteName = this.placeHolder.iconLinkId;
                _imageSprite.MakePixelPerfect();
                return;
            }

        }

        // Reached when the icon id is empty or the cached image is not available yet.
        ui_setActiveRec(_texture, false);
        if (_imageSprite != null)
        {
            ui_setActiveRec(_imageSprite, false);
        }

    }

    private void _setText()
    {
        if (_descriptionLabel == null)
            return;

        string strLanguage;
        strLanguage = Veltelix.Common.TextStorage.Language.GetLanguageKey();

        string name;
        // The label shows "null" when there is no placeholder or no name for the current language
        // key.
        if (placeHolder == null || !placeHolder.name.TryGetValue(strLanguage, out name))
            name = "null";
        _descriptionLabel.text = name;
    }

    private void _setSale()
    {
        if (_saleWidget == null)
            return;

        // The badge shows only for a positive discount, so a discount of zero hides it.
        ui_setActiveRec(_saleWidget, package.discount > 0);
    }
    
    private void _setLimited()
    {
        if (_timeLimitSprite != null)
            ui_setActiveRec(_timeLimitSprite, placeHolder.isTimeLimit);
        ui_setActiveRec(_timeLabel, placeHolder.isTimeLimit);
    }
    
    /// <summary>
    /// Passing nulls takes the else branch, so package and placeHolder are cleared while
    /// packageAdd, storeRequestTime and the widgets keep their old values; onUpdate then stops at
    /// its placeHolder check.
    /// </summary>
    public void clearContent() { setPackageAndPlaceHolder(null, null, null, null); }
    public void setPackageAndPlaceHolder(GoodsPackage package, GoodsPackage packageAdd, StorePlaceHolder placeHolder, ServerTimeRequestTask storeRequestTime)
    {
        // Both a package and a placeholder are needed; if either is null the slot is emptied.
        if (package != null && placeHolder != null)
        {
            this.package = package;
            this.packageAdd = packageAdd;
            this.placeHolder = placeHolder;
            this.storeRequestTime =  storeRequestTime;

            // Resets the countdown state before onUpdate checks the new offer's time limit.
            this.timeChecker.ClearTime();

            _setQuantity();

            ShopHelper.setPriceAndCurrency(package, _priceLabel);
            _setImage();
            _setText();
            _setSale();
            _setLimited();

            // Unlocks a slot that an earlier offer's count or time limit had locked.
            SetBuyButtonDisabled( false ) ;
        }
        else
        {
            this.package = null;
            this.placeHolder = null;
        }
    }

    protected override void onAwake()
    {
        // In the tutorial shop the purchase goes to the tutorial helper. Otherwise a user who is
        // offline or not authorized gets a message and the shop window closes. An online user
        // queues a purchase task for the package quantity and placeholder id.
        Action buyAction = () =>
        {
            _cacheCategoryWindow();
            if (!this.categoryWindow.tutorialShop)
            {
                if (OnlineStatus.isOnlineAndAuthorized == false)
                {
                    string titleMsg = TextStorage.GetText("MsgStoreNoConnectionTitle");
                    LogicTasksWrap.queueInfoMessageTask(TextStorage.GetText("shop_unavailable_offline"), string.Empty, titleMsg);
                    categoryWindow.hide();
                    return;
                }
                
                // Kept as a delegate so the same purchase can run at once or be handed to the
                // ether-offer transition.
                Action purchaseAction = () => GameCore.Session.TaskManager.addTask(new PurchaseLogicTask(null, package, package.quantity, placeHolder.id));
                if (package.resourceType == SharedTypes.UserResource.ETHER)
                {
                    // Consumable packages are checked against their current crystal cost instead
                    // of the base cost.
                    int realPrice = package.cost;
                    if (package.IsConsumables())
                        realPrice = package.GetActualCrystalsCost();

                    // When the balance is short, the required price and the purchase are passed to
                    // the ether offer; other resource types skip this balance check.
                    if (!UserData.Stats.IsResEnough(UserResource.ETHER, realPrice))
                    {
                        MetagameGui.TransitionToEtherOffer(realPrice, purchaseAction);
                    }
                    else
                    {
                        purchaseAction();
                    }
                }
                else
                {
                    purchaseAction();
                }
            }
            else
            {
                TutorialShopHelper.purchase(package);
            }
        };

        if (_buyButton != null)
            _buyButton.onAction += buyAction;
        
        if (_buyCollider != null)
            getEventListener(_buyCollider).onClick += (go) => buyAction();
        
        if (_infoButton != null)
            getEventListener(_infoButton).onClick += go =>
                {
                    // The preview gets the values stored at the moment of the click.
                    EoUIRoot.get<OfferPreviewWindow>().SetContent(package, packageAdd, placeHolder, storeRequestTime, categoryWindow);
                    EoUIRoot.get<OfferPreviewWindow>().show();
                };

        // These subscriptions are paired with the removals in OnDestroy.
        GameCore.Session.globalEventSystem.addListener<CrystalsBought>(_onCrystalsBought);
        GameCore.Session.globalEventSystem.addListener<Timer24Complete>(_onTimer24);
    }

    private void OnDestroy()
    {
        // The session is dropped when the app quits, before its objects are destroyed.
        if (GameCore.Session == null)
            return;

        GameCore.Session.globalEventSystem.removeListener<CrystalsBought>(_onCrystalsBought);
        GameCore.Session.globalEventSystem.removeListener<Timer24Complete>(_onTimer24);
    }

    private void updateCrystalsCost(GoodsPackage goodsPackage, int quantity)
    {
    }

    /// <summary>
    /// A bought goods id that matches either the main or the added package updates that package's
    /// crystal cost from the quantity and the order of the highest unlocked main mission. The label
    /// always shows the main package's price.
    /// </summary>
    private void _onCrystalsBought(CrystalsBought evt)
    {
        if (package != null && package.goodsId == evt.goodsId)
        {
            package.UpdateCrystalsCost(evt.quantity, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            ShopHelper.setPriceAndCurrency(package, _priceLabel);
        }
        if (packageAdd != null && packageAdd.goodsId == evt.goodsId)
        {
            packageAdd.UpdateCrystalsCost(evt.quantity, GameMission.GetOrder(UserData.Stats.MaxUnlockedMainMissionId));
            if (package != null)
                ShopHelper.setPriceAndCurrency(package, _priceLabel);
        }
    }

    private void _onTimer24(Timer24Complete evt)
    {
        
        // The price is redrawn only when the main package or the added package is consumable.
        if (package != null && (package.IsConsumables() || (packageAdd != null && packageAdd.IsConsumables())))
        {
            ShopHelper.setPriceAndCurrency(package, _priceLabel);
        }
    }

    public void clearTextureReferences()
    {
        _texture.mainTexture = null;
    }

    /// <summary>
    /// Checks run in this order: lock state, window state, placeholder, count limit, then time
    /// limit.
    /// </summary>
    protected override void onUpdate()
    {
        if (_disabled)
        {
            return;
        }
        // Checks pause while the shop window is neither active nor animating in; if the window is
        // not cached yet, the checks still run.
        if (this.categoryWindow != null && categoryWindow.windowState != UIWindow.WindowState.Active && categoryWindow.windowState != UIWindow.WindowState.ShowAnimation)
        {
            return;
        }

        if (placeHolder == null)
            return;

        // Example: with maxCount 3, the third recorded sale for this placeholder id locks the
        // button.
        if (placeHolder.isCountLimit && UserData.Stats.GetOrCreateStoreItemState(placeHolder.id).unitsSold >= placeHolder.maxCount)
        {
            SetBuyButtonDisabled(true);
        }


        if (!placeHolder.isTimeLimit)
            return;

        string strTime = null;
        // The label still gets this frame's text after the limit expires; after that, the lock
        // stops all updates.
        if (!timeChecker.CheckAndSetTimer(placeHolder.maxTime, storeRequestTime.currentTime, out strTime))
        {
            SetBuyButtonDisabled(true);
        }
        _timeLabel.text = strTime;
    }

    /// <summary>
    /// Keeps the lock flag and the button's enabled state in step.
    /// </summary>
    private void SetBuyButtonDisabled( bool flag )
    {
        _disabled = flag;
        _buyButton.isEnabled = !flag;
    }
}
