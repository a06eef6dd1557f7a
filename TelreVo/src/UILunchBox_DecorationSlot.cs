/*
 * Manages the decoration slots of a lunch box: it lights up valid slots while a boost is dragged,
 * snaps a dropped boost to the nearest lit slot, and keeps the links between slots and placed
 * decorations consistent. Refresh starts a drag by picking a DecoType from the skill id and
 * hooking OnDrag to the dragged item; OnDrag records nearestSlotId, which the drop overload of
 * AddDecoration needs. ResolveSlot places a decoration, moves or detaches whatever was in the way,
 * then ResolveHomeless re-homes, removes and repositions the rest. SaveDecorations and the load
 * overload of AddDecoration convert to and from DecorationDto lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UILunchBox_DecorationSlot : MonoBehaviour
{
	public delegate void DecorationEventHandler(eSkillId skillId, int level);

	[System.Serializable]
	public class Slot
	{
		public int id;
		/// <summary>
		/// Hint icon for this slot; its active state marks the slot as a valid drop target, and
		/// GetNearestSlot skips slots whose hint is inactive.
		/// </summary>
		public UIMultiStateIcon hint;

		public Decoration decoration; // Main || Side || Deco
		public Decoration decoration2; // DecoNothing only
	}

	public class Decoration
	{
		public DecoType type;
		public eSkillId boostId;
		public int level;
		public UILunchBox_Decoration item;
		/// <summary>
		/// Local offset inside the slot, set from the drop point by GetSlotNearestPos or from saved
		/// data, and used by MoveToSlot only for Deco and DecoNothing.
		/// </summary>
		public Vector3 offset;

		/// <summary>
		/// Slots this decoration occupies: two adjacent slots for Main and one for the other types;
		/// empty means it has no home and ResolveHomeless will place or remove it.
		/// </summary>
		public List<Slot> slots = new List<Slot>();
	}

	public enum DecoType
	{
		Null = 0,
		Main,
		Side,
		Deco,
		DecoNothing
	}

	/// <summary>
	/// Indices 0 to 3 form the Main/Side area as pairs (0,1) and (2,3); indices 4 and 5 are the
	/// Deco slots.
	/// </summary>
	public Slot[] slots;
	public UILunchBox_Decoration decorationPrefab;

	/// <summary>
	/// Every placed decoration; GetNewDecoration reuses an entry with the same boost id and level,
	/// so each boost/level pair appears here at most once.
	/// </summary>
	List<Decoration> decorations = new List<Decoration>();
	List<Decoration> decoSide = new List<Decoration>(2);
	List<Decoration> decoDeco = new List<Decoration>(2);


	DecoType decoType;
	/// <summary>
	/// Slot picked by the last OnDrag call, or -1 when none is near; the drop overload of
	/// AddDecoration refuses to place anything while it is -1.
	/// </summary>
	int nearestSlotId;
	UIEntity dragItem;
	/// <summary>
	/// Icon texture of the dragged item, compared with placed Side icons to tell whether the drag
	/// is the same boost.
	/// </summary>
	exTextureInfo dragItemTexInfo;
	Decoration decoMain = null;

	public event DecorationEventHandler OnAddDecorationEvent;
	public event DecorationEventHandler OnRemoveDecorationEvent;

	const int minMainSideSlotIndex = 0;
	const int maxMainSideSlotIndex = 3;
	const int minDecoSlotIndex = 4;
	const int maxDecoSlotIndex = 5;

	/// <summary>
	/// Used both as the capture radius for GetNearestSlot and as the offset range for
	/// GetSlotNearestPos when no sprite size applies.
	/// </summary>
	const float snapDist = 200f;

	public bool HasChanged { get; private set; }


	#region Refresh
	public void Refresh(eSkillId skillId = 0, UIEntity item = null)
	{
		// Every hint is hidden first, so only the slots chosen below stay visible for this drag.
		ShowSlots(false, 0, slots.Length - 1);

		// Release ref to dragItem
		nearestSlotId = -1;
		if( dragItem != null )
		{
			dragItem.OnPickupUpdateEvent -= OnDrag;
			dragItem = null;
		}

		// no item is clicked at the past, no decorations need to highlight
		if(skillId == 0)
		{
			decoType = DecoType.Null;
			//Enablecollider of other deco in this slot
			UILunchBox uiLunchBox = GuiManager.Instance.GetUILunchBox();
			// Colliders of placed decorations are turned back on only for the slot of the center
			// box; ResolveSlot also re-enables them after a drop.
			if((uiLunchBox != null) && (uiLunchBox.centerBox.decoSlot == this))
			{
				EnableCollision(true);
			}
			return;
		}

		// Placed decorations lose their colliders while a drag is in progress.
		EnableCollision(false);

		decoType = FindDecoType(skillId);

		// reopen the popup
		if (item != null)
		{
			dragItem = item;
			dragItem.OnPickupUpdateEvent += OnDrag;
			// The texture is taken by runtime type name; any other item type keeps the texture
			// from the previous drag.
			switch (dragItem.GetType().ToString())
			{
			case "UILunchBox_CollectionItem":
				dragItemTexInfo = (dragItem as UILunchBox_CollectionItem).boostIcon.sprite.textureInfo;
				break;
			case "UIBoostCollection_Item":
				dragItemTexInfo = (dragItem as UIBoostCollection_Item).icon.sprite.textureInfo;
				break;
			case "UILunchBox_Decoration":
				dragItemTexInfo = (dragItem as UILunchBox_Decoration).icon.sprite.textureInfo;
				break;
			}
		}

		// Highlight the slot on taking the popup
		switch (decoType)
		{
		case DecoType.Main:
			ShowSlots(true, minMainSideSlotIndex, maxMainSideSlotIndex);
			break;
		case DecoType.Side:
			ShowSlotsForDecoSide();
			break;
		case DecoType.Deco:
			ShowSlots(true, minDecoSlotIndex, maxDecoSlotIndex);
			break;
		case DecoType.DecoNothing:
			ShowSlotsForDecoNothing();
			break;
		}
	}

	/// <summary>
	/// Maps a decoration skill to its placement rule; any other skill id gives Null, which lights
	/// no slot and is ignored by OnDrag and ResolveSlot.
	/// </summary>
	DecoType FindDecoType(eSkillId skillId)
	{
		DecoType type = DecoType.Null;

		switch (skillId)
		{
		case eSkillId.DECORATION_SCORE_BOOST:
			type = DecoType.Main;
			break;
		case eSkillId.DECORATION_COIN_ELIXIR_BOOST:
		case eSkillId.DECORATION_LUCKY_CHANCE:
			type = DecoType.Side;
			break;
		case eSkillId.DECORATION_ELEMENT_RATE_BOOST:
			type = DecoType.Deco;
			break;
		case eSkillId.DECORATION_LIKES_BOOST:
			type = DecoType.DecoNothing;
			break;
		}

		return type;
	}

	/// <summary>
	/// Both bounds are inclusive.
	/// </summary>
	void ShowSlots(bool show, int from, int to)
	{
		for (int i = from; i <= to; i++)
		{
			slots[i].hint.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Lights every even slot of the Main/Side area, and an odd slot only if it holds a non-Main
	/// decoration or sits below a non-Main decoration whose icon differs from the dragged one; an
	/// odd slot under an empty slot stays dark, so a Side boost dropped into an empty pair goes to
	/// the upper slot.
	/// </summary>
	void ShowSlotsForDecoSide()
	{
		for (int i = minMainSideSlotIndex; i <= maxMainSideSlotIndex; i++)
		{
			if (i % 2 == 0 || (slots[i].decoration != null && slots[i].decoration.type != DecoType.Main))
			{
				slots[i].hint.gameObject.SetActive(true);
				continue;
			}
			if (slots[i-1].decoration != null && slots[i-1].decoration.type != DecoType.Main 
				&& slots[i-1].decoration.item.icon.sprite.textureInfo != dragItemTexInfo)
			{
				slots[i].hint.gameObject.SetActive(true);
				continue;
			}
			continue;
		}
	}

	/// <summary>
	/// A DecoNothing rests on an existing decoration, so only occupied slots are lit; for a Main
	/// only the even (upper) slot of its pair is skipped, leaving one target per Main.
	/// </summary>
	void ShowSlotsForDecoNothing()
	{
		for (int i = minMainSideSlotIndex; i <= maxMainSideSlotIndex; i++)
		{
			if (slots[i].decoration != null)
			{
				if (slots[i].decoration.type == DecoType.Main && i % 2 == 0)
				{
					continue;
				}

				slots[i].hint.gameObject.SetActive(true);

			}
		}
	}

	void EnableCollision(bool enable)
	{
		for (int i = 0; i < decorations.Count; i++)
		{
			decorations[i].item.collider2D.enabled = enable;
		}
	}
	#endregion

	#region Add & Move
	/// <summary>
	/// Returns the closest slot with an active hint whose squared distance is below the squared
	/// buffer, or -1. For example with a buffer of 200, a hint 150 units away qualifies (22500 &lt;
	/// 40000) and one 250 units away does not.
	/// </summary>
	int GetNearestSlot(Vector2 pos, float bufferDist, int minIndex, int maxIndex)
	{
		int minDist = -1;
		float minSqrDist = float.PositiveInfinity;

		bufferDist *= bufferDist;

		// Find the nearest slot
		for (int i = minIndex; i <= maxIndex; i++)
		{
			if (slots[i].hint.gameObject.activeSelf == false)
			{
				continue;
			}

			Vector2 P = (Vector2)slots[i].hint.transform.position;
			float dist = (P - pos).sqrMagnitude;

			if (dist < bufferDist && dist < minSqrDist)
			{
				minSqrDist = dist;
				minDist = i;
			}
		}
		return minDist;
	}

	/// <summary>
	/// Gives the drop point relative to the slot, clamped to half the snap distance: inside a
	/// radius of distance divided by the square root of 2 the point is returned unchanged,
	/// otherwise it is pushed to length distance/2. With a distance of 200, a point at (150, 0)
	/// exceeds the 141.4 radius and becomes (100, 0).
	/// </summary>
	Vector3 GetSlotNearestPos(int slotId, Vector3 pos, bool useSpriteSize)
	{
		UIMultiStateIcon slot = slots[slotId].hint;

		Vector2 localPos = (Vector2)(pos - slot.transform.position);
		float snapDistance = useSpriteSize ? slot.iconSprite.width : snapDist;

		if (localPos.sqrMagnitude <= (snapDistance * snapDistance / 2f))
		{
			return (Vector3)localPos;
		}

		localPos = localPos.normalized;

		return (Vector3)(localPos * snapDistance / 2f);
	}

	/// <summary>
	/// Hooked to the dragged item's pickup update in Refresh; it keeps nearestSlotId current and
	/// sets the OVER state on the slot or pair that a drop would use.
	/// </summary>
	public void OnDrag(Vector2 pos)
	{
		switch(decoType)
		{
		case DecoType.Main:
			OnDragMain(pos);
			break;
		case DecoType.Side:
			OnDragSide(pos);
			break;
		case DecoType.Deco:
			OnDragDeco(pos);
			break;
		case DecoType.DecoNothing:
			OnDragDecoNothing(pos);
			break;
		}
	}

	void OnDragMain(Vector2 pos)
	{
		nearestSlotId = GetNearestSlot(pos, snapDist, minMainSideSlotIndex, maxMainSideSlotIndex);

		for (int i = minMainSideSlotIndex; i <= maxMainSideSlotIndex; i++)
		{
			slots[i].hint.SetState((int)UIMultiStateIcon.State.DEFAULT);
		}

		if (nearestSlotId == -1)
		{
			return;
		}

		// normalize nearest index to 0 or 2
		nearestSlotId = nearestSlotId % 2 == 0 ? nearestSlotId : nearestSlotId - 1;

		for (int i = nearestSlotId; i <= nearestSlotId+1; i++)
		{
			slots[i].hint.SetState((int)UIMultiStateIcon.State.OVER);
		}
	}
	void OnDragSide(Vector2 pos)
	{
		nearestSlotId = GetNearestSlot(pos, snapDist, minMainSideSlotIndex, maxMainSideSlotIndex);

		for (int i = minMainSideSlotIndex; i <= maxMainSideSlotIndex; i++)
		{
			slots[i].hint.SetState((int)UIMultiStateIcon.State.DEFAULT);
		}

		if (nearestSlotId == -1)
		{
			return;
		}

		// normalize nearest index to 0 or 2
		int nearestPairSlotId = nearestSlotId % 2 == 0 ? nearestSlotId : nearestSlotId - 1;

		// only if empty or the boost is same, show both top and bottom hint
		if (slots[nearestPairSlotId].decoration == null 
			|| (slots[nearestPairSlotId+1].decoration == null && slots[nearestPairSlotId].decoration.item.icon.sprite.textureInfo == dragItemTexInfo))
		{
			// Otherwise the lower slot that the pointer is near is kept.
			nearestSlotId = nearestPairSlotId;
		}

		slots[nearestSlotId].hint.SetState((int)UIMultiStateIcon.State.OVER);
	}
	void OnDragDeco(Vector2 pos)
	{
		nearestSlotId = GetNearestSlot(pos, snapDist, minDecoSlotIndex, maxDecoSlotIndex);

		for (int i = minDecoSlotIndex; i <= maxDecoSlotIndex; i++)
		{
			slots[i].hint.SetState((int)UIMultiStateIcon.State.DEFAULT);
		}

		if (nearestSlotId == -1)
		{
			return;
		}

		slots[nearestSlotId].hint.SetState((int)UIMultiStateIcon.State.OVER);
	}
	void OnDragDecoNothing(Vector2 pos)
	{
		nearestSlotId = GetNearestSlot(pos, snapDist, minMainSideSlotIndex, maxMainSideSlotIndex);

		for (int i = minMainSideSlotIndex; i <= maxMainSideSlotIndex; i++)
		{
			slots[i].hint.SetState((int)UIMultiStateIcon.State.DEFAULT);
		}

		if (nearestSlotId == -1)
		{
			return;
		}

		slots[nearestSlotId].hint.SetState((int)UIMultiStateIcon.State.OVER);
	}
	
	public bool isNearASlot()
	{
		return (nearestSlotId == -1) ? false : true;
	}
	#endregion


	/// <summary>
	/// Rewrites the given list from scratch, one entry per placed decoration, and marks the state
	/// saved; the offset is packed with ConvertVec2ToInt.
	/// </summary>
	public void SaveDecorations(List<DecorationDto> deco_list)
	{
		deco_list.Clear();

		for (int i = 0; i < decorations.Count; i++)
		{
			Decoration data = decorations[i];
			DecorationDto d = new DecorationDto()
			{
				BoostId    = data.item.icon.boostId,
				Amount     = data.item.icon.amount,
				SlotIndex  = data.item.slotIndex,
				LocalPos   = ConvertVec2ToInt(data.offset)
			};
			deco_list.Add(d);
		}

		HasChanged = false;
	}

	// perform load
	// will not mark change
	public bool AddDecoration(eSkillId boost_id, int amt, int slotId, Vector3 offset)
	{
		int oldSlotId = -1;
		Decoration decoration = GetNewDecoration(boost_id, amt, ref oldSlotId);
		decoration.offset = offset;

		if (OnAddDecorationEvent != null)
		{
			OnAddDecorationEvent(decoration.boostId, decoration.level);
		}

		ResolveSlot(decoration, slotId, oldSlotId);
		return true;
	}

	// perform drop
	public bool AddDecoration(eSkillId boost_id, int amt, Vector3 pos)
	{
		if (nearestSlotId == -1)
		{
			return false;
		}

		HasChanged = true;

		int oldSlotId = -1;
		Decoration decoration = GetNewDecoration(boost_id, amt, ref oldSlotId);
		// The sprite width limits the offset for every type except DecoNothing, which uses the
		// fixed snap distance.
		decoration.offset = GetSlotNearestPos(nearestSlotId, pos,
			decoration.type != DecoType.DecoNothing);

		// Unity cannot start a coroutine on an inactive object, so the bounce is skipped then.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(Bounce(decoration.item.transform));
		}

		if (OnAddDecorationEvent != null)
		{
			OnAddDecorationEvent(decoration.boostId, decoration.level);
		}

		ResolveSlot(decoration, nearestSlotId, oldSlotId);

		return true;
	}

	/// <summary>
	/// Reuses the existing entry for the same boost and level, detaching it from its slots and
	/// reporting its first slot through oldSlotId so that a displaced decoration can be swapped
	/// back there; otherwise it creates a new item from the prefab. Its type is assigned later by
	/// ResolveSlot.
	/// </summary>
	Decoration GetNewDecoration(eSkillId boost_id, int amt, ref int oldSlotId)
	{
		Decoration decoration = null;

		for (int i = 0; i < decorations.Count; i++)
		{
			if (decorations[i].boostId == boost_id && decorations[i].level == amt)
			{
				decoration = decorations[i];
				decoration.item.SetShadowMode(false);

				// now record the old slot -> the machanism, move to old slot when user pickup and cancel 
				if (decoration.slots.Count > 0)
				{
					oldSlotId = decoration.slots[0].id;
				}
               
				RemoveDecorationFromSlot(decoration);
				break;
			}
		}

		if (decoration == null)
		{
			decoration = new Decoration();
			GameObject go = Instantiate(decorationPrefab.gameObject) as GameObject;
			UILunchBox_Decoration ui = go.GetComponent<UILunchBox_Decoration>();

			decoration.item = ui;
			decoration.boostId = boost_id;
			decoration.level = amt;

			decorations.Add(decoration);

			go.SetActive(true);
			ui.enableDrop = true;
			ui.enablePickup = true;
			ui.icon.Set(boost_id, amt);

			BoxCollider2D coll = ui.collider2D as BoxCollider2D;
			ex3DSprite sprite = ui.icon.sprite;
			// The collider is sized to the sprite scaled by its transform, so picking the item up
			// matches its visible size.
			coll.size = new Vector2(sprite.width * sprite.transform.localScale.x, sprite.height * sprite.transform.localScale.y);
		}

		return decoration;
	}

	// Called when returning the item to inventory
	public void RemoveDecoration(eSkillId boost_id, int amt, bool markChanged = true)
	{
		// Matches on the icon's boost id and amount, not on the stored level.
		for (int i = decorations.Count - 1; i >= 0; i--)
		{
			if (decorations[i].item.icon.boostId == boost_id && decorations[i].item.icon.amount == amt)
			{
				RemoveDecoration(decorations[i], markChanged);
				break;
			}
		}
	}

	// Called when trash bin is clicked
	public void RemoveDecoration(int slot_idx, bool markChanged = true)
	{
		for (int i = decorations.Count - 1; i >= 0; i--)
		{
			if (decorations[i].item.slotIndex == slot_idx)
			{
				RemoveDecoration(decorations[i], markChanged);
				break;
			}
		}
	}

	public void RemoveDecoration(UILunchBox_Decoration deco, bool markChanged = true)
	{
		if (deco == null)
		{
			return;
		}

		for (int i = 0; i < decorations.Count; i++)
		{
			if (decorations[i].item == deco)
			{
				RemoveDecoration(decorations[i], markChanged);
				break;
			}
		}
	}

	// Called when calling events & called when removing DecorationNothing
	public void RemoveDecoration(Decoration deco, bool markChanged = true)
	{
		if (deco == null)
		{
			return;
		}

		if (deco.type != DecoType.DecoNothing)
		{
			for (int j = 0; j < deco.slots.Count; j++)
			{
				Decoration deco2 = deco.slots[j].decoration2;
				RemoveDecoration(deco2, markChanged);
			}
		}

		RemoveDecorationFromSlot(deco);

		decorations.Remove(deco);

		switch (deco.type)
		{
		case DecoType.Side:
			decoSide.Remove(deco);
			ResolveHomeless();
			break;
		case DecoType.Deco:
			decoDeco.Remove(deco);
			break;
		}

		if (OnRemoveDecorationEvent != null)
		{
			OnRemoveDecorationEvent(deco.boostId, deco.level);
		}

		if (markChanged)
		{
			HasChanged = true;
		}

		if(deco.item == null)
		{
			return;
		}
		GameObject.Destroy(deco.item.gameObject);
	}

	public void ClearDecoraction(bool markChanged = true)
	{
		// Runs backwards because each call removes entries from the list being walked.
		for (int i = decorations.Count - 1; i >= 0; i--)
		{
			Decoration d = decorations[i];
			RemoveDecoration(d, markChanged);
		}
	}

	/// <summary>
	/// A DecoNothing is attached through decoration2 and uses only the first slot id; other types
	/// are detached from their old slots first, then linked to each given slot, and the item
	/// records the first slot as its index.
	/// </summary>
	void SetDecorationToSlot(Decoration decoration, params int[] slotId)
	{
		if (decoration.type == DecoType.DecoNothing)
		{
			SetDecoNothingToSlot(decoration, slotId[0]);
			return;
		}

		RemoveDecorationFromSlot(decoration);

		for (int i = 0; i < slotId.Length; i++)
		{
			decoration.slots.Add(slots[slotId[i]]);
			slots[slotId[i]].decoration = decoration;
		}
		decoration.item.slotIndex = slotId[0];
	}

	void RemoveDecorationFromSlot(Decoration decoration)
	{
		if (decoration.type == DecoType.DecoNothing)
		{
			RemoveDecoNothingFromSlot(decoration);
			return;
		}

		// Detaching a decoration also detaches any DecoNothing resting on those slots, leaving it
		// without a slot for ResolveHomeless to remove.
		for (int i = 0; i < decoration.slots.Count; i++)
		{
			if (decoration.slots[i].decoration2 != null)
			{
				RemoveDecoNothingFromSlot(decoration.slots[i].decoration2);
			}
			decoration.slots[i].decoration = null;
		}
		decoration.slots.Clear();
	}

	void SetDecoNothingToSlot(Decoration decoration, int slotId)
	{
		RemoveDecoNothingFromSlot(decoration);

		decoration.slots.Add(slots[slotId]);
		slots[slotId].decoration2 = decoration;
		decoration.item.slotIndex = slotId;
	}

	void RemoveDecoNothingFromSlot(Decoration decoration)
	{
		for (int i = 0; i < decoration.slots.Count; i++)
		{
			decoration.slots[i].decoration2 = null;
		}
		decoration.slots.Clear();
	}

	/// <summary>
	/// Called after every add; the type is recomputed here because GetNewDecoration does not set
	/// it.
	/// </summary>
	void ResolveSlot(Decoration decoration, int slotId, int oldSlotId)
	{
		EnableCollision(true);

		decoration.type = FindDecoType(decoration.boostId);

		switch (decoration.type)
		{
		case DecoType.Main:
			ResolveMainSlot(decoration, slotId, oldSlotId);
			break;
		case DecoType.Side:
			ResolveSideOrDecoSlot(decoration, decoSide, slotId, oldSlotId);
			break;
		case DecoType.Deco:
			ResolveSideOrDecoSlot(decoration, decoDeco, slotId, oldSlotId);
			break;
		case DecoType.DecoNothing:
			ResolveDecoNothingSlot(decoration, slotId, oldSlotId);
			break;
		}

		// Move to new slot or back to itself
		ResolveHomeless();
	}

	/// <summary>
	/// Clears the target pair before placing the Main there. For a new placement (oldSlotId -1)
	/// occupants are just detached and left for ResolveHomeless. When moving a Main, another Main
	/// is swapped into the old pair; other occupants move to the matching slot of the old pair, so
	/// moving a Main from pair 2 to pair 0 sends Side items in slots 0 and 1 to slots 2 and 3.
	/// </summary>
	void ResolveMainSlot(Decoration decoration, int slotId, int oldSlotId)
	{
		for (int i = 0; i <= 1; i++)
		{
			if (slots[slotId + i].decoration != null)
			{
				if (oldSlotId == -1)
				{
					RemoveDecorationFromSlot(slots[slotId + i].decoration);
				}
				else if (slots[slotId + i].decoration.type == DecoType.Main)
				{
					SetDecorationToSlot(slots[slotId + i].decoration, oldSlotId + i, oldSlotId + i + 1);
					break;
				}
				else
				{
					SetDecorationToSlot(slots[slotId + i].decoration, oldSlotId + i);
				}
			}
		}

		SetDecorationToSlot(decoration, slotId, slotId + 1);
	}

	/// <summary>
	/// A same-type occupant swaps to the old slot when one is known; any other occupant is
	/// detached. The list records membership for Side or Deco without duplicates.
	/// </summary>
	void ResolveSideOrDecoSlot(Decoration decoration, List<Decoration> decorationList, int slotId, int oldSlotId)
	{
		if (slots[slotId].decoration != null)
		{
			if (slots[slotId].decoration.type == decoration.type && oldSlotId >= 0)
			{
				SetDecorationToSlot(slots[slotId].decoration, oldSlotId);
			}
			else
			{
				RemoveDecorationFromSlot(slots[slotId].decoration);
			}
		}

		SetDecorationToSlot(decoration, slotId);

		if (!decorationList.Contains(decoration))
		{
			decorationList.Add(decoration);
		}
	}

	void ResolveDecoNothingSlot(Decoration decoration, int slotId, int oldSlotId)
	{
		if (slots[slotId].decoration2 != null)
		{
			if (slots[slotId].decoration2.type == decoration.type && oldSlotId >= 0)
			{
				SetDecoNothingToSlot(slots[slotId].decoration2, oldSlotId);
			}
			else
			{
				RemoveDecoNothingFromSlot(slots[slotId].decoration2);
			}
		}

		SetDecoNothingToSlot(decoration, slotId);
	}

	/// <summary>
	/// The first pass gives slotless Main decorations the first free pair and slotless Side
	/// decorations the first free slot; Deco and DecoNothing are not placed. The second pass
	/// removes whatever still has no slot, moves a Side from a lower slot up when the slot above is
	/// empty, and positions each item. The last pass removes any DecoNothing left without a slot by
	/// removals in the second pass.
	/// </summary>
	void ResolveHomeless(bool markChanged = true)
	{
		for (int i = 0; i < decorations.Count; i++)
		{
			if (decorations[i].slots.Count > 0)
			{
				continue;
			}

			DecoType type = decorations[i].type;

			switch (type)
			{
			case DecoType.Main:
				// Steps through pairs (0,1) then (2,3); both slots of a pair must be free.
				for (int j = minMainSideSlotIndex; j < maxMainSideSlotIndex; j += 2)
				{
					if (slots[j].decoration != null)
					{
						continue;
					}
					else if (slots[j+1].decoration != null)
					{
						continue;
					}
					SetDecorationToSlot(decorations[i], j, j+1);
					break;
				}
				break;
			case DecoType.Side:
				for (int j = minMainSideSlotIndex; j <= maxMainSideSlotIndex; j++)
				{
					if (slots[j].decoration != null)
					{
						continue;
					}
					SetDecorationToSlot(decorations[i], j);
					break;
				}
				break;
			case DecoType.DecoNothing:
				// not resolving temparorily
				break;
			}
		}

		// Runs backwards because RemoveDecoration removes entries from the list.
		for (int i = decorations.Count - 1; i >= 0; i--)
		{
			if (decorations[i].slots.Count <= 0)
			{
				RemoveDecoration(decorations[i], markChanged);
			}
			else
			{
				DecoType type = decorations[i].type;
				switch (type)
				{
				case DecoType.Side:
					int index = decorations[i].slots[0].id;
					if (index % 2 == 1 && slots[index - 1].decoration == null)
					{
						SetDecorationToSlot(decorations[i], index - 1);
					}
					break;
				}
				MoveToSlot(decorations[i], decorations[i].slots[0].id);
			}
		}

		for (int i = decorations.Count - 1; i >= 0; i--)
		{
			DecoType type = decorations[i].type;
			switch (type)
			{
			case DecoType.DecoNothing:
				if (decorations[i].slots.Count <= 0)
				{
					RemoveDecoration(decorations[i], markChanged);
				}
				break;
			}
		}
	}

	public void OnOrientationChanged()
	{
		for (int i = 0; i < decorations.Count; i++)
		{
          	decorations[i].item.transform.rotation = Quaternion.identity;
		}
	}

	#region Get
	public List<Decoration> GetDecorations()
	{
		return decorations;
	}

	public int GetDecorationCount(eSkillId boost_id, int lv)
	{
		for (int i = 0; i < decorations.Count; i++)
		{
			UIBoostIcon icon = decorations[i].item.icon;
			if (icon.boostId == boost_id && icon.amount == lv)
			{
				return 1;
			}
		}
		return 0;
	}
	#endregion

	#region Position
	/// <summary>
	/// For a multi-slot Main, the local position is the mean of the slots' parent positions
	/// relative to the first slot's parent, which centres it on its pair. Deco and DecoNothing then
	/// add their saved offset.
	/// </summary>
	void MoveToSlot(Decoration decoration, int slotIndex)
	{
		Vector3 insanePos = Vector3.zero;

		if (decoration.slots.Count > 1)
		{
			for (int i = 0; i < decoration.slots.Count; i++)
			{
				insanePos += decoration.slots[i].hint.transform.parent.position;
			}
			insanePos /= decoration.slots.Count;
			insanePos -= decoration.slots[0].hint.transform.parent.position;
		}

		if (decoration.type == DecoType.Deco || decoration.type == DecoType.DecoNothing)
		{
			// in case the box is flipped
			Vector3 localpos = decoration.offset;
			if (slots[slotIndex].hint.transform.parent.localScale.x <= 0.0f)
			{
				// A negative x scale on the slot parent mirrors the box, so the offset is mirrored
				// to stay on the same visual side.
				localpos.x = -localpos.x;
			}

			insanePos += localpos;

			if (decoration.type == DecoType.DecoNothing)
			{
				// A DecoNothing is raised by half its sprite height and given a lower z than its
				// base decoration, with a further step in z when it sits on a Main.
				insanePos.y += decoration.item.icon.sprite.height / 2f;
				insanePos.z -= 0.5f;

				if (decoration.slots[0].decoration.type == DecoType.Main)
				{
					insanePos.z -= 1f;
				}
			}
		}

		Transform t = decoration.item.transform;
		t.parent = slots[slotIndex].hint.transform.parent;
		t.localPosition = insanePos;
		t.localScale = Vector3.one;
		t.rotation = Quaternion.identity;
	}
	#endregion

	#region Animation
	/// <summary>
	/// Scales the item on x and y by the curve value over the curve's duration, keeping z at 1,
	/// then sets the curve's final value so the result does not depend on frame timing.
	/// </summary>
	IEnumerator Bounce(Transform tr)
	{
		AnimationCurve curve = CurveHelper.Instance.UIButtonUp;
		float lengthSec = CurveHelper.Instance.GetDuration(curve);

		Vector3 scaler = Vector3.one;
		float t = 0f;
		while (t < lengthSec)
		{
			float tval = curve.Evaluate(t);

			scaler = Vector3.one * tval;
			scaler.z = 1.0f;
			tr.localScale = scaler;
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		float eval = CurveHelper.Instance.GetLastValue(curve);
		scaler = Vector3.one * eval;
		scaler.z = 1.0f;
		tr.localScale = scaler;

		yield return null;
	}
	#endregion

	/// <summary>
	/// Packs each floored coordinate into 8 bits: bit 7 is the sign and bits 0 to 6 the magnitude,
	/// with x in the high byte and y in the low byte. For (3.7, -2.2), x floors to 3 and y to -3;
	/// -3 has bit 15 set, giving sign 0x80 and value 0x83, so the result is 0x0383. Magnitudes
	/// above 127 keep only their low 7 bits.
	/// </summary>
	public static int ConvertVec2ToInt(Vector2 posVec2)
	{
		int posX = Mathf.FloorToInt(posVec2.x);
		int posY = Mathf.FloorToInt(posVec2.y);
		int signMaskX = (posX & 0x8000) >> 8;
		int signMaskY = (posY & 0x8000) >> 8;
		posX = Mathf.Abs(posX) & 0x7f;
		posY = Mathf.Abs(posY) & 0x7f;
		posX |= signMaskX;
		posY |= signMaskY;
		return (posX << 8) | posY;
	}
	
	/// <summary>
	/// Reverses ConvertVec2ToInt: 0x0383 splits into 0x03 and 0x83, giving (3, -3).
	/// </summary>
	public static Vector2 ConvertIntToVec2(int posInt)
	{
		int posX = (posInt & 0xff00) >> 8;
		int posY = posInt & 0xff;
		int signMaskX = posX & 0x80;
		int signMaskY = posY & 0x80;
		posX = posX & 0x7f;
		posY = posY & 0x7f;
		posX = signMaskX == 0 ? posX : -posX;
		posY = signMaskY == 0 ? posY : -posY;
		return new Vector2(posX, posY);
	}
}
