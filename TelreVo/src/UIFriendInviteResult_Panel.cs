/*
 * Lays out the invite result list: a header, a grid of friends that were invited and, below a
 * description, a grid of those that failed. ProccessInfo appends one item per id to each grid,
 * starts its profile lookup and then sizes the success grid. SetViewRect positions the parts top
 * to bottom from those grid sizes and sets the scroll content height.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIFriendInviteResult_Panel : UIBoxCommon
{
	#region Properties
	private bool init;
	#endregion

	public UIEntity header;

	public UIGrid friendInviteSuccessGrid;
	public UIGrid friendInviteFailedGrid;

	public Transform friendInviteFailedDesc;

	public List<string> friends;
	public List<string> failedFriends;

	#region Unity Events
	public override void Awake()
	{
		base.Awake();

		Init();
	}
	#endregion

	#region Operations
	public override void Init()
	{
		base.Init();

		if (!init)
		{
			init = true;

			// Clear then Append leaves the header as the only entity of the list, once per
			// instance.
			Clear();
			Append(header);
		}
	}

	public override void SetViewRect(Vector2 cur_pos, Rect view_rect, bool force)
	{
		// Layout moves cur_pos down from the top in steps. It drops 400 first, then the header
		// height less 200 after the header. It drops the success grid height plus 150 before the
		// failed description, and 50 more before the failed grid.
		var nextYoffset = 400f;
		cur_pos.y -= nextYoffset;

		// Set position of header.
		var headerPos = header.transform.position;
		headerPos.y = view_rect.yMax + cur_pos.y;
		header.transform.position = headerPos;


		// Set position of success grid
		headerPos.y = view_rect.yMax + cur_pos.y + 100;
		headerPos.z = friendInviteSuccessGrid.itemAnchorTransform.position.z;
		friendInviteSuccessGrid.itemAnchorTransform.position = headerPos;
		
		cur_pos.y -= header.GetSize().y - 200;

		var successGridPos = cur_pos;
		successGridPos.x = -(friendInviteSuccessGrid.itemObject.GetSize().x + friendInviteSuccessGrid.padding.x / 2);
		friendInviteSuccessGrid.SetViewRect(successGridPos, view_rect, force);

		cur_pos.y -= GetGridSize(friendInviteSuccessGrid).y;
		cur_pos.y -= 150;

		// Set position of failed grid
		headerPos = cur_pos;
		headerPos.y += view_rect.yMax;
		headerPos.z = friendInviteFailedDesc.position.z;
		friendInviteFailedDesc.position = headerPos;

		cur_pos.y -= 50;
		
		var failedGridPos = cur_pos;
		failedGridPos.x = -(friendInviteFailedGrid.itemObject.GetSize().x + friendInviteFailedGrid.padding.x / 2);
		friendInviteFailedGrid.SetViewRect(failedGridPos, view_rect, force);

		if (scrollView != null)
		{
			Vector2 contentSize = GetSize();
			// Content height spans from the top to the end of the failed grid, less 800.
			contentSize.y = view_rect.yMax - cur_pos.y + GetGridSize(friendInviteFailedGrid).y - 800;
			scrollView.ContentSize = contentSize;
		}
		
		base.SetViewRect(cur_pos, view_rect, force);
	}

	public void Refresh()
	{

		scrollView.RefreshView();
	}

	public override bool Remove(UIEntity e)
	{
		return base.Remove(e);
	}

	#endregion

	
	public void ProccessInfo()
	{
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
		// Both lists must be non-null. Each item fetches its name and picture asynchronously, so
		// the wait panel closes before those arrive.
		for (int a = 0; a < friends.Count; a++)
		{
			GameObject obj = friendInviteSuccessGrid.Append();
			UIFriendInviteResult_Item item = obj.GetComponent<UIFriendInviteResult_Item>();
			item.GetInfo(friends[a]);
		}

		for (int a = 0; a < failedFriends.Count; a++)
		{
			GameObject obj = friendInviteFailedGrid.Append();
			UIFriendInviteResult_Item item = obj.GetComponent<UIFriendInviteResult_Item>();
			item.GetInfo(failedFriends[a]);
		}

		// The success grid's background and collider are sized from a base of 450 plus its rows.
		Vector2 size = this.GetGridSize(friendInviteSuccessGrid, 450.0f);

		friendInviteSuccessGrid.GetComponent<ex3DSprite>().height = size.y;
		friendInviteSuccessGrid.GetComponent<BoxCollider2D>().size = size;

		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
	}

	private Vector2 GetGridSize(UIGrid grid, float yOffset = 0.0f)
	{
		// Rows round up: 5 items at 2 per line make 3 rows, giving yOffset + 3 item heights + 2
		// paddings. With no items it is just yOffset, and the width keeps the collider's.
		int lines = Mathf.CeilToInt((float)grid.GetItemCount() / grid.noOfItemPerLine);
		Vector2 size = grid.GetComponent<BoxCollider2D>().size;
		size.y = yOffset;
		if (lines > 0)
		{
			size.y += (grid.itemObject.GetSize().y * lines + grid.padding.y * (lines - 1));
		}

		return size;
	}
}
