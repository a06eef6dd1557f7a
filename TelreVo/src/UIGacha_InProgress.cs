/*
 * Runs the gacha draw screen: it sends the draw request, spins a machine of decorative balls while
 * the reply is pending, then plays one or more result balls and hands control back to the gacha
 * and collection panels. OnPushed builds the machine and sends the request, and the fade's
 * transition-in callback starts the machine. Update drives everything frame by frame through
 * shared timers and flags. Once the spin timer has run out and a reply is stored, it ticks either
 * the single-result path or the multi-result path. Both paths end in OnFinish, which may offer a
 * retry before DoFinish announces the results and closes the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;
using System;

public class UIGacha_InProgress : UIPanel
{
    /// <summary>
    /// Raised once per character id collected during this draw, and only when AnnounceNewCharacters
    /// runs from DoFinish.
    /// </summary>
    public delegate void OnGetNewCharacterEventHandler(eCharacterId characterId);
    public event OnGetNewCharacterEventHandler OnGetNewCharacterEvent;

    // constant
    public Transform machineTransform;
    public UIMultiStateIcon machineBg;
    public UIMultiStateIcon machineKnob;
    public GameObject frameGalaxy;
    public GameObject frameSky;
    public UIMultiStateIcon cover;
    public UIMultiStateIcon frameBorder;

    /// <summary>
    /// Seconds TickFlyingCoin waits after StartMachine before the knob starts turning and the skip
    /// button appears.
    /// </summary>
    public float machineStartDelay = 0.1f;
    /// <summary>
    /// Seconds both result paths wait, counted on the shared delayTimer, before creating their
    /// first result ball.
    /// </summary>
    public float ballFlyStartDelay = 0.1f;
    public float knobRotateDuration = 0.4f;
    public float knobStopDuration = 0.2f;
    /// <summary>
    /// Degrees per second. Update applies it as a negative z rotation while the knob turns.
    /// </summary>
    public float knobRotateSpeed = 120f;

    public float knobRecoilDuration = 0.05f;
    /// <summary>
    /// Degrees per second of the reverse turn applied during the first knobRecoilDuration seconds
    /// of each stop phase.
    /// </summary>
    public float knobRecoilSpeed = 200f;

    private float knobRotateTime = 0f;
    private float knobStopTime = 0f;
    private bool enableAnimation = false;
    private bool isKnobRotating = true;

    public UIButton btnStart;
    public GameObject ballPrefab;
    public Transform centerTransform;
    /// <summary>
    /// Only balls that carry a UIGacha_BlendMove are kept here, so EnableBalls can toggle their
    /// movement as the knob turns and stops.
    /// </summary>
    private List<UIGacha_BlendMove> balls = new List<UIGacha_BlendMove>();
    /// <summary>
    /// Static so the grid helpers below can work without an instance. With the defaults, each grid
    /// cell is 580 / 4 = 145 units wide and tall.
    /// </summary>
    public static float machineSize = 580f;
    public static int machineGridXCount = 4;
    public static int machineGridYCount = 4;

    [NonSerialized]
    public GachaResponseDto gachaResDto = null;

    // Result
    public Transform resultGroup;
    public Transform resultOpenBall;
    public UIMultiStateIcon resultBallLeft;
    public UIMultiStateIcon resultBallRight;
    public UICharSelect_Item characterInWrapper;
    public GameObject coinFly;
    public UITransitionFade fade;
    public AnimationCurve ballOpenFlyCurve;
    public float resultPremiumBallInterval = 0.25f;
    public float ballOpenDistance = 950f;
    public GameObject ballOpenVfx;
    public GameObject bgLight;
    public GameObject screenVfx;
    /// <summary>
    /// Pooled instance created by EnableVfx. Null means none is currently spawned.
    /// </summary>
    private GameObject screenVfxObj = null;
    public GameObject wrapperOpenVfx;
    public GameObject frameLightTemplate;
    public Transform frameLeft;
    public Transform frameRight;

    public UIButton btnSkip;
    public bool SkipBallAnim { get; set; }
    private float delayTimer = 0;
    private bool playingGachaAnimation = false;
    /// <summary>
    /// Number of multi-result balls still to reveal. TickPremium sets it to -1 after calling
    /// OnFinish, so OnFinish runs only once.
    /// </summary>
    private int gachaRemaining = 0;
    private bool playingResultAnimation = false;
    private Vector3 resultTargetPos;
    /// <summary>
    /// Panel returned by the flying ball's OpenResult. The result paths wait while it is non-null.
    /// Because UIPanel is a Unity object, the check also turns null once that panel is destroyed.
    /// </summary>
    private UIPanel openResultPanel = null;
    private UIGacha_FlyingBall flyingBall = null;
    /// <summary>
    /// Set once the result panel has been opened, so that the panel is not opened again after it
    /// closes while the same ball is still being ticked.
    /// </summary>
    private bool waitForPanel = false;

    // premium
    private int multiGachaIndex = 0;
    /// <summary>
    /// First ball whose fly-up animation has not yet been jumped to its end by a skip. It stops
    /// earlier balls being forced again.
    /// </summary>
    private int unskipIndex = 0;

    private bool ballShowAnimation = false;
    private int totalCharacterCount = 24;
    /// <summary>
    /// These timers use -1 to mean "not started". Each step sets its timer to 0 on first entry and
    /// accumulates Time.deltaTime after that.
    /// </summary>
    private float ballShowTimer = -1;
    private float gachaShowCharacterTimer = -1;
    private float flyToTimer = -1;
    private float flyBackUpTimer = -1;
    /// <summary>
    /// Every result ball created by TickPremium, in launch order. The reveal phase indexes into it
    /// with multiCount - gachaRemaining.
    /// </summary>
    private List<GameObject> all_flying_balls = new List<GameObject>();

    private List<eCharacterId> newCharaList
    {
        get; set;
    }

    private List<GachaSkillRankRecord> newGachaRecord
    {
        get; set;
    }

    [NonSerialized]
    public bool IsPremium = false;

    [NonSerialized]
    public bool IsHeroGacha = true;

    [NonSerialized]
    public bool IsTutorialFreeSpin = false;

    [NonSerialized]
    public bool IsRetryGacha = false;

    public UIGacha GachaPanel
    {
        get; set;
    }

    public bool doRetry
    {
        get; set;
    }

    /// <summary>
    /// Minimum spin time before a result can be shown. Awake overwrites it with two knob cycles:
    /// (0.4 + 0.2) * 2 = 1.2 seconds with the defaults.
    /// </summary>
    float timer = 1.9f;
    bool resendGacha = false;
    public override void Awake()
    {
        base.Awake();

        timer = (knobRotateDuration + knobStopDuration) * 2;
        btnStart.AddUniqueEventHandler(OnBtnStartClick);
        resultGroup.gameObject.SetActive(false);
        // The first fade-in hides the fade and starts the machine. DoFinish later replaces this
        // callback with its own closing logic.
        fade.evOnTransitionIn = delegate { fade.gameObject.SetActive(false); StartMachine(); };
        coinFly.gameObject.SetActive(false);
        characterInWrapper.SetActive(false);
        fade.gameObject.SetActive(true);
    }

    public override void OnPushed()
    {
        base.OnPushed();
        newCharaList = new List<eCharacterId>();
        newGachaRecord = new List<GachaSkillRankRecord>();
        doRetry = false;
        UIGacha gachaPanel = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA) as UIGacha;
        if (gachaPanel != null)
        {
            gachaPanel.enableTransitionOut = true;
        }
        if (IsPremium)
        {
            // The skip handler is registered only for premium draws. Single draws rely on
            // SkipBallAnim staying false unless the button has been wired elsewhere.
            btnSkip.AddUniqueEventHandler(OnBtnSkipClicked);
        }

        CreateFrameLights(frameLeft, 30, 100);
        CreateFrameLights(frameRight, 30, 100);

        // Cleared before sending so that a reply left over from an earlier push cannot end the
        // spin early.
        gachaResDto = null;
        SetGachaType();
        SendGacha();
        fade.TransitIn();
    }

    public override void OnPopped()
    {
        base.OnPopped();
        newCharaList = null;
        newGachaRecord = null;

        AudioUtils.StopBus("Gacha");
    }

    void SendGacha()
    {
        Connection.Instance.Server.Gacha(IsHeroGacha, IsPremium, IsRetryGacha, (response) =>
        {
            GachaResponseDto resDto = response.Object as GachaResponseDto;
            if (resDto != null && resDto.status == OperationStatus.Success)
            {
                gachaResDto = resDto;
            }
            else
            {
                OnGachaError();
            }
        }, null);
    }

    void OnGachaOK(GachaResponseDto resDto)
    {
        if (resDto != null && resDto.status == OperationStatus.Success)
        {
            // A retry reply carries the replacement lunch box selection and character list, which
            // overwrite the cached player state.
            if (resDto.IsRetry)
            {
                Player.Instance.UserState.Dto.LunchBoxSelection = resDto.LunchBoxSelection;
                Player.Instance.UserState.Dto.Inventory.Characters = resDto.Characters;
            }
            CharacterData charData = GameData.Instance.CharacterData;
            PlayerDto playerDto = Player.Instance.UserState.Dto;
            bool isHero = charData.IsHero(resDto.CharacterId);
            bool isMulti = (resDto.CharacterList != null);
            // Local payment is skipped for the tutorial free spin and for retry replies.
            if (!IsTutorialFreeSpin && !resDto.IsRetry)
            {
                GachaHelper.OnGachaPay(playerDto.Id, playerDto.Inventory, isHero, isMulti);
            }
            WorldHud.Refresh();
            ballShowAnimation = true;
        }
    }

    void OnGachaError()
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_PURGE_ALL, delegate(UIPanel panel)
        {
            UIMessageBox msgBox = panel as UIMessageBox;
            Localization localization = GameData.Instance.Localization;
            msgBox._Show(localization.Get(eLocalizationId.GUI_MESSAGE_BOX_TITLE_NOTICE), localization.Get(eLocalizationId.ERROR_UNSPECIFIED_SERVER_ERROR), false, delegate
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
            }, null, null, localization.Get(eLocalizationId.LABEL_OK), null);
            msgBox.btnClose.SetActive(false);
            msgBox.SetActive(false);
        }, null);
    }

    void Update()
    {
        if (enableAnimation)
        {
            // Each knob cycle turns for knobRotateDuration, stopping ball movement at the end. It
            // then rests for knobStopDuration, with a short recoil, and restarts the balls and
            // shakes the machine when the rest is over.
            if (isKnobRotating)
            {
                knobRotateTime += Time.deltaTime;

                machineKnob.transform.Rotate(0, 0, -Time.deltaTime * knobRotateSpeed);

                if (knobRotateTime >= knobRotateDuration)
                {
                    knobStopTime = 0;
                    isKnobRotating = false;
                    EnableBalls(false);
                }
            }
            else
            {
                knobStopTime += Time.deltaTime;

                // With the defaults the recoil covers the first 0.05 s of the 0.2 s rest, turning
                // back at 200 degrees per second.
                if (knobStopTime <= knobRecoilDuration)
                {
                    machineKnob.transform.Rotate(0, 0, Time.deltaTime * knobRecoilSpeed);
                }

                if (knobStopTime >= knobStopDuration)
                {
                    EnableBalls(true);
                    knobRotateTime = 0;
                    isKnobRotating = true;
                    StartCoroutine(machineTransform.LocalShake(5, 5, knobRotateDuration, 0.033f));
                }
            }

            if (gachaResDto == null && resendGacha)
            {
                SendGacha();
                resendGacha = false;
            }

            timer -= Time.deltaTime;
            // A skip forces the timer below zero, but the spin still continues until a reply has
            // arrived.
            if (SkipBallAnim)
            {
                timer = -1f;
            }

            // This branch runs once. Clearing enableAnimation hands control to the else branch on
            // later frames, where ballShowAnimation, set by OnGachaOK, keeps the ticking going.
            if (timer < 0 && gachaResDto != null)
            {
                enableAnimation = false;
                EnableBalls(false);

                OnGachaOK(gachaResDto);
                // A non-null CharacterList marks a multi-result draw. Otherwise the single
                // CharacterId and IsNewCharacter are used.
                if (gachaResDto.CharacterList != null)
                {
                    TickPremium();
                }
                else
                {
                    TickResultCharacter(gachaResDto.CharacterId, gachaResDto.IsNewCharacter);
                }
            }
        }
        else
        {
            if (gachaResDto != null && ballShowAnimation)
            {
                if (gachaResDto.CharacterList != null)
                {
                    TickPremium();
                }
                else
                {
                    TickResultCharacter(gachaResDto.CharacterId, gachaResDto.IsNewCharacter);
                }
            }
        }
    }

    void OnFinish()
    {
        if (gachaResDto.HasRetry)
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel panel)
            {
                UIMessageBox msgBox = panel as UIMessageBox;
                Localization localization = GameData.Instance.Localization;
                msgBox._Show(localization.Get(eLocalizationId.GUI_MESSAGE_BOX_TITLE_NOTICE), localization.Get(eLocalizationId.GUI_MESSAGE_BOX_CONTENT_RETRY), false, delegate
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                    RetrySkipConfirmation();
                }, delegate
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                    DoFinish();
                }, delegate
                {
                    GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                    DoFinish();
                }, localization.Get(eLocalizationId.LABEL_CANCEL), localization.Get(eLocalizationId.GUI_GACHA_RETRY_YES_BUTTON), true);
                msgBox.btnClose.SetActive(false);
                msgBox.SetActive(false);
            }, null);
        }
        else
        {
            DoFinish();
        }
    }

    void RetrySkipConfirmation()
    {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate(UIPanel panel)
        {
            UIMessageBox msgBox = panel as UIMessageBox;
            Localization localization = GameData.Instance.Localization;
            msgBox._Show(localization.Get(eLocalizationId.GUI_MESSAGE_BOX_TITLE_NOTICE), localization.Get(eLocalizationId.GUI_GACHA_RETRY_CONFIRM), false, delegate
            {
                doRetry = true;
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_GACHA_IN_PORGRESS, eGUI_Control.GUI_NORMAL, true);
            }, delegate
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                DoFinish();
            }, delegate
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
                DoFinish();
            }, localization.Get(eLocalizationId.LABEL_CANCEL), localization.Get(eLocalizationId.GACHA_SKIP));
            msgBox.btnClose.SetActive(false);
            msgBox.SetActive(false);
        }, null);
    }

    void DoFinish()
    {
        AnnounceNewCharacters();
        fade.isFadeIn = false;
        fade.gameObject.SetActive(true);
        fade.TransitIn();
        fade.evOnTransitionIn = () =>
        {
            // True when any rank record exists, either copied by AnnounceNewCharacters just before
            // or already present in the shared list.
            bool charAidded = (UICollection.gachaRecords != null && UICollection.gachaRecords.Count > 0);
            if (charAidded)
            {
                // Heavy hack: to make the transition of gachaInProgress look like it's playing on top of the Gacha panel while it's closing,
                // we need to set the transition of the bg (which the gachaInProgress and the gacha panel shares) to super short.
                // This is because FadeIn transitioning plays from the bg if it's present, else uses the panel's own background.
                UITransitionFade bgTransition = GuiManager.Instance.GetCurrentBackgroundTransition() as UITransitionFade;
                if (bgTransition != null)
                {
                    bgTransition.transitionDuration = 0.00001f;
                }

                // the Gacha panel's transition out is disabled when we come here from Gacha panel, so do the transition off (and in back) in here to get a smooth transition
                UIGacha gacha = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_GACHA) as UIGacha;
                if (gacha != null)
                {
                    gacha.enableTransitionIn = false;
                    gacha.enableTransitionOut = false;
                }
            }

            GuiManager.Instance.CloseUIPanel(GUI_Id, eGUI_Control.GUI_NORMAL, true);
            // The gacha state is set after closing, whether or not the collection opens next.
            UIGacha.SetState(UIGacha.State.comingSoon);

            if (charAidded)
            {
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL,
                    delegate(UIPanel p)
                {
                    p.enableTransitionIn = false;
                    p.enableTransitionOut = false;
                }, null);
            }
        };
    }

    void TickPremium()
    {
        delayTimer += Time.deltaTime;
        if (delayTimer < ballFlyStartDelay) return;

        int multiCount = gachaResDto.CharacterList.Count;
        if (!playingGachaAnimation)
        {
            if (multiGachaIndex < multiCount)
            {
                // A ball is created only when the list has no entry yet for this index, so a frame
                // that returns early does not spawn a duplicate.
                if (multiGachaIndex == all_flying_balls.Count)
                {
                    eCharacterId charId = gachaResDto.CharacterList[multiGachaIndex];
                    bool isNew = gachaResDto.newFlagList[multiGachaIndex];
                    flyingBall = CreateGachaFlyingBall(charId, isNew);
                    all_flying_balls.Add(flyingBall.gameObject);

                    flyingBall.gameObject.animation.Play("GachaBallFlyingUp" + multiGachaIndex);
                }
                // Skip jumps every not-yet-skipped ball, up to the current one, to the end of its
                // animations. unskipIndex then moves past them so they are not forced again.
                if (SkipBallAnim)
                {
                    for (int i = unskipIndex; i <= multiGachaIndex; i++)
                    {
                        foreach (AnimationState state in all_flying_balls[i].animation)
                        { state.normalizedTime = 1f; }
                    }
                    unskipIndex = multiGachaIndex + 1;
                }
                // The index advances each frame except on the last ball, which holds here until
                // its fly-up finishes. Only then does the next frame fall through to start the
                // reveal phase.
                if (multiGachaIndex == multiCount - 1 && flyingBall.gameObject.animation.isPlaying)
                {
                    if (SkipBallAnim)
                    {
                        foreach (AnimationState state in flyingBall.gameObject.animation)
                        { state.normalizedTime = 1f; }
                    }
                    return;
                }
                else
                {
                    multiGachaIndex++;
                    return;
                }
            }
            else
            {
                gachaRemaining = multiCount;
                playingGachaAnimation = true;
            }
        }

        // ballShowTimer is never reset here, so this wait delays only the first reveal. Skipping
        // bypasses it.
        if (!SkipBallAnim)
        {
            if (ballShowTimer < 0) ballShowTimer = 0;
            ballShowTimer += Time.deltaTime;
            if (ballShowTimer < resultPremiumBallInterval) return;
        }
        if (gachaRemaining > 0)
        {
            // Reveals balls in launch order. For example, with 10 balls and gachaRemaining 10 this
            // reveals index 0, and with gachaRemaining 1 it reveals index 9.
            if (TickPremiumResultCharacter(all_flying_balls[multiCount - gachaRemaining]))
            {
                gachaRemaining--;
                // After each reveal the skip flag is cleared and the button shown again, so one
                // skip press applies to a single ball.
                btnSkip.SetActive(true);
                SkipBallAnim = false;
            }
        }
        else if (gachaRemaining == 0)
        {
            gachaRemaining = -1;
            OnFinish();
        }
    }

    bool TickPremiumResultCharacter(GameObject result_obj)
    {
        if (!playingResultAnimation)
        {
            // The position is saved so the fly-back-up step can return the ball to its launch
            // slot.
            resultTargetPos = result_obj.transform.localPosition;

            result_obj.animation.Rewind();
            result_obj.animation.Play("GachaBallFlyingDown");
            playingResultAnimation = true;
        }

        float wait_time = result_obj.animation["GachaBallFlyingDown"].length;

        if (!SkipBallAnim)
        {
            if (flyToTimer < 0)
            {
                StartCoroutine(GuiHelper.FlyTo(result_obj, machineTransform.localPosition, wait_time, EasingType.Quadratic, false, null));
                flyToTimer = 0;
            }
            flyToTimer += Time.deltaTime;
            if (flyToTimer < wait_time) return false;
        }
        else
        {
            // When skipping, the ball jumps straight to the machine instead of flying there over
            // the animation length.
            result_obj.transform.localPosition = machineTransform.localPosition;
        }

        if (result_obj.animation.isPlaying)
        {
            if (SkipBallAnim)
            {
                foreach (AnimationState state in result_obj.animation)
                { state.normalizedTime = 1f; }
            }
            return false;
        }
        result_obj.animation.Stop();

        // This reads the appear state's current time, not its length as the single-result path
        // does, and adds 1.76 s more unless skipping.
        wait_time = result_obj.GetComponent<UIGacha_FlyingBall>().Character.animation["GachaCharacterAppear"].time;
        if (gachaShowCharacterTimer < 0)
        {
            gachaShowCharacterTimer = 0;
            StartCoroutine(result_obj.GetComponent<UIGacha_FlyingBall>().GachaShowCharacter());
        }
        gachaShowCharacterTimer += Time.deltaTime;
        if (gachaShowCharacterTimer < (wait_time + (SkipBallAnim ? 0 : 1.76f))) return false;

        flyingBall = result_obj.GetComponent<UIGacha_FlyingBall>();
        if (openResultPanel == null && !waitForPanel)
        {
            openResultPanel = flyingBall.OpenResult();
            waitForPanel = true;
        }
        if (openResultPanel != null)
        {
            Vector3 pos = result_obj.transform.localPosition;
            // While the result panel is open, the ball is held at this fixed depth on every frame.
            pos.z = -286.362f;
            result_obj.transform.localPosition = pos;
            return false;
        }
        openResultPanel = null;
        btnSkip.SetActive(false);

        if (flyBackUpTimer < 0)
        {
            flyBackUpTimer = 0;

            // Moves 230 world units forward on z before flying back, undoing the depth change made
            // while the result panel was open.
            result_obj.transform.position += Vector3.forward * 230;
            result_obj.animation.Play("GachaBallFlyingBackUp");
            wait_time = result_obj.animation["GachaBallFlyingBackUp"].length;
            StartCoroutine(GuiHelper.FlyTo(result_obj, resultTargetPos, wait_time, EasingType.Quadratic, false, null));
        }
        flyBackUpTimer += Time.deltaTime;
        if (flyBackUpTimer < wait_time) return false;

        flyingBall.Character.GetComponent<UICharacterDance>().enabled = true;

        playingResultAnimation = false;
        waitForPanel = false;
        flyToTimer = -1;
        flyBackUpTimer = -1;
        gachaShowCharacterTimer = -1;
        return true;
    }

    UIGacha_FlyingBall CreateGachaFlyingBall(eCharacterId char_id, bool is_new)
    {
        GameObject result_obj = Instantiate(resultGroup.gameObject) as GameObject;
        result_obj.transform.parent = resultGroup.parent;
        result_obj.SetActive(true);
        UIGacha_FlyingBall result_ball = result_obj.GetComponent<UIGacha_FlyingBall>();
        result_ball.OwnerUI = this;

        var playerDto = Player.Instance.UserState.Dto;
        CharacterDto char_data = InventoryHelper.GetCharacter(playerDto.Inventory, char_id);
        // Defaults for a character the player did not own before this draw.
        result_ball.preSkillXp = 0;
        result_ball.preSkillLv = 0;
        if(char_data != null) 
        {
            result_ball.preSkillXp = char_data.SkillXp;
            result_ball.preSkillLv = char_data.SkillLevel;
        }

        // Counted before AddCharacter, so 0 means this draw gives the player's first monster.
        int currentMonsterCount = InventoryHelper.GetMonsterCount(playerDto.Inventory, GameData.Instance.CharacterData);

        bool isNewCharacter;
        GachaHelper.AddCharacter(playerDto, char_id, GameData.Instance, out isNewCharacter);

        // Records every id from this draw, not only new ones.
        OnGetNewCharacter(char_id);
        char_data = InventoryHelper.GetCharacter(playerDto.Inventory, char_id);
        int curSkillLv = char_data.SkillLevel;
        result_ball.Set(char_id, is_new, curSkillLv, char_data.SkillXp );
        // The icon is set with the pre-draw skill level, so the character first appears at its
        // previous level.
        result_ball.Character.Set(char_id, 1, result_ball.preSkillLv, UICharacterIconSetOptions.None,false, false, true);

        CharacterProperties properties = GameData.Instance.CharacterData.GetProperties(char_id);
        if (isNewCharacter)
        {
            GachaPanel.TotalNewCharacter++;
            // Collect monster ball only as updated from GuiUpdateData step 7.0
            //this is only for the first time
            if (properties.type != eCharacterTypeId.CTY_CHAR_FOOD_HERO && properties.type != eCharacterTypeId.CTY_CHAR_SEALED_HERO && !GachaPanel.DidGetFirstMonster)
                GachaPanel.DidGetFirstMonster = (currentMonsterCount == 0);
        }
        
        //Gacha record
        SkillData skillData = GameData.Instance.SkillData;
        bool isRankChanged = false;
        int preVisualRank = skillData.GetVisualRank(properties.skillId, result_ball.preSkillLv);
        int curVisualRank = skillData.GetVisualRank(properties.skillId, curSkillLv);
        // A first acquisition (pre level 0) always creates a record. Otherwise only a change in
        // visual rank does: for example, level 3 to 4 within the same rank adds nothing.
        if (result_ball.preSkillLv == 0)
            isRankChanged = true;
        else
            isRankChanged = (preVisualRank != curVisualRank);
        if (isRankChanged)
        {
            newGachaRecord.Add(new GachaSkillRankRecord { characterId = char_id, preSkillLv = result_ball.preSkillLv, curSkillLv = curSkillLv, visualRank = curVisualRank });
        }
        
        AudioUtils.FireCustomEvent("GachaStart01");

        return result_ball;
    }

    bool TickResultCharacter(eCharacterId char_id, bool is_new)
    {
        delayTimer += Time.deltaTime;
        if (delayTimer < ballFlyStartDelay) return false;

        if (!playingResultAnimation)
        {
            flyingBall = CreateGachaFlyingBall(char_id, is_new);
            flyingBall.gameObject.animation.Play("GachaBallFlying");

            playingResultAnimation = true;
        }

        if (flyingBall.gameObject.animation.isPlaying)
        {
            if (SkipBallAnim)
            {
                foreach (AnimationState state in flyingBall.gameObject.animation)
                { state.normalizedTime = 1f; }
            }
            return false;
        }
        flyingBall.gameObject.animation.Stop();

        float wait_time = flyingBall.Character.animation["GachaCharacterAppear"].length;
        if (gachaShowCharacterTimer < 0)
        {
            gachaShowCharacterTimer = 0;
            StartCoroutine(flyingBall.GachaShowCharacter());
        }
        gachaShowCharacterTimer += Time.deltaTime;
        if (gachaShowCharacterTimer < (wait_time + (SkipBallAnim ? 0 : 1.76f))) return false;

        if (openResultPanel == null && !waitForPanel)
        {
            Vector3 pos = flyingBall.gameObject.transform.position;
            // Moves the ball 270 units nearer on z before the result panel opens.
            pos.z -= 270;
            flyingBall.gameObject.transform.position = pos;
            openResultPanel = flyingBall.OpenResult();
            waitForPanel = true;
        }
        if (openResultPanel != null)
        {
            return false;
        }
        else
        {
            flyingBall.gameObject.SetActive(false);
            btnSkip.SetActive(false);

            // Clearing ballShowAnimation stops Update from calling this method again after
            // OnFinish.
            ballShowAnimation = false;
            waitForPanel = false;
            flyToTimer = -1;
            gachaShowCharacterTimer = -1;

            OnFinish();
            return true;
        }
    }

    IEnumerator TickFlyingCoin()
    {
        yield return new WaitForSeconds(machineStartDelay);
        enableAnimation = true;

        btnSkip.SetActive(true);
        SkipBallAnim = false;
        EnableBalls(true);
    }

    void EnableBalls(bool is_enable)
    {
        for (int i = 0; i < balls.Count; i++)
        { balls[i].enabled = is_enable; }
    }

    public static Vector3 GetRandPosInGrid(int grid_x, int grid_y)
    {
        Vector3 result = Vector3.zero;
        float gridXWidth = machineSize / machineGridXCount;
        float gridYWidth = machineSize / machineGridYCount;
        result.x = (grid_x + 0.5f) * gridXWidth - machineSize * 0.5f + UnityEngine.Random.Range(-gridXWidth * 0.45f, gridXWidth * 0.45f);
        result.y = (grid_y + 0.5f) * gridYWidth - machineSize * 0.5f + UnityEngine.Random.Range(-gridYWidth * 0.45f, gridYWidth * 0.45f);
        result.z = UnityEngine.Random.Range(0f, 4f);

        return result;
    }

    public static Vector3 FitBallToGlass(Vector3 pos)
    {
        float panelSize = machineSize;

        float pos_y_scale = pos.y / panelSize + 0.5f;
        float allow_x_limit = panelSize * pos_y_scale + (panelSize - 200) * (1f - pos_y_scale);

        if (pos.x < -allow_x_limit * 0.5f)
        {
            pos.x = -allow_x_limit * 0.5f;
        }
        if (pos.x > allow_x_limit * 0.5f)
        {
            pos.x = allow_x_limit * 0.5f;
        }

        return pos;
    }

    public static void GetGridXY(Vector3 pos, out int grid_x, out int grid_y)
    {
        float gridXWidth = machineSize / machineGridXCount;
        float gridYWidth = machineSize / machineGridYCount;
        grid_x = Mathf.Clamp((int)((pos.x + machineSize * 0.5f) / gridXWidth), 0, machineGridXCount - 1);
        grid_y = Mathf.Clamp((int)((pos.y + machineSize * 0.5f) / gridYWidth), 0, machineGridYCount - 1);
    }

    public static void GetNextGrid(int grid_x, int grid_y, out int next_grid_x, out int next_grid_y)
    {
        next_grid_x = grid_x;
        next_grid_y = grid_y;

        if (grid_y % 2 == 1)
        {
            next_grid_x++;
            if (next_grid_x >= machineGridXCount)
            {
                next_grid_x = machineGridXCount - 1;
                next_grid_y = Mathf.Max(next_grid_y - 1, 0);
            }
        }
        else
        {
            next_grid_x--;
            if (next_grid_x < 0)
            {
                next_grid_x = 0;
                next_grid_y = Mathf.Min(next_grid_y + 1, machineGridXCount - 1);
            }
        }
    }

    private void CreateFrameLights(Transform parent_trans, int num, float interval)
    {
        // Lights are centred on the parent. With 30 lights 100 apart, the total span is 2900, so
        // positions run from +1450 down to -1450.
        float total_length = (num - 1) * interval;
        for (int i = 0; i < num; i++)
        {
            GameObject light_obj = Instantiate(frameLightTemplate) as GameObject;
            light_obj.SetActive(true);
            light_obj.transform.parent = parent_trans;
            light_obj.transform.localPosition = new Vector3(0, -i * interval + total_length * 0.5f, 0);
            light_obj.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            UIBlinking blinking = light_obj.GetComponent<UIBlinking>();
            if (blinking != null)
            {
                blinking.frequency = 1f;
                // Each light's blink offset is 0.1 earlier than the one before it, so the blink
                // runs along the frame.
                blinking.offset = -0.1f * i;
            }
        }
    }

    public void SetGachaType()
    {
        machineBg.SetState(IsHeroGacha ? 1 : 0);
        machineKnob.SetState(IsHeroGacha ? 1 : 0);
        cover.SetState(IsHeroGacha ? 1 : 0);
        frameBorder.SetState(IsHeroGacha ? 1 : 0);

        frameSky.gameObject.SetActive(IsHeroGacha);
        frameGalaxy.gameObject.SetActive(!IsHeroGacha);

        int[] grid_pos_index;
        DrUtils.GetShuffledIndices(0, totalCharacterCount, out grid_pos_index);
        for (int i = 0; i < totalCharacterCount; i++)
        {
            GameObject ball = Instantiate(ballPrefab) as GameObject;
            ball.transform.parent = centerTransform;
            ball.SetActive(true);
            UIGacha_BlendMove blend_move = ball.GetComponent<UIGacha_BlendMove>();

            // The shuffled index is folded onto the 16 cells, so with 24 balls some cells hold
            // two. For example, index 17 maps to cell 1, which is x 1, y 0.
            int random_grid_index = grid_pos_index[i] % (machineGridXCount * machineGridYCount);
            int grid_x = random_grid_index % machineGridXCount;
            int grid_y = random_grid_index / machineGridXCount;

            Vector3 random_pos = GetRandPosInGrid(grid_x, grid_y);
            ball.transform.localPosition = FitBallToGlass(random_pos);
            ball.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f));
            ball.transform.localScale = new Vector3(2,2,2);
            if (blend_move != null)
            {
                blend_move.enabled = false;
                balls.Add(blend_move);
            }

            UIMultiStateIcon icon = ball.GetComponent<UIMultiStateIcon>();
            icon.SetState(GetRandomBallIndex());
        }
    }

    private int GetRandomBallIndex()
    {
        int random_index = UnityEngine.Random.Range( 0, 9 );

        switch( random_index )
        {
        // rotate
        case 0: return 1;
        // static
        case 1: case 2: case 3: case 4:
            return 2;
        // pulse
        default: return 0;
        }
    }

    public void FadeMachine(float time, bool is_fade_out)
    {
        // A fade-out is skipped when the machine is already inactive, while a fade-in always runs.
        if (is_fade_out && !machineTransform.gameObject.activeSelf) return;
        StartCoroutine(GuiHelper.FadeAll(machineTransform.gameObject, time, is_fade_out));
    }

    public void EnableVfx(bool is_enabled)
    {
        // The pooled screen effect is spawned only if none is held, 10 units in front on z. It is
        // released and forgotten when the effects are disabled.
        if (is_enabled)
        {
            bgLight.SetActive(true);
            if (screenVfxObj == null)
                screenVfxObj = ObjectPool.Instance.SpawnObject(screenVfx, transform.position + new Vector3(0, 0, -10), null, "Gui");
        }
        else
        {
            bgLight.SetActive(false);
            if (screenVfxObj != null)
                ObjectPool.Instance.ReleaseObject(screenVfxObj);
            screenVfxObj = null;
        }
    }

    private void OnBtnStartClick(UIButton btn)
    {
        btnStart.isEnabled = false;
    }

    private void OnBtnSkipClicked(UIButton btn)
    {
        SkipBallAnim = true;
    }

    void StartMachine()
    {
        AudioUtils.FireCustomEvent("CoinGet");
        AudioUtils.FireCustomEvent("GachaStart");
        StartCoroutine(TickFlyingCoin());
    }

    private void OnGetNewCharacter(eCharacterId characterId)
    {
        newCharaList.Add(characterId);
    }

    private void AnnounceNewCharacters()
    {
        for (int i = 0; i < newCharaList.Count; ++i)
        {
            if (OnGetNewCharacterEvent != null)
                OnGetNewCharacterEvent(newCharaList[i]);
        }

        for (int i = 0; i < newGachaRecord.Count; ++i)
        {
            UICollection.gachaRecords.Add(newGachaRecord[i]);
        }
    }
}
