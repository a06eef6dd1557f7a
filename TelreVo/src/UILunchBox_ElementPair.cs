using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

/// <summary>
/// A lunch box: the main and sub character seats in the colour of their element, and the
/// decorations around them. In the lunch box panel characters and decorations are dropped on it,
/// and dragging one seat onto the other swaps main and sub.
/// </summary>
public class UILunchBox_ElementPair : UIButton
{
	public delegate void ValidateEventHandler(bool hasMain, bool hasSub, bool isMainHero, bool isSubHero);
	public event ValidateEventHandler OnValidateEvent;
	public event System.Action OnElementSwitched;

	public UILunchBox_Element leftEle;
	public UILunchBox_Element rightEle;
	public UILunchBox_DecorationSlot decoSlot;
	public UIMultiStateIcon mainSlotIndicator;
	public UIMultiStateIcon subSlotIndicator;
	public ex3DSprite bg0;
	public ex3DSprite bg1;
	public GameObject leaderFlag;

	public eElementTypeId elementType { get; private set; }
	public bool isDecorationMode { get; private set; }

	private bool isMedalShopMode;

	public override string debugName()
	{
		return "UILunchBox_ElementPair";
	}

	/// <summary>
	/// Colours the box for the element.
	/// </summary>
	public void SetElement(eElementTypeId ele_type)
	{
		elementType = ele_type;
		Color c = ElementColor.GetHSLColor(ele_type);
		if (bg0 != null)
			bg0.color = c;
		if (bg1 != null)
			bg1.color = c;
	}

	/// <summary>
	/// Seats the player's characters; NULL as the element takes the main character's element.
	/// </summary>
	public void SetElement(eElementTypeId ele_type, eCharacterId main, eCharacterId sub, bool isLeader)
	{
		InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
		SetElement(ele_type, InventoryHelper.GetCharacter(inventory, main), main, InventoryHelper.GetCharacter(inventory, sub), sub, isLeader);
	}

	/// <summary>
	/// Seats another player's characters, at their levels.
	/// </summary>
	public void SetElement(eElementTypeId ele_type, CharacterDto main, CharacterDto sub, bool isLeader)
	{
		SetElement(ele_type, main, (main != null) ? main.Id : eCharacterId.NULL, sub, (sub != null) ? sub.Id : eCharacterId.NULL, isLeader);
	}

	private void SetElement(eElementTypeId ele_type, CharacterDto mainDto, eCharacterId main, CharacterDto subDto, eCharacterId sub, bool isLeader)
	{
		CharacterData charData = GameData.Instance.CharacterData;
		if (ele_type == eElementTypeId.NULL && main != eCharacterId.NULL)
			ele_type = charData.GetCharacterElementType(main);
		SetElement(ele_type);

		leftEle.SetCharacter(main, (mainDto != null) ? mainDto.Level : 0, (mainDto != null) ? mainDto.SkillLevel : 1);
		rightEle.SetCharacter(sub, (subDto != null) ? subDto.Level : 0, (subDto != null) ? subDto.SkillLevel : 1);
		if (leaderFlag != null)
			leaderFlag.SetActive(isLeader);

		if (OnValidateEvent != null)
		{
			bool hasMain = main != eCharacterId.NULL;
			bool hasSub = sub != eCharacterId.NULL;
			OnValidateEvent(hasMain, hasSub, hasMain && charData.IsHero(main), hasSub && charData.IsHero(sub));
		}
	}

	public void SetDecorations(List<DecorationDto> decorations)
	{
		if (decoSlot == null) return;

		decoSlot.ClearDecoraction(false);
		if (decorations == null) return;

		for (int i = 0; i < decorations.Count; i++)
		{
			DecorationDto d = decorations[i];
			decoSlot.AddDecoration(d.BoostId, d.Amount, d.SlotIndex, UILunchBox_DecorationSlot.ConvertIntToVec2(d.LocalPos));
		}
	}

