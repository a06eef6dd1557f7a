/*
 * A label overlay: SetParent places it at its parent's origin at local z -3 with identity rotation
 * and unit scale, then activates it.
 */
using UnityEngine;

public class UILunchBox_ToggleIcon : MonoBehaviour {

	public UIElementIcon	bg;
	public UITextMeshShadow	text;
	
	public void SetParent(Transform par)
	{
		transform.parent = par;
		transform.localPosition = new Vector3(0,0,-3);
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		
		gameObject.SetActive(true);
	}

	public void SetText(TelreVo.Game.Shared.eLocalizationId loc)
	{
		text.SetText(loc);
	}
}
