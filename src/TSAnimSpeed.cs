using UnityEngine;

public class TSAnimSpeed : MonoBehaviour {

	public float tsspeed = 1.0f;

	// Use this for initialization
	void Start(){
		}
		
	// Update is called once per frame
	void Update () {
		if(animation != null && animation.clip != null){
			// Sets only the default clip's speed, every frame, so changes made in the Inspector
			// take effect at once.
			animation[animation.clip.name].speed = tsspeed;
		}
	}
}
