/*
 * Drives one player's column on the multiplayer result screen: a platform bar and overlay that
 * rise, a rocket that rides up with the platform, and ribbon, platform and counter scores that
 * count toward target values. Initialize binds a player and result data, loads the profile picture
 * and hero faces, and tints parts by the main hero's element, while InitializeEmpty turns the slot
 * into an empty platform. StartAnimationToHeight stores start values taken from the current state
 * and new targets. Repeated Tick calls then advance one eased progress that both
 * SetHeightPercentage and UpdateScoreTexts use. ShowTreasureChest replaces the score display with
 * a chest sized and raised by rank.
 */
using TelreVo;
using TelreVo.Multiplayer;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;

public class UIMultiplayerResultRankingBar : MonoBehaviour
{
    /// <summary>
    /// Equals the bar height at full progress: PLATFORMSTART 260 plus the 560 span that
    /// SetHeightPercentage adds.
    /// </summary>
    private const float PLATFORMEND = 600.0f + 220.0f;
    /// <summary>
    /// Platform bar height at zero progress, in the sprite's height units.
    /// </summary>
    private const float PLATFORMSTART = 200.0f + 60.0f;

    public enum TreasureBoxRewardType
    {
        ERT_DIAMOND = 0,
        ERT_GOLD,
        ERT_SILVER,
        ERT_BRONZE,
        ERT_WOOD
    }

    public ex3DSprite   spriteRankingBar;
    public UITextMeshShadow textScore;
    public SpriteRenderer spriteMainHero;
    public SpriteRenderer spriteSubHero;
	public SpriteRenderer   SpriteProfilePicture;
    public UITextMeshShadow TextProfileName;
	public ex3DSprite SpriteProfileOutline;
    public ex3DSprite SpritePlatformBar;
    public ex3DSprite SpriteRocketBelt;
    public ex3DSprite SpriteRocketRibbon;
    public UITextMeshShadow TextRibbonScore;
    public UITextMeshShadow TextPlatformScore;
    public UITextMeshShadow TextCounterScore;
    public UITextMeshShadow TextMonsterKilled;
    public UITextMeshShadow TextDeadPenalty;
    public GameObject GroupTreasureBox;
    public SpriteRenderer SpriteTreasureBoxLock;
    /// <summary>
    /// Indexed directly by iRankType in ShowTreasureChest, so it needs an entry for every rank type
    /// passed in.
    /// </summary>
    public Sprite[]     SpriteTreasureBoxLocksArray;
    public ParticleSystem ParticleTreasureBox;
    public ParticleSystem ParticleRocket;
    public UIMultiplayerLobby_Item RocketItem;
    public Transform            RocketEndPos;

    public ex3DSprite EmptyPlatformSprite;
    public ex3DSprite OverlaySprite;
    public ParticleSystem RankingSparkles;
    public Animation FlagAnim;
    public Animation TreasureAnim;

    /// <summary>
    /// Indexed by rank order minus one, so rank 1 uses element 0.
    /// </summary>
    public UITextMeshShadow[]   TextRankingArray;

	/// <summary>
	/// Overlay height at zero progress; Initialize sets MAX_TRANSPARENT_HEIGHT to 65 + 560 = 625.
	/// </summary>
	private float MIN_TRANSPARENT_HEIGHT = 65f;

    /// <summary>
    /// For each of the three scores, StartAnimationToHeight sets the start and end values and
    /// UpdateScoreTexts interpolates the current value between them.
    /// </summary>
    public float StartScoreRibbon { get; private set; }
    public float EndScoreRibbon   { get; private set; }
    public float CurrentScoreRibbon   { get; private set; }

    public float StartScorePlatform { get; private set; }
    public float EndScorePlatform   { get; private set; }
    public float CurrentScorePlatform   { get; private set; }

    public float StartScoreCounter { get; private set; }
    public float EndScoreCounter   { get; private set; }
    public float CurrentScoreCounter   { get; private set; }

    /// <summary>
    /// Platform and overlay heights are fractions from 0 to 1, because StartAnimationToHeight
    /// clamps the targets.
    /// </summary>
    public float StartPlatformHeight { get; private set; }
    public float EndPlatformHeight   { get; private set; }
    public float CurrentPlatformHeight { get; private set; }

