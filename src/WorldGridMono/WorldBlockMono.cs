using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using SharedTypes;
using WorldGridLogic;
using WorldGridSharedTypes;

namespace WorldGridMono
{
	/// <summary>
	/// Builds the scene object of a block. The block's quarters are grouped by zone (quarters of
	/// one terrain that touch); each group is one part object: X1 for one quarter, X2 for two on
	/// a side, SHORTS for two on a diagonal, X3 for three, FULL for four, turned so that the
	/// model's base quarter (p00, the top side p00 p01, the diagonal p00 p11, all but p10) lies
	/// where the group is. Quarters of complete zones take the active set of their terrain, the
	/// others the inactive set.
	/// </summary>
	public static class WorldBlockMono
	{
		private static readonly Dictionary<GameObject, BlockPartModelInfo> s_modelInfos = new Dictionary<GameObject, BlockPartModelInfo>();

		// Clockwise order of the quarters: p00, p01, p11, p10.
		private static readonly int[] s_clockwise = { 0, 1, 3, 2 };

		public static GameObject Create(WorldBlock block)
		{
			if (block == null)
			{
				return null;
			}
			var root = new GameObject("WorldBlock");
			foreach (List<int> group in Groups(block.Parts, (a, b) => a.ZoneId == b.ZoneId && a.Terrain == b.Terrain))
			{
				WorldBlockPart part = block.Parts[group[0]];
				if (!part.IsActive && !block.createInactive)
				{
					continue;
				}
				BlockRotationType rotation;
				BlockPartModelType modelType = GetModelType(group, out rotation);
				var set = part.IsActive ? Data.MetagameData.WorldBlockTerrain.BlockSet.Active : Data.MetagameData.WorldBlockTerrain.BlockSet.Inactive;
				Data.MetagameData.WorldBlockObject model = Data.MetagameData.data.getWorldBlock(part.Terrain, modelType, set, rotation);
				AddPart(root, model, new BlockPartModelInfo(part.ZoneId, part.IsActive));
			}
			return root;
		}

		/// <summary>
		/// A pattern block shows the outline of the quarters its hint names; PATTERN_ANY
		/// quarters show nothing.
		/// </summary>
		public static GameObject Create(PatternBlock block)
		{
			if (block == null)
			{
				return null;
			}
			var root = new GameObject("PatternBlock");
			WorldBlockPart[] parts = { block.p00, block.p01, block.p10, block.p11 };
			foreach (List<int> group in Groups(parts, (a, b) => a.Terrain == b.Terrain))
			{
				if (parts[group[0]].Terrain == TerrainType.PATTERN_ANY)
				{
					continue;
				}
				BlockRotationType rotation;
				BlockPartModelType modelType = GetModelType(group, out rotation);
				Data.MetagameData.MetagameObject model = Data.MetagameData.data.getPatternOutline(modelType);
				GameObject go = AddPart(root, model, new BlockPartModelInfo(WorldBlockPart.INVALID_ID, false));
				if (go != null)
				{
					go.transform.localRotation = Quaternion.Euler(0, (float)rotation, 0);
				}
			}
			return root;
		}

		/// <summary>
		/// The ground under the quarters of complete zones: QUAD under four, QUAD3 under three,
		/// X2 or SHORTS under two, X1 under one.
		/// </summary>
		public static GameObject CreateGround(WorldBlock block)
		{
			if (block == null)
			{
				return null;
			}
			var active = new List<int>();
			for (int i = 0; i < 4; i++)
			{
				if (block.Parts[i].IsActive)
				{
					active.Add(i);
				}
			}
			if (active.Count == 0)
			{
				return null;
			}

			BlockRotationType rotation;
			BlockPartModelType shape = GetModelType(active, out rotation);
			GroundPartModelType groundType;
			switch (shape)
			{
				case BlockPartModelType.FULL: groundType = GroundPartModelType.QUAD; break;
				case BlockPartModelType.X3: groundType = GroundPartModelType.QUAD3; break;
				case BlockPartModelType.X2: groundType = GroundPartModelType.X2; break;
				case BlockPartModelType.SHORTS: groundType = GroundPartModelType.SHORTS; break;
				default: groundType = GroundPartModelType.X1; break;
			}

			Data.MetagameData.MetagameObject model = Data.MetagameData.data.getGroundModule(groundType, rotation);
			GameObject go;
			if (model == null || !MonoGridItem.TryToInstantiate(model.getRandom(), out go))
			{
				return null;
			}
			go.name = string.Format("Ground_{0}_{1}", groundType, rotation);
			return go;
		}

