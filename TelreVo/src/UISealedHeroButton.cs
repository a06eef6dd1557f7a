/*
 * Shows a sealed hero on the area map as a clickable stamp reward and drives it through locked,
 * claimable and claimed states. Start and InitializeCharacter pick the hero whose first gacha
 * requirement names eventAreaId and attach a locked-area message. SetState then compares the
 * stamp's required star count with the player's achieved stamps and swaps the click handler to
 * open the stamp panel or claim the reward. A successful server claim adds the character, copies
 * the returned player data and starts a coroutine that breaks the seal and flies the button into
 * the avatar's lunch box before hiding it.
 */
using System;
using System.Collections;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UISealedHeroButton : UIMapClickable {

    public UICharacterIcon character;

    /// <summary>
    /// Read as an enum name: its first gacha requirement selects the hero, and any "AREA" followed
    /// by two digits gives the area number for the locked message.
    /// </summary>
    public eEventAreaId eventAreaId;

    public GameObject padLock;

    public Animation readyToUnlockAnim;
    
    public string preAssignedCharIdStr;
    
    public UITextMeshShadow starStickRequireCount;

    public bool isUnlocked { get; set; }

    public bool isClaimed { get; set; }

    public StageButtonDropIn tapEffectPrefab;

    public GameObject unlockAnim;

    public GameObject unlockVFX;

    public GameObject enterLunchboxVFX;

    public bool hasInitializeCharacter { get; private set; }

    /// <summary>
    /// Set only by SetToUnlocked, and used by OnClick on a successful claim to play the tapped
    /// effect.
    /// </summary>
    StageButtonDropIn tapEffect;
    GameObject        unlockAnimObj;
    /// <summary>
    /// The stamp item from the last SetState call; its reqStarCount is the key for both the server
    /// claim and the unveil-sequence check.
    /// </summary>
    StampItemProperty reward;
    eAreaId areaId;
    Int32 area;
      
    /// <summary>
    /// InitializeCharacter must run before character.Set so preAssignedCharIdStr holds the matched
    /// hero id; the icon is shown at level 1.
    /// </summary>
    public override void Start() {
        base.Start();

        InitializeCharacter();
        character.Set(this.preAssignedCharIdStr, 1);
        areaId = GetComponentInParent<UIAreaMap>().areaId;

        // Random start points for every animation state keep several buttons on one map from
        // animating in step.
        foreach (AnimationState state in this.animation) {
            state.normalizedTime = UnityEngine.Random.Range(0f, 1f);
        }
    }

    /// <summary>
    /// Guarded by hasInitializeCharacter, so the search and the OnClickLocked subscription happen
    /// at most once, even when both Start and another caller invoke it.
    /// </summary>
    public void InitializeCharacter() {
        if (this.hasInitializeCharacter) {
            return;
        }

        this.hasInitializeCharacter = true;

        // find the assigned Char by its gacha requirement for the eventAreaId 
        CharacterProperties[] charProps = GameData.Instance.CharacterData.properties;
        for (Int32 i = 0; i < charProps.Length; i++) {
            if (charProps[i].gachaReqValues == null || charProps[i].gachaReqValues[0] != this.eventAreaId.ToString())
            {
                continue;
            }

            this.preAssignedCharIdStr = charProps[i].id.ToString();
            break;
        }
        
        // For example, a name containing "AREA12" gives idx at "A", the two characters after the
        // four-letter "AREA" are "12", and area becomes 12. OnClickLocked is attached only when
        // "AREA" is found.
        Int32 idx = this.eventAreaId.ToString().IndexOf("AREA");
        if (idx > -1) 
        {
            string numStr = this.eventAreaId.ToString().Substring(idx + 4, 2);
            this.area = Convert.ToInt32(numStr);
            this.evClick += OnClickLocked;
        }
    }

    /// <summary>
    /// set this button to ready to collect, locked, or already regained  
    /// </summary>
    public void SetState(StampItemProperty itemProp, StampDto stampDto) 
    {
        reward = itemProp;
        // Scans achieved stamps from last to first and stops at the first entry whose StarAmount
        // equals the required count; ClaimTicks of zero means reached but not yet claimed. With no
        // match the flags stay as they were.
        for (Int32 i = stampDto.achieved.Count - 1; i >= 0; i--) {
            if (stampDto.achieved[i].StarAmount == itemProp.reqStarCount) {
                isUnlocked = true;
                isClaimed = stampDto.achieved[i].ClaimTicks != 0;
                break;
            }
        }

        // Drops the locked-area handler from InitializeCharacter so the state-specific handler
        // added below replaces it.
        this.evClick -= OnClickLocked;
        if (this.isUnlocked) {
            if (this.isClaimed) {
                this.isEnabled = false;
                this.gameObject.SetActive(false);
            } else {
                bool isUnclosedHeroRunning = false;
                // When the stamp unveil sequence is showing exactly this star count, SetToUnlocked
                // is skipped and the button gets no claim handler or tap effect.
                StampRewardUnveilSequence seq = SequenceManager.Instance.GetSequence<StampRewardUnveilSequence>();
                if (seq != null && seq.newlyAcquiredCount == this.reward.reqStarCount) {
                    isUnclosedHeroRunning = true;
                }

                if (isUnclosedHeroRunning == false) {
                    SetToUnlocked();
                }
            }
        }

        else {
            this.evClick += OpenStampPanel;
            this.starStickRequireCount.SetActive(true);
            this.starStickRequireCount.SetText(itemProp.reqStarCount.ToString());
            
            // randomize char's pose as a decoration for the button
            this.character.transform.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
        }
    }

    /// <summary>
    /// Adds the claim handler and a looping tap effect placed on the padlock, with the effect's
    /// shadow hidden.
    /// </summary>
    public void SetToUnlocked() {
        this.evClick += OnClick;
        
        this.tapEffect = (StageButtonDropIn)Instantiate(this.tapEffectPrefab);
        this.tapEffect.transform.parent = this.transform;
        this.tapEffect.transform.position = this.padLock.transform.position;
        this.tapEffect.PlayTapLoopFx(true);
        this.tapEffect.shadow.gameObject.SetActive(false);
        
        this.readyToUnlockAnim.Play();
    }

    /// <summary>
    /// The area number comes from areaId: "ABS_AREA05_00" loses the "ABS_AREA" prefix to leave
    /// "05_00", then "_00" is removed to leave "05", which parses to 5. For names without the
    /// prefix, area stays 0 and the panel keeps its own volume.
    /// </summary>
    void OpenStampPanel(UIButton src) {
        Int32 area = 0;
        if (this.areaId.ToString().Contains("ABS_AREA")) {
            string s = this.areaId.ToString().Remove(0, "ABS_AREA".Length);
            s     = s.Replace("_00", String.Empty);
            area = int.Parse(s);
        }
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_STAMP, eGUI_Control.GUI_NORMAL, p => {
            UIStamp stamp = p as UIStamp;
            if (stamp != null) {
                stamp.skipAnimation = true;
                stamp.newlyAcquiredCount = PlayerHelper.GetAllStarStickCount(Player.Instance.UserState.Progression);
                if (area > 0) {
                    stamp.volume = area;
                }
            }
        });
    }
    void OnClick(UIButton src) {
        // Unsubscribed before the request so repeated taps cannot send a second claim; every
        // failure path re-adds it.
        src.evClick -= this.OnClick;
        
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);
        Connection.Instance.Server.ClaimStampReward(this.reward.reqStarCount, 
            res => {
                ClaimStampRewardResponseDto resDto = res.Object as ClaimStampRewardResponseDto;
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                
                if (resDto != null && resDto.status == OperationStatus.Success) {
                    PlayerDto playerDto = Player.Instance.UserState.Dto;
                    bool characterGachaed = false;

                    // add character first because we need it to collect stampRewards
                    eCharacterId id = (eCharacterId)Enum.Parse(typeof(eCharacterId), this.reward.rewardId);
                    GachaHelper.AddCharacter(playerDto, id, GameData.Instance, out characterGachaed);
                    if (characterGachaed) {
                        PlayerState.UpdateNewCollection(id, 1, true);
                    }

                    PlayerState localPlayerState = Player.Instance.UserState;
                    if (resDto.player != null) {
                        localPlayerState.Dto = resDto.player;    
                    }
                    if (resDto.playerSummary != null) {
                        localPlayerState.Summary = resDto.playerSummary;
                    }
                    
                    this.tapEffect.PlayTappedFx(true);
                    this.unlockAnimObj = ObjectPool.Instance.SpawnObject(this.unlockAnim, this.character.transform.position - Vector3.forward, this.transform);
                    Animation anim = unlockAnimObj.GetComponentInChildrenFast<Animation>();
                    AudioUtils.FireCustomEvent("MapSealBreak");
                    // With a 3 second clip the padlock hides at 2 seconds, and the rest of the
                    // coroutine continues 1 second later (3 - 2).
                    StartCoroutine(PlayCollectAnim(anim.clip.length - 1f, anim.clip.length));    
                }
                else { //error
                    Action<UIPanel> initialize = p => {
                        UIMessageBox msgBox = p as UIMessageBox;
                        
                        msgBox.btnCancel.SetActive(false);
                        msgBox.btnClose.SetActive(false);
                        
                        // Shows the returned status name, or an empty string when no response
                        // object arrived.
                        msgBox.text.SetText(resDto != null ? resDto.status.ToString() : String.Empty, UITextIcon.eHintBubble.WHITE_BUBBLE);
                    };
                    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, initialize);
                    this.evClick += OnClick;
                }
            }, 
            err => {
                this.evClick += OnClick;
                return false;
            });
    }
    
    void OnClickLocked(UIButton src) {
        Localization localization = GameData.Instance.Localization;
        string title = localization.GetWithArgs(eLocalizationId.EVENT_EVENT_MSGBOX_TITLE, this.area);
        string body = localization.GetWithArgs(eLocalizationId.EVENT_EVENT_MSGBOX_BODY, this.area);
        UIMessageBox.OnOKHandler onOk = delegate { GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true); };
        UIMessageBox.Open(title, body, false, onOk);
    }

    /// <summary>
    /// Order matters: the padlock hides and the camera shakes first, the unlock object hides at the
    /// end of its clip, the hero plays its animation twice, and only then does the button travel to
    /// the lunch box.
    /// </summary>
    IEnumerator PlayCollectAnim(Single iceDisappearTime, Single delay) {
        yield return new WaitForSeconds(iceDisappearTime);

        this.padLock.gameObject.SetActive(false);
        World.Instance.CameraShake(100f, 1f);
        
        GameObject vfx = ObjectPool.Instance.SpawnObject(
            this.unlockVFX, 
            this.character.transform.position + Vector3.forward * 16f, this.transform);
        vfx.SetActive(true);

        ParticleSystem[] ps = vfx.GetComponentsInChildren<ParticleSystem>(true);
        // Scales particles by two thirds of the hero's x scale: a scale of 3 gives 2, doubling
        // start speed and size, and 1.5 gives 1, leaving them unchanged.
        Single vfxScale = (this.character.transform.localScale.x / 3f) * 2f;
        for (Int32 i = 0; i < ps.Length; i++) {
            ps[i].simulationSpace  = ParticleSystemSimulationSpace.Local;
            ps[i].startSpeed *= vfxScale;
            ps[i].startSize  *= vfxScale;
        }

        vfx.particleSystem.Play();
        // A z scale of 0.01 flattens the effect along the view axis.
        vfx.transform.localScale = new Vector3(1f, 1f, 0.01f);
        
        yield return new WaitForSeconds(delay - iceDisappearTime);

        this.unlockAnimObj.SetActive(false);
        
        // Each pass restarts the clip and waits its full length, so the hero plays the animation
        // exactly twice.
        for (Int32 i = 0; i < 2; i++) {
            this.character.animation.Stop();
            this.character.animation.Play();
            yield return new WaitForSeconds(this.character.animation.clip.length);    
        }

        Vector3 guiPos = World.Instance.avatarManager.mainAvatar.lunchBox.transform.position;
        Spline.Path path = TransformUtils.GetCurvePath(this.transform.position, guiPos);
        AudioUtils.FireCustomEvent("MapSealBreakTail01");
        // Waits for the 1 second quadratic-eased curve from the button to the lunch box before
        // hiding the button and releasing the pooled effect.
        yield return StartCoroutine(TransformUtils.PathTo(this.transform, path, 1f, EasingType.Quadratic, true, true));
        
        this.gameObject.SetActive(false);
        vfx.GetComponent<OnParticleEndDelete>().ManualRelease();
        
        // The arrival effect spawns at the lunch box with doubled start speed and size, and then
        // the HUD's new-character flag is refreshed for this hero.
        vfx = ObjectPool.Instance.SpawnObject(this.enterLunchboxVFX, guiPos);
        vfx.particleSystem.startSpeed *= 2f;
        vfx.particleSystem.startSize *= 2f;
        WorldHud.Instance.PlayLunchboxStretchAnimation(); 
        PlayerState.UpdateNewCharacter(this.character.characterId, true);
        WorldHud.Instance.RefreshLunchBoxNewFlag();
    }
}
