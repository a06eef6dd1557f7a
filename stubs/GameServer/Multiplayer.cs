// Stands in for the service's multiplayer request: multiplayerstageclear.
using System.Linq;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class Multiplayer
	{
		public static void Register(GameServer server)
		{
			// The host sends every player's result: the game's rules score and rank them
			// (PlayerHelper.CalculateMultiplayerReward); each player kept gets the reward pack of its rank
			// (CalculateMultiplayerRewardPackId) rolled, and the stage cleared in its progression (AllMonsterDefeated, which
			// MultiplayerGetFarthestClearedStage reads; PlayerHelper.OnClearStage opens what follows).
			server.Add<MultiplayerStageClear, MultiplayerStageClearResponseDto>("multiplayerstageclear", (request, account) =>
			{
				GameDataCommon data = server.Data.Tables;
				MultiplayerStageClearResponseDto reply = new MultiplayerStageClearResponseDto { status = OperationStatus.Success };
				PlayerHelper.CalculateMultiplayerReward(request, ref reply, data);
				foreach (MultiplayerStageClearPlayerDto result in reply.result)
				{
					ProgressionRewardDto reward = PlayerHelper.PreRollProgressionReward(PlayerHelper.CalculateMultiplayerRewardPackId(request.StageId, result.RankingType), data.RewardPackData);
					result.Reward = reward.RewardType;
					result.RewardId = reward.RewardId;
					result.RewardAmount = reward.RewardAmount;
					Account player = Friends.FindPlayer(server, result.PlayerId);
					if (player != null)
					{
						Stages.Give(player.Player, reward.RewardType, reward.RewardId, reward.RewardAmount, data, "MultiplayerStageClear");
						ProgressionStageDto stage = PlayerHelper.GetStageDto(request.StageId, player.Progression);
						if (stage != null)
						{
							stage.AllMonsterDefeated = true;
						}
						PlayerHelper.OnClearStage(player.Progression, request.StageId, data, data.ProgressionData, data.RewardPackData);
					}
					System.Console.WriteLine("  MultiplayerStageClear " + request.StageId + ": " + result.PlayerId + " rank " + result.RankingOrder
						+ " score " + result.TotalScore + ", " + result.RewardAmount + " " + result.Reward);
				}
				reply.GetPlayerResponseDto = Players.Reply(account);
				return reply;
			});
		}
	}
}
