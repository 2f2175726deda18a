/*
 * Base for the unit table's selection strategies. Subclasses supply the selection, the floating
 * flag, slot states and click handling. The defaults list the player's whole unit collection
 * sorted by id, keep every unit, request repositioning and use the normal table position.
 * highlightedSlot is left for subclasses to compare against when setting slot states.
 */
using System.Collections.Generic;
using Common;
using Veltelix.Battle;
using SharedTypes;
using Veltelix.BattleLogic;

/// <summary>
/// Used FusionCreatureTable window to sort/filter creaturedeck.</summary>
public abstract class SelectLogicBase : ISelectLogic
{
	protected FusionCreatureSlot highlightedSlot;

	public abstract UnitProcessor.ISelection selection
	{
		get;
	}

	public abstract bool IsFloating
	{
		get;
	}

	public virtual IEnumerable<UnitInstance> units
	{
		get { return UserData.UnitCollection.UnitsCollection; }
	}

	public virtual System.Comparison<UnitInstance> defaultSort
	{
		get { return UnitTableWindowBase.sortById; }
	}

	public virtual bool defaultFilter(UnitInstance unit)
	{
		return true;
	}

	public abstract void updateWidgetStates();

	public abstract void onSlotClick(FusionCreatureSlot slot);

	public abstract void onCancelClick();

	public abstract void onApplyClick();

	public virtual bool needReposition()
	{
		return true;
	}

	public virtual UnitTableWindowBase.TablePosition getTablePosition()
	{
		return UnitTableWindowBase.TablePosition.Normal;
	}
}
