/*
 * Inspector-editable data holders: prefabs with a spawn chance, building prefabs with their
 * effects, and index-to-path pairs. Also a component that runs in edit mode and holds pedestal
 * entries, editor labels and one arena name per setting.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MetagameObject {
		public GameObject prefab;
		public int        spawnChance;
}

[System.Serializable]
public class BuildingObject {
		public GameObject prefab;
		public GameObject appearanceEffect;
		public GameObject effect;
}

[System.Serializable]
public class ResourcePath {
		public string index = string.Empty;
		public string path  = string.Empty;
}

/// <summary>
/// Класс-константы в которые стоит записывать постоянные параметры для использования их со всех классов.
/// </summary>
[ExecuteInEditMode]
public class MetagameConstants : MonoBehaviour {
		public List<MetagameObject> pedestals = new List<MetagameObject>();
		
		/// <summary>
		/// Unity does not serialize readonly fields, so these labels keep their initializer text
		/// whatever the inspector shows.
		/// </summary>
		public readonly string editorLabel_fusion = "Fusion";
		
		public readonly string editorLabel_arenaNames = "Arena Names";
		public string arenaVital = string.Empty;
		public string arenaChaot = string.Empty;
		public string arenaKinet = string.Empty;
		public string arenaSynthet = string.Empty;
}
