/*
 * Contract for a unit-selection table: it supplies units, a default sort and a filter, and handles
 * slot, cancel and apply clicks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = System.Object;

public interface ISelectLogic
{
    UnitProcessor.ISelection selection { get; }

    bool IsFloating { get; }

    IEnumerable<UnitInstance> units { get; }

    Comparison<UnitInstance> defaultSort { get; }

    bool defaultFilter(UnitInstance unit);

    void updateWidgetStates();

    void onSlotClick(FusionCreatureSlot slot);

    void onCancelClick();

    void onApplyClick();

    bool needReposition();

    UnitTableWindowBase.TablePosition getTablePosition();
}