	public float StartTransparentHeight { get; private set; }
	public float EndTransparentHeight   { get; private set; }
	public float CurrentTransparentHeight { get; private set; }

    /// <summary>
    /// A value of zero or less makes Tick return at once, so nothing animates until
    /// StartAnimationToHeight gives a positive time.
    /// </summary>
    public float AnimTime { get; private set; }
    
    /// <summary>
    /// Elapsed animation time; while it is exactly zero, Tick treats the animation as not yet begun
    /// and shows the counter popup once.
    /// </summary>
    private float                   fCurrentAnimTime;
    
    public NetworkPlayer Player { get; private set; }

    public eElementTypeId Element { get; private set; }

    /// <summary>
    /// Rocket's resting position, captured in Initialize; SetHeightPercentage offsets the rocket
    /// from it.
    /// </summary>
    private Vector3 rocketStartPos;
	private float MAX_TRANSPARENT_HEIGHT;

    private bool isShowMonsterKilled;
	private MultiplayerFriendResultState.ResultScoreData ResultData;
    /// <summary>
    /// Resets the slot for a player and shows it, or hides it when the player is null; it always
    /// resets the animation state at the end.
    /// </summary>
    public void Initialize(NetworkPlayer pPlayer, MultiplayerFriendResultState.ResultScoreData data)
    {
        gameObject.SetActive(true);

        this.Player = pPlayer;
		ResultData = data;
        // Captured before any rise is applied, because the rocket is positioned relative to this
        // value; a later call made after the rocket has moved would take the raised position as
        // the base.
        rocketStartPos = RocketItem.transform.localPosition;

        FlagAnim.gameObject.SetActive(false);
        EmptyPlatformSprite.gameObject.SetActive(false);
        ParticleRocket.gameObject.SetActive(false);

        GroupTreasureBox.SetActive(false);

        isShowMonsterKilled = false;

        if (pPlayer != null)
        {
            gameObject.SetActive(true);

			PlayerSummaryDto playerInfo = pPlayer.PlayerDto;
			// PlayerDto can be null until broadcast data has been read, so it reads that data and
			// fetches the DTO again.
			if (playerInfo == null)
			{
				pPlayer.ReadBroadcastData();
				playerInfo = pPlayer.PlayerDto;
			}

			// The picture loads only for a non-null, non-empty id that is not "-1".
			if (playerInfo.FacebookId != null && !playerInfo.FacebookId.Equals(string.Empty) && !playerInfo.FacebookId.Equals("-1"))
			{
				Social.LoadFacebookProfilePicture(playerInfo.FacebookId,
					                              SpriteProfilePicture,
					                              256, 256, null, null);
			}
            
            // The local player is identified by PlayerId, which decides whether the ranking bar
            // itself gets tinted.
            bool isLocalPlayer = MultiplayerManager.Instance.CurrentPlayer.PlayerId.Equals(pPlayer.PlayerId);

            // The main hero's element alone chooses every color applied in SetElementColor.
            Element = GameData.Instance.CharacterData.GetProperties(playerInfo.MainHero.Id).elementType;
            SetElementColor(Element, isLocalPlayer);

            TelreVo.StageCharacter.LoadFaceIntoSprite(spriteMainHero, 
                                                              pPlayer.PlayerDto.MainHero.Id,
                                                              GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.MainHero.Id).skillId,
                                                              pPlayer.PlayerDto.MainHero.SkillLevel, false);

            TelreVo.StageCharacter.LoadFaceIntoSprite(spriteSubHero, 
                                                              pPlayer.PlayerDto.SubHero.Id,
                                                              GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.SubHero.Id).skillId,
                                                              pPlayer.PlayerDto.SubHero.SkillLevel, false);
        }
        else
        {
            gameObject.SetActive(false);
        }

        fCurrentAnimTime = 0f;
        AnimTime = 0f;
        CurrentPlatformHeight = 0f;
        CurrentTransparentHeight = 0f;
		// Gives the overlay the same 560-unit span as the platform: from 65 to 625.
		MAX_TRANSPARENT_HEIGHT = MIN_TRANSPARENT_HEIGHT + 560;

		TextCounterScore.SetActive(false);
    }

    /// <summary>
    /// Shows only the empty platform; clearing Player makes onPreshow skip this slot.
    /// </summary>
    public void InitializeEmpty()
    {
        spriteRankingBar.gameObject.SetActive(false);
        OverlaySprite.gameObject.SetActive(false);
        EmptyPlatformSprite.gameObject.SetActive(true);

        Player = null;
    }

    /// <summary>
    /// Tints the rocket and ribbon for every player, but the ranking bar only for the local player;
    /// both score texts use the darker variant of the element color.
    /// </summary>
    private void SetElementColor(eElementTypeId elementType, bool isLocalPlayer)
    {
        Vector4 hslColor = ElementColor.GetHSLColor(elementType);
        RocketItem.SetElementColor(elementType);
        
        if (isLocalPlayer)
        {
            spriteRankingBar.color = hslColor;
        }

        SpriteRocketRibbon.color = hslColor;

        Color darkColor = ElementColor.GetDarkElementColor(elementType);
        TextRibbonScore.SetColor(darkColor);
        TextPlatformScore.SetColor(darkColor);
    }

    /// <summary>
    /// Reloads the profile picture and shows the localized "You" label only on the current player's
    /// bar; here the player is compared by reference, not by PlayerId as in Initialize.
    /// </summary>
    public void onPreshow() {
        if (Player != null)
        {
			PlayerSummaryDto playerInfo = Player.PlayerDto;
			if (playerInfo == null)
			{
				Player.ReadBroadcastData();
				playerInfo = Player.PlayerDto;
			}
            if (playerInfo.FacebookId != null && !playerInfo.FacebookId.Equals(string.Empty) && !playerInfo.FacebookId.Equals("-1"))
            {
                Social.LoadFacebookProfilePicture(playerInfo.FacebookId,
                                                  SpriteProfilePicture,
                                                  256, 256, null, null);
            } 

            if (Player == MultiplayerManager.Instance.CurrentPlayer)
            {
                string strYou = GameData.Instance.Localization.Get(eLocalizationId.You);
                TextProfileName.SetActive(true);
                TextProfileName.SetText(strYou);
            }
            else
                TextProfileName.SetActive(false);
        }
        
    }
    /// <summary>
    /// Chains animations: start heights come from the current heights, so a call ending at 0.4
    /// makes the next call start at 0.4 rather than at 0.
    /// </summary>
    public void StartAnimationToHeight(float fHeightPlatformEnd, float fTime,
                                       float fStartScoreRibbon, float fEndScoreRibbon,
                                       float fStartScorePlatform, float fEndScorePlatform,
                                       float fStartScoreCounter, float fEndScoreCounter,
                                       bool isShowMonster, float transparentAnimEnd, bool isDead,
                                       bool isShowFlag, UIMultiplayerResultScore.ESCORESTATE state)
    {
        isShowMonsterKilled = isShowMonster;

        StartPlatformHeight = CurrentPlatformHeight;
        EndPlatformHeight = Mathf.Clamp01(fHeightPlatformEnd);

		StartTransparentHeight = CurrentTransparentHeight;
		EndTransparentHeight = Mathf.Clamp01(transparentAnimEnd);

        StartScoreRibbon = fStartScoreRibbon;
        EndScoreRibbon = fEndScoreRibbon;

        StartScorePlatform = fStartScorePlatform;
        EndScorePlatform = fEndScorePlatform;

        StartScoreCounter = fStartScoreCounter;
        EndScoreCounter = fEndScoreCounter;

        // Resetting the time to zero makes the next Tick show the counter popup before anything
        // moves.
        fCurrentAnimTime = 0f;
        AnimTime = fTime;

        OverlaySprite.gameObject.SetActive(true);
        RankingSparkles.gameObject.SetActive(true);

        if (isDead)
            TextCounterScore.SetColor(Color.red);
        else
        {
            TextCounterScore.SetColor(Color.white);

            // The float animation runs only while the counter target is positive; a target of zero
            // or less stops it if it is playing.
            if (!RocketItem.rocketAnim.IsPlaying("rocketFloat")
                && fEndScoreCounter > 0)
                RocketItem.rocketAnim.Play("rocketFloat");
            else if (RocketItem.rocketAnim.IsPlaying("rocketFloat")
                && fEndScoreCounter <= 0)
                RocketItem.rocketAnim.Stop();

            // Only the living branch hides the dead-penalty group; the dead branch leaves its
            // visibility unchanged.
            TextDeadPenalty.transform.parent.gameObject.SetActive(false);
        }

        // In the enemy tap count stage the ribbon is hidden and the flag is optional; every other
        // stage shows the ribbon and hides the flag.
        if (state == UIMultiplayerResultScore.ESCORESTATE.ESS_SCORE_ENEMY_TAP_COUNT)
        {
            SpriteRocketRibbon.gameObject.SetActive(false);

            if (isShowFlag)            
                FlagAnim.gameObject.SetActive(true);
        }
        else
        {
            SpriteRocketRibbon.gameObject.SetActive(true);
            FlagAnim.gameObject.SetActive(false);
        }

        // With the elapsed time at zero, the texts show the start values at once.
        UpdateScoreTexts();
    }

    /// <summary>
    /// iRankOrder is 1-based and selects from five-entry tables, so ranks 1 to 5 are covered; only
    /// rank 1 gets the particles, overlay and sparkles.
    /// </summary>
    public void ShowTreasureChest(int iRankOrder, int iRankType, bool isPlayer)
    {
        GroupTreasureBox.SetActive(true);
        SpriteRocketRibbon.gameObject.SetActive(true);
        FlagAnim.gameObject.SetActive(false);
        TextRibbonScore.SetActive(false);
        TextCounterScore.SetActive(false);
        TextMonsterKilled.transform.parent.gameObject.SetActive(false);

        int rankTextArrayIndex = iRankOrder - 1;
        TextRankingArray[rankTextArrayIndex].SetActive(true);
        TextRankingArray[rankTextArrayIndex].SetText( StringUtils.AppendNumericOrdinals( iRankOrder ) );

        float chestScale = 1;
        if (iRankOrder == 1)
        {
            ParticleTreasureBox.gameObject.SetActive(true);
            ParticleRocket.gameObject.SetActive(true);
            OverlaySprite.gameObject.SetActive(true);
            RankingSparkles.gameObject.SetActive(true);
        }
        else 
        {
            ParticleTreasureBox.gameObject.SetActive(false);
            ParticleRocket.gameObject.SetActive(false);
            OverlaySprite.gameObject.SetActive(false);
            RankingSparkles.gameObject.SetActive(false);
        }

        SpriteTreasureBoxLock.sprite = SpriteTreasureBoxLocksArray[iRankType];

        // Example: rank 2 gives index 1, which is scale 1.9 and a 60-unit raise.
        float[] TREASURE_SCALE_ARRAY = {2.3f, 1.9f, 1.5f, 1.15f, 1f};
        chestScale = TREASURE_SCALE_ARRAY[rankTextArrayIndex];

        GroupTreasureBox.transform.localScale = Vector3.one * chestScale;

        float[] TREASURE_MOVE_ARRAY = { 90f, 60f, 30f, 10f, 0f };
        // The raise is added to the current position, so calling this twice on one bar raises the
        // chest twice.
        Vector3 treasurePos = GroupTreasureBox.transform.localPosition;
        treasurePos.y += TREASURE_MOVE_ARRAY[rankTextArrayIndex];
        GroupTreasureBox.transform.localPosition = treasurePos;

        AudioUtils.FireCustomEvent("TreasureAppear");
        TreasureAnim.Play("TreasureSlamIn");
    }

    /// <summary>
    /// Shows the counter change with an explicit sign, e.g. start 100 and end 150 shows "+50"; a
    /// negative change keeps its own minus sign.
    /// </summary>
    private void ShowBeginScoreIncrease()
    {
        TextCounterScore.SetActive(true);

        float fAdditionScore = EndScoreCounter - StartScoreCounter;
        if (fAdditionScore >= 0)
            TextCounterScore.SetText("+" + fAdditionScore);
        else
            TextCounterScore.SetText(fAdditionScore.ToString());

        TextCounterScore.animation.Play();
        AudioUtils.FireCustomEvent("GachaCollectedChar02");
    }

    /// <summary>
    /// Advances the animation by dt and updates heights, rocket and texts; it does nothing once the
    /// elapsed time reaches AnimTime.
    /// </summary>
    public void Tick(float dt)
    {
        if (AnimTime <= 0 || fCurrentAnimTime >= AnimTime)
            return;

        if (fCurrentAnimTime == 0)
            ShowBeginScoreIncrease();

        // Time advances before evaluation, so the first tick already moves; on the last tick the
        // fraction passed to the curve can exceed 1.
        fCurrentAnimTime += dt;

        float heightDiff = EndPlatformHeight - StartPlatformHeight;
        float tweenedProgress = CurveHelper.Instance.UISteepEaseOut.Evaluate(
            fCurrentAnimTime / AnimTime);
        // Example: start 0.2, end 0.6 and eased progress 0.5 give 0.2 + 0.5 × 0.4 = 0.4.
        float currentHeight = tweenedProgress * heightDiff + StartPlatformHeight;
		
		float transparentHeightDiff = EndTransparentHeight - StartTransparentHeight;
		float transparentHeight = tweenedProgress * transparentHeightDiff + StartTransparentHeight;

        SetHeightPercentage(currentHeight, transparentHeight);
        UpdateScoreTexts();

        // Runs on one tick only, because the guard at the top returns on every later call.
        if (fCurrentAnimTime >= AnimTime)
        {
            BoardVfx.Instance.cameraShake.Shake(10f, 0.3f);

            AudioUtils.StopBus("MPHighScorePlatform");
        }
    }

    /// <summary>
    /// Converts fractions to sprite sizes: at 0.5 the platform moves 280, the bar height becomes
    /// 260 + 280 = 540 and the rocket rises 280 above its start.
    /// </summary>
    private void SetHeightPercentage(float fHeightPercentage, float transparentHeightPercentage)
    {
        CurrentPlatformHeight = fHeightPercentage;
        CurrentTransparentHeight = transparentHeightPercentage;

        float ribbonHeight = 560;

        float platformMoveVal = ribbonHeight * fHeightPercentage;
        float platformHeight  = PLATFORMSTART + platformMoveVal;
        SpritePlatformBar.height = platformHeight;

		float transparentHeightDiff = MAX_TRANSPARENT_HEIGHT - MIN_TRANSPARENT_HEIGHT;
		// At 0.5 the overlay height becomes 65 + 560 × 0.5 = 345.
		float transparentHeight  = MIN_TRANSPARENT_HEIGHT + (transparentHeightDiff * transparentHeightPercentage);
		OverlaySprite.height = transparentHeight;

        RocketItem.transform.localPosition = rocketStartPos + Vector3.up * platformMoveVal;
    }

    /// <summary>
    /// Uses the same eased fraction as Tick, so the scores stay in step with the platform;
    /// displayed scores are truncated to whole numbers.
    /// </summary>
    private void UpdateScoreTexts()
    {
        float fRibbonScoreDiff = EndScoreRibbon - StartScoreRibbon;
        float fPlatformScoreDiff = EndScorePlatform - StartScorePlatform;
        float fCounterScoreDiff = EndScoreCounter - StartScoreCounter;

        float tweenedProgress = CurveHelper.Instance.UISteepEaseOut.Evaluate(
            fCurrentAnimTime / AnimTime);

        CurrentScoreRibbon = StartScoreRibbon + tweenedProgress * fRibbonScoreDiff;
        CurrentScorePlatform = StartScorePlatform + tweenedProgress * fPlatformScoreDiff;
        CurrentScoreCounter = StartScoreCounter + tweenedProgress * fCounterScoreDiff;

        // When the monster stage is shown, the kill count from ResultData replaces the ribbon
        // score instead of being interpolated.
        if (!isShowMonsterKilled)
        {
            TextMonsterKilled.transform.parent.gameObject.SetActive(false);
            TextRibbonScore.gameObject.SetActive(true);
            TextRibbonScore.SetText((int)CurrentScoreRibbon + string.Empty);
        }
        else
        {
            TextRibbonScore.gameObject.SetActive(false);
            TextMonsterKilled.transform.parent.gameObject.SetActive(true);
            TextMonsterKilled.SetText(ResultData.GetScore(MultiplayerFriendResultState.ResultScoreData.ScoreType.RSDT_ENEMYTAPCOUNT).ToString());
        }

        // The platform score is updated in both branches above.
        TextPlatformScore.SetText((int)CurrentScorePlatform + string.Empty);
    }
}
