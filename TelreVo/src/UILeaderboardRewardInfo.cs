/*
 * Reward info popup: Initialize only stores the rewards table, and OnPreShow renders it, so
 * Initialize has to run before the panel is shown. The max-reward list fills the coin-or-diamond
 * and medal numbers. The last entry's ToRank fills the participants text, and all entries go to
 * the dynamic reward list.
 */
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class UILeaderboardRewardInfo : UIPanel
{
    public UILeaderboardRewardInfo_Panel rewardList;
    public UIGraphicNumber maxRankCoinReward;
    public UITextMeshShadow maxRankLabel;
    public UITextMeshShadow participantsLabel;
    public UIGraphicNumber maxMedalReward;

    private LeaderboardDto.RewardsInfo rewardsInfo;

    public void Initialize(LeaderboardDto.RewardsInfo rewardsInfo)
    {
        this.rewardsInfo = rewardsInfo;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();

        Localization localization = GameData.Instance.Localization;
        // Max rank reward as defined in the first list
        for (int i = 0; i < rewardsInfo.MaxRewardList.Count; ++i)
        {
            LeaderboardDto.Reward reward = rewardsInfo.MaxRewardList[i];

            // Coin and diamond share one number display, so if both are listed the later one wins;
            // other item types are ignored. Each optional widget is null-checked, so a prefab may
            // leave any of them unset.
            switch (reward.ItemType)
            {
                case eItemTypeId.Coin:
                case eItemTypeId.Diamond:
                    if (maxRankCoinReward != null)
                    {
                        maxRankCoinReward.SetNumber(reward.Amount);
                        if (maxRankLabel != null)
                            maxRankLabel.SetText(localization.GetWithArgs(eLocalizationId.MightyKnights_BestFriendPopupName, "1"));
                    }
                    break;
                case eItemTypeId.Medal:
                    if (maxMedalReward != null)
                        maxMedalReward.SetNumber(reward.Amount);
                    break;
            }   
        }

        if (participantsLabel != null)
        {
            // The last entry's ToRank is used as the largest friend count in the condition text.
            var maxFriends = rewardsInfo.Entries[rewardsInfo.Entries.Count - 1].ToRank;
            participantsLabel.SetText(localization.GetWithArgs(eLocalizationId.MightyKnights_BestFriendPopupCondition, maxFriends));
        }



        rewardList.Initialize(rewardsInfo.Entries);
    }
}
