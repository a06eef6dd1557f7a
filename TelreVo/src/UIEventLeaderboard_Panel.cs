/*
 * Leaderboard list for the event. Initialize clears it, then either shows a play-once prompt or,
 * for a successful response, appends one row per entry and scrolls near the local player.
 * OnCreateEntity binds each row to its entry and to the player details with the same PlayerId.
 */
using System.Collections.Generic;

using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UIEventLeaderboard_Panel : UIListDynamic
{
	/////////////////////////////////////////////////
	// Public varibles.
	/////////////////////////////////////////////////
	public UITextMeshShadow textPlayOnce;
	/////////////////////////////////////////////////
	// Private varibles.
	/////////////////////////////////////////////////
	List<LeaderboardDto.Entry> entries;
	List<GetLeaderboardResponseDto.PlayerDetailsDto> playerDetails;

	/////////////////////////////////////////////////
	// Public methods.
	/////////////////////////////////////////////////
	public override void Awake()
	{
		Init ();

		base.Awake();
	}

	public void Initialize (GetLeaderboardResponseDto response, bool isShowPlayOnce)
	{
		// 리더 보드 이벤트를 업데이트 한다.
		Clear ();
		if(isShowPlayOnce)
		{
			textPlayOnce.SetActive(true);
			textPlayOnce.SetText("Please play at least once to register yourself to the Leaderboard!");
			return;
		}
		if (null == response || response.Status != OperationStatus.Success)
			return;
		entries = response.Leaderboard.Entries;
		playerDetails = response.PlayerDetails;
		Init ();
		for(int i = 0; i < entries.Count; ++i) {
			Append ();
		}
		// Focuses one row above the player's own, clamped at 0: a player at index 5 gives 4, at
		// index 0 gives 0, and a player not found (-1) gives 0.
		int idx = Mathf.Max(0, entries.FindIndex(e=>e.PlayerId == Player.Instance.UserState.Summary.PlayerId) - 1);

		scrollView.FocusToIndex(idx, 0.0f);

		isEnableUpdateUICallBack = true;
	}
	/////////////////////////////////////////////////
	// Override methods.
	/////////////////////////////////////////////////
	public override void OnCreateEntity(UIEntity entity, int idx)
	{
		// A direct cast throws for a non-null entity of another type, so only a null entity
		// reaches the return below.
		UIEventLeaderboard_Item slot = (UIEventLeaderboard_Item)entity;
		if(null == slot)
		{
			return;
		}

		if (idx < 0 || idx >= entries.Count)
			return;
		LeaderboardDto.Entry entry = entries [idx];
		slot.OnCreate (entry, GetPlayerDetails(entry.PlayerId), scrollView.ViewSize);
	}

	public override void OnRemoveEntity(UIEntity entity)
	{
		UIEventLeaderboard_Item slot = (UIEventLeaderboard_Item)entity;
		if(null == slot)
			return;
		slot.OnRemove ();
	}
		
	public void Refresh()
	{
		scrollView.RefreshView(false);
	}

	public void RefreshView()
	{
		scrollView.RefreshView(true);
	}

	public override void Clear ()
	{
		textPlayOnce.SetActive(false);
		base.Clear ();
	}
	/////////////////////////////////////////////////
	// Private methods.
	/////////////////////////////////////////////////
	GetLeaderboardResponseDto.PlayerDetailsDto GetPlayerDetails(string playerId) {
		// List.Find returns null when no details match, and the row then leaves that player's
		// profile unset.
		return playerDetails.Find (p => p.PlayerId == playerId);
	}
}
