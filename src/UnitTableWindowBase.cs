/*
 * Shows the player's units as a scrollable grid of pooled card slots, and lets them be picked,
 * sorted and filtered for a selection task that a pluggable ISelectLogic defines.
 * show(ISelectLogic) must store the logic first, because onWindowShow and nearly every handler
 * read it. The show sequence then fills the grid from the slot pool, filters, sorts, and one frame
 * later plays the cards into place. The sort and filter checkboxes wired in onAwake write sortBy,
 * filterRace and filterDevStatus and rerun _setSort or _filter. Sold units send their cards back
 * to the pool, and hiding destroys every slot.
 */
using Ether.Events;
using Veltelix.Battle;
using Veltelix.BattleLogic;
using Veltelix.Common;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Event = UIForm.Event;

public abstract class UnitTableWindowBase : UIWindow
{
    /// <summary>
    /// The three button events are registered here so that the apply, cancel and shop handlers can
    /// raise them with fireEvent.
    /// </summary>
    protected override void onInitEvents()
    {
        base.onInitEvents();
        this.registerEvent(UnitTableWindowBase.EVT_BUTTON_CANCEL_CLICK);
        this.registerEvent(UnitTableWindowBase.EVT_BUTTON_OK_CLICK);
        this.registerEvent(UnitTableWindowBase.EVT_BUTTON_SHOP_CLICK);
    }

    public FusionCreatureSlot creatureSlotPrefab
    {
        get
        {
            return this._slotPrefab;
        }
    }

    /// <summary>
    /// Every click and checkbox handler lets input through when this is true or when the static
    /// selectionEnabled flag is true.
    /// </summary>
    public static bool isFocusActive
    {
        get
        {
            return EoUIRoot.get<FocusWidget>().isActive();
        }
    }

    /// <summary>
    /// Reads false while no select logic has been set.
    /// </summary>
    public bool IsFloating
    {
        get
        {
            return this._selectLogic != null && this._selectLogic.IsFloating;
        }
    }

    /// <summary>
    /// Keys in priority order: the logic's defaultSort, then attack with passive bonus descending,
    /// then unit type ascending, then CollectionId descending. Example: defaultSort gives 0 and the
    /// attacks are 120 for ui1 and 90 for ui2; 90.CompareTo(120) is -1, so ui1 comes first.
    /// </summary>
    public int sortByAttack(UnitInstance ui1, UnitInstance ui2)
    {
        int counterResult = this._selectLogic.defaultSort(ui1, ui2);
        int attackResult = ui2.AttackWithPassiveBonus.CompareTo(ui1.AttackWithPassiveBonus);
        int typeResult = UnitTableWindowBase.sortByType(ui1, ui2);
        int collectionIdResult = UnitTableWindowBase.sortByCollectionId(ui1, ui2);
        return (counterResult != 0) ? counterResult : ((attackResult != 0) ? attackResult : ((typeResult != 0) ? typeResult : collectionIdResult));
    }

    /// <summary>
    /// Descending by CollectionId, because ui2 is compared to ui1. Ids 5 and 9 give 9.CompareTo(5)
    /// = 1, so the unit with id 9 comes first. The instance sorts use this as their last
    /// tie-breaker.
    /// </summary>
    public static int sortByCollectionId(UnitInstance ui1, UnitInstance ui2)
    {
        return ui2.CollectionId.CompareTo(ui1.CollectionId);
    }

    /// <summary>
    /// Descending by UnitId, the same way sortByCollectionId orders by collection id.
    /// </summary>
    public static int sortById(UnitInstance ui1, UnitInstance ui2)
    {
        return ui2.UnitId.CompareTo(ui1.UnitId);
    }

    /// <summary>
    /// Has the same key chain as sortByAttack, with health including passive bonus in the attack
    /// position.
    /// </summary>
    public int sortByHealth(UnitInstance ui1, UnitInstance ui2)
    {
        int counterResult = this._selectLogic.defaultSort(ui1, ui2);
        int healthResult = ui2.HealthWithPassiveBonus.CompareTo(ui1.HealthWithPassiveBonus);
        int typeResult = UnitTableWindowBase.sortByType(ui1, ui2);
        int collectionIdResult = UnitTableWindowBase.sortByCollectionId(ui1, ui2);
        return (counterResult != 0) ? counterResult : ((healthResult != 0) ? healthResult : ((typeResult != 0) ? typeResult : collectionIdResult));
    }

    /// <summary>
    /// Has the same key chain as sortByAttack, with level descending in the attack position.
    /// </summary>
    public int sortByLevel(UnitInstance ui1, UnitInstance ui2)
    {
        int counterResult = this._selectLogic.defaultSort(ui1, ui2);
        int levelResult = ui2.Level.CompareTo(ui1.Level);
        int typeResult = UnitTableWindowBase.sortByType(ui1, ui2);
        int collectionIdResult = UnitTableWindowBase.sortByCollectionId(ui1, ui2);
        return (counterResult != 0) ? counterResult : ((levelResult != 0) ? levelResult : ((typeResult != 0) ? typeResult : collectionIdResult));
    }

    /// <summary>
    /// Ascending by unit name with string.CompareTo, which is culture-sensitive.
    /// </summary>
    public static int sortByName(UnitInstance ui1, UnitInstance ui2)
    {
        return ui1.UnitData.Name.CompareTo(ui2.UnitData.Name);
    }

    /// <summary>
    /// Rarity descending first; Enum.CompareTo compares the underlying values. Then level
    /// descending, then CollectionId descending. Unlike the other instance sorts it has no
    /// unit-type step. The logic's defaultSort still takes priority.
    /// </summary>
    public int sortByRarity(UnitInstance ui1, UnitInstance ui2)
    {
        int counterResult = this._selectLogic.defaultSort(ui1, ui2);
        int rarityResult = ((Enum)ui2.Rarity).CompareTo(ui1.Rarity);
        int levelResult = ui2.Level.CompareTo(ui1.Level);
        int collectionIdResult = UnitTableWindowBase.sortByCollectionId(ui1, ui2);
        return (counterResult != 0) ? counterResult : ((rarityResult != 0) ? rarityResult : ((levelResult != 0) ? levelResult : collectionIdResult));
    }

    /// <summary>
    /// Ascending by unit type. Only the sign of the difference matters: types 2 and 5 give -3, so
    /// ui1 comes first.
    /// </summary>
    public static int sortByType(UnitInstance ui1, UnitInstance ui2)
    {
        return (int)(ui1.UnitData.Type - ui2.UnitData.Type);
    }

