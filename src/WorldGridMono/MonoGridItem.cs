using UnityEngine;

namespace WorldGridMono
{
	/// <summary>
	/// Making and dropping the scene objects of grid items, through the pooler.
	/// </summary>
	public static class MonoGridItem
	{
		public static bool TryToInstantiate(GameObject prefab, out GameObject go)
		{
			go = null;
			if (prefab == null)
			{
				Debug.LogWarning("No prefab to instantiate");
				return false;
			}
			go = GameObjectPooler.instance.getInstance(prefab);
			return go != null;
		}

		public static void DestroyOrPool(GameObject go)
		{
			GameObjectPooler.instance.returnInstanceOrDestroy(go);
		}
	}
}
