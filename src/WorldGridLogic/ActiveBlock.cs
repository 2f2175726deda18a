using System.Collections;
using System.Collections.Generic;

using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// The queue of items the player places next; its first item is the active one. Each time
	/// the first item changes, ACTIVE_BLOCK_CHANGE_VALUE is raised with "flag" telling whether
	/// the change came from a repick.
	/// </summary>
	public class ActiveBlock
	{
		private readonly int m_capacity;
		private readonly List<IGridItem> m_queue = new List<IGridItem>();
		private readonly EventSystem m_events = new EventSystem();

		public ActiveBlock(int capacity)
		{
			m_capacity = capacity;
		}

		public IEventSystem EventSystem { get { return m_events; } }

		public IGridItem Value { get { return m_queue.Count > 0 ? m_queue[0] : null; } }

		public int Count { get { return m_queue.Count; } }

		public bool HasValue { get { return m_queue.Count > 0; } }

		/// <summary>
		/// Refused once the queue holds its capacity.
		/// </summary>
		public bool Add(QueueAddType addAt, IGridItem item)
		{
			if (item == null || m_queue.Count >= m_capacity)
			{
				return false;
			}
			if (addAt == QueueAddType.FIRST)
			{
				m_queue.Insert(0, item);
				OnFirstChanged(false);
			}
			else if (addAt == QueueAddType.NEXT && m_queue.Count > 0)
			{
				m_queue.Insert(1, item);
			}
			else
			{
				m_queue.Add(item);
				if (m_queue.Count == 1)
				{
					OnFirstChanged(false);
				}
			}
			return true;
		}

		public void ReplaceFirst(IGridItem item)
		{
			if (m_queue.Count == 0 || item == null)
			{
				return;
			}
			m_queue[0] = item;
			OnFirstChanged(false);
		}

		/// <summary>
		/// Drops the active item; the next one becomes active.
		/// </summary>
		public void Next(bool isRepick)
		{
			if (m_queue.Count == 0)
			{
				return;
			}
			m_queue.RemoveAt(0);
			OnFirstChanged(isRepick);
		}

		public void Clear()
		{
			m_queue.Clear();
		}

		public void ClearExceptFirst()
		{
			if (m_queue.Count > 1)
			{
				m_queue.RemoveRange(1, m_queue.Count - 1);
			}
		}

		private void OnFirstChanged(bool isRepick)
		{
			if (m_queue.Count == 0)
			{
				return;
			}
			m_events.Invoke(GameEventType.ACTIVE_BLOCK_CHANGE_VALUE, new Hashtable { { "flag", isRepick } });
		}
	}
}
