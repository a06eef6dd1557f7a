/*
 * List row for one reward tier. OnCreate takes an entry, or null for a hidden placeholder, and
 * sizes the row's box collider: short for the placeholder, 180 high for a normal tier and 290 high
 * for a tier with a world-ranking invite. It then shows the rank range and fills the reward slots.
 */
using TelreVo;
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UILeaderboardRewardInfo_Item : UIEntity
{
    static Vector2 DummyCollisionSize = new Vector2(973f, 50f);
    static Vector2 DefaultCollisionSize = new Vector2(973f, 180f);
    static Vector2 WorldInviteCollisionSize = new Vector2(973f, 290f);

    public UIRank rankDisplay;
    public UIRankReward[] rankRewards;
    public UITextMeshShadow worldRankingInvitation;

    private LeaderboardDto.RewardsInfo.Entry entry;

    public void OnCreate(LeaderboardDto.RewardsInfo.Entry newEntry)
    {
        var coll = gameObject.collider2D as BoxCollider2D;

        if (newEntry == null) {
            this.entry = null;
            SetActive(false);
            coll.size = DummyCollisionSize;

            return;
        }
        // Passing the same entry reference again skips all rebuilding.
        if (this.entry == newEntry) return;

        this.entry = newEntry;
        coll.size = entry.WorldRankingInvite ? WorldInviteCollisionSize : DefaultCollisionSize;

        worldRankingInvitation.SetActive(entry.WorldRankingInvite);
        SetRankRewards();

        rankDisplay.SetActive(true);
        rankDisplay.Initialize(entry.FromRank, entry.ToRank);
    }

    void SetRankRewards()
    {
        // All slots are zeroed first, so slots beyond the entry's reward count stay empty; for
        // example, 3 slots with 2 rewards leaves the third at (0, 0, 0).
        for (int i = 0; i < rankRewards.Length; ++i) {
            rankRewards[i].Initialize(0, 0, 0);
        }

        int count = Mathf.Min(rankRewards.Length, entry.Rewards.Count);
        for (int i = 0; i < count; ++i) {
            var reward = entry.Rewards[i];
            rankRewards[i].Initialize(entry.FromRank, reward.ItemType, reward.Amount);
        }
    }
}
