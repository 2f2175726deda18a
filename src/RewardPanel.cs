/*
 * Builds a row of reward slots under a grid. Each add method creates a prefab copy, fills it in
 * and passes it to _addRewardSlot. That method puts the copy under the grid, resets its local
 * position and scale, records it and realigns the grid. clear destroys every recorded object and
 * resets the counter that is put in front of names.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardPanel : MonoBehaviour
{
	public enum GoldRewardType { Normal, Streak }

	[SerializeField] private RewardSlotGold _goldRewardPrefab;
	[SerializeField] private RewardSlotGold _streakGoldRewardPrefab;
	[SerializeField] private RewardSlotGold _upkeepBonusRewardPrefab;

	[SerializeField] private RewardSlotStamina _staminaRewardPrefab;

	[SerializeField] private RewardSlotUnit _unitRewardPrefab;

	[SerializeField] private RewardSlotEther _etherRewardPrefab;
	[SerializeField] private UICentrer_old _grid;

	static private readonly int REWARD_DEPTH = 15;

	private int _counter;

	private List<GameObject> _gameObjects = new List<GameObject>();

	//--------------------------------------------------------------------------------------------------
	private void _addRewardSlot(GameObject go)
	{
		// Putting the running counter in front keeps names in the order they were added; the third
		// slot added gets "2" in front of its name.
		go.name = _counter + go.name;
		go.transform.parent = _grid.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		_gameObjects.Add(go);
		_grid.align();
		_counter++;
	}

	//--------------------------------------------------------------------------------------------------
	public void addGoldReward(int value, GoldRewardType type)
	{
		// A gold value of zero adds nothing; any other value, negative ones too, makes a slot.
		if (value == 0)
			return;

		RewardSlotGold slot = null;

		switch (type)
		{
			case GoldRewardType.Normal:
				slot = Instantiate(_goldRewardPrefab) as RewardSlotGold;
				slot.set(value, false);
				break;
			case GoldRewardType.Streak:
				slot = Instantiate(_streakGoldRewardPrefab) as RewardSlotGold;
				slot.set(value, true);
				break;
		} // switch

		if (type == GoldRewardType.Streak)
		{
			// For streak gold, an empty GameObject is added first and takes its own place in the
			// grid ahead of the slot.
			_addRewardSlot(new GameObject());
		}
		_addRewardSlot(slot.gameObject);

		_grid.align();
	} // addGoldReward

	//--------------------------------------------------------------------------------------------------
	public void addEtherReward(int ether)
	{
		RewardSlotEther etherSlot = Instantiate(_etherRewardPrefab) as RewardSlotEther;
		etherSlot.set(ether);
		UIPanel panel = etherSlot.GetComponent<UIPanel>();
		if(panel)
		{
			// Only an ether slot that carries a UIPanel gets its depth set to REWARD_DEPTH.
			panel.depth = REWARD_DEPTH;
		}
		_addRewardSlot(etherSlot.gameObject);

		_grid.align();
	} // addEtherReward

	// --------------------------------------------------------------------------------------------
	public void addUnitReward(UnitInstance ui)
	{
		if (ui == null)
			return;

		RewardSlotUnit unitSlot = Instantiate(_unitRewardPrefab) as RewardSlotUnit;
		unitSlot.setContent(ui);
		_addRewardSlot(unitSlot.gameObject);

		_grid.align();
	} // addUnitReward

	public void addUnitReward(int unitId, int level)
	{
		// Makes a Common-variation instance with CreateNotForCollection and hands it to the
		// instance overload.
		addUnitReward(UnitInstance.CreateNotForCollection(unitId, level, Veltelix.BattleLogic.UnitVariation.Common));
	} // addUnitReward

	// --------------------------------------------------------------------------------------------
	public void clear()
	{
		// DestroyImmediate removes the objects at once rather than at the end of the frame, so the
		// grid is empty before the next add.
		foreach (GameObject go in _gameObjects)
			DestroyImmediate(go);
		_gameObjects.Clear();
		_counter = 0;
	} // clear
} // RewardPanel
