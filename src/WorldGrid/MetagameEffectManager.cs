using System.Collections.Generic;

using UnityEngine;

using Common;
using Data;
using SharedTypes;
using WorldGridMono;
using WorldGridSharedTypes;

namespace WorldGrid
{
	/// <summary>
	/// The ambient effects of complete zones. Each effect layer of the zone's terrain whose size
	/// range takes the zone places its count of effects (by its cap type) on the corners
	/// between the zone's blocks; a static layer places them once, the others place one again
	/// after each of the effect's delays.
	/// </summary>
	public class MetagameEffectManager
	{
		private const string PARENT_NAME = "WorldGrid Ambients";

		private class Layer
		{
			public MetagameData.AmbientEffectLayer data;
			public float nextTime;
		}

		private class ZoneEffects
		{
			public int size;
			public List<GridItemPos> positions;
			public List<Layer> layers = new List<Layer>();
			public List<GameObject> objects = new List<GameObject>();
		}

		private GameObject m_parent;
		private readonly Dictionary<int, ZoneEffects> m_zones = new Dictionary<int, ZoneEffects>();

		public GameObject GetParent()
		{
			if (m_parent == null)
			{
				m_parent = GoHelper.getGameObjectForMetagame();
				m_parent.name = PARENT_NAME;
			}
			return m_parent;
		}

		/// <summary>
		/// Each position names the corner at the top left of that block.
		/// </summary>
		public void addCompleteZone(int zoneId, int size, TerrainType terrain, HashSet<GridItemPos> positions)
		{
			removeZone(zoneId);
			var zone = new ZoneEffects { size = size, positions = new List<GridItemPos>(positions) };
			m_zones.Add(zoneId, zone);

			List<MetagameData.AmbientEffectLayer> layers = MetagameData.data.getEffects(terrain, Weather.instance.IsValentineEvent);
			if (layers == null)
			{
				return;
			}
			foreach (MetagameData.AmbientEffectLayer layer in layers)
			{
				if (size < layer.minSize || size > layer.maxSize)
				{
					continue;
				}
				zone.layers.Add(new Layer { data = layer, nextTime = Time.time });
			}
			placeStatic(zone);
		}

		public void removeZone(int zoneId)
		{
			ZoneEffects zone;
			if (!m_zones.TryGetValue(zoneId, out zone))
			{
				return;
			}
			foreach (GameObject go in zone.objects)
			{
				MonoGridItem.DestroyOrPool(go);
			}
			m_zones.Remove(zoneId);
		}

		/// <summary>
		/// A placed block may stand on a corner that held an effect; effects whose object is gone
		/// are forgotten.
		/// </summary>
		public void onBlockPlaced()
		{
			foreach (ZoneEffects zone in m_zones.Values)
			{
				zone.objects.RemoveAll(go => go == null);
			}
		}

		public void reinstantiateAllObjects()
		{
			foreach (ZoneEffects zone in m_zones.Values)
			{
				foreach (GameObject go in zone.objects)
				{
					MonoGridItem.DestroyOrPool(go);
				}
				zone.objects.Clear();
				placeStatic(zone);
			}
		}

		public void update()
		{
			foreach (ZoneEffects zone in m_zones.Values)
			{
				foreach (Layer layer in zone.layers)
				{
					if (layer.data.isStatic || Time.time < layer.nextTime)
					{
						continue;
					}
					MetagameData.AmbientEffect effect = place(zone, layer.data);
					layer.nextTime = Time.time + (effect != null ? Random.Range(effect.minDelay, effect.maxDelay) : 1f);
				}
			}
		}

		private void placeStatic(ZoneEffects zone)
		{
			foreach (Layer layer in zone.layers)
			{
				if (!layer.data.isStatic)
				{
					continue;
				}
				for (int i = countOf(layer.data, zone.size); i > 0; i--)
				{
					place(zone, layer.data);
				}
			}
		}

		private static int countOf(MetagameData.AmbientEffectLayer layer, int size)
		{
			switch (layer.capType)
			{
				case MetagameData.AmbientEffectLayer.EffectCapType.SizeSqrt:
					return Mathf.RoundToInt(Mathf.Sqrt(size));
				case MetagameData.AmbientEffectLayer.EffectCapType.Size:
					return size;
				case MetagameData.AmbientEffectLayer.EffectCapType.Rand:
					return RandomStatic.Next(layer.maxRand + 1);
				default:
					return Mathf.RoundToInt(size * layer.sizeCoeff);
			}
		}

		private MetagameData.AmbientEffect place(ZoneEffects zone, MetagameData.AmbientEffectLayer layer)
		{
			if (zone.positions.Count == 0)
			{
				return null;
			}
			var randomizer = layer.getRandomizer(Weather.instance.currentTODName, MetagameData.AmbientEffect.PositionType.Corner);
			if (randomizer.Count == 0)
			{
				return null;
			}
			MetagameData.AmbientEffect effect = randomizer.Next();
			GameObject go;
			if (!MonoGridItem.TryToInstantiate(effect.prefabLink, out go))
			{
				return effect;
			}
			GridItemPos pos = zone.positions[RandomStatic.Next(zone.positions.Count)];
			go.transform.parent = GetParent().transform;
			go.transform.localPosition = new Vector3(pos.X * 2 - 1, 0, pos.Y * 2 + 1);
			if (effect.rotateEffect)
			{
				go.transform.localRotation = Quaternion.Euler(0, RandomStatic.Next(4) * 90, 0);
			}
			zone.objects.Add(go);
			return effect;
		}
	}
}
