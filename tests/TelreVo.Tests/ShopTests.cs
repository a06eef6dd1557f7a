using System;
using System.Collections.Generic;
using System.Reflection;
using Billing;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Purchase;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The shops (a second try's secret shop, the out-of-elixir panel's), purchases, settings, language, privacy, coupons,
	/// campaigns, the review prompt and the menu's tutorial, each from the game's start: the
	/// device's account on the server stand-in is a player who has picked a character and played the area tutorial,
	/// the game logs in and opens the world map, and the jobs are tapped from there.
	/// </summary>
	[Collection("Host")]
	public class ShopTests : IDisposable
	{
		GameServer server;
		Account account;

		public void Dispose()
		{
			server.Stop();
			// The login state stays the one LanguageLoader fades in, the campaigns stay shown and the shop's rows stay
			// listening to the store (statics the game never clears).
			typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(CampaignManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(PurchaseManager).GetField("PurchaseSuccessfulEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// A new server stand-in keeping the device's account, then the game's start (Boot).
		/// </summary>
		void Start(params CampaignDto[] campaigns)
		{
			Start(null, campaigns);
		}

		/// <summary>
		/// As above, the account first set up as the server would have left it.
		/// </summary>
		void Start(Action<Account> setup, params CampaignDto[] campaigns)
		{
			// A new process holds no player yet (an earlier test's pre-stage boosts stay in the game's static one).
			typeof(Player).GetProperty("Instance").SetValue(null, null);
			GameStart.NewDataDir("ShopTests");
			server = GameStart.Server(s => s.Store.Campaigns.AddRange(campaigns));
			account = GameStart.Player(server, setup, "ABS_AREA01_00");
			Boot();
		}

		/// <summary>
		/// The game from MicroBootstrap, each scene its views as the host builds it, until the world map shows its HUD.
		/// </summary>
		void Boot()
		{
			GameStart.RegisterScenes("MicroBootstrap", "Boot", "SplashLoader", "Loader", "Main", "NormalStage");
			Application.LoadLevel("MicroBootstrap");
			WaitForTheMap();
		}

		static void WaitForTheMap()
		{
			Assert.True(Host.RunUntil(() => GameStateManager.Instance != null && GameStateManager.Instance.current is WorldGameState && GameObject.Find("btnCoin") != null, 1800));
			Host.Run(120);
		}

		/// <summary>
		/// The application starts again on the same device: PlayerPrefs saved (as quitting saves them; the game's
		/// OnApplicationQuit handlers are left out, since this process goes on), the engine and the sound plug-in as a
		/// new process has them.
		/// </summary>
		void Restart()
		{
			PlayerPrefs.Save();
			typeof(LoginGameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			string data = Host.PersistentDataPath;
			Host.Reset();
			Host.PersistentDataPath = data;
			DarkTonic.MasterAudio.MasterAudio.MixerMuted = false;
			DarkTonic.MasterAudio.MasterAudio.PlaylistsMuted = false;
			Boot();
		}

		/// <summary>
		/// A finger's tap on the object, through the camera that sees its layer, as the host taps.
		/// </summary>
		static void Tap(Transform target)
		{
			StagePlayTests.Tap(target);
		}

		static void Tap(string name)
		{
			Tap(GameObject.Find(name).transform);
		}

		/// <summary>
		/// The texts shown at and below the object, as the host's screen prints them.
		/// </summary>
		static string Texts(Transform t)
		{
			List<string> texts = new List<string>();
			foreach (TextMesh mesh in t.GetComponentsInChildren<TextMesh>())
				if (!string.IsNullOrEmpty(mesh.text))
					texts.Add(mesh.text);
			return string.Join(" ", texts);
		}

		/// <summary>
		/// The panel once it is on top and its transition is over.
		/// </summary>
		static T Open<T>(eGUI_Id id) where T : UIPanel
		{
			Assert.True(Host.RunUntil(() => GuiManager.Instance.GetUIPanel(id) != null && !GuiManager.Instance.isPanelTransitionPlaying, 300), id.ToString());
			return (T)GuiManager.Instance.GetUIPanel(id);
		}

		[Fact]
		public void ACoinPackBoughtWithDiamondsChangesTheInventoryOnBothSidesAndOneTooDearIsRefused()
		{
			Start();
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
			Assert.Equal(50, inventory.FreeDiamond);

			Tap("btnCoin");
			UIShopPanel packs = Open<UIShop>(eGUI_Id.GUI_COINSHOP).panel;
			Assert.True(Host.RunUntil(() => packs.GetEntityByIndex(1) != null, 60));
			Tap(((UIShopItem)packs.GetEntityByIndex(0)).btnPurchase.transform);
			Assert.True(Host.RunUntil(() => Player.Instance.UserState.Dto.Inventory.Coin == 1000, 600));
			inventory = Player.Instance.UserState.Dto.Inventory;
			Assert.Equal(40, inventory.FreeDiamond);
			Assert.Equal(new[] { 1000, 8000, 40 }, new[] { account.Player.Inventory.Coin, account.Player.Inventory.FreeCoin, account.Player.Inventory.FreeDiamond });

			// The bought coins fly to the HUD with the touches off.
			Assert.True(Host.RunUntil(() => InputManager.Instance.Enabled, 600));
			Tap(((UIShopItem)packs.GetEntityByIndex(1)).btnPurchase.transform);
			UIPurchaser refusal = Open<UIPurchaser>(eGUI_Id.GUI_PURCHASER);
			Assert.StartsWith(GameData.Instance.Localization.Get(eLocalizationId.UiPurchaser_PhTextDescript_2).Split('{')[0], Texts(refusal.text.transform));
			Assert.False(refusal.btnOkay.activeSelf());
			Assert.Equal(40, account.Player.Inventory.FreeDiamond);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ADiamondPackPaidWithMoneyIsRefusedWhileTheStoreAnswersUnpaidAndCountsOnceTheTestSetsItPaid()
		{
			Start();
			string product = ShopData.ShopIdToIAP(eShopId.SHP_DIAMOND_PACK_000);
			BillingStore.AddProduct(product, "0.99", "USD");
			Tap("btnDiamond");
			UIShopPanel packs = Open<UIShop>(eGUI_Id.GUI_DIAMONDSHOP).panel;
			Assert.True(Host.RunUntil(() => packs.GetEntityByIndex(0) != null, 60));
			Tap(((UIShopItem)packs.GetEntityByIndex(0)).btnPurchase.transform);
			UIMessageBox failed = Open<UIMessageBox>(eGUI_Id.GUI_MESSAGE_BOX);
			Assert.Equal(GameData.Instance.Localization.Get(eLocalizationId.IAP_Failed), Texts(failed.text.transform));
			Assert.Equal(50, Player.Instance.UserState.Dto.Inventory.FreeDiamond + Player.Instance.UserState.Dto.Inventory.Diamond);
			Assert.Equal(0, account.Player.Inventory.Diamond);

			BillingStore.SetPaid(true);
			try
			{
				Tap(failed.btnOkay.transform);
				Open<UIShop>(eGUI_Id.GUI_DIAMONDSHOP);
				Tap(((UIShopItem)packs.GetEntityByIndex(0)).btnPurchase.transform);
				Assert.True(Host.RunUntil(() => Player.Instance.UserState.Dto.Inventory.Diamond == 10, 600));
				Assert.Equal(10, account.Player.Inventory.Diamond);
			}
			finally
			{
				BillingStore.SetPaid(false);
			}
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// The main menu, from the HUD's menu button.
		/// </summary>
		static UIMainMenu Menu()
		{
			Tap("btnMenu");
			return Open<UIMainMenu>(eGUI_Id.GUI_MAIN_MENU);
		}

		static UISetting Settings()
		{
			Tap(Menu().btnSetting.transform);
			return Open<UISetting>(eGUI_Id.GUI_SETTING);
		}

		static string Label(string name)
		{
			return Texts(GameObject.Find(name).transform);
		}

		[Fact]
		public void ThePurchaseHistoryShowsThePaidAndFreeCurrencies()
		{
			Start();
			Tap(Settings().btnPurchaseHistory.transform);
			Open<UIPurchaseHistory>(eGUI_Id.GUI_PURCHASE_HISTORY);
			Assert.Equal(new[] { "0", "50", "0", "8000" }, new[] { Label("diamondText"), Label("freeDiamondText"), Label("coinText"), Label("freeCoinText") });
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void SoundAndMusicTurnedOffStayOffAfterARestart()
		{
			Start();
			UISetting settings = Settings();
			Tap(settings.btnSound.transform);
			Tap(settings.btnMusic.transform);
			Assert.True(AudioUtils.MixerMuted && AudioUtils.PlaylistsMuted);

			Restart();
			settings = Settings();
			Assert.True(settings.btnSoundOff.activeSelf() && !settings.btnSound.activeSelf());
			Assert.True(settings.btnMusicOff.activeSelf() && !settings.btnMusic.activeSelf());
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AnotherLanguageIsLoadedFromItsBundleAfterTheRebootAndStaysAfterARestart()
		{
			Start();
			Tap(Settings().btnLanguage.transform);
			UILanguage languages = Open<UILanguage>(eGUI_Id.GUI_LANGUAGE);
			Tap(languages.btnLanguageArray[1].transform);
			Tap(languages.btnConfirm.transform);
			Tap(Open<UILanguageConfirmation>(eGUI_Id.GUI_LANGUAGE_CONFIRMATION).btnConfirm.transform);
			WaitForTheMap();
			Assert.Equal(eLanguages.ja, GameData.Instance.Localization.Language);

			Restart();
			Assert.Equal(eLanguages.ja, GameData.Instance.Localization.Language);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ThePrivacyChosenIsSentAndKeptByTheServer()
		{
			Start();
			Tap(Settings().btnPrivacySetting.transform);
			Open<UIPrivacySetting>(eGUI_Id.GUI_PRIVACY_SETTING);
			// The levels are chosen with the Facebook login only (UIPrivacySetting.openUIPrivacyConfirmation).
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_PRIVACY_SETTING_CONFIRMATION, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, p =>
			{
				((UIPrivacyConfirmation)p).playerSummary = Player.Instance.UserState.Summary;
				((UIPrivacyConfirmation)p).chosenPicturePrivacy = PlayerPreferenceDto.ePrivacyLevel.SHOW_BEST_FRIEND;
				((UIPrivacyConfirmation)p).chosenNamePrivacy = PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND;
			});
			Tap(Open<UIPrivacyConfirmation>(eGUI_Id.GUI_PRIVACY_SETTING_CONFIRMATION).btnConfirm.transform);
			Assert.True(Host.RunUntil(() => account.Summary.PlayerPreference.ProfileNamePrivacy == PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND, 600));
			Assert.Equal(PlayerPreferenceDto.ePrivacyLevel.SHOW_BEST_FRIEND, account.Summary.PlayerPreference.ProfilePicturePrivacy);
			Assert.Equal(PlayerPreferenceDto.ePrivacyLevel.SHOW_BEST_FRIEND, Player.Instance.UserState.Summary.PlayerPreference.ProfilePicturePrivacy);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ACampaignTheServerKeepsShowsItsMessageAndItsBannerFromTheCdn()
		{
			Start(new CampaignDto
			{
				CampaignId = eCampaignId.COIN_SALE, Enabled = true, BannerUri = "coin_sale.png", BannerMsg = "Coin sale",
				StartDate = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), EndDate = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
			});
			UICampaign campaign = Open<UICampaign>(eGUI_Id.GUI_CAMPAIGN);
			Assert.Equal("Coin sale", Texts(campaign.Title.transform));
			Assert.True(Host.RunUntil(() => campaign.CampaignContainer.GetItemCount() > 0, 300));
			UICampaignBanner banner = campaign.CampaignContainer.GetComponentInChildren<UICampaignBanner>();
			Assert.Equal(new Vector2(64, 32), new Vector2(banner.sprBanner.textureInfo.width, banner.sprBanner.textureInfo.height));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void TheCouponPageOfThePlayerIsHandedToTheWebView()
		{
			Start();
			Tap(Menu().btnCode.transform);
			UIClaimCode coupons = Open<UIClaimCode>(eGUI_Id.GUI_CLAIM_CODE);
			Assert.Equal(server.Url + "web/en/coupon?uu=" + TelreVo.DrUtils.DetectUDID() + "&u=" + account.Summary.LastUserId,
				typeof(WebViewObject).GetField("url", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(coupons.webViewObject));
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// Stage 1 ready on the map (its coin reward taken, the start panel's tutorial behind), tried as often as given.
		/// </summary>
		static void Stage1Tried(Account account, int attempts)
		{
			PlayerHelper.OnFinishTutorial(account.Player, "GUI_START_STAGE");
			ProgressionStageDto stage = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression);
			stage.CollectedCoinReward = true;
			stage.Attempts = attempts;
		}

		/// <summary>
		/// The start panel's play button, then the stage's goal panel tapped away.
		/// </summary>
		static void Play()
		{
			Open<UIStartStage>(eGUI_Id.GUI_START_STAGE);
			Host.Run(120);
			Tap("btnPlay");
			Assert.True(Host.RunUntil(() => GuiManager.Instance != null && GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_STAGE_GOAL) != null, 1200));
			// Its monsters come in, a boss the last.
			Host.Run(180);
			Tap("begin");
		}

		[Fact]
		public void ASecondTrysSecretShopSellsItsBoostForDiamondsAndTheStageBeginsWithIt()
		{
			Start(a => Stage1Tried(a, 1));
			Tap("stage01");
			Play();
			UISecretShop shop = Open<UISecretShop>(eGUI_Id.GUI_SECRET_SHOP);
			Host.Run(120);
			Tap(shop.btnPay.transform);
			Assert.True(Host.RunUntil(() => TelreVo.Stage.Current.State == StageState.Play, 1800));
			Assert.Contains(eSkillId.SBS_LegendSpice, Player.Instance.UserState.PreStageBoostSelection);
			Assert.Equal(47, account.Player.Inventory.FreeDiamond);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AStageTappedWithNoElixirOffersTheElixirShopWhosePackLetsTheStageStart()
		{
			Start(a =>
			{
				Stage1Tried(a, 0);
				while (PlayerHelper.ConsumeElixir(a.Player, DateTime.UtcNow.Ticks, "Test")) { }
			});
			Tap("stage01");
			Tap(Open<UIOutOfElixirs>(eGUI_Id.GUI_OUT_OF_ELIXIR).btnPurchase.transform);
			UIShop shop = Open<UIShop>(eGUI_Id.GUI_ELIXIRSHOP);
			Assert.True(Host.RunUntil(() => shop.panel.GetEntityByIndex(0) != null, 60));
			Tap(((UIShopItem)shop.panel.GetEntityByIndex(0)).btnPurchase.transform);
			Assert.True(Host.RunUntil(() => PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto) == 5 && InputManager.Instance.Enabled, 600));
			Tap(shop.btnClose.transform);
			Host.Run(120);
			Tap("stage01");
			Play();
			Assert.True(Host.RunUntil(() => PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, account.Progression).Attempts == 1, 600));
			Assert.Equal(new[] { 4, 45 }, new[] { PlayerHelper.GetTotalElixir(account.Player), account.Player.Inventory.FreeDiamond });
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ABossStagesResultInvitesAReviewWhileARateAppCampaignRunsAndTheYesIsKept()
		{
			Start(a =>
			{
				PlayerHelper.OnFinishTutorial(a.Player, "GUI_START_STAGE");
				// Area 1's stages before its boss cleared, as StageClear leaves them.
				foreach (eStageId id in new[] { eStageId.SBS_AREA01_NORMAL_STAGE01, eStageId.SBS_AREA01_NORMAL_STAGE02, eStageId.SBS_AREA01_NORMAL_STAGE03, eStageId.SBS_AREA01_MIDBOSS_STAGE01 })
				{
					PlayerHelper.OnClearStage(a.Progression, id, server.Data.Tables, server.Data.Tables.ProgressionData, server.Data.Tables.RewardPackData);
					PlayerHelper.GetStageDto(id, a.Progression).CollectedCoinReward = true;
				}
				PlayerHelper.GetStageDto(eStageId.SBS_AREA01_BOSS_STAGE01, a.Progression).CollectedCoinReward = true;
			}, new CampaignDto
			{
				CampaignId = eCampaignId.RATE_APP, Enabled = true,
				StartDate = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"), EndDate = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
			});
			Tap("boss");
			Play();
			StagePlayTests.KnockDownEveryMonster();
			// The panels after it (the level-up, the result, the gacha the area clear opens) are left as a player leaves them.
			for (int i = 0; i < 200 && (GuiManager.Instance == null || GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_REVIEW_INVITE) == null); i++)
			{
				Host.Run(30);
				string button = Array.Find(new[] { "btnBack", "btnGoBack", "btnClose" }, b => GameObject.Find(b) != null);
				if (button != null)
					Tap(button);
			}
			Tap(Open<UIReviewInvite>(eGUI_Id.GUI_REVIEW_INVITE).btnYes.transform);
			Assert.True(Host.RunUntil(() => account.Summary.DoneAppReview, 600));
			Assert.Contains("market://details?id=sg.telrevo.chubi", Host.OpenedURLs);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void TheMenusTutorialButtonReplaysTheFirstStagesTutorial()
		{
			Start();
			Tap(Menu().btnTutorial.transform);
			// The stage's wave line-up and wave label come up with it.
			Assert.True(Host.RunUntil(() => GameStateManager.Instance.current is TutorialStageGameState && UnityEngine.Object.FindObjectOfType<UITutorialController>() != null
				&& "UITutorialStepInfo1" == "" + UnityEngine.Object.FindObjectOfType<UITutorialController>().currentStep, 1800));
			Assert.Equal(StageState.Play, TelreVo.Stage.Current.State);
			Assert.Empty(Host.Exceptions);
		}
	}
}
