/*
 * Fills a friend-selection panel before it shows, using friends from Friends.FriendBlockSelection
 * whose main character has an element type, and closes the panel at once if none qualify. When the
 * panel shows, it runs this panel's tutorial check. For a dialogue tutorial, it highlights the
 * first entry and closes the dialogue when that entry is clicked. The list is cleared before
 * filling and after popping, so each showing starts empty.
 */
using TelreVo;
using TelreVo.Game.Shared;
using System.Collections.Generic;
using UnityEngine;

public class UIFriendBlockSelection : UIPanel
{
	public UIFriendBlockSelection_Panel friendList;

	public Animation coinGet;

	public override void OnPreShow()
	{
		this.friendList.Clear();
		List<Friend> friendBlockSelection = Friends.FriendBlockSelection;
		for (int i = 0; i < friendBlockSelection.Count; i++)
		{
			// Friends whose main character maps to the NULL element type are skipped, so the list
			// can end up empty even when friends exist.
			if (GameData.Instance.CharacterData.GetCharacterElementType(friendBlockSelection[i].Dto.MainCharacter.Id) != eElementTypeId.NULL)
			{
				this.friendList.AddFriend(friendBlockSelection[i]);
				this.friendList.Append();
			}
		}
		if (this.friendList.hasNoFriend)
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
		}
	}

	public override void Refresh()
	{
		base.Refresh();
	}

	public override void OnShow()
	{
		// The as-cast yields null for an empty list or another entry type, and the tutorial is
		// then skipped.
		UIFriendBlockSelection_Item firstItem = this.friendList.GetEntityByIndex(0) as UIFriendBlockSelection_Item;
		if (firstItem != null)
		{
			TutorialController.CheckTutorial(this.GUI_Id.ToString(), delegate(BaseTutorial t)
			{
				Tutorial_ShowDialogue dialogue = t as Tutorial_ShowDialogue;
				if (dialogue != null)
				{
					dialogue.TutorialName = this.GUI_Id.ToString();
					dialogue.texts.Add(GameData.Instance.Localization.Get(eLocalizationId.H_TUTORIAL_SELECT_FRIEND));
					dialogue.focusInputOnHighlight = true;
					dialogue.highlightTransform = firstItem.transform;
					dialogue.highlightRadius = 100f;
					// Clicking the highlighted entry closes the tutorial dialogue.
					firstItem.evClick += delegate(UIButton src)
					{
						TutorialController.Instance.CloseDialogue(true);
					};
				}
			});
		}
	}

	public override void OnPopped()
	{
		base.OnPopped();
		this.friendList.Clear();
	}
}
