/*
 * Shows one of five colored sprites for an element: purple for dark, red for fire, yellow for
 * light, green for tree, blue for water. All five are hidden first, so an element type outside
 * these five leaves every sprite hidden.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UIElementSprite : MonoBehaviour 
{
	#region - Serializable Fields -
	public ex3DSprite Blue;
	public ex3DSprite Green;
	public ex3DSprite Purple;
	public ex3DSprite Red;
	public ex3DSprite Yellow;
	#endregion
	
	#region - Element -

	public void SetElementType(eElementTypeId elementType)
	{
		Blue.gameObject.SetActive(false);
		Green.gameObject.SetActive(false);
		Purple.gameObject.SetActive(false);
		Red.gameObject.SetActive(false);
		Yellow.gameObject.SetActive(false);

		switch(elementType)
		{
			case eElementTypeId.ETY_DARK:
			{
				Purple.gameObject.SetActive(true);
				break;
			}
			case eElementTypeId.ETY_FIRE:
			{
				Red.gameObject.SetActive(true);
				break;
			}
			case eElementTypeId.ETY_LIGHT:
			{
				Yellow.gameObject.SetActive(true);
				break;
			}
			case eElementTypeId.ETY_TREE:
			{
				Green.gameObject.SetActive(true);
				break;
			}
			case eElementTypeId.ETY_WATER:
			{
				Blue.gameObject.SetActive(true);
				break;
			}
		}

	}

	#endregion
}
