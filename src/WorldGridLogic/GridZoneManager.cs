using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using SharedTypes;
using WorldGridSharedTypes;

namespace WorldGridLogic
{
	/// <summary>
	/// Zones of the island. Each block is four quarters on a grid twice as fine as the world grid
	/// (see WorldBlock); quarters of one terrain that share a side, within a block or across two,
	/// form a zone. A zone's size is the number of blocks it touches. Its open positions are the
	/// free cells its quarters border; a zone with none left is complete, unless closing is held
	/// back (SetClosable).
	/// A block may go on a free cell beside the island when each of its quarters has the terrain
	/// of the placed quarters it touches across the cell's border (GetBlockAt tells which).
	/// </summary>
	public class GridZoneManager
	{
		private static readonly GridItemPos[] Sides = { GridItemPos.Left, GridItemPos.Right, GridItemPos.Up, GridItemPos.Down };

		/// <summary>
		/// Gives the material a zone of the terrain starts its shared copy from.
		/// </summary>
		public static Func<TerrainType, Material> ZoneMaterialSource;

		public class Zone
		{
			public Zone(int id, TerrainType terrain)
			{
				Id = id;
				Terrain = terrain;
				Atoms = new HashSet<GridItemPos>();
				Positions = new HashSet<GridItemPos>();
				OpenPositions = new HashSet<GridItemPos>();
				IsClosable = true;
			}

			public int Id { get; private set; }
			public TerrainType Terrain { get; private set; }
			public HashSet<GridItemPos> Atoms { get; private set; }
			public HashSet<GridItemPos> Positions { get; private set; }
			public HashSet<GridItemPos> OpenPositions { get; private set; }
			public bool IsCompleted { get; set; }
			public bool IsClosable { get; set; }

			public IEnumerable<GridItemPos> GetOpenWorldPositons()
			{
				return OpenPositions;
			}

			public Zone Clone()
			{
				var zone = new Zone(Id, Terrain) { IsCompleted = IsCompleted, IsClosable = IsClosable };
				zone.Atoms.UnionWith(Atoms);
				zone.Positions.UnionWith(Positions);
				zone.OpenPositions.UnionWith(OpenPositions);
				return zone;
			}
		}

		private readonly Dictionary<GridItemPos, WorldBlock> m_blocks = new Dictionary<GridItemPos, WorldBlock>();
		private readonly Dictionary<GridItemPos, WorldBlockPart> m_atoms = new Dictionary<GridItemPos, WorldBlockPart>();
		private readonly Dictionary<int, Zone> m_zones = new Dictionary<int, Zone>();
		private readonly Dictionary<int, Material> m_materials = new Dictionary<int, Material>();
		private readonly EventSystem m_events = new EventSystem();
		private int m_nextZoneId;
		private bool m_closable = true;

		public IEventSystem EventSystem { get { return m_events; } }

		public IEnumerable<Zone> Zones { get { return m_zones.Values; } }

		#region quarters
		private static int FloorDiv(int a, int b)
		{
			int q = a / b;
			return (a % b != 0 && (a < 0) != (b < 0)) ? q - 1 : q;
		}

		/// <summary>
		/// The block that holds a quarter: X is halved rounding down, Y rounding up.
		/// </summary>
		public static GridItemPos BlockOfAtom(GridItemPos atom)
		{
			return new GridItemPos(FloorDiv(atom.X, 2), -FloorDiv(-atom.Y, 2));
		}

		private static IEnumerable<KeyValuePair<GridItemPos, WorldBlockPart>> AtomsOf(GridItemPos pos, WorldBlock block)
		{
			yield return new KeyValuePair<GridItemPos, WorldBlockPart>(new GridItemPos(2 * pos.X, 2 * pos.Y), block.p00);
			yield return new KeyValuePair<GridItemPos, WorldBlockPart>(new GridItemPos(2 * pos.X + 1, 2 * pos.Y), block.p01);
			yield return new KeyValuePair<GridItemPos, WorldBlockPart>(new GridItemPos(2 * pos.X, 2 * pos.Y - 1), block.p10);
			yield return new KeyValuePair<GridItemPos, WorldBlockPart>(new GridItemPos(2 * pos.X + 1, 2 * pos.Y - 1), block.p11);
		}
		#endregion

