using UnityEngine;

/// <summary>
/// Runs in the editor so colour changes are visible without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class LevelLight : MonoBehaviour {

    public Color AmbientColor;
    public Color ShadowColor;

	// Use this for initialization
	void Start () {
        RenderSettings.ambientLight = AmbientColor;
        Shader.SetGlobalColor("_ShadowColor", ShadowColor);
	}
	
	// Update is called once per frame
	void Update () {
	    // Reapplied every frame only in the editor so inspector edits show live.
	    if (Application.isEditor == true)
        {
            RenderSettings.ambientLight = AmbientColor;
            Shader.SetGlobalColor("_ShadowColor", ShadowColor);
        }
	}
}
