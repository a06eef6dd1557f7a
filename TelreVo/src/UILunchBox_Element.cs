using UnityEngine;
using TelreVo.Game.Shared;

/// <summary>
/// One character seat of a lunch box (main on the left, sub on the right). A tap shows the
/// character's info; dragging it onto the other seat swaps the two (UILunchBox_ElementPair.OnDrop).
/// </summary>
public class UILunchBox_Element : UIButton
{
	public UICharacterIcon characterIcon;
	public GameObject newFlag;
	public bool isMain = true;

	public eCharacterId characterId { get; private set; }

	private bool isNew;
	private UILunchBox_ElementPair pair;
	private bool clickEnabled = true;

	public override void Awake()
	{
		base.Awake();
		pair = GetComponentInParent<UILunchBox_ElementPair>();
		enablePickup = true;
		enableDrop = true;
		AddUniqueEventHandler(OnClick);
	}

	/// <summary>
	/// NULL leaves the seat empty: its icon stays, blank, so a character can still be dropped on it
	/// (the lunch box only takes drops on a seat whose icon is shown).
	/// </summary>
	public void SetCharacter(eCharacterId charId, int level, int skillLevel)
	{
		characterId = charId;
		characterIcon.sprite.color = Color.white;
		if (charId == eCharacterId.NULL)
			characterIcon.Set(charId, 0, eSkillId.NULL, 1);
		else
			characterIcon.Set(charId, level, skillLevel);
		ToggleNewDisplay(isNew);
	}

	public void SetIsNew(bool is_new)
	{
		isNew = is_new;
		ToggleNewDisplay(is_new);
	}

	public void ToggleNewDisplay(bool show)
	{
		if (newFlag != null)
			newFlag.SetActive(show && characterId != eCharacterId.NULL);
	}

	/// <summary>
	/// The character has been seen: it leaves the lunch box's list of new characters.
	/// </summary>
	public void RemoveNewFlag()
	{
		isNew = false;
		ToggleNewDisplay(false);

		UILunchBox lb = GuiManager.Instance.GetUILunchBox();
		if (lb != null && lb.newFlags != null)
		{
			lb.newFlags.Characters.Remove(characterId);
			lb.RefreshNewCharacterCount();
		}
	}

	public void DisableClick()
	{
		clickEnabled = false;
		enablePickup = false;
		ClearEventHandler();
	}

	private void OnClick(UIButton btn)
	{
		if (!clickEnabled || characterId == eCharacterId.NULL) return;

		UIInfo ui = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_INFO, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE) as UIInfo;
		if (ui != null)
			ui.SetCharacter(characterId);
	}

	public override bool AllowPickupOnDrag()
	{
		return enablePickup && characterId != eCharacterId.NULL;
	}

	/// <summary>
	/// A copy of the seat follows the finger; the seat itself is dimmed meanwhile.
	/// </summary>
	public override UIEntity OnPickup()
	{
		if (!enablePickup || characterId == eCharacterId.NULL) return null;

		GameObject go = Instantiate(gameObject) as GameObject;
		go.transform.parent = null;
		go.SetActive(true);
		BoxCollider2D col = go.GetComponent<BoxCollider2D>();
		if (col != null) Destroy(col);

		UILunchBox_Element copy = go.GetComponent<UILunchBox_Element>();
		copy.characterId = characterId;
		copy.isMain = isMain;
		characterIcon.sprite.color = new Color(1f, 1f, 1f, 0.5f);
		return copy;
	}

	public override void OnCancelPickup(UIEntity drop_ent)
	{
		base.OnCancelPickup(drop_ent);
		characterIcon.sprite.color = Color.white;
	}

	public override bool OnDrop(UIEntity drop_ent)
	{
		if (pair == null) return false;
		return pair.OnDrop(drop_ent);
	}
}
