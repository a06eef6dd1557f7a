/*
 * Builds typed request objects for the game server's routes and places them on the inherited
 * request queue. Each request carries the caller's success and error callbacks and a response type
 * used later to deserialize the reply. Initialize stores the URLs, keep-alive interval and
 * version; BeginMessagePump then starts the pump thread and first asks the server for a service
 * URL, switching to the fallback URL on lookup or timeout errors. HandleResponse decodes each
 * reply as UTF-8 JSON into the request's type and calls its callback. An optional thread-pool
 * timer sends KeepAlive requests, and replies flagged for it push that timer's next tick back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TelreVo;
using TelreVo.Net;
using JsonFx.Json;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Countly;
using Store.Model;
using System.Security.Cryptography;
using System.Text;

public class ServiceClient : BaseClient
{
	/// <summary>
	/// Null while keep-alive is off; EnableKeepAliveTimer disposes and replaces it, and
	/// UpdateKeepAliveTimer does nothing while it is null.
	/// </summary>
	private System.Threading.Timer keepAliveTimer;
	/// <summary>
	/// Set by Initialize and sent in the GetServiceUrl request; it is still 0 if BeginMessagePump
	/// runs before Initialize.
	/// </summary>
	private int Version;

	public ServiceClient()
		: base()
	{
	}

	/// <summary>
	/// Wraps the device, language and game data version in a ConnectDto, serializes it to JSON and
	/// sends that text in the UserName field of AuthenticateUser, so the server receives the
	/// account name inside the JSON rather than on its own. The request goes through InsertRequest,
	/// which places it ahead of requests already queued with QueueRequest. It neither resets the
	/// keep-alive timer nor flushes on error.
	/// </summary>
	public void Authenticate(string username, string gamecenterId, string password, int version, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var language = GameData.Instance.Localization.Language.ToString();

		var connectDto = new ConnectDto
		{
			UserName = username,
			GameCenterId = gamecenterId,
			Version = version,
			Language = language,
			Device = DeviceInfo.DetectDevice(),
			UUId = DrUtils.DetectUDID(),
			GameDataVersion = GameData.GetActiveGameDataVersion(),
		};

		// The JSON text, not the object, is what the UserName property below carries.
		var jsonConnectDto = JSONWrapper.Serialize( connectDto );

		var requestDto = new AuthenticateUser
		{
			UserName = jsonConnectDto,
			Password = password,
			RememberMe = false,
		};

		// This route must stay equal to the string HandleResponse compares against; changing it
		// here alone would make the authentication response body appear in the log.
		InsertRequest<AuthenticateUserResponse>("auth/credentials", requestDto, callback, errorCallback, false, false);
	}

	public void StageClear( StageClear request, ResponseCallback callback, ErrorCallback error )
	{
		// Sends the caller-built request unchanged; false leaves the keep-alive timer alone, while
		// the defaults keep flush on error on and ignore-failure off.
		QueueRequest<StageClearResponseDto>( "StageClear", request, callback, error, false );
	}

	public void MultiplayerStageClear( MultiplayerStageClear request, ResponseCallback callback, ErrorCallback error )
	{
		QueueRequest<MultiplayerStageClearResponseDto>( "multiplayerstageclear", request, callback, error, false );
	}

	/// <summary>
	/// Returns the id from QueueRequest so the caller can match it with Response.RequestId in the
	/// callback. The three false flags mean no keep-alive reset, no flush on error and no
	/// ignore-failure setting.
	/// </summary>
	public long StageInfo(eStageId stageId, ResponseCallback callback, ErrorCallback error)
	{
		var info = new StageInfo()
		{
			StageId = stageId
		};

		return QueueRequest<StageInfoResponseDto>("StageInfo", info, callback, error, false, false, false);
	}

	public void StageStart(eStageId stageId, List<LunchBoxItemDto> lunchbox_sel, List<eSkillId> prestage_boosts, bool bDeductElixir, List<string> multiplayerFriends, ResponseCallback callback, ErrorCallback error)
	{
		// The lists are placed in the request as given; this method makes no copy of them.
		var request = new StageStart()
		{
			LunchBoxSelection = lunchbox_sel,
			StageId = stageId,
			PreStageBoostSelection = prestage_boosts,
			DeductElixir = bDeductElixir,
			MultiplayerFriends = multiplayerFriends
		};

		QueueRequest<StageStartResponseDto>( "StageStart", request, callback, error, false );
	}

	public void StageContinue(ResponseCallback callback, ErrorCallback error)
	{
		// No fields are set here; the route alone selects the action.
		var request = new StageContinue()
		{

		};

		QueueRequest<StageContinueResponseDto>( "StageContinue", request, callback, error, false );
	}

	public void MultiplayerStageContinue(ResponseCallback callback, ErrorCallback error)
	{
		var request = new MultiplayerStageContinue()
		{
			
		};

		// Expects the same response type as StageContinue, StageContinueResponseDto, although it
		// uses its own route.
		QueueRequest<StageContinueResponseDto>( "MultiplayerStageContinue", request, callback, error, false );
	}
	public void CreateUser(string username, string password, string gameCenterId, string countryCode, ResponseCallback callback, ErrorCallback errorCallback)
	{
		// Passes true for ignoreFailure, with no keep-alive reset and no flush on error.
		QueueRequest<CreateUserResponseDto>( "CreateUser", new CreateUser { Username = username, Password = password, GameCenterId = gameCenterId, CountryCode = countryCode }, callback, errorCallback, false, false, false );
	}

	public void GetPlayer(bool getBestFriendLeaderboard, bool getCandyEventLeaderboard, ResponseCallback callback, ErrorCallback errorCallback)
	{
		// The active game data version is read at call time. The true flag below restarts the
		// keep-alive interval once this reply is handled.
		var request = new GetPlayer
		{
			GetBestFriendLeaderboard = getBestFriendLeaderboard,
			GetCandyEventLeaderboard = getCandyEventLeaderboard,
			GameDataVersion = GameData.GetActiveGameDataVersion()
		};

		QueueRequest<GetPlayerResponseDto>( "GetPlayer", request, callback, errorCallback, true );
	}
	
	public void KeepAlive(ResponseCallback callback, ErrorCallback errorCallback = null)
	{
		// Also sent by KeepAliveTimerCallback. The true flag means each handled reply restarts the
		// timer's full interval, so the next automatic KeepAlive comes one interval after the last
		// reset.
		QueueRequest<KeepAliveResponseDto>( "KeepAlive", new KeepAlive(), callback, errorCallback, true );
	}

	public void ValidateGameCenter(string gamecenterId, string password, ResponseCallback callback)
	{
		var request = new GetPlayerByGameCenter()
		{
			GameCenterId = gamecenterId,
			Password = password
		};

		// Passes a null error callback and leaves all flags at their defaults, so flush on error
		// is on.
		QueueRequest<GetPlayerByGameCenterResponseDto>( "GetPlayerByGameCenter", request, callback, null );
	}

	public void LinkGameCenter(string gamecenterId, string password, ResponseCallback callback)
	{
		var request = new LinkGameCenterId
		{
			GameCenterId = gamecenterId,
			Password = password
		};

		// Same flag set as ValidateGameCenter: null error callback and default flags.
		QueueRequest<LinkGameCenterResponseDto>( "LinkGameCenterId", request, callback, null );
	}
	
	public void ValidateFacebook(string facebookId, string password, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetPlayerByFacebookId
		{
			FacebookId = facebookId,
			Password = password
		};

		QueueRequest<GetPlayerByFacebookIdResponseDto>( "GetPlayerByFacebookId", request, callback, errorCallback, false );
	}

	public void LinkFacebook(string facebookId, string facebookName, string password, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new LinkFacebook
		{
			FacebookId = facebookId,
			Name = facebookName,
			Password = password
		};

		QueueRequest<LinkFacebookResponseDto>( "LinkFacebook", request, callback, errorCallback, false );
	}

	public void Purchase(eShopId shopItem, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new Purchase
		{
			ShopItem = shopItem
		};
		
		// The reply is decoded as GetPlayerResponseDto, the same type GetPlayer uses.
		QueueRequest<GetPlayerResponseDto>( "purchase", request, callback, errorCallback, false );
	}

	public void ClaimMapReward(eAreaId areaId, eRewardPackId rewardId, eEventAreaId eventAreaId , ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new ClaimMapReward
		{
			areaId = areaId,
			rewardPackId = rewardId,
			eventAreaId = eventAreaId
		};
		
		// This route and the next few start with a slash while most others do not; each string is
		// queued exactly as written.
		QueueRequest<ClaimMapRewardResponseDto>( "/claimmapreward", request, callback, errorCallback, false );
	}

	public void ClaimStampReward (int starCount, ResponseCallback callback, ErrorCallback errorCallback)
	{	
		var request = new ClaimStampReward
		{
			starCount = starCount
		};
		
		QueueRequest<ClaimStampRewardResponseDto>( "/claimstampreward", request, callback, errorCallback, false );
	}
	
	public void GetPurchasePayload(string productId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetPurchasePayload
		{
			ProductId = productId
		};

		QueueRequest<GetPurchasePayloadResponseDto>( "/getpurchasepayload", request, callback, errorCallback, false );
	}
	
	public void VerifyPayment(VerifyPayment request, ResponseCallback callback, ErrorCallback errorCallback)
	{
		// Like Authenticate it passes false for flushRequestOnError, but it is appended to the end
		// of the queue instead of inserted at the front.
		QueueRequest<VerifyPaymentResponseDto>( "/verifypayment", request, callback, errorCallback, false, false );
	}

	public void GetLeaderboard(eRankingId type, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetLeaderboard
		{
			Type = type
		};

		// True restarts the keep-alive interval when the leaderboard reply is handled;
		// GetLeaderboards below does the same.
		QueueRequest<GetLeaderboardResponseDto>( "/GetLeaderboard", request, callback, errorCallback, true );
	}

	public void GetLeaderboards(List<GetLeaderboards.Params> paramsList, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetLeaderboards
		{
			ParamsList = paramsList
		};

		QueueRequest<GetLeaderboardsResponseDto>( "/GetLeaderboards", request, callback, errorCallback, true );
	}

	public void GetUserId(ResponseCallback callback)
	{
		var request = new GetUserId
		{
		};

		// Null error callback with default flags.
		QueueRequest<GetUserIdResponseDto>( "/GetUserId", request, callback, null );
	}

	public void FinishTutorial(string tutorial_name, ResponseCallback callback)
	{
		var request = new FinishTutorial
		{
			TutorialName = tutorial_name,
		};

		// Flush on error is off and ignore-failure is on for this request.
		QueueRequest<FinishTutorialResponseDto>("/finishTutorial", request, callback, null, false, true, true);
	}

	public void RouletteSpin(int spinTimes, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new RouletteSpin
		{
			SpinTimes = spinTimes,
		};

		// RouletteSpin, Gacha, GachaInstallmentPay and SkillRankUnlockPay all pass true, so each
		// handled reply restarts the keep-alive interval.
		QueueRequest<RouletteSpinResponseDto>("roulettespin", request, callback, errorCallback, true);
	}

	public void Gacha(bool isHero, bool isPremium, bool isRetry, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new Gacha
		{
			IsHero = isHero,
			IsPremium = isPremium,
			IsRetry = isRetry,
		};

		QueueRequest<GachaResponseDto>("gacha", request, callback, errorCallback, true);
	}

	public void GachaInstallmentPay(bool isHero, bool pay_by_diamond, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GachaInstallmentPay
		{
			IsHero = isHero,
			PayByDiamond = pay_by_diamond,
		};

		QueueRequest<GachaInstallmentPayResponseDto>("gachainstallmentpay", request, callback, errorCallback, true);
	}

	public void SkillRankUnlockPay(int rank, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new SkillRankUnlockPay
		{
			Rank = rank,
		};

		QueueRequest<SkillRankUnlockPayResponseDto>("skillrankunlockpay", request, callback, errorCallback, true);
	}

	public void AssignCharacterBoost(eCharacterId charId, eSkillId boostId, int amt, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new AssignCharacterBoost
		{
			CharacterId = charId,
			BoostId = boostId,
			Amount = amt,
		};

		QueueRequest<AssignCharacterBoostResponseDto>("assigncharacterboost", request, callback, errorCallback, false);
	}

	public void SetLunchBox(List<LunchBoxItemDto> lunchbox_sel, List<DecorationDto> deco_sel, ResponseCallback callback, ErrorCallback error)
	{
		var request = new SetLunchBox
		{
			LunchBoxSelection = lunchbox_sel,
			DecorationSelection = deco_sel,
		};

		QueueRequest<SetLunchBoxResponseDto>("setlunchbox", request, callback, error, false);
	}

	public void GetFriends(bool bestFriends, bool follows, bool followers, FriendDto.eClearNotification clearNotification, ResponseCallback callback, ErrorCallback error, bool skipAble = true)
	{
		var request = new GetFriends
		{
			BestFriends = bestFriends,
			Follows = follows,
			Followers = followers,
			ClearNotification = clearNotification
		};

		// skipAble is forwarded as the ignoreFailure flag and defaults to true; flush on error is
		// set to true explicitly.
		QueueRequest<GetFriendsResponseDto>( "GetFriends", request, callback, error, false, true, skipAble );
	}
	
	public void UpdateFacebookFriends(string myName, string myFacebookId, List<FacebookApiDto.Friend> facebookFriends, ResponseCallback callback, ErrorCallback error)
	{
		var request = new UpdateFbFriends();
		request.FacebookId = myFacebookId;
		request.Name = myName;
		request.Ids = new List<string>();
		
		// Each Facebook friend id gets an fb_ prefix, so an id of 123 is sent as fb_123. Ids
		// starts as a new list, so an empty friend list sends an empty Ids list.
		facebookFriends.ForEach(f => request.Ids.Add(string.Format("fb_{0}", f.id)));
		
		QueueRequest<UpdateFbFriendsResponseDto>("UpdateFbFriends", request, callback, error, false, true, true);
	}
	
	public void SendFriendRequest(string toPlayerId, bool cancel, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new SendFriendRequest
		{
			ToPlayerId = toPlayerId,
			Cancel = cancel
		};

		QueueRequest<SendFriendRequestResponseDto>( "SendFriendRequest", request, callback, errorCallback, false );
	}
	
	public void SendFriendRequestTEST(string fromPlayerId, string toPlayerId, bool cancel, ResponseCallback callback, ErrorCallback errorCallback)
	{
		// Unlike SendFriendRequest, the sending player id is supplied by the caller.
		var request = new SendFriendRequestTEST
		{
			FromPlayerId = fromPlayerId,
			ToPlayerId = toPlayerId,
			Cancel = cancel
		};
		
		QueueRequest<SendFriendRequestResponseDto>( "SendFriendRequestTEST", request, callback, errorCallback, false );
	}
	
	public void ConfirmFriendRequest(string messageContentKey, string friendPlayerId, bool cancel, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new ConfirmFriendRequest
		{
			FriendPlayerId = friendPlayerId,
			Cancel = cancel,
			MessageContentKey = messageContentKey
		};

		QueueRequest<ConfirmFriendRequestResponseDto>( "ConfirmFriendRequest", request, callback, errorCallback, false );
	}

	public void StopFollowingFriend(string friendPlayerId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new StopFollowingFriend
		{
			FriendPlayerId = friendPlayerId
		};

		// The reply is decoded as GetFriendsResponseDto, the same type GetFriends uses.
		QueueRequest<GetFriendsResponseDto>( "StopFollowingFriend", request, callback, errorCallback, false );
	}

	public void AddFriendsInvited(string requestId, List<string> friendsInvited, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new AddFriendsInvited
		{
			RequestId = requestId,
			InvitedFriends = friendsInvited
		};

		QueueRequest<AddFriendsInvitedResponseDto>("addfriendsinvited", request, callback, errorCallback, false);
	}

	public void GetFriendsInvited(ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetFriendsInvited
		{

		};

		QueueRequest<FriendsInvitedGetResponseDto>("getfriendsinvited", request, callback, errorCallback, false);
	}

	public void IncrementSuccesfullyInvitedFriendsFB(string newUserFacebookId, List<string> facebookIds, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new IncrementSuccessfullyInvitedFriendsFB()
		{
			FacebookIds = facebookIds,
			NewUserFacebookId = newUserFacebookId
		};

		// Decoded as OperationStatus rather than a route-specific response type.
		QueueRequest<OperationStatus>("incrementsuccessfullyinvitedfriendsfb", request, callback, errorCallback, false);
	}
	
	public void SendElixirGift(string toPlayerId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new SendElixirGift
		{
			ToPlayerId = toPlayerId
		};
		
		QueueRequest<SendElixirGiftResponseDto>( "SendElixirGift", request, callback, errorCallback, false );
	}
	
	public void GetInboxContent(string refreshToken, bool isEventInbox, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetInbox
		{
			RefreshToken = refreshToken,
			IsEventInbox = isEventInbox
		};

		QueueRequest<GetInboxResponseDto>( "getinbox", request, callback, errorCallback, false );
	}
	
	/// <summary>
	/// errorCallback defaults to null, so callers may omit it.
	/// </summary>
	public void ClaimInboxItem(string messageContentKey, ResponseCallback callback, ErrorCallback errorCallback = null)
	{
		var request = new InboxClaimItem
		{
			MessageContentKey = messageContentKey
		};

		QueueRequest<InboxClaimItemResponseDto>( "inboxclaimitem", request, callback, errorCallback, false );
	}

	public void SelectCharacterInitial(eCharacterId charId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new SelectInitialCharacter
		{
			InitialCharacter = charId
		};

		QueueRequest<GetPlayerResponseDto>("selectinitialcharacter", request, callback, errorCallback, false);
	}
	
	public void ClearStageGoo(eStageId stageId, ResponseCallback callback)
	{
		var request = new UnlockStageGoo
		{
			stageId = stageId,
		};
		
		// Null error callback; the flags passed equal the defaults, with flush on error on and
		// ignore-failure off.
		QueueRequest<ClearStageGooResponseDto>("unlockstagegoo", request, callback, null, false, true, false);
	}

	public void GetCampaigns(ResponseCallback callback)
	{
		var request = new GetCampaign
		{
			
		};
		
		QueueRequest<GetCampaignResponseDto>("getcampaign", request, callback, null, false, true, false);
	}

	public void GetFriendsProgression(List<string> friendsPlayerId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new GetFriendsProgression
		{
			FriendsPlayerId = friendsPlayerId
		};
		
		QueueRequest<GetFriendsProgressionResponseDto>("getfriendsprogression", request, callback, errorCallback, false);
	}

	/// <summary>
	/// Both callbacks default to null, so the request can be sent with no handler for its outcome.
	/// </summary>
	public void SendWeeklyRankOvertakeShareReward(ResponseCallback callback = null, ErrorCallback errorCallback = null)
	{
		var request = new SendWeeklyRankOvertakeShareReward
		{
			
		};
		
		QueueRequest<SendWeeklyRankOvertakeShareRewardResponseDto>("sendweeklyrankovertakesharereward", request, callback, errorCallback, false);
	}
	
	public void ClaimInvitation(string invitationCode, ResponseCallback callback = null, ErrorCallback errorCallback = null)
	{
		// Any exception while building or queuing the request is caught, and the method returns
		// without throwing and without calling either callback.
		try
		{
			// A null or empty code queues nothing, and neither callback is ever called, since the
			// callbacks are only attached to a queued request.
			if(string.IsNullOrEmpty(invitationCode) == false)
			{
				var request = new ClaimInvitation
				{
					InvitationCode = invitationCode
				};
				
				QueueRequest<ClaimInvitationResponseDto>("claiminvitation", request, callback, errorCallback, false);
			}
		}
		catch(Exception)
		{
			return;
		}
	}

	public void ShareViaLine(ResponseCallback callback = null, ErrorCallback errorCallback = null)
	{
		var request = new SharedViaLine()
		{
		};

		QueueRequest<SharedViaLineResponseDto>("sharedvialine", request, callback, errorCallback, false);
	}

	public void ReferredByLine(string ReferById, ResponseCallback callback = null, ErrorCallback errorCallback = null)
	{
		// The device id comes from DrUtils, as in Authenticate.
		var request = new ReferredByLine()
		{
			ReferById = ReferById,
			DeviceId = DrUtils.DetectUDID()
		};

		QueueRequest<ReferredByLineResponseDto>("referredbyline", request, callback, errorCallback, false);
	}
	
	/// <summary>
	/// Encodes both message and key as UTF-8, computes HMAC-SHA1 over the message and returns the
	/// 20-byte digest as Base64. The result is always 28 characters long, ending in one padding
	/// character. The same message and key always give the same string.
	/// </summary>
	public static string GetHmac(string message, string key)
	{
		var encoding = new System.Text.UTF8Encoding();
		var messageBytes = encoding.GetBytes(message);
		var keyBytes = encoding.GetBytes(key);
		
		var cryptographer = new HMACSHA1(keyBytes);
		
		var bytes = cryptographer.ComputeHash(messageBytes);
		
		return Convert.ToBase64String(bytes);
	}	
	
	/// <summary>
	/// Set by Initialize, and again by EnableKeepAliveTimer when enabling; UpdateKeepAliveTimer
	/// reuses it as both due time and period.
	/// </summary>
	public TimeSpan KeepAliveInterval { get; set; }

	public void UpdatePlayerPreference( PlayerPreferenceDto.ePrivacyLevel profilePicturePrivacy, PlayerPreferenceDto.ePrivacyLevel profileNamePrivacy, ResponseCallback callback, ErrorCallback error )
	{
		var request = new UpdatePlayerPreference
		{
			picturePrivacy = profilePicturePrivacy,
			namePrivacy = profileNamePrivacy
		};

		QueueRequest<PlayerPreferenceResponseDto>("/updateplayerpreference", request, callback, error, false );
	}

	public void JoinWorldRanking( ResponseCallback callback, ErrorCallback errorCallback )
	{
		var request = new JoinWorldRanking
		{
		};

		QueueRequest<JoinWorldRankingResponseDto>("JoinWorldRanking", request, callback, errorCallback, false );
	}

	public void GetLike( string toPlayerId, ResponseCallback callback, ErrorCallback errorCallback, bool skipAble = true )
	{
		var request = new GetLike
		{
			playerId = toPlayerId
		};

		// skipAble is forwarded as ignoreFailure, as in GetFriends.
		QueueRequest<GetLikeResponseDto>("getlike", request, callback, errorCallback, false, true, skipAble );
	}

    public void LikeFriend( string toPlayerId, ResponseCallback callback, ErrorCallback errorCallback)
    {
        var request = new LikeFriend
        {
            playerId = toPlayerId
        };

        QueueRequest<LikeFriendResponseDto>("likefriend", request, callback, errorCallback, false );
    }

    public void UnlikeFriend(string toPlayerId, ResponseCallback callback, ErrorCallback errorCallback) // unlike
    {
        var request = new UnlikeFriend
        {
            playerId = toPlayerId
        };

        QueueRequest<UnlikeFriendResponseDto>("unlikefriend", request, callback, errorCallback, false);
    }

    public void SendReviewInviteChecked( bool isPositive, ResponseCallback callback, ErrorCallback errorCallback )
	{
		var request = new SendReviewInviteChecked
		{
			acceptedReview = isPositive
		};

		QueueRequest<SendReviewInviteCheckedResponseDto>("SendReviewInviteChecked", request, callback, errorCallback, false );
	}

	public void SendElixirGiftRequest(string friendPlayerId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new SendElixirGiftRequest
		{
			toPlayerId = friendPlayerId
		};

		QueueRequest<RequestElixirGiftResponseDto>("sendElixirGiftRequest", request, callback, errorCallback, false );
	}

	public void CheckForLikedReward( string _playerId, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new CheckForLikedReward
		{
			playerId = _playerId
		};

		QueueRequest<CheckForLikedRewardResponseDto>("CheckForLikedReward", request, callback, errorCallback, false);
	}

	public void ReplyElixirGiftRequest(string friendPlayerId, string messageContentKey, ResponseCallback callback, ErrorCallback errorCallback)
	{
		var request = new ReplyElixirGiftRequest
		{
			toPlayerId = friendPlayerId,
			MessageContentKey = messageContentKey
		};
		
		QueueRequest<SendInboxResponseDto>( "replyElixirGiftRequest", request, callback, errorCallback, false );
	}

	public void UpdateViewedFriend(bool bestFriends, bool follows, bool followers, List<string> IdList, ResponseCallback callback, ErrorCallback error)
	{
		var request = new UpdateViewedFriend
		{
			BestFriends = bestFriends,
			Follows = follows,
			Followers = followers,
			friendIdList = IdList
		};

		// The reply is decoded as GetFriendsResponseDto, like GetFriends and StopFollowingFriend.
		QueueRequest<GetFriendsResponseDto>("UpdateViewedFriend", request, callback, error, false);
	}

	public void AreaCompleted(eAreaId areaId ,ResponseCallback callback, ErrorCallback error)
	{
		var request = new AreaCompleted
		{
			areaId = areaId
		};

		QueueRequest<AreaCompletedResponseDto>("AreaCompleted", request, callback, error, false);
	}

	public void GetEventMain(eAreaId eventAreaId, eCampaignId id, ResponseCallback callback, ErrorCallback error, bool skipAble = true)
	{
		var request = new EventMain
		{
			AreaId = eventAreaId,
			CampaignId = id
		};

		// skipAble is forwarded as ignoreFailure and defaults to true.
		QueueRequest<EventResponseDto>("EventMain", request, callback, error, false, true, skipAble);
	}

	/// <summary>
	/// Passes the URLs and global error callback to the base Initialize, then calls
	/// EnableKeepAliveTimer with false. That disposes any existing timer and starts none, so
	/// keep-alive stays off until EnableKeepAliveTimer(true, ...) is called. Version is kept for
	/// BeginMessagePump, which therefore belongs after this call. Always returns true.
	/// </summary>
	public bool Initialize(string serviceUrl, string fallbackServiceUrl, int version, GlobalErrorCallback errorCallback, TimeSpan keepAliveInterval)
	{
		Initialize(serviceUrl, fallbackServiceUrl, errorCallback);
		KeepAliveInterval = keepAliveInterval;
		EnableKeepAliveTimer(false, KeepAliveInterval);
		Version = version;
		return true;
	}

	/// <summary>
	/// Starts the pump thread, then queues GetServiceUrl with this client's Version and the Android
	/// platform value. The reply goes to OnGetServiceUrl and errors to OnGetServiceUrlError. Using
	/// string as the type argument makes HandleResponse decode the reply as a JSON string.
	/// </summary>
	public void BeginMessagePump()
	{
		var platform = ePlatform.Android;

		StartMessagePumpThread();

		var request = new GetServiceUrl
		{
			Version = Version,
			Platform = platform
		};

		QueueRequest<string>("GetServiceUrl", request, OnGetServiceUrl, OnGetServiceUrlError, false, true, false);
	}

	/// <summary>
	/// Appends a request to the end of the shared queue and returns its id from GetRequestId.
	/// resetKeepAliveTimer is read by HandleResponse to restart the keep-alive interval.
	/// flushRequestOnError and ignoreFailure are stored as ErrorFlushRequest and IgnoreFailRequest
	/// for the base client's error handling. typeof(T) is the type the reply is later deserialized
	/// into, and HttpGet is always false here.
	/// </summary>
	public long QueueRequest<T>(string url, object payload, ResponseCallback callback, ErrorCallback errorCallback, bool resetKeepAliveTimer = false, bool flushRequestOnError = true, bool ignoreFailure = false)
	{
		long requestId = GetRequestId();

		requestQueue.AddLast(new Request
		{
			Url = url,
			Payload = payload,
			OnResponse = callback,
			OnError = errorCallback,
			ResponseType = typeof(T),
			ResetKeepAliveTimer = resetKeepAliveTimer,
			HttpGet = false,
			RequestId = requestId,
			ErrorFlushRequest = flushRequestOnError,
			IgnoreFailRequest = ignoreFailure
		});

		return requestId;
	}

	/// <summary>
	/// Same as QueueRequest but adds the request at the front with AddFirst, ahead of every request
	/// still waiting; two inserts in a row leave the later one first. There is no ignoreFailure
	/// parameter, so IgnoreFailRequest is left unset.
	/// </summary>
	public long InsertRequest<T>(string url, object payload, ResponseCallback callback, ErrorCallback errorCallback, bool resetKeepAliveTimer = false, bool flushRequestOnError = true)
	{
		long requestId = GetRequestId();

		requestQueue.AddFirst(new Request
		{
			Url = url,
			Payload = payload,
			OnResponse = callback,
			OnError = errorCallback,
			ResponseType = typeof(T),
			ResetKeepAliveTimer = resetKeepAliveTimer,
			HttpGet = false,
			RequestId = requestId,
			ErrorFlushRequest = flushRequestOnError
		});

		return requestId;
	}

	private void OnGetServiceUrl(Response response)
	{
		Log("[OnGetServiceUrl]");

		// The cast relies on the string response type given in BeginMessagePump. A null or empty
		// URL is logged and the current service URL is kept.
		var serviceUrl = (string)response.Object;
		if (string.IsNullOrEmpty(serviceUrl))
		{
			Log("[OnGetServiceUrl] Failed. Empty Url.");
			return;
		}

		SetServiceUrl(serviceUrl);
		Log("[OnGetServiceUrl] ServiceUrl=" + ServiceUrl);
	}

	/// <summary>
	/// Returns true only after switching to the fallback URL. That happens when the current URL
	/// does not already contain the fallback URL and the lowercased error message mentions an
	/// unresolved host or a timeout; for example, Connection Timed Out becomes connection timed out
	/// and matches. Once on the fallback URL no further switch happens, so errors there are logged
	/// and false is returned. A null response or null status returns false at once.
	/// </summary>
	private bool OnGetServiceUrlError(ErrorResponse errorResponse)
	{
		Log("[OnGetServiceUrlError]");

		if (errorResponse == null || errorResponse.ResponseStatus == null)
		{
			return false;
		}

		if (!ServiceUrl.Contains(FallbackServiceUrl))
		{
			// Matching is done on lowercase text, so the phrases below must stay written in
			// lowercase.
			var message = errorResponse.ResponseStatus.Message.ToLower();
			if (message.Contains("hostname could not be found") || message.Contains("timed out") || message.Contains("could not resolve host"))
			{
				Log("[OnGetServiceUrlError] " + ServiceUrl + "could not be found. Switching to fallback URL=" + FallbackServiceUrl);
				SetServiceUrl(FallbackServiceUrl);
				return true;
			}
		}

		Log("[OnGetServiceUrlError] " + errorResponse.ResponseStatus.Message);
		Log("[OnGetServiceUrlError] ServiceUrl=" + ServiceUrl);
		return false;
	}

	/// <summary>
	/// Always disposes the current timer first, so at most one timer created here is live at a
	/// time. When enabled, the first tick comes one interval after the call and then once every
	/// interval. When disabled, the interval argument is ignored and KeepAliveInterval keeps its
	/// old value.
	/// </summary>
	public void EnableKeepAliveTimer(bool enable, TimeSpan interval)
	{
		if (keepAliveTimer != null)
		{
			keepAliveTimer.Dispose();
			keepAliveTimer = null;
		}

		if (enable)
		{
			KeepAliveInterval = interval;
			keepAliveTimer = new System.Threading.Timer(KeepAliveTimerCallback, null, KeepAliveInterval, KeepAliveInterval);
		}
	}

	protected override void HandleResponse(Request request)
	{
		// Runs before decoding, so a flagged request restarts the keep-alive interval even if its
		// body then fails to parse.
		UpdateKeepAliveTimer(request.ResetKeepAliveTimer);

		try
		{
			var json = Encoding.UTF8.GetString(request.ResponseBytes);
			// Response bodies are logged for every route except authentication.
			if (request.Url != "auth/credentials")
			{
				Log("[ServiceClient] Response JSON " + json);
			}
			Log("[ServiceClient] Response Type " + request.ResponseType.ToString());

			// Decodes into the type recorded by QueueRequest or InsertRequest; the result and
			// request id go to OnResponse only if one was given.
			var responseObject = JSONWrapper.Deserialize(json, request.ResponseType);

			if (request.OnResponse != null)
			{
				request.OnResponse(new Response
				{
					Object = responseObject,
					RequestId = request.RequestId
				});
			}
		}
		catch (Exception e)
		{
			// Any exception from reading, decoding or the OnResponse callback itself is passed to
			// HandleWebException with its message, so a throwing callback is handled like a failed
			// request.
			Log("[ServerClient] HandleResponse Exception: " + e.StackTrace);
			HandleWebException(request, e.Message);
		}
	}

	/// <summary>
	/// Does nothing when keep-alive is off or the request was not flagged. Otherwise Change sets
	/// the next tick a full interval from now: with a 30 second interval, a flagged reply handled
	/// at 20 seconds moves the next KeepAlive to 50 seconds.
	/// </summary>
	private void UpdateKeepAliveTimer(bool reset)
	{
		if (keepAliveTimer == null || !reset)
		{
			return;
		}

		Log("[ServerClient] Reset Keep Alive Timer");
		keepAliveTimer.Change(KeepAliveInterval, KeepAliveInterval);
	}

	/// <summary>
	/// Runs on a thread-pool thread once per interval and queues a KeepAlive with an empty success
	/// handler and an error handler that returns true; the outcome is not used here.
	/// </summary>
	private void KeepAliveTimerCallback(object stateInfo)
	{
		Log("[ServerClient] Sending Keep Alive");
		KeepAlive(response => { }, errorResponse => true);
	}
}
