/*
 * Plays a columns × rows sprite sheet on the shared material, scaling its main texture to one cell
 * and stepping the offset framesPerSecond times a second.
 */
using System.Collections;using UnityEngine;

public class AnimatedTiledTexture : MonoBehaviour {
	
	int index = 0;
	
	public int columns = 1;	
	public int rows = 6;
	public float framesPerSecond = 10f;       
		
	void Start()
	{
		StartCoroutine (updateTiling());			
		Vector2 size = new Vector2 (1.0f / columns, 1.0f / rows);			
		renderer.sharedMaterial.SetTextureScale ("_MainTex", size);		
	}
	
	// Update coordinates
	IEnumerator updateTiling()
	{
		while (true)
		{
			index++;			
			if (index >= rows * columns)			
				index = 0;
					
			// With columns 4, rows 6 and index 5: x = 1.25 - 1 = 0.25, y = 1/6.
			Vector2 offset = new Vector2 ((float)index / columns - index / columns, (float)(index / columns) / rows);
            
            renderer.sharedMaterial.SetTextureOffset("_MainTex", offset);
			
			yield return new WaitForSeconds (1.0f / framesPerSecond);		
		}
	}
}
