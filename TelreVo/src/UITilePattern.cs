/*
 * On start, sets the sibling ex3DSprite's material texture _TileTex, scaled by tiling.x and
 * tiling.y; without the sprite it does nothing.
 */
using UnityEngine;

public class UITilePattern : MonoBehaviour 
{
	
	public Texture2D tileTexture;
	
	public Vector4 tiling = new Vector4(1,1,0,0);
	
    void Start() 
	{
		ex3DSprite sprite = GetComponent<ex3DSprite>();
		if (sprite == null) {
			return;
		}
		Material m = sprite.renderer.material;
		
		m.SetTexture("_TileTex", tileTexture);
		m.SetTextureScale("_TileTex", new Vector2(tiling.x, tiling.y));
    }
}
