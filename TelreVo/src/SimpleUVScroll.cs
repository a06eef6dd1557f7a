/*
 * Scrolls the renderer's shared material texture along U, V or both, once every 1 / CyclePerSec
 * seconds, with the texture repeated twelve times along U. Because the material is shared, every
 * renderer that uses it scrolls together.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SimpleUVScroll : MonoBehaviour {

	private Material material;
	public  float    CyclePerSec;
	public  bool     U,V;
	public bool 	 Reverse;

	private Vector2 current;

	private float timer;

	// Use this for initialization
	void Start ()
	{
		material = renderer.sharedMaterial;
		material.mainTextureScale = new Vector2(12,1);
		material.mainTexture.wrapMode = TextureWrapMode.Repeat;
		current = Vector2.zero;
		timer = 0;
	}
	
	// Update is called once per frame
	void Update ()
	{
		timer += Time.deltaTime * CyclePerSec;
		
		if(!Reverse)
		{
			current.x = (U ?  Mathf.Lerp(0, 1, timer): 0);
			current.y = (V ?  Mathf.Lerp(0, 1, timer): 0);
		}
		else
		{
			current.x = (U ?  Mathf.Lerp(1, 0, timer): 0);
			current.y = (V ?  Mathf.Lerp(1, 0, timer): 0);			
		}

		
		// Lerp clamps, so a frame where timer reaches 1 shows offset 1 (or 0 with Reverse) before
		// timer wraps. With CyclePerSec 0.5, the offset climbs from 0 to 1 over two seconds.
		timer %= 1;
		
		material.mainTextureOffset = current;
	}
}
