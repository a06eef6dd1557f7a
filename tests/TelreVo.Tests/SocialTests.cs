/*
 * Drives the client's friend, like, gift, invite, ranking and league flows from end to end against
 * an in-process GameServer. The constructor first creates player B over HTTP and keeps B's session
 * cookie. It then boots the client as player A: game data, the language bundle, the server load,
 * login, the initial character, Player, the main scene and a map ticker. Tests act for B through
 * Post, act for A by tapping buttons through Tap, and check both A's shown panels and the server's
 * account for A. xUnit makes a new instance per test, so each test gets a fresh data folder and
 * server. Dispose stops the server and fails the test if the host recorded exceptions.
 */
using System;
using System.Net.Http;
using JsonFx.Json;
using TelreVo.Extensions;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Server;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
	/// <summary>
	/// The social jobs on the world map: the game logs in to the server stand-in as player A, and a second player
	/// (B) of the same server sends its requests over HTTP; A's side goes through the panels, tapped as the host
	/// taps them.
	/// </summary>
	[Collection("Host")]
	public class SocialTests : IDisposable
	{
		/// <summary>
		/// Ticks the map's flying elements, as WorldGameState does each frame.
		/// </summary>
		class WorldTicker : MonoBehaviour
		{
			/// <summary>
			/// Advances the map by the frame's Time.deltaTime.
			/// </summary>
			void Update() { World.Instance.Tick(Time.deltaTime); }
		}

		/// <summary>
		/// One server per test instance, started in a data folder that NewDataDir makes fresh.
		/// </summary>
		readonly GameServer server;
		/// <summary>
		/// After the constructor this client carries B's session cookie, so every Post runs as B.
		/// </summary>
		readonly HttpClient bClient = new HttpClient();
		readonly string bId;
		readonly string aId;

		public SocialTests()
		{
			GameStart.NewDataDir("SocialTests");
			server = GameStart.Server();

			// The base address ends in a slash, so a relative name such as "CreateUser" resolves
			// under json/reply/.
			bClient.BaseAddress = new Uri(server.Url + "json/reply/");
			Post<CreateUserResponseDto>("CreateUser", new CreateUser { Username = "b", Password = "p" });
			// The user name sent is itself a serialized ConnectDto, not the bare name.
			string session = Post<AuthenticateUserResponse>("auth/credentials", new AuthenticateUser { UserName = JsonWriter.Serialize(new ConnectDto { UserName = "b" }), Password = "p" }).SessionId;
			bClient.DefaultRequestHeaders.Add("Cookie", "ss-id=" + session);
			// B's player id is read from the reply to choosing an initial character.
			bId = Post<GetPlayerResponseDto>("selectinitialcharacter", new SelectInitialCharacter { InitialCharacter = eCharacterId.CBS_CHAR_FOOD_HERO_002 }).Summary.PlayerId;

			new GameObject("Clock").AddComponent<WorldClock>();
			GameData.CreateInstance();
			GameData.Instance.fontSizeTable = Resources.Load<FontSizeTable>("UI/Font/_FontSizeTable");
			Connection.Instance.Initialize();
			new GameObject("Resources").AddComponent<ResourcesManager>();
			GameData.Instance.CheckPreferredLanguage();
			// RunUntil returns false if the condition is not met within its limit, and the assert
			// then fails the setup.
			Assert.True(Host.RunUntil(() => ResourcesManager.Instance.IsLanguageBundleReady(GameData.Instance.currentLanguage), 600));
			Assert.True(GameData.Instance.Initialize());
			LoaderState state = LoaderState.Loading;
			// The load is done once the callback reports the Idle state.
			GameData.Instance.StartLoadFromServer(null, args => state = args.State);
			Assert.True(Host.RunUntil(() => state == LoaderState.Idle, 100));
			Connection.Instance.BeginMessagePump();
			GetPlayerResponseDto login = null;
			Connection.Instance.Login((dto, latency) => login = dto);
			Assert.True(Host.RunUntil(() => login != null, 600));
			// The reply replaces login, so the wait below checks the new player data until its
			// first lunch box has a main character.
			Connection.Instance.Server.SelectCharacterInitial(eCharacterId.CBS_CHAR_FOOD_HERO_001, r => login = (GetPlayerResponseDto)r.Object, null);
			Assert.True(Host.RunUntil(() => login.Player.LunchBoxSelection[0].MainCharacter != eCharacterId.NULL, 600));
			Player.CreateInstance();
			Player.Instance.InitializeFromServerLocal(login);
			// The client clock is set from the server ticks in the login reply.
			WorldClock.Instance.SetServerTime(login.ServerTicks, 0);
			Friends.OnLogin(login);
			aId = login.Summary.PlayerId;
			// Input is enabled after the main scene is made, so the touches sent by Tap reach its
			// buttons.
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main/Main"));
			InputManager.Instance.Enabled = true;
			new GameObject("WorldTicker").AddComponent<WorldTicker>();
			// The new scene runs two frames before any test starts.
			Host.Run(2);
		}

		public void Dispose()
		{
			server.Stop();
			bClient.Dispose();
			// An exception the host recorded anywhere during the test fails it here. Reset then
			// clears the shared host for the next test.
			Assert.Empty(Host.Exceptions);
			Host.Reset();
		}

		T Post<T>(string name, object request)
		{
			// Blocks on the reply and deserializes its body whatever the HTTP status, so tests
			// read the outcome from the Status fields.
			HttpResponseMessage reply = bClient.PostAsync(name, new StringContent(JsonWriter.Serialize(request))).Result;
			return JsonReader.Deserialize<T>(reply.Content.ReadAsStringAsync().Result);
		}

		/// <summary>
		/// Looks the account up on the server at each access, so asserts always see its current
		/// state.
		/// </summary>
		Account A { get { return TelreVo.Server.Friends.FindPlayer(server, aId); } }

		// A tap on the shown object of that name nearest the camera, as the host taps it; then the frames it settles in.
		static void Tap(string name, float seconds = 2)
		{
			// Among active objects with the name, the one with the smallest z wins.
			Transform target = null;
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
				if (t.name == name && t.gameObject.activeInHierarchy && (target == null || t.position.z < target.position.z))
					target = t;
			// The name is used as the failure message.
			Assert.True(target != null, name);
			Vector3 p = GuiManager.Instance.cameras[0].WorldToScreenPoint(target.position);
			// A touch begins and ends at the same screen point one frame apart. Then seconds times
			// 60 frames run: the default 2 gives 120 frames, and 4 gives 240.
			Host.AddTouch(0, p, TouchPhase.Began, Vector2.zero);
			Host.Frame();
			Host.AddTouch(0, p, TouchPhase.Ended, Vector2.zero);
			Host.Run((int)(seconds * 60));
		}

		static UIPanel Open(eGUI_Id id)
		{
			UIPanel panel = GuiManager.Instance.OpenUIPanel(id);
			// 120 frames let the panel open before it is returned.
			Host.Run(120);
			return panel;
		}

		static UIPanel Shown(eGUI_Id id)
		{
			// The tests read null from here as "panel not shown".
			return GuiManager.Instance.GetPanelInStack(id);
		}

		// B asks A to be friends; A accepts it from the inbox, then closes it.
		void BefriendThroughInbox()
		{
			// The server must accept B's request before A's inbox can show it.
			Assert.Equal(OperationStatus.Success, Post<SendFriendRequestResponseDto>("SendFriendRequest", new SendFriendRequest { ToPlayerId = aId }).Status);
			Tap("btnInbox");
			// Claiming the request shows the confirm panel. The two OK taps answer it and its
			// follow-up, and btnClose leaves the inbox.
			Tap("btnClaim");
			Assert.NotNull(Shown(eGUI_Id.GUI_CONFIRM_FRIEND_REQUEST));
			Tap("btnOk");
			Tap("btnOkay");
			Tap("btnClose");
		}

		// The best friends' list; its first row's details.
		UIFriendDetails BestFriendDetails()
		{
			// Opens the friend list with the best-friends title and description, then waits 120
			// frames for its rows.
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_LIST, eGUI_Control.GUI_NORMAL, p => ((UIFriendList)p).Initialize(eLocalizationId.FB_FRIENDS_BEST, eLocalizationId.FB_FRIENDS_BEST_DESC, true, false, false));
			Host.Run(120);
			Tap("friendButton");
			return (UIFriendDetails)Shown(eGUI_Id.GUI_FRIEND_DETAILS);
		}

		// B's score of this week, as a stage clear keeps it.
		void ScoreB(int score)
		{
			// Writes the score straight into the server's rankings for B, without going through
			// HTTP.
			Rankings.AddScore(server, TelreVo.Server.Friends.FindPlayer(server, bId), score);
		}

		[Fact]
		public void AFriendRequestAcceptedFromTheInboxMakesBestFriendsUntilOneStopsFollowing()
		{
			// A's free diamonds are read first, so the best-friend reward can be measured as a
			// difference.
			int diamonds = A.Player.Inventory.FreeDiamond;
			Account b = TelreVo.Server.Friends.FindPlayer(server, bId);
			// B can offer A a request before they are friends, and no longer once the request is
			// accepted.
			Assert.True(TelreVo.Server.Friends.OffersFriendRequest(server, b, aId));
			BefriendThroughInbox();
			Assert.False(TelreVo.Server.Friends.OffersFriendRequest(server, b, aId));
			Assert.True(TelreVo.Server.Friends.Relation(A, bId).IsFriend);
			Assert.Equal(diamonds + (int)GameDefinitions.DEF_BEST_FRIEND_REWARD_DIAMOND_AMT, A.Player.Inventory.FreeDiamond);
			// From B's side, A is the one best friend.
			Assert.Single(Post<GetFriendsResponseDto>("GetFriends", new GetFriends { BestFriends = true }).Friends, f => f.PlayerId == aId);

			// A best friend who scored more this week may be left.
			ScoreB(500);
			// The first row of the best-friends list is B.
			Assert.Equal(bId, BestFriendDetails().friend.Dto.PlayerId);
			Tap("btnStopFollowing");
			Tap("btnOkay");
			// After the confirm, A's relation to B is no longer a friendship, and B's best-friends
			// list is empty.
			Assert.False(TelreVo.Server.Friends.Relation(A, bId).IsFriend);
			Assert.Empty(Post<GetFriendsResponseDto>("GetFriends", new GetFriends { BestFriends = true }).Friends);
			// A request to a player id that does not exist fails.
			Assert.Equal(OperationStatus.Failure, Post<SendFriendRequestResponseDto>("SendFriendRequest", new SendFriendRequest { ToPlayerId = "player_999" }).Status);
		}

		[Fact]
		public void ALikeCountsForTheFriendAndTheirLikedRewardAndCanBeTakenBack()
		{
			BefriendThroughInbox();
			UIFriendDetails details = BestFriendDetails();
			Tap("btnLike");
			// The like shows at once in the details' counter.
			Assert.Equal("1", details.txtLikeCount.GetComponent<TextMesh>().text);
			CheckForLikedRewardResponseDto liked = Post<CheckForLikedRewardResponseDto>("CheckForLikedReward", new CheckForLikedReward { playerId = bId });
			Assert.Equal(1, liked.CurrentLikeCount);
			// B's liked reward reports the one like and one reward gained, and B sees A's like
			// status as Give_Like.
			Assert.Equal(1, liked.RewardGained);
			Assert.Equal(eLikeStatus.Give_Like, Post<GetLikeResponseDto>("getlike", new GetLike { playerId = aId }).LikeStatus);

			// Taking the like back needs a confirm, after which the counter reads 0.
			Tap("btnUnlike");
			Tap("btnOkay");
			Assert.Equal("0", details.txtLikeCount.GetComponent<TextMesh>().text);
		}

		[Fact]
		public void InvitesShareByLineAndCountTheFriendWhoCameByIt()
		{
			Open(eGUI_Id.GUI_FRIEND_INVITE);
			Tap("btnInvite");
			Tap("btnLineInvite");
			// The server marks A as having shared this way, and the host records the share URL
			// that was opened.
			Assert.True(A.Friends.SharedViaLine);
			Assert.Contains(Host.OpenedURLs, url => url.StartsWith("http://line.me/"));

			// The referral names A by its id without the "player_" prefix.
			Assert.Equal(OperationStatus.Success, Post<ReferredByLineResponseDto>("referredbyline", new ReferredByLine { ReferById = aId.Replace("player_", "") }).status);
			// All panels are purged, so the reopened invite panel shows the new referral count.
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
			UIFriendInvite invite = (UIFriendInvite)Open(eGUI_Id.GUI_FRIEND_INVITE);
			// The progress text contains " 1" for the one friend who came by A's invite.
			Assert.Contains(" 1", invite.progressBar.text.GetComponent<TextMesh>().text);
			Tap("btnInvite");
			Tap("btnResult");
			Assert.NotNull(Shown(eGUI_Id.GUI_FRIENDS_INVITED));
		}

		[Fact]
		public void AnElixirGiftFromAFriendIsClaimedFromTheInboxAndASecondOneWaitsForTheCooldown()
		{
			BefriendThroughInbox();
			Assert.Equal(OperationStatus.Success, Post<SendElixirGiftResponseDto>("SendElixirGift", new SendElixirGift { ToPlayerId = aId }).Status);
			// A second gift sent straight after the first is refused.
			Assert.Equal(OperationStatus.Failure, Post<SendElixirGiftResponseDto>("SendElixirGift", new SendElixirGift { ToPlayerId = aId }).Status);
			int elixir = Player.Instance.UserState.Dto.Inventory.Elixir;
			Tap("btnInbox");
			// The claim is given 4 seconds to finish before the checks.
			Tap("btnClaim", 4);
			Assert.NotNull(Shown(eGUI_Id.GUI_CONFIRM_INBOX_REWARD));
			// The claimed elixir reaches both the client's inventory and the server's account, and
			// the inbox is left empty.
			Assert.Equal(elixir + 1, Player.Instance.UserState.Dto.Inventory.Elixir);
			Assert.Equal(elixir + 1, A.Player.Inventory.Elixir);
			Assert.Empty(A.Inbox);
		}

		[Fact]
		public void ClaimAllTakesTheGiftsOfTheInbox()
		{
			BefriendThroughInbox();
			Post<SendElixirGiftResponseDto>("SendElixirGift", new SendElixirGift { ToPlayerId = aId });
			int elixir = A.Player.Inventory.Elixir;
			Tap("btnInbox");
			// Claim-all ends in a message box rather than the single-reward panel.
			Tap("claimAllBtn", 4);
			Assert.NotNull(Shown(eGUI_Id.GUI_MESSAGE_BOX));
			Assert.Equal(elixir + 1, A.Player.Inventory.Elixir);
			Assert.Empty(A.Inbox);
		}

		[Fact]
		public void TheFriendsBoardRanksBothPlayersByTheirWeeksScore()
		{
			BefriendThroughInbox();
			ScoreB(700);
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
			UILeaderboard board = (UILeaderboard)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_RANKING);
			// The panel is initialized explicitly and given 120 frames to fill its rows.
			board.Initialize();
			Host.Run(120);
			UILeaderboard_Item[] rows = board.GetComponentsInChildren<UILeaderboard_Item>();
			// Rows are ordered by this week's score: B with 700 above A with 0.
			Assert.Equal(new[] { 700, 0 }, Array.ConvertAll(rows, r => r.score.value));

			// A's stage scores 800: the result's overtake shows B's card over A's before they swap.
			RankingUpDto up = Rankings.AddScore(server, A, 800);
			UIFriendRankingOvertake overtake = (UIFriendRankingOvertake)GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_RANKING_OVERTAKE, eGUI_Control.GUI_NORMAL, p => ((UIFriendRankingOvertake)p).WeeklyRankingUp = up);
			Host.Run(30);
			Assert.Equal(new[] { "1", "2" }, new[] { overtake.topItem.rank.GetComponent<TextMesh>().text, overtake.bottomItem.rank.GetComponent<TextMesh>().text });
			// A's 800 puts A first and B second, with A's rating going from 0 to 800.
			Assert.Equal(new[] { 1, 2, 0, 800 }, new[] { up.Me.Rank, up.Friend.Rank, up.Me.PrevRating, up.Me.Rating });
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_PURGE_ALL);
		}

		[Fact]
		public void AWorldLeagueInvitationIsClaimedAndJoinedAndTheLeaguesBoardRanksItsPlayers()
		{
			// The ranking config is global and is put back in the finally block, whatever the test
			// does.
			RankingConfigDto config = LeaderboardHelper.Config;
			// A league open all week, so that it runs now.
			LeaderboardHelper.Config = new RankingConfigDto { WorldStartOffset = TimeSpan.FromMinutes(1), WorldTimeSpan = TimeSpan.FromDays(6.9) };
			try
			{
				// B fetches its friend board, claims all of its inbox and joins the world ranking,
				// then scores 900.
				Post<GetLeaderboardsResponseDto>("GetLeaderboards", new GetLeaderboards { ParamsList = new System.Collections.Generic.List<GetLeaderboards.Params> { new GetLeaderboards.Params { Type = eRankingId.GRK_FRIEND } } });
				Post<InboxClaimItemResponseDto>("inboxclaimitem", new InboxClaimItem { MessageContentKey = "ClaimAll" });
				Assert.Equal(OperationStatus.Success, Post<JoinWorldRankingResponseDto>("JoinWorldRanking", new JoinWorldRanking()).Status);
				ScoreB(900);

				// The leaderboards as the main menu opens them: the invitation first.
				Connection.Instance.Server.GetLeaderboards(new System.Collections.Generic.List<GetLeaderboards.Params> { new GetLeaderboards.Params { Type = eRankingId.GRK_FRIEND }, new GetLeaderboards.Params { Type = eRankingId.GRK_WORLD, ResultOnly = true } }, r =>
				{
					// The reply's summary replaces the client's before the boards are shown.
					GetLeaderboardsResponseDto boards = (GetLeaderboardsResponseDto)r.Object;
					Player.Instance.UserState.Summary = boards.Summary;
					Friends.ShowLeaderboards(boards.ResponseList);
				}, null);
				Host.Run(120);
				// A claims the invitation, confirms it, sees the invitation panel, closes it and
				// joins.
				Tap("claimBtn", 3);
				Tap("btnClaim", 4);
				Tap("btnOk");
				Assert.NotNull(Shown(eGUI_Id.GUI_WORLD_RANKING_INBOX_INVITE));
				Tap("btnOk");
				Tap("joinBtn", 3);
				UILeaderboard_Item[] rows = Shown(eGUI_Id.GUI_WORLD_LEADERBOARD).GetComponentsInChildren<UILeaderboard_Item>();
				// The league board lists B's 900 above A's 0.
				Assert.Equal(new[] { 900, 0 }, Array.ConvertAll(rows, r => r.score.value));
			}
			finally
			{
				LeaderboardHelper.Config = config;
			}
		}

		[Fact]
		public void ALoginWithAClaimedLeagueInvitationShowsTheInvitationWithItsLeaguesDates()
		{
			RankingConfigDto config = LeaderboardHelper.Config;
			LeaderboardHelper.Config = new RankingConfigDto { WorldStartOffset = TimeSpan.FromMinutes(1), WorldTimeSpan = TimeSpan.FromDays(6.9) };
			try
			{
				// The week's reward with the invitation, claimed: the invitation waits for A to join.
				Rankings.Leaderboard(server, A, eRankingId.GRK_FRIEND, false);
				InboxClaimItemResponseDto claimed = null;
				// A claims all of its inbox through the client, as the game does.
				Connection.Instance.Server.ClaimInboxItem("ClaimAll", r => claimed = (InboxClaimItemResponseDto)r.Object, null);
				Assert.True(Host.RunUntil(() => claimed != null, 600));

				// The next login's boards, shown when the campaigns are over, as Friends.OnLogin arranges.
				GetPlayerResponseDto login = null;
				Connection.Instance.GetPlayer((dto, latency) => login = dto);
				Assert.True(Host.RunUntil(() => login != null, 600));
				Player.Instance.InitializeFromServerLocal(login);
				// A new login is taken in as at startup, and the boards it brought are shown.
				Friends.OnLogin(login);
				Friends.ShowLeaderboards(Friends.LoginLeaderboards);
				Host.Run(120);
				Assert.NotNull(Shown(eGUI_Id.GUI_WORLD_RANKING_INVITATION_NOTIFICATION));
				// The invitation shown uses the league start date that the login's first board
				// carries, which matches A's pending start date.
				Assert.Equal(A.Summary.PendingWorldRankingStartDate, login.Leaderboards[0].WorldRankingStartDate);
			}
			finally
			{
				LeaderboardHelper.Config = config;
			}
		}

		[Fact]
		public void ALoginWithoutBoardsAndAClaimedLeagueInvitationShowsNoInvitation()
		{
			// The invitation waits for A to join, and the login brings no boards, so no league dates to show it with.
			PlayerSummaryDto summary = Player.Instance.UserState.Summary;
			// A pending league from now until six days ahead is set on the client summary only.
			summary.PendingWorldRankingStartDate = DateTime.UtcNow.ToIso8601String();
			summary.PendingWorldRankingEndDate = DateTime.UtcNow.AddDays(6).ToIso8601String();
			// With an empty list of boards, no invitation panel opens even though one is pending.
			Friends.ShowLeaderboards(new System.Collections.Generic.List<GetLeaderboardResponseDto>());
			Host.Run(120);
			Assert.Null(Shown(eGUI_Id.GUI_WORLD_RANKING_INVITATION_NOTIFICATION));
		}

		// B plays stage 1 with A's block picked and wins it with the score given: the attacks of A's main count.
		void BClearsStage1WithAsBlock(int score)
		{
			// The stage is started before it is cleared, then cleared with A as the friend whose
			// block was picked.
			Post<StageStartResponseDto>("StageStart", new StageStart { StageId = eStageId.SBS_AREA01_NORMAL_STAGE01 });
			Post<StageClearResponseDto>("StageClear", new StageClear
			{
				StageId = eStageId.SBS_AREA01_NORMAL_STAGE01, Score = score, FriendPlayerId = aId, FriendMainHeroAttackCount = 2,
				ElementHeroAttackCount = new System.Collections.Generic.Dictionary<eElementTypeId, int[]> { { eElementTypeId.ETY_FIRE, new[] { 2, 0 } }, { eElementTypeId.ETY_TREE, new[] { 2, 0 } } },
				AttackerHistory = new System.Collections.Generic.Dictionary<int, AttackerRecordDto> { { 0, new AttackerRecordDto { CharId = eCharacterId.CBS_CHAR_CANDY_MONSTER_001, SkillLevel = 1 } } }
			});
		}

		[Fact]
		public void AStagesInfoHoldsThePlayerAndTheFriendsWhoPlayedItWithTheirBestScores()
		{
			BefriendThroughInbox();
			ProgressionStageDto mine = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, A.Progression);
			// A's own progress on the stage is set directly on the server: one attempt, score 800.
			mine.Attempts = 1;
			mine.Score = 800;
			BClearsStage1WithAsBlock(1200);
			// As the start panel asks for it (UIStartStage.FetchStageInfo).
			StageFriendsDto friends = null;
			Connection.Instance.Server.StageInfo(eStageId.SBS_AREA01_NORMAL_STAGE01, r => friends = ((StageInfoResponseDto)r.Object).Friends, null);
			Assert.True(Host.RunUntil(() => friends != null, 600));
			// The info lists A's 800 and then B's 1200.
			Assert.Equal(new[] { aId + " 800", bId + " 1200" }, friends.Friends.ConvertAll(f => f.PlayerId + " " + f.Score).ToArray());
		}

		[Fact]
		public void AStageWonWithAsBlockGivesAsCharactersTheirXpThroughTheInbox()
		{
			// A's level before the stage is kept, to compare after the claim.
			int level = InventoryHelper.GetCharacter(A.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001).Level;
			BClearsStage1WithAsBlock(1200);
			Assert.Contains(A.Inbox, m => m.ItemType == eItemTypeId.CharacterXp);
			Tap("btnInbox");
			Tap("btnClaim", 4);
			Assert.NotNull(Shown(eGUI_Id.GUI_CLAIM_FRIEND_CHAR_XP));
			Assert.True(InventoryHelper.GetCharacter(A.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001).Level > level);
			// The gauges fill the client's character up to the level the server gave, then OK shows.
			Assert.True(Host.RunUntil(() => ((UIClaimFriendCharacterXp)Shown(eGUI_Id.GUI_CLAIM_FRIEND_CHAR_XP)).btnOk.gameObject.activeSelf, 900));
			// After the gauges finish, the client's level for the character equals the server's.
			Assert.Equal(InventoryHelper.GetCharacter(A.Player.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001).Level, InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, eCharacterId.CBS_CHAR_FOOD_HERO_001).Level);
			Tap("btnOk");
			Assert.Null(Shown(eGUI_Id.GUI_CLAIM_FRIEND_CHAR_XP));
		}

		[Fact]
		public void FacebookNeverSignsInSoItsInviteEndsInTheFailedLoginMessageAndNothingIsLinked()
		{
			Open(eGUI_Id.GUI_FRIEND_INVITE);
			Tap("btnInvite");
			Tap("btnFbInvite");
			// The invite ends in a message box, and OK closes it.
			Assert.NotNull(Shown(eGUI_Id.GUI_MESSAGE_BOX));
			Tap("btnOkay");
			Assert.Null(Shown(eGUI_Id.GUI_MESSAGE_BOX));
			// Afterwards no sign-in is active and no Facebook id is stored on A's summary.
			Assert.False(FB.IsLoggedIn);
			Assert.Null(A.Summary.FacebookId);
		}
	}
}