		#region blocks
		/// <summary>
		/// The placed block at the cell, or for a free cell a new block that holds what its placed
		/// neighbours ask of each quarter: their terrain, NONE where nothing touches it, and
		/// CONFLICT_ID where two neighbours ask for different terrains.
		/// </summary>
		public WorldBlock GetBlockAt(int x, int y)
		{
			var pos = new GridItemPos(x, y);
			WorldBlock placed;
			if (m_blocks.TryGetValue(pos, out placed))
			{
				return placed;
			}

			var block = new WorldBlock(TerrainType.NONE, TerrainType.NONE, TerrainType.NONE, TerrainType.NONE);
			foreach (var quarter in AtomsOf(pos, block))
			{
				TerrainType wanted = TerrainType.NONE;
				bool conflict = false;
				foreach (GridItemPos side in Sides)
				{
					GridItemPos neighbour = quarter.Key + side;
					WorldBlockPart neighbourPart;
					if (BlockOfAtom(neighbour) == pos || !m_atoms.TryGetValue(neighbour, out neighbourPart))
					{
						continue;
					}
					if (wanted == TerrainType.NONE)
					{
						wanted = neighbourPart.Terrain;
					}
					else if (wanted != neighbourPart.Terrain)
					{
						conflict = true;
					}
				}

				if (conflict)
				{
					quarter.Value.ZoneId = WorldBlockPart.CONFLICT_ID;
				}
				else
				{
					quarter.Value.Terrain = wanted;
				}
			}
			return block;
		}

		/// <summary>
		/// A full block fits a free cell beside the placed blocks (any cell while there are none)
		/// when each quarter matches the terrain its placed neighbours ask for.
		/// </summary>
		public bool CanAddToPos(int x, int y, WorldBlock block)
		{
			var pos = new GridItemPos(x, y);
			if (block == null || !block.IsFull || m_blocks.ContainsKey(pos))
			{
				return false;
			}

			if (m_blocks.Count > 0)
			{
				bool besideIsland = false;
				foreach (GridItemPos side in Sides)
				{
					besideIsland |= m_blocks.ContainsKey(pos + side);
				}
				if (!besideIsland)
				{
					return false;
				}
			}

			WorldBlock wanted = GetBlockAt(x, y);
			WorldBlockPart[] wantedParts = wanted.Parts;
			WorldBlockPart[] parts = block.Parts;
			for (int i = 0; i < parts.Length; i++)
			{
				if (wantedParts[i].ZoneId == WorldBlockPart.CONFLICT_ID)
				{
					return false;
				}
				if (wantedParts[i].HasTerrain && wantedParts[i].Terrain != parts[i].Terrain)
				{
					return false;
				}
			}
			return true;
		}

		public void Add(int x, int y, WorldBlock block, AddGridItemCause cause)
		{
			Add(new GridItemPos(x, y), block, cause);
		}

