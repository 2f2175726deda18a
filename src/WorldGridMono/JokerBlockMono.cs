/*
 * Creates the scene object for a joker block by picking a source per type and instantiating it
 * through MonoGridItem. The instance is named like "genesis_joker (Name)" with "(Clone)" removed.
 * Returns null for an unknown type or a failed instantiation.
 */
using UnityEngine;
using WorldGridSharedTypes;

namespace WorldGridMono
{
	public static class JokerBlockMono
	{
		public static GameObject Create(JokerType jokerType)
		{
			GameObject obj = null;
			string name = string.Empty;

			switch (jokerType)
			{
				case JokerType.NORMAL: obj = new GameObject(); name = "normal_joker"; break;
				case JokerType.GENESIS: obj = GameConst.GetAnyPrefab(MGObject.GENESIS_BLOCK); name = "genesis_joker"; break;
				default: Debug.LogError("Case for " + jokerType + " is not implemented"); return null;
			}

			GameObject instance = null;
			if (!MonoGridItem.TryToInstantiate(obj, out instance))
			{
				return null;
			}

			instance.name = string.Format("{0} ({1})", name, instance.name.Replace("(Clone)", string.Empty));

			return instance;
		}
	}
}
