/*
 * A dynamic scrolling list that binds one UIFriendList_Item per friend, plus a last-button row and
 * a hint row. Initialize resets the tracking lists, writes the count text, finds the first friend
 * that should show as new and appends friends.Count + 2 entries. Refresh then scrolls to that
 * friend. As rows are bound, OnCreateEntity records those showing the new badge in friendIdList
 * and viewedNewFriends, which UIFriendList reads when it is popped. OnUpdate passes every live row
 * to HandleRank4Vfx each frame, so character icons follow scrolling.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;

public class UIFriendList_Panel : UIListDynamic
{
	public List<Friend> friends 			= null;
	public UITextMeshShadow	textTotalFriend;
	public UITextMeshShadow	textMaxFriend;

	/// <summary>
	/// The index of the first friend to show as new, or -1 when there is none. ScrollToItem does
	/// nothing at -1.
	/// </summary>
	int newIndex;
	public List<string> friendIdList
	{
		get;
		private set;
	}

	public List<Friend> viewedNewFriends
	{
		get;
		private set;
	}

	public UIFriendList_Item.eFriendType friendType
	{
		get;
		private set;
	}

	public List<UIFriendList_Item> friendListItem
	{
		get;
		private set;
	}

	public override void Awake()
	{
		// Init runs before the base Awake.
		Init();
		base.Awake();
	}

	public void Initialize(List<Friend> friends, UIFriendList_Item.eFriendType type, int totalMaxFriend)
	{
		Clear();
		Init();
		newIndex = -1;
		friendIdList = new List<string>();
		viewedNewFriends = new List<Friend>();
		friendListItem = new List<UIFriendList_Item>();

		textTotalFriend.SetText(friends.Count.ToString());
		textMaxFriend.SetText("/ " + totalMaxFriend);

		friendType = type;
		this.friends = friends;
		getNewList();

		for(int friendIndex = 0 ; friendIndex < friends.Count ; friendIndex++)
		{
			Append();
		}

		// Two extra entries follow the friends: index friends.Count is the last-button row and the
		// next one is the hint row.
		Append();
		Append();
	}

	void ScrollToItem()
	{
		if(null == scrollView || newIndex == -1)
			return;

		scrollView.FocusToIndex(newIndex, 1f);
	}

	/// <summary>
	/// Uses the same new rule as UIFriendList_Item. For example, if the friends at 3 and 7 are
	/// flagged new but 3 is in the saved list, newIndex becomes 7.
	/// </summary>
	void getNewList()
	{
		NewFlags flags = PlayerState.GetNewFlags();
		for (int i = 0; i < friends.Count; i++)
		{
			Friend friend = friends[i];

			bool isShowNew = false;
			int index = -1;
			if (friendType == UIFriendList_Item.eFriendType.BEST_FRIEND)
			{
				isShowNew = friend.Dto.IsNewFriend;

				index = flags.LastNewBestFriendList.FindIndex(l => l == friend.Dto.PlayerId);
			}
			else if (friendType == UIFriendList_Item.eFriendType.FOLLOW)
			{
				isShowNew = friend.Dto.IsNewFollowing;

				index = flags.LastNewFollowingList.FindIndex(l => l == friend.Dto.PlayerId);
			}
			else 
			{
				isShowNew = friend.Dto.IsNewFollower;
				index = flags.LastNewFollowerList.FindIndex(l => l == friend.Dto.PlayerId);
			}

			if (index >= 0)
				isShowNew = false;

			if (isShowNew && newIndex == -1)
				newIndex = i;
		}
	}

	public void Refresh()
	{
		ScrollToItem();
	}

	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		UIFriendList_Item listItem		= entity as UIFriendList_Item;
		if (null == listItem)
		{
			return;
		}

		// With 4 friends, indices 0 to 3 are friend rows, 4 is the last-button row and 5 is the
		// hint row.
		if (idx == friends.Count)		//last
		{
			listItem.OnCreate(null, UIFriendList_Item.eItemType.LAST_BUTTON, friendType, friends.Count, this, idx);
		}
		else if (idx == friends.Count + 1) //Hint Response
		{
			listItem.OnCreate(null, UIFriendList_Item.eItemType.HINT, friendType, friends.Count, this, idx);
		}
		else if (idx < friends.Count)
		{
			Friend friend			= friends[idx];
			// A null friend leaves the row without OnCreate and skips HandleRank4Vfx.
			if (null == friend)
			{
				return;
			}
			listItem.OnCreate(friend, UIFriendList_Item.eItemType.FRIEND, friendType, friends.Count, this, idx);

			// isShowNew was just set by OnCreate, so this records the badge state for this
			// binding.
			if (listItem.isShowNew)
			{
				friendIdList.Add(friend.Dto.PlayerId);
				viewedNewFriends.Add(friend);
			}

			friendListItem.Add(listItem);
		}

		listItem.HandleRank4Vfx(scrollView.ViewSize);
	}

	public override void OnRemoveEntity(UIEntity entity)
	{
		UIFriendList_Item listItem		= entity as UIFriendList_Item;
		if (null == listItem)
		{
			return;
		}

		// Removed from tracking before OnRemove resets the row.
		friendListItem.Remove(listItem);

		listItem.OnRemove();
	}

	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);

		// Checks every bound row each frame, so icons load or release as the view scrolls.
		for (int index = 0; index < _itemList.Count; index++)
		{
			UIBoxCommonDynamic.DynamicItem item = _itemList[index];
			UIFriendList_Item listItem = item.entity as UIFriendList_Item;
			if (null != listItem)
			{
				listItem.HandleRank4Vfx(scrollView.ViewSize);
			}
		}
	}
}
