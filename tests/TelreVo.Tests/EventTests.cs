using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The candy event from the map (StagePlayTests' player and server, a candy event campaign on offer): the urn opens
	/// the event's hub, its play button the stage ranks, a rank its stage; the stage won, the candy the server gives is
	/// counted into the result's total, the hub shows it and the world's candy board ranks the player by it. Off screen
	/// the urn is reached by its marker; the hub's shop sells its rows for candy, its inbox holds the candy tickets of
	/// the other players' won event stages with the player's block.
	/// </summary>
	[Collection("Host")]
	public class EventTests
	{
		/// <summary>
		/// StagePlayTests' player and server with a candy event campaign on offer (20% for friends).
		/// </summary>
		static StagePlayTests WithTheEvent()
		{
			StagePlayTests play = new StagePlayTests();
			play.server.Store.Campaigns.Add(new CampaignDto
			{
				CampaignId = eCampaignId.CANDY_EVENT, StartDate = "2020-01-01T00:00:00.000Z", EndDate = "2099-12-31T23:59:59.000Z", Enabled = true,
				CampaignParam = new Dictionary<string, object> { { "eAreaId", "ABS_EVENT01_AREA01_00" }, { "MultiplierFriendPercentage", 20 } }
			});
			// No campaigns shown yet in this process, as at the start (another test's may linger in the static manager).
			typeof(CampaignManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			return play;
		}

		/// <summary>
		/// From the start to the map with the urn shown: the campaigns come after the map's first load, so the urn shows
		/// when the map loads again, as after a stage.
		/// </summary>
		static UIEventPot MapWithTheUrn(StagePlayTests play)
		{
			play.StartToMap();
			Assert.True(Host.RunUntil(() => CampaignManager.instance.HasCampaign(eCampaignId.CANDY_EVENT), 600));
			GameStateManager.Instance.LoadStage("Main", new WorldGameState());
			Assert.True(Host.RunUntil(() => World.Instance != null && CandyEventManager.Instance.MagicalUrn != null && CandyEventManager.Instance.MagicalUrn.gameObject.activeSelf, 1800));
			Host.Run(180);
			return CandyEventManager.Instance.MagicalUrn;
		}

		/// <summary>
		/// The urn tapped (on screen) to open the event's hub.
		/// </summary>
		static UIEventMain OpenTheHub()
		{
			StagePlayTests.Tap("urnButton");
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN) != null, 300));
			Host.Run(120);
			return (UIEventMain)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN);
		}

		/// <summary>
		/// The ended event's results as the server gives them: the boards of the types given, each showing its result;
		/// the player is on the board of the type ranked only, third.
		/// </summary>
		static void EventResults(StagePlayTests play, eRankingId ranked, params eRankingId[] boards)
		{
			play.server.Add<GetLeaderboards, GetLeaderboardsResponseDto>("GetLeaderboards", (request, account) => new GetLeaderboardsResponseDto
			{
				Status = OperationStatus.Success,
				ResponseList = new List<eRankingId>(boards).ConvertAll(type => new GetLeaderboardResponseDto
				{
					Status = OperationStatus.Success, Summary = account.Summary, ShowCandyFriendRankingResult = true, ShowCandyWorldRankingResult = true,
					Leaderboard = new LeaderboardDto { Type = type, Entries = type == ranked ? new List<LeaderboardDto.Entry> { new LeaderboardDto.Entry { PlayerId = account.Summary.PlayerId, Rank = 3 } } : new List<LeaderboardDto.Entry>() }
				})
			});
		}

		[Fact]
		public void AWonEventStagesCandyIsCountedShownAndRanked()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				MapWithTheUrn(play);
				OpenTheHub();
				StagePlayTests.Tap("btnPlay");
				Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_SELECT_STAGE) != null, 300));
				Host.Run(60);
				StagePlayTests.Tap("stageRankButton");
				Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_STAGE_GOAL) != null, 1200));
				Host.Run(120);
				StagePlayTests.Tap("begin");
				Assert.True(Host.RunUntil(() => TelreVo.Stage.Current.State == StageState.Play, 1800));
				Assert.True(TelreVo.Stage.Current.IsCandyEvent);
				// The monster is knocked down by the player's hits and finished by a tap; the panels before the result are closed.
				StagePlayTests.KnockDownEveryMonster();
				int candy = TelreVo.Stage.Current.Candy + 10 + (TelreVo.Stage.Current.Candy + 10) * 20 / 100;
				Assert.Equal(candy, play.account.Player.Inventory.Candy);
				UIEventResult result = null;
				for (int i = 0; i < 60 && (result == null || !result.btnOk.gameObject.activeSelf); i++)
				{
					Host.Run(120);
					result = (UIEventResult)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_RESULT);
					UIPanel top = Array.Find(UnityEngine.Object.FindObjectsOfType<UIPanel>(), p => p != result && p.btnClose != null && p.btnClose.gameObject.activeInHierarchy);
					if (top != null)
						StagePlayTests.Tap(top.btnClose.transform);
					else if (GameObject.Find("tapInput") != null || GameObject.Find("PanelTapHandler") != null)
						StagePlayTests.Tap(GameObject.Find("tapInput") != null ? "tapInput" : "PanelTapHandler");
				}
				Assert.True(result.btnOk.gameObject.activeSelf);
				Assert.Equal(candy, result.graphicTotalCandy.value);
				StagePlayTests.Tap("btnOk");
				// Back on the map with the hub open again: the candy, then the world's candy board.
				Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN) != null && World.Instance != null, 2400));
				Host.Run(180);
				UIEventMain hub = (UIEventMain)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN);
				Assert.Equal(candy, hub.currentCandy.value);
				StagePlayTests.Tap("btnTab[3]");
				Assert.True(Host.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<UIEventLeaderboard_Item>(), r => r.gameObject.activeInHierarchy), 300));
				UIEventLeaderboard_Item row = Array.Find(UnityEngine.Object.FindObjectsOfType<UIEventLeaderboard_Item>(), r => r.gameObject.activeInHierarchy);
				Assert.Equal(candy, row.score.value);
				Assert.Equal("1", row.rankDisplay.rankLabel.GetComponent<TextMesh>().text);
				Assert.Empty(Host.Exceptions);
			}
		}

		[Fact]
		public void TheUrnsMarkerOffScreenBringsTheUrnBackToOpenTheHub()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				UIEventPot urn = MapWithTheUrn(play);
				// The map dragged away from the urn: it shrinks into its marker at the screen's edge, at the portrait size
				// that the map's screen panel's orientation gives it.
				World.Instance.MoveTo(new Vector2(urn.CurrentPosition.x + 3000f, urn.CurrentPosition.y));
				Host.Run(10);
				Assert.True(urn.border.gameObject.activeSelf);
				Assert.Equal(0.2f, urn.transform.localScale.x, 3);
				StagePlayTests.Tap("btnBorder");
				// The camera eases onto the urn for a second.
				Assert.True(Host.RunUntil(() => !urn.border.gameObject.activeSelf, 120));
				Host.Run(60);
				// The hub's bonus shows the friends' share as its text gave it.
				Assert.Equal("20%", OpenTheHub().graphicBonus.valueText);
			}
		}

		[Fact]
		public void TheEventShopSellsARowForCandyAndShowsItsGroupsNextNumber()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				InventoryDto inventory = play.account.Player.Inventory;
				inventory.Candy = 15;
				MapWithTheUrn(play);
				UIEventMain hub = OpenTheHub();
				UIEventShop_Item medal = Array.Find(hub.shopPanel.GetComponentsInChildren<UIEventShop_Item>(), i => i.textItemName.GetComponent<TextMesh>().text == "MSG_NAME_Medal");
				Assert.Equal(10, medal.graphicPrice.value);
				StagePlayTests.Tap(medal.btnPurchase.transform);
				Assert.True(Host.RunUntil(() => inventory.EventShopPurchased.Contains("SHP_EVENT01_ITEM_003_01"), 300));
				Host.Run(180);
				Assert.Equal(5, inventory.Candy);
				Assert.Equal(1, inventory.Medal);
				Assert.Equal(5, hub.currentCandy.value);
				Assert.Equal(20, medal.graphicPrice.value);
				Assert.Empty(Host.Exceptions);
			}
		}

		[Fact]
		public void AnotherPlayersWonEventStageWithThePlayersBlockSendsItATicketToClaim()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				Account other = Players.Create(new CreateUser { Username = "other", Password = "other" }, play.server.Data, 2);
				play.server.Store.Add(other);
				TelreVo.Server.Events.Clear(play.server, other, new StageClear { StageId = eStageId.SBS_EVENT01_STAGE01, FriendPlayerId = play.account.Summary.PlayerId },
					play.server.Data.Tables.StageData.FindStage(eStageId.SBS_EVENT01_STAGE01), new StageClearResponseDto());
				MapWithTheUrn(play);
				Assert.Equal(1, CandyEventManager.Instance.TotalMessages);
				UIEventMain hub = OpenTheHub();
				StagePlayTests.Tap("btnTab[1]");
				Assert.True(Host.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<UIEventInbox_Item>(), i => i.gameObject.activeInHierarchy), 300));
				UIEventInbox_Item message = Array.Find(UnityEngine.Object.FindObjectsOfType<UIEventInbox_Item>(), i => i.gameObject.activeInHierarchy);
				Assert.Equal("MSG_NAME_SBS_EVENT01_STAGE01 CLEAR!", message.textClear.GetComponent<TextMesh>().text);
				StagePlayTests.Tap(message.btnClaim.transform);
				Assert.True(Host.RunUntil(() => play.account.Player.Inventory.CandyTicket == 1, 300));
				Host.Run(60);
				Assert.Empty(play.account.EventInbox);
				// The count of tickets waiting goes with the claim-all button.
				Assert.False(hub.inboxPanel.graphicTotalCandyTicket.gameObject.activeInHierarchy);
				// The ticket held counts toward the next event stage's candy, as the hub shows it.
				Assert.Equal("20% + 1", hub.graphicBonus.valueText);
				Assert.Empty(Host.Exceptions);
			}
		}

		[Fact]
		public void AClaimedMessageOfTwoTicketsTakesBothFromTheCountWaiting()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				Account other = Players.Create(new CreateUser { Username = "other", Password = "other" }, play.server.Data, 2);
				play.server.Store.Add(other);
				TelreVo.Server.Inbox.Send(play.account, other, eInboxMessageType.CLAIM_ITEM, eItemTypeId.CandyTicket, 2, "Candy ticket", "eStageId;" + eStageId.SBS_EVENT01_STAGE01);
				TelreVo.Server.Inbox.Send(play.account, other, eInboxMessageType.CLAIM_ITEM, eItemTypeId.CandyTicket, 1, "Candy ticket", "eStageId;" + eStageId.SBS_EVENT01_STAGE01);
				MapWithTheUrn(play);
				UIEventMain hub = OpenTheHub();
				StagePlayTests.Tap("btnTab[1]");
				Assert.True(Host.RunUntil(() => hub.inboxPanel.graphicTotalCandyTicket.valueText == "+3", 300));
				UIEventInbox_Item two = Array.Find(UnityEngine.Object.FindObjectsOfType<UIEventInbox_Item>(), i => i.gameObject.activeInHierarchy && i.graphicAmount.valueText == "+2");
				StagePlayTests.Tap(two.btnClaim.transform);
				Assert.True(Host.RunUntil(() => play.account.Player.Inventory.CandyTicket == 2, 300));
				Host.Run(60);
				Assert.Equal("+1", hub.inboxPanel.graphicTotalCandyTicket.valueText);
				Assert.Empty(Host.Exceptions);
			}
		}

		[Fact]
		public void TheEndedEventsResultsSkipABoardWithoutThePlayer()
		{
			using (StagePlayTests play = WithTheEvent())
			{
				UIEventPot urn = MapWithTheUrn(play);
				// The friends' board lacks the player; the world's ranks it.
				EventResults(play, eRankingId.GRK_CANDY_WORLD, eRankingId.GRK_CANDY_FRIEND, eRankingId.GRK_CANDY_WORLD);
				urn.ShowEventLeaderboardResult();
				Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP) != null, 300));
				Host.Run(60);
				Assert.True(((UIEventRankResultPopup)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP)).worldRankingSprite.gameObject.activeSelf);
				// The world's board alone, without the player (ranked below its rows): the event's end is shown.
				GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
				Host.Run(60);
				EventResults(play, eRankingId.NULL, eRankingId.GRK_CANDY_WORLD);
				urn.ShowEventLeaderboardResult();
				Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP) != null, 300));
				Host.Run(60);
				Assert.True(((UIEventRankResultPopup)GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP)).textEventEnded.gameObject.activeSelf);
				Assert.Empty(Host.Exceptions);
			}
		}
	}
}
