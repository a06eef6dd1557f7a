/*
 * Looks up per-invite coin, elixir and diamond rewards and the friend and world ranking reward
 * boosts in a list of campaigns. Each method picks one campaign by its id and hands it, found or
 * null, to CampaignHelper.GetCampaignParam with a parameter name and a fallback value. The methods
 * share no state and can be called in any order, but each needs a non-null list because Find is
 * called on it directly.
 */
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public static class SocialHelper
{
    public static int GetCoinRewardAmount(List<CampaignDto> listCampaign)
    {
        // List.Find returns the first campaign with this id, so a later duplicate is ignored, and
        // it returns null when there is none.
        CampaignDto campaign = listCampaign.Find(p => p.CampaignId == eCampaignId.INVITE_COIN);
        // Each getter falls back to its GameDefinitions default when the campaign is absent or
        // lacks the named parameter.
        return CampaignHelper.GetCampaignParam(campaign, "CoinAmount", (int)GameDefinitions.DEF_PER_FRIEND_INVITE_COIN_REWARD_AMT);
    }

    public static int GetElixirRewardAmount(List<CampaignDto> listCampaign)
    {
        CampaignDto campaign = listCampaign.Find(p => p.CampaignId == eCampaignId.INVITE_ELIXIR);
        return CampaignHelper.GetCampaignParam(campaign, "ElixirAmount", (int)GameDefinitions.DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT);
    }

    public static int GetDiamondRewardAmount(List<CampaignDto> listCampaign)
    {
        CampaignDto campaign = listCampaign.Find(p => p.CampaignId == eCampaignId.INVITE_SUCCESS);
        return CampaignHelper.GetCampaignParam(campaign, "DiamondAmount", (int)GameDefinitions.DEF_PER_FRIEND_INVITE_DIAMOND_REWARD_AMT);
    }

    public static int GetFriendRankingRewardBoost(List<CampaignDto> listCampaign)
    {
        CampaignDto campaign = listCampaign.Find(p => p.CampaignId == eCampaignId.FRIEND_RANKING_EXTRA);
        // A boost of 1 is the default, so with no active campaign rewards stay unscaled.
        return CampaignHelper.GetCampaignParam(campaign, "BoostAmount", 1);
    }

    public static int GetWorldRankingRewardBoost(List<CampaignDto> listCampaign)
    {
        // This uses the same parameter name and fallback as the friend boost, and only the
        // campaign id differs.
        CampaignDto campaign = listCampaign.Find(p => p.CampaignId == eCampaignId.WORLD_RANKING_EXTRA);
        return CampaignHelper.GetCampaignParam(campaign, "BoostAmount", 1);
    }
}
