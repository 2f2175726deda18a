/*
 * Keeps an integer stat inside a minimum and maximum while remembering its starting base value, so
 * Bonus is the current value minus that base. Each assignment that changes the clamped value calls
 * the before, main and after callbacks in that order, passing the new and previous values.
 */
using System;

namespace Veltelix.BattleLogic
{
	public class UnitParameter
	{
		public delegate void ValueChangedEventHandler(int currentValue, int previousValue);

		private int m_baseValue;
		private int m_currentValue;
		private int m_minValue = Int32.MinValue;
		private int m_maxValue = Int32.MaxValue;
		
		private readonly ValueChangedEventHandler m_valueChangedEvent;
		private readonly ValueChangedEventHandler m_beforeValueChangedEvent;
		private readonly ValueChangedEventHandler m_afterValueChangedEvent;

		public UnitParameter(int value, int minValue, int maxValue,
			ValueChangedEventHandler valueChangedEvent = null, 
			ValueChangedEventHandler beforeValueChangedEvent = null, 
			ValueChangedEventHandler afterValueChangedEvent = null)
		{
			if (minValue > maxValue)
				throw new ArgumentException();

			// The start value is stored unclamped as both base and current.
			m_baseValue = value;
			m_currentValue = value;

			m_minValue = minValue;
			m_maxValue = maxValue;

			m_valueChangedEvent = valueChangedEvent;
			m_beforeValueChangedEvent = beforeValueChangedEvent;
			m_afterValueChangedEvent = afterValueChangedEvent;
		}

		public int BaseValue { get { return m_baseValue; } }

		public int Value
		{
			get { return m_currentValue; }
			set { 
				// Clamp to the range; e.g. 1 to 999 turns 1500 into 999. An unchanged result
				// raises no callbacks.
				int check = value >= m_minValue ? (value <= m_maxValue ? value : m_maxValue) : m_minValue;
				
				if(check == m_currentValue)
					return;

				int prev = m_currentValue;
				
				m_currentValue = check;

				OnValueChanged(m_currentValue, prev);
			}
		}

		public int MaxValue
		{
			get { return m_maxValue; }
			// Changing the maximum does not re-clamp the current value; it only limits later
			// assignments.
			set { m_maxValue = value; }
		}

		public int Bonus { get { return Value - m_baseValue; } }

		private void OnValueChanged(int currentValue, int previousValue)
		{
			if (m_beforeValueChangedEvent != null)
				m_beforeValueChangedEvent(currentValue, previousValue);

			if (m_valueChangedEvent != null)
				m_valueChangedEvent(currentValue, previousValue);

			if (m_afterValueChangedEvent != null)
				m_afterValueChangedEvent(currentValue, previousValue);
		}
	}
}
