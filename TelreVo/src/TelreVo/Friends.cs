/*
 * Keeps a static, in-memory cache of the player's friends, follows and followers, the counts of
 * new ones, the friend block chosen for a party and default characters for that block. OnLogin
 * must run first: it creates the All list, marks the cache dirty, resets the new counters, stores
 * the login leaderboards and pushes Facebook friends to the server. Refresh fetches the full list
 * from the server only while the dirty flag is set, and GetBestFriends and GetFriends filter and
 * sort that cached list. Other update methods edit entries in place by player id. Login
 * leaderboards are shown after a campaign completes, with candy event results queued before
 * ranking panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelreVo.Net;
using TelreVo.Extensions;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using Social = TelreVo.Social;

namespace TelreVo {
    public static class Friends {

        /// <summary>
        /// Interval of time to send elixir in seconds
        /// </summary>
        public static int SendElixirIntervalSecs { get; set; }

        /// <summary>
        /// Holds temporary data for player's friend selection.
        /// </summary>
        public static List<Friend> FriendBlockSelection { get; private set; }

        /// <summary>
        /// True while a friend block is picked; SetFriendBlockSelection and Clear set the selection
        /// back to null.
        /// </summary>
        public static bool HasFriendBlock { get { return SelectedFriendBlock != null; } }

        public static Friend SelectedFriendBlock { get; set; }

        /// <summary>
        /// Null until OnLogin creates it, so Find, Refresh's rebuild and the update methods need
        /// OnLogin to have run.
        /// </summary>
        public static List<Friend> All { get; private set; }

        public static CharacterDto DefaultMainFriendBlock { get; private set; }

        public static CharacterDto DefaultSubFriendBlock { get; private set; }

        public static List<GetLeaderboardResponseDto> LoginLeaderboards { get; set; }

        private static Social.GetFriendsDelegate _onGetFriendsDelegate;
        private static ResponseCallback _onRefreshResponse;
        private static ErrorCallback _onRefreshError;
        /// <summary>
        /// Starts true and is set again by OnLogin and Clear; only a successful Refresh sets it
        /// false. Direct edits to All through the update methods leave it unchanged, so those edits
        /// are kept until the next forced fetch.
        /// </summary>
        private static bool isDirty = true;

        /// <summary>
        /// Each counter holds the entries the server marked new whose ids are not already in the
        /// matching list of the PlayerState new flags.
        /// </summary>
        public static int totalNewFriend { get; private set; }
        public static int totalNewFollowing { get; private set; }
        public static int totalNewFollower { get; private set; }

        /// <summary>
        /// Handler on player login.
        /// </summary>
        public static void OnLogin(GetPlayerResponseDto dto) {

            // A fresh list replaces any previous friends, and the dirty flag forces the next
            // Refresh to fetch from the server.
            All = new List<Friend>();
            isDirty = true;

            SendElixirIntervalSecs = dto.SendElixirIntervalSecs;
            totalNewFriend = 0;
            totalNewFollowing = 0;
            totalNewFollower = 0;

            LoginLeaderboards = dto.Leaderboards;

            // Removing before adding keeps exactly one subscription when OnLogin runs more than
            // once.
            CampaignManager.instance.CampaignComplete -= ShowLoginLeaderboards;
            CampaignManager.instance.CampaignComplete += ShowLoginLeaderboards;

            UpdateFacebookFriends();

        }

        /// <summary>
        /// Each flag clears its own counter independently, and several can be cleared in one call.
        /// </summary>
        public static void ClearTotalNew(bool isFriend,bool isFollowing,bool isFollower) {
            if (isFriend) {
                totalNewFriend = 0;
            }
            if (isFollowing) {
                totalNewFollowing = 0;
            }
            if (isFollower) {
                totalNewFollower = 0;
            }
        }

        /// <summary>
        /// Negative totals are stored as zero. Only the first true flag is applied:
        /// UpdateTotalNew(false, true, true, 5) sets totalNewFollowing to 5 and leaves
        /// totalNewFollower unchanged.
        /// </summary>
        public static void UpdateTotalNew(bool isFriend, bool isFollowing, bool isFollower, int newTotal) {
            if (newTotal < 0) {
                newTotal = 0;
            }
            
            if (isFriend) {
                totalNewFriend = newTotal;
            } else if (isFollowing) {
                totalNewFollowing = newTotal;
            } else if (isFollower) {
                totalNewFollower = newTotal;
            }
        }

        /// <summary>
        /// Merges a best-friend list into All without a server fetch. Each entry replaces the
        /// Friend with the same PlayerId or is appended, and cached entries missing from the new
        /// list stay. Only totalNewFriend is recounted: it counts entries flagged new whose id is
        /// not in LastNewBestFriendList, so an id already recorded there adds nothing.
        /// </summary>
        public static void UpdateBestFriendList(List<FriendDetailsDto> newFriendList) {
            
            ClearTotalNew(true, false,false);

            NewFlags newFlag = PlayerState.GetNewFlags();
            for (int i = 0; i < newFriendList.Count; i++) {
                FriendDetailsDto f = newFriendList[i];
                int index = -1;
                if (f.IsNewFriend) {
                    index = newFlag.LastNewBestFriendList.FindIndex(l => l == f.PlayerId);
                    if (index < 0) {
                        totalNewFriend++;
                    }
                }

                index = All.FindIndex(l => l.Dto.PlayerId == f.PlayerId);
                if (index < 0) {
                    All.Add(new Friend(f));
                } else {
                    All[index] = new Friend(f);
                }
                
            }
            
        }       
        
        /// <summary>
        /// Clear information on currently active friends.
        /// </summary>
        public static void Clear()
        {
            // Marks the cache dirty and drops the party selection but leaves All as is; its
            // contents are replaced on the next successful Refresh.
            isDirty = true;
            if (FriendBlockSelection != null)
            {
                FriendBlockSelection.Clear();
                FriendBlockSelection = null;
            }
            SelectedFriendBlock = null;
        }

        public static void UpdateFriendNewNotification(
            bool BestFriends,
            bool Follows,
            bool Followers,
            List<string> friendIdList,
            Action doneCallback,
            Action errorCallback) {
            // The done callback runs for any response that reaches the success handler, whatever
            // its status. The error handler returns whether an error callback was present to
            // receive the failure.
            Connection.Instance.Server.UpdateViewedFriend(
                BestFriends,
                Follows,
                Followers,
                friendIdList,
                response => {
                    GetFriendsResponseDto result = (GetFriendsResponseDto)response.Object;

                    if (result != null &&
                        result.Status == OperationStatus.Success) {
                        Debug.Log("Update okay..");
                    }

                    if (doneCallback != null) {
                        doneCallback();
                    }
                },
                response => {
                    if (errorCallback != null) {
                        errorCallback();
                        return true;
                    } else {
                        return false;
                    }
                });
        }

        public static void Refresh(FriendDto.eClearNotification ClearNotification, Action doneCallback, Action errorCallback = null, bool skipAble = true)
        {            

            // When the cache is clean, doneCallback runs at once and no request is made, so
            // ClearNotification is not sent either. Otherwise all three relations are fetched and
            // All is rebuilt from scratch. skipAble is passed through unchanged to the server's
            // GetFriends call.
            if (!isDirty)
            {
                if (doneCallback != null)
                {
                    doneCallback();
                }
                return;
            }
            
            Connection.Instance.Server.GetFriends(true, true, true, ClearNotification,
                response =>
                {

                    GetFriendsResponseDto result = (GetFriendsResponseDto)response.Object;

                    if (result != null &&
                        result.Status == OperationStatus.Success)
                    {
                        // Clearing rather than merging means entries added locally, such as
                        // cooldown placeholders, are dropped on each successful fetch.
                        All.Clear();
                        
                        ClearTotalNew(true, true, true);
                        NewFlags newFlag = PlayerState.GetNewFlags();
                        
                        foreach (FriendDetailsDto detailsDto in result.Friends)
                        {
                            int index = -1;
                            if (detailsDto.IsNewFriend) {
                                index = newFlag.LastNewBestFriendList.FindIndex(l => l == detailsDto.PlayerId);
                                if (index < 0) {
                                    totalNewFriend++;
                                }
                            }
                            // Followings and followers that are also best friends are not counted
                            // as new. For example, an entry with IsNewFriend, IsNewFollower and
                            // IsFriend all true and absent from LastNewBestFriendList raises
                            // totalNewFriend by one and totalNewFollower by nothing.
                            if (detailsDto.IsNewFollowing && !detailsDto.IsFriend) {
                                index = newFlag.LastNewFollowingList.FindIndex(l => l == detailsDto.PlayerId);
                                if (index < 0) {
                                    totalNewFollowing++;
                                }
                            }
                            if (detailsDto.IsNewFollower && !detailsDto.IsFriend) {
                                index = newFlag.LastNewFollowerList.FindIndex(l => l == detailsDto.PlayerId);
                                if (index < 0) {
                                    totalNewFollower++;
                                }
                            }
                            All.Add(new Friend(detailsDto));
                        }


                        // Set only after the list is fully rebuilt. A null or non-success response
                        // calls errorCallback instead and keeps the flag set, so the next Refresh
                        // fetches again.
                        isDirty = false;

                        if (doneCallback != null)
                        {
                            doneCallback();
                        }
                    }
                    else
                    {
                        if (errorCallback != null)
                        {
                            errorCallback();
                        }
                    }
                },
                response =>
                {
                    // Returns true when an error callback existed to report the failure, false
                    // otherwise.
                    if (errorCallback != null)
                    {
                        errorCallback();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                },
                skipAble);
        }

        /// <summary>
        /// Does nothing unless Facebook reports a logged-in user. A null friend list from Social is
        /// ignored; any other list is sent to the server.
        /// </summary>
        public static void UpdateFacebookFriends()
        {
            if (FB.IsLoggedIn == false)
            {
                return;
            }

            Social.Instance.GetAllFriends((List<FacebookApiDto.Friend> friends) =>
            {

                if (friends == null)
                {
                    return;
                }

                UpdateFacebookFriends(friends);

            });
        }

        /// <summary>
        /// Updates the elixir cooldown of a cached friend. For a player not yet in All, it appends
        /// a placeholder holding just the player id, the cooldown and CanReceiveElixir set true, so
        /// the cooldown is still tracked. Ticks are stored as given.
        /// </summary>
        public static void UpdateElixirCooldown(string playerId, long elixirCooldownEndTicks)
        {
            var friend = Find(playerId);
            if (friend != null)
            {
                friend.Dto.ElixirCooldownEndTicks = elixirCooldownEndTicks;
            }
            else
            {
                var f = new FriendDetailsDto();
                f.PlayerId = playerId;
                f.CanReceiveElixir = true;
                f.ElixirCooldownEndTicks = elixirCooldownEndTicks;
                All.Add(new Friend(f));
            }

        }

        /// <summary>
        /// Follows the same pattern as UpdateElixirCooldown for the request cooldown; the
        /// placeholder sets only the player id and the request cooldown.
        /// </summary>
        public static void UpdateRequestElixirCooldown(string playerId, long requestElixirCooldownEndTicks)
        {
            var friend = Find(playerId);
            if (friend != null)
            {
                friend.Dto.RequestElixirCooldownEndTicks = requestElixirCooldownEndTicks;
            }
            else
            {
                var f = new FriendDetailsDto();
                f.PlayerId = playerId;
                f.RequestElixirCooldownEndTicks = requestElixirCooldownEndTicks;
                All.Add(new Friend(f));
            }
        }

        /// <summary>
        /// Returns the first entry with this player id, or null when none matches.
        /// </summary>
        public static Friend Find(string playerId) {
            return All.Find(f => f.Dto.PlayerId == playerId);
        }

        /// <summary>
        /// Keeps the existing Friend object and swaps in the new Dto and IsFavourite, so references
        /// already held to it stay current; an unknown id is appended.
        /// </summary>
        public static void UpdateFriend(FriendDetailsDto dto)
        {
            var f = All.Find(x => x.Dto.PlayerId == dto.PlayerId);
            if (f == null)
            {
                All.Add(new Friend(dto));
                return;
            }

            f.IsFavourite = dto.IsFavourite;
            f.Dto = dto;
        }

        public static void GetBestFriends (Action< List<Friend>> doneCallback, Action errorCallback)
        {
            // Uses the cached list when clean, keeps only best friends and sorts them by Class,
            // highest first, because the comparison is reversed.
            Refresh(FriendDto.eClearNotification.NONE, () =>
            {
                List<Friend> dlist = All.FindAll(f => f.Dto.IsFriend);
                dlist.Sort((l, r) => r.Dto.Class.CompareTo(l.Dto.Class));

                if (doneCallback != null)
                {
                    doneCallback(dlist);
                }

            }, () =>
            {
                if (errorCallback != null)
                {
                    errorCallback();
                }
            }, true);

        }

        public static void GetFriends(bool bestFriends, bool follows, bool followers, bool isClearNotification, Action<List<Friend>> doneCallback, Action errorCallback)
        {
            FriendDto.eClearNotification newType = FriendDto.eClearNotification.NONE;

            // Refresh is called with skipAble false. Each entry is added at most once, checked in
            // the order best friend, following, follower. A best friend never enters through the
            // follow flags, so with bestFriends false it is left out even if it follows.
            Refresh(newType, () =>
            {
                List<Friend> dlist = new List<Friend>();
                for (int i = 0; i < All.Count; i++) {
                    if (bestFriends && All[i].Dto.IsFriend) {
                        dlist.Add(All[i]);
                    } else if (follows && All[i].Dto.IsFollowing && !All[i].Dto.IsFriend) {
                        dlist.Add(All[i]);
                    } else if (followers && All[i].Dto.IsFollower && !All[i].Dto.IsFriend) {
                        dlist.Add(All[i]);
                    }
                }
                // Best-friend requests sort by Class descending; other requests sort by the sum of
                // both closeness values, descending. A friend with 3 and 4 (sum 7) comes before
                // one with 2 and 2 (sum 4).
                if (bestFriends) {
                    dlist.Sort((l, r) => r.Dto.Class.CompareTo(l.Dto.Class));
                } else {
                    dlist.Sort((l, r) => {
                        int rightCloseness = r.Dto.MyCloseness + r.Dto.TheirCloseness;
                        int leftCloseness = l.Dto.MyCloseness + l.Dto.TheirCloseness;
                        return rightCloseness.CompareTo(leftCloseness);
                    });
                }
                if (doneCallback != null) {
                    doneCallback(dlist);
                }
            }, () => {
                if (errorCallback != null) {
                    errorCallback();
                }
            }, false);

        }

        /// <summary>
        /// Sets a new selection used by friend party.
        /// </summary>
        public static void SetFriendBlockSelection(List<FriendDetailsDto> selection)
        {
            // Resets the chosen block and wraps each DTO in a new Friend in the given order, so
            // GetFriendBlockSelection indexes match positions in the selection. A null selection
            // throws when Count is read.
            SelectedFriendBlock = null;

            FriendBlockSelection = new List<Friend>(selection.Count);
            foreach (FriendDetailsDto friend in selection)
            {
                FriendBlockSelection.Add(new Friend(friend));
            }
        }

        /// <summary>
        /// Returns selected friend from the temporary selection.
        /// </summary>
        public static Friend GetFriendBlockSelection(int index)
        {
            // Returns null when there is no selection or the index is outside 0 to Count - 1.
            if (FriendBlockSelection == null || index < 0 || index >= FriendBlockSelection.Count) {
                return null;
            }

            return FriendBlockSelection[index];
        }

        /// <summary>
        /// Walks from the end so RemoveAt does not shift an unvisited item into the current index.
        /// Characters whose gacha probability is below the minimum are removed; one exactly at the
        /// minimum stays.
        /// </summary>
        private static void FilterOutMinProbability(float minimum, ref List<Game.Shared.eCharacterId> characters)
        {
            for (int i = characters.Count - 1; i >= 0; i--)
            {
                var properties = GameData.Instance.CharacterData.GetProperties(characters[i]);
                if (properties.gachaProbability < minimum)
                {
                    characters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Picks random character for main and sub of the default friend block,
        /// falling back to player's owned inventory.
        /// </summary>
		public static void InitializeDefaultFriendBlock()
		{

			// Picks one of five elements at random, and both main and sub are chosen from that
			// same element.
			var elementTypes = new List<Game.Shared.eElementTypeId>()
			{
				Game.Shared.eElementTypeId.ETY_LIGHT,
				Game.Shared.eElementTypeId.ETY_DARK,
				Game.Shared.eElementTypeId.ETY_FIRE,
				Game.Shared.eElementTypeId.ETY_WATER,
				Game.Shared.eElementTypeId.ETY_TREE
			};
			Game.Shared.eElementTypeId element = elementTypes[new System.Random().Next(elementTypes.Count)];

			// The main candidate pool is the gacha list built with the flag true, minus characters
			// under the probability threshold. Shuffled indices over the pool are handed to
			// FindRandomElementCharacter.
			var charactersNotInPedia = Game.Shared.GachaHelper.GetGachaList(
				Player.Instance.UserState.Dto,
				Player.Instance.UserState.Progression, true, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
            FilterOutMinProbability(0.0001f, ref charactersNotInPedia);
			int[] output;
			DrUtils.GetShuffledIndices(0, charactersNotInPedia.Count, out output);

			DefaultMainFriendBlock = new CharacterDto();
			DefaultMainFriendBlock.Id = PlayerHelper.FindRandomElementCharacter(
            GameData.Instance.CharacterData, element, charactersNotInPedia, output);
			DefaultMainFriendBlock.Level = 1;
			DefaultMainFriendBlock.SkillLevel = 1;

            List<CharacterDto> chars = Player.Instance.UserState.Dto.Inventory.Characters;
            // When no pooled character matches, the first hero of that element in the player's
            // inventory is used. If there is none, the Id stays NULL.
            if (DefaultMainFriendBlock.Id == Game.Shared.eCharacterId.NULL)
			{
                for (int i = 0; i < chars.Count; i++) {
                    Game.Shared.eCharacterId charId = chars[i].Id;
                    Game.Shared.CharacterProperties prop = GameData.Instance.CharacterData.GetProperties(charId);
                    if (Game.Shared.CharacterData.IsHero(prop.type) && prop.elementType == element) {
                        DefaultMainFriendBlock.Id = charId;
                        break;
                    }
                }
			}

			// The sub pool is the gacha list built with the flag false, filtered and shuffled the
			// same way. Its fallback takes the first non-hero of the element from the inventory.
			var mono = Game.Shared.GachaHelper.GetGachaList(
				Player.Instance.UserState.Dto,
				Player.Instance.UserState.Progression, false, GameData.Instance.CharacterData, GameData.Instance.ProgressionData);
            FilterOutMinProbability(0.0001f, ref mono);
			DrUtils.GetShuffledIndices(0, mono.Count, out output);		

			DefaultSubFriendBlock = new CharacterDto();
			DefaultSubFriendBlock.Id = PlayerHelper.FindRandomElementCharacter(
            GameData.Instance.CharacterData, element, mono, output);
			DefaultSubFriendBlock.Level = 1;
			DefaultSubFriendBlock.SkillLevel = 1;

			if (DefaultSubFriendBlock.Id == Game.Shared.eCharacterId.NULL)
			{
                for (int i = 0; i < chars.Count; i++)
                {
                    Game.Shared.eCharacterId charId = chars[i].Id;
                    Game.Shared.CharacterProperties prop = GameData.Instance.CharacterData.GetProperties(charId);
                    if (!Game.Shared.CharacterData.IsHero(prop.type) && prop.elementType == element)
                    {
                        DefaultSubFriendBlock.Id = charId;
                        break;
                    }
                }
            }
		}


        //EVENT PLATFORM
        public static bool IsShowLeaderboardOnLoginEnabled() {
            
            // Without a stored preference the leaderboard is shown. The stored value is a day of
            // the month, and only that number is compared with today's. The -1 stored by
            // ShowLeaderboardOnLogin(true) matches no day from 1 to 31, so it always shows.
            if (!PlayerPreference.HasKey(PlayerPreference.ePreferences.hideRankingDay)) {
                return true;
            }
            
            int hideRankingDay = int.Parse(PlayerPreference.Get(PlayerPreference.ePreferences.hideRankingDay));

            if (hideRankingDay == DateTime.Now.Day) {
                return false;   //TODAY no need to display
            } else {
                return true;    //NEXT DAY
            }


        }

        public static void ShowLeaderboardOnLogin(bool showOnLogin) {

            // Hiding stores today's day of the month, which hides the leaderboard for the rest of
            // that day; showing stores -1, which matches no day.
            int hideRanking = showOnLogin ? -1 : DateTime.Now.Day;
            PlayerPreference.Set(PlayerPreference.ePreferences.hideRankingDay, hideRanking.ToString());
        }

		/// <summary>
		/// Null lists are ignored, and candy event results are queued first. Ranking panels are
		/// queued at once, unless the list is non-empty, holds no result leaderboard and the
		/// summary has an unclaimed or pending world ranking invite. In that case they are queued
		/// only when the invitation notification calls back.
		/// </summary>
		public static void ShowLeaderboards (List<GetLeaderboardResponseDto> responses) {

            if (responses == null)
                return;

            PlayerSummaryDto playerSummary = Player.Instance.UserState.Summary;

            QueueCandyEventLeaderboard(responses);
			if(responses.Count > 0 && !HasResultLoginLeaderboard(responses) && 
                 (LeaderboardHelper.HasUnclaimedWorldRankingInvite(playerSummary) || LeaderboardHelper.HasPendingWorldRankingInvite(playerSummary))) {

				// The invitation dates are read from the first response, so an empty list shows
				// no invitation.
				DateTime leaderboardStartDate = responses[0].WorldRankingStartDate.FromIso8601String();
				DateTime leaderboardEndDate = responses[0].WorldRankingEndDate.FromIso8601String();
                UIWorldRankingInvitationNotification.OpenNormal(leaderboardStartDate, leaderboardEndDate, () => QueueLeaderboards(responses));
            } else {
                QueueLeaderboards(responses);
            }
        }                       

        /// <summary>
        /// Posts the Facebook username, user id and friend list only when a connection and server
        /// exist. The error handler returns true for every failure.
        /// </summary>
        private static void UpdateFacebookFriends(List<FacebookApiDto.Friend> friends)
        {
            // Send friends to server                
            Social social = Social.Instance;
            if (Connection.Instance != null && Connection.Instance.Server != null) {
                Connection.Instance.Server.UpdateFacebookFriends(
                    social.Username,
                    social.UserId,
                    friends,
            	    response =>
                {
                    UpdateFbFriendsResponseDto result = (UpdateFbFriendsResponseDto)response.Object;

                    if (result != null &&
                        result.Status != OperationStatus.Success)
                    {
                        return;
                    }

                },
                response =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Called when gameplay ends in login phase and displays leaderboards if necessary
        /// </summary>
        private static void ShowLoginLeaderboards()
        {
            // LoginLeaderboards is the same list object that QueueLeaderboards clears, so after
            // that has run, later campaign completions show nothing from it.
            ShowLeaderboards(LoginLeaderboards);
        }

        //EVENT PLATFORM
        public static void QueueCandyEventLeaderboard(List<GetLeaderboardResponseDto> responses) {
            // Only candy friend and candy world responses are handled, each only while its show
            // flag is set, and the player's own entry is found by the summary's player id. A
            // missing entry returns from the method, so later responses in the list are not
            // examined. The show flag is cleared only when the queued panel is opened.
            for(int i = 0; i < responses.Count; i++) {

                GetLeaderboardResponseDto dto = responses[i];
                if(dto.Leaderboard == null) {
                    continue;
                }

                if(dto.Leaderboard.Type != eRankingId.GRK_CANDY_FRIEND && dto.Leaderboard.Type != eRankingId.GRK_CANDY_WORLD) {
                    continue;
                }

                //World Ranking
                if (dto.Leaderboard.Type == eRankingId.GRK_CANDY_WORLD && dto.ShowCandyWorldRankingResult) {
                    LeaderboardDto.Entry entry = dto.Leaderboard.Entries.Find(e => e.PlayerId == dto.Summary.PlayerId);
                    if (entry == null)
                        return;

                    GuiManager.Instance.OpenUIPanelQueued(
                        eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP,
                        eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
                        (UIPanel panel) => {
                            dto.ShowCandyWorldRankingResult = false;
                            UIEventRankResultPopup popup = panel as UIEventRankResultPopup;
                            popup.Initialize(entry.Rank, eRankingId.GRK_CANDY_WORLD);
                        }
                    );
                }
                if (dto.Leaderboard.Type == eRankingId.GRK_CANDY_FRIEND && dto.ShowCandyFriendRankingResult) {
                    LeaderboardDto.Entry entry = dto.Leaderboard.Entries.Find(e => e.PlayerId == dto.Summary.PlayerId);
                    if (entry == null)
                        return;

                    GuiManager.Instance.OpenUIPanelQueued(
                        eGUI_Id.GUI_EVENT_RANK_RESULT_POPUP,
                        eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
                        (UIPanel panel) => {
                            dto.ShowCandyFriendRankingResult = false;
                            UIEventRankResultPopup popup = panel as UIEventRankResultPopup;
                            popup.Initialize(entry.Rank, eRankingId.GRK_CANDY_FRIEND);
                        }
                    );
                }
                
            }
        }

        /// <summary>
        /// True when any response with a leaderboard has IsResult set; responses without a
        /// leaderboard are skipped.
        /// </summary>
        private static bool HasResultLoginLeaderboard(List<GetLeaderboardResponseDto> responses) {

            for(int i = 0; i < responses.Count; i++) {

                GetLeaderboardResponseDto dto = responses[i];
                if(dto.Leaderboard == null) {
                    continue;
                }

                if(dto.IsResult) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues one ranking panel per response with a leaderboard, skipping candy event types,
        /// which QueueCandyEventLeaderboard handles. GRK_FRIEND opens the friend ranking panel and
        /// any other type opens the world ranking panel. Each closure captures its own dto,
        /// declared inside the loop, so clearing the caller's list afterwards does not affect the
        /// queued panels.
        /// </summary>
        private static void QueueLeaderboards(List<GetLeaderboardResponseDto> responses)
        {
            if (responses == null)
                return;

            for (int i = 0; i < responses.Count; i++)
            {
                GetLeaderboardResponseDto dto = responses[i];
                if (dto.Leaderboard == null)
                {
                    continue;
                }

                if (dto.Leaderboard.Type == eRankingId.GRK_CANDY_FRIEND || dto.Leaderboard.Type == eRankingId.GRK_CANDY_WORLD)
                {
                    continue;
                }

                eGUI_Id id = dto.Leaderboard.Type == eRankingId.GRK_FRIEND ? 
                    eGUI_Id.GUI_FRIEND_RANKING : eGUI_Id.GUI_WORLD_RANKING;
                GuiManager.Instance.OpenUIPanelQueued(
                    id,
                    eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE,
                    (UIPanel panel) => 
                {
                    if(i == 0) {
                        panel.evOnPopped += () => {
                            GuiManager.Instance.ForceFetchQueuedPanel();
                        };
                    }
                    dto.ShowWorldRankingResult = false;
                    ((UILeaderboard)panel).Initialize(dto);
                });
            }

            responses.Clear();
        }

        /// <summary>
        /// Compares against both characters of the selected block; with no block selected the
        /// result is false.
        /// </summary>
        public static bool IsFriendCharacter(Game.Shared.eCharacterId id) {
            if (HasFriendBlock) {
                return SelectedFriendBlock.Dto.MainCharacter.Id == id || 
                    SelectedFriendBlock.Dto.SubCharacter.Id == id;
            } else {
                return false;
            }
        }

    }

}