		/// <summary>
		/// Registers a placed block: its quarters join the zones of the same terrain they touch
		/// (several zones may merge into one) or start new ones. Blocks whose quarters moved to
		/// another zone are reported with ZONE_UPDATE_MATERIAL, zones left with no open position
		/// with ZONE_COMPLETE.
		/// </summary>
		public void Add(GridItemPos pos, WorldBlock block, AddGridItemCause cause)
		{
			if (block == null || m_blocks.ContainsKey(pos))
			{
				Debug.LogError(string.Format("Zone manager: no block can be added at {0}", pos));
				return;
			}

			m_blocks.Add(pos, block);

			var affected = new HashSet<int>();
			foreach (Zone zone in m_zones.Values)
			{
				if (zone.OpenPositions.Contains(pos))
				{
					affected.Add(zone.Id);
				}
			}

			var movedBlocks = new HashSet<GridItemPos>();
			foreach (var quarter in AtomsOf(pos, block))
			{
				WorldBlockPart part = quarter.Value;
				m_atoms[quarter.Key] = part;
				part.IsActive = false;

				Zone zone = CreateZone(part.Terrain);
				zone.Atoms.Add(quarter.Key);
				zone.Positions.Add(pos);
				part.ZoneId = zone.Id;

				foreach (GridItemPos side in Sides)
				{
					WorldBlockPart neighbour;
					if (m_atoms.TryGetValue(quarter.Key + side, out neighbour) &&
						neighbour.Terrain == part.Terrain && neighbour.ZoneId != part.ZoneId)
					{
						Merge(m_zones[part.ZoneId], m_zones[neighbour.ZoneId], movedBlocks, affected);
					}
				}
			}

			foreach (WorldBlockPart part in block.Parts)
			{
				affected.Add(part.ZoneId);
			}
			affected.RemoveWhere(id => !m_zones.ContainsKey(id));
			foreach (int id in affected)
			{
				UpdateOpenPositions(m_zones[id]);
			}

			movedBlocks.Remove(pos);
			if (movedBlocks.Count > 0)
			{
				m_events.Invoke(GameEventType.ZONE_UPDATE_MATERIAL, new Hashtable { { "collection_id", movedBlocks } });
			}

			CompleteZones(affected, cause);
		}

		public void Remove(int x, int y)
		{
			Remove(new GridItemPos(x, y));
		}

		/// <summary>
		/// Takes a block away. Its zones are rebuilt from the quarters left, and complete zones
		/// that border the freed cell are open again: those are reported with
		/// ZONE_CHANGED_TERRAIN, blocks whose quarters moved to another zone with
		/// ZONE_UPDATE_MATERIAL.
		/// </summary>
		public void Remove(GridItemPos pos)
		{
			WorldBlock block;
			if (!m_blocks.TryGetValue(pos, out block))
			{
				return;
			}
			m_blocks.Remove(pos);

			var touchedZones = new HashSet<int>();
			var neighbourAtoms = new List<GridItemPos>();
			foreach (var quarter in AtomsOf(pos, block))
			{
				touchedZones.Add(quarter.Value.ZoneId);
				m_atoms.Remove(quarter.Key);
				foreach (GridItemPos side in Sides)
				{
					neighbourAtoms.Add(quarter.Key + side);
				}
			}
			foreach (WorldBlockPart part in block.Parts)
			{
				part.ZoneId = WorldBlockPart.INVALID_ID;
				part.IsActive = false;
			}

			var reopenedIds = new List<int>();
			var reopenedBlocks = new HashSet<GridItemPos>();
			var movedBlocks = new HashSet<GridItemPos>();

			foreach (int id in touchedZones)
			{
				Zone zone;
				if (!m_zones.TryGetValue(id, out zone))
				{
					continue;
				}
				m_zones.Remove(id);
				if (zone.IsCompleted)
				{
					reopenedIds.Add(id);
				}

				zone.Atoms.RemoveWhere(a => BlockOfAtom(a) == pos);
				var left = new HashSet<GridItemPos>(zone.Atoms);
				bool first = true;
				while (left.Count > 0)
				{
					Zone part = first ? new Zone(id, zone.Terrain) { IsClosable = zone.IsClosable } : CreateZone(zone.Terrain);
					if (first)
					{
						m_zones.Add(id, part);
					}
					else
					{
						part.IsClosable = zone.IsClosable;
					}

					var queue = new Queue<GridItemPos>();
					GridItemPos start = left.First();
					left.Remove(start);
					queue.Enqueue(start);
					while (queue.Count > 0)
					{
						GridItemPos atom = queue.Dequeue();
						part.Atoms.Add(atom);
						part.Positions.Add(BlockOfAtom(atom));
						m_atoms[atom].ZoneId = part.Id;
						m_atoms[atom].IsActive = false;
						foreach (GridItemPos side in Sides)
						{
							if (left.Remove(atom + side))
							{
								queue.Enqueue(atom + side);
							}
						}
					}
					UpdateOpenPositions(part);
					if (zone.IsCompleted)
					{
						reopenedBlocks.UnionWith(part.Positions);
					}
					if (!first)
					{
						movedBlocks.UnionWith(part.Positions);
					}
					first = false;
				}
			}

			foreach (GridItemPos atom in neighbourAtoms)
			{
				WorldBlockPart part;
				Zone zone;
				if (!m_atoms.TryGetValue(atom, out part) || !m_zones.TryGetValue(part.ZoneId, out zone) || touchedZones.Contains(zone.Id))
				{
					continue;
				}
				UpdateOpenPositions(zone);
				if (zone.IsCompleted && zone.OpenPositions.Count > 0)
				{
					SetCompleted(zone, false);
					reopenedIds.Add(zone.Id);
					reopenedBlocks.UnionWith(zone.Positions);
				}
			}

			if (movedBlocks.Count > 0)
			{
				m_events.Invoke(GameEventType.ZONE_UPDATE_MATERIAL, new Hashtable { { "collection_id", movedBlocks } });
			}
			if (reopenedIds.Count > 0)
			{
				m_events.Invoke(GameEventType.ZONE_CHANGED_TERRAIN, new Hashtable {
					{ "collection_xy", reopenedBlocks.ToList() },
					{ "collection_id", reopenedIds }
				});
			}
		}
		#endregion

