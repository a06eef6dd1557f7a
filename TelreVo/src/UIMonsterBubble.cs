/*
 * Shows one element icon above a monster. Show activates only the icon for the element type, and
 * Update keeps the bubble at the monster's position plus offset.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class UIMonsterBubble : MonoBehaviour {

	public GameObject[] elements = null;
	public TelreVo.StageMonster monsterParent = null;
	public Animation bubbleAnimation;
	public bool manualClear = false;
	public Vector3 offset = new Vector3();

	public void Show(eElementTypeId elementType) {
		if (elements == null || elements.Length == 0)
				return;
		for (int i = 0; i < elements.Length; i++) {
			GameObject go = elements[i];
			go.SetActive(false);
		}
		// Element type values start at one, so type 1 selects elements[0].
		elements[(int)(elementType-1)].SetActive(true);
	}

	void Update(){
		if(monsterParent != null)
			transform.position = monsterParent.CachedTransform.position + offset;
	}	
}
