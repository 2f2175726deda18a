/*
 * Confirms fusing donor units into a recipient unit. show() snapshots a clone of the recipient,
 * keeps the donor list and previews the experience gain by adding expDelta to a second clone, so
 * the caller's recipient is never changed. The fuse button checks the receipt's funds, registers
 * the enhance with the recipient and donor collection ids, runs it, and forwards the FusionResult
 * to onFusedDelegate. The cancel button reopens FusionHUD, and both buttons hide this window
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Ether;
using EtherGUI;
using Extensions;


public class FusionConfWindow : UIWindow
{
    [SerializeField]
    private GameObject _fuseButton;
    [SerializeField]
    private GameObject _cancelButton;
    [SerializeField]
    private GameObject _topPanel;
    [SerializeField]
    private UILabel _priceLbl;
    [SerializeField]
    private GameObject _pricePanel;
    [SerializeField]
    private UISprite m_priceIconGold, m_priceIconEther, m_priceIconMatter;
    [SerializeField]
    private UILabel _messageLbl;


    /// <summary>
    /// Kept by reference from show() and read only when the fuse runs.
    /// </summary>
    private List<UnitInstance> _donors;
    /// <summary>
    /// Recipient snapshot taken at show time; its CollectionId identifies the recipient to
    /// UnitProcessor.
    /// </summary>
    private UnitInstance _beforeCi;
    /// <summary>
    /// Checked with hasEnough() before fusing; show() replaces it with a new receipt on every call.
    /// </summary>
    private EtherWorldEconomicsManager.Receipt _price = new EtherWorldEconomicsManager.Receipt();


    /// <summary>
    /// Optional listener; _onFused invokes it only when it is assigned.
    /// </summary>
    public Action<FusionResult> onFusedDelegate;


    
    public void show(UnitInstance recipient, List<UnitInstance> donors, int expDelta)
    {
        show(WindowMode.Animated, null);
        _beforeCi = recipient.Clone();
        _donors = donors;

        this._price = new EtherWorldEconomicsManager.Receipt();

        // A second clone takes expDelta so the message can express the gain as a percent
        // difference from the snapshot while _beforeCi stays unchanged.
        UnitInstance tempCi = _beforeCi.Clone();
        tempCi.AddExperience(expDelta);
        _messageLbl.applyLocalizeDefault(UnitProcessor.GetExpDifferenceInPercents(_beforeCi, tempCi));

        // Price icons and panel start hidden on each show; the buttons and top panel are
        // re-enabled because a completed fuse hides them.
        UIForm.ui_setActiveRec(this.m_priceIconGold, false);
        UIForm.ui_setActiveRec(this.m_priceIconEther, false);
        UIForm.ui_setActiveRec(this.m_priceIconMatter, false);
        UIForm.ui_setActiveRec(this._pricePanel, false);

        UIForm.ui_setActiveRec(_cancelButton, true);
        UIForm.ui_setActiveRec(_fuseButton, true);
        UIForm.ui_setActiveRec(_topPanel, true);

        _fuseButton.GetComponentInChildren<UILabel>().text = Veltelix.Common.TextStorage.GetText("FusionWindow_Enhance");
    }

    
    protected override void onAwake()
    {
        getEventListener(_fuseButton).onClick += _onButtonClick;
        getEventListener(_cancelButton).onClick += _onButtonClick;
    }

    /// <summary>
    /// Single handler for both buttons, told apart by comparing the clicked object.
    /// </summary>
    private void _onButtonClick(GameObject go)
    {
        hide(WindowMode.Animated);

        if (go == _fuseButton)
        {
            // With insufficient funds only an info message is queued; the window is already hidden
            // and no fuse starts.
            if (!_price.hasEnough())
            {
                LogicTasksWrap.queueInfoMessageTask(Veltelix.Common.TextStorage.GetText("FusionWindow_NotEnoughGold"), "OK", string.Empty, null);
            }
            else
            {
                _fuse();
                // Once the fuse has started, the controls are hidden so they can't be pressed
                // again until the next show() turns them back on.
                UIForm.ui_setActiveRec(_cancelButton, false);
                UIForm.ui_setActiveRec(_fuseButton, false);
                UIForm.ui_setActiveRec(_topPanel, false);
                UIForm.ui_setActiveRec(_pricePanel, false);
            }
        }
        else if (go == _cancelButton)
        {
            EoUIRoot.get<FusionHUD>().show(WindowMode.NotAnimated, null);
        }
    }

    private void _fuse()
    {
        // UnitProcessor takes donors as collection ids, in donor-list order.
        List<int> collectionData = new List<int>();
        foreach (UnitInstance donor in _donors)
        {
            collectionData.Add(donor.CollectionId);
        }
        // The registration result picks a branch; Enchance then runs with _onFused as its
        // completion callback.
        UnitProcessor.EnhanceType _output = UnitProcessor.RegisterEnhance(_beforeCi.CollectionId, collectionData);

        if (_output == UnitProcessor.EnhanceType.Excellent)
        {
            UnitProcessor.Enchance(UnitProcessor.EnhanceType.Normal, _onFused);
        }
        else
        {
            UnitProcessor.Enchance(UnitProcessor.EnhanceType.Normal, _onFused);
        }
    }

    private void _onFused(FusionResult data)
    {
        if (onFusedDelegate != null)
        {
            onFusedDelegate(data);
        }
    }
}