		#region closing
		/// <summary>
		/// While closing is held back no zone completes; letting it go completes every zone that
		/// has no open position left.
		/// </summary>
		public void SetClosable(bool isClosable)
		{
			m_closable = isClosable;
			if (isClosable)
			{
				CompleteZones(m_zones.Keys.ToList(), AddGridItemCause.Auto);
			}
		}

		public void SetClosable(int zoneId, bool isClosable)
		{
			Zone zone;
			if (!m_zones.TryGetValue(zoneId, out zone))
			{
				return;
			}
			zone.IsClosable = isClosable;
			if (isClosable)
			{
				CompleteZones(new[] { zoneId }, AddGridItemCause.Auto);
			}
		}

		private void CompleteZones(IEnumerable<int> zoneIds, AddGridItemCause cause)
		{
			if (!m_closable)
			{
				return;
			}

			var completedIds = new HashSet<int>();
			var completedBlocks = new HashSet<GridItemPos>();
			foreach (int id in zoneIds)
			{
				Zone zone;
				if (!m_zones.TryGetValue(id, out zone) || zone.IsCompleted || !zone.IsClosable || zone.OpenPositions.Count > 0)
				{
					continue;
				}
				SetCompleted(zone, true);
				completedIds.Add(id);
				completedBlocks.UnionWith(zone.Positions);
			}

			if (completedIds.Count > 0)
			{
				m_events.Invoke(GameEventType.ZONE_COMPLETE, new Hashtable {
					{ "collection_xy", completedBlocks },
					{ "collection_id", completedIds },
					{ "reason", cause }
				});
			}
		}

		private void SetCompleted(Zone zone, bool completed)
		{
			zone.IsCompleted = completed;
			foreach (GridItemPos atom in zone.Atoms)
			{
				m_atoms[atom].IsActive = completed;
			}
		}
		#endregion

		#region zones
		private Zone CreateZone(TerrainType terrain)
		{
			var zone = new Zone(m_nextZoneId++, terrain);
			m_zones.Add(zone.Id, zone);
			return zone;
		}

