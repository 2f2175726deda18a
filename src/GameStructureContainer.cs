/*
 * ScriptableObject singleton holding the spreadsheet path. Reading Instance first runs DataLoader,
 * and each enabled asset replaces the stored instance with a warning.
 */
using UnityEngine;


public class GameStructureContainer : ScriptableObject
{
	[SerializeField]
	public string xlsPath = "EMT.xls";
	
	private static GameStructureContainer _instance;
	
	public static GameStructureContainer Instance {
		get {
			DataLoader.Run (false);
			return _instance;
		}
	}

	void OnEnable () {
		if (_instance != null)
			Debug.LogWarning("GameStructureContainer already exist. Replace value.");
		_instance = this;
	}
}
