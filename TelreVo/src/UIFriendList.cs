/*
 * Shows one of three friend lists (best friends, follows or followers) and keeps track of which
 * entries marked new the player has seen. Initialize picks the list kind and caches its maximum
 * count and its count of new entries. OnPreShow sets the texts, and OnShow calls Refresh, which
 * opens the wait panel, fetches friends through Friends.GetFriends and passes them to the child
 * UIFriendList_Panel. When the panel is popped, it saves the new entries the rows displayed,
 * lowers the stored new total and passes the seen IDs to Friends.UpdateFriendNewNotification.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;

public class UIFriendList : UIPanel
{
	public UITextMeshShadow title;
	public UITextMeshShadow desc;

	public GameObject iconBestFriend;
	public GameObject iconFollow;
	public GameObject iconFollower;

	public UIFriendList_Panel 	friendList;

	/// <summary>
	/// Static, so every instance shares it. OnFocus reloads the list and clears it when it is true,
	/// and Initialize resets it.
	/// </summary>
	public static bool RefreshList
	{ 
		get; 
		set; 
	}

	bool bestFriends = false;
	bool follows = false;
	bool followers = false;
	UIFriendList_Item.eFriendType friendType;
	eLocalizationId titleId;
	eLocalizationId descId;
	int totalMaxFriend;
	int totalNewNotification;

	public void Initialize(eLocalizationId titleId, eLocalizationId descId, bool bestFriends, bool follows, bool followers)
	{
		RefreshList = false;
		this.bestFriends = bestFriends;
		this.follows = follows;
		this.followers = followers;

		iconBestFriend.SetActive(false);
		iconFollow.SetActive(false);
		iconFollower.SetActive(false);

		// The flags are checked in order, so if more than one is true the best-friend kind wins,
		// and if none is true the followers kind is used.
		if (bestFriends)
		{
			friendType = UIFriendList_Item.eFriendType.BEST_FRIEND;
			totalMaxFriend = (int) GameDefinitions.DEF_FRIEND_MAX_COUNT;
			iconBestFriend.SetActive(true);
			// This is a snapshot taken at Initialize. OnPopped subtracts the rows that showed as
			// new from it.
			totalNewNotification = Friends.totalNewFriend;
		}
		else if (follows)
		{
			friendType = UIFriendList_Item.eFriendType.FOLLOW;
			totalMaxFriend = (int) GameDefinitions.DEF_FOLLOWING_MAX_COUNT;
			iconFollow.SetActive(true);
			totalNewNotification = Friends.totalNewFollowing;
		}
		else
		{
			friendType = UIFriendList_Item.eFriendType.FOLLOWERS;
			totalMaxFriend = (int) GameDefinitions.DEF_FOLLOWER_MAX_COUNT;
			iconFollower.SetActive(true);
			totalNewNotification = Friends.totalNewFollower;
		}
		this.titleId = titleId;
		this.descId = descId;
	}

	public override void OnPreShow()
	{
		title.SetText(titleId);
		desc.SetText(descId);
	}

	public override void OnShow()
	{
		Refresh();
	}

	public override void Refresh()
	{
		base.Refresh();

		// The wait panel stays open until one of the two GetFriends callbacks closes it.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

		bool areNewFriendsRetrieved = true;
		// Only the flags that are set count here. For example, a best-friend list with
		// Friends.totalNewFriend at 0 passes false, and any other case passes true.
		if ((bestFriends && Friends.totalNewFriend == 0) || (follows && Friends.totalNewFollowing == 0) || (followers && Friends.totalNewFollower == 0))
			areNewFriendsRetrieved = false;

		Friends.GetFriends(bestFriends, follows, followers, areNewFriendsRetrieved, (List<Friend> friends) =>
		{
			// The list must be built before friendList.Refresh, because Refresh scrolls to the
			// first new row that Initialize found.
			friendList.Initialize(friends, friendType, totalMaxFriend);

			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			friendList.Refresh();
		},
		() => 
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
		});
	}

	public override void OnFocus()
	{
		base.OnFocus();
		if (RefreshList)
		{
			Refresh();
			RefreshList = false;
		}
	}

	public override void OnPopped()
	{
		base.OnPopped();
		// The list is cleared first, and then the tracking lists are read. Those lists are only
		// replaced by the next friendList.Initialize.
		friendList.Clear();

		// Each saved friend lands in the player's last-new list for this kind, so its row stops
		// showing as new when the list is next built.
		for (int i = 0; i < friendList.viewedNewFriends.Count; i++)
			PlayerState.UpdateLastNewFriendList(friendType, friendList.viewedNewFriends[i], true);

		// Example: 5 new entries at Initialize and 2 rows that showed as new give 3. Rows the
		// player clicked are still counted, because a click removes them only from
		// viewedNewFriends.
		int newTotalNewNotification = totalNewNotification - friendList.friendIdList.Count;

		Friends.UpdateTotalNew(bestFriends, follows, followers, newTotalNewNotification);
		
		// With no new rows, Friends.UpdateFriendNewNotification is not called at all.
		if (friendList.friendIdList.Count > 0)
		{
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			Friends.UpdateFriendNewNotification(bestFriends, follows, followers, friendList.friendIdList, () => 
			{
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
			},
			() =>
			{
				// On failure, a message box is shown, and the wait panel closes only once the box
				// is dismissed.
				UIMessageBox.Open("ERROR", "Failed to update seen NEW in Friend List", false, delegate() 
				{
					GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
				});
			});
		}
	}

	void HandleError()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
	}

}
