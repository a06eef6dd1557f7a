/*
 * A grid cell that shows either a character icon or a boost icon, plus a "new" badge. Set fills
 * the cell and records which kind it holds in isCharacter. The SetNewText overloads decide whether
 * the badge shows by looking up the icon's current id in a caller's list, so Set has to run before
 * them.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;

public class UILunchBox_CollectionItem : UIButton
{
	public UICharacterIcon characterIcon;
	public ex3DSprite bg;
	public UIBoostIcon boostIcon;
	public UITextMeshShadow newText;
	public UILunchBox_ToggleIcon toggleIcon;

	public bool isCharacter {get;set;}


	public void Set(eCharacterId char_id, int char_lv, int skill_lv)
	{
		isCharacter = true;
		characterIcon.gameObject.SetActive( true );

		if(animation != null)
		{
			// Starting the idle loop at a random normalized time keeps cells built in the same
			// frame from animating in lockstep.
			animation["UILunchboxCharacterIconIdle"].normalizedTime = Random.Range(0f, 1f);
			animation.Play("UILunchboxCharacterIconIdle");
		}
		boostIcon.gameObject.SetActive( false );

		characterIcon.Set(char_id, char_lv, skill_lv, UICharacterIconSetOptions.None);
		
		if(bg != null)
		{
			bg.gameObject.SetActive(false);
		}
	}

	public void Set(eSkillId boost_id, int amt)
	{
		isCharacter = false;
		characterIcon.gameObject.SetActive( false );
		// A NULL boost id hides the boost icon but keeps the cell and its background; the panel
		// treats such a cell as the entry that opens the medal shop.
		boostIcon.gameObject.SetActive( boost_id != eSkillId.NULL );

		boostIcon.Set(boost_id, amt);

		
		if(animation != null)
		{
			animation["UILunchboxBoostIconIdle"].normalizedTime = Random.Range(0f, 1f);
			animation.Play("UILunchboxBoostIconIdle");
		}

		if(bg != null)
		{
			bg.gameObject.SetActive(true);
		}
	}

	public void SetNewText(List<eCharacterId> char_list, string text)
	{
		bool show = char_list != null && char_list.IndexOf(characterIcon.characterId) >= 0;
		SetNewText(show, text);
	}

	public void SetNewText(bool show, string text)
	{
		if(show)
		{
			// The badge is toggled through its parent object, so everything under that parent
			// shows or hides with it; an empty text keeps the label already set.
			newText.transform.parent.gameObject.SetActive(true);
			if(! string.IsNullOrEmpty(text))
			{
				newText.SetText(text);
			}
		}
		else
		{
			newText.transform.parent.gameObject.SetActive(false);
		}
	}

	public void SetNewText(List<BoostDto> deco_list, string text)
	{
		// A decoration counts as new only when both id and amount match, so the same boost at
		// another amount is a separate entry.
		bool show = (deco_list != null) && (deco_list.Find(b => b.Id == boostIcon.boostId && b.Amount == boostIcon.amount) != null);
		SetNewText(show, text);
	}

}
