/*
 * Drives one row of the inbox list: Initialize clears the row through OnRemove, fills in sender,
 * age and subject text, then picks a reward layout from the message type. Up to two item icons go
 * into the middle slot or the left/right slots, and each shown item's count and texture is
 * recorded in two parallel lists. Clicking claim asks the server to claim the item. On success it
 * opens a reward confirmation, character-xp or gacha result panel built from those lists, or from
 * the character state captured before the claim, and then drops the row from its panel. Friend and
 * elixir-gift requests replace the claim handler with accept and reply handlers, which read the
 * Message, Panel and lists that Initialize set up.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TelreVo;

public class UIInbox_Item : UIEntity
{
	public UITextMeshShadow from;
	
	/// <summary>
	/// Normal messages show their text here; broadcast messages use the two plain text fields below
	/// instead, chosen by Message.IsBroadcast.
	/// </summary>
	public UITextIcon subject;
	public UITextIcon content;
	public UITextMeshShadow age;
	
	public UITextMeshShadow subjectBroadcast;
	public UITextMeshShadow contentBroadcast;
	
	public UIButton btnClaim;
	public SpriteRenderer profilePicture;

	/// <summary>
	/// Shown only when a ranking reward carries an InvitationAddon parameter, which also moves the
	/// logo down to y = -26.
	/// </summary>
	public Transform InvitationAnchor;

	/// <summary>
	/// Slot parents that geInboxItemTexture moves the matching ex3DSprite icons under before
	/// showing them.
	/// </summary>
	public Transform transform_corner_right;
	public Transform transform_corner_left;
	public Transform transform_middle;
	/// <summary>
	/// Shown in place of a profile picture when the message has no sender id.
	/// </summary>
	public SpriteRenderer solderaLogo;
	public UICharacterIcon profileMainCharacter;

	public ex3DSprite icon_corner_right;
	public ex3DSprite icon_corner_left;
	public ex3DSprite icon_middle;

    public UICharacterIcon characterIcon_corner;
    public UICharacterIcon characterIcon_middle;
    public ex3DSprite icon_char_xp;
    public ex3DSprite icon_elixir_gift;

    /// <summary>
    /// Textures that getIcon picks from; icon_spell is replaced at runtime by GetSpellItemTexture.
    /// </summary>
    public exTextureInfo icon_coin;
	public exTextureInfo icon_mail;
	public exTextureInfo icon_diamond;
	public exTextureInfo icon_ticket_hero;
	public exTextureInfo icon_ticket_monster;
	public exTextureInfo icon_elixir_teardrop;
	public exTextureInfo icon_spell;
	public exTextureInfo icon_medal;
	public exTextureInfo icon_legendary_egg;

	/// <summary>
	/// Looked up by name for skill-boost textures.
	/// </summary>
	public exAtlas atlas;
	
	public UITextMeshShadow amount_right;
	public UITextMeshShadow amount_left;
	public UITextMeshShadow amount_middle;
	
	/// <summary>
	/// Entries have the form "count;ItemType" and line up by index with iconList; both lists go to
	/// the reward confirmation panel.
	/// </summary>
	private List<string> itemList;
	private List<exTextureInfo> iconList;

	// store the boost skillid, to match the 3d texture for the use of confirm dialog
	TelreVo.Game.Shared.eSkillId boostId;
    /// <summary>
    /// Parsed from an "eCharacterId;NAME" message parameter and read by GetCharacterPreState and
    /// ClaimCharacter.
    /// </summary>
    TelreVo.Game.Shared.eCharacterId charId;

	//class variable for the claim of character, because xp & level change
	int preSkillXp;
	int preSkillLv;
	/// <summary>
	/// True when the character was not in the inventory at snapshot time, so the result panel can
	/// present it as new.
	/// </summary>
	bool isNewChar; 

	/// <summary>
	/// NULL is treated as POS_MIDDLE by geInboxItemTexture.
	/// </summary>
	private enum eIconPosition
	{
		NULL = 0,
		POS_MIDDLE = 1,
		POS_RIGHT,
		POS_LEFT,
	};

	/// <summary>
	/// Passed to the reward confirmation panel; set for elixir gift requests and for plain Elixir
	/// claims without a "replyRequestElixir" parameter.
	/// </summary>
	bool isRequireFB = false;
	/// <summary>
	/// Filled from ranking-reward parameters; only when both are non-empty are they parsed into a
	/// two-element DateTime array for the confirmation panel.
	/// </summary>
	string worldInviteStart = string.Empty;
	string worldInviteEnd = string.Empty;
    /// <summary>
    /// Kept so the friend-request confirmation can show the same picture.
    /// </summary>
    string friendFacebookProfilePictureId = string.Empty;
	
	UIInbox_Panel Panel;
	public TelreVo.Game.ServiceModel.Dtos.MessageDto Message { get; set; }
	
	/// <summary>
	/// InitializeBaseMessage runs first because it calls OnRemove to reset every visual. The lists
	/// and per-message fields are reset afterwards, so nothing from a previous message survives.
	/// Message types not handled below keep only the base text and claim button. INVITE_REWARD
	/// shows a middle icon but adds nothing to itemList, so claiming it passes empty lists on.
	/// </summary>
	public void Initialize (UIInbox_Panel panel, TelreVo.Game.ServiceModel.Dtos.MessageDto message)
	{
		Panel = panel;
		Message = message;
		
		InitializeBaseMessage();
		itemList = new List<string>();
		iconList = new List<exTextureInfo>();

		worldInviteStart = string.Empty;
		worldInviteEnd = string.Empty;

		isRequireFB = false;
		friendFacebookProfilePictureId = string.Empty;

		switch ( Message.MessageType )
		{
			case TelreVo.Game.Shared.eInboxMessageType.CLAIM_ITEM:
				InitializeClaimItem();
				break;
			
			case TelreVo.Game.Shared.eInboxMessageType.RANKING_REWARD:
				InitializeRankingReward();
				break;
			
			case TelreVo.Game.Shared.eInboxMessageType.INVITE_REWARD:
				geInboxItemTexture(Message.ItemType, eIconPosition.POS_MIDDLE);
				break;
			
			case TelreVo.Game.Shared.eInboxMessageType.ADD_FRIEND_REQ:
				InitializeRequestItem(true);
				break;

			case TelreVo.Game.Shared.eInboxMessageType.ELIXIR_GIFT_REQ:
				InitializeRequestItem(false);
				break;
		}
	}

	/// <summary>
	/// Returns the row to a blank state: texts are emptied, every slot, icon, picture and logo is
	/// hidden, and the claim button loses its handlers. Clearing and writing back the property
	/// block removes any per-renderer material overrides on the profile picture.
	/// </summary>
	public void OnRemove()
	{
		MaterialPropertyBlock mbp = new MaterialPropertyBlock();
		profilePicture.GetPropertyBlock(mbp);
		mbp.Clear();
		profilePicture.SetPropertyBlock(mbp);
		
		btnClaim.label.SetText(string.Empty);
		btnClaim.label.SetActive(false);
		
		// Puts the logo back at y = 0, undoing the -26 shift applied for invitation rewards.
		solderaLogo.transform.localPosition = new Vector3( solderaLogo.transform.localPosition.x, 0.0f, solderaLogo.transform.localPosition.z);
		profilePicture.gameObject.SetActive(false);
		profileMainCharacter.gameObject.SetActive(false);
		
		amount_left.SetText(string.Empty);
		amount_right.SetText(string.Empty);
		amount_middle.SetText(string.Empty);
		
		amount_left.SetActive(false);
		amount_right.SetActive(false);
		amount_middle.SetActive(false);

		icon_elixir_gift.gameObject.SetActive(false);
		
		age.SetText(string.Empty);
		from.SetText(string.Empty);
		subject.SetText(string.Empty, UITextIcon.eHintBubble.WHITE_BUBBLE);
		content.SetText(string.Empty, UITextIcon.eHintBubble.WHITE_BUBBLE);
		
		subjectBroadcast.SetText(string.Empty);
		contentBroadcast.SetText(string.Empty);
		
		transform_middle.gameObject.SetActive(false);
		transform_corner_right.gameObject.SetActive (false);
		transform_corner_left.gameObject.SetActive (false);
		
		icon_corner_right.gameObject.SetActive (false);
		icon_corner_left.gameObject.SetActive (false);
		icon_middle.gameObject.SetActive (false);
        icon_char_xp.gameObject.SetActive(false);
        characterIcon_corner.gameObject.SetActive(false);
        characterIcon_middle.gameObject.SetActive(false);
		InvitationAnchor.gameObject.SetActive(false);
		
		profilePicture.transform.parent.gameObject.SetActive(false);
		solderaLogo.transform.parent.gameObject.SetActive(false);
		
		btnClaim.buttonSprite.gameObject.SetActive(false);
		
		subject.SetActive(false);
		content.SetActive(false);
		
		subjectBroadcast.SetActive(false);
		contentBroadcast.SetActive (false);
		
		// Handlers are cleared here so the next AddUniqueEventHandler starts from an empty set.
		btnClaim.ClearEventHandler();
		btnClaim.SetActive(false);
		
	}
	
	/// <summary>
	/// Called after a successful claim or reply: it lowers the player's message total, detaches the
	/// row, then refreshes the panel so the list closes the gap.
	/// </summary>
	public void Remove()
	{
		Player.Instance.UserState.Summary.TotalMessages--;
		
		Panel.Remove(this);
		
		Panel.Refresh();
	}
	
	/// <summary>
	/// Formats elapsed time since creation with localized units. Two or more days, for example,
	/// gives "2" plus the day unit plus the "ago" text. Under one hour, only minutes are shown.
	/// 3h15m shows hours and minutes, and exactly 3h00m shows hours only.
	/// </summary>
	private string TicksToAge(long ticks)
	{
		var localization = GameData.Instance.Localization;

		var diff = System.TimeSpan.FromTicks(WorldClock.Instance.Ticks - ticks);

		var ago = localization.Get(TelreVo.Game.Shared.eLocalizationId.MTEXT_GEN_AGO);
		if (diff.Days > 0)
		{
			return string.Format("{0}{1} {2}", diff.Days, localization.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_DAY), ago);
		}
		else if (diff.Hours == 0)
		{
			int mins = diff.Minutes;

			// A creation time slightly ahead of the world clock gives zero hours and negative
			// minutes; this shows it as 0 minutes.
			if (mins < 0) {
				mins = 0;
			}

			return string.Format("{0}{1} {2}", mins, localization.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_MINUTES), ago);
		}
		else if (diff.Minutes > 0)
		{
			return string.Format ("{0}{1} {2}{3} {4}", diff.Hours, localization.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_HOURS), diff.Minutes, localization.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_MINUTES), ago);
		}
		else
		{
			return string.Format("{0}{1} {2}", diff.Hours, localization.Get(TelreVo.Game.Shared.eLocalizationId.UI_TIME_HOURS), ago);
		}
	}

	/// <summary>
	/// Elapsed whole seconds, rounded by Convert.ToInt32; used to compare against the coin-bonus
	/// time limit.
	/// </summary>
	int getMessageAgeInSeconds(long ticks)
	{
		var diff = System.TimeSpan.FromTicks(WorldClock.Instance.Ticks - ticks);
		return System.Convert.ToInt32(diff.TotalSeconds);
	}
	
	/// <summary>
	/// Subject and content values starting with "MSG_GEN_INBOX_" are parsed as eLocalizationId
	/// names and localized. A name that Enum.Parse rejects leaves the subject raw, or appends no
	/// content. Other content is appended after a newline. Every message type gets the claim
	/// handler here; request types replace it later. A message with no sender id shows the logo.
	/// Otherwise the profile picture is shown, and only a sender found among friends gets a loaded
	/// picture and a replaced sender name.
	/// </summary>
	private void InitializeBaseMessage()
	{
		OnRemove();
		age.SetText(TicksToAge(Message.MessageTimeCreated));
		
		from.SetText(Message.MessageFrom);

		string MessageSubject = Message.MessageSubject;
		var localization = GameData.Instance.Localization;

		if(MessageSubject.StartsWith("MSG_GEN_INBOX_") == true)
		{
			try{
				TelreVo.Game.Shared.eLocalizationId key = (TelreVo.Game.Shared.eLocalizationId) System.Enum.Parse(typeof(TelreVo.Game.Shared.eLocalizationId), MessageSubject);
				
				MessageSubject = localization.Get(key);
			}
			catch(ArgumentException){
			}

		}
		
		if(Message.MessageContent != string.Empty)
		{
			if(Message.MessageContent.StartsWith("MSG_GEN_INBOX_") == true )
			{
				try
				{	
					TelreVo.Game.Shared.eLocalizationId key = (TelreVo.Game.Shared.eLocalizationId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eLocalizationId), Message.MessageContent);

					MessageSubject = MessageSubject  + '\n' + localization.Get(key);
				}
				catch(ArgumentException){
				}
			}
			else
			{
				MessageSubject = MessageSubject  + '\n' + Message.MessageContent;
			}
		}


		if(Message.IsBroadcast == false)
		{
			subject.SetActive(true);
			subject.SetText(MessageSubject, UITextIcon.eHintBubble.WHITE_BUBBLE);
		}
		else
		{
			subjectBroadcast.SetActive(true);
			subjectBroadcast.SetText(MessageSubject);
		}
		
		btnClaim.SetActive(true);
		btnClaim.buttonSprite.gameObject.SetActive(true);
		btnClaim.AddUniqueEventHandler(OnClaimBtnClick);

		if(string.IsNullOrEmpty(Message.MessageFromId) == true)
		{
			solderaLogo.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			profilePicture.transform.parent.gameObject.SetActive(true);
			profileMainCharacter.gameObject.SetActive(false);
			profilePicture.gameObject.SetActive(true);

			TelreVo.Friend friend = TelreVo.Friends.Find(Message.MessageFromId);
			
			if(friend != null)
			{
                friendFacebookProfilePictureId = friend.Dto.FacebookProfilePictureId;

				LoadDisplayPicture(true, friend.Dto.FacebookProfilePictureId, friend.Dto.Name);
			}
		}
	}
	
	
	/// <summary>
	/// Picks the sprite and slot pair for the position (LEFT is the fallthrough), lets getIcon set
	/// the texture and size, then moves the sprite under the slot at z = -1 and shows both. The
	/// sprite ends with unit local scale. The returned texture is what callers store in iconList.
	/// </summary>
	exTextureInfo geInboxItemTexture(TelreVo.Game.Shared.eItemTypeId itemType, eIconPosition ePos, string itemCount = "", TelreVo.Game.Shared.eSkillId sBoostId = 0)
	{
		if(ePos == eIconPosition.NULL)
		{
			ePos = eIconPosition.POS_MIDDLE;
		}
		
		ex3DSprite child;
		Transform  transform;
		
		if(ePos == eIconPosition.POS_RIGHT)
		{
			child = icon_corner_right;
			transform = transform_corner_right;
		}
		else if(ePos == eIconPosition.POS_MIDDLE)
		{
			child = icon_middle;
			transform = transform_middle;
		}
		else
		{
			child = icon_corner_left;
			transform = transform_corner_left;
		}
		
		exTextureInfo texinfo = getIcon(itemType, ref child, sBoostId);
		
		Vector3 childScale = child.transform.localScale;
		
		child.transform.parent = transform;
		child.transform.localPosition = new Vector3(0,0,-1);
		child.transform.localScale = childScale;
		
		transform.gameObject.SetActive(true);
		child.gameObject.SetActive(true);
		
		child.transform.localScale = Vector3.one;
		
		return texinfo;
	}
	
	/// <summary>
	/// NULL maps to the atlas entry "SKILL_NULL" and FOOD_EGG_OF_GREED maps to the legendary egg
	/// texture. Any other skill is looked up by its enum name with "SBS_" removed. The result is
	/// written back into icon_spell, so the field holds the last texture shown.
	/// </summary>
	exTextureInfo GetSpellItemTexture(TelreVo.Game.Shared.eSkillId skillBoostId)
	{
		if(skillBoostId == TelreVo.Game.Shared.eSkillId.NULL)
		{
			icon_spell = atlas.GetTextureInfoByName("SKILL_NULL");
		}
		// hack to display the legendary egg for bigboss egg reward in inbox.
		else if(skillBoostId == TelreVo.Game.Shared.eSkillId.FOOD_EGG_OF_GREED)
		{
			icon_spell = icon_legendary_egg;
		}
		else if(icon_spell != null)
		{
			string name = skillBoostId.ToString().Replace("SBS_", string.Empty);
			icon_spell = atlas.GetTextureInfoByName(name);
		}
		
		return icon_spell;
	}
	
	/// <summary>
	/// Starts from the mail icon and switches on the item type. Coin, diamond and elixir variants
	/// share one texture each. Tickets, badges and the legendary egg get fixed pixel sizes; the
	/// rest keep the texture's own size.
	/// </summary>
	exTextureInfo getIcon(TelreVo.Game.Shared.eItemTypeId itemType, ref ex3DSprite childIcon, TelreVo.Game.Shared.eSkillId skillBoostId)
	{
		bool  customSize = false;
		int width = 0;
		int height = 0;
		
		exTextureInfo sTexInfoItem = icon_mail;
		
		switch(itemType)
		{
			case TelreVo.Game.Shared.eItemTypeId.Coin:
			case TelreVo.Game.Shared.eItemTypeId.CoinFree:
				sTexInfoItem = icon_coin;
				break;
				
			case TelreVo.Game.Shared.eItemTypeId.Diamond:
			case TelreVo.Game.Shared.eItemTypeId.DiamondFree:
				sTexInfoItem = icon_diamond;
				break;
			
			case TelreVo.Game.Shared.eItemTypeId.Elixir:
			case TelreVo.Game.Shared.eItemTypeId.ElixirFree:
				sTexInfoItem = icon_elixir_teardrop;
				break;

			case TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket:
				sTexInfoItem = icon_ticket_hero;
				customSize = true;
				width = 147;
				height = 75;
				break;

			case TelreVo.Game.Shared.eItemTypeId.MonsterGachaTicket:
				sTexInfoItem = icon_ticket_monster;
				customSize = true;
				width = 148; 
				height = 72;
				break;

			case TelreVo.Game.Shared.eItemTypeId.SkillBoost:
				if(skillBoostId == TelreVo.Game.Shared.eSkillId.NULL)
				{
					// With no skill id given, the first "eSkillId;NAME" parameter supplies it; a
					// name not in eSkillId makes Enum.Parse throw. If no such parameter exists,
					// boostId keeps its earlier value.
					for(int i = 0; i < Message.MessageParams.Count; i++)
					{
						if(Message.MessageParams[i].StartsWith("eSkillId") == true)
						{
							string[] paraArr = Message.MessageParams[i].Split(';');
							boostId = (TelreVo.Game.Shared.eSkillId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eSkillId), paraArr[1]);
							break;
						}
					}
				}
				else
				{
					boostId = skillBoostId;
				}
				
				sTexInfoItem = GetSpellItemTexture(boostId); 

				// inbox legendary egg 3d size update
				if (sTexInfoItem == icon_legendary_egg)
				{
					customSize = true; 
					width = 104; 
					height = 129;							
				}
				break;
			case TelreVo.Game.Shared.eItemTypeId.AreaBadge:
				sTexInfoItem = icon_medal;
				customSize = true;
				width = 110; 
				height = 110;
				break;
				
			default:
				sTexInfoItem = icon_mail;
				break;
		}
		
		// Width and height are only written for custom sizes, so non-custom icons keep whatever
		// size fields the sprite already had.
		childIcon.textureInfo = sTexInfoItem;
		childIcon.customSize = customSize;
		if(customSize == true)
		{
			childIcon.width = width;
			childIcon.height = height;
		}
		
		return sTexInfoItem;
	}

	/// <summary>
	/// For example, 500 coins is stored as "500;Coin", at the same index as its icon.
	/// </summary>
	void addItemList(string itemCount, TelreVo.Game.Shared.eItemTypeId itemType, exTextureInfo childIcon)
	{
		itemList.Add(itemCount + ";" + itemType.ToString());
		iconList.Add(childIcon);
	}
    /// <summary>
    /// Snapshots the character's skill xp and level before a claim, so the result panel can show
    /// the change. A character missing from the inventory gives zeros and marks it as new. It is
    /// called again on click, so the snapshot matches the inventory at claim time.
    /// </summary>
    void GetCharacterPreState()
    {
        TelreVo.Game.ServiceModel.Dtos.PlayerDto  playerDto = Player.Instance.UserState.Dto;
        TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto = TelreVo.Game.Shared.InventoryHelper.GetCharacter(playerDto.Inventory, charId);
        this.preSkillXp = 0;
        this.preSkillLv = 0;
        isNewChar = true;

        if (charDto != null)
        {
            this.preSkillXp = charDto.SkillXp;
            this.preSkillLv = charDto.SkillLevel;
            isNewChar = false;
        }
    }
	/// <summary>
	/// A message with a single ItemType goes through the normal claim layout. Otherwise parameters
	/// are parsed as "ITY_&lt;ItemType&gt;;count[;skillId]"; "ITY_Coin;500", for example, becomes
	/// Coin with count "500". Type, count and skill id go into three lists kept at the same index.
	/// Only the first two items are shown and recorded: one goes in the middle slot, and two or
	/// more go left and right.
	/// </summary>
	void InitializeRankingReward()
	{
		if (Message.ItemType != TelreVo.Game.Shared.eItemTypeId.NULL)
		{
			InitializeClaimItem();
		}		
		else
		{
			
			List<TelreVo.Game.Shared.eItemTypeId> itemListOrder = new List<TelreVo.Game.Shared.eItemTypeId>();
			List<string> itemListCount = new List<string>();
            List<TelreVo.Game.Shared.eSkillId> itemSkillBoostId = new List<TelreVo.Game.Shared.eSkillId>();
			
			for(int i = 0; i < Message.MessageParams.Count; i++)
			{
				string[] paraArr = Message.MessageParams[i].Split(';');
				
				if(paraArr[0].StartsWith("ITY_") == true)
				{
					// Substring(4) strips the "ITY_" prefix before parsing; an unknown type name
					// makes Enum.Parse throw.
					TelreVo.Game.Shared.eItemTypeId itemType = (TelreVo.Game.Shared.eItemTypeId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eItemTypeId), paraArr[0].Substring(4));
					
					if(itemType != TelreVo.Game.Shared.eItemTypeId.InvitationAddon)
					{
						itemListOrder.Add(itemType);
						itemListCount.Add(paraArr[1]);

                        if (itemType == TelreVo.Game.Shared.eItemTypeId.SkillBoost && paraArr.Length >= 3)
                        {
                            itemSkillBoostId.Add((TelreVo.Game.Shared.eSkillId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eSkillId), paraArr[2]));
                        }
                        else
                        {
                            itemSkillBoostId.Add(TelreVo.Game.Shared.eSkillId.NULL);
                        }
					}
					else
					{
						// InvitationAddon is not shown as an item; it reveals the invitation
						// anchor and moves the logo down to make room.
						InvitationAnchor.gameObject.SetActive(true);
						solderaLogo.transform.localPosition = new Vector3( solderaLogo.transform.localPosition.x, -26.0f, solderaLogo.transform.localPosition.z);
					}
				}
				else if(paraArr[0] == "worldInviteStart")
				{
					worldInviteStart = paraArr[1];
				}
				else if(paraArr[0] == "worldInviteEnd")
				{
					worldInviteEnd = paraArr[1];
				}
			}
			
			if(itemListOrder.Count == 1)
			{
                exTextureInfo texinfo = geInboxItemTexture(itemListOrder[0], eIconPosition.POS_MIDDLE, itemListCount[0], itemSkillBoostId[0]);
				addItemList(itemListCount[0], itemListOrder[0], texinfo);
			}
			else if(itemListOrder.Count > 1)
			{
                exTextureInfo texinfo = geInboxItemTexture(itemListOrder[0], eIconPosition.POS_LEFT, itemListCount[0], itemSkillBoostId[0]);
				addItemList(itemListCount[0], itemListOrder[0], texinfo);

                texinfo = geInboxItemTexture(itemListOrder[1], eIconPosition.POS_RIGHT, itemListCount[1], itemSkillBoostId[1]);
				addItemList(itemListCount[1], itemListOrder[1], texinfo);
			}
		}
	}
	
	/// <summary>
	/// For a real player, Id is a Facebook picture id loaded at 256x256. Otherwise Id is an
	/// eCharacterId name drawn as a character icon, and name is an eLocalizationId name to
	/// localize; an empty name falls back to the current sender text. The final name is written
	/// into Message.MessageFrom as well, so later panels use the same sender name.
	/// </summary>
	void LoadDisplayPicture(bool isRealPlayer, string Id, string name)
	{
		solderaLogo.transform.parent.gameObject.SetActive(false);
		profilePicture.transform.parent.gameObject.SetActive(true);	
		
		if(isRealPlayer == true)
		{
			profilePicture.gameObject.SetActive(true);
			profileMainCharacter.gameObject.SetActive(false);
			
			Social.LoadFacebookProfilePicture(Id, profilePicture, 256, 256);
		}
		else
		{
			if(string.IsNullOrEmpty(name) == false)
			{
				name = GameData.Instance.Localization.Get((TelreVo.Game.Shared.eLocalizationId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eLocalizationId), name));
			}
			else
			{
				name = Message.MessageFrom;
			}
			
			profileMainCharacter.gameObject.SetActive(true);
			profilePicture.gameObject.SetActive(false);
			
			profileMainCharacter.Set((TelreVo.Game.Shared.eCharacterId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eCharacterId), Id), 1, false);
		}
		
		from.SetText(name);
		Message.MessageFrom = name;
	}
	
	/// <summary>
	/// Character messages show the character in the middle and take a state snapshot. CharacterXp
	/// messages show only the static xp icon and record no items. All other types pick one of the
	/// parameter-driven layouts below, or fall back to a single middle item.
	/// </summary>
	void InitializeClaimItem()
	{
		if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Character)
		{
            for (int i = 0; i < Message.MessageParams.Count; i++)
			{
				// If no "eCharacterId" parameter is present, charId keeps its previous value.
				if(Message.MessageParams[i].StartsWith("eCharacterId") == true)
				{
					string[] paraArr = Message.MessageParams[i].Split(';');
					
					charId = (TelreVo.Game.Shared.eCharacterId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eCharacterId), paraArr[1]);
					break;
				}
			}

			characterIcon_middle.Set(charId, 1);
			characterIcon_middle.gameObject.SetActive(true);
			transform_middle.gameObject.SetActive(true);

            GetCharacterPreState();			
		}
		else if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.CharacterXp)
		{
			transform_middle.gameObject.SetActive(true);
			icon_char_xp.gameObject.SetActive(true);

            Debug.Log("MessageId: " + Message.Id );
		}
		else
		{
			int index = -1;
			bool skip = false;
			
			if(Message.MessageParams.Contains("claimCoinBonus") == true)
			{
				// The coin bonus only shows while the message is younger than the limit in
				// seconds. With a limit of 3600, a 59-minute-old message (3540 s) qualifies. An
				// older message leaves skip false and falls back to the single-item layout.
				int age = getMessageAgeInSeconds(Message.MessageTimeCreated);

				if(age < Mathf.FloorToInt(TelreVo.Game.Shared.GameDefinitions.DEF_INBOX_REWARD_COIN_BONUS_TIME_LIMIT))
                {
					exTextureInfo texinfo = geInboxItemTexture( Message.ItemType, eIconPosition.POS_LEFT, string.Empty);
					addItemList(Message.ItemCount.ToString(), Message.ItemType, texinfo);
					
					texinfo = geInboxItemTexture(TelreVo.Game.Shared.eItemTypeId.Coin, eIconPosition.POS_RIGHT);
						
					int amount = Mathf.FloorToInt(TelreVo.Game.Shared.GameDefinitions.DEF_INBOX_REWARD_COIN_BONUS_AMT);

					int eventIdIndex = -1;

					// A parameter of the form "eCampaignId;ELIXIR_GIFT_EXTRA_COINS;amount"
					// overrides the default bonus with its third field.
					if((eventIdIndex = Message.MessageParams.FindIndex(x=> x.StartsWith("eCampaignId;" + TelreVo.Game.ServiceModel.Dtos.eCampaignId.ELIXIR_GIFT_EXTRA_COINS.ToString()))) != -1)
					{
						string[] paraArr = Message.MessageParams[eventIdIndex].Split(';');
						amount = int.Parse(paraArr[2]);
					}

					addItemList(amount.ToString(), TelreVo.Game.Shared.eItemTypeId.Coin, icon_coin);

					skip = true;
				}
			}
			// message as some items and the area of other character
			else if((index = Message.MessageParams.FindIndex(x=> x.StartsWith("mainCharId"))) != -1)
			{
				string[] paraArr = Message.MessageParams[index].Split(';');
				
				string name = string.Empty;
				
				// Find returns null when no "mainCharName" parameter exists; ?? turns that into an
				// empty string, so LoadDisplayPicture falls back to the sender text.
				if((name = Message.MessageParams.Find(x=> x.StartsWith("mainCharName")) ?? string.Empty) != string.Empty)
				{
					string[] nameParams = name.Split(';');
					name = nameParams[1];
				}
				
				// Only the sender picture changes here; skip stays false, so the item itself still
				// goes to the middle slot.
				LoadDisplayPicture(false, paraArr[1], name);
			}
			else if((index = Message.MessageParams.FindIndex(x=> x.StartsWith("extraReward"))) != -1)
			{
				// Expected form is "extraReward;ItemType;count", shown as a second item on the
				// right.
				string[] paraArr = Message.MessageParams[index].Split(';');
				
				exTextureInfo texinfo = geInboxItemTexture( Message.ItemType, eIconPosition.POS_LEFT, string.Empty);
				addItemList(Message.ItemCount.ToString(), Message.ItemType, texinfo);
				
				TelreVo.Game.Shared.eItemTypeId itemType = (TelreVo.Game.Shared.eItemTypeId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eItemTypeId), paraArr[1]);
				
				texinfo = geInboxItemTexture(itemType, eIconPosition.POS_RIGHT, string.Empty);
				addItemList(paraArr[2], itemType, texinfo);
				skip = true;
			}
			
			if(skip == false)
			{
				exTextureInfo texinfo = geInboxItemTexture( Message.ItemType, eIconPosition.NULL, string.Empty);
				addItemList(Message.ItemCount.ToString(), Message.ItemType, texinfo);
			}
		}
	}
	
	/// <summary>
	/// Hides the claim sprite and drops the base claim handler. Friend requests turn the button
	/// into an accept label that opens the friend-request confirmation. Elixir requests show the
	/// gift icon, record it as an item and send a reply on click.
	/// </summary>
	void InitializeRequestItem(bool isFriendRequest)
	{
		btnClaim.buttonSprite.gameObject.SetActive(false);
		btnClaim.ClearEventHandler();
		
		if(isFriendRequest)
		{	
			btnClaim.label.SetActive(true);
			btnClaim.SetText(TelreVo.Game.Shared.eLocalizationId.UI_BATTLE_FRAME_ACCEPT_BTN);
			btnClaim.AddUniqueEventHandler((UIButton btn) =>
			                               {
				GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_CONFIRM_FRIEND_REQUEST, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel p)
				                                {
					UIConfirmFriendRequest panel = p as UIConfirmFriendRequest;
					if(panel != null)
					{
                        panel.Initialize(this, Message, friendFacebookProfilePictureId, Panel);
					}
				});
			});
		}
		else
		{	
			addItemList(Message.ItemCount.ToString(), Message.ItemType, icon_elixir_gift.textureInfo);
			
			transform_middle.gameObject.SetActive(true);
			icon_elixir_gift.gameObject.SetActive(true);
			
			isRequireFB = true;
			
			btnClaim.AddUniqueEventHandler(OnReplyElixirGiftRequest);
		}
	}

    /// <summary>
    /// Sends an elixir gift to the message sender, if one is set. Analytics are logged for every
    /// response, and the friend's cooldown is updated only on success. The error callback returns
    /// false.
    /// </summary>
    void sendBackElixir()
    {
        // Send back elixir
        string toPlayerId = Message.MessageFromId;
        if (string.IsNullOrEmpty(toPlayerId) == false)
        {
            Connection.Instance.Server.SendElixirGift(toPlayerId, (TelreVo.Net.Response response) => {
                TelreVo.Analytics.LogEvent(TelreVo.AnalyticsEvent.ElixerSent.ToString(), 1);
                TelreVo.Game.ServiceModel.Dtos.SendElixirGiftResponseDto res = (TelreVo.Game.ServiceModel.Dtos.SendElixirGiftResponseDto)response.Object;
                if (res != null)
                {
                    if (res.Status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success)
                    {
                        TelreVo.Friends.UpdateElixirCooldown(toPlayerId, res.ElixirCooldownEndTicks);
                    }
                }
            }, (TelreVo.Game.ServiceModel.Dtos.ErrorResponse response) => {
                return false;
            });
        }
    }

	/// <summary>
	/// The handler is cleared first so repeated taps do not send the reply twice. On success, the
	/// confirmation receives no claim response and an isRequireFB of true, and the row removes
	/// itself.
	/// </summary>
	void OnReplyElixirGiftRequest(UIButton src)
	{
		btnClaim.ClearEventHandler();
		Connection.Instance.Server.ReplyElixirGiftRequest(Message.MessageFromId, Message.MessageContentKey, response => 
		{
			var res = response.Object as TelreVo.Game.ServiceModel.Dtos.SendInboxResponseDto;
			
			if(res.Status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success) 
			{
				DateTime[] inviteDatetime;
				if(worldInviteStart != string.Empty && worldInviteEnd != string.Empty)
				{
					// Convert.ToDateTime parses with the current culture, so the stored strings
					// must match it.
					inviteDatetime = new DateTime[] {Convert.ToDateTime(worldInviteStart), Convert.ToDateTime(worldInviteEnd)};
				}
				else
				{
					inviteDatetime = new DateTime[0];
				}
				
				GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_CONFIRM_INBOX_REWARD, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p){
					UIConfirmInboxReward panel = p as UIConfirmInboxReward;
					if(panel != null)
					{
						panel.Initialize(Message, itemList, iconList, inviteDatetime, null, true);
					}
				});
				
				Remove();
			}
		}, null);
	}
	
	/// <summary>
	/// The handler is removed before the request so repeated taps cannot claim twice, and it is
	/// re-added only on failure. A wait panel covers the request and closes as soon as the response
	/// arrives. Panel.HandleResponse runs before the status check. On success the panel for the
	/// item type is opened or queued before the row removes itself.
	/// </summary>
	void OnClaimBtnClick(UIButton btn)
	{	
		btnClaim.ClearEventHandler();

        if (Message != null)
        {
            if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Character)
            {
                GetCharacterPreState();
            }
        }

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		
		Connection.Instance.Server.ClaimInboxItem(Message.MessageContentKey, res =>
                                                  {
			TelreVo.Game.ServiceModel.Dtos.InboxClaimItemResponseDto response = res.Object as TelreVo.Game.ServiceModel.Dtos.InboxClaimItemResponseDto;
				                                      
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
				                                      
			Panel.HandleResponse(response);

			if(response.Status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success)
			{
                if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.CharacterXp)
                {
					GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_CLAIM_FRIEND_CHAR_XP, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p){
						UIClaimFriendCharacterXp panel = p as UIClaimFriendCharacterXp;
						if(panel != null)
						{
							panel.Initialize(this, Message, response);
						}		
					});
				}
				else if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Character)
				{
					ClaimCharacter();
				}
				else
				{
					// Plain Elixir claims need the Facebook flag unless the message was itself a
					// reply to an elixir request.
					if(!Message.MessageParams.Contains("replyRequestElixir"))
					{
						if (Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Elixir)
						{
							isRequireFB = true;
						}
					}
					
					DateTime[] inviteDatetime;
					if(worldInviteStart != string.Empty && worldInviteEnd != string.Empty)
					{
						inviteDatetime = new DateTime[] {Convert.ToDateTime(worldInviteStart), Convert.ToDateTime(worldInviteEnd)};
					}
					else
					{
						inviteDatetime = new DateTime[0];
					}
					
					GuiManager.Instance.OpenUIPanel (eGUI_Id.GUI_CONFIRM_INBOX_REWARD, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel p){
						UIConfirmInboxReward panel = p as UIConfirmInboxReward;
						if(panel != null)
						{
							panel.Initialize(Message, itemList, iconList, inviteDatetime, response, isRequireFB);
						}		
					});
				}

				Remove();
			}
			else
			{
				btnClaim.AddUniqueEventHandler(OnClaimBtnClick);
			}
		});
	}
	
	/// <summary>
	/// Opens the Facebook pre-login panel for this message and refreshes the inbox view when it
	/// calls back, whether or not login happened.
	/// </summary>
	void OnFBHandler(UIButton btn)
	{
		btnClaim.ClearEventHandler();
		
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FACEBOOK_PRE_LOGIN, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel p)
		                                {
			UIFacebookPreLogin panel = p as UIFacebookPreLogin;
			if(panel != null)
			{
				panel.Initialize(this, Message);
				
				panel.callback = delegate (bool didLogIn)
				{
					Panel.RefreshView();
				};
			}
		});
	}
	
	/// <summary>
	/// Adds the claimed character to the local player data, then compares skill visual rank before
	/// and after. A previous level of 0 (a new character) always counts as a rank-up and is
	/// recorded for the collection view. An empty panel with a transition acts as a backdrop, drawn
	/// with background variant 1 for heroes and 2 otherwise.
	/// </summary>
	void ClaimCharacter()
	{	
		TelreVo.Game.ServiceModel.Dtos.PlayerDto  playerDto = Player.Instance.UserState.Dto;

		bool isLocked;
		
		TelreVo.Game.Shared.GachaHelper.AddCharacter(playerDto, charId, GameData.Instance, out isLocked);

		TelreVo.Game.ServiceModel.Dtos.CharacterDto charDto = TelreVo.Game.Shared.InventoryHelper.GetCharacter(playerDto.Inventory, charId);

		int charSkillLv = charDto.SkillLevel;
		
		TelreVo.Game.Shared.CharacterProperties charData =  GameData.Instance.CharacterData.GetProperties(charId);
		
		TelreVo.Game.Shared.SkillData skillData = GameData.Instance.SkillData;
		
		int prevSkillRank = skillData.GetVisualRank(charData.skillId, preSkillLv);
		int curSkillRank = skillData.GetVisualRank(charData.skillId, charSkillLv);
		bool rankUp = (preSkillLv == 0 ? true : prevSkillRank != curSkillRank);

		if (rankUp)
		{
			UICollection.gachaRecords.Add(new GachaSkillRankRecord() { characterId = charId, preSkillLv = preSkillLv, curSkillLv = charSkillLv, visualRank = curSkillRank });
		}

		bool isHero = TelreVo.Game.Shared.CharacterData.IsHero(charData.type);

		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel p) {
			p.evOnFocus += delegate () {
				GuiManager.Instance.ForceFetchQueuedPanel(true);
			};
		}, "TransitionCircleTeethBg", delegate (UITransition t) {
			UITransitionPackageWithBg pkg = t as UITransitionPackageWithBg;
			if(pkg != null) {
				pkg.gachaBg.Refresh(isHero ? 1 : 2);
			}
		}
		);

		// This counts records already present, not only the one added here, so earlier unshown
		// records also open the collection.
		bool openCollection = (UICollection.gachaRecords != null) && (UICollection.gachaRecords.Count > 0);

		if (openCollection) {
			GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL, delegate (UIPanel p) {
				p.enableTransitionIn = false;
				p.enableTransitionOut = false;
				p.evOnPopped += delegate () {
					GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
					GuiManager.Instance.ForceFetchQueuedPanel(false);
				};
			});
		}

        GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_GACHA_RESULT, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) 
		{
			UIGacha_Result panel = p as UIGacha_Result;
			if(panel != null)
			{
				panel.characterId = charId;
				panel.isNew = isNewChar;
				panel.preSkillXp = preSkillXp;
				panel.preSkillLv = preSkillLv;
				panel.skillLv = charDto.SkillLevel;
				panel.skillXp = charDto.SkillXp;
				panel.displayCharacterIcon = true;
				panel.disableHideBtnClose = true;
				// Exactly one queued panel closes the backdrop when popped: the collection when it
				// is queued, otherwise this result panel.
				if (!openCollection) {
					p.evOnPopped += delegate () {
						GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_NORMAL, true);
						GuiManager.Instance.ForceFetchQueuedPanel(false);
					};
				}
			}
		});
	}
}
