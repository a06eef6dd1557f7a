/*
 * Dynamic list behind the reward info popup. Initialize clears the list, stores the entries and
 * appends one item more than there are entries. OnCreateEntity maps index 0 to a null placeholder
 * row and index n to entries[n − 1].
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UILeaderboardRewardInfo_Panel : UIListDynamic
{
    private List<LeaderboardDto.RewardsInfo.Entry> entries;

    public override void Awake()
    {
        Init();
        base.Awake();
    }

    public void Initialize(List<LeaderboardDto.RewardsInfo.Entry> entries)
    {
        Clear();

        this.entries = entries;
        Init();

        // For example, 4 entries give 5 appends, with indices 0 to 4.
        Append(); //Index 0
        for (int i = 0; i < entries.Count; ++i)
        {
            Append(); //Real list index
        }

        isEnableUpdateUICallBack = true;
    }

    public override void OnCreateEntity(UIEntity entity, int idx)
    {
        UILeaderboardRewardInfo_Item item = (UILeaderboardRewardInfo_Item)entity;
        if (null == item)
        {
            return;
        }

        if (idx == 0)
        {
            item.OnCreate(null);
            return;
        }

        int newidx = idx - 1;
        // Indices outside the stored entries leave the item unchanged.
        if (newidx < 0 || newidx >= entries.Count)
        {
            return;
        }

        LeaderboardDto.RewardsInfo.Entry entry = entries[newidx];

        item.OnCreate(entry);
    }
}
