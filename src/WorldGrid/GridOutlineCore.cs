using System;
using System.Collections.Generic;

using UnityEngine;

using Common;
using WorldGridLogic;
using WorldGridMono;
using WorldGridSharedTypes;

namespace WorldGrid
{
	/// <summary>
	/// The outline around the island: a piece on each free cell beside it. A cell on offer to
	/// the active block gets a glow piece (LH when it touches the island on one side, ZLTRB on
	/// more); another cell gets a LINE facing the one side it touches, a CORNER_IN in the angle
	/// of two sides, a CORNER_OUT facing the corner block it only touches diagonally, and
	/// NONE_DARK when it lies between blocks on opposite sides. Cells under encounters get
	/// BLOCKED_POS. Turns go clockwise from the island lying above the cell.
	/// </summary>
	public class GridOutlineCore
	{
		private const string PARENT_NAME = "WorldGrid Outline";

		private GameObject m_parent;
		private readonly Dictionary<GridItemPos, GameObject> m_objects = new Dictionary<GridItemPos, GameObject>();
		private readonly Dictionary<GridItemPos, KeyValuePair<OutlineBlockType, BlockRotationType>> m_pieces =
			new Dictionary<GridItemPos, KeyValuePair<OutlineBlockType, BlockRotationType>>();
		private Func<int, int, bool> m_hasAt = (x, y) => false;

		public GameObject getOutlineParent()
		{
			if (m_parent == null)
			{
				m_parent = GoHelper.getGameObjectForMetagame();
				m_parent.name = PARENT_NAME;
			}
			return m_parent;
		}

		public GameObject GetGameObject(GridItemPos pos)
		{
			GameObject go;
			return m_objects.TryGetValue(pos, out go) ? go : null;
		}

		/// <summary>
		/// Lays the outline anew. Pieces that stay the same are kept unless rebuildAll is set.
		/// </summary>
		public void Update(
			Dictionary<GridItemPos, PosAround> positionsNearWorld,
			HashSet<GridItemPos> activeAvailablePositions,
			List<GridItemPos> encounterPositions,
			SharedTypes.SettingType setting,
			bool rebuildAll,
			Func<int, int, bool> hasAt)
		{
			m_hasAt = hasAt;

			var pieces = new Dictionary<GridItemPos, KeyValuePair<OutlineBlockType, BlockRotationType>>();
			foreach (var pair in positionsNearWorld)
			{
				pieces[pair.Key] = GetPiece(pair.Value, activeAvailablePositions.Contains(pair.Key));
			}
			foreach (GridItemPos pos in encounterPositions)
			{
				pieces[pos] = new KeyValuePair<OutlineBlockType, BlockRotationType>(OutlineBlockType.BLOCKED_POS, BlockRotationType.NONE);
			}

			foreach (GridItemPos pos in new List<GridItemPos>(m_objects.Keys))
			{
				KeyValuePair<OutlineBlockType, BlockRotationType> piece;
				if (rebuildAll || !pieces.TryGetValue(pos, out piece) || !piece.Equals(m_pieces[pos]))
				{
					RemoveAt(pos);
				}
			}

			foreach (var pair in pieces)
			{
				if (m_objects.ContainsKey(pair.Key))
				{
					continue;
				}
				GameObject go = GridOutlineMono.Create(pair.Value.Key, pair.Value.Value, setting);
				if (go == null)
				{
					continue;
				}
				go.transform.parent = getOutlineParent().transform;
				go.transform.localPosition = GridManagerMono.GridPosToWorldPos(pair.Key);
				m_objects.Add(pair.Key, go);
				m_pieces.Add(pair.Key, pair.Value);
			}
		}

