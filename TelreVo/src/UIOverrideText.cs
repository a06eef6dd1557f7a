/*
 * On Awake, hides the strike-out sprite and override text, skipping whichever is unassigned.
 */
using UnityEngine;

public class UIOverrideText : MonoBehaviour {
	public ex3DSprite StrikeOut;
	public UITextMeshShadow OverrideText;
	// Use this for initialization
	void Awake () {
		if(StrikeOut!=null){
			StrikeOut.gameObject.SetActive(false);
		}
		if(OverrideText != null){
			OverrideText.gameObject.SetActive(false);
		}
	}
}
