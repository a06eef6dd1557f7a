/*
 * Two small checks on shared code: a campaign from the service sets the invite coin reward, while
 * the elixir reward, which has no campaign, keeps its game default; and a ReplayStream refuses
 * writes past its capacity.
 */
using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Xunit;

namespace TelreVo.Tests
{
    public class LibrariesTests
    {
        [Fact]
        public void CampaignParamsFromTheServiceSetTheInviteRewardsAndMissingOnesKeepTheDefault()
        {
            var campaigns = JSONWrapper.Deserialize<GetCampaignResponseDto>(
                "{\"Campaigns\":[{\"CampaignId\":\"INVITE_COIN\",\"CampaignParam\":{\"CoinAmount\":30}}]}").Campaigns;
            Assert.Equal(30, SocialHelper.GetCoinRewardAmount(campaigns));
            Assert.Equal((int)GameDefinitions.DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT, SocialHelper.GetElixirRewardAmount(campaigns));
        }

        [Fact]
        public void ReplayStreamRefusesWritesPastItsCapacity()
        {
            var full = new ReplayStream(4);
            full.WriteUInt(1u);
            // The uint fills all four bytes, so one more byte is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => full.WriteByte(1));
        }
    }
}
