/*
 * Drives one stage node on the area map. Start works out whether the stage is available, picks its
 * face sprite, darkens it, and decides which visuals and click handler apply. The farthest new
 * stage gets the shared reward bubble and a drop-in marker. While its coin reward is uncollected,
 * a click sends ClearStageGoo; on success, coins fly to the HUD, the sprite brightens, the goo
 * clears and, one second later, the stage is revealed and the avatar walks to it. When the avatar
 * arrives, input and the click handler come back and the start-stage panel may open, which first
 * consumes elixir. The reward bubble, the farthest-stage cache and the panel guard are static, so
 * every button shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;
using StageCharacterResource = TelreVo.Game.Shared.StageCharacterResource;

public class UIStageButton : UIMapClickable
{
    /// <summary>
    /// Tint for stages that are unavailable or whose coin reward is uncollected; UnDarkenStage
    /// fades from this colour to white after collection.
    /// </summary>
    private static Color InactiveColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);

    public eEventAreaId eventAreaId;
    /// <summary>
    /// When true, the farthest stage's sprite starts 2000 units above its place and drops back in
    /// OnGooAnimateEnded, and the drop-in marker keeps its shadow.
    /// </summary>
    public bool dropIn = false;
    public Transform sprite = null;
    public Animation spriteAnim = null;

    public UIAlignHorizontal aligner = null;
    public Transform iconFlag = null;
    public Transform[] iconStarStick = null;
    public Transform iconTreasureBox = null;

    public Transform rewardBubbleAnchor = null;
    public Transform rewardBubblePrefab = null;
    /// <summary>
    /// One bubble instance for all buttons, created by the first farthest-stage button to need it
    /// and reparented under that button's anchor.
    /// </summary>
    static Transform rewardBubble = null;

    public Transform dropInAnchor = null;
    public StageButtonDropIn dropInPrefab = null;

    public Transform midBossShiftAnchor = null;
    public Transform friendIconAnchor = null;
    public Transform stageRemainCounterAnchor;
    public bool available { get; private set; }
    public eStageId stageId { get; private set; }
    public bool isBonusStage { get; private set; }
    public bool isTutorialMode { get; set; }

	/// <summary>
	/// Shared guard so only one panel-opening sequence runs across all buttons; it is cleared in
	/// Start, when the start panel pops, or when there is no elixir.
	/// </summary>
	static bool isOpeningPanel = false;

    StageButtonDropIn dropInObj = null;
    Vector3 originalPos;
    /// <summary>
    /// Set by OnClick before coin collection, unless in tutorial mode, and consumed once in
    /// OnAvatarMoveEnded to open the panel after the reveal.
    /// </summary>
    bool startPanelAfterAvatarMoved = false;
    UIAreaMap areaMap;

    /// <summary>
    /// Computed by the first button that runs UpdateVisual and then reused by the rest; OnDestroy
    /// of any button clears the flag so the next map load recomputes it.
    /// </summary>
    static eStageId newFarthestStage;
    static bool newFarthestStageChecked = false;

    public override void Start()
    {	
		UIStageButton.isOpeningPanel = false;
        areaMap = transform.parent.GetComponent<UIAreaMap>();

        base.Start();
        // Keeps OnClick unsubscribed until the stage proves clickable; it is re-added further down
        // only for available or bonus stages.
        evClick -= OnClick;
        available = PlayerHelper.IsEventAreaAvailable(eventAreaId, Player.Instance.UserState.Progression);
        // UpdateFace assigns stageId itself when the sprite is empty, so the lookup below only
        // runs when a face was already set.
        UpdateFace();

        if (stageId == 0)
            stageId = PlayerHelper.GetInnerFromEventArea<eStageId>(eventAreaId, GameData.Instance.ProgressionData);

        // Zero means no stage maps to this event area, so no text, handler or icons are set up.
        if (stageId == 0)
            return;

        var stage = GameData.Instance.StageData.FindStage(stageId);
        isBonusStage = stage != null && stage.Type == eStageTypeId.STY_BONUS;

        var stageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
        // No progression record, unavailable, or reward not yet collected all leave the sprite
        // darkened.
        if (stageDto == null || !available || !stageDto.CollectedCoinReward)
        {
            SpriteRenderer renderer = sprite.renderer as SpriteRenderer;
            if (renderer != null)
                renderer.color = InactiveColor;
        }

        // hide face sprite if unavailable
        if (!available && (sprite.renderer as SpriteRenderer).sprite.name.Contains("Face"))
            sprite.gameObject.SetActive(false);


        // Unavailable regular stages stay still and unclickable; bonus stages continue even when
        // unavailable.
        if (!available && !isBonusStage)
        {
            isAnimate = false;
            return;
        }

        // The label is the enum name minus "SBS_AREA", e.g. SBS_AREA02_NORMAL_STAGE02 shows
        // "02_NORMAL_STAGE02".
        SetText(stageId.ToString().Replace("SBS_AREA", string.Empty));
        evClick += OnClick;

        if (isBonusStage)
        {
            UpdateBonusStageState();
        }
        else
        {
            UpdateVisual();
            UpdateStat();
        }
    }

    /// <summary>
    /// Always passes false, so a bonus stage starts inactive; only SetBonusStageActive(true) shows
    /// it and starts the floating animation.
    /// </summary>
    public void UpdateBonusStageState()
    {
        SetBonusStageActive(false);
    }

    public void SetBonusStageActive(bool is_active)
    {
        SetActive(is_active);

        // as default
        if (is_active && spriteAnim != null)
        {
            spriteAnim.Play("StageFloating");
        }
    }

    /// <summary>
    /// Compares this stage with the cached farthest stage (flag false) and the last unlocked stage
    /// (flag true, computed on every call). Other stages get static goo and a pulsing animation;
    /// the farthest stage gets the reward bubble and an optional lifted sprite.
    /// </summary>
    void UpdateVisual()
    {
        if (!newFarthestStageChecked)
        {
            newFarthestStageChecked = true;
            newFarthestStage = PlayerHelper.GetNewFarthestStage(Player.Instance.UserState.Progression, GameData.Instance.StageData, false);
        }
        var lastUnlockedStage = PlayerHelper.GetNewFarthestStage(Player.Instance.UserState.Progression, GameData.Instance.StageData, true);

        if (newFarthestStage != stageId)
        {
            this.InitGoo(false);
            if (spriteAnim)
            {
                string stageIdString = stageId.ToString();
                if (!stageIdString.Contains("_MIDBOSS"))
                {
                    spriteAnim.Play("StagePulsate");
                }
                else
                {
                    // A mid-boss node that is not the last unlocked stage moves its collider and
                    // sprite to the shift anchor.
                    if (lastUnlockedStage != stageId)
                    {
                        ((BoxCollider2D)collider2D).center = (Vector2)midBossShiftAnchor.localPosition;
                        spriteAnim.transform.parent.position = midBossShiftAnchor.position;
                    }
                    spriteAnim.Play("StagePulsate_midBoss");
                }
            }
        }
        else
        {
            if (rewardBubble == null)
                rewardBubble = (Transform)GameObject.Instantiate(rewardBubblePrefab);

            rewardBubble.parent = rewardBubbleAnchor;
            rewardBubble.gameObject.SetActive(true);
            rewardBubble.animation.Play();

            if (dropIn)
            {
                originalPos = sprite.position;
                Vector3 newPos = originalPos;
                // Moves the sprite out of view; OnGooAnimateEnded slides it back down to local
                // zero.
                newPos.y += 2000f;
                sprite.position = newPos;
                sprite.gameObject.SetActive(true);
            }
        }

        // If the two farthest values differ, the marker goes on the last unlocked stage without
        // sound; otherwise it goes on the farthest stage with sound. dropInObj is later used by
        // OnClick and HandleDropIn.
        if (lastUnlockedStage != newFarthestStage)
        {
            if (stageId == lastUnlockedStage)
                this.dropInObj = CreateDropInObj(false);
        }
        else
        {
            if (stageId == newFarthestStage)
                this.dropInObj = CreateDropInObj();
        }
    }

    /// <summary>
    /// Does nothing if a sprite is already assigned. Otherwise it scans the waves and their
    /// monsters from last to first and takes the face of the first non-boss monster with a positive
    /// radius. The star count selects the setup and counts only once the stage is cleared with its
    /// treasure chest taken; otherwise 0 is used.
    /// </summary>
    void UpdateFace()
    {
        SpriteRenderer sr = sprite.GetComponent<SpriteRenderer>();
        Sprite renderSprite = sr.sprite;
        if (renderSprite != null)
            return;

        stageId = PlayerHelper.GetInnerFromEventArea<eStageId>(eventAreaId, GameData.Instance.ProgressionData);
        StageResource stage = GameData.Instance.StageData.FindStage(stageId);
        ProgressionStageDto stageDto = PlayerHelper.GetStageDto(stage.Id, Player.Instance.UserState.Progression);
        var stars = stageDto != null && stageDto.AllClearCount > 0 && stageDto.TreasureChest ? stageDto.StarStickCount : 0;

        List<StageMonsterWaveResource> waves = stage.GetSetup(stars).MonsterWaves;
        for (var wave = waves.Count - 1; wave >= 0; --wave)
        {
            for (var i = waves[wave].Monsters.Count - 1; i >= 0; --i)
            {
                StageCharacterResource monster = waves[wave].Monsters[i];

                if (monster.IsBoss || monster.Radius <= 0)
                    continue;

                CharacterData charData = GameData.Instance.CharacterData;
                int faceIndex = GameData.Instance.SkillData.GetFaceIndex(charData.GetProperties(monster.Id).skillId, monster.SkillLevel);
                string path = "Characters/{0}/Images/Face_{1}.png";
                string faceAssetPath = string.Format(path, monster.Id, faceIndex);
                renderSprite = ResourcesManager.Load<Sprite>(faceAssetPath);
                sr.sprite = renderSprite;

                return;
            }
        }
    }

    /// <summary>
    /// Creates a marker under dropInAnchor at local zero and starts its looping tap effect, with or
    /// without sound.
    /// </summary>
    public StageButtonDropIn CreateDropInObj(bool useSfx = true)
    {
        StageButtonDropIn dropInObj = (StageButtonDropIn)GameObject.Instantiate(dropInPrefab);
        dropInObj.transform.parent = dropInAnchor;
        dropInObj.transform.localPosition = Vector3.zero;

        if (!dropIn)
            dropInObj.shadow.gameObject.SetActive(false);

        dropInObj.PlayTapLoopFx(useSfx);
        return dropInObj;
    }

    /// <summary>
    /// Resetting the static flag makes the next loaded map recompute newFarthestStage.
    /// </summary>
    void OnDestroy()
    {
        newFarthestStageChecked = false;
    }

    public void InitGoo(bool animate)
    {
        GooManager.Instance.GetArea(areaMap.areaId).InitGoo(this, animate);
    }

    /// <summary>
    /// Without GameData it falls back to the stored stageId; otherwise it recomputes the id from
    /// eventAreaId.
    /// </summary>
    public override string GetNodeId()
    {
        if (GameData.Instance == null)
            return this.stageId.ToString();

        return PlayerHelper.GetInnerFromEventArea<eStageId>(eventAreaId, GameData.Instance.ProgressionData).ToString();
    }

    /// <summary>
    /// No record or zero attempts hides every icon. Otherwise only the earned icons are added to
    /// the aligner and centred; the loops expect exactly three star-stick icons.
    /// </summary>
    void UpdateStat()
    {
        ProgressionStageDto stageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
        if (stageDto == null || stageDto.Attempts == 0)
        {
            iconFlag.gameObject.SetActive(false);
            iconTreasureBox.gameObject.SetActive(false);
            for (int i = 0; i < 3; ++i)
                iconStarStick[i].gameObject.SetActive(false);
        }
        else
        {
            ex3DSprite sprite = iconFlag.GetComponent<ex3DSprite>();
            if (sprite != null)
            {
                sprite.customSize = false;
                iconFlag.localScale = Vector2.one * 2.5f;
            }

            int totalCollected = 0;
            AddToAligner(iconTreasureBox.gameObject, stageDto.TreasureChest, ref totalCollected);
            AddToAligner(iconFlag.gameObject, stageDto.AllMonsterDefeated, ref totalCollected);

            // Star i shows when i is below StarStickCount, e.g. a count of 2 shows the first two.
            for (int i = 0; i < 3; ++i)
                AddToAligner(iconStarStick[i].gameObject, i < stageDto.StarStickCount, ref totalCollected);

            aligner.transform.SetLossyScale(Vector3.one);
            aligner.ArrangeToCenter();

            // With at most one icon earned and the flag visible, the flag is placed at x = 25,
            // overriding the centring.
            if (totalCollected <= 1 && iconFlag.gameObject.activeSelf)
            {
                iconFlag.transform.localPosition = new Vector3(25f, 0f);
            }
        }
    }

    /// <summary>
    /// Counts and aligns only shown icons, but sets the active state of every icon.
    /// </summary>
    void AddToAligner(GameObject go, bool add, ref int totalCollected)
    {
        if (add)
        {
            aligner.Add(go);
            totalCollected++;
        }
        go.SetActive(add);
    }

    /// <summary>
    /// An uncollected coin reward takes precedence over opening the panel; the
    /// SBS_AREA02_NORMAL_STAGE02 stage skips the tapped effect. In tutorial mode no panel opens
    /// from either path.
    /// </summary>
    public void OnClick(UIButton src)
    {
        if (!isBonusStage)
        {
            ProgressionStageDto stageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
            if (stageDto != null && !stageDto.CollectedCoinReward)
            {
                if (stageId != eStageId.SBS_AREA02_NORMAL_STAGE02)
                    dropInObj.PlayTappedFx(false);

                this.startPanelAfterAvatarMoved = !this.isTutorialMode;
                CollectCoinReward();
                return;
            }
        }

        if (isTutorialMode)
            return;

        OpenPanel();
    }

    public void OpenPanel()
    {
        // Disabling the button as well as setting the static guard blocks repeat clicks until the
        // panel pops or the no-elixir branch clears both.
        if (isOpeningPanel)		{
			return;
		}
		
		isOpeningPanel = true;
		
        isEnabled = false;
        StartCoroutine(CoOpenPanel());
    }

	/// <summary>
	/// totalElixir is read before consumption, so the check below uses the amount before this play
	/// was paid. With the HUD elixir group visible, consumption is animated with input off;
	/// otherwise it is consumed directly.
	/// </summary>
	IEnumerator CoOpenPanel() {
		int totalElixir = PlayerHelper.GetTotalElixir(Player.Instance.UserState.Dto);

		if (WorldHud.Instance.elixirGroup.gameObject.activeSelf) {
			InputManager.Instance.Enabled = false;
			yield return StartCoroutine(WorldHud.Instance.elixirGroup.ConsumeElixir(sprite.position));
		} else {
			Player.Instance.UserState.ConsumeElixir();
		}
        
		InputManager.Instance.Enabled = true;
		
		if (totalElixir > 0) {
		    GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_START_STAGE, eGUI_Control.GUI_NORMAL, (UIPanel p) =>
		    {
		        var panel = p as UIStartStage;
		        if (panel != null)
		        {
		            // The stage id is recomputed from eventAreaId rather than taken from the
		            // field.
		            panel.stageId = PlayerHelper.GetInnerFromEventArea<eStageId>(eventAreaId, GameData.Instance.ProgressionData);
		            UIPanel.PanelEventHandler OnStageDropIn = () =>
		            {
						isOpeningPanel = false;
		                isEnabled = true;
		            };
		            panel.evOnPopped += OnStageDropIn;
		        }
		    });
		} else {
			isOpeningPanel = false;
			isEnabled = true;
			StartStageOpen sequence = (StartStageOpen)SequenceManager.Instance.CurrentSequence;
			if (sequence != null) {
				sequence.VerifyGUIOpen = false;
			}
		}
	}
	
    /// <summary>
    /// Unsubscribing blocks repeat clicks while the request is pending. A failure status shows it
    /// in a message box, and a null result does nothing more; both resubscribe.
    /// </summary>
    void CollectCoinReward()
    {
        evClick -= OnClick;
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT);
        Connection.Instance.Server.ClearStageGoo(stageId, delegate(Response response)
        {
            ClearStageGooResponseDto result = response.Object as ClearStageGooResponseDto;
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL);
            if (result != null && result.Status == OperationStatus.Success)
            {
                int coins = GameData.Instance.StageData.FindStage(stageId).UnlockCoinReward;
                ProgressionStageDto stageDto = PlayerHelper.GetStageDto(stageId, Player.Instance.UserState.Progression);
                if (stageDto != null)
                    stageDto.CollectedCoinReward = true;

                // Converts the button position from world-camera space to screen space and then
                // into the HUD camera's world space, so coins spawn over the button.
                Vector3 worldPos = World.Instance.worldCamera.WorldToScreenPoint(transform.position);
                Vector3 camPos = WorldHud.Instance.camera2d.ScreenToWorldPoint(worldPos);
                camPos.z = UIDepthDefinition.StageElements;
                for (int i = 0; i < coins; i++)
                {
                    float randDelay = 0.5f;
                    WorldElement coin = World.Instance.AddWorldElement(Resources.Load("UI/World/FlyingCoin") as GameObject, camPos);
                    // Spreads coins to alternating sides at growing distances. With coins = 4: i =
                    // 1 gives 125, i = 2 gives -250 and i = 3 gives 375, each plus an integer
                    // jitter from -50 to 49.
                    float randX = i * (((i % 2) - 0.5f) * 2f / coins) * 500f + UnityEngine.Random.Range(-50, 50);
                    float randY = UnityEngine.Random.Range(666, 1666);
                    Vector3 target = (WorldHud.Instance.textCoin).transform.position + Vector3.forward * 50f;

                    coin.Play(Vector3.up * randY + Vector3.right * randX, target, UnityEngine.Random.Range(0.5f, 0.666f), randDelay, () =>
                    {
                        AudioUtils.FireCustomEvent("GachaInstallmentKaching");
                        WorldHud.Refresh();
                    });
                }

				AudioUtils.FireCustomEvent("CoinGet");
                InventoryHelper.AddHandleFreeVsPaid(result.Player.Id,
                                                    Player.Instance.UserState.Dto.Inventory,
                                                    eItemTypeId.Coin,
                                                    coins, "ClearStageGoo");

                // Input stays off through the goo, reveal and avatar walk; OnAvatarMoveEnded turns
                // it back on.
                InputManager.Instance.Enabled = false;

                rewardBubble.animation.Stop();
                rewardBubble.gameObject.SetActive(false);
                areaMap.stageRemainCounter.Refresh();
                StartCoroutine(UnDarkenStage());
                // After one second the reveal step runs, possibly with the drop-in.
                Invoke("OnGooAnimateEnded", 1f);
                InitGoo(true);
            }
            else if (result != null)
            {
                GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, delegate(UIPanel panel)
                {
                    UIMessageBox msgBox = panel as UIMessageBox;
                    msgBox.btnCancel.SetActive(false);
                    msgBox.btnClose.SetActive(false);
                    msgBox.text.SetText(result.Status.ToString(), UITextIcon.eHintBubble.WHITE_BUBBLE);
                });
                evClick += OnClick;
            }
            else
            {
                evClick += OnClick;
            }
        });
    }

    /// <summary>
    /// With dropIn, the sprite slides from 2000 up to zero in 0.3 s while its first child slides in
    /// from 2000 below and fades. HandleDropIn fires once that 0.3 s is over.
    /// </summary>
    void OnGooAnimateEnded()
    {
        if (dropIn)
        {
            Transform spriteCopy = sprite.GetChild(0);
            spriteAnim.Stop();
            StartCoroutine(TransformUtils.LocalMoveTo(sprite, Vector3.up * 2000f, Vector3.zero, 0.3f));
            StartCoroutine(TransformUtils.LocalMoveTo(spriteCopy, spriteCopy.localPosition - Vector3.up * 2000f, spriteCopy.localPosition, 0.3f));
            StartCoroutine(GuiHelper.Fade(spriteCopy.gameObject, 0.3f, true));
            Invoke("HandleDropIn", 0.3f);
        }
        else
        {
            OnStageRevealed();
        }
    }

    void HandleDropIn()
    {
        dropInObj.PlayDropInFx();

        // Shakes the camera, makes the avatar jump and plays sounds as the stage lands; event area
        // SBS_AREA04_NEW_STAGE01 adds an extra sound.
        World.Instance.CameraShake(100f, 1f);
        World.Instance.avatarManager.mainAvatar.Jump();
        AudioUtils.FireCustomEvent("EnemySpawn01");

        switch (eventAreaId)
        {
            case eEventAreaId.SBS_AREA04_NEW_STAGE01:
                AudioUtils.FireCustomEvent("SplatImpact");
                break;
        }

        MakeAreaStagesJump();
        OnStageRevealed();
    }

    void OnStageRevealed()
    {
        MoveAvatar();

        if (spriteAnim)
        {
            string stageIdString = stageId.ToString();
            if (!stageIdString.Contains("_MIDBOSS"))
            {
                spriteAnim.Play("StagePulsate");
            }
            else
            {
                spriteAnim.Play("StagePulsate_midBoss");
            }
        }
    }

    /// <summary>
    /// Fades over 0.5 s from the inactive colour to white; the last assignment makes the end colour
    /// exact despite frame timing.
    /// </summary>
    IEnumerator UnDarkenStage()
    {
        float time = 0.0f;
        float duration = 0.5f;
        Color startColor = UIStageButton.InactiveColor;
        Color endColor = Color.white;

        SpriteRenderer sr = sprite.renderer as SpriteRenderer;
        if (sr == null)
            yield break;

        while (time < duration)
        {
            sr.color = Color.Lerp(startColor, endColor, time / duration);

            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        sr.color = endColor;
    }

    void MoveAvatar()
    {
        UIAvatarMain avatar = World.Instance.avatarManager.mainAvatar;
        UIAreaMap parentMap = transform.parent.GetComponent<UIAreaMap>();
        eEventAreaId fromArea = PlayerHelper.GetEventAreaFromInner(stageId, GameData.Instance.ProgressionData);

        // Removing the handler before adding it keeps at most one subscription from this button.
        avatar.MoveEndedEvent -= OnAvatarMoveEnded;
        avatar.MoveEndedEvent += OnAvatarMoveEnded;

        Vector3 cameraPosition = World.Instance.worldCamera.transform.position;
        // Starts from the current camera position, which GetNodePosition replaces with the node
        // position when it finds one.
        World.Instance.GetNodePosition(stageId.ToString(), ref cameraPosition);

        InputManager.Instance.Enabled = false;
        avatar.CameraFocusPosition = cameraPosition;
        // Walks from the node before this stage to the stage's own event area, with input off
        // until the walk ends.
        avatar.MoveTo(parentMap, parentMap.GetNodeEventAreaIdPriorToStage(fromArea), fromArea);
    }

    void OnAvatarMoveEnded(UIAvatarMain avatar)
    {
        avatar.MoveEndedEvent -= OnAvatarMoveEnded;
        evClick += OnClick;
        InputManager.Instance.Enabled = true;

        if (startPanelAfterAvatarMoved)
        {
            startPanelAfterAvatarMoved = false;
            OpenPanel();
        }
    }

    /// <summary>
    /// Every available node in the area plays the jump, and pulsing resumes after the length of the
    /// first node's current clip.
    /// </summary>
    void MakeAreaStagesJump()
    {
        for (int i = 0; i < areaMap.stageNodes.Length; ++i)
        {
            if (areaMap.stageNodes[i].available)
                areaMap.stageNodes[i].spriteAnim.Play("StageBuildingJump");
        }
        Invoke("MakeAreaStagesPulsate", areaMap.stageNodes[0].spriteAnim.clip.length);
    }

    void MakeAreaStagesPulsate()
    {
        for (int i = 0; i < areaMap.stageNodes.Length; ++i)
        {
            if (areaMap.stageNodes[i].available)
                areaMap.stageNodes[i].spriteAnim.Play("StagePulsate");
        }
    }
}
