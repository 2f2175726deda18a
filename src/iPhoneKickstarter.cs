using UnityEngine;

/// <summary>
/// Waits a few frames so engine internals can warm up before the startup level is loaded
/// </summary>
public class iPhoneKickstarter : MonoBehaviour {
	
	/// <summary>
	/// Static, so the count is shared and not reset if another instance is created.
	/// </summary>
	static int framesToWarmup = 3;
	
	void Start () {	
		Debug.Log("Kickstarting level, warmup frames : " + framesToWarmup);
	}
	
	void Update () {
		// Loads on the fourth Update with the default of 3; the counter keeps decreasing
		// afterwards, so the load happens only once.
		if(framesToWarmup == 0)
		Application.LoadLevel("startup");
		
		--framesToWarmup;
	}
}
