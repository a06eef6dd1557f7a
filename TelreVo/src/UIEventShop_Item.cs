/*
 * Shows one candy event shop offer (icon, name, amount, price) and handles buying it. After a
 * successful purchase it plays a flying-item animation for some item types, updates the candy
 * counter, asks the panel for the next offer in the same group, and re-initialises itself with
 * that offer. Character offers at skill level 20 carry a rank effect that the panel switches on
 * and off each frame as the entry scrolls into and out of view. Input is disabled while items fly
 * and turned back on when the animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo;
using static TelreVo.Game.Shared.ShopData;

public class UIEventShop_Item : UIEntity 
{
	public UIButton btnPurchase;
	public UIGraphicNumber graphicPrice;

	public ex3DSprite wrapperGold;
	public ex3DSprite wrapperWhite;
	

	public UITextMeshShadow textItemName;
	public UITextMeshShadow textItemAmount;

	public UICharacterIcon     characterIcon;

	public ex3DSprite		   itemIcon;

	public UIGraphicNumber	   currentCandy;

	public exTextureInfo icon_ticket_hero;
	public exTextureInfo icon_ticket_monster;
	public exTextureInfo icon_medal;
	public exTextureInfo icon_coin;

	EventShop eventShop;
	private ShopData.ShopItem shopItem;

	private TelreVo.Game.Shared.eCharacterId charId;
	private int skillLevel;

	bool characterVisible;

	private UIEventShop_Panel  Panel;

	public void Initialize(UIEventShop_Panel panel, EventShop item)
	{
		this.Panel = panel;

		//enable the gameObject
		gameObject.SetActive(true);

		eventShop = item;
		this.shopItem = item.Item;

		charId = eCharacterId.NULL;

		// Initialize runs again after every purchase, so the handler is added through
		// AddUniqueEventHandler.
		btnPurchase.AddUniqueEventHandler(OnBtnPurchaseClicked);
		
		Refresh();
	}

	void Refresh()
	{
		// Both icons start hidden; the switch shows one of them, and types it does not list show
		// neither.
		characterIcon.gameObject.SetActive(false);
		itemIcon.gameObject.SetActive(false);

		Localization localization = GameData.Instance.Localization;
		bool isSpecial = false;
		string itemName = localization.Get(shopItem.name);
		
		switch(shopItem.typeId)
		{
		case eItemTypeId.Character:
		{
			characterIcon.gameObject.SetActive(true);

			// A character offer's itemId holds an eCharacterId name and a skill level separated by
			// ';', e.g. a level part of "20" sets skillLevel to 20.
			string[] itemIdString = shopItem.itemId.Split(';');

			charId = (eCharacterId)System.Enum.Parse(typeof(eCharacterId), itemIdString[0]);

			skillLevel = int.Parse(itemIdString[1]);

			characterIcon.SetWithGrade(charId, skillLevel);
			isSpecial = true;
		}
			break;
		case eItemTypeId.HeroGachaTicket:
		{
			itemIcon.gameObject.SetActive(true);
			
			itemIcon.textureInfo = this.icon_ticket_hero;
			itemIcon.customSize = true;
			itemIcon.width = 97;
			itemIcon.height = 62;
		}
			break;
		case eItemTypeId.MonsterGachaTicket:
		{
			itemIcon.gameObject.SetActive(true);

			itemIcon.customSize = true;
			itemIcon.width = 98;
			itemIcon.height = 62;


			itemIcon.textureInfo = this.icon_ticket_monster;
		}
			break;
		case eItemTypeId.Medal:
		{
			itemIcon.gameObject.SetActive(true);
			
			itemIcon.customSize = false;
			
			itemIcon.textureInfo = this.icon_medal;
		}
			break;
		case eItemTypeId.Coin:
			itemIcon.gameObject.SetActive(true);
			
			itemIcon.customSize = false;

			itemIcon.textureInfo = this.icon_coin;
			break;
		}

		// Only character offers set isSpecial, which selects the gold frame; every other type gets
		// the white one.
		wrapperGold.gameObject.SetActive(isSpecial);

		wrapperWhite.gameObject.SetActive(!isSpecial);

		textItemName.SetText(itemName);
		textItemAmount.SetText("x" + shopItem.itemAmount);

		graphicPrice.SetNumber((int)shopItem.payAmount);
	}

	public void OnRemove()
	{
		gameObject.SetActive(false);
	}

	public void HandleRank4Vfx(Vector2 viewSize)
	{
		if(characterIcon.gameObject.activeSelf && skillLevel == 20)
			HandleRank4Vfx(viewSize, characterIcon, ref characterVisible);
	}

	void HandleRank4Vfx(Vector2 viewSize, UICharacterIcon icon, ref bool visible)
	{
		// Vertical position of the icon in the view, from this entry's and the icon's local y
		// scaled by the entry's world scale; with a view 800 high the effect is kept only while y
		// is within ±400.
		float y = (transform.localPosition.y + icon.transform.localPosition.y) * transform.lossyScale.y;
		if(y < -viewSize.y/2 || y > viewSize.y/2)
		{
			// characterVisible records the last state, so release and re-creation through
			// SetWithGrade happen only on a change, not every frame. It starts false, so the first
			// in-view check reapplies the grade.
			if(visible)
			{
				icon.RelaseRank4Vfx();
				visible = false;
			}
		}
		else
		{
			if(!visible)
			{
				icon.SetWithGrade(charId, skillLevel);
				visible = true;
			}
		}
	}
	
	void OnBtnPurchaseClicked(UIButton src)
	{
		// The button stays disabled while the purchase is pending; the success callback and the
		// last callback both re-enable it.
		btnPurchase.isEnabled = false;
		UIPurchaser.OpenWithoutConfirmationBox(shopItem.id, delegate(eShopId p) {
			if (shopItem.typeId != eItemTypeId.Character)
				FlyItems();
			
			btnPurchase.isEnabled = true;
			
			TelreVo.Game.ServiceModel.Dtos.InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
			currentCandy.SetNumber(inv.Candy, 0.5f, null);
			
			// The panel may rebuild its whole list when the group has no further offer; the
			// returned offer re-initialises this entry.
			eventShop = this.Panel.GetNextShopItem(eventShop);
			
			Initialize(this.Panel, eventShop);
		}, null, () => {
			btnPurchase.isEnabled = true;
		}, false);
	}

	void FlyItems()
	{
		int maxAmount = 60;
		int fireCount = 1;
		
		int[] breakPoints = null;
		int[] fireCounts = null;
		
		GameObject target_go = null;
		Transform target = null;
		UIGraphicNumber targetText = null;

		TelreVo.Game.ServiceModel.Dtos.InventoryDto playerInv = null;
		UIGraphicNumber reduceText = null;

		Vector3 target_end_vcr3 = Vector3.zero;

		if(itemIcon == null) return;

		if(null == WorldHud.Instance || null == WorldHud.Instance.diamondGroup || null == WorldHud.Instance.diamondGroup.transform)
			return;

		if(Player.Instance != null)
		{
			playerInv = Player.Instance.UserState.Dto.Inventory;

			switch(shopItem.typeId)
			{
			case eItemTypeId.Coin:
				target_go = Resources.Load("UI/World/FlyingCoin") as GameObject;
				target = WorldHud.Instance.coinGroup.transform;

				target_end_vcr3 = target.position;
				// The HUD target is moved to z -1201 for the flight; WaitTime later sets its local
				// z back to -1.
				target_end_vcr3.z = -1201f;
				target.position = target_end_vcr3;

				targetText = target.transform.Find("Value").gameObject.GetComponent<UIGraphicNumber>();

				{
					breakPoints = new int[]{500, 1000, 2000, 5000};
					fireCounts = new int[]{10, 10, 10, 10};
				}

				break;

			case eItemTypeId.Medal:
				target_go = Resources.Load("UI/World/FlyingMedal") as GameObject;

				target = World.Instance.avatarManager.mainAvatar.transform;

				// The camera is briefly centred on the avatar to get the avatar's GUI position
				// from that view, then moved back; FlyCamera pans there during the animation.
				Vector3 currentPos = World.Instance.worldCamera.transform.position;
				World.Instance.MoveTo(World.Instance.avatarManager.mainAvatar.CurrentPosition);
				target_end_vcr3 = World.Instance.WorldToGuiTranform(World.Instance.avatarManager.mainAvatar.CurrentPosition);
				World.Instance.MoveTo(currentPos);

				breakPoints = new int[]{1, 2, 3, 5};
				fireCounts = new int[]{1, 2, 3, 5};
				break;

			case eItemTypeId.HeroGachaTicket:
				target_go = Resources.Load("UI/World/FlyingTicketHero") as GameObject;
				target = WorldHud.Instance.btnGacha.transform;

				target_end_vcr3 = target.position;
				target_end_vcr3.z = -1201f;
				target.position = target_end_vcr3;

				breakPoints = new int[]{1, 2, 3, 5};
				fireCounts = new int[]{1, 2, 3, 5};
				break;

			default:
				return;
			}



			// The first breakpoint not below the amount picks the count, e.g. 800 coins give 10
			// and 4 medals give 5; an amount above every breakpoint keeps the count at 1.
			for(int i=0; i<breakPoints.Length; i++)
			{
				if(shopItem.itemAmount <= breakPoints[i])
				{
					fireCount = fireCounts[i];
					break;
				}
			}

			Vector3 start = this.itemIcon.transform.position;

			fireCount = Mathf.Clamp(fireCount, 0, maxAmount);

			// Input stays off until the first item lands: it is re-enabled at once for medals, and
			// after WaitTime's 1.1 s for other types.
			if(fireCount > 0)
				TelreVo.InputManager.Instance.Enabled = false;

			for(int i=0; i<fireCount; i++)
			{
				WorldElement worldElement = World.Instance.AddWorldElement(target_go, start, null);

				bool isFirstItem = (i==0);

				// (i%2-0.5)*2 is -1 for even i and +1 for odd i, so items alternate sides with a
				// spread growing with i. E.g. fireCount 10 gives 30 for i 3 and -40 for i 4, plus
				// a random integer shift in [-50, 50).
				float offsetX = i*((i%2-0.5f)*2/fireCount*100) + UnityEngine.Random.Range(-50, 50);
				float offsetY = UnityEngine.Random.Range(-666, 666);
				
				if(isFirstItem && shopItem.typeId == eItemTypeId.Medal)
				{
					StartCoroutine(FlyCamera(World.Instance.avatarManager.mainAvatar.CurrentPosition));
				}

				// Only the first item's completion updates counters and ends the sequence;
				// isFirstItem is declared inside the loop, so each lambda captures its own value.
				worldElement.Play(Vector3.up*offsetY + Vector3.right*offsetX, target_end_vcr3 - Vector3.forward*100, UnityEngine.Random.Range(0.3f, 0.366f), 0.5f, () =>
				                  {
									if(isFirstItem)
									{
										AudioUtils.FireCustomEvent("GachaInstallmentKaching");

										switch( shopItem.typeId ) 
										{
										case eItemTypeId.Coin:
											if( targetText != null && playerInv != null )
											{
												targetText.SetNumber( playerInv.Coin + playerInv.FreeCoin,1f,null);
											}
											break;

										case eItemTypeId.Elixir:
											target.GetComponent<UIHudElixirGroup>().Refresh(true, 1f);
											break;

										case eItemTypeId.Diamond:
											if( targetText != null && playerInv != null ) 
											{
												targetText.SetNumber( playerInv.Diamond + playerInv.FreeDiamond,1f,null );
											}
											break;

										case eItemTypeId.HeroGachaTicket:
											break;
											
										default:
											break;
										}

										if(null != reduceText)
											reduceText.SetNumber(playerInv.Diamond + playerInv.FreeDiamond);

										if (shopItem.typeId != eItemTypeId.Medal)
											StartCoroutine(WaitTime(target, 1.1f));
										else
											TelreVo.InputManager.Instance.Enabled = true;
									}
									
				                  });
			}
		}
	}

	IEnumerator FlyCamera(Vector3 targetPos, float duration = 1f)
	{
		float elapsedTime = 0;
		float t = 0;
		Vector3 originPos = World.Instance.worldCamera.transform.position;
		// After a short wait the event panel is pushed back 2000 along z and the GUI background is
		// hidden so the world shows through; both are undone at the end.
		yield return new WaitForSeconds(0.3f);
		UIPanel eventPanel = GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN);
		eventPanel.gameObject.transform.position += new Vector3(0, 0, 2000f);
		GuiManager.Instance.GUIBackground.gameObject.SetActive(false);
		
		while (elapsedTime <= duration)
		{
			t = Mathf.Clamp01(elapsedTime / duration);//normalize
			
			elapsedTime += Time.deltaTime;
			// Each frame lerps from the camera's current position, so the pan slows as it nears
			// the target; Vector2.Lerp drops z.
			World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, targetPos, t));
			yield return new WaitForEndOfFrame();
		}
		
		targetPos = World.Instance.WorldToGuiTranform(World.Instance.avatarManager.mainAvatar.CurrentPosition);
		yield return new WaitForSeconds(0.7f);
		elapsedTime = 0;
		t = 0;
		
		duration = 0.5f;
		
		while (elapsedTime <= duration)
		{
			t = Mathf.Clamp01(elapsedTime / duration);//normalize
			
			elapsedTime += Time.deltaTime;
			World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, originPos, t));
			yield return new WaitForEndOfFrame();
		}

		eventPanel.gameObject.transform.position -= new Vector3(0, 0, 2000f);
		GuiManager.Instance.GUIBackground.gameObject.SetActive(true);
	}

	IEnumerator WaitTime(Transform target, float duration = 1f)
	{
		yield return new WaitForSeconds(duration);

		// Restores the HUD target's z that FlyItems changed, then refreshes the HUD and re-enables
		// input.
		Vector3 targetPos = target.localPosition;
		targetPos.z = -1;
		target.localPosition = targetPos;

		WorldHud.Refresh();

		TelreVo.InputManager.Instance.Enabled = true;
	}
}