    /// <summary>
    /// Stores the comparison in sortBy, which UpdateLabels and _cardsFill read back later. It then
    /// installs a grid sort that treats two slots with the same CollectionId (other than -1) as
    /// equal and defers every other pair to the comparison. Reposition lays the cards out before
    /// the scroll bounds are recalculated, because the bounds depend on the new positions. The view
    /// is then scrolled to the top and clamped.
    /// </summary>
    private void _setSort(Comparison<UnitInstance> sort, bool stable = true)
    {

        this.sortBy = sort;

        this._grid.customSort = ((Transform t1, Transform t2) => {

            FusionCreatureSlot slot1 = t1.GetComponent<FusionCreatureSlot>();
            FusionCreatureSlot slot2 = t2.GetComponent<FusionCreatureSlot>();
            if (slot1.unitInstance.CollectionId == slot2.unitInstance.CollectionId && slot1.unitInstance.CollectionId != -1)
            {
                return 0;
            }
            return sort(slot1.unitInstance, slot2.unitInstance);
        });
        this._grid.Reposition();
        this._scrollView.RecalculateBounds();
        this._scrollView.SetDragAmountY(0f, false);
        this._scrollView.RestrictWithinBounds(true);
    }

    /// <summary>
    /// A null argument relabels every active slot in the grid; otherwise only the matching slot is
    /// relabelled. Unity's GetComponentsInChildren without includeInactive skips hidden slots.
    /// </summary>
    private void SetLvlLabel(FusionCreatureSlot singleSlot = null)
    {
        FusionCreatureSlot[] componentsInChildren = this._grid.GetComponentsInChildren<FusionCreatureSlot>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            FusionCreatureSlot fusionCreatureSlot = componentsInChildren[i];
            if (singleSlot == null || singleSlot == fusionCreatureSlot)
            {
                fusionCreatureSlot.SetLevelLabel(fusionCreatureSlot.unitInstance);
            }
        }
    }

    /// <summary>
    /// Builds the slot text as "HP " plus the health with passive bonus, for example "HP 340".
    /// </summary>
    private void SetHPLabel(FusionCreatureSlot singleSlot = null)
    {
        FusionCreatureSlot[] componentsInChildren = this._grid.GetComponentsInChildren<FusionCreatureSlot>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            FusionCreatureSlot fusionCreatureSlot = componentsInChildren[i];
            if (singleSlot == null || singleSlot == fusionCreatureSlot)
            {
                fusionCreatureSlot.SetLevelLabelText("HP " + fusionCreatureSlot.unitInstance.HealthWithPassiveBonus);
            }
        }
    }

    /// <summary>
    /// Builds the slot text as "ATK " plus the attack with passive bonus.
    /// </summary>
    private void SetAtkLabel(FusionCreatureSlot singleSlot = null)
    {
        FusionCreatureSlot[] componentsInChildren = this._grid.GetComponentsInChildren<FusionCreatureSlot>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            FusionCreatureSlot fusionCreatureSlot = componentsInChildren[i];
            if (singleSlot == null || singleSlot == fusionCreatureSlot)
            {
                fusionCreatureSlot.SetLevelLabelText("ATK " + fusionCreatureSlot.unitInstance.AttackWithPassiveBonus);
            }
        }
    }

    /// <summary>
    /// Used for the rarity sort; it writes the level label through SetLevelLabel, just as
    /// SetLvlLabel does.
    /// </summary>
    private void SetRarityLabel(FusionCreatureSlot singleSlot = null)
    {
        FusionCreatureSlot[] componentsInChildren = this._grid.GetComponentsInChildren<FusionCreatureSlot>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            FusionCreatureSlot fusionCreatureSlot = componentsInChildren[i];
            if (singleSlot == null || singleSlot == fusionCreatureSlot)
            {
                fusionCreatureSlot.SetLevelLabel(fusionCreatureSlot.unitInstance);
            }
        }
    }

    /// <summary>
    /// Shows on one slot the stat the grid is sorted by: attack or health, else the level.
    /// </summary>
    public void UpdateLabels(FusionCreatureSlot slot)
    {
        // Delegate equality compares both the target and the method. This branch therefore matches
        // only when sortBy was built from this instance's sortByAttack, as _setSort does when it
        // is called from the checkbox callbacks.
        if (this.sortBy == new Comparison<UnitInstance>(this.sortByAttack))
        {
            this.SetAtkLabel(slot);
        }
        else if (this.sortBy == new Comparison<UnitInstance>(this.sortByHealth))
        {
            this.SetHPLabel(slot);
        }
        else
        {
            this.SetLvlLabel(slot);
        }
    }

    /// <summary>
    /// Reads the visibility flag that _filter and _returnSlot maintain on each slot.
    /// </summary>
    private bool _isActive(Transform t)
    {
        FusionCreatureSlot fusionCreatureSlot = t.GetComponent<FusionCreatureSlot>();
        return fusionCreatureSlot.shouldBeActive;
    }

    /// <summary>
    /// Keeps a unit only if the logic's defaultFilter accepts it and it matches each filter that is
    /// set; a null filter places no limit on its field. Example: filterRace is Vital and
    /// filterDevStatus is null, so units that pass defaultFilter and have race Vital are kept.
    /// </summary>
    internal void _filter(bool resetDrag = true)
    {
        this._filter(delegate (UnitInstance ui)
        {
            return this._selectLogic.defaultFilter(ui) && (!this.filterRace.HasValue || ui.UnitData.Race == this.filterRace.Value) && (!this.filterDevStatus.HasValue || ui.UnitData.DevStatus == this.filterDevStatus.Value);
        }, resetDrag);
    }

    /// <summary>
    /// Iterating the grid transform visits every child, hidden ones included. refreshPanels runs
    /// only for slots that change from hidden to shown. The bounds are recalculated so scrolling
    /// reflects the visible set. resetDrag false keeps the current scroll position. This method
    /// does not call Reposition; the race-filter callback and UpdateCardsList call it afterwards.
    /// </summary>
    private void _filter(Predicate<UnitInstance> predicate, bool resetDrag)
    {
        foreach (Transform transform in this._grid.transform)
        {
            FusionCreatureSlot component = transform.GetComponent<FusionCreatureSlot>();
            if (predicate(component.unitInstance))
            {
                if (!component.shouldBeActive)
                {
                    component.shouldBeActive = true;
                    component.refreshPanels();
                }
                else
                {
                    component.shouldBeActive = true;
                }
            }
            else
            {
                component.shouldBeActive = false;
            }
        }
        this._scrollView.RecalculateBounds();
        if (resetDrag)
        {
            this._scrollView.SetDragAmountY(0f, false);
        }
        this._scrollView.RestrictWithinBounds(true);
        this._selectLogic.updateWidgetStates();
    }

    /// <summary>
    /// _getSlot attaches this handler to every slot it creates. The logic applies the click, then
    /// refreshes its widget states.
    /// </summary>
    public void _onSlotClick(FusionCreatureSlot slot)
    {
        if (!UnitTableWindowBase.selectionEnabled && !UnitTableWindowBase.isFocusActive)
        {
            return;
        }
        this._selectLogic.onSlotClick(slot);
        this._selectLogic.updateWidgetStates();
    }

    /// <summary>
    /// Raises the OK event and hides the window without animation before the logic's onApplyClick
    /// runs.
    /// </summary>
    private void _onApplyClick(GameObject go)
    {
        if (!UnitTableWindowBase.selectionEnabled && !UnitTableWindowBase.isFocusActive)
        {
            return;
        }
        this.fireEvent(UnitTableWindowBase.EVT_BUTTON_OK_CLICK, new object[0]);
        this.hide(UIWindow.WindowMode.NotAnimated);
        this._selectLogic.onApplyClick();
    }

    /// <summary>
    /// GetType() comparisons match exact types only, so the fusion selection's feeder and base
    /// units are cleared only for a FusionSelectLogic holding a FusionSelection. The clearing
    /// happens before the logic's onCancelClick runs.
    /// </summary>
    protected void _onResetButton(GameObject go)
    {
        if (!UnitTableWindowBase.selectionEnabled && !UnitTableWindowBase.isFocusActive)
        {
            return;
        }
        this.fireEvent(UnitTableWindowBase.EVT_BUTTON_CANCEL_CLICK, new object[0]);
        if (this._selectLogic.GetType() == typeof(FusionSelectLogic) && this._selectLogic.selection.GetType() == typeof(UnitProcessor.FusionSelection))
        {
            ((UnitProcessor.FusionSelection)this._selectLogic.selection).clearAddUnits();
            ((UnitProcessor.FusionSelection)this._selectLogic.selection).clearBaseUnit();
        }
        this._selectLogic.onCancelClick();
    }

    /// <summary>
    /// Raises the shop event, then moves to the store; this handler does not hide the window.
    /// </summary>
    protected void _onShopButton(GameObject go)
    {
        if (!UnitTableWindowBase.selectionEnabled && !UnitTableWindowBase.isFocusActive)
        {
            return;
        }
        this.fireEvent(UnitTableWindowBase.EVT_BUTTON_SHOP_CLICK, new object[0]);
        MetagameGui.TransitionToStore();
    }

    /// <summary>
    /// onWindowShow subscribes this handler to the session-wide event system, and it does nothing
    /// while the window is inactive. Each miss resets the loop variable to null, so after the loop
    /// it holds a slot only when one has the sold CollectionId. The card goes back to the pool, the
    /// selection is told about the sale, and the grid is relaid.
    /// </summary>
    private void _onUnitSold(UnitSoldEventData evt)
    {
        if (!this.isActive())
        {
            return;
        }
        FusionCreatureSlot fusionCreatureSlot = null;
        foreach (object obj in this._grid.transform)
        {
            Transform transform = (Transform)obj;
            fusionCreatureSlot = transform.GetComponent<FusionCreatureSlot>();
            if (fusionCreatureSlot.unitInstance.CollectionId == evt.collectionId)
            {
                break;
            }
            fusionCreatureSlot = null;
        }
        if (fusionCreatureSlot != null)
        {
            this._returnSlot(fusionCreatureSlot);
            this._selectLogic.selection.onUnitSold(evt.collectionId);
            this._grid.Reposition();
            this._selectLogic.updateWidgetStates();
        }
    }

    /// <summary>
    /// The pool is a LIFO stack. When it is empty, a fresh prefab instance gets the click handler
    /// and is pushed, so one Peek/Pop path serves both cases. The popped slot is marked visible but
    /// is not parented; callers must move it under the grid.
    /// </summary>
    private FusionCreatureSlot _getSlot()
    {
        if (this._pool.Count == 0)
        {
            FusionCreatureSlot fusionCreatureSlot = UnityEngine.Object.Instantiate(this._slotPrefab) as FusionCreatureSlot;
            fusionCreatureSlot.onSlotClick = new Action<FusionCreatureSlot>(this._onSlotClick);
            this._pool.Push(fusionCreatureSlot);
        }
        this._pool.Peek().shouldBeActive = true;
        return this._pool.Pop();
    }

    /// <summary>
    /// Resets the slot's state, color inheritance and visibility before it is pooled. The pool
    /// parent is created lazily under this window with unit scale and zero position. Reparenting
    /// takes the slot out of the grid, so later grid iteration no longer sees it.
    /// </summary>
    private void _returnSlot(FusionCreatureSlot slot)
    {
        slot.state = FusionCreatureSlot.State.NORMAL;
        slot.inheritColor = true;
        slot.shouldBeActive = false;
        this._pool.Push(slot);
        if (this._poolParent == null)
        {
            GameObject gameObject = new GameObject();
            this._poolParent = gameObject.transform;
            this._poolParent.parent = base.transform;
            this._poolParent.localScale = Vector3.one;
            this._poolParent.localPosition = Vector3.zero;
        }
        slot.transform.parent = this._poolParent;
    }

    /// <summary>
    /// Only Normal and FusionFeeders move the grid parent; the other TablePosition values leave it
    /// where it is.
    /// </summary>
    private void _updateTablePosition()
    {
        switch (this._selectLogic.getTablePosition())
        {
            case UnitTableWindowBase.TablePosition.Normal:
                this._gridParent.localPosition = this._noBasePosition;
                break;
            case UnitTableWindowBase.TablePosition.FusionFeeders:
                this._gridParent.localPosition = this._topGridPosition;
                break;
        }
    }

    /// <summary>
    /// Runs only for an exact FusionSelectLogic. The slot scan passes true, so hidden cards count
    /// too. A card is added only for a unit whose CollectionId has no card yet, which means
    /// repeated calls do not duplicate cards. Unlike onWindowShow, it adds cards without checking
    /// defaultFilter first; the _filter pass that follows hides the ones that fail it. It passes
    /// false, so the scroll position is kept.
    /// </summary>
    public void UpdateCardsList()
    {
        if (this._selectLogic.GetType() != typeof(FusionSelectLogic))
        {
            return;
        }

        FusionCreatureSlot[] slots = this._grid.GetComponentsInChildren<FusionCreatureSlot>(true);
        var slotCreatureIds = new HashSet<int>();
        foreach (FusionCreatureSlot slot in slots)
        {
            if (slot != null && slot.unitInstance != null)
            {
                slotCreatureIds.Add(slot.unitInstance.CollectionId);
            }
        }

        foreach (UnitInstance unitInstance in this._selectLogic.units)
        {
            if (!slotCreatureIds.Contains(unitInstance.CollectionId))
            {
                FusionCreatureSlot slot = this._getSlot();
                slot.transform.parent = this._grid.transform;
                slot.transform.localScale = Vector3.one;
                slot.transform.localPosition = Vector3.zero;
                UIForm.ui_setActiveRec(slot, false);
                UIForm.ui_setActiveRec(slot, true);
                slot.setContent(unitInstance);
            }
        }
        this._filter(false);
        this._grid.Reposition();
        this._selectLogic.updateWidgetStates();
    }

    /// <summary>
    /// Covers the three race checkboxes and the four sort checkboxes only; the dev-status
    /// checkboxes are not touched. _cardsFill turns these off while cards animate in and turns them
    /// back on in its completion callback.
    /// </summary>
    public void SetFiltersInteractiveMode(bool mode)
    {
        this._filterChaotButton.collider.enabled = mode;
        this._filterKinetButton.collider.enabled = mode;
        this._filterVitalButton.collider.enabled = mode;

        this._sortByLevelButton.collider.enabled = mode;
        this._sortByAttackButton.collider.enabled = mode;
        this._sortByHealthButton.collider.enabled = mode;
        this._sortByRarityButton.collider.enabled = mode;
    }

    /// <summary>
    /// Sends an "OnPress" message carrying the active flag to the checkbox for the chosen sort.
    /// Every declared SortType value has a case, so the error branch is reached only by values
    /// outside the enum.
    /// </summary>
    public void SetSort(SortType sortType, bool active)
    {
        switch (sortType)
        {
            case SortType.Rarity:
                this._sortByRarityButton.SendMessage("OnPress", active);
                break;
            case SortType.Level:
                this._sortByLevelButton.SendMessage("OnPress", active);
                break;
            case SortType.Attack:
                this._sortByAttackButton.SendMessage("OnPress", active);
                break;
            case SortType.Health:
                this._sortByHealthButton.SendMessage("OnPress", active);
                break;
            default:
                Debug.LogError(string.Format("Case for {0} not implemented", sortType));
                break;
        }
    }

    /// <summary>
    /// Button listeners are attached only for buttons that are assigned. Each sort callback runs
    /// for non-script changes, or for script changes while selection is enabled or focus is active.
    /// Only script-sourced changes re-sort: true selects that column's comparison and false falls
    /// back to the logic's defaultSort. Every change that passes the gate updates the sort label,
    /// built as the name text followed by the type text, and relabels every slot.
    /// </summary>
    protected override void onAwake()
    {
        if (this._applyButton != null)
        {
            base.getEventListener(this._applyButton).onClick += this._onApplyClick;
        }
        if (this._cancelButton != null)
        {
            base.getEventListener(this._cancelButton).onClick += this._onResetButton;
        }
        if (this._shopButton != null)
        {
            base.getEventListener(this._shopButton).onClick += this._onShopButton;
        }
        this._sortByLevelButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    this._setSort(state ? new Comparison<UnitInstance>(this.sortByLevel) : this._selectLogic.defaultSort, true);
                }
                this.SetSortLabelText(TextStorage.GetText(UnitTableWindowBase.SORT_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.SORT_BY_LVL_KEY));
                this.SetLvlLabel(null);
            }
        };
        this._sortByAttackButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    this._setSort(state ? new Comparison<UnitInstance>(this.sortByAttack) : this._selectLogic.defaultSort, true);
                }
                this.SetSortLabelText(TextStorage.GetText(UnitTableWindowBase.SORT_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.SORT_BY_ATTACK_KEY));
                this.SetAtkLabel(null);
            }
        };
        this._sortByHealthButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    this._setSort(state ? new Comparison<UnitInstance>(this.sortByHealth) : this._selectLogic.defaultSort, true);
                }
                this.SetSortLabelText(TextStorage.GetText(UnitTableWindowBase.SORT_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.SORT_BY_HP_KEY));
                this.SetHPLabel(null);
            }
        };
        this._sortByRarityButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    this._setSort(state ? new Comparison<UnitInstance>(this.sortByRarity) : this._selectLogic.defaultSort, true);
                }
                this.SetSortLabelText(TextStorage.GetText(UnitTableWindowBase.SORT_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.SORT_BY_RARITY_KEY));
                this.SetRarityLabel(null);
            }
        };
        // Shared by the three race checkboxes. It sets or clears filterRace, refilters with the
        // scroll reset to the top, and relays the grid after the visibility change.
        Action<UnitRace, bool> onFilter = delegate(UnitRace race, bool state)
        {
            if (state)
            {
                this.filterRace = new UnitRace?(race);
            }
            else
            {
                this.filterRace = default(UnitRace?);
            }
            this._filter(true);
            this._grid.Reposition();
        };
        // Only script-sourced changes alter the actual filter. The label and m_currentFilter
        // (exposed as filterMode) follow the checkbox state: checked gives this race, unchecked
        // gives NoRace. The chaot and kinet callbacks below follow the same pattern.
        this._filterVitalButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    onFilter(UnitRace.Vital, state);
                }
                if (state)
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_VITAL_KEY));
                    this.m_currentFilter = UnitRace.Vital;
                }
                else
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_DISABLED_KEY));
                    this.m_currentFilter = UnitRace.NoRace;
                }
            }
        };
        this._filterChaotButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    onFilter(UnitRace.Chaot, state);
                }
                if (state)
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_CHAOT_KEY));
                    this.m_currentFilter = UnitRace.Chaot;
                }
                else
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_DISABLED_KEY));
                    this.m_currentFilter = UnitRace.NoRace;
                }
            }
        };
        this._filterKinetButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source != UICheckbox.Source.Script || UnitTableWindowBase.selectionEnabled || UnitTableWindowBase.isFocusActive)
            {
                if (source == UICheckbox.Source.Script)
                {
                    onFilter(UnitRace.Kinet, state);
                }
                if (state)
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_KINET_KEY));
                    this.m_currentFilter = UnitRace.Kinet;
                }
                else
                {
                    this.SetFilterLabelText(TextStorage.GetText(UnitTableWindowBase.FILTER_NAME_KEY) + TextStorage.GetText(UnitTableWindowBase.FILTER_DISABLED_KEY));
                    this.m_currentFilter = UnitRace.NoRace;
                }
            }
        };
        // Works like the race filter callback, but writes filterDevStatus and does not reposition
        // the grid.
        Action<UnitDevStatus, bool> onDevFilter = delegate(UnitDevStatus status, bool state)
        {
            if (state)
            {
                this.filterDevStatus = new UnitDevStatus?(status);
            }
            else
            {
                this.filterDevStatus = default(UnitDevStatus?);
            }
            this._filter(true);
        };
        // The dev-status checkboxes react only to script-sourced changes. They have no selection
        // or focus gate and update no label.
        this._devFilterApprovedButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source == UICheckbox.Source.Script)
            {
                onDevFilter(UnitDevStatus.Approved, state);
            }
        };
        this._devFilterForAnimationApproveButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source == UICheckbox.Source.Script)
            {
                onDevFilter(UnitDevStatus.ForAnimationApproval, state);
            }
        };
        this._devFilterForEffectApproveButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source == UICheckbox.Source.Script)
            {
                onDevFilter(UnitDevStatus.ForEffectApproval, state);
            }
        };
        this._devFilterWorkInProgressButton.onStateChange = delegate(bool state, UICheckbox.Source source)
        {
            if (source == UICheckbox.Source.Script)
            {
                onDevFilter(UnitDevStatus.WorkInProgress, state);
            }
        };
    }

    /// <summary>
    /// Both hint objects are optional, and a null one is skipped. The fusion modes and NoCreatures
    /// show fusionText with text looked up from a key; NoCreatures also reformats the text with the
    /// UI camera. onSetHintMode is then called for every mode.
    /// </summary>
    public void setHintTextMode(UnitTableWindowBase.HintTextMode mode)
    {
        switch (mode)
        {
            case UnitTableWindowBase.HintTextMode.None:
                if (this.selectUnitsText != null)
                {
                    UIForm.ui_setActiveRec(this.selectUnitsText, false);
                }
                if (this.fusionText != null)
                {
                    UIForm.ui_setActiveRec(this.fusionText, false);
                }
                break;
            case UnitTableWindowBase.HintTextMode.PassiveAbility:
                if (this.selectUnitsText != null)
                {
                    UIForm.ui_setActiveRec(this.selectUnitsText, true);
                }
                if (this.fusionText != null)
                {
                    UIForm.ui_setActiveRec(this.fusionText, false);
                }
                break;
            case UnitTableWindowBase.HintTextMode.Fusion_Base:
                if (this.selectUnitsText != null)
                {
                    UIForm.ui_setActiveRec(this.selectUnitsText, false);
                }
                if (this.fusionText != null)
                {
                    UIForm.ui_setActiveRec(this.fusionText, true);
                    this.fusionText.GetComponentInChildren<BitmapMeshText>().Text = TextStorage.GetText("FusionSelectBaseHint");
                }
                break;
            case UnitTableWindowBase.HintTextMode.Fusion_Feeder:
                if (this.selectUnitsText != null)
                {
                    UIForm.ui_setActiveRec(this.selectUnitsText, false);
                }
                if (this.fusionText != null)
                {
                    UIForm.ui_setActiveRec(this.fusionText, true);
                    this.fusionText.GetComponentInChildren<BitmapMeshText>().Text = TextStorage.GetText("FusionSelectFeedersHint");
                }
                break;
            case UnitTableWindowBase.HintTextMode.NoCreatures:
                if (this.selectUnitsText != null)
                {
                    UIForm.ui_setActiveRec(this.selectUnitsText, false);
                }
                if (this.fusionText != null)
                {
                    UIForm.ui_setActiveRec(this.fusionText, true);
                    BitmapMeshText componentInChildren = this.fusionText.GetComponentInChildren<BitmapMeshText>();
                    componentInChildren.Text = TextStorage.GetText("no_such_creatures_key");
                    componentInChildren.Format(EoUIRoot.uiCamera);
                }
                break;
        }
        this.onSetHintMode(mode);
    }

    /// <summary>
    /// A hook for subclasses that runs after setHintTextMode has switched the hint objects; the
    /// base does nothing.
    /// </summary>
    protected virtual void onSetHintMode(UnitTableWindowBase.HintTextMode mode)
    {
    }

    /// <summary>
    /// Clears race icons on the active slots in the grid; hidden slots are skipped by
    /// GetComponentsInChildren.
    /// </summary>
    private void _deactivateRaces()
    {
        FusionCreatureSlot[] componentsInChildren = this._grid.transform.GetComponentsInChildren<FusionCreatureSlot>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            FusionCreatureSlot fusionCreatureSlot = componentsInChildren[i];
            fusionCreatureSlot.DeactivateAllRaceIcons();
        }
    }

    /// <summary>
    /// Re-enables every active Collider under the grid, which restores the slot colliders that
    /// _cardsFill disabled.
    /// </summary>
    private void _activateControls()
    {
        Collider[] componentsInChildren = this._grid.transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            Collider coll = componentsInChildren[i];
            coll.enabled = true;
        }
    }

    /// <summary>
    /// Waits one frame, so the positions _cardsFill records as tween targets are read after the
    /// layout that onWindowShow requested.
    /// </summary>
    private IEnumerator _fillAfterGridReposition()
    {
        yield return null;
        this._cardsFill();
        yield break;
    }

    /// <summary>
    /// True from the start of _cardsFill until its completion callback runs, including the
    /// immediate callback for an empty grid.
    /// </summary>
    public bool FillingCards { get; private set; }

    /// <summary>
    /// Records each card's laid-out local position and pushes the card away by offsetCardsFusion
    /// scaled by the grid's y scale. The card is activated with its collider off, and filters are
    /// locked for the duration. The cards are then sorted with the same rule as the grid's custom
    /// sort and tweened back in that order. Each delay is initialDelay plus index times
    /// betweenDelay; for example, 0.2 and 0.05 give 0.3 s for the third card. Only the last tween,
    /// which has the longest delay and the same duration, carries the callback, so controls return
    /// when the last card lands. sortBy must already be set, and onWindowShow sets it.
    /// </summary>
    private void _cardsFill()
    {
        List<Transform> list = new List<Transform>();
        Dictionary<Transform, Vector3> dictionary = new Dictionary<Transform, Vector3>();
        this.SetFiltersInteractiveMode(false);
        this.FillingCards = true;
        foreach (object obj in this._grid.transform)
        {
            Transform transform = (Transform)obj;
            list.Add(transform);
            dictionary[transform] = transform.localPosition;
            transform.Translate(GameParamStorage.uiParam.offsetCardsFusion * this._grid.transform.localScale.y, this._grid.transform);
            transform.gameObject.SetActive(true);
            transform.collider.enabled = false;
        }
        Action callback = delegate
        {
            this._activateControls();
            this.SetFiltersInteractiveMode(true);
            this.FillingCards = false;
        };
        if (list.Count == 0)
        {
            callback();
            return;
        }
        Comparison<Transform> comparison = delegate (Transform t1, Transform t2)
        {
            FusionCreatureSlot slot1 = t1.GetComponent<FusionCreatureSlot>();
            FusionCreatureSlot slot2 = t2.GetComponent<FusionCreatureSlot>();
            if (slot1.unitInstance.CollectionId == slot2.unitInstance.CollectionId && slot1.unitInstance.CollectionId != -1)
            {
                return 0;
            }
            return this.sortBy(slot1.unitInstance, slot2.unitInstance);
        };
        list.Sort(comparison);
        for (int i = 0; i < list.Count - 1; i++)
        {
            Transform key = list[i];
            TgTween.MoveTo(key, dictionary[key], GameParamStorage.uiParam.durationFusionUI, GameParamStorage.uiParam.initialDelayFusionUI + (float)i * GameParamStorage.uiParam.betweenDelayFusionUI, false, Space.World, GameParamStorage.uiParam.curveFusionUI, null, null, null, null, null);
        }
        Transform lastKey = list[list.Count - 1];
        TgTween.MoveTo(lastKey, dictionary[lastKey], GameParamStorage.uiParam.durationFusionUI, GameParamStorage.uiParam.initialDelayFusionUI + (float)(list.Count - 1) * GameParamStorage.uiParam.betweenDelayFusionUI, false, Space.World, GameParamStorage.uiParam.curveFusionUI, null, null, null, null, callback);
    }

    /// <summary>
    /// Fills the grid from the pool with a card for each unit the logic lists and keeps (a fusion's base unit has
    /// none: the base panel shows it, and resetting the base puts its card back), sorts it as the logic does by
    /// default, and plays the cards in once the grid has laid them out. A sold unit's card leaves the grid while
    /// the window is shown.
    /// </summary>
    protected override void onWindowShow()
    {
        base.onWindowShow();
        // The listener lets _onUnitSold take sold units' cards out of the grid.
        GameCore.Session.globalEventSystem.addListener<UnitSoldEventData>(this._onUnitSold);
        foreach (UnitInstance unitInstance in this._selectLogic.units)
        {
            // Units the logic's defaultFilter rejects get no card at all, rather than a hidden
            // one.
            if (!this._selectLogic.defaultFilter(unitInstance))
            {
                continue;
            }
            FusionCreatureSlot slot = this._getSlot();
            slot.transform.parent = this._grid.transform;
            slot.transform.localScale = Vector3.one;
            slot.transform.localPosition = Vector3.zero;
            UIForm.ui_setActiveRec(slot, true);
            slot.setContent(unitInstance);
        }
        // Visibility is settled before sorting, so the layout and scroll bounds in _setSort cover
        // only the shown cards.
        this._filter(true);
        // This call also sets sortBy, which the delayed _cardsFill relies on.
        this._setSort(this._selectLogic.defaultSort, true);
        base.StartCoroutine(this._fillAfterGridReposition());
    }

    /// <summary>
    /// Stopping coroutines keeps a pending _cardsFill from running on destroyed slots. Unity defers
    /// Object.Destroy to the end of the frame, so the grid can be iterated while its children are
    /// destroyed. Grid cards and pooled cards are both destroyed, and the pool parent reference is
    /// dropped so that _returnSlot builds a new one on the next show.
    /// </summary>
    protected override void onWindowHidden()
    {
        base.StopAllCoroutines();
        base.traverseTree();
        foreach (object obj in this._grid.transform)
        {
            Transform transform = (Transform)obj;
            if (transform != null)
            {
                UnityEngine.Object.Destroy(transform.gameObject);
            }
        }
        foreach (FusionCreatureSlot fusionCreatureSlot in this._pool)
        {
            if (fusionCreatureSlot != null)
            {
                UnityEngine.Object.Destroy(fusionCreatureSlot.gameObject);
            }
        }
        this._pool.Clear();
        this._poolParent = null;
    }

    /// <summary>
    /// The logic is stored before the base show, so onWindowShow can read it.
    /// </summary>
    public void show(ISelectLogic selectLogic, bool animated = false)
    {
        this._selectLogic = selectLogic;
        this.show((!animated) ? UIWindow.WindowMode.NotAnimated : UIWindow.WindowMode.Animated, null);
    }

    /// <summary>
    /// Does nothing when no filter label is assigned.
    /// </summary>
    private void SetFilterLabelText(string text)
    {
        if (this._filterLabel != null)
        {
            this._filterLabel.text = text;
        }
    }

    /// <summary>
    /// Does nothing when no sort label is assigned.
    /// </summary>
    private void SetSortLabelText(string text)
    {
        if (this._sortLabel != null)
        {
            this._sortLabel.text = text;
        }
    }

    /// <summary>
    /// The panel's final clip region holds the center in x,y and the size in z,w. Its corners are
    /// turned into a world box, and that box's extents are grown by 10%. Example: region (0, 0,
    /// 400, 600) gives local corners (-200, -300) and (200, 300), and half-sizes of 200 by 300
    /// become 220 by 330. A unit not yet viewed is marked as viewed only when its card's whole
    /// world box, built from its local position, width and height, lies inside the grown box.
    /// </summary>
    private void checkVisibleNewUnits()
    {
        Vector4 finalClipRegion = this._scrollView.panel.finalClipRegion;
        Vector3 minCorner = this._scrollView.panel.cachedTransform.TransformPoint(new Vector3(finalClipRegion.x - finalClipRegion.z / 2f, finalClipRegion.y - finalClipRegion.w / 2f, 0f));
        Vector3 maxCorner = this._scrollView.panel.cachedTransform.TransformPoint(new Vector3(finalClipRegion.x + finalClipRegion.z / 2f, finalClipRegion.y + finalClipRegion.w / 2f, 0f));
        Bounds outerBounds = new Bounds(minCorner, Vector3.zero);
        outerBounds.Encapsulate(maxCorner);
        outerBounds.extents *= 1.1f;
        FusionCreatureSlot[] componentsInChildren = this._grid.transform.GetComponentsInChildren<FusionCreatureSlot>();
        foreach (FusionCreatureSlot fusionCreatureSlot in componentsInChildren)
        {
            Vector3 localPosition = fusionCreatureSlot.transform.localPosition;
            minCorner = this._grid.transform.TransformPoint(new Vector3(localPosition.x - fusionCreatureSlot.width / 2f, localPosition.y - fusionCreatureSlot.height / 2f, 0f));
            maxCorner = this._grid.transform.TransformPoint(new Vector3(localPosition.x + fusionCreatureSlot.width / 2f, localPosition.y + fusionCreatureSlot.height / 2f, 0f));
            Bounds bounds = new Bounds(minCorner, Vector3.zero);
            bounds.Encapsulate(maxCorner);
            if (outerBounds.Contains(bounds.min) && outerBounds.Contains(bounds.max) && !fusionCreatureSlot.unitInstance.WasViewed)
            {
                UserData.UnitCollection.MarkAsViewed(fusionCreatureSlot.unitInstance.CollectionId);
            }
        }
    }

    /// <summary>
    /// Ignores the drag delta and reruns the visible-unit check.
    /// </summary>
    private void dpf(Vector2 d)
    {
        this.checkVisibleNewUnits();
    }

    /// <summary>
    /// Each of these factories returns a new selection logic built with this window and, where
    /// given, the selection it should fill. The fusion factories differ only in whether the base
    /// unit or feeder units are picked.
    /// </summary>
    public ISelectLogic getFusionBaseUnitLogic(UnitProcessor.FusionSelection selection)
    {
        return new FusionSelectLogic(this, FusionSelectLogic.Select.BaseUnit, selection);
    }

    public ISelectLogic getFusionAddUnitLogic(UnitProcessor.FusionSelection selection)
    {
        return new FusionSelectLogic(this, FusionSelectLogic.Select.FeederUnit, selection);
    }

    /// <summary>
    /// The three deck factories differ only in which deck position, left, central or right, is
    /// being picked.
    /// </summary>
    public ISelectLogic getDeckLeftUnitLogic(UnitProcessor.DeckSelection selection)
    {
        return new DeckSelectLogic(this, DeckSelectLogic.Select.LeftUnit, selection);
    }

    public ISelectLogic getDeckCentralUnitLogic(UnitProcessor.DeckSelection selection)
    {
        return new DeckSelectLogic(this, DeckSelectLogic.Select.CentralUnit, selection);
    }

    public ISelectLogic getDeckRightUnitLogic(UnitProcessor.DeckSelection selection)
    {
        return new DeckSelectLogic(this, DeckSelectLogic.Select.RightUnit, selection);
    }

    /// <summary>
    /// The bonus and model-preview logics take no select mode; the preview logic also takes no
    /// selection.
    /// </summary>
    public ISelectLogic getMgBonusLogic(UnitProcessor.MgBonusSelection selection)
    {
        return new MgBonusSelectLogic(this, selection);
    }

    public ISelectLogic getModelPreviewLogic()
    {
        return new ModelViewerSelectLogic(this);
    }

    /// <summary>
    /// C# runs the static field initializers, such as the text keys and _selectionEnabled = true,
    /// before this body. The body creates the events by name and clears NextSortType.
    /// </summary>
    static UnitTableWindowBase()
    {
        UnitTableWindowBase.EVT_BUTTON_CANCEL_CLICK = Event.get("button_cancel_click");
        UnitTableWindowBase.EVT_BUTTON_OK_CLICK = Event.get("button_ok_click");
        UnitTableWindowBase.EVT_BUTTON_SHOP_CLICK = Event.get("button_shop_click");
        UnitTableWindowBase.EVT_FIRST_FEEDER_SELECTED = Event.get("first_feeder_selected");
        UnitTableWindowBase.EVT_BASE_CREATURE_RESETED = Event.get("base_creature_reseted");
        UnitTableWindowBase.NextSortType = null;
    }

    /// <summary>
    /// The sort and filter labels are built by joining the text for a *_NAME_KEY with the text for
    /// one type key.
    /// </summary>
    public static readonly string SORT_NAME_KEY = "deckbuilding_sort_name";

    public static readonly string SORT_BY_HP_KEY = "deckbuilding_sort_type_hp";

    public static readonly string SORT_BY_ATTACK_KEY = "deckbuilding_sort_type_attack";

    public static readonly string SORT_BY_LVL_KEY = "deckbuilding_sort_type_lvl";

    public static readonly string SORT_BY_RARITY_KEY = "deckbuilding_sort_type_rarity";

    public static readonly string FILTER_NAME_KEY = "deckbuilding_filter_name";

    public static readonly string FILTER_VITAL_KEY = "deckbuilding_filter_type_vital";

    public static readonly string FILTER_CHAOT_KEY = "deckbuilding_filter_type_chaot";

    public static readonly string FILTER_KINET_KEY = "deckbuilding_filter_type_kinet";

    public static readonly string FILTER_DISABLED_KEY = "deckbuilding_filter_type_disabled";

    /// <summary>
    /// The three button events are raised by the apply, cancel and shop handlers; the
    /// feeder-selected and base-reset events are only created in this class.
    /// </summary>
    public static Event EVT_BUTTON_CANCEL_CLICK;

    public static Event EVT_BUTTON_OK_CLICK;

    public static Event EVT_BUTTON_SHOP_CLICK;

    public static Event EVT_FIRST_FEEDER_SELECTED;

    public static Event EVT_BASE_CREATURE_RESETED;

    /// <summary>
    /// _updateTablePosition uses this position for the Normal table position.
    /// </summary>
    [SerializeField]
    internal Vector3 _noBasePosition;

    /// <summary>
    /// _updateTablePosition uses this position for the FusionFeeders table position.
    /// </summary>
    [SerializeField]
    internal Vector3 _topGridPosition;

    /// <summary>
    /// Each child of this grid is expected to carry a FusionCreatureSlot, because the filter, sort
    /// and sale code call GetComponent and then dereference the result without a check.
    /// </summary>
    [SerializeField]
    internal UIGrid _grid;

    [SerializeField]
    internal Transform _gridParent;

    [SerializeField]
    internal UIScrollView _scrollView;

    [SerializeField]
    private UIGrid _gridArenaDeckbuilding;

    [SerializeField]
    private float _slotWidth;

    [SerializeField]
    private float _slotHeight;

    [SerializeField]
    private Vector2 _gridInitCornerPadding;

    /// <summary>
    /// _getSlot instantiates this prefab whenever the pool is empty.
    /// </summary>
    [SerializeField]
    private FusionCreatureSlot _slotPrefab;

    [SerializeField]
    internal UILabel _feedersLabel;

    [SerializeField]
    internal UILabel _feedersCountLabel;

    [SerializeField]
    internal UIButton _applyButton;

    [SerializeField]
    internal UIButton _cancelButton;

    [SerializeField]
    internal UIButton _shopButton;

    [SerializeField]
    private UICheckbox _sortByLevelButton;

    [SerializeField]
    private UICheckbox _sortByHealthButton;

    [SerializeField]
    private UICheckbox _sortByAttackButton;

    [SerializeField]
    private UICheckbox _sortByRarityButton;

    [SerializeField]
    private UICheckbox _filterVitalButton;

    [SerializeField]
    private UICheckbox _filterKinetButton;

    [SerializeField]
    private UICheckbox _filterChaotButton;

    [SerializeField]
    private UICheckbox _devFilterApprovedButton;

    [SerializeField]
    private UICheckbox _devFilterForAnimationApproveButton;

    [SerializeField]
    private UICheckbox _devFilterForEffectApproveButton;

    [SerializeField]
    private UICheckbox _devFilterWorkInProgressButton;

    [SerializeField]
    private GameObject _sortPanel;

    [SerializeField]
    private GameObject _devFilterPanel;

    [SerializeField]
    internal UnitTableWindowBaseUnitPanel _baseUnitPanel;

    [SerializeField]
    private Vector3 _tableArenaDeckBuildingPosition;

    [SerializeField]
    private Vector3 _tableArenaDeckBuildingPositionSizeOffset;

    [SerializeField]
    internal GameObject _bottomPanel;

    [SerializeField]
    private UILabel _sortLabel;

    [SerializeField]
    private UILabel _filterLabel;

    [SerializeField]
    private GameObject _tableParent;

    [SerializeField]
    private Vector3 _tableParentPosition;

    [SerializeField]
    private UISprite _slicedSpriteForTransition;

    [SerializeField]
    private UIStretch _stretchZone;

    [SerializeField]
    public Vector2 baseStretchOffset;

    [SerializeField]
    public Vector2 topStretchOffset;

    [SerializeField]
    public GameObject selectUnitsText;

    [SerializeField]
    public GameObject fusionText;

    /// <summary>
    /// Created on first use by _returnSlot and forgotten in onWindowHidden.
    /// </summary>
    private Transform _poolParent;

    private float _dragAreaTop;

    private float _dragAreaBottom;

    public Action<ISelectLogic> onApplySelectionCb;

    public Action onCancel;

    /// <summary>
    /// Null means no race restriction; the race checkboxes set it through their shared callback.
    /// </summary>
    public UnitRace? filterRace;

    /// <summary>
    /// Null means no dev-status restriction; the dev-status checkboxes set it.
    /// </summary>
    public UnitDevStatus? filterDevStatus;

    private List<GameObject> savedSlots = new List<GameObject>();

    public UIStretch stretchZone
    {
        get { return this._stretchZone; }
    }

    /// <summary>
    /// Follows the race checkbox label state, not filterRace, so it can change even when a
    /// non-script change leaves the actual filter as it was.
    /// </summary>
    public UnitRace filterMode
    {
        get { return this.m_currentFilter; }
    }

    private UnitRace m_currentFilter = UnitRace.NoRace;
    /// <summary>
    /// Written by _setSort and compared by identity in UpdateLabels.
    /// </summary>
    public Comparison<UnitInstance> sortBy;

    /// <summary>
    /// Holds inactive slots for reuse; onWindowHidden destroys them and empties it.
    /// </summary>
    private Stack<FusionCreatureSlot> _pool = new Stack<FusionCreatureSlot>();

    /// <summary>
    /// Set by show before the window opens; most handlers dereference it without a null check.
    /// </summary>
    protected ISelectLogic _selectLogic;

    /// <summary>
    /// Static, so it is shared by every instance; together with isFocusActive it gates clicks and
    /// sort and race changes.
    /// </summary>
    private static bool _selectionEnabled = true;

    public static bool selectionEnabled
    {
        get { return UnitTableWindowBase._selectionEnabled; }
        set { UnitTableWindowBase._selectionEnabled = value; }
    }

    /// <summary>
    /// Static and cleared to null by the static constructor.
    /// </summary>
    public static UnitTableWindowBase.SortType? NextSortType;

    public enum FilterMode
    {
        NONE,
        VITAL,
        KINET,
        CHAOT
    }

    /// <summary>
    /// _updateTablePosition moves the grid only for Normal and FusionFeeders.
    /// </summary>
    public enum TablePosition
    {
        Normal,
        FusionFeeders,
        ArenaDeckbuilding,
        Floating
    }

    /// <summary>
    /// setHintTextMode handles each of these values with its own case.
    /// </summary>
    public enum HintTextMode
    {
        Fusion_Base,
        Fusion_Feeder,
        PassiveAbility,
        NoCreatures,
        None
    }

    /// <summary>
    /// SetSort maps each value to its matching sort checkbox.
    /// </summary>
    public enum SortType
    {
        Rarity,
        Level,
        Attack,
        Health
    }
}
