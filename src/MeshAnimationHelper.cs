using UnityEngine;

public class MeshAnimationHelper : MonoBehaviour {

	public float uvShift = 0.0f;
	public Color myColor = Color.white;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Accessing renderer.material every frame gives this object its own material instance.
		renderer.material.SetFloat("_UShift", uvShift);	
		renderer.material.SetColor("_Color", myColor);
	}
}
