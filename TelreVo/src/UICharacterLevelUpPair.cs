/*
 * Holds inspector references for a pair of character slots, main and sub. Each slot has an icon, a
 * progress bar with text, not-owned, break, max, lock, level-up and count-background markers, a
 * particle effect, and attack and score labels. A status label, an element and a lunchBox sprite
 * are shared by the pair. It has no logic of its own.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UICharacterLevelUpPair : MonoBehaviour
{
	public eElementTypeId element;
	public UITextMeshShadow textStatus;
	public UICharacterIcon main;
	public UICharacterIcon sub;
	public UIProgressBar mainProgress;
	public UIProgressBar subProgress;
	public ex3DSprite mainNoHave;
	public ex3DSprite subNoHave;
	public UITextMeshShadow mainNoHaveText;
	public UITextMeshShadow subNoHaveText;
	public UITextMeshShadow mainBreak;
	public UITextMeshShadow subBreak;
	public UITextMeshShadow mainMax;
	public UITextMeshShadow subMax;
	public ex3DSprite mainCountBg;
	public ex3DSprite subCountBg;
	public ex3DSprite mainLevelUp;
	public ex3DSprite subLevelUp;
	public ex3DSprite mainLock;
	public ex3DSprite subLock;
	
	public ParticleSystem mainVfx;
	public ParticleSystem subVfx;
	
	public GameObject mainAttkObj;
	public GameObject subAttkObj;

	public GameObject mainScoreObj;
	public GameObject subScoreObj;

	public UITextMeshShadow mainAttkTxt;
	public UITextMeshShadow subAttkTxt;
	
	public UITextMeshShadow mainScoreTxt;
	public UITextMeshShadow subScoreTxt;

	public UITextMeshShadow mainProgressTxt;
	public UITextMeshShadow subProgressTxt;

	public ex3DSprite lunchBox;
}
