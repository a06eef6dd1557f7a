/*
 * Binds a leaderboard response to a dynamic scrolling list of UILeaderboard_Item rows. Initialize
 * stores the entries and player details, appends one slot per entry and scrolls near the local
 * player. The base list then calls OnCreateEntity and OnRemoveEntity as rows are bound and
 * released. Each update ticks every row's background and Rank4Vfx visibility. List movement
 * shrinks row backgrounds and notifies the parent panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Game.ServiceModel.Dtos;

public class UILeaderboard_Panel : UIListDynamic
{
    private List<LeaderboardDto.Entry> entries;
    private List<GetLeaderboardResponseDto.PlayerDetailsDto> playerDetails;
    private UILeaderboard parentPanel;

    public override void Awake()
    {
        Init();
        base.Awake();
    }

    public void Initialize(GetLeaderboardResponseDto response, UILeaderboard parentPanel)
    {
        this.parentPanel = parentPanel;

        // Clearing happens before the status check, so a null or failed response leaves an empty
        // list. entries and playerDetails keep their previous values.
        Clear();

        if (null == response || response.Status != OperationStatus.Success)
        {
            return;
        }

        entries = response.Leaderboard.Entries;
        playerDetails = response.PlayerDetails;
        
        Init();
        
        for(int i = 0; i < entries.Count; i++)
        {
            Append();
        }

        // Focuses the row before the local player. Index 0 and "not found" (-1) both clamp to 0.
        // E.g. player at index 5 focuses index 4.
        int idx = Math.Max(0, entries.FindIndex(e => e.PlayerId == Player.Instance.UserState.Summary.PlayerId) - 1);
        scrollView.FocusToIndex(idx, 0.5f);

        // Per-item update callbacks are enabled only after a successful setup.
        isEnableUpdateUICallBack = true;
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        UILeaderboard_Item data = (UILeaderboard_Item)entity;

        if (null == data)
        {
            return;
        }

        // Out-of-range indices, null entries and entries without a MainCharacter leave the row
        // unbound, since OnCreate reads MainCharacter.Id.
        if (idx < 0 || idx >= entries.Count)
        {
            return;
        }

        var entry = entries[idx];

        if (null == entry || null == entry.MainCharacter)
        {
            return;
        }

        data.OnCreate(entry, GetPlayerDetails(entry.PlayerId), scrollView.ViewSize);
    }

    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);
        for(int i = 0; i < _itemList.Count; i++)
        {
            UIBoxCommonDynamic.DynamicItem ditem = _itemList[i];
            UILeaderboard_Item entity = (UILeaderboard_Item)ditem.entity;
            if (entity != null)
            {
                entity.OnTick(deltaT);
                entity.HandleRank4Vfx(scrollView.ViewSize);
            }
        }
    }

    public override void OnChildrenMove(Vector2 pos)
    {
        base.OnChildrenMove(pos);
        for(int i = 0; i < _itemList.Count; i++)
        {
            UIBoxCommonDynamic.DynamicItem ditem = _itemList[i];
            UILeaderboard_Item entity = (UILeaderboard_Item)ditem.entity;
            if (entity != null)
            {
                entity.OnMove();
            }
        }
        parentPanel.OnListMove();
    }

    public override void OnRemoveEntity(UIEntity entity)
    {
        UILeaderboard_Item data = (UILeaderboard_Item)entity;

        if (null == data)
        {
            return;
        }

        data.OnRemove();
    }

    /// <summary>
    /// Linear search by PlayerId. Returns null when the player has no details, and OnCreate handles
    /// that case.
    /// </summary>
    private GetLeaderboardResponseDto.PlayerDetailsDto GetPlayerDetails(string playerId)
    {
        return playerDetails.Find(p => p.PlayerId == playerId);
    }
}
