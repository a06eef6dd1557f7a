/*
 * Shows the rewards claimed from an inbox message and animates them flying from the panel into the
 * world HUD. Initialize stores the message, gift strings and icons, and must run before the panel
 * is pushed. OnPreShow parses up to two gift strings into icons, amounts and types. OnShow
 * launches the flying animations, either all at once or, when a skill gift is present, one at a
 * time chained through WaitTime and PlayFlyReward. The OK or Facebook-login controls appear after
 * the last reward starts, or at once when nothing animates. Closing restores the HUD groups moved
 * during the animation and may open the gacha screen for ticket rewards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;

public class UIConfirmInboxReward : UIPanel
{
    public UIButton btnOk;
    public ex3DSprite icon_middle;
    public ex3DSprite icon_left;
    public ex3DSprite icon_right;
    public UICharacterIcon characterIcon;
    public exTextureInfo icon_coin;
    public exTextureInfo icon_diamond;
    public exTextureInfo icon_elixir;
    public UITextMeshShadow textAmount_middle;
    public UITextMeshShadow textAmount_left;
    public UITextMeshShadow textAmount_right;
    public UITextMeshShadow textTitle;
    public UITextIcon textDescription;
    public UIFacebookLogin facebookLogin;

    private List<string> itemList;
    private MessageDto Message;
    /// <summary>
    /// Parallel arrays indexed by gift position, sized in Initialize to the gift count and filled
    /// by getdisplayDetails; a slot stays null or default when its gift is not displayed.
    /// </summary>
    private ex3DSprite[] iconObjectArray;
    private TelreVo.Game.Shared.eItemTypeId[] itemTypeArray;
    private int[] itemAmountArray;
    private bool isAnimationPlayed = false;
    private List<exTextureInfo> iconList;
    private TelreVo.Game.Shared.eCharacterId charId;
    private DateTime[] worldInviteDatetime;
    private InboxClaimItemResponseDto response;
    private bool isFacebookInit;
    private string descriptionString;
    /// <summary>
    /// HUD group depths captured in Initialize, so RefreshHudBar can put the groups back after
    /// StartFlyingReward pulls them forward to -999.
    /// </summary>
    private float hudElixirPosZ, hudCoinPosZ, hudDiamondPosZ;
    private bool isShowFBLogin;
    /// <summary>
    /// Set once a spell-style reward animates; while it is set, each OnEnable replays the
    /// DiamondPurchase audio event. OnPopped clears it.
    /// </summary>
    private bool diamondStingerOnRefocus = false;
    /// <summary>
    /// Marks that the final reward has been started, so the next completion shows the buttons
    /// through activateButton.
    /// </summary>
    private bool isEnd = false;
    /// <summary>
    /// True when any displayed gift is a Skill; this switches OnShow from launching every reward at
    /// once to playing them one by one.
    /// </summary>
    private bool isNeedTempClosePanel = false;

    #region Getter & Setter
    /// <summary>
    /// In sequential mode, this is both the index of the next reward to play and the count already
    /// finished; WaitTime increments it.
    /// </summary>
    public int totalAnimateDone
    {
        get;
        set;
    }
    #endregion


    /// <summary>
    /// Must run before the panel is pushed and shown, because OnPushed, OnPreShow and OnShow read
    /// the arrays and message stored here. The buttons start hidden and are revealed by
    /// activateButton. Promo gifts and character messages are flagged as already animated, so
    /// OnShow skips the flying animation for them.
    /// </summary>
    public void Initialize(MessageDto messageDto, List<string> itemGiftList, List<exTextureInfo> iconList, DateTime[] worldInviteDatetime, InboxClaimItemResponseDto response, bool isAskLogin)
    {
        totalAnimateDone = 0;
        this.Message = messageDto;
        this.itemList = itemGiftList;
        this.iconList = iconList;
        isShowFBLogin = isAskLogin;

        iconObjectArray = new ex3DSprite[itemGiftList.Count];
        itemTypeArray = new TelreVo.Game.Shared.eItemTypeId[itemGiftList.Count];
        itemAmountArray = new int[itemGiftList.Count];
        btnOk.SetActive(false);
        btnClose.SetActive(false);
        facebookLogin.SetActive(false);
        this.worldInviteDatetime = worldInviteDatetime;
        this.response = response;
        isFacebookInit = false;
        isNeedTempClosePanel = false;

        WorldHud hud = WorldHud.Instance;

        // Records the current depths before any animation moves these groups.
        hudElixirPosZ = hud.elixirGroup.transform.localPosition.z;
        hudCoinPosZ = hud.coinGroup.transform.localPosition.z;
        hudDiamondPosZ = hud.diamondGroup.transform.localPosition.z;

        if (Message.MessageType == TelreVo.Game.Shared.eInboxMessageType.GIFT_PROMO_ITEM)
        {
            isAnimationPlayed = true;
            descriptionString = GameData.Instance.Localization.Get(eLocalizationId.LOC_INBOX_GIFT_DESC_LOGIN);
        }
        else
        {
            isAnimationPlayed = Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Character;
            descriptionString = GameData.Instance.Localization.Get(eLocalizationId.LOC_INBOX_GIFT_DESC);
        }
    }

    public override void OnPushed()
    {
        base.OnPushed();

        // Drops the base close handler, so the close button runs only the handler chosen below.
        btnClose.RemoveEventHandler(_OnBtnCloseClick);

        // With at least two invite timestamps, both buttons open the world ranking invite panel
        // instead of closing; OnPopped unsubscribes the same pair.
        if (worldInviteDatetime.Length < 2)
        {
            btnClose.AddUniqueEventHandler(OnBtnCloseClick);
            btnOk.AddUniqueEventHandler(OnBtnOkClick);
        }
        else
        {
            btnClose.AddUniqueEventHandler(OnOpenWorldRankingInboxInvite);
            btnOk.AddUniqueEventHandler(OnOpenWorldRankingInboxInvite);
        }
    }

    public override void OnPopped()
    {
        base.OnPopped();

        if (worldInviteDatetime.Length < 2)
        {
            btnClose.evClick -= OnBtnCloseClick;
            btnOk.evClick -= OnBtnOkClick;
        }
        else
        {
            btnClose.evClick -= OnOpenWorldRankingInboxInvite;
            btnOk.evClick -= OnOpenWorldRankingInboxInvite;
        }

        facebookLogin.OnRemove();
        // Clearing this keeps a later OnEnable silent.
        diamondStingerOnRefocus = false;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();

        if (Message.ItemType != TelreVo.Game.Shared.eItemTypeId.Character)
        {
            // Only the first two gift strings are shown; with more, the extra array slots stay
            // empty and OnShow skips them.
            if (itemList.Count > 1)
            {
                // Two or more gifts use the left and right slots; a single gift uses the middle
                // slot.
                iconObjectArray[0] = getdisplayDetails(itemList[0], icon_left, textAmount_left, 0);
                iconObjectArray[1] = getdisplayDetails(itemList[1], icon_right, textAmount_right, 1);

            }
            else if (itemList.Count > 0)
            {
                iconObjectArray[0] = getdisplayDetails(itemList[0], icon_middle, textAmount_middle, 0);
            }
        }
        else
        {
            characterIcon.gameObject.SetActive(true);
        }
        textTitle.SetText(eLocalizationId.LOC_WORLD_INBOX_TITLE, 500);
        textDescription.SetText(descriptionString, 850, UITextIcon.eHintBubble.WHITE_BUBBLE);
        // When no flying animation will run, the buttons are shown right away; otherwise
        // activateButton waits until the last reward is under way.
        if (Message.MessageType == TelreVo.Game.Shared.eInboxMessageType.GIFT_PROMO_ITEM || Message.ItemType == TelreVo.Game.Shared.eItemTypeId.Character || itemList.Count == 0)
            activateButton();
    }

    public override void OnShow()
    {
        if (!isAnimationPlayed)
        {
            if (!isNeedTempClosePanel)
            {
                totalAnimateDone = iconObjectArray.Length;
                isEnd = false;
                for (int i = 0; i < iconObjectArray.Length; i++)
                {
                    // isEnd is raised before launching the final slot, so that slot's spell path
                    // or the later WaitTime callbacks call activateButton. With two gifts, isEnd
                    // becomes true at i = 1.
                    if (i >= iconObjectArray.Length - 1)
                        isEnd = true;
                    if (iconObjectArray[i] != null)
                        StartFlyingReward(itemTypeArray[i], iconObjectArray[i], itemAmountArray[i]);
                }
                this.isAnimationPlayed = true;
            }
            else
                PlayFlyReward();
           
        }
    }

    /// <summary>
    /// Plays the single reward at index totalAnimateDone; WaitTime increments the index and calls
    /// back here, chaining the rewards. With two gifts, index 0 plays first, then index 1 plays
    /// with isEnd set, then index 2 marks the animation as played.
    /// </summary>
    public void PlayFlyReward()
    {
        if (isNeedTempClosePanel)
        {
            if (totalAnimateDone >= iconObjectArray.Length - 1)
                isEnd = true;
            if (totalAnimateDone < iconObjectArray.Length)
            {
                int i = totalAnimateDone;
                StartFlyingReward(itemTypeArray[i], iconObjectArray[i], itemAmountArray[i]);
            }
            else
            {
                this.isAnimationPlayed = true;
            }
        }
    }

	private void OnEnable()
    {
        // Re-enabling the object after a spell reward fires the audio event again.
        if (diamondStingerOnRefocus)
        {
            AudioUtils.FireCustomEvent("DiamondPurchase");
        }
    }

    public void Update()
    {
        // Polls the Facebook SDK login state every frame; once the player logs in while the login
        // widget is showing, the widget and close button give way to the OK button.
        if (FB.IsLoggedIn &&
            this.facebookLogin.activeSelf())
        {
            this.facebookLogin.SetActive(false);
            this.btnClose.SetActive(false);
            this.btnOk.SetActive(true);
        }
    }

    /// <summary>
    /// Each gift string has the form amount;itemTypeName. items[0] is read as an int and items[1]
    /// is parsed as an eItemTypeId name; both throw on malformed input. For example, "500;Coin"
    /// gives the coin texture at scale 3, the label "x 500", and amount 500 with type Coin stored
    /// at idx. Returns the passed icon so the caller can record it as the animation source.
    /// </summary>
    private ex3DSprite getdisplayDetails(string itemString, ex3DSprite icon, UITextMeshShadow textAmount, int idx)
    {
        string[] items = itemString.Split(';');

        TelreVo.Game.Shared.eItemTypeId itemtype = (TelreVo.Game.Shared.eItemTypeId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eItemTypeId), items[1]);
       
        Vector3 iconScale = Vector3.one;

        exTextureInfo texInfo;
        switch (itemtype)
        {
            case TelreVo.Game.Shared.eItemTypeId.Coin:
            case TelreVo.Game.Shared.eItemTypeId.CoinFree:
                texInfo = this.icon_coin;
                iconScale = new Vector3(3, 3);
                break;

            case TelreVo.Game.Shared.eItemTypeId.Diamond:
            case TelreVo.Game.Shared.eItemTypeId.DiamondFree:
                texInfo = this.icon_diamond;
                iconScale = new Vector3(3, 3);
                break;

            case TelreVo.Game.Shared.eItemTypeId.Elixir:
            case TelreVo.Game.Shared.eItemTypeId.ElixirFree:
                texInfo = this.icon_elixir;
                iconScale = new Vector3(2, 2);
                break;
            case TelreVo.Game.Shared.eItemTypeId.Skill:
                // Skill and ticket icons come from iconList at the gift's own index, so iconList
                // must cover every gift shown.
                texInfo = iconList[idx];
                iconScale = new Vector3(2, 2);
                // Any skill gift switches OnShow to sequential playback.
                isNeedTempClosePanel = true;
                break;
			case TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket:
			case TelreVo.Game.Shared.eItemTypeId.MonsterGachaTicket:
                texInfo = iconList[idx];
                iconScale = new Vector3(2, 2);
                break;
            default:
                texInfo = iconList[idx];
                if (itemtype == TelreVo.Game.Shared.eItemTypeId.Skill)
                    isNeedTempClosePanel = true;
                break;

        }

        icon.textureInfo = texInfo;
        icon.transform.localScale = iconScale;

        icon.gameObject.SetActive(true);

        int amount = System.Convert.ToInt32(items[0]);

        textAmount.gameObject.SetActive(true);
        textAmount.SetText("x " + amount.ToString());

        itemAmountArray[idx] = amount;
        itemTypeArray[idx] = itemtype;
        return icon;
    }

    private void activateButton()
    {
        // Shows OK unless a Facebook login was requested and the player is not yet logged in. In
        // that case the login widget and the close button appear instead; the widget is
        // initialized only the first time, and Update swaps to OK once login succeeds.
        if (isShowFBLogin == false || FB.IsLoggedIn)
        {
            btnOk.SetActive(true);
        }
        else
        {
            facebookLogin.SetActive(true);
            if (!this.isFacebookInit)
            {
                this.isFacebookInit = true;
                this.facebookLogin.Initialize(true, false);
            }
            this.btnClose.SetActive(true);
        }
    }

    /// <summary>
    /// Chooses the prefab, sound, HUD target and counter by item type, then runs either the HUD
    /// flying animation or the spell animation. Any type not matched by the first three branches
    /// takes the ticket branch.
    /// </summary>
    private void StartFlyingReward(TelreVo.Game.Shared.eItemTypeId itemType, ex3DSprite iconObject, int amount)
    {
        string flyingRewardResourcePath = string.Empty;
        string audio = string.Empty;

        Transform targetTransform = iconObject.transform;

        exTextureInfo elementVisual = null;
        bool isSpell = false;
        int randomAmount = 1;
        int finalAmount = 0;
        int startAmount = 0;
        UIGraphicNumber textNumber = null;
        bool isRefreshWorld = false;
        bool isRefreshElixir = false;

        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;

        if (itemType == TelreVo.Game.Shared.eItemTypeId.Skill ||
            itemType == TelreVo.Game.Shared.eItemTypeId.Character ||
            itemType == TelreVo.Game.Shared.eItemTypeId.Skill)
        {
            flyingRewardResourcePath = "UI/World/FlyingSpell";
            audio = "CoinGet";
            elementVisual = iconObject.textureInfo;
            isSpell = true;
        }
        else if (itemType == TelreVo.Game.Shared.eItemTypeId.Coin ||
            itemType == TelreVo.Game.Shared.eItemTypeId.CoinFree)
        {
            flyingRewardResourcePath = "UI/World/FlyingCoin";
            audio = "GachaInstallmentKaching";
            targetTransform = WorldHud.Instance.coinGroup.transform;
            // The inventory already includes the reward, so startAmount is the pre-reward total
            // and finalAmount the current one. With 1200 coins held and amount 200, start is 1000
            // and the counter animates to 1200.
            startAmount = (inventory.FreeCoin + inventory.Coin) - amount;
            textNumber = WorldHud.Instance.textCoin;
            randomAmount = 5;

        }
        else if (itemType == TelreVo.Game.Shared.eItemTypeId.Diamond ||
             itemType == TelreVo.Game.Shared.eItemTypeId.DiamondFree)
        {
            flyingRewardResourcePath = "UI/World/FlyingDiamond";
            audio = "GachaInstallmentWink";
            targetTransform = WorldHud.Instance.diamondGroup.transform;
            startAmount = (inventory.FreeDiamond + inventory.Diamond) - amount;
            textNumber = WorldHud.Instance.textDiamond;
            randomAmount = 1;
            elementVisual = this.icon_diamond;
        }
        else if (itemType == TelreVo.Game.Shared.eItemTypeId.Elixir ||
            itemType == TelreVo.Game.Shared.eItemTypeId.ElixirFree)
        {
            flyingRewardResourcePath = "UI/World/FlyingElixir";
            audio = "GachaInstallmentWink";
            targetTransform = WorldHud.Instance.elixirGroup.transform;
            startAmount = (inventory.FreeElixir + inventory.Elixir) - amount;
            randomAmount = 1;
            isRefreshElixir = true;
        }
        else
        {
            flyingRewardResourcePath = (itemType == TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket ? "UI/World/FlyingTicketHero" : "UI/World/FlyingTicketMonster");
            audio = "TreasureBoxResult00";
            targetTransform = WorldHud.Instance.btnGacha.transform;
            randomAmount = 1;
            isRefreshWorld = true;
        }

        finalAmount = startAmount + amount;
        var MAX_SPAWN_PER_COIN = 25;
        var totalSpawnExplode = 1;
        // Spawns one sprite per unit, times five for coins, capped at 25: 3 coins give 15, 10
        // coins give 25, and 7 diamonds give 7.
        totalSpawnExplode = amount * randomAmount;
        if (totalSpawnExplode > MAX_SPAWN_PER_COIN) totalSpawnExplode = MAX_SPAWN_PER_COIN;

        GameObject flyingReward = Resources.Load(flyingRewardResourcePath) as GameObject;


        if (!isSpell)
        {
            // Pulls the target HUD element to z = -999, in front of the panel, and disables its
            // collider so it cannot be tapped mid-animation. WaitTime and RefreshHudBar undo this.
            targetTransform.transform.localPosition = new Vector3(targetTransform.transform.localPosition.x, targetTransform.transform.localPosition.y, -999);
            targetTransform.gameObject.collider2D.enabled = false;
            if (itemType != TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket &&
                itemType != TelreVo.Game.Shared.eItemTypeId.MonsterGachaTicket)
                AudioUtils.FireCustomEvent("DiamondPurchase");
            AnimateFlyingReward(iconObject.transform.position, targetTransform,
                flyingReward, audio, totalSpawnExplode, finalAmount, textNumber,
                elementVisual, isRefreshWorld, isRefreshElixir);
        }
        else
        {
            eSkillId skillId = eSkillId.NULL;

            if (itemType == TelreVo.Game.Shared.eItemTypeId.Skill)
            {
                // The skill id comes from the first message parameter of the form eSkillId;NAME;
                // if none is found it stays NULL.
                for (int i = 0; i < Message.MessageParams.Count; ++i)
                {
                    if (Message.MessageParams[i].StartsWith("eSkillId"))
                    {
                        string[] skillData = Message.MessageParams[i].Split(';');
                        skillId = (TelreVo.Game.Shared.eSkillId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eSkillId), skillData[1]);
                        break;
                    }
                }
            }

            // The lunchbox skill and unidentified skills fly to the lunchbox through World; other
            // skills use SetupSpellItem.
            if (skillId == eSkillId.MELEE_LUNCHBOX_RELOAD_TIME_DOWN_1 || skillId == eSkillId.NULL)
            {
                World.Instance.AnimateFlyingToLunchbox(this, iconObject.gameObject, flyingReward, elementVisual, totalSpawnExplode);
            }
            else
            {
                StartCoroutine(SetupSpellItem(totalSpawnExplode, iconObject.gameObject, flyingReward, elementVisual));
            }

            // The spell path has no WaitTime, so the buttons are shown here when this is the final
            // reward.
            if (isEnd) activateButton();

            diamondStingerOnRefocus = true;

        }
    }

    /// <summary>
    /// Spawns numCoins elements above the icon with random upward velocities. dt grows by three
    /// frame times per element, so later elements start further along their launch direction. Each
    /// element refreshes the HUD when its Play finishes. After waiting to the end of the frame, the
    /// array and this panel are handed to World.animateFlyingSpell.
    /// </summary>
    private IEnumerator SetupSpellItem(int numCoins, GameObject iconObject, GameObject flyingCoin, exTextureInfo elementVisual)
    {
        WorldElement[] elementArray = new WorldElement[numCoins];
        World world = World.Instance;
        float dt = 0;
        for (int i = 0; i < numCoins; i++)
        {
            float randomX = UnityEngine.Random.Range(-50, 50);
            float velocityY = UnityEngine.Random.Range(666, 1666);
            Vector3 velocity = Vector3.up * velocityY + Vector3.right * randomX;
            dt += Time.deltaTime * 3f;
            Vector3 position = iconObject.transform.position + velocity * dt;

            elementArray[i] = world.AddWorldElement(flyingCoin, position, elementVisual);
            GameUtils.ChangeLayer(elementArray[i].gameObject, "Gui");

            elementArray[i].Play(Vector3.up * velocityY + Vector3.right * randomX, position, UnityEngine.Random.Range(0.5f, 0.6f), 0.2f, () =>
            {
                WorldHud.Refresh();
            });

        }
        yield return new WaitForEndOfFrame();

        World.Instance.animateFlyingSpell(elementArray, this);
    }

    /// <summary>
    /// Started by the first landing sprite of a HUD reward. After the delay it sets the target to z
    /// = -1 and re-enables its collider, and shows the buttons if the last reward has started. It
    /// then advances totalAnimateDone and calls PlayFlyReward to start the next reward in
    /// sequential mode.
    /// </summary>
    private IEnumerator WaitTime(Transform target, float duration = 1f)
    {
        yield return new WaitForSeconds(duration);

        Vector3 targetPos = target.localPosition;
        targetPos.z = -1f;
        target.localPosition = targetPos;
        target.gameObject.collider2D.enabled = true;

        if(isEnd) activateButton();

        totalAnimateDone++;
        PlayFlyReward();
    }

    private void AnimateFlyingReward(Vector3 position, Transform targetTransform, GameObject flyingReward,
        string audio, int totalSpawnExplode, int finalAmount, UIGraphicNumber textNumber, exTextureInfo elementVisual,
        bool isRefreshWorld, bool isRefreshElixir)
    {
        // Forces the sprites in front of the panel, at the same depth the target was pulled to.
        position.z = -999f;

        for (int i = 0; i < totalSpawnExplode; i++)
        {
            bool isFirstItem = (i == 0);

            WorldElement coin = World.Instance.AddWorldElement(flyingReward, position, elementVisual);
            GameUtils.ChangeLayer(coin.gameObject, "Gui");

            // Fans the sprites out on alternating sides with a growing spread, plus up to ±50
            // jitter. For 5 sprites, i = 1 to 4 give about 100, -200, 300 and -400 before jitter.
            float randomX = (i * ((i % 2) - 0.5f) * 2 / (float)totalSpawnExplode) * 500f + UnityEngine.Random.Range(-50, 50);
            float velocityY = UnityEngine.Random.Range(666, 1666);

            coin.Play(Vector3.up * velocityY + Vector3.right * randomX, targetTransform.position, UnityEngine.Random.Range(0.5f, 0.6f), 0.25f, () =>
            {
                // Only the first sprite's arrival runs the side effects, so the sound, counter
                // update and WaitTime happen once per reward.
                if (isFirstItem)
                {
                    AudioUtils.FireCustomEvent(audio);
                    if (!isRefreshElixir && textNumber != null)
                        textNumber.SetNumber(finalAmount, 1f);
                    else if (isRefreshElixir)
                    {
                        WorldHud.Instance.elixirGroup.Refresh(true, 1f);
                    }

                    StartCoroutine(WaitTime(targetTransform, 1.2f));
                    if (isRefreshWorld)
                        RefreshWorldHud();
                }
            });
        }
    }

    private void RefreshWorldHud()
    {
        WorldHud.Refresh();
    }

    /// <summary>
    /// Puts any HUD group whose depth differs from the value captured in Initialize back to that
    /// depth and re-enables its collider, undoing the z = -1 left by WaitTime.
    /// </summary>
    private void RefreshHudBar()
    {
        WorldHud hud = WorldHud.Instance;

        if (hud.elixirGroup.transform.localPosition.z != hudElixirPosZ)
        {
            hud.elixirGroup.transform.localPosition = new Vector3(hud.elixirGroup.transform.localPosition.x, hud.elixirGroup.transform.localPosition.y, hudElixirPosZ);
            hud.elixirGroup.gameObject.collider2D.enabled = true;
        }

        if (hud.coinGroup.transform.localPosition.z != hudCoinPosZ)
        {
            hud.coinGroup.transform.localPosition = new Vector3(hud.coinGroup.transform.localPosition.x, hud.coinGroup.transform.localPosition.y, hudCoinPosZ);
            hud.coinGroup.gameObject.collider2D.enabled = true;
        }

        if (hud.diamondGroup.transform.localPosition.z != hudDiamondPosZ)
        {
            hud.diamondGroup.transform.localPosition = new Vector3(hud.diamondGroup.transform.localPosition.x, hud.diamondGroup.transform.localPosition.y, hudDiamondPosZ);
            hud.diamondGroup.gameObject.collider2D.enabled = true;
        }
    }

    /// <summary>
    /// Restores the HUD, closes the wait panel and calls CloseUIPanel with GUI_NULL, then opens the
    /// gacha screen if any gift was a ticket.
    /// </summary>
    private void ClosePanel()
    {
        RefreshHudBar();
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);

        bool bIsinGacha = false;
        bool gachaHero = true;
        // When several tickets are present, the last one in the array decides between hero and
        // monster gacha.
        for (int i = 0; i < itemTypeArray.Length; i++)
        {
            if (itemTypeArray[i] == TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket ||
                itemTypeArray[i] == TelreVo.Game.Shared.eItemTypeId.MonsterGachaTicket)
            {
                bIsinGacha = true;
                gachaHero = itemTypeArray[i] == TelreVo.Game.Shared.eItemTypeId.HeroGachaTicket;
            }
        }
        if (bIsinGacha)
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_GACHA, eGUI_Control.GUI_NORMAL,
                (panel) =>
                {
                    UIGacha gacha = panel as UIGacha;
                    if(gacha != null)
                        gacha.ForceHeroMonsterGachaScreen = (gachaHero ? 1 : -1);
                }
                , "TransitionCircleTeethBg",
                (tr) =>
                {
                    UITransitionPackageWithBg transition = tr as UITransitionPackageWithBg;
                    if (transition != null)
                   transition.gachaBg.Refresh(gachaHero ? 1 : 2);
                });
        }
    }

    private void OnOpenWorldRankingInboxInvite(UIButton src)
    {
        // Purges the panel stack and opens the invite panel with the first two stored timestamps
        // and the claim response.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WORLD_RANKING_INBOX_INVITE, eGUI_Control.GUI_PURGE_ALL,
            (p) =>
            {
                UIWorldRankingInboxInvite unlockPanel = p as UIWorldRankingInboxInvite;
                if (unlockPanel != null)
                {
                    unlockPanel.Initialize(worldInviteDatetime[0], worldInviteDatetime[1], response);
                }
            }, null, null)
            ;
    }

    private void OnBtnCloseClick(UIButton src)
    {
        ClosePanel();
    }

    private void OnBtnOkClick(UIButton src)
    {
        ClosePanel();
    }
}
