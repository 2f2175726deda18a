/*
 * Holds, as a ScriptableObject asset, the damage percentages for each pair of weapon and armor
 * elements, plus three attack flags. Static members read these through whichever instance ran
 * OnEnable last. Rows are picked by the weapon element and columns by the armor element, both
 * through the fixed TableIndexes map. CompareElements encodes a separate win-or-lose cycle that
 * does not read the table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Veltelix.BattleLogic;

public class UnitElementTable : ScriptableObject
{
	private const int DEFAULT_DAMAGE = 100;

	[Serializable]
	private class ElementDamage
	{
		[SerializeField]
		private int[] m_values = new int[TableIndexes.Count];
		
		public int GetDamageAgainst(UnitElement element)
		{
			if (!TableIndexes.ContainsKey(element))
			{
				Debug.LogError("Unknown unit element " + element);
				// An unmapped element yields 100, which is unchanged damage.
				return DEFAULT_DAMAGE;
			}
			int index = TableIndexes[element];
			return m_values[index];
		}
	}

	[SerializeField]
	[HideInInspector]
	private ElementDamage[] m_damageTable = new ElementDamage[] { new ElementDamage(), 
															      new ElementDamage(), 
															      new ElementDamage(), 
															      new ElementDamage() };

	[SerializeField]
	private bool m_autoAttack    = true;
	[SerializeField]
	private bool m_specialAttack = true;
	[SerializeField]
	private bool m_passiveAbility = true;
	
	/// <summary>
	/// Stays null until an asset is enabled; every static accessor below reads through it.
	/// </summary>
	private static UnitElementTable m_instance = null;
	public static readonly UnitElement[] Values;
	private static Dictionary<UnitElement, int> TableIndexes;
	
	static UnitElementTable()
	{
		Values = (UnitElement[])Enum.GetValues(typeof(UnitElement));

		TableIndexes = new Dictionary<UnitElement, int>()
		{
			{ UnitElement.Normal, 0 },
			{ UnitElement.Fire,   1 },
			{ UnitElement.Water,  2 },
			{ UnitElement.Earth,  3 },
		};

		m_instance = null;
	}

	/// <summary>
	/// A linear reverse lookup that returns null when no element maps to the index.
	/// </summary>
	private static UnitElement? GetElementByIndex(int index)
	{
		foreach (var pair in TableIndexes)
		{
			if (pair.Value == index)
			{
				return pair.Key;
			}
		}
		
		return null;
	}
	
	public static int GetElementIndex(UnitElement element)
	{
		// The dictionary indexer throws KeyNotFoundException for an element outside the map.
		return TableIndexes[element];
	}
	
	private static UnitElementTable Instance
	{
		get { return m_instance; }
	}

	public static bool AutoAttack
	{
		get 
		{
			return Instance.m_autoAttack;
		}
	}

	public static bool SpecialAttack
	{
		get {
			return Instance.m_specialAttack;
		}
	}

	public static bool PassiveAbility
	{
		get 
		{
			return Instance.m_passiveAbility; 
		}
	}
	
	void OnEnable()
	{
		// With several assets loaded, the last one enabled wins.
		m_instance = this;
	}

	public static int GetDamageInPercents(UnitElement weapon, UnitElement armor)
	{
		if (!TableIndexes.ContainsKey(weapon))
		{
			Debug.LogError("Unknown unit element " + weapon);
			return DEFAULT_DAMAGE;
		}

		int index = TableIndexes[weapon];
		// For example, Fire against Water reads row 1, column 2.
		return Instance.m_damageTable[index].GetDamageAgainst(armor);
	}

	public static float GetDamageModifier(UnitElement weapon, UnitElement armor)
	{
		// A stored value of 150 gives 1.5, and 100 gives 1.0.
		return GetDamageInPercents(weapon, armor) / 100.0f;
	}
	
	/// <summary>
	/// Returns 1 when lhs beats rhs and -1 when it loses: Fire beats Earth, Earth beats Water, and
	/// Water beats Fire. Every other pair, including same-element pairs, gives 0.
	/// </summary>
	public static int CompareElements(UnitElement lhs, UnitElement rhs)
	{
		if (lhs == UnitElement.Fire)
		{
			if (rhs == UnitElement.Earth)
				return 1;
			if (rhs == UnitElement.Water)
				return -1;
			return 0;
		}
		
		if (lhs == UnitElement.Water)
		{
			if (rhs == UnitElement.Fire)
				return 1;
			if (rhs == UnitElement.Earth)
				return -1;
			return 0;
		}
		
		if (lhs == UnitElement.Earth)
		{
			if (rhs == UnitElement.Water)
				return 1;
			if (rhs == UnitElement.Fire)
				return -1;
			return 0;
		}

		// only Normal comares to all other elements
		return 0;
	}
}
