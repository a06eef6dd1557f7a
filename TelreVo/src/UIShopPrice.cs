/*
 * Holds inspector references for a price display: text, diamond sprite, image sprite and atlas.
 */
using UnityEngine;

public class UIShopPrice : MonoBehaviour 
{
	public UITextMeshShadow Price;
	public ex3DSprite Diamond;
	
	public ex3DSprite imageSprite;
	public exAtlas imageAtlas;
}