		public static BlockPartModelInfo GetModelInfo(GameObject part)
		{
			BlockPartModelInfo info;
			return part != null && s_modelInfos.TryGetValue(part, out info) ? info : null;
		}

		public static void SetUpdateMaterial(GameObject part, bool updateMaterial)
		{
			BlockPartModelInfo info = GetModelInfo(part);
			if (info != null)
			{
				info.UpdateMaterial = updateMaterial;
			}
		}

		/// <summary>
		/// The material of the terrain's inactive full block, which a zone's shared material
		/// starts from.
		/// </summary>
		public static Material GetTerrainMaterial(TerrainType terrain)
		{
			Data.MetagameData.WorldBlockObject model = Data.MetagameData.data.getWorldBlock(
				terrain, BlockPartModelType.FULL, Data.MetagameData.WorldBlockTerrain.BlockSet.Inactive, BlockRotationType.NONE);
			GameObject prefab = model != null ? model.getFirst() : null;
			MeshRenderer renderer = prefab != null ? prefab.GetComponentInChildren<MeshRenderer>() : null;
			return renderer != null ? renderer.sharedMaterial : null;
		}

		/// <summary>
		/// Forgets the parts of the blocks built so far.
		/// </summary>
		public static void Shutdown()
		{
			s_modelInfos.Clear();
		}

		private static GameObject AddPart(GameObject root, Data.MetagameData.MetagameObject model, BlockPartModelInfo info)
		{
			GameObject go;
			if (model == null || !MonoGridItem.TryToInstantiate(model.getRandom(), out go))
			{
				return null;
			}
			go.transform.parent = root.transform;
			go.transform.localPosition = Vector3.zero;
			var blockModel = model as Data.MetagameData.WorldBlockObject;
			go.transform.localRotation = Quaternion.Euler(0, blockModel != null ? blockModel.rotation : 0, 0);
			s_modelInfos[go] = info;
			return go;
		}

		/// <summary>
		/// Splits the quarters (indices into p00, p01, p10, p11) into groups of quarters that
		/// touch and belong together.
		/// </summary>
		private static List<List<int>> Groups(WorldBlockPart[] parts, System.Func<WorldBlockPart, WorldBlockPart, bool> together)
		{
			var groups = new List<List<int>>();
			var seen = new bool[4];
			for (int i = 0; i < 4; i++)
			{
				if (seen[i])
				{
					continue;
				}
				var group = new List<int> { i };
				seen[i] = true;
				for (int j = i + 1; j < 4; j++)
				{
					if (!seen[j] && together(parts[i], parts[j]))
					{
						group.Add(j);
						seen[j] = true;
					}
				}
				groups.Add(group);
			}
			return groups;
		}

		/// <summary>
		/// The model of a group of quarters and how far it is turned from the model's base.
		/// </summary>
		private static BlockPartModelType GetModelType(List<int> group, out BlockRotationType rotation)
		{
			// The clockwise step of each quarter from p00.
			var steps = group.Select(i => System.Array.IndexOf(s_clockwise, i)).OrderBy(s => s).ToList();
			switch (steps.Count)
			{
				case 4:
					rotation = BlockRotationType.NONE;
					return BlockPartModelType.FULL;
				case 3:
				{
					int missing = Enumerable.Range(0, 4).First(s => !steps.Contains(s));
					// The base misses p10, three steps from p00.
					rotation = Turn(missing - 3);
					return BlockPartModelType.X3;
				}
				case 2:
					if (steps[1] - steps[0] == 2)
					{
						rotation = Turn(steps[0]);
						return BlockPartModelType.SHORTS;
					}
					// Two quarters side by side: the turn of the first of them clockwise.
					rotation = Turn(steps[1] - steps[0] == 1 ? steps[0] : steps[1]);
					return BlockPartModelType.X2;
				default:
					rotation = Turn(steps[0]);
					return BlockPartModelType.X1;
			}
		}

		private static BlockRotationType Turn(int steps)
		{
			return (BlockRotationType)((((steps % 4) + 4) % 4) * 90);
		}
	}
}