		/// <summary>
		/// The larger zone takes in the smaller one (the older one on a tie); the blocks of the
		/// one taken in are collected in movedBlocks.
		/// </summary>
		private Zone Merge(Zone a, Zone b, HashSet<GridItemPos> movedBlocks, HashSet<int> affected)
		{
			bool keepA = a.Atoms.Count > b.Atoms.Count || (a.Atoms.Count == b.Atoms.Count && a.Id < b.Id);
			Zone keep = keepA ? a : b;
			Zone gone = keepA ? b : a;

			foreach (GridItemPos atom in gone.Atoms)
			{
				m_atoms[atom].ZoneId = keep.Id;
			}
			keep.Atoms.UnionWith(gone.Atoms);
			keep.Positions.UnionWith(gone.Positions);
			keep.IsClosable &= gone.IsClosable;
			movedBlocks.UnionWith(gone.Positions);

			m_zones.Remove(gone.Id);
			affected.Remove(gone.Id);
			Material material;
			if (m_materials.TryGetValue(gone.Id, out material))
			{
				UnityEngine.Object.Destroy(material);
				m_materials.Remove(gone.Id);
			}
			return keep;
		}

		private void UpdateOpenPositions(Zone zone)
		{
			zone.OpenPositions.Clear();
			foreach (GridItemPos atom in zone.Atoms)
			{
				foreach (GridItemPos side in Sides)
				{
					if (!m_atoms.ContainsKey(atom + side))
					{
						zone.OpenPositions.Add(BlockOfAtom(atom + side));
					}
				}
			}
		}

		public bool DoesZoneExist(int zoneId)
		{
			return m_zones.ContainsKey(zoneId);
		}

		public int GetCount()
		{
			return m_zones.Count;
		}

		public int GetZoneSize(int zoneId)
		{
			return m_zones[zoneId].Positions.Count;
		}

		public int GetZoneOpenPosCount(int zoneId)
		{
			return m_zones[zoneId].OpenPositions.Count;
		}

		public TerrainType GetZoneTerrain(int zoneId)
		{
			return m_zones[zoneId].Terrain;
		}

		public bool IsZoneCompleted(int zoneId)
		{
			return m_zones[zoneId].IsCompleted;
		}

		public HashSet<GridItemPos> GetZonePositions(int zoneId)
		{
			return m_zones[zoneId].Positions;
		}

		public IEnumerable<GridItemPos> GetZoneOpenPos(int zoneId)
		{
			return m_zones[zoneId].OpenPositions;
		}

		/// <summary>
		/// The zone's quarters, on the fine grid.
		/// </summary>
		public IEnumerable<GridItemPos> GetZoneAtomPositions(int zoneId)
		{
			return m_zones[zoneId].Atoms;
		}

		/// <summary>
		/// Complete or incomplete zones of at least minSize blocks.
		/// </summary>
		public List<int> GetZoneIds(SearchZoneIdParam parameter, int minSize)
		{
			var result = new List<int>();
			foreach (Zone zone in m_zones.Values)
			{
				bool wanted = parameter == SearchZoneIdParam.ZONE_COMPLETE ? zone.IsCompleted : !zone.IsCompleted;
				if (wanted && zone.Positions.Count >= minSize)
				{
					result.Add(zone.Id);
				}
			}
			return result;
		}

