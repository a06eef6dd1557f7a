/*
 * Waits for end-of-match multiplayer results, then shows the reward and score screens. On focus it
 * subscribes to two MultiplayerManager events and opens a wait panel. While it waits, Update keeps
 * resending this player's own result. The client whose role is server forwards the broadcast
 * player scores to the game server, turns the response into ResultScoreData entries and broadcasts
 * them. When the server-result broadcast arrives, the wait panel closes, the treasure and score
 * panels are queued and the state moves to showing scores, after which later broadcasts are
 * ignored. Losing focus unsubscribes the events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using TelreVo;
using TelreVo.Multiplayer;
using TelreVo.Net;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using NetworkPlayer = TelreVo.Multiplayer.NetworkPlayer;

public class MultiplayerFriendResultState : GameState
{
    /// <summary>
    /// WAIT is the starting state, in which Update resends. RESULT_SCORE is entered once server
    /// results are shown; it ends the resending and makes later server broadcasts be ignored.
    /// </summary>
    public enum EFRIENDRESULTSTATE
    {
        EFRS_WAIT_FOR_RESULT_DATA = 0,
        EFRS_RESULT_SCORE,
        EFRS_MAX
    }

    /// <summary>
    /// Holds one player's end-of-match values in an int array indexed by ScoreType, together with
    /// their network player, which callers check for null.
    /// </summary>
    public class ResultScoreData
    {
        public ResultScoreData(NetworkPlayer p)
        {
            Player = p;
        }

        public enum ScoreType
        {
            RSDT_BLOCKCLEARCOUNT = 0,
            RSDT_DEADPENALTY,
            RSDT_DAMAGEDONE,
            RSDT_ENEMYTAPCOUNT,
            RSDT_FLAGGETCOUNT,
            RSDT_RANK_ORDER,
            RSDT_RANK_TYPE,
            RSDT_ITEMTYPE,
            RSDT_ITEMID,
            RSDT_ITEMAMOUNT,
            RSDT_MAX
        };

        public NetworkPlayer Player { get; set; }
        /// <summary>
        /// RSDT_MAX sizes the array at ten slots. Unset slots stay 0, as RSDT_ITEMID does for
        /// rewards that are neither characters nor skills.
        /// </summary>
        public int[] Score = new int[(int)ScoreType.RSDT_MAX];
        /// <summary>
        /// One flag per ScoreType slot, in enum order; the true entries are the dead penalty, rank
        /// order and rank type slots.
        /// </summary>
        public bool[] ScoreAsByte = new bool[] { false, true, false, false, false, true, true, false, false, false };
        public void SetScore(ScoreType t, int val) { Score[(int)t] = val; }
        public int GetScore(ScoreType t) { return Score[(int)t]; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ResultScoreData:");
            if (Player != null )
            {
                sb.Append("<" + Player.PlayerId);
                sb.Append("/" + Player.GetPlayerName() + ">");
            }
            // Prints the five score slots, the item type as its enum name, then item id and
            // amount; rank order and rank type are left out.
            sb.Append(" (" + Score[0] + ")");
            sb.Append(" (" + Score[1] + ")");
            sb.Append(" (" + Score[2] + ")");
            sb.Append(" (" + Score[3] + ")");
            sb.Append(" (" + Score[4] + ")");
            sb.Append(" (" + (eItemTypeId)Score[(int)ScoreType.RSDT_ITEMTYPE] + ")");
            sb.Append(" (" + Score[8] + ")");
            sb.Append(" (" + Score[9] + ")");
            return sb.ToString();
        }
    };

    public bool retryResend = false;
    public bool checkGacha = false;
    /// <summary>
    /// Seconds between resends of this player's result while waiting.
    /// </summary>
    private float fWaitingTimeMax = NetworkPlayer.RESENDTIME;
    /// <summary>
    /// Accumulated waiting time; it resets to 0 at each resend, so any overshoot past the interval
    /// is dropped.
    /// </summary>
    private float fWaitingTime = 0.0f;  
    public EFRIENDRESULTSTATE CurrentState { get; private set; }
    /// <summary>
    /// This player's own score as sent to the host; Update resends it while waiting.
    /// </summary>
    public ResultScoreData MyResultDataFromHost { get; set; }
    /// <summary>
    /// This player's entry in the server results, matched by PlayerId. If no entry matches, it
    /// keeps its earlier value, which starts as null.
    /// </summary>
    public ResultScoreData MyResultDataFromServer { get; private set; }
    public List<ResultScoreData> ResultDataFromHost { get; private set; }
    public List<ResultScoreData> ResultDataFromServer { get; private set; }
    public UIMultiplayerResultScore UIResultScore { get; private set; }

    public static MultiplayerFriendResultState Instance { get; private set; }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Ends the stage and the friend-stage controller along with this state, and drops the
        // static reference.
        Stage.Current.Shutdown();
        MultiplayerStageFriendController.Instance.Shutdown();
        Instance = null;
    }

    public override void Preload()
    {
        base.Preload();

        // Clears results from an earlier match so none are reused before new broadcasts arrive.
        ResultDataFromHost = null;
        ResultDataFromServer = null;
    }

    public override void OnFocus()
    {
        base.OnFocus();
        Player.Instance.HasNewlyUnlockedStar = false;
        retryResend = false;

        // checkGacha is true when the inventory cannot give up the diamond cost of a premium hero
        // gacha.
        int gemCost = GachaHelper.GetGachaCost(is_hero: true, is_premium: true);
        var invDto = Player.Instance.UserState.Dto.Inventory;
        checkGacha = !InventoryHelper.CanAdd(invDto, eItemTypeId.Diamond, -gemCost);

        // Each focus starts over in the waiting state, so Update resends until a server broadcast
        // arrives.
        CurrentState = EFRIENDRESULTSTATE.EFRS_WAIT_FOR_RESULT_DATA;
        Instance = this;

        initializeMultiplayerCallbacks(true);

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, null);
    }

    private void initializeMultiplayerCallbacks( bool bStartup )
    {
        // Paired with OnLoseFocus. A C# event adds the handler again on every +=, so without the
        // removal each later focus would deliver every broadcast one extra time.
        if (bStartup)
        {
            MultiplayerManager.Instance.onEndgameEventPlayerResultScore += this.OnReceiveBroadcastPlayerResultScore;
            MultiplayerManager.Instance.onEndgameEventServerResultScore += this.OnReceiveBroadcastServerResultScore;
        }
        else
        {
            MultiplayerManager.Instance.onEndgameEventPlayerResultScore -= this.OnReceiveBroadcastPlayerResultScore;
            MultiplayerManager.Instance.onEndgameEventServerResultScore -= this.OnReceiveBroadcastServerResultScore;
        }
    }

    private void OnReceiveBroadcastPlayerResultScore(List<ResultScoreData> resultData)
    {
        // Every client stores the host's list, but only the client whose role is EMR_SERVER
        // forwards it to the game server.
        ResultDataFromHost = resultData;
        if ( MultiplayerManager.Instance.CurrentPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER )
        {
            sendGameResultToServer();
        }
    }

    private void OnReceiveBroadcastServerResultScore(List<ResultScoreData> resultData)
    {
        // Once the score screen is under way, repeated server broadcasts are ignored, so the
        // panels are not queued twice.
        if ( CurrentState == EFRIENDRESULTSTATE.EFRS_RESULT_SCORE )
        {
            return;
        }
        ResultDataFromServer = resultData;
        closeWaitAndProceedToScoreScreen( ResultDataFromServer );
    }

    private void sendGameResultToServer()
    {
        MultiplayerStageClear req = new MultiplayerStageClear();
        // The stage id is the current player's PlayerDto.Class value, cast to eStageId.
        req.StageId = (eStageId)MultiplayerManager.Instance.CurrentPlayer.PlayerDto.Class;
        req.resultData = new List<MultiplayerStageClear.ResultData>();
        for (int i = 0; i < ResultDataFromHost.Count; ++i)
        {
            ResultScoreData resultData = ResultDataFromHost[i];
            // Entries with no result or no network player are left out, so the request can hold
            // fewer entries than the host list.
            if (resultData != null && resultData.Player != null)
            {
                MultiplayerStageClear.ResultData rd = new MultiplayerStageClear.ResultData();
                // Each entry is keyed by the player's Device value and PlayerIndex. Only the five
                // score slots are sent; rank and reward slots come back in the response.
                rd.PlayerID = resultData.Player.PlayerDto.Device;
                rd.PlayerIndex = resultData.Player.PlayerIndex;
                rd.BlockClearCount = resultData.GetScore( ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT );
                rd.DeadPenalty = resultData.GetScore( ResultScoreData.ScoreType.RSDT_DEADPENALTY );
                rd.DamageDone = resultData.GetScore( ResultScoreData.ScoreType.RSDT_DAMAGEDONE );
                rd.EnemyTapCount = resultData.GetScore( ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT );
                rd.FlagGetCount = resultData.GetScore( ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT );
                req.resultData.Add(rd);
            }
        }
        Connection.Instance.Server.MultiplayerStageClear(req, receiveGameResultResponse,
            (response) =>
            {
                // Any failure of the request clears ResponseStayOffline and reboots the game, and
                // the handler returns false.
                Connection.Instance.ResponseStayOffline = null;
                GameStateManager.Instance.Reboot();

                return false;
            });
    }

    private void receiveGameResultResponse(Response response)
    {
        // A response of any other type is dropped silently, leaving the wait panel open and Update
        // still resending.
        var resp = response.Object as MultiplayerStageClearResponseDto;
        if (resp == null)
        {
            return;
        }
        parseResultDataFromServer(resp);
        // The server's player data replaces the local player state before the results are
        // broadcast.
        Player.Instance.InitializeFromServerLocal(resp.GetPlayerResponseDto);

        //--for non-host
        MultiplayerManager.Instance.SendActEndGameServerResultScore(ResultDataFromServer);
    }

    private void closeWaitAndProceedToScoreScreen(List<ResultScoreData> resultScoreData)
    {
        // Finds this player's entry by PlayerId for the treasure panel; the score panel gets the
        // full list.
        for (int i = 0; i < resultScoreData.Count; ++i)
        {
            if (resultScoreData[i].Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId))
            {
                MyResultDataFromServer = resultScoreData[i];
                break;
            }
        }

        Hud.Instance.victoryJumpAnimation.Hide();

        // The wait panel closes before the treasure panel opens with GUI_PURGE_PREVIOUS; the score
        // panel is queued after it.
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);

        //open treasure screen
        GuiManager.Instance.OpenUIPanelQueued( eGUI_Id.GUI_TREASURE_GET, eGUI_Control.GUI_PURGE_PREVIOUS, (panel) =>
        {
            var treasureGet = panel as UITreasureGet;
            if (treasureGet != null)
            {
                treasureGet.InitializeWithMultiplayerStageResult(MyResultDataFromServer);
            }
        });

        // Switching state here stops Update's resends and makes later server broadcasts be
        // ignored, even before the queued panels open.
        CurrentState = EFRIENDRESULTSTATE.EFRS_RESULT_SCORE;

        GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_MULTIPLAYER_RESULT_SCORE, eGUI_Control.GUI_NORMAL, (panel) =>
        {
            UIResultScore = (UIMultiplayerResultScore)panel;
            if (UIResultScore != null)
            {
                UIResultScore.Initialize(resultScoreData);
            }
        });
    }

    private void parseResultDataFromServer(MultiplayerStageClearResponseDto responseDto)
    {
        // Builds a fresh list, matching each server entry to its network player by PlayerIndex
        // within GamePlayers.
        ResultDataFromServer = new List<ResultScoreData>();
        for (int i = 0; i < responseDto.result.Count; ++i)
        {
            MultiplayerStageClearPlayerDto rd = responseDto.result[i];
            NetworkPlayer p = MultiplayerManager.Instance.getNetworkPlayerByPlayerIndex(rd.PlayerIndex, MultiplayerManager.Instance.GamePlayers);
            ResultScoreData result = new ResultScoreData(p);
            result.SetScore(ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT, rd.BlockClearCountScore);
            result.SetScore(ResultScoreData.ScoreType.RSDT_DEADPENALTY, rd.DeadPenaltyScore);
            result.SetScore(ResultScoreData.ScoreType.RSDT_DAMAGEDONE, rd.DamageDoneScore);
            result.SetScore(ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT, rd.EnemyTapCountScore);
            result.SetScore(ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT, rd.FlagGetCountScore);
            result.SetScore(ResultScoreData.ScoreType.RSDT_RANK_ORDER, rd.RankingOrder);
            result.SetScore(ResultScoreData.ScoreType.RSDT_RANK_TYPE, rd.RankingType);
            // Reward is stored as its integer item type. RewardId is a string that is parsed into
            // an enum only for Character and Skill rewards.
            result.SetScore(ResultScoreData.ScoreType.RSDT_ITEMTYPE, (int)rd.Reward);
            string rewardID = rd.RewardId;         
            switch (rd.Reward)
            {
                case eItemTypeId.Character:
                    eCharacterId heroCharId;
                    DrUtils.GetEnum<eCharacterId>(out heroCharId, rewardID);
                    result.SetScore(ResultScoreData.ScoreType.RSDT_ITEMID, (int)heroCharId);
                    break;
                case eItemTypeId.Skill:
                    eSkillId skillBookId;
                    DrUtils.GetEnum<eSkillId>(out skillBookId, rewardID);
                    result.SetScore(ResultScoreData.ScoreType.RSDT_ITEMID, (int)skillBookId);
                    break;
            }
            result.SetScore(ResultScoreData.ScoreType.RSDT_ITEMAMOUNT, rd.RewardAmount);

            ResultDataFromServer.Add(result);
        }
    }

    public override void Update(float dt)
    {
        switch (CurrentState)
        {
            case EFRIENDRESULTSTATE.EFRS_WAIT_FOR_RESULT_DATA:
                fWaitingTime += dt;
                if (fWaitingTime >= fWaitingTimeMax)
                {
                    fWaitingTime = 0.0f;                   
                    // Example: with a 1-second interval and 0.25-second frames, the time reaches
                    // the limit on every fourth frame, and each time it does the result is resent.
                    MultiplayerManager.Instance.SendActEndGamePlayerResultScore(MyResultDataFromHost);
                }
                break;

            case EFRIENDRESULTSTATE.EFRS_RESULT_SCORE:
                break;

        }
    }
   

    public override void OnLoseFocus()
    {
        base.OnLoseFocus();
        // Removes the handlers that OnFocus added.
        initializeMultiplayerCallbacks( false );
    }

    /// <summary>
    /// For each element other than COUNT and NULL, pairs the stage's Main-role count with its
    /// Sub-role count, as element → [Main, Sub].
    /// </summary>
    private Dictionary<eElementTypeId, int[]> CreateElementHeroAttackCount(Stage stage)
    {
        var elementHeros = new Dictionary<eElementTypeId, int[]>();

        var values = EnumUtils.GetValues<eElementTypeId>();
        foreach (var element in values)
        {
            if (element == eElementTypeId.COUNT || element == eElementTypeId.NULL)
            {
                continue;
            }

            var allAttack = stage.ElementHeroAttackCount[(int)element, (int)CharacterRole.Main];
            var clearAttack = stage.ElementHeroAttackCount[(int)element, (int)CharacterRole.Sub];
            elementHeros.Add(element, new int[] { allAttack, clearAttack });
        }

        return elementHeros;
    }

    /// <summary>
    /// Appends to the lists passed in without clearing them; every character not marked as a hero
    /// goes to monsters.
    /// </summary>
    private void SplitCharacterList(List<eCharacterId> list, ref List<eCharacterId> heroes, ref List<eCharacterId> monsters)
    {
        var charData = GameData.Instance.CharacterData;

        foreach (var ch in list)
        {
            if (charData.IsHero(ch))
            {
                heroes.Add(ch);
            }
            else
            {
                monsters.Add(ch);
            }
        }
    }

    private void ShowMissionComplete()
    {
        // A one-second sequence whose start action floats the localized Mission_Complete text in
        // green at the world origin.
        var sequence = new TimerSequence();
        sequence.Timer = 1f;
        sequence.StartAction = () =>
        {
            var localize = GameData.Instance.Localization;
            var text = localize.Get(eLocalizationId.Mission_Complete);
            WorldHud.Instance.SpawnFloatingText(text, Vector3.zero, Color.green, 1f, false);
        };
        SequenceManager.Instance.InsertSequence(sequence);
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        // Always sets cancelReboot, whatever param holds.
        cancelReboot = true;
    }
}
