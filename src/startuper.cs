using System.Threading;
using UnityEngine;

public class startuper : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Debug.Log("Unity started!Yeah!");
		// Blocks the main thread for 100 ms before the additive load of the "startup" scene.
		Thread.Sleep (100);
		Application.LoadLevelAdditive("startup");
	}

	
	// Update is called once per frame
	void Update () {
	
	}
}
