/*
 * Defines the request and reply shapes exchanged with the game service. They are plain classes of
 * auto-properties carrying ids, game enums, counters, tick counts and nested lists, with almost no
 * logic of their own. Several classes derive from DtoBase to share a string Id, and most of those
 * also expose a fixed, read-only JsonType string naming their kind. Replies nest one another:
 * GetPlayerResponseDto, for example, carries a PlayerDto, progression, campaigns and a list of
 * GetLeaderboardResponseDto. A few constructors seed defaults, such as failure statuses or empty
 * lists, and these stay in place until a caller assigns real values.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    /// <summary>
    /// Request carrying one request id and the invited friends as plain strings; both are null
    /// unless the sender sets them, since the class has no constructor.
    /// </summary>
    public class AddFriendsInvited
    {
        public string RequestId { set; get; }
        public List<string> InvitedFriends { set; get; }
    }
    
    /// <summary>
    /// Besides the invited list, this reply embeds a whole GetPlayerResponseDto. That type's
    /// constructor defaults Status to FailedToGetPlayer, so an embedded object that is created but
    /// never filled in reports failure.
    /// </summary>
    public class AddFriendsInvitedResponseDto
    {
        public List<string> FriendsInvited { set; get; }
        public GetPlayerResponseDto playerResponseDto { set; get; }
    }
    /// <summary>
    /// Admin reply holding an id, a success flag and a free-text message; Success defaults to false
    /// until set.
    /// </summary>
    public class AdminResponseStatus
    {
        public string Id { set; get; }
        public bool Success { set; get; }
        public string Message { set; get; }
    }

    public class AreaCompleted
    {
        public eAreaId areaId { set; get; }
    }
    /// <summary>
    /// Reports the outcome of finishing an area together with a ticket count; the count is zero if
    /// never assigned.
    /// </summary>
    public class AreaCompletedResponseDto
    {
        public OperationStatus status { set; get; }
        public int monsterGachaTicketCount { set; get; }
    }

    /// <summary>
    /// Request that gives a character an amount of a boost, where the boost is named by an eSkillId
    /// value.
    /// </summary>
    public class AssignCharacterBoost
    {
        public eCharacterId CharacterId { set; get; }
        public eSkillId BoostId { set; get; }
        public int Amount { set; get; }
    }

    public class AssignCharacterBoostResponseDto
    {
        public OperationStatus status { set; get; }
    }

    /// <summary>
    /// Records how many attacks a character made, split into two six-slot arrays.
    /// </summary>
    public class AttackerRecordDto
    {
        /// <summary>
        /// Starts with CharId NULL, SkillLevel 0 and two arrays of six zeros, so TotalAttackCount
        /// works on a fresh object and returns 0.
        /// </summary>
        public AttackerRecordDto() {
            CharId = eCharacterId.NULL;
            SkillLevel = 0;
            AttackersMain = new int[6];
            AttackersSub = new int[6];
        }
        
        public eCharacterId CharId { set; get; }
        public int SkillLevel { set; get; }
        /// <summary>
        /// The setters can replace either array with one of any length; TotalAttackCount walks each
        /// array's own Length rather than assuming six.
        /// </summary>
        public int[] AttackersMain { set; get; }
        public int[] AttackersSub { set; get; }

        /// <summary>
        /// Sums every slot of both arrays into an int, then returns it as a float. For example,
        /// main {2,1,0,0,0,0} and sub {3,0,0,0,0,0} give 6. Both arrays must be non-null, which the
        /// constructor guarantees until a setter swaps one out.
        /// </summary>
        public float TotalAttackCount()
        {
            int total = 0;

            for( int i = 0; i < AttackersMain.Length; i++ ) {
                total += AttackersMain[i];
            }
            for( int i = 0; i < AttackersSub.Length; i++ ) {
                total += AttackersSub[i];
            }

            return total;
        }
    }

    /// <summary>
    /// Login request with a user name, a password and a remember-me flag; RememberMe defaults to
    /// false.
    /// </summary>
    public class AuthenticateUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
    }

    /// <summary>
    /// ResponseStatus is typed as object, so any status shape can be attached; readers must cast it
    /// themselves.
    /// </summary>
    public class AuthenticateUserResponse
    {
        public string SessionId { get; set; }
        public string UserName { get; set; }

        public object ResponseStatus { get; set; }
    }


    /// <summary>
    /// One boost entry, pairing a skill id with an amount; CharacterDto holds a list of these.
    /// </summary>
    public class BoostDto
    {
        public eSkillId Id { set; get; }
        public int Amount { set; get; }
    }

    /// <summary>
    /// A campaign entry that inherits a string Id from DtoBase. StartDate and EndDate are strings,
    /// and no date format is enforced here. CampaignParam is an untyped object for arbitrary extra
    /// data.
    /// </summary>
    public class CampaignDto : DtoBase
    {
        public eCampaignId CampaignId { set; get; }
        public string StartDate { set; get; }
        public string EndDate { set; get; }
        public bool Enabled { set; get; }
        public string BannerUri { set; get; }
        public string BannerMsg { set; get; }
        public bool ButtonEnabled { set; get; }
        public int ButtonColor { set; get; }
        public string TargetUrl { set; get; }
        public object CampaignParam { set; get; }
    }

    public class CampaignListDto
    {
        public List<CampaignDto> CampaignList { set; get; }
    }

    /// <summary>
    /// Snapshot of one character: level, XP, skill level and skill XP, plus its boosts.
    /// </summary>
    public class CharacterDto
    {
        /// <summary>
        /// Id starts as NULL and Boosts as an empty list, so callers can add boosts without a null
        /// check; the numeric fields start at zero.
        /// </summary>
        public CharacterDto()
        {
            Id = eCharacterId.NULL;
            Boosts = new List<BoostDto>();
        }

        public eCharacterId Id { set; get; }
        public int Level { set; get; }
        public int XP { set; get; }
        public int SkillLevel { set; get; }
        public int SkillXp { set; get; }
        public List<BoostDto> Boosts { set; get; }
    }

    /// <summary>
    /// Describes one character's level change as before and after values (level, XP and max XP),
    /// followed by separate XP amounts for flag bonus, block count, boost and score bonus. Nothing
    /// in this class ties those amounts to the before and after values.
    /// </summary>
    public class CharacterLevelUpDto
    {
        public eCharacterId Id { set; get; }
        public int FromLevel { set; get; }
        public int ToLevel { set; get; }
        public int FromXp { set; get; }
        public int FromMaxXp { set; get; }
        public int ToXp { set; get; }
        public int MaxXp { set; get; }
        public int FlagBonusXp { set; get; }
        public int BlockCountXp { set; get; }
        public int BoostXp { set; get; }
        public int ScoreBonusXp { set; get; }
    }

    /// <summary>
    /// Carries a friend count alongside separate XP amounts for the main and sub characters.
    /// </summary>
    public class CharacterXpRewardDto
    {
        public int FriendCount { set; get; }
        public int MainXp { set; get; }
        public int SubXp { set; get; }
    }

    public class CheckForLikedReward
    {
        public string playerId { set; get; }
    }

    /// <summary>
    /// Reply giving the current like count, the count at which the next reward is granted, the
    /// reward gained, and a status.
    /// </summary>
    public class CheckForLikedRewardResponseDto
    {
        public int CurrentLikeCount { set; get; }
        public int NextRewardLikeCount { set; get; }
        public int RewardGained { set; get; }
        public OperationStatus Status { set; get; }
    }

    public class ClaimInvitation
    {
        public string InvitationCode { get; set; }
    }

    public class ClaimInvitationResponseDto
    {
        public OperationStatus status { set; get; }
    }

    public class ClaimMapReward
    {
        public eAreaId areaId { get; set; }
        public eRewardPackId rewardPackId { get; set; }
        public eEventAreaId eventAreaId { get; set; }
    }

    /// <summary>
    /// Reply for claiming a map reward.
    /// </summary>
    public class ClaimMapRewardResponseDto
    {
        /// <summary>
        /// Starts as Failure with a null Reward, so a reader should check Status before touching
        /// Reward.
        /// </summary>
        public ClaimMapRewardResponseDto()
        {
            Status = OperationStatus.Failure;
            Reward = null;
        }

        public OperationStatus Status { set; get; }
        public ProgressionRewardDto Reward { set; get; }
    }

    /// <summary>
    /// Request naming how many stars are being claimed, as a plain int with no range check here.
    /// </summary>
    public class ClaimStampReward
    {
        public int starCount { get; set; }
    }

    public class ClaimStampRewardResponseDto
    {
        public OperationStatus status { set; get; }
        public PlayerDto player { set; get; }
        public PlayerSummaryDto playerSummary { set; get; }
    }

    public class ClearStageGooResponseDto
    {
        public OperationStatus Status { set; get; }
        public PlayerDto Player { set; get; }
    }

    /// <summary>
    /// Answers a pending friend request; when Cancel is true the request is withdrawn or declined
    /// rather than confirmed.
    /// </summary>
    public class ConfirmFriendRequest
    {
        public string FriendPlayerId { set; get; }
        public string MessageContentKey { set; get; }
        public bool Cancel { set; get; }
    }

    public class ConfirmFriendRequestResponseDto
    {
        public OperationStatus Status { set; get; }
        public bool IsAlreadyFriend { get; set; }
    }

    /// <summary>
    /// Connect payload describing the client: name, ids, language, device, UUId, and both an app
    /// Version and a GameDataVersion as ints.
    /// </summary>
    public class ConnectDto
    {
        public string UserName { set; get; }
        public string GameCenterId { set; get; }
        public string Language { set; get; }
        public string Device { set; get; }
        public string UUId { set; get; }
        public int Version { set; get; }
        public int GameDataVersion { set; get; }
    }

    public class CreateUser
    {
        public string Username { set; get; }
        public string Password { set; get; }
        public string GameCenterId { set; get; }
        public string CountryCode { set; get; }
    }

    /// <summary>
    /// Has no members at all, so only its type carries meaning.
    /// </summary>
    public class CreateUserResponseDto
    {
    }

    public class DecorationDto
    {
        public eSkillId BoostId { set; get; }
        public int Amount { set; get; }
        public int SlotIndex { set; get; }
        public int LocalPos { set; get; }
    }

    /// <summary>
    /// Device record keyed by the inherited Id and linked to a player through PlayerId.
    /// </summary>
    public class DeviceDto : DtoBase
    {
        public DeviceDto()
        {
        }

        /// <summary>
        /// JsonType is getter-only and always returns "Device"; it cannot be set, so every instance
        /// reports the same kind.
        /// </summary>
        public string JsonType { get { return "Device"; } }
        public string PlayerId { get; set; }
    }

    /// <summary>
    /// Base class supplying the string Id to CampaignDto, DeviceDto, FacebookIndexDto,
    /// FriendListDto, GameDataDto, GetInboxResponseDto, InboxDto and InboxMessageContentDto.
    /// </summary>
    public class DtoBase
    {
        public string Id { set; get; }
    }

    /// <summary>
    /// Error reply pairing a ResponseStatus object with a Url string.
    /// </summary>
    public class ErrorResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public string Url { get; set; }
    }

    public class EventMain
    {
        public eAreaId AreaId { set; get; }
        public eCampaignId CampaignId { set; get; }
    }

    /// <summary>
    /// Event reply carrying a status, a friend multiplier expressed as a whole-number percentage,
    /// and an inbox message total.
    /// </summary>
    public class EventResponseDto
    {
        public OperationStatus status { set; get; }
        public int MultiplierFriendPercentage { set; get; }
        public int TotalInboxMessage { set; get; }
    }

    /// <summary>
    /// Index record that maps its inherited Id to a PlayerId. JsonType is fixed to "FacebookIndex".
    /// </summary>
    public class FacebookIndexDto : DtoBase
    {
        public FacebookIndexDto()
        {
        }

        public string JsonType { get { return "FacebookIndex"; } }
        public string PlayerId { get; set; }
    }

    public class FinishTutorial
    {
        public string TutorialName { set; get; }
    }

    public class FinishTutorialResponseDto
    {
        public OperationStatus status { set; get; }
    }

    /// <summary>
    /// Friend view that repeats FriendDto's relationship flags and closeness values and adds
    /// profile data: name, XP, class, main and sub characters, decorations, totals, high scores and
    /// cooldown tick counts. Its list and character fields start null because the class has no
    /// constructor.
    /// </summary>
    public class FriendDetailsDto {
        public string PlayerId { set; get; }
        public string Name { set; get; }
        public int Xp { set; get; }
        public int Class { set; get; }
        public int MyCloseness { set; get; }
        public int TheirCloseness { set; get; }
        public string FacebookId { set; get; }
        public string FacebookProfilePictureId { set; get; }
        public bool IsFavourite { set; get; }
        public bool IsFriend { set; get; }
        public bool IsFacebookFriend { set; get; }
        public bool IsFollower { set; get; }
        public bool IsFollowing { set; get; }
        public CharacterDto MainCharacter { set; get; }
        public CharacterDto SubCharacter { set; get; }
        public List<DecorationDto> DecorationSelection { set; get; }
        public int TotalStarstick { set; get; }
        public int TotalTreasure { set; get; }
        public int TotalAllClear { set; get; }
        
        public int WeeklyHighScore { set; get; }
        public int AllTimeHighScore { set; get; }
        
        /// <summary>
        /// LastLoginTicks and the cooldown fields are raw long tick counts. No unit conversion is
        /// done here, so they are compared as the sender set them.
        /// </summary>
        public long LastLoginTicks { set; get; }
        public bool CanReceiveElixir { set; get; }
        public long ElixirCooldownEndTicks { set; get; }
        public long RequestElixirCooldownEndTicks { set; get; }
        public bool IsNewFriend { get; set; }
        public bool IsNewFollower { get; set; }
        public bool IsNewFollowing { get; set; }
    }

    /// <summary>
    /// Relationship record between the owner and one other player, keyed by PlayerId.
    /// </summary>
    public class FriendDto
    {
        /// <summary>
        /// Sets only PlayerId; every flag stays false and every tick count stays zero.
        /// </summary>
        public FriendDto(string playerId)
        {
            PlayerId = playerId;
        }

        /// <summary>
        /// Leaves PlayerId null, so the object can be created first and filled property by
        /// property.
        /// </summary>
        public FriendDto()
        {
        }

        public string PlayerId { set; get; }
        public int MyCloseness { set; get; }
        public int TheirCloseness { set; get; }
        public bool IsFavourite { set; get; }
        public bool IsFriend { set; get; }
        public bool IsFacebookFriend { set; get; }
        public bool IsFollower { set; get; }
        public bool IsFollowing { set; get; }
        public long CooldownEndTicks { set; get; }
        public long LastUsedTicks { set; get; }
        public long ElixirCooldownEndTicks { set; get; }
        public long RequestElixirCooldownEndTicks { set; get; }
        public bool IsNewFriend { get; set; }
        public bool IsNewFollower { get; set; }
        public bool IsNewFollowing { get; set; }

        /// <summary>
        /// GetFriends.ClearNotification takes one of these values. When the property is never set
        /// it holds NONE, because NONE is the first member and therefore has the value 0.
        /// </summary>
        public enum eClearNotification
        {
            NONE,
            FRIEND,
            FOLLOWING,
            FOLLOWER,
            ALL
        }
    }
    /// <summary>
    /// Stored friend list for one player, tagged by JsonType "FriendList".
    /// </summary>
    public class FriendListDto : DtoBase
    {
        /// <summary>
        /// All four lists start empty and both flags start false, so callers can append friends,
        /// invites and ids right away. The reward counters and SuccessfullyInvitedCount start at
        /// zero.
        /// </summary>
        public FriendListDto()
        {
            Friends = new List<FriendDto>();
            FriendsInvited = new List<FriendsInvitedDto>();
            FriendsAlreadyOn = new List<string>();
            InvitersRewarded = new List<string>();
            InvitationClaimed = false;
            SharedViaLine = false;
        }

        public string JsonType { get { return "FriendList"; } }
        /// <summary>
        /// Three counters for closeness rewards, kept separate by whether one side, one side plus
        /// the other, or both sides reached maximum closeness.
        /// </summary>
        public int NumRewardsMaxMyCloseness { set; get; }
        public int NumRewardsOneMyClosenessAndTheirCloseness { set; get; }
        public int NumRewardsBothReachedMaxCloseness { set; get; }
        public List<FriendDto> Friends { set; get; }
        public List<FriendsInvitedDto> FriendsInvited { set; get; }
        public List<string> FriendsAlreadyOn { set; get; }
        public List<string> InvitersRewarded { set; get; }
        public int SuccessfullyInvitedCount { set; get; }
        public bool InvitationClaimed { set; get; }
        public bool SharedViaLine { set; get; }
    }
    /// <summary>
    /// One invite batch.
    /// </summary>
    public class FriendsInvitedDto
    {
        public FriendsInvitedDto()
        {
            // Stamps creation with DateTime.UtcNow.Ticks, in 100-nanosecond units. Assigning
            // TimeCreated later replaces the stamp. FacebookIds is not initialised and stays null
            // until set.
            TimeCreated = System.DateTime.UtcNow.Ticks; // always init to current time
        }

        public long TimeCreated { set; get; }
        public string RequestId { set; get; }
        public List<string> FacebookIds { set; get; }
    }

    public class FriendsInvitedGetResponseDto
    {
        /// <summary>
        /// Copies the per-friend coin and elixir reward amounts from GameDefinitions, cast to int,
        /// so a reply built without setting them still reports those defaults. The two lists stay
        /// null.
        /// </summary>
        public FriendsInvitedGetResponseDto()
        {
            PerFriendInviteCoinRewardAmt = (int)GameDefinitions.DEF_PER_FRIEND_INVITE_COIN_REWARD_AMT;
            PerFriendInviteElixirRewardAmt = (int)GameDefinitions.DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT;
        }

        public List<FriendsInvitedDto> FriendsInvited { set; get; }
        public List<string> FriendsAlreadyOn { set; get; }
        public int SuccessfullyInvitedCount { set; get; }
        public bool HasSharedViaLine { set; get; }
        public int PerFriendInviteCoinRewardAmt { set; get; }
        public int PerFriendInviteElixirRewardAmt { set; get; }
    }


    /// <summary>
    /// Gacha draw request described by three flags (hero, premium, retry), all false by default.
    /// </summary>
    public class Gacha
    {
        public bool IsHero { set; get; }
        public bool IsPremium { set; get; }
        public bool IsRetry { set; get; }
    }

    /// <summary>
    /// Installment payment for a gacha; PayByDiamond picks the payment currency as a flag.
    /// </summary>
    public class GachaInstallmentPay
    {
        public bool IsHero { set; get; }
        public bool PayByDiamond { set; get; }
    }

    public class GachaInstallmentPayResponseDto
    {
        public OperationStatus status { set; get; }
    }

    /// <summary>
    /// Gacha result. It carries a single CharacterId and IsNewCharacter, plus lists of ids, new
    /// flags, full character snapshots and lunch box items. All the lists are null unless assigned.
    /// </summary>
    public class GachaResponseDto
    {
        public eCharacterId CharacterId { set; get; }
        public bool IsNewCharacter { set; get; }
        public List<eCharacterId> CharacterList { set; get; }
        public List<bool> newFlagList { set; get; }
        public OperationStatus status { set; get; }
        public List<CharacterDto> Characters { set; get; }
        public List<LunchBoxItemDto> LunchBoxSelection { set; get; }
        public bool IsRetry { set; get; }
        public bool HasRetry { set; get; }
    }

    /// <summary>
    /// Game data blob stored as a string in Data, tagged with an int Version and JsonType
    /// "GameData".
    /// </summary>
    public class GameDataDto : DtoBase
    {
        public GameDataDto()
        {
        }

        public string JsonType { get { return "GameData"; } }
        public int Version { get; set; }
        public string Data { set; get; }
    }
    /// <summary>
    /// Lists the available game data versions; Versions is null until assigned, despite the empty
    /// constructor.
    /// </summary>
    public class GameDataConfigDto
    {
        public GameDataConfigDto()
        {
        }

        public List<int> Versions { get; set; }
    }
    public class GetCampaign
    {
        public eStageId stageId { set; get; }
    }

    public class GetCampaignResponseDto
    {
        public List<CampaignDto> Campaigns { set; get; }
    }

    public class GetFriends
    {
        public bool BestFriends { set; get; }
        public bool Follows { set; get; }
        public bool Followers { set; get; }
        public FriendDto.eClearNotification ClearNotification { set; get; }
    }

    public class GetFriendsInvited
    {
    }

    /// <summary>
    /// Asks for progression of several players by id; the list is null unless the sender fills it.
    /// </summary>
    public class GetFriendsProgression
    {
        public List<string> FriendsPlayerId { set; get; }
    }

    /// <summary>
    /// Progression is a list of lists of ProgressionDto. Nothing here ties its outer length or
    /// order to the requested ids.
    /// </summary>
    public class GetFriendsProgressionResponseDto
    {
        public List<List<ProgressionDto>> Progression { set; get; }
    }

    public class GetFriendsResponseDto
    {
        public OperationStatus Status { set; get; }
        public List<FriendDetailsDto> Friends { set; get; }
    }

    /// <summary>
    /// Inbox fetch that passes back a RefreshToken and chooses the event inbox with a flag.
    /// </summary>
    public class GetInbox
    {
        public string RefreshToken { set; get; }
        public bool IsEventInbox { set; get; }
    }

    /// <summary>
    /// Inbox reply returning messages, a new RefreshToken and an Updated flag, plus the Id
    /// inherited from DtoBase.
    /// </summary>
    public class GetInboxResponseDto : DtoBase
    {
        public List<MessageDto> Messages { set; get; }
        public string RefreshToken { set; get; }
        public bool Updated { set; get; }
    }

    public class GetLeaderboard
    {
        public eRankingId Type { set; get; }
    }

    /// <summary>
    /// One leaderboard reply. The world and candy ranking dates are plain strings, and
    /// EstimatedWorldRank is an int that defaults to 0 when unset.
    /// </summary>
    public class GetLeaderboardResponseDto
    {
        public OperationStatus Status { set; get; }
        public LeaderboardDto Leaderboard { set; get; }
        public List<PlayerDetailsDto> PlayerDetails { set; get; }
        public bool IsResult { set; get; }
        public bool HasActiveWorldRanking { set; get; }
        public string WorldRankingStartDate { get; set; }
        public string WorldRankingEndDate { get; set; }
        public bool ShowWorldRankingResult { get; set; }
        public bool HasRowsLeft { get; set; }
        public int EstimatedWorldRank { get; set; }
        public string CandyWorldRankingEndDate { get; set; }
        public bool ShowCandyFriendRankingResult { get; set; }
        public bool ShowCandyWorldRankingResult { get; set; }
        public PlayerSummaryDto Summary { get; set; }

        /// <summary>
        /// Minimal profile for each leaderboard entry: name, ids and elixir eligibility with its
        /// cooldown tick count.
        /// </summary>
        public class PlayerDetailsDto
        {
            public string PlayerId { set; get; }
            public string Name { set; get; }
            public string FacebookId { set; get; }
            public string FacebookProfilePictureId { set; get; }
            public bool CanReceiveElixir { set; get; }
            public long ElixirCooldownEndTicks { set; get; }
        }
    }

    /// <summary>
    /// Batches several leaderboard queries; each Params entry pairs a ranking type with a
    /// ResultOnly flag.
    /// </summary>
    public class GetLeaderboards
    {
        public List<Params> ParamsList { get; set; }

        public class Params
        {
            public eRankingId Type { set; get; }
            public bool ResultOnly { set; get; }
        }
    }

    /// <summary>
    /// Batched reply holding one shared summary and a list of single-leaderboard replies.
    /// </summary>
    public class GetLeaderboardsResponseDto
    {
        public OperationStatus Status { set; get; }
        public PlayerSummaryDto Summary { get; set; }
        public List<GetLeaderboardResponseDto> ResponseList { set; get; }
    }

    public class GetLike
    {
        public string playerId { set; get; }
    }

    public class GetLikeResponseDto
    {
        public int LikeCount { set; get; }
        public eLikeStatus LikeStatus { set; get; }
    }

    public class GetNewOrUnreadMessageCount
    {
        public string PlayerId { get; set; }
    }

    /// <summary>
    /// Player fetch request; its flags select the extra leaderboards to include, and
    /// GameDataVersion reports the client's data version.
    /// </summary>
    public class GetPlayer
    {
        public bool GetBestFriendLeaderboard { set; get; }
        public int GameDataVersion { get; set; }
        public bool GetCandyEventLeaderboard { get; set; }
    }

    public class GetPlayerByFacebookId
    {
        public string FacebookId { set; get; }
        public string Password { set; get; }
    }

    public class GetPlayerByFacebookIdResponseDto
    {
        public string Id { set; get; }
        public OperationStatus Status { set; get; }
        public string UserName { set; get; }
    }

    public class GetPlayerByGameCenter
    {
        public string GameCenterId { set; get; }
        public string Password { set; get; }
    }

    public class GetPlayerByGameCenterResponseDto
    {
        public string Id { set; get; }
        public OperationStatus Status { set; get; }
        public string UserName { set; get; }
    }

    /// <summary>
    /// Main player reply combining player, progression, summary, leaderboards, game data versions,
    /// game data and campaigns.
    /// </summary>
    public class GetPlayerResponseDto
    {
        /// <summary>
        /// Starts in the FailedToGetPlayer state with null Player, Progression and Summary. The
        /// three lists start empty, so a failed reply still serialises empty lists rather than
        /// nulls. SendElixirIntervalSecs comes from GameDefinitions cast to int. ServerTicks,
        /// MaintenanceTicks and ActiveGameDataVersion stay zero until set.
        /// </summary>
        public GetPlayerResponseDto()
        {
            Status = OperationStatus.FailedToGetPlayer;
            Progression = null;
            Player = null;
            Summary = null;
            SendElixirIntervalSecs = (int)GameDefinitions.DEF_ELIXIR_SEND_FRIEND_TIMER;
            Leaderboards = new List<GetLeaderboardResponseDto>();
            AvailableGameDataVersions = new List<int>();
            CampaignList = new List<CampaignDto>();
        }

        public OperationStatus Status { set; get; }
        public long ServerTicks { set; get; }
        public PlayerDto Player { set; get; }
        public List<ProgressionDto> Progression { set; get; }
        public PlayerSummaryDto Summary { set; get; }
        public int SendElixirIntervalSecs { set; get; }
        public List<GetLeaderboardResponseDto> Leaderboards { set; get; }
        public int ActiveGameDataVersion { set; get; }
        public List<int> AvailableGameDataVersions { set; get; }
        public GameDataDto GameData { set; get; }
        public List<CampaignDto> CampaignList { set; get; }
        public long MaintenanceTicks { set; get; }
    }

    /// <summary>
    /// Requests a service URL for a client version on a given platform.
    /// </summary>
    public class GetServiceUrl
    {
        public int Version { set; get; }
        public ePlatform Platform { set; get; }
    }

    public class GetUserId
    {
    }

    public class GetUserIdResponseDto
    {
        public string UserId { set; get; }
        public OperationStatus status { set; get; }
    }

    /// <summary>
    /// Unlock history entry: TotalValue is a float running value kept next to an int Count.
    /// </summary>
    public class HistoryItemDto
    {
        public eUnlockRequireType ReqType { set; get; }
        public string Id { set; get; }
        public float TotalValue { set; get; }
        public int Count { set; get; }
    }

    public class InboxClaimItem
    {
        public string MessageContentKey { set; get; }
    }

    /// <summary>
    /// Reply to claiming an inbox item. It carries inventory, summary, level-ups, unlocks, gacha
    /// point before and after values, and ranking dates.
    /// </summary>
    public class InboxClaimItemResponseDto
    {
        /// <summary>
        /// Explicit values 0 to 2. An unset invitationStatus reads as STAT_NULL, because 0 is the
        /// default for any enum field.
        /// </summary>
        public enum eInvitationStatus
        { 
            STAT_NULL = 0,
            STAT_VALID = 1,
            STAT_EXPIRED = 2,
        }
        
        /// <summary>
        /// One granted reward, given as item type, amount and skill id.
        /// </summary>
        public class ClaimedReward
        {
            public eItemTypeId itemType { set; get; }
            public int itemAmount { set; get; }
            public eSkillId skillId { set; get; }
        }

        public OperationStatus Status { set; get; }
        public InventoryDto InventoryDto { set; get; }
        public PlayerSummaryDto Summary { get; set; }
        public List<LunchBoxItemDto> LunchBoxSelection { set; get; }
        public List<CharacterLevelUpDto> LevelUpCharacters { set; get; }
        public List<eCharacterId> UnlockedCharacters { set; get; }
        /// <summary>
        /// Each gacha point total appears as an Old and New pair, so a client can show the change;
        /// the difference is not computed here.
        /// </summary>
        public int OldHeroTotalGachaPoint { set; get; }
        public int NewHeroTotalGachaPoint { set; get; }
        public int OldMonsterTotalGachaPoint { set; get; }
        public int NewMonsterTotalGachaPoint { set; get; }
        public string NextWorldRankingStartDate { get; set; }
        public string NextWorldRankingEndDate { get; set; }
        public eInvitationStatus invitationStatus { set; get; }
        // MAIN & SUB CHARACTER LEVEL & XP 
        public CharacterLevelUpDto LevelUpMainCharacter { set; get; }
        public CharacterLevelUpDto LevelUpSubCharacter { set; get; }
        /// <summary>
        /// CharXPReward is a bare int array with no fixed length or meaning set in this class; it
        /// is null until assigned.
        /// </summary>
        public int[] CharXPReward { set; get; }
        public int totalInboxClaimed { set; get; }
        public List<ClaimedReward> ClaimedRewardList { set; get; }
    }

    /// <summary>
    /// Inbox record listing message statuses, tagged with JsonType "Inbox".
    /// </summary>
    public class InboxDto : DtoBase
    {
        public List<InboxMessageStatusDto> Messages { set; get; }
        public string JsonType { get { return "Inbox"; } }
    }

    /// <summary>
    /// Message body record. Subject and content are string-to-string dictionaries, with separate
    /// localization id fields alongside them; both dictionaries are null until set.
    /// </summary>
    public class InboxMessageContentDto : DtoBase
    {
        public string JsonType { get { return "InboxContent"; } }
        public string MessageFrom { set; get; }
        public string MessageFromId { set; get; }
        public Dictionary<string, string> MessageSubject { set; get; }
        public Dictionary<string, string> MessageContent { set; get; }
        public string MessageSubjectLocalizationId { set; get; }
        public string MessageContentLocalizationId { set; get; }
    }

    /// <summary>
    /// Per-message state: status, the key of its content record, creation and expiry tick counts,
    /// type, item type and count, and string parameters.
    /// </summary>
    public class InboxMessageStatusDto
    {
        public InboxMessageStatus MessageStatus { set; get; }
        public string MessageContentKey { set; get; }
        public long MessageTimeCreated { set; get; }
        public long MessageExpireTicks { set; get; }
        public eInboxMessageType MessageType { set; get; }
        public eItemTypeId ItemType { set; get; }
        public List<string> MessageParams { set; get; }
        public int ItemCount { set; get; }
    }

    public class IncrementSuccessfullyInvitedFriendsFB
    {
        public string NewUserFacebookId { set; get; } // Facebook Id of the new user
        public List<string> FacebookIds { set; get; } // List of Facebook Ids of the friends
    }
}
