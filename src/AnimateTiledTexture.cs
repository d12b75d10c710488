using UnityEngine;
using System.Collections;

class AnimateTiledTexture : MonoBehaviour
{
	public bool bOnceThenDestroy=false;
	public int columns = 4;
	public int rows = 4;
	public float framesPerSecond = 30.0f;
	public int index = 0;

	void Start()
	{
		// set tiling size based on rows and columns
		Vector2 size = new Vector2 ( 1/(float)columns, 1/(float)rows );
		// sharedMaterial is shared, so every renderer using it shows the same tiling.
		renderer.sharedMaterial.SetTextureScale("_MainTex", size);
	}

	void OnEnable()
	{
		// Started on every enable; OnDisable stops it, so only one loop runs.
		StartCoroutine(updateTiling());
		Vector2 size = new Vector2 ( 1/(float)columns, 1/(float)rows );
		
		renderer.sharedMaterial.SetTextureScale("_MainTex", size);

	}
	
	void OnDisable()
	{
		// Stop the animation when the script is disabled.
		StopAllCoroutines();
	}

	void Update() 
	{
		// Rotate the screen towards the camera so that it always has its screen facing the player.
		transform.LookAt(Camera.main.transform);
		transform.Rotate(new Vector3(-90,0,180));
	}

	// Update the index to point to the next tile, and then wait a while before repeating.
	IEnumerator updateTiling() 
	{
		while (true)
		{
			// Advanced before use, so a fresh start shows tile 1 first.
			index++;
			
			if(index >= (rows*columns))
			{
				if(bOnceThenDestroy==true)
				{
					Destroy(this.gameObject);
					// Break so no offset is written after the object is destroyed.
					break;
				}
				
				index=0;
			}

			// split into horizontal and vertical index
			var uIndex = index % columns;
			// With 4 columns and 4 rows, index 6 gives u 2, v 1 and offset (0.5, 0.25).
			var vIndex = (int)((float)index / columns);

			// build offset
			Vector2 offset = new Vector2 (uIndex * (1/(float)columns), (vIndex * (1/(float)rows)));

			// set texture
			renderer.sharedMaterial.SetTextureOffset("_MainTex", offset);

			yield return new WaitForSeconds(1/framesPerSecond);
		}
	}
}
