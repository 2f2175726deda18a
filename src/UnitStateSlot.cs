/*
 * Shows one buff or debuff of a battle unit as an icon, with a progress bar for its remaining
 * duration, and opens a condition tooltip when clicked. Each SetContent overload clears the stored
 * status and looks up the given type in the unit's StatusManager. It keeps the status only when an
 * icon is known for its type. _onClick, hooked up in onAwake, reads whichever of the two fields is
 * set.
 */
using System;

using Veltelix.Battle;
using Veltelix.BattleLogic;

using UnityEngine;

public class UnitStateSlot : UIButton2
{
	[SerializeField] private UISprite					m_icon;
	[SerializeField] private UISlicedProgressBar		m_progressBar;

	private IBuff	m_buff;
	private IDebuff	m_debuff;

	protected override void onAwake()
	{
		base.onAwake();
		onAction += _onClick;
	}

	public bool SetContent( Unit unit, BuffType buffType )
	{
		// Both fields are cleared first, so any false return leaves nothing stored and a later
		// click does nothing.
		m_buff = null;
		m_debuff = null;
		if( unit == null )
		{
			return false;
		}

		var buff = unit.StatusManager.Get( buffType );
		if( buff == null )
		{
			return false;
		}

		switch( buff.Type )
		{
		case BuffType.IncreaseAttack:
			m_buff = buff;
			m_icon.spriteName = GameParamStorage.uiParam.statusMightIcon;
			break;

		case BuffType.HealOverTime:
			m_buff = buff;
			m_icon.spriteName = GameParamStorage.uiParam.statusRegenerationIcon;
			break;

		case BuffType.AbsorbShield:
			m_buff = buff;
			m_icon.spriteName = GameParamStorage.uiParam.statusAbsorbShieldIcon;
			break;

		case BuffType.Provocation:
			m_buff = buff;
			m_icon.spriteName = GameParamStorage.uiParam.statusProvokeIcon;
			break;

		// A buff type with no icon returns false with m_buff still null, and the icon and bar keep
		// their earlier values.
		default:
			return false;
		}

		// This is the fraction of the duration still left. For example, 3 ticks left of 4 gives
		// 0.75. The float casts keep it from being integer division.
		this.m_progressBar.currValue = ( float )buff.TicksLeft / ( float )buff.Duration;
		return true;
	}

	public bool SetContent( Unit unit, DebuffType debuffType )
	{
		m_buff = null;
		m_debuff = null;
		if( unit == null )
		{
			return false;
		}

		var debuff = unit.StatusManager.Get( debuffType );
		if( debuff == null )
		{
			return false;
		}

		switch( debuff.Type )
		{
		case DebuffType.DecreaseAttack:
			m_debuff = debuff;
			m_icon.spriteName = GameParamStorage.uiParam.statusWeaknessIcon;
			break;
			
		case DebuffType.DecreaseDefence:
			m_debuff = debuff;
			m_icon.spriteName = GameParamStorage.uiParam.statusWoundIcon;
			break;
			
		default:
			return false;
		}

		this.m_progressBar.currValue = ( float )debuff.TicksLeft / ( float )debuff.Duration;
		return true;
	}

	private void _onClick()
	{
		if( m_buff != null )
		{
			var tooltip = EoUIRoot.get< UnitConditionTooltip >();
			if( tooltip.SetStateContent( m_buff ) )
			{
				tooltip.show( UIWindow.WindowMode.Animated, null );
			}
			else
			{
				Debug.LogError( "Open buff " + m_buff.Type + " tooltip failed" );
			}
		}
		else if( m_debuff != null )
		{
			var tooltip = EoUIRoot.get< UnitConditionTooltip >();
			if( tooltip.SetStateContent( m_debuff ) )
			{
				tooltip.show( UIWindow.WindowMode.Animated, null );
			}
			else
			{
				Debug.LogError( "Open debuff " + m_debuff.Type + " tooltip failed" );
			}
		}
	}
}