		/// <summary>
		/// The zone and the incomplete zones of its terrain that one more block could join to it:
		/// those sharing an open position with it, or with a zone already in the group.
		/// </summary>
		public List<int> GetAdjacentZonesOfTheSameTerrain(int zoneId)
		{
			var result = new List<int> { zoneId };
			var queue = new Queue<Zone>();
			queue.Enqueue(m_zones[zoneId]);
			while (queue.Count > 0)
			{
				Zone zone = queue.Dequeue();
				foreach (Zone other in m_zones.Values)
				{
					if (other.Terrain == zone.Terrain && !other.IsCompleted && !result.Contains(other.Id) &&
						other.OpenPositions.Overlaps(zone.OpenPositions))
					{
						result.Add(other.Id);
						queue.Enqueue(other);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Free cells that are the last open position of an incomplete zone, with each zone a block
		/// there would complete and the size it would have then.
		/// </summary>
		public Dictionary<GridItemPos, List<ZoneInfoShort>> GetOneStepToCloseZonePos()
		{
			var result = new Dictionary<GridItemPos, List<ZoneInfoShort>>();
			foreach (Zone zone in m_zones.Values)
			{
				if (zone.IsCompleted || zone.OpenPositions.Count != 1)
				{
					continue;
				}
				GridItemPos pos = zone.OpenPositions.First();
				List<ZoneInfoShort> list;
				if (!result.TryGetValue(pos, out list))
				{
					list = new List<ZoneInfoShort>();
					result.Add(pos, list);
				}
				list.Add(new ZoneInfoShort(zone.Terrain, zone.Positions.Count + 1));
			}
			return result;
		}

		/// <summary>
		/// The middle of the zones' blocks, in world units.
		/// </summary>
		public Vector3 GetAreaCenter(IEnumerable<int> zoneIds)
		{
			var positions = GetAreaPositions(zoneIds);
			if (positions.Count == 0)
			{
				return Vector3.zero;
			}
			float x = 0;
			float y = 0;
			foreach (GridItemPos pos in positions)
			{
				x += pos.X;
				y += pos.Y;
			}
			return new Vector3(x / positions.Count * GridManager.CELL_SIZE, 0, y / positions.Count * GridManager.CELL_SIZE);
		}

		/// <summary>
		/// How far the zones' blocks reach from their middle, in world units, to the far side of
		/// the farthest block.
		/// </summary>
		public float GetAreaRadius(IEnumerable<int> zoneIds)
		{
			Vector3 center = GetAreaCenter(zoneIds);
			float radius = 0;
			foreach (GridItemPos pos in GetAreaPositions(zoneIds))
			{
				var world = new Vector3(pos.X * GridManager.CELL_SIZE, 0, pos.Y * GridManager.CELL_SIZE);
				radius = Mathf.Max(radius, (world - center).magnitude);
			}
			return radius + GridManager.CELL_SIZE / 2;
		}

		private HashSet<GridItemPos> GetAreaPositions(IEnumerable<int> zoneIds)
		{
			var positions = new HashSet<GridItemPos>();
			foreach (int id in zoneIds)
			{
				positions.UnionWith(m_zones[id].Positions);
			}
			return positions;
		}

		/// <summary>
		/// Every block of a zone shares one copy of its terrain's material, so a zone can be
		/// tinted as a whole.
		/// </summary>
		public Material GetZoneSharedMaterial(int zoneId)
		{
			Zone zone;
			if (!m_zones.TryGetValue(zoneId, out zone))
			{
				return null;
			}
			Material material;
			if (!m_materials.TryGetValue(zoneId, out material))
			{
				Material source = ZoneMaterialSource != null ? ZoneMaterialSource(zone.Terrain) : null;
				if (source == null)
				{
					return null;
				}
				material = new Material(source);
				m_materials.Add(zoneId, material);
			}
			return material;
		}
		#endregion

		/// <summary>
		/// A copy to try placements on: blocks and zones are copied, listeners and materials are
		/// not.
		/// </summary>
		public GridZoneManager Clone()
		{
			var clone = new GridZoneManager();
			foreach (var pair in m_blocks)
			{
				WorldBlock block = pair.Value.Clone();
				clone.m_blocks.Add(pair.Key, block);
				foreach (var quarter in AtomsOf(pair.Key, block))
				{
					clone.m_atoms.Add(quarter.Key, quarter.Value);
				}
			}
			foreach (var pair in m_zones)
			{
				clone.m_zones.Add(pair.Key, pair.Value.Clone());
			}
			clone.m_nextZoneId = m_nextZoneId;
			clone.m_closable = m_closable;
			return clone;
		}

		public void Shutdown()
		{
			foreach (Material material in m_materials.Values)
			{
				UnityEngine.Object.Destroy(material);
			}
			m_materials.Clear();
			m_blocks.Clear();
			m_atoms.Clear();
			m_zones.Clear();
			m_nextZoneId = 0;
			m_closable = true;
		}
	}
}
