using System.Collections.Generic;
using System.Collections.ObjectModel;

using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// The logic grid: which item stands at which cell. An item is kept at its anchor cell and
	/// covers Width cells to the right and Height cells downwards from it. The grid also keeps
	/// what is around the island: the free cells beside world blocks, where the next block may
	/// go (available positions), and the free cells that only touch the island at a corner.
	/// A cell holding a pattern block counts as free, since a world block or an encounter takes
	/// its place.
	/// </summary>
	public partial class GridManager
	{
		/// <summary>
		/// World units per grid cell.
		/// </summary>
		public const float CELL_SIZE = 2f;

		private readonly Dictionary<GridItemPos, IGridItem> m_items = new Dictionary<GridItemPos, IGridItem>();
		// Every covered cell, with the anchor of the item that covers it.
		private readonly Dictionary<GridItemPos, GridItemPos> m_covered = new Dictionary<GridItemPos, GridItemPos>();
		private readonly Dictionary<GridItemType, List<GridItemPos>> m_positionsByType = new Dictionary<GridItemType, List<GridItemPos>>();

		private readonly HashSet<GridItemPos> m_availablePositions = new HashSet<GridItemPos>();
		private readonly Dictionary<GridItemPos, PosAround> m_positionsNearWorld = new Dictionary<GridItemPos, PosAround>();
		private readonly Dictionary<GridItemPos, PosAround> m_availablePosNeighbours = new Dictionary<GridItemPos, PosAround>();
		private readonly Dictionary<GridItemPos, PosAround> m_notAvailableNearWorld = new Dictionary<GridItemPos, PosAround>();

		private readonly List<GridItemPos> m_detachedPositions = new List<GridItemPos>();

		private HashSet<GridItemPos> m_activeAvailablePositions = new HashSet<GridItemPos>();

		public bool IsEmpty { get { return m_items.Count == 0; } }

		/// <summary>
		/// Free cells that share a side with a world block.
		/// </summary>
		public HashSet<GridItemPos> AvailablePositions { get { return m_availablePositions; } }

		/// <summary>
		/// The available positions, each with the world blocks around it.
		/// </summary>
		public Dictionary<GridItemPos, PosAround> AvailablePosNeighbours { get { return m_availablePosNeighbours; } }

		/// <summary>
		/// Every free cell among the eight around a world block, with the world blocks around it.
		/// </summary>
		public Dictionary<GridItemPos, PosAround> PositionsNearWorld { get { return m_positionsNearWorld; } }

		/// <summary>
		/// Free cells that touch the island only at a corner, so no block may go there yet.
		/// </summary>
		public Dictionary<GridItemPos, PosAround> NotAvailableNearWorld { get { return m_notAvailableNearWorld; } }

		/// <summary>
		/// Whether the positions offered to the current block are shown.
		/// </summary>
		public bool ActivePositionsVisible { get; set; }

		/// <summary>
		/// The positions offered to the current block, or none while they are hidden.
		/// </summary>
		public HashSet<GridItemPos> ActiveAvailablePositions
		{
			get { return ActivePositionsVisible ? m_activeAvailablePositions : new HashSet<GridItemPos>(); }
		}

		public void SetActiveAvailablePositions(HashSet<GridItemPos> positions)
		{
			m_activeAvailablePositions = positions != null ? new HashSet<GridItemPos>(positions) : new HashSet<GridItemPos>();
		}

		/// <summary>
		/// World blocks that belong to no complete zone yet.
		/// </summary>
		public ReadOnlyCollection<GridItemPos> DetachedPositions { get { return m_detachedPositions.AsReadOnly(); } }

		public bool IsDetachedPosition(int x, int y)
		{
			return m_detachedPositions.Contains(new GridItemPos(x, y));
		}

		public int GetDetachedPositionsCount()
		{
			return m_detachedPositions.Count;
		}

		public void AddDetachedPos(GridItemPos pos, GridItemType itemType)
		{
			if (itemType == GridItemType.WORLD_BLOCK && !m_detachedPositions.Contains(pos))
			{
				m_detachedPositions.Add(pos);
			}
		}

		public void OnPositionAttachedOrRemoved(GridItemPos pos, GridItemType itemType)
		{
			if (itemType == GridItemType.WORLD_BLOCK)
			{
				m_detachedPositions.Remove(pos);
			}
		}

		public bool HasValue(int x, int y)
		{
			return m_items.ContainsKey(new GridItemPos(x, y));
		}

		/// <summary>
		/// The item anchored at the cell, or null.
		/// </summary>
		public IGridItem GetAt(int x, int y)
		{
			IGridItem item;
			return m_items.TryGetValue(new GridItemPos(x, y), out item) ? item : null;
		}

		/// <summary>
		/// Whether any item covers the cell.
		/// </summary>
		public bool IsBlocked(int x, int y)
		{
			return m_covered.ContainsKey(new GridItemPos(x, y));
		}

		public IGridItem GetBlockingItem(int x, int y)
		{
			GridItemPos anchor;
			return m_covered.TryGetValue(new GridItemPos(x, y), out anchor) ? m_items[anchor] : null;
		}

		/// <summary>
		/// The anchor of the item covering the cell; a cell that nothing covers is its own anchor.
		/// </summary>
		public GridItemPos GetItemPosForBlockedPos(GridItemPos pos)
		{
			GridItemPos anchor;
			return m_covered.TryGetValue(pos, out anchor) ? anchor : pos;
		}

		public int GetCount(GridItemType itemType)
		{
			List<GridItemPos> list;
			return m_positionsByType.TryGetValue(itemType, out list) ? list.Count : 0;
		}

		public ReadOnlyCollection<GridItemPos> GetGridItemPositions(GridItemType itemType)
		{
			return GetPositionList(itemType).AsReadOnly();
		}

		/// <summary>
		/// Every cell covered by items of the type.
		/// </summary>
		public ReadOnlyCollection<GridItemPos> GetBlockedPositions(GridItemType itemType)
		{
			var result = new List<GridItemPos>();
			foreach (var pair in m_covered)
			{
				if (m_items[pair.Value].ItemType == itemType)
				{
					result.Add(pair.Key);
				}
			}
			return result.AsReadOnly();
		}

		/// <summary>
		/// An item fits where every cell it would cover is free (its anchor may hold a pattern
		/// block, which it replaces) and, once the island has begun, one of those cells is an
		/// available position.
		/// </summary>
		public bool CanPlaceItem(int x, int y, IGridItem item)
		{
			if (!AreCellsFree(x, y, item))
			{
				return false;
			}
			if (GetCount(GridItemType.WORLD_BLOCK) == 0)
			{
				return true;
			}
			foreach (GridItemPos cell in Footprint(x, y, item))
			{
				if (m_availablePositions.Contains(cell))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Places the item where CanPlaceItem allows it.
		/// </summary>
		public bool Add(int x, int y, IGridItem item)
		{
			if (item == null || !CanPlaceItem(x, y, item))
			{
				return false;
			}
			Place(x, y, item);
			return true;
		}

		/// <summary>
		/// Places the item wherever its cells are free, beside the island or not.
		/// </summary>
		public bool AddForce(int x, int y, IGridItem item)
		{
			if (item == null || !AreCellsFree(x, y, item))
			{
				return false;
			}
			Place(x, y, item);
			return true;
		}

		public void RemoveAt(int x, int y)
		{
			var anchor = new GridItemPos(x, y);
			IGridItem item;
			if (!m_items.TryGetValue(anchor, out item))
			{
				return;
			}

			m_items.Remove(anchor);
			foreach (GridItemPos cell in Footprint(x, y, item))
			{
				m_covered.Remove(cell);
			}
			GetPositionList(item.ItemType).Remove(anchor);
			OnPositionAttachedOrRemoved(anchor, item.ItemType);

			UpdatePositionsAround();
		}

		/// <summary>
		/// A pattern block at the anchor gives way to the item.
		/// </summary>
		private void Place(int x, int y, IGridItem item)
		{
			var anchor = new GridItemPos(x, y);
			IGridItem replaced;
			if (m_items.TryGetValue(anchor, out replaced))
			{
				GetPositionList(replaced.ItemType).Remove(anchor);
			}
			m_items[anchor] = item;
			foreach (GridItemPos cell in Footprint(x, y, item))
			{
				m_covered[cell] = anchor;
			}
			GetPositionList(item.ItemType).Add(anchor);

			var worldBlock = item as WorldBlock;
			if (worldBlock != null && !worldBlock.IsAttached)
			{
				AddDetachedPos(anchor, GridItemType.WORLD_BLOCK);
			}

			UpdatePositionsAround();
		}

		private bool AreCellsFree(int x, int y, IGridItem item)
		{
			var anchor = new GridItemPos(x, y);
			foreach (GridItemPos cell in Footprint(x, y, item))
			{
				GridItemPos coveringAnchor;
				if (!m_covered.TryGetValue(cell, out coveringAnchor))
				{
					continue;
				}
				bool replaceablePattern = cell == anchor && coveringAnchor == anchor &&
					m_items[anchor].ItemType == GridItemType.PATTERN_BLOCK && item.ItemType != GridItemType.PATTERN_BLOCK;
				if (!replaceablePattern)
				{
					return false;
				}
			}
			return true;
		}

		private static IEnumerable<GridItemPos> Footprint(int x, int y, IGridItem item)
		{
			for (int i = x; i < x + item.Width; i++)
			{
				for (int j = y; j > y - item.Height; j--)
				{
					yield return new GridItemPos(i, j);
				}
			}
		}

		private List<GridItemPos> GetPositionList(GridItemType itemType)
		{
			List<GridItemPos> list;
			if (!m_positionsByType.TryGetValue(itemType, out list))
			{
				list = new List<GridItemPos>();
				m_positionsByType.Add(itemType, list);
			}
			return list;
		}

		private bool IsWorldBlockAt(GridItemPos pos)
		{
			IGridItem item;
			return m_items.TryGetValue(pos, out item) && item.ItemType == GridItemType.WORLD_BLOCK;
		}

		private bool IsFreeCell(GridItemPos pos)
		{
			GridItemPos anchor;
			return !m_covered.TryGetValue(pos, out anchor) || m_items[anchor].ItemType == GridItemType.PATTERN_BLOCK;
		}

		private PosAround GetPosAround(GridItemPos pos)
		{
			PosAround around = PosAround.NONE;
			if (IsWorldBlockAt(pos + GridItemPos.Left)) around |= PosAround.LEFT;
			if (IsWorldBlockAt(pos + GridItemPos.Right)) around |= PosAround.RIGHT;
			if (IsWorldBlockAt(pos + GridItemPos.Up)) around |= PosAround.UP;
			if (IsWorldBlockAt(pos + GridItemPos.Down)) around |= PosAround.DOWN;
			if (IsWorldBlockAt(pos + GridItemPos.Left + GridItemPos.Up)) around |= PosAround.LEFT_UP;
			if (IsWorldBlockAt(pos + GridItemPos.Right + GridItemPos.Up)) around |= PosAround.RIGHT_UP;
			if (IsWorldBlockAt(pos + GridItemPos.Left + GridItemPos.Down)) around |= PosAround.LEFT_DOWN;
			if (IsWorldBlockAt(pos + GridItemPos.Right + GridItemPos.Down)) around |= PosAround.RIGHT_DOWN;
			return around;
		}

		/// <summary>
		/// Rebuilds the cells around the island from the world blocks.
		/// </summary>
		private void UpdatePositionsAround()
		{
			m_availablePositions.Clear();
			m_positionsNearWorld.Clear();
			m_availablePosNeighbours.Clear();
			m_notAvailableNearWorld.Clear();

			foreach (GridItemPos blockPos in GetPositionList(GridItemType.WORLD_BLOCK))
			{
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						var pos = new GridItemPos(blockPos.X + dx, blockPos.Y + dy);
						if (m_positionsNearWorld.ContainsKey(pos) || !IsFreeCell(pos))
						{
							continue;
						}
						PosAround around = GetPosAround(pos);
						m_positionsNearWorld.Add(pos, around);
						if ((around & PosAround.SIDES) != PosAround.NONE)
						{
							m_availablePositions.Add(pos);
							m_availablePosNeighbours.Add(pos, around);
						}
						else
						{
							m_notAvailableNearWorld.Add(pos, around);
						}
					}
				}
			}
		}
	}
}
