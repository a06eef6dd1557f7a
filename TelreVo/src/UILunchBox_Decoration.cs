/*
 * A lunch box decoration button where a tap opens the decoration info panel and a long enough
 * drag, in decoration mode only, picks up a copy of the button. While the copy is carried, this
 * original is dimmed with its collider off, and the center box's decoration slot is given the
 * copy. Drop is passed to the center box; cancel clears the slot and removes this decoration.
 */
using UnityEngine;
using TelreVo.Game.Shared;

public class UILunchBox_Decoration : UIButton
{
	public UIBoostIcon icon;

	[System.NonSerialized]
	public int slotIndex = -1;

	public GameObject deleteIndicator;
	public GameObject iconDeco;

	/// <summary>
	/// Pickup starts only once the summed drag path reaches this length, so small jitter during a
	/// tap still counts as a click.
	/// </summary>
	float dragThreshold = 15.0f;
	float dragDistance;

	public override void Start()
	{
		base.Start();

		AddUniqueEventHandler(OnItemClick);
	}

	public override bool OnDown(Vector2 pos)
	{
		// Reset on each press so travel from an earlier gesture does not carry over.
		dragDistance = 0f;
		return base.OnDown(pos);
	}

	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		// Sums delta lengths, so back-and-forth motion counts: drags of 10 and then -10 give 20,
		// which passes 15 even though the pointer ends where it started.
		dragDistance += delta.magnitude;
		return base.OnDrag(pos, delta);
	}

	public override bool AllowPickupOnDrag()
	{
		return dragDistance >= dragThreshold;
	}

	public override UIEntity OnPickup()
	{
		UILunchBox boxUi = GuiManager.Instance.GetUILunchBox();
		if (boxUi == null || !boxUi.centerBox.isDecorationMode)
			return null;

		GameObject go = Instantiate(gameObject) as GameObject;
		go.transform.parent = null;
		go.SetActive(true);

		// The copy loses its collider so it does not take pointer hits while it is carried.
		BoxCollider2D boxCollider = go.GetComponent<BoxCollider2D>();
		if (boxCollider != null)
		{
			Destroy(boxCollider);
		}
		UILunchBox_Decoration ui = go.GetComponent<UILunchBox_Decoration>();
		
		// Matching the world scale keeps the copy the same size on screen after it is unparented.
		ui.transform.SetLossyScale(transform.lossyScale);
		ui.transform.rotation = Quaternion.identity;
		
		ui.icon.Set(icon.boostId, icon.amount);

		var parent = GuiManager.Instance.GetUILunchBox();
		if(parent != null)
		{
			SetShadowMode(true);
			parent.centerBox.decoSlot.Refresh(this.icon.boostId, ui);
		}

		return ui;
	}
	
	public override void OnPickupUpdate()
	{
		base.OnPickupUpdate();

		if(deleteIndicator == null)
			return;

		var parent = GuiManager.Instance.GetUILunchBox();
		if(parent == null)
			return;

		// The delete indicator shows only while the carried copy is away from every slot.
		var isNearASlot = parent.centerBox.decoSlot.isNearASlot();
		if(isNearASlot)
		{
			if(deleteIndicator.gameObject.activeSelf)
			{
				deleteIndicator.gameObject.SetActive(false);
			}
		}
		else
		{
			if(deleteIndicator.gameObject.activeSelf == false)
			{
				deleteIndicator.gameObject.SetActive(true);
			}
		}
	}

	public override bool OnDrop(UIEntity drop_ent)
	{
		SetShadowMode(false);

		var parent = GuiManager.Instance.GetUILunchBox();
		if(parent != null)
		{
			parent.centerBox.OnDrop(drop_ent);
		}

		return false;
	}

	public override void OnCancelPickup(UIEntity drop_ent)
	{
		base.OnCancelPickup(drop_ent);

		var parent = GuiManager.Instance.GetUILunchBox();
		if(parent != null)
		{
			parent.centerBox.decoSlot.Refresh(0, null);
			parent.centerBox.decoSlot.RemoveDecoration(this, true);
		}
	}

	void OnItemClick(UIButton btn)
	{
		var itemUi = btn as UILunchBox_Decoration;
		var decoUi = GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_DECORATION, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null, null, null) as UIDecoration;
		if (decoUi != null)
		{
			decoUi.infoMode = true;
			decoUi.decorationSlotIndex = itemUi.slotIndex;
			decoUi.Set(itemUi.icon.boostId, itemUi.icon.amount);
			decoUi.hintText.SetActive(false);	
		}
	}

	public void SetShadowMode(bool on)
	{
		if(on)
		{
			icon.sprite.color = (Color.white / 2f);
			collider2D.enabled = false;
		}
		else
		{
			icon.sprite.color = (Color.white);
			collider2D.enabled = true;
		}
	}
}
