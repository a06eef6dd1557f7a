/*
 * Shows a treasure-box sprite chosen by remaining hit points, plus a count label. The sprite set
 * is one of two, picked in Awake by the current stage's progression.
 */
using UnityEngine;
using TelreVo;

public class UITreasureBoxIcon : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;
	public UITextMeshShadow reqBombCountText;

	public Sprite[] newTreasureBoxSprites;
	public Sprite[] oldTreasureBoxSprites;
	private Sprite[] treasureBoxSprites;

	void Awake()
	{
		treasureBoxSprites = Stage.Current.Progression.TreasureChest ? oldTreasureBoxSprites : newTreasureBoxSprites;
		spriteRenderer.sprite = treasureBoxSprites[0];
	}

	public void SetVisual(int hp)
	{
		SetState(hp);
		
		if (reqBombCountText != null)
		{
			// The label's parent is hidden when hp is 0 or below.
			reqBombCountText.transform.parent.gameObject.SetActive(hp > 0);
			// hp also serves as the sprite index: 2 shows the third sprite and the label "x2",
			// while an index outside the set leaves the current sprite.
			reqBombCountText.SetText("x"+hp);
		}
	}

	public void SetState(int state_idx)                     
    {
		if (state_idx < 0 || state_idx >= treasureBoxSprites.Length)
		{
			return;
		}
		spriteRenderer.sprite = treasureBoxSprites[state_idx];
    }
}
