/*
 * Lays out a mailbox goods package across a fixed set of unpack slots and reports once every shown
 * item has been unpacked. Each shown goods gets two callbacks. OnGet removes the item from the
 * package and writes the re-serialized package back to its mailbox entry. OnUnpackComplete removes
 * it from a pending set, and the caller's callback runs when that set empties. Empty packages
 * complete at once, and a package holding only a booster skips the slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SharedTypes;

public class GoodsUnpackWindow : UIWindow {

	[SerializeField] private GoodsUnpackSlot[] m_slots;
	[SerializeField] private bool m_debugGui;

	private Action m_onUnpackComplete;
	/// <summary>
	/// Goods shown in slots that have not yet reported completion.
	/// </summary>
	private HashSet<IGoods> m_notUnpackedGoods = new HashSet<IGoods>();

	public void SetContent(KeyValuePair<MailboxEntry, SharedTypes.GoodsPackage> goodsMail, Action onUnpackComplete)
	{
		if (m_notUnpackedGoods.Count > 0)
		{
			Debug.LogWarning("NotUnpackedGoods " + m_notUnpackedGoods.Count);
		}

		m_notUnpackedGoods.Clear();

		m_onUnpackComplete = onUnpackComplete;

		SharedTypes.GoodsPackage goodsPackage = goodsMail.Value;
		int mailboxEntryId = goodsMail.Key.Id;

		// Goods past the slot count are neither shown nor added to the pending set.
		if (goodsPackage.content.Count > m_slots.Length)
		{
			Debug.LogError("GoodsPackage content count " + goodsPackage.content.Count);
		}

		// At first, hide all the slots
		for (int i = 0; i < m_slots.Length; i++)
		{
			ui_setActiveRec(m_slots[i], false);
		}

		// There's nothing to show, i.e. all the rewards were probably original resources (since they're not presented as unpackable "gifts" anymore)
		if (goodsPackage.content.Count == 0)
		{
			Debug.LogError("GoodsPackage is empty");

			OnUnpackComplete();

			return;
		}

		// Handle special booster case. Because booster doesn't need special visual representation unpacking, it's scary to touch the general logic being used below.
		if (goodsPackage.content.Count == 1 && goodsPackage.content[0] is BoosterGoods)
		{
			IGoods boosterGoods = goodsPackage.content[0];
			boosterGoods.OnGet = delegate()
			{
				goodsPackage.Remove(boosterGoods);
				UserData.Stats.MailBox.UpdateMailboxEntry(Spark.Serialize(goodsPackage), mailboxEntryId);
			};
			boosterGoods.OnUnpackComplete = OnUnpackComplete;
			boosterGoods.Unpack();

			return;
		}

		List<IGoods> shownGoods = new List<IGoods>(goodsPackage.content);
		// The pending set is filled before any goods is unpacked, so an early completion, as in
		// bot mode, cannot empty it too soon.
		for (int i = 0; i < m_slots.Length && i < shownGoods.Count; i++)
		{
			m_notUnpackedGoods.Add(shownGoods[i]);
		}

		for (int i = 0; i < m_slots.Length; i++)
		{
			if (i < shownGoods.Count)
			{
				ui_setActiveRec(m_slots[i], true);

				IGoods goods = shownGoods[i];

				goods.OnGet = delegate()
				{
					goodsPackage.Remove(goods);
					UserData.Stats.MailBox.UpdateMailboxEntry(Spark.Serialize(goodsPackage), mailboxEntryId);
				};

				goods.OnUnpackComplete = delegate()
				{
					// Remove returns true only on the first report for an item, so the caller's
					// callback fires once, when the last pending item completes.
					if (m_notUnpackedGoods.Remove(goods) && m_notUnpackedGoods.Count == 0)
					{
						OnUnpackComplete();
					}
				};

				// Bots bypass the slot visuals and run unpack, get and completion directly.
				if (Testing.BotControl.BotEnabled)
				{
					goods.Unpack();
					goods.OnGet();
					goods.OnUnpackComplete();
				}
				else
				{
					m_slots[i].SetContent(goods);
					// Slots get their 1-based index and the number of shown slots, so 3 goods with
					// 5 slots give (1,3), (2,3) and (3,3).
					m_slots[i].PlayAnimation(i + 1, Mathf.Min(goodsPackage.content.Count, m_slots.Length));
				}
			}
			else
			{
				ui_setActiveRec(m_slots[i], false);
			}
		}
	}

	private void OnUnpackComplete()
	{
		if (m_onUnpackComplete != null)
		{
			m_onUnpackComplete();
		}
	}
}
