/*
 * Runs the multiplayer result screen. Initialize builds one ranking bar per network player, pads
 * the layout to five slots with empty bars, stores the host's result list and finds the local
 * player's entry. OnUpdate then drives a timed step machine. Each step starts when fTimeInState is
 * exactly 0: it picks the next score category, starts the bars' height animations and a title
 * pop-in coroutine, and sets the title number's start and end values. fTimeInState then counts a
 * one-second pre-wait, two seconds of bar and title ticking and a 0.75-second hold, then resets to
 * 0 for the next step; the steps run block clears, an optional death penalty, flag pickups and one
 * treasure chest per rank, and then the panel closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;

public class UIMultiplayerResultScore : UIPanel {
	/// <summary>
	/// Steps of the result sequence. OnUpdate does not visit them in declaration order: from block
	/// clears it goes to the penalty step or straight to ESS_SCORE_ENEMY_TAP_COUNT, and that
	/// state's branch runs the flag step.
	/// </summary>
	public enum ESCORESTATE : int
	{
		
		ESS_NONE = 0,
		
		ESS_SCORE_BLOCK_CLEAR_COUNT,
		ESS_SCORE_DEAD_PENALTY,
		ESS_SCORE_DAMAGE_DONE,
		ESS_SCORE_ENEMY_TAP_COUNT,
		ESS_SCORE_FLAG_GET_COUNT,
		ESS_SCORE_ACHIEVE_REWARD,
		ESS_DONE,
		ESS_MAX
	}

    public UITextMeshShadow uiTextTitle;
    public UITextMeshShadow uiTextTitleScore;
    public UIGraphicNumber guiTextTitleScore;
    public UITextMeshShadow uiTreasureHint;

	public ex3DSprite	icon_blockCount;
	public ex3DSprite	icon_getBanner;
    public SpriteRenderer bg;

    /// <summary>
    /// Clock of the current step in seconds. The value 0 marks a step boundary that OnUpdate
    /// handles once; 0 to 1 is the pre-wait, 1 to 3.75 ticks bars and the title number, and
    /// reaching 3.75 resets it to 0.
    /// </summary>
    private float fTimeInState;
    /// <summary>
    /// The title number animates from StartTitleScore toward EndTitleScore, and CurrentTitleScore
    /// is the displayed value, which setTextScore truncates to int.
    /// </summary>
    public float StartTitleScore;
    public float EndTitleScore;
    public float CurrentTitleScore;

    private float StartMonsterKilled;
    private float EndMonsterKilled;
    private float CurrentMonsterKilled;

    /// <summary>
    /// Countdown and next rank index for the chest reveal in the ESS_SCORE_ACHIEVE_REWARD step;
    /// ShowAchieveReward resets both.
    /// </summary>
    private float ShowTreasureChestDelay;
    private int ShowTreasureChestIndex;

    public UIMultiplayerResultRankingBar PrefabRankingBar;
    /// <summary>
    /// Slot parents for bars. Initialize indexes up to 4 and up to the player count, so it needs at
    /// least five entries and at least one per player.
    /// </summary>
    public Transform[] RankingBarAnchor;

    public GameObject GroupTitleBar;
    public GameObject GroupScore;

    public AnimationCurve CurveTitleBarAppearAnim;

    private float TitleTimer;

    /// <summary>
    /// Host result list. It is set in Initialize and nulled after the panel closes, which makes
    /// OnUpdate return early from then on.
    /// </summary>
    private List<MultiplayerFriendResultState.ResultScoreData> m_pResultData;
    /// <summary>
    /// Local player's entry, matched by PlayerId; it is left unset if no entry matches.
    /// </summary>
    private MultiplayerFriendResultState.ResultScoreData MyData;

    /// <summary>
    /// Bars for real players only. The padding bars from Initialize are not kept here, so they are
    /// never ticked and never given a chest.
    /// </summary>
    private List<UIMultiplayerResultRankingBar> RankingBars;

    private ESCORESTATE CurrentState;

    /// <summary>
    /// Highest per-player total over all categories, used as the common scale for bar height.
    /// </summary>
    private int totalHighestScore;

    /// <summary>
    /// Step timing: a one-second pre-wait, two seconds of animation (also passed to the bars as
    /// their duration) and 0.75 seconds of hold afterwards.
    /// </summary>
    const float fTimeInStatePreWait = 1.0f;
    const float fTimeInStateMax = 2f;
    const float fTimeInStateWait = 0.75f;

    #region public Method
    public void Initialize(List<MultiplayerFriendResultState.ResultScoreData> resultData)
    {
        // networkPlayers[i] is paired with resultData[i] by index, so resultData must have at
        // least as many entries, in the same order.
        List<NetworkPlayer> networkPlayers = MultiplayerManager.Instance.GamePlayers;

        RankingBars = new List<UIMultiplayerResultRankingBar>();

        MultiplayerManager.Instance.DebugPrintNetworkPlayer(networkPlayers);

        for (int i=0;i<networkPlayers.Count; ++i)
        {
            UIMultiplayerResultRankingBar newRankingBar = CloneResultRankingBar(RankingBarAnchor[i]);
            newRankingBar.Initialize(networkPlayers[i], resultData[i]);
            RankingBars.Add(newRankingBar);
        }
		// We have a maximum of 5 players(Server + 3 Player + 1 Current Player), However, when some players left,
		// the visible Bar in the center will miss. In the case, we need to fill in empty/default bars.
		if (networkPlayers.Count < 5) {
		  for (int i=networkPlayers.Count; i<5; i++) {
			UIMultiplayerResultRankingBar newRankingBar = CloneResultRankingBar(RankingBarAnchor[i]);
            newRankingBar.InitializeEmpty();
			newRankingBar.gameObject.SetActive(true);
		  }
		}
        // Hide the template so only the clones show; every clone has already been made from it.
        PrefabRankingBar.gameObject.SetActive(false);

        // Start at the reset threshold. The first OnUpdate with data sees 3.75 and sets
        // fTimeInState to 0, and the frame after that begins the block-clear step.
        fTimeInState = fTimeInStateMax + fTimeInStateWait + fTimeInStatePreWait;
        CurrentState = ESCORESTATE.ESS_NONE;

        OnReceiveResultDataFromHost(resultData);
        // Must follow OnReceiveResultDataFromHost, which sets the m_pResultData that
        // SetTotalHighestScore reads.
        SetTotalHighestScore();
    }

    public override void	OnPreShow ()
    {
        base.OnPreShow();
        
        // RankingBars is created only by Initialize, so Initialize has to run before the panel is
        // shown.
        foreach(var r in RankingBars) {
             r.onPreshow();
        }

        //  Player results in Multiplayer Area 0
        bg.sprite = ResourcesManager.Load<Sprite>("World/Areas/A0/A0.png");
    }
    
    public override void OnPopped()
    {
        base.OnPopped();

        // Releases the sprite loaded in OnPreShow, then shuts down the multiplayer session.
        ResourcesManager.Unload(bg.sprite);
        MultiplayerManager.Instance.Shutdown();
    }

    public override void OnShow ()
    {
        base.OnShow();

        //	Temporary solution to prevent the repeated bgm played.
        AudioUtils.PlaylistAutoAdvance(false);
        AudioUtils.PlayInSequence(true,
                                  "BGM_STAGE_RESULT_SCREEN_00");

        MultiplayerManager.Instance.PopupPlayerLeft = false;
    }
    #endregion //  public Methods

    #region Private Method
	UIMultiplayerResultRankingBar CloneResultRankingBar(Transform parent)
	{
		// Reset the local transform after parenting so the bar sits exactly on its anchor at unit
		// scale.
		UIMultiplayerResultRankingBar newRankingBar = Instantiate(PrefabRankingBar) as UIMultiplayerResultRankingBar;
		newRankingBar.transform.SetParent(parent);
		newRankingBar.transform.localPosition = Vector3.zero;
		newRankingBar.transform.localScale = Vector3.one;
		newRankingBar.transform.localRotation = Quaternion.identity;
		return newRankingBar;
	}

    void OnReceiveResultDataFromHost(List<MultiplayerFriendResultState.ResultScoreData> resultData)
    {
        m_pResultData = resultData;

        // Takes the first entry whose PlayerId equals the current player's; with no match, MyData
        // keeps its previous value.
        for(int i=0; i<resultData.Count; ++i)
        {
            if (resultData[i].Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId))
            {
                MyData = resultData[i];
                break;
            }
        }
    }

    void SetTotalHighestScore()
    {
        // Sums each player's block, damage, tap and flag scores minus the death penalty and keeps
        // the largest. Example: 100 blocks, a penalty of 20, 50 damage, 10 taps and 30 flags give
        // 170. The max starts at 0, so if every total is 0 or below it stays 0, and bar heights
        // then become 0.
        int [] scoreArray = new int[m_pResultData.Count];
        totalHighestScore = 0;
        for (int i=0; i<m_pResultData.Count; ++i)
        {
            scoreArray[i] = 0;
            scoreArray[i] += m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT); 
            int deadPenalty = m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY);
            if (deadPenalty != 0)
            {
                scoreArray[i] -= deadPenalty;
            }
            scoreArray[i] += m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DAMAGEDONE);
            scoreArray[i] += m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT);
            int flagScore = m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT);

            if (flagScore != 0)
            {
                scoreArray[i] += flagScore;
            }

            if (scoreArray[i] > totalHighestScore)
            {
                totalHighestScore = scoreArray[i];
            }
        }
    }

    /// <summary>
    /// Linear scan that returns the entry with the smallest score of the given type. Ties keep the
    /// earliest entry, and an empty list returns null.
    /// </summary>
    MultiplayerFriendResultState.ResultScoreData getLowestScoreForType(MultiplayerFriendResultState.ResultScoreData.ScoreType st)
    {
        MultiplayerFriendResultState.ResultScoreData rsData = null;
        for(int i=0; i<m_pResultData.Count; ++i)
        {   
            if (rsData == null)
            {
                rsData = m_pResultData[i];
            }
            else
            {
                if (rsData.GetScore(st) > m_pResultData[i].GetScore(st))
                {
                    rsData = m_pResultData[i];
                }
            }
        }
        return rsData;
    }

    /// <summary>
    /// Linear scan that returns the entry with the largest score of the given type. Ties keep the
    /// earliest entry, and an empty list returns null.
    /// </summary>
    MultiplayerFriendResultState.ResultScoreData getHighestScoreForType(MultiplayerFriendResultState.ResultScoreData.ScoreType st)
    {
        MultiplayerFriendResultState.ResultScoreData rsData = null;
        for(int i=0; i<m_pResultData.Count; ++i)
        {   
            if (rsData == null)
            {
                rsData = m_pResultData[i];
            }
            else
            {
                if (rsData.GetScore(st) < m_pResultData[i].GetScore(st))
                {
                    rsData = m_pResultData[i];
                }
            }
        }
        return rsData;
    }

    /// <summary>
    /// Sums the score of the given type over all entries; an empty list gives 0.
    /// </summary>
    int getTotalScoreForType(MultiplayerFriendResultState.ResultScoreData.ScoreType st)
    {
        int totalScore = 0;

        for (int i=0; i<m_pResultData.Count; ++i)
        {
            int score = m_pResultData[i].GetScore(st);

            totalScore += score;
        }

        return totalScore;
    }

    /// <summary>
    /// Matches by PlayerId; a null player or no match returns null.
    /// </summary>
    UIMultiplayerResultRankingBar getRankingBarByPlayer(NetworkPlayer pPlayer)
    {
        if (pPlayer == null)
        {
            return null;
        }

        for (int i=0; i<RankingBars.Count; ++i)
        {
            if (RankingBars[i].Player.PlayerId.Equals(pPlayer.PlayerId))
            {
                return RankingBars[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Pops the title bar in along CurveTitleBarAppearAnim, then makes the graphic number visible.
    /// GroupScore is shown only for the block step, judged by CurrentState when the coroutine
    /// starts; the callers set that state before starting it.
    /// </summary>
    IEnumerator PlayTitleScaleAnimation()
    {
        float t = 0f;
        float duration = 0.8f;

        GroupTitleBar.gameObject.SetActive(true);
        GroupScore.SetActive(CurrentState==ESCORESTATE.ESS_SCORE_BLOCK_CLEAR_COUNT);
        AudioUtils.FireCustomEvent("GachaCollectedChara01");

        while(t <= duration)
        {
            t += Time.deltaTime;
            // t is rescaled by duration on every pass, so each frame it becomes (t + deltaTime) ×
            // 1.25. The loop stops once t passes 0.8, after the curve has been evaluated at that
            // value (at most 1).
            t = Mathf.Clamp01(t / duration);

            float fScale = CurveTitleBarAppearAnim.Evaluate(t);
            GroupTitleBar.gameObject.transform.localScale = fScale * Vector3.one;
            
            yield return new WaitForEndOfFrame();
        }

        // Shown even for steps that hid it beforehand, so the number appears once the pop-in ends.
        guiTextTitleScore.SetActive(true);

        yield return null;
    }

    #endregion

    #region EventHandler
    public override void OnUpdate(float dt)
    {
        base.OnUpdate(dt);

        if (m_pResultData == null)
        {
            return;
        }

        // Step boundary. Each branch runs once and starts the next category; most branches then
        // fall through to add dt, so the next frame enters the pre-wait.
        if (fTimeInState == 0) {
            MultiplayerFriendResultState.ResultScoreData.ScoreType scoreType = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT;
            if (CurrentState == ESCORESTATE.ESS_NONE)
            {
                ShowBlockClearCount();
                
                StartTitleScore = 0;
                CurrentTitleScore = StartTitleScore;
                // The title counts up from 0 to the sum of all players' block clears.
                EndTitleScore = getTotalScoreForType(scoreType);

                setTextTitle();
                setTextScore();
                StartCoroutine(PlayTitleScaleAnimation());

                uiTextTitleScore.SetActive(false);
                guiTextTitleScore.SetActive(true);
            }
            else if (CurrentState == ESCORESTATE.ESS_SCORE_BLOCK_CLEAR_COUNT)
            {
                // If no player has a death penalty, the next frame goes straight to the
                // ESS_SCORE_ENEMY_TAP_COUNT branch without any wait.
                bool hasDeadPenalty = this.hasDeadPenalty();
                if (!hasDeadPenalty)
                {
                    CurrentState = ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT;
                    fTimeInState = 0;
                    return;
                }
                else
                {
                    scoreType = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY;
                    // The title shows the local player's own penalty as a fixed number, since
                    // start equals end; MyData must have been found in Initialize.
                    int deadPenalty = MyData.GetScore(scoreType);
                    
                    if (deadPenalty == 0)
                    {
                        StartTitleScore = 0;
                        EndTitleScore = 0;
                        CurrentTitleScore = 0f;
                    }
                    else
                    {
                        StartTitleScore = deadPenalty;
                        EndTitleScore = deadPenalty;
                        CurrentTitleScore = deadPenalty;
                    }

                    ShowDeadPenalty();
                    setTextTitle();
                    StartCoroutine(PlayTitleScaleAnimation());
                    uiTextTitleScore.SetActive(false);
                    guiTextTitleScore.SetActive(false);
                    // Starts the clock at 2.75, so this step gets no pre-wait and ticks the bars
                    // for only about one second before the reset at 3.75.
                    fTimeInState = fTimeInStateMax + fTimeInStateWait;
                }
            }
            else if (CurrentState == ESCORESTATE.ESS_SCORE_DEAD_PENALTY)
            {
                CurrentState = ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT;
                fTimeInState = 0;
            }
            else if (CurrentState == ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT)
            {
                // This branch runs the flag step: the bars rise by flag pickups while the title
                // counts down from the flag total to 0 during the tick phase.
                ShowFlagGetCount();
                scoreType = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT;
                StartTitleScore = getTotalScoreForType(scoreType);
                CurrentTitleScore = StartTitleScore;
                EndTitleScore = 0;
                setTextTitle();
                StartCoroutine(PlayTitleScaleAnimation());
                uiTextTitleScore.SetActive(false);
                guiTextTitleScore.SetActive(false);
            }
            else if (CurrentState == ESCORESTATE.ESS_SCORE_FLAG_GET_COUNT)
            {
                ShowAchieveReward();
                // Same 2.75 start as the penalty step, and the return skips the += dt; the title
                // keeps the flag step's values, which are already near 0.
                fTimeInState = fTimeInStateMax + fTimeInStateWait;
                setTextTitle();
                StartCoroutine(PlayTitleScaleAnimation());
                uiTextTitleScore.SetActive(false);
                guiTextTitleScore.SetActive(false);
                return;
            }
            else if (CurrentState == ESCORESTATE.ESS_SCORE_ACHIEVE_REWARD)
            {
                // fTimeInState stays 0 through this step, so this branch reruns every frame.
                // Chests are revealed one rank every 0.5 seconds, then the closing delay set by
                // ShowSequentialTreasureChest runs down before ESS_DONE.
                if (ShowSequentialTreasureChest(dt))
                    return;
                if (ShowTreasureChestDelay > 0)
                {
                    ShowTreasureChestDelay -= dt;
                    return;
                }

                CurrentState = ESCORESTATE.ESS_DONE;
                fTimeInState = 0;
                return;
            }
            else if (CurrentState == ESCORESTATE.ESS_DONE)
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, 
                                                 eGUI_Control.GUI_NORMAL,
                                                 true);
				// Clearing the data stops all further OnUpdate work.
				m_pResultData = null;
                return;
            }

            fTimeInState += dt;
            return;
        }
        else if (fTimeInState < fTimeInStatePreWait)
        {
            fTimeInState += dt;
            return;
        }
        
        // At 3.75 the step ends, and the next frame is a boundary.
        if (fTimeInState >= fTimeInStateMax + fTimeInStateWait + fTimeInStatePreWait)
        {
            fTimeInState = 0;
            return;
        }
        fTimeInState += dt;

        for(int i=0; i<RankingBars.Count; ++i)
        {
            RankingBars[i].Tick(dt);
        }

        TickTitleScore(dt);
    }

    /// <summary>
    /// Reveals chests for ranks 1, 2 and so on, one call at a time, and returns true while more
    /// remain. After the last reveal it sets a final delay of 0.5 s per bar plus 3 s and returns
    /// false. With 4 bars, reveals happen at 0, 0.5, 1.0 and 1.5 s, then 5 s pass before ESS_DONE.
    /// The count comes from RankingBars, not from the result list.
    /// </summary>
    bool ShowSequentialTreasureChest(float dt)
    {
        if (ShowTreasureChestIndex >= RankingBars.Count)
            return false;
        if (ShowTreasureChestDelay > 0)
        {
            ShowTreasureChestDelay -= dt;
            return true;
        }

        // Ranks are 1-based, and the post-increment moves to the next rank for the next call.
        prepareBarsWithRankingInformation(1 + ShowTreasureChestIndex++);
        ShowTreasureChestDelay = 0.5f;

        if (ShowTreasureChestIndex >= RankingBars.Count)
        {
            ShowTreasureChestDelay = 0.5f * RankingBars.Count + 3.0f;
            return false;
        }

        return true;
    }

    void setTextTitle()
    {
		// Hides both icons, then shows the one for the current step. Any state not listed, such as
		// ESS_NONE or ESS_DONE, gets the total-score text.
		icon_blockCount.gameObject.SetActive(false);
		icon_getBanner.gameObject.SetActive(false);

        eLocalizationId id = eLocalizationId.MULTIPLAYER_SCORE_BLOCK;
        switch (CurrentState) {
            case ESCORESTATE.ESS_SCORE_BLOCK_CLEAR_COUNT:
            {
                id = eLocalizationId.MULTIPLAYER_SCORE_BLOCK;
	            icon_blockCount.gameObject.SetActive(true);
            }
            break;
            case ESCORESTATE.ESS_SCORE_DEAD_PENALTY:
            {
                id = eLocalizationId.MULTIPLAYER_BLOCK_PENALTY;
	            icon_blockCount.gameObject.SetActive(true);
            }
            break;
            case ESCORESTATE.ESS_SCORE_DAMAGE_DONE:
                id = eLocalizationId.MULTIPLAYER_SCORE_DMG; 
            break;
            case ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT:
                id = eLocalizationId.MULTIPLAYER_SCORE_POP;
            break;
            case ESCORESTATE.ESS_SCORE_FLAG_GET_COUNT:
            {
                id = eLocalizationId.MULTIPLAYER_SCORE_FLAG;
	            icon_getBanner.gameObject.SetActive(true);
            }
            break;
            case ESCORESTATE.ESS_SCORE_ACHIEVE_REWARD:
            {
                id = eLocalizationId.MULTIPLAYER_SCORE_GET;
	            icon_getBanner.gameObject.SetActive(true);
            }
            break;
            default:
                id = eLocalizationId.MULTIPLAYER_SCORE_TOTAL;
            break;

        }
        uiTextTitle.SetText(GameData.Instance.Localization.Get(id));
    }

    void setTextScore()
    {
        // Truncates toward zero, so 299.9 shows as 299.
        int score = (int)CurrentTitleScore;
        //	Use a more light-weight widget for text score for titlium to render text instead of texture
        //	--	As there are lots of updates due to number change, texture would have gc overheads.
        if (uiTextTitleScore.activeSelf())
        {
            uiTextTitleScore.SetText(score + string.Empty);
        }
        else
        {
            // Only a change in the integer updates the widget, so the count sound fires once per
            // changed value, and only while the widget is active and enabled.
            if (guiTextTitleScore.value != score)
            {
                guiTextTitleScore.SetNumber(score);
				if (guiTextTitleScore.isActiveAndEnabled)
				{
					AudioUtils.FireCustomEvent("MPTolalScoreCount"); 
				}
            }
        }
    }


    void TickTitleScore(float dt)
    {
        // Eases from StartTitleScore to EndTitleScore over the two seconds after the pre-wait and
        // holds the end value through the 0.75-second hold. Example: start 0, end 300 and
        // fTimeInState 2.0 give an input of 0.5 and a value of 300 × curve(0.5). The result is
        // never below 0.
        float score = StartTitleScore - EndTitleScore;

        float curve = CurveHelper.Instance.UISteepEaseOut.Evaluate(
                                                Mathf.Clamp01((fTimeInState -fTimeInStatePreWait) / fTimeInStateMax));
        CurrentTitleScore = EndTitleScore + (1-curve)*score;
        CurrentTitleScore = Mathf.Max(CurrentTitleScore, 0);

        setTextScore();
    }


    /// <summary>
    /// Adds one category to every bar. The height grows by score / totalHighestScore × 1.1111112;
    /// with a score of 50 and a highest total of 200 the rise is about 0.278. The ribbon shows the
    /// category score, the counter runs from 0 to it, and the platform score accumulates.
    /// </summary>
    void prepareBarsForUpAnimation(MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype)
    {
        bool hasUpSound = false;

        //	'totalHighestScore' is the max score acquired by singled player
        int totalScore = totalHighestScore;

        float maxHeight = 1.1111112f;
        for (int i=0; i<m_pResultData.Count; ++i)
        {
            MultiplayerFriendResultState.ResultScoreData rsData = m_pResultData[i];
            // rb is used without a check, so every entry's player needs a bar from Initialize.
            UIMultiplayerResultRankingBar rb = getRankingBarByPlayer(rsData.Player);
            int itemscore = rsData.GetScore(scoretype);
            if (itemscore > 0)
            {
                hasUpSound = true;
            }
            float height = (totalScore == 0) ? 0 : (float)itemscore / (float)totalScore * maxHeight;

            float toScorePlatformHeight = rb.CurrentPlatformHeight + height;
            float toScoreTransparentHeight = rb.CurrentTransparentHeight +height;
            
            float fromScoreRibbon = itemscore;
            float toScoreRibbon = itemscore;
            float fromScorePlatform = rb.CurrentScorePlatform;
            float toScorePlatform = fromScorePlatform + itemscore;
            float fromScoreCounter = 0;
            float toScoreCounter = itemscore;

            // CurrentState is still the previous step here, because the Show* callers set the new
            // state afterwards. When called from the ESS_SCORE_ENEMY_TAP_COUNT branch, hasPopScore
            // is therefore true for any nonzero flag score.
            bool negative = (CurrentState == ESCORESTATE.ESS_SCORE_DEAD_PENALTY);
            bool hasPopScore = (CurrentState == ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT && itemscore != 0);

            rb.StartAnimationToHeight(
                toScorePlatformHeight, 
                fTimeInStateMax, 
                fromScoreRibbon, 
                toScoreRibbon,
                fromScorePlatform,
                toScorePlatform, 
                fromScoreCounter, 
                toScoreCounter,
                negative,
                toScoreTransparentHeight,
                false,
                hasPopScore,
                CurrentState);
        }
        // Plays one rise sound, delayed by half the animation time, if any player gained a
        // positive score.
        if(hasUpSound) AudioUtils.FireCustomEvent("MPHighScorePlatformRise", 0.5f * fTimeInStateMax);
    }

    void prepareBarsWithRankingInformation(int rank)
    {
        // Shows chests for every entry whose rank order equals rank, so tied ranks open together
        // and a rank nobody holds opens nothing.
        for(int i=0; i<m_pResultData.Count; ++i)
        {
            MultiplayerFriendResultState.ResultScoreData rsData = m_pResultData[i];
            UIMultiplayerResultRankingBar rb = getRankingBarByPlayer(rsData.Player);

            int rankorder = rsData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_RANK_ORDER);
            if (rankorder != rank)
                continue;

            int ranktype = rsData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_RANK_TYPE);
            bool isCurrentPlayer = m_pResultData[i].Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
            rb.ShowTreasureChest(rankorder, ranktype, isCurrentPlayer);
        }
    }

    bool hasDeadPenalty()
    {
        // Becomes true as soon as any player's penalty is nonzero, negative values included.
        bool hasDeadPenalty = false;

        for (int i=0; i<m_pResultData.Count; ++i)
        {
            int deadpenalty = m_pResultData[i].GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY);
            if (deadpenalty == 0)
                continue;
            hasDeadPenalty = true;
			break;
        }
        return hasDeadPenalty;
    }

    public void ShowBlockClearCount()
    {
        MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_BLOCKCLEARCOUNT;
        prepareBarsForUpAnimation(scoretype);

        CurrentState = ESCORESTATE.ESS_SCORE_BLOCK_CLEAR_COUNT;
    }

    public void ShowDeadPenalty()
    {
        MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DEADPENALTY;

        float halfWayRate = 0.5f;

        // For players with a nonzero penalty, halves the current bar heights and lowers the
        // ribbon, platform and counter scores by the penalty. For example, a height of 0.6 with a
        // penalty of 20 and a ribbon of 100 animates to 0.3 and 80. Players without a penalty keep
        // their bars untouched.
        for (int i=0; i<m_pResultData.Count; ++i)
        {
            MultiplayerFriendResultState.ResultScoreData rsData = m_pResultData[i];
            UIMultiplayerResultRankingBar rb = getRankingBarByPlayer(rsData.Player);

            int itemscore = rsData.GetScore(scoretype);

            if (itemscore != 0)
            {
                float toScorePlatformHeight = rb.CurrentPlatformHeight * halfWayRate;
                float toScoreTransparentHeight = rb.CurrentTransparentHeight * halfWayRate;

                float fromScoreRibbon = rb.CurrentScoreRibbon;
                float toScoreRibbon = rb.CurrentScoreRibbon - itemscore;
                float fromScorePlatform = rb.CurrentScorePlatform;
                float toScorePlatform = rb.CurrentScorePlatform - itemscore;
                float fromScoreCounter = rb.CurrentScoreCounter;
                float toScoreCounter = rb.CurrentScoreCounter - itemscore;
                
                rb.StartAnimationToHeight(
                    toScorePlatformHeight, 
                    fTimeInStateMax, 
                    fromScoreRibbon, 
                    toScoreRibbon,
                    fromScorePlatform,
                    toScorePlatform, 
                    fromScoreCounter, 
                    toScoreCounter,
                    false,
                    toScoreTransparentHeight,
                    true,
                    false,
                    CurrentState);
            }
        }

        CurrentState = ESCORESTATE.ESS_SCORE_DEAD_PENALTY;
    }

    public void ShowDamageDone()
    {
        MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_DAMAGEDONE;
        prepareBarsForUpAnimation(scoretype);

        CurrentState = ESCORESTATE.ESS_SCORE_DAMAGE_DONE;
    }

    public void ShowEnemyTapCount()
    {
        MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT;
        prepareBarsForUpAnimation(scoretype);

        CurrentState = ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT;
    }

    public void ShowFlagGetCount()
    {
        MultiplayerFriendResultState.ResultScoreData.ScoreType scoretype = MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_FLAGGETCOUNT;
        prepareBarsForUpAnimation(scoretype);

        CurrentState = ESCORESTATE.ESS_SCORE_FLAG_GET_COUNT;
    }

    public void ShowAchieveReward()
    {
        // Resets the chest reveal, switches to the reward step and shows a hint for the local
        // player's rank.
        ShowTreasureChestDelay = 0;
        ShowTreasureChestIndex = 0;

        CurrentState = ESCORESTATE.ESS_SCORE_ACHIEVE_REWARD;

        eLocalizationId [] idList = {eLocalizationId.MULTIPLAYER_RESULT_TOP1
                                                , eLocalizationId.MULTIPLAYER_RESULT_TOP2
                                                , eLocalizationId.MULTIPLAYER_RESULT_TOP3
                                                , eLocalizationId.MULTIPLAYER_RESULT_TOP4
                                                , eLocalizationId.MULTIPLAYER_RESULT_TOP5};
        // Stays 0 if the local player is not in the list; the clamp then picks the first text, and
        // ranks above five pick the last.
        int rankOrder = 0;
        for (int i=0; i<m_pResultData.Count; ++i)
        {
            MultiplayerFriendResultState.ResultScoreData rsData = m_pResultData[i];
            bool isCurrentPlayer = m_pResultData[i].Player.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId);
            if (!isCurrentPlayer)
                continue;

            rankOrder = rsData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_RANK_ORDER);
            break;
        }

        // Rank order starts at 1.
        int idIndex = Mathf.Clamp(rankOrder - 1, 0, idList.Length - 1);
        string strTreasure = GameData.Instance.Localization.Get(idList[idIndex]);
        uiTreasureHint.SetActive(true);
        uiTreasureHint.SetText(strTreasure);

    }
    #endregion
}
