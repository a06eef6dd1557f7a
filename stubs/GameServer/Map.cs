// Stands in for the service's map requests: claimmapreward, AreaCompleted and claimstampreward.
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo.Server
{
	public static class Map
	{
		public static void Register(GameServer server)
		{
			GameDataCommon data = server.Data.Tables;
			// The areas whose completion each account was given its ticket for.
			Dictionary<Account, HashSet<eAreaId>> completed = new Dictionary<Account, HashSet<eAreaId>>();

			// A map reward the clears unlocked (rolled then, PlayerHelper.PreRollProgressionReward) and not waiting for its
			// reset: its item given; it comes back rolled anew after its event area's repop time, or never without one.
			server.Add<ClaimMapReward, ClaimMapRewardResponseDto>("claimmapreward", (request, account) =>
			{
				long now = DateTime.UtcNow.Ticks;
				ProgressionDto area = account.Progression.Find(p => p.AreaId == request.areaId);
				ProgressionRewardDto reward = area == null ? null : area.UnlockedRewards.Find(r => r.Id == request.rewardPackId && r.RewardResetTicks <= now);
				if (reward == null)
				{
					return new ClaimMapRewardResponseDto { Status = OperationStatus.NotAvailable };
				}
				Stages.Give(account.Player, reward.RewardType, reward.RewardId, reward.RewardAmount, data, "ClaimMapReward");
				int repop = PlayerHelper.GetRepopTimeByEventId(request.areaId, request.rewardPackId.ToString(), data.ProgressionData);
				ProgressionRewardDto next = PlayerHelper.PreRollProgressionReward(request.rewardPackId, data.RewardPackData);
				next.RewardResetTicks = repop > 0 ? now + TimeSpan.FromSeconds(repop).Ticks : DateTime.MaxValue.Ticks;
				area.UnlockedRewards[area.UnlockedRewards.IndexOf(reward)] = next;
				reward.RewardResetTicks = next.RewardResetTicks;
				return new ClaimMapRewardResponseDto { Status = OperationStatus.Success, Reward = reward };
			});

			// An area whose boss stage is beaten gives one monster ticket, once.
			server.Add<AreaCompleted, AreaCompletedResponseDto>("AreaCompleted", (request, account) =>
			{
				if (!completed.ContainsKey(account))
				{
					completed[account] = new HashSet<eAreaId>();
				}
				List<ProgressionStageDto> stages = PlayerHelper.GetCompletedStagesByArea(request.areaId, account.Progression);
				bool bossBeaten = stages.Exists(s => s.AllMonsterDefeated && data.StageData.FindStage(s.Id) != null && data.StageData.FindStage(s.Id).Type == eStageTypeId.STY_BOSS);
				if (!bossBeaten || !completed[account].Add(request.areaId))
				{
					return new AreaCompletedResponseDto { status = OperationStatus.NotAvailable, monsterGachaTicketCount = account.Player.Inventory.MonsterGachaTicket };
				}
				InventoryHelper.AddTicket(account.Player.Id, account.Player.Inventory, 1, "AreaCompleted", eItemTypeId.MonsterGachaTicket);
				return new AreaCompletedResponseDto { status = OperationStatus.Success, monsterGachaTicketCount = account.Player.Inventory.MonsterGachaTicket };
			});

			// A stamp the player's stars reached (achieved at StageClear) and not claimed yet: its row's reward given.
			server.Add<ClaimStampReward, ClaimStampRewardResponseDto>("claimstampreward", (request, account) =>
			{
				StampItem stamp = account.Player.StampDto.achieved.Find(a => a.StarAmount == request.starCount && a.ClaimTicks == 0);
				StampItemProperty row = data.StampData.rows.Find(r => r.reqStarCount == request.starCount);
				if (stamp == null || row == null)
				{
					return new ClaimStampRewardResponseDto { status = OperationStatus.NotAvailable };
				}
				Stages.Give(account.Player, row.rewardTypeId, row.rewardId, row.rewardAmount, data, "ClaimStampReward");
				stamp.ClaimTicks = DateTime.UtcNow.Ticks;
				return new ClaimStampRewardResponseDto { status = OperationStatus.Success, player = account.Player, playerSummary = account.Summary };
			});
		}
	}
}
