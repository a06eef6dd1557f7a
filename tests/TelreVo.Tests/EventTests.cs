using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The candy event from the map (StagePlayTests' player and server, a candy event campaign on offer): the urn opens
	/// the event's hub, its play button the stage ranks, a rank its stage; the stage won, the candy the server gives is
	/// counted into the result's total, the hub shows it and the world's candy board ranks the player by it.
	/// </summary>
	[Collection("Host")]
	public class EventTests
	{
		[Fact]
		public void AWonEventStagesCandyIsCountedShownAndRanked()
		{
			using (StagePlayTests play = new StagePlayTests())
			{
				play.server.Store.Campaigns.Add(new CampaignDto
				{
					CampaignId = eCampaignId.CANDY_EVENT, StartDate = "2020-01-01T00:00:00.000Z", EndDate = "2099-12-31T23:59:59.000Z", Enabled = true,
					CampaignParam = new Dictionary<string, object> { { "eAreaId", "ABS_EVENT01_AREA01_00" }, { "MultiplierFriendPercentage", 20 } }
				});
				// No campaigns shown yet in this process, as at the start (another test's may linger in the static manager).
				typeof(CampaignManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
				play.StartToMap();
				// The campaigns come after the map's first load; the urn shows when the map loads again, as after a stage.
				Assert.True(Host.RunUntil(() => CampaignManager.instance.HasCampaign(eCampaignId.CANDY_EVENT), 600));
				GameStateManager.Instance.LoadStage("Main", new WorldGameState());
				Assert.True(Host.RunUntil(() => World.Instance != null && CandyEventManager.Instance.MagicalUrn != null && CandyEventManager.Instance.MagicalUrn.gameObject.activeSelf, 1800));
				Host.Run(180);
				for (int i = 0; i < 2 && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_EVENT_MAIN) == null; i++)
				{
					StagePlayTests.Tap("urnButton");
					Host.Run(120);
				}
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
	}
}