		private static KeyValuePair<OutlineBlockType, BlockRotationType> GetPiece(PosAround around, bool onOffer)
		{
			bool left = (around & PosAround.LEFT) != 0;
			bool right = (around & PosAround.RIGHT) != 0;
			bool up = (around & PosAround.UP) != 0;
			bool down = (around & PosAround.DOWN) != 0;
			int sides = (left ? 1 : 0) + (right ? 1 : 0) + (up ? 1 : 0) + (down ? 1 : 0);

			BlockRotationType rotation = up ? BlockRotationType.NONE
				: right ? BlockRotationType.DEGREES_90
				: down ? BlockRotationType.DEGREES_180
				: left ? BlockRotationType.DEGREES_270
				: BlockRotationType.NONE;

			OutlineBlockType type;
			if (onOffer)
			{
				type = sides == 1 ? OutlineBlockType.LH : OutlineBlockType.ZLTRB;
			}
			else if (sides == 0)
			{
				type = OutlineBlockType.CORNER_OUT;
				rotation = (around & PosAround.LEFT_UP) != 0 ? BlockRotationType.NONE
					: (around & PosAround.RIGHT_UP) != 0 ? BlockRotationType.DEGREES_90
					: (around & PosAround.RIGHT_DOWN) != 0 ? BlockRotationType.DEGREES_180
					: BlockRotationType.DEGREES_270;
			}
			else if (sides == 1)
			{
				type = OutlineBlockType.LINE;
			}
			else if (sides == 2 && (left || right) && (up || down))
			{
				type = OutlineBlockType.CORNER_IN;
				rotation = up && left ? BlockRotationType.NONE
					: up && right ? BlockRotationType.DEGREES_90
					: down && right ? BlockRotationType.DEGREES_180
					: BlockRotationType.DEGREES_270;
			}
			else
			{
				type = OutlineBlockType.NONE_DARK;
			}
			return new KeyValuePair<OutlineBlockType, BlockRotationType>(type, rotation);
		}

		/// <summary>
		/// Lights the glow pieces in a wave that starts at the cell.
		/// </summary>
		public void PlayOutlineGlow(GridItemPos pos, bool onZoneComplete, int zoneSize)
		{
			GridOutlineGlowEffect.onZoneComplete = onZoneComplete;
			GridOutlineGlowEffect.zoneSize = zoneSize;
			foreach (var pair in m_objects)
			{
				GridOutlineGlowEffect glow = pair.Value.GetComponent<GridOutlineGlowEffect>();
				if (glow != null)
				{
					glow.play(Mathf.Max(Mathf.Abs(pair.Key.X - pos.X), Mathf.Abs(pair.Key.Y - pos.Y)));
				}
			}
		}

		/// <summary>
		/// The order the world falls in: the outline first (key 0), then the island from its edge
		/// inwards, one ring of blocks per key.
		/// </summary>
		public SortedList<int, List<GridItemPos>> GetCollapseData()
		{
			var result = new SortedList<int, List<GridItemPos>>();
			var seen = new HashSet<GridItemPos>(m_objects.Keys);
			var ring = new List<GridItemPos>(m_objects.Keys);
			for (int layer = 0; ring.Count > 0; layer++)
			{
				result.Add(layer, ring);
				var next = new List<GridItemPos>();
				foreach (GridItemPos pos in ring)
				{
					foreach (GridItemPos side in new[] { GridItemPos.Left, GridItemPos.Right, GridItemPos.Up, GridItemPos.Down })
					{
						GridItemPos neighbour = pos + side;
						if (!seen.Contains(neighbour) && m_hasAt(neighbour.X, neighbour.Y))
						{
							seen.Add(neighbour);
							next.Add(neighbour);
						}
					}
				}
				ring = next;
			}
			if (result.Count == 0)
			{
				result.Add(0, new List<GridItemPos>());
			}
			return result;
		}

		public void ClearGameObjects()
		{
			foreach (GridItemPos pos in new List<GridItemPos>(m_objects.Keys))
			{
				RemoveAt(pos);
			}
			if (m_parent != null)
			{
				UnityEngine.Object.Destroy(m_parent);
				m_parent = null;
			}
		}

		private void RemoveAt(GridItemPos pos)
		{
			MonoGridItem.DestroyOrPool(m_objects[pos]);
			m_objects.Remove(pos);
			m_pieces.Remove(pos);
		}
	}
}