	/// <summary>
	/// In decoration mode the placed decorations can be picked up and new ones dropped.
	/// </summary>
	public void SetDecorationMode(bool mode)
	{
		isDecorationMode = mode;
		if (decoSlot == null) return;

		List<UILunchBox_DecorationSlot.Decoration> list = decoSlot.GetDecorations();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].item != null)
			{
				list[i].item.enablePickup = mode;
				list[i].item.enableDrop = mode;
			}
		}
	}

	/// <summary>
	/// Entering or leaving the medal shop: what was tried on there is dropped, and the box shows the
	/// saved decorations again.
	/// </summary>
	public void SwitchDecorationMode(bool medalShopMode, List<DecorationDto> decorations)
	{
		if (isMedalShopMode == medalShopMode) return;

		isMedalShopMode = medalShopMode;
		if (decoSlot != null && decoSlot.HasChanged)
			SetDecorations(decorations);
		SetDecorationMode(medalShopMode || isDecorationMode);
	}

	/// <summary>
	/// A decoration picked up elsewhere that is already in the box: the placed one is dimmed, as it
	/// moves to where the new one is dropped.
	/// </summary>
	public void CheckDuplicatedDecoration(eSkillId boostId, int amount)
	{
		if (decoSlot == null) return;

		List<UILunchBox_DecorationSlot.Decoration> list = decoSlot.GetDecorations();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].boostId == boostId && list[i].level == amount && list[i].item != null)
				list[i].item.SetShadowMode(true);
		}
	}

	public void EnablePickup(bool enable)
	{
		leftEle.enablePickup = enable;
		rightEle.enablePickup = enable;
		leftEle.enableDrop = enable;
		rightEle.enableDrop = enable;
		enableDrop = enable;
	}

	public void OnOrientationChanged()
	{
		if (decoSlot != null)
			decoSlot.OnOrientationChanged();
	}

	public void OnOrientationChangedAfterHierarchy()
	{
		transform.rotation = Quaternion.identity;
		if (decoSlot != null)
			decoSlot.OnOrientationChanged();
	}

	/// <summary>
	/// A character from the collection takes the seat it is dropped on (the sub seat only when it
	/// holds a character and the drop is on it), a seat dropped on the other seat swaps them, and a
	/// decoration goes to the slot nearest the drop.
	/// </summary>
	public override bool OnDrop(UIEntity drop_ent)
	{
		UILunchBox lb = GuiManager.Instance.GetUILunchBox();
		if (drop_ent == null || lb == null) return false;

		Vector2 pos = drop_ent.transform.position;
		bool onSub = rightEle.characterIcon.isActiveAndEnabled && rightEle.collider2D.OverlapPoint(pos);

		UILunchBox_Element seat = drop_ent as UILunchBox_Element;
		if (seat != null)
		{
			// Only a seat dropped on the other seat swaps.
			if (seat.isMain == onSub)
			{
				SwapSeats(lb);
				return true;
			}
			return false;
		}

		UILunchBox_CollectionItem item = drop_ent as UILunchBox_CollectionItem;
		if (item != null && item.isCharacter)
		{
			SetSeat(lb, !onSub, item.characterIcon.characterId);
			return true;
		}

		eSkillId boostId = eSkillId.NULL;
		int amount = 0;
		if (item != null)
		{
			boostId = item.boostIcon.boostId;
			amount = item.boostIcon.amount;
		}
		UILunchBox_Decoration deco = drop_ent as UILunchBox_Decoration;
		if (deco != null)
		{
			boostId = deco.icon.boostId;
			amount = deco.icon.amount;
		}
		UIBoostCollection_Item boost = drop_ent as UIBoostCollection_Item;
		if (boost != null)
		{
			boostId = boost.boostId;
			amount = boost.amount;
		}

		if (boostId == eSkillId.NULL || decoSlot == null)
			return false;

		// Outside the medal shop a placed decoration joins the selection at once; what is tried on in
		// the medal shop is saved when the lunch box closes.
		bool added = decoSlot.AddDecoration(boostId, amount, drop_ent.transform.position);
		if (added && !isMedalShopMode)
			decoSlot.SaveDecorations(lb.decorationSel);
		return added;
	}

	private LunchBoxItemDto GetSelection(UILunchBox lb)
	{
		int idx = lb.lunchBoxSel.FindIndex(n => n.ElementType == lb.selectedElementType);
		return (idx < 0) ? null : lb.lunchBoxSel[idx];
	}

	/// <summary>
	/// The character that was in the seat goes back to the collection.
	/// </summary>
	private void SetSeat(UILunchBox lb, bool main, eCharacterId charId)
	{
		LunchBoxItemDto sel = GetSelection(lb);
		if (sel == null) return;

		eCharacterId old = main ? sel.MainCharacter : sel.SubCharacter;
		if (main)
			sel.MainCharacter = charId;
		else
			sel.SubCharacter = charId;

		lb.collectionPanel.OnDropInLunchbox(old);
		lb.Refresh();
	}

	private void SwapSeats(UILunchBox lb)
	{
		LunchBoxItemDto sel = GetSelection(lb);
		if (sel == null || sel.SubCharacter == eCharacterId.NULL) return;

		eCharacterId main = sel.MainCharacter;
		sel.MainCharacter = sel.SubCharacter;
		sel.SubCharacter = main;
		lb.Refresh();

		if (OnElementSwitched != null)
			OnElementSwitched();
	}
}
