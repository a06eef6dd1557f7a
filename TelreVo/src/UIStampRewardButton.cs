/*
 * A map button that holds a queue of stamp rewards for one slot. Callers add rewards through
 * AddReward, after checking IsCompatiable against placementType. The icon shows the type of the
 * most recently added reward, and a counter shows the queue size once it exceeds one. A click
 * unhooks the handler, shows a wait panel and asks the server to claim the head reward by its star
 * count. On success, HandleRewardSpawn flies diamonds to the HUD or tickets to the gacha button,
 * stamps the claim time on the local stamp data and drops the head; on failure, a message box
 * reboots the game. Each path hooks the click handler back up.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using UnityEngine;
using TelreVo;

public class UIStampRewardButton : UIMapClickable
{
    public GameObject diamond;
    public GameObject onclickVfx;
    public GameObject itemShadow;

    public ex3DSprite ticket;

    public UITextMeshShadow counterText;

    public eItemTypeId[] placementType;
    
    private exTextureInfo diamondSprite;
    public exTextureInfo heroTicket;
    public exTextureInfo monsterTicket;

    private List<StampItemProperty> rewardList;

    public bool available { get; private set; }

    public override void Start()
    {
        base.Start();

        this.evClick += this.OnClick;

        if (!this.HasReward())
        {
            // A button with no reward cannot be clicked. AddReward turns the collider back on.
            this.collider2D.enabled = false;
        }

        // Caches the diamond texture so the flying copies in SpawnDiamondToHUD can reuse it.
        this.diamondSprite = this.diamond.GetComponent<ex3DSprite>().textureInfo;
    }

    public bool HasReward()
    {
        return this.rewardList != null && this.rewardList.Count > 0;
    }

    public bool IsCompatiable(StampItemProperty reward)
    {
        return this.IsCompatiable(reward.rewardTypeId);
    }

    public bool IsCompatiable(eItemTypeId rewardTypeId)
    {
        // Linear scan over the allowed types. An empty placementType accepts nothing.
        for (int i = 0; i < this.placementType.Length; ++i)
        {
            if (this.placementType[i] == rewardTypeId)
            {
                return true;
            }
        }

        return false;
    }

    public void AddReward(StampItemProperty reward)
    {
        if (this.rewardList == null)
        {
            this.rewardList = new List<StampItemProperty>();
        }

        this.rewardList.Add(reward);
        // The visuals follow the reward just added, while claims always take rewardList[0].
        this.SetReward(reward);
        this.gameObject.SetActive(true);
        this.collider2D.enabled = true;

        this.UpdateCounterText();
    }

    public void RemoveReward(string rewardId)
    {
        if (this.rewardList == null || this.rewardList.Count == 0) return;
        
        // Removes only the first reward with a matching id. Even if none is found, an empty list
        // still hides the button below.
        var item = this.rewardList.Find(x => x.rewardId == rewardId);
        if (item != null)
        {
            this.rewardList.Remove(item);
            this.UpdateCounterText();
        }

        if (this.rewardList.Count == 0)
        {
            this.gameObject.SetActive(false);
            this.collider2D.enabled = false;
        }
    }

    private void SetReward(StampItemProperty reward)
    {
        // Types other than diamonds and the two ticket kinds leave the current visuals unchanged.
        if (reward.rewardTypeId == eItemTypeId.DiamondFree)
        {
            this.ticket.gameObject.SetActive(false);
            this.diamond.SetActive(true);
            this.itemShadow.SetActive(true);
        }
        else if (reward.rewardTypeId == eItemTypeId.HeroGachaTicket || reward.rewardTypeId == eItemTypeId.MonsterGachaTicket)
        {
            this.ticket.textureInfo = (reward.rewardTypeId == eItemTypeId.HeroGachaTicket) ? this.heroTicket : this.monsterTicket;
            this.ticket.gameObject.SetActive(true);
            this.itemShadow.SetActive(true);
            this.diamond.SetActive(false);
        }
    }

    private void UpdateCounterText()
    {
        // The counter shows only for two or more rewards. For example, three queued rewards show
        // "x3".
        this.counterText.SetActive(this.rewardList.Count > 1);
        if (this.rewardList.Count > 1)
        {
            this.counterText.SetText("x" + this.rewardList.Count);
        }
    }

    private void SpawnTicketToGacha(GameObject flyingDiamond)
    {
        // Input stays off until a ticket lands, and each landing turns it back on.
        TelreVo.InputManager.Instance.Enabled = false;

        // Moves from the world camera's view into the HUD camera's space, so the effect starts
        // where the button appears on screen.
        Vector3 pos = World.Instance.worldCamera.WorldToScreenPoint(this.transform.position);
        Vector3 targetPos = WorldHud.Instance.camera2d.ScreenToWorldPoint(pos);
        targetPos.z = -15;

        eItemTypeId type = this.rewardList[0].rewardTypeId;

        // Spawns one ticket per unit of rewardAmount. Each landing ticket adds one ticket to the
        // local inventory and opens the gacha panel.
        for (int i = 0; i < this.rewardList[0].rewardAmount; ++i)
        {
            var item = World.Instance.AddWorldElement(flyingDiamond, targetPos, null);

            switch (type)
            {
                case eItemTypeId.HeroGachaTicket:
                    item.elementVisual.GetComponent<ex3DSprite>().textureInfo = this.heroTicket;
                    break;
                case eItemTypeId.MonsterGachaTicket:
                    item.elementVisual.GetComponent<ex3DSprite>().textureInfo = this.monsterTicket;
                    break;
            }

            // Odd i goes right and even i goes left, with the spread widening as i grows. With
            // rewardAmount 4: i=1 gives 125, i=2 gives -250, i=3 gives 375. Then a random offset
            // from -50 to 49 is added, and the height ranges from 666 to 1665.
            float spreadX = (i * ((((i % 2) - 0.5f) * 2) / rewardList[0].rewardAmount)) * 500;
            spreadX += UnityEngine.Random.Range(-50, 50);
            float spreadY = UnityEngine.Random.Range(666,1666);

            item.PlayAudio ( "MapSealBreakTail01", 0.5f );

            item.Play(spreadY * Vector3.up + spreadX * Vector3.right, WorldHud.Instance.btnGacha.transform.position - (10f * Vector3.forward), UnityEngine.Random.Range(0.5f, 0.666f), 0.5f, () =>
            {
                TelreVo.InputManager.Instance.Enabled = true;

                PlayerDto dto = Player.Instance.UserState.Dto;

                WorldHud.Instance.btnGacha.animation.Play();
                InventoryHelper.AddTicket(dto.Id, dto.Inventory, 1, "StampReward", type);

                WorldHud.Refresh();

                GuiManager.Instance.OpenUIPanel(
                    eGUI_Id.GUI_GACHA
                    , eGUI_Control.GUI_NORMAL
                    , (panel) =>
                    {
                        UIGacha GachaPanel = panel as UIGacha;
                        if (GachaPanel != null)
                        {
                            // 1 selects the hero gacha and -1 the monster gacha. The background
                            // below uses 1 for hero and 2 for monster.
                            GachaPanel.ForceHeroMonsterGachaScreen = (type == eItemTypeId.HeroGachaTicket) ? 1 : -1;
                        }
                    }
                    , "TransitionCircleTeethBg"
                    , (t) =>
                    {
                        UITransitionPackageWithBg bgTransition = t as UITransitionPackageWithBg;
                        if(bgTransition != null)
                        {
                            bgTransition.gachaBg.Refresh((type == eItemTypeId.HeroGachaTicket) ? 1 : 2);
                        }
                    }
                );
            });
        }


    }

    /// <summary>
    /// Counts the delay down by frame time, one frame per step, and then fires the audio event.
    /// </summary>
    private IEnumerator PlayAudioEventDelayed(string eventName, float delay)
    {
        while(delay > 0)
        {
            delay -= Time.deltaTime;
            yield return null;
        }

        AudioUtils.FireCustomEvent(eventName);
    }

    private void SpawnDiamondToHUD(GameObject flyingDiamond)
    {
        Vector3 pos = World.Instance.worldCamera.WorldToScreenPoint(this.transform.position);
        Vector3 targetPos = WorldHud.Instance.camera2d.ScreenToWorldPoint(pos);
        targetPos.z = UIDepthDefinition.StageElements;

        for (int i = 0; i < this.rewardList[0].rewardAmount; ++i)
        {
            var item = World.Instance.AddWorldElement(flyingDiamond, targetPos, null);
            item.elementVisual.GetComponent<ex3DSprite>().textureInfo = this.diamondSprite;

            float spreadX = (i * ((((i % 2) - 0.5f) * 2) / rewardList[0].rewardAmount)) * 500;
            spreadX += UnityEngine.Random.Range(-50, 50);
            float spreadY = UnityEngine.Random.Range(666,1666);
            // Each landing diamond adds one free diamond to the local inventory, so rewardAmount
            // diamonds are added in total.
            item.Play(spreadY * Vector3.up + spreadX * Vector3.right, WorldHud.Instance.diamondSprite.transform.position + (50 * Vector3.forward), UnityEngine.Random.Range(0.5f, 0.666f), 0.5f, () =>
            {
                TelreVo.Game.ServiceModel.Dtos.PlayerDto dto = Player.Instance.UserState.Dto;
                InventoryHelper.AddHandleFreeVsPaid(dto.Id, dto.Inventory, eItemTypeId.DiamondFree, 1, "ClaimStampReward");

                AudioUtils.FireCustomEvent("GachaInstallmentWink");

                WorldHud.Refresh();
            });

        }

        // Fires once, right after all diamonds are spawned rather than when they land.
        AudioUtils.FireCustomEvent("CoinGet");
    }

    private void HandleRewardSpawn()
    {
        // Tickets reuse the diamond prefab. SpawnTicketToGacha replaces its texture for each
        // ticket.
        var diamond = Resources.Load("UI/World/FlyingDiamond") as GameObject;

        ObjectPool.Instance.SpawnObject(this.onclickVfx, this.transform.position - Vector3.forward, null);
        
        if (rewardList[0].rewardTypeId == eItemTypeId.DiamondFree)
        {
            SpawnDiamondToHUD(diamond);
        }
        else if (rewardList[0].rewardTypeId == eItemTypeId.HeroGachaTicket || rewardList[0].rewardTypeId == eItemTypeId.MonsterGachaTicket)
        {
            SpawnTicketToGacha(diamond);
        }

        StampDto stampDto = Player.Instance.UserState.Dto.StampDto;

        // Finds the achieved stamp whose star amount equals the head reward's and records the
        // claim time. This must run before RemoveAt(0), because the search reads rewardList[0].
        StampItem item = stampDto.achieved.Find(x => x.StarAmount == rewardList[0].reqStarCount);
        item.ClaimTicks = WorldClock.Instance.Ticks;

        // The spawn methods above read the head reward right away, so it can be removed only after
        // they return.
        rewardList.RemoveAt(0);
        this.UpdateCounterText();

        if (this.rewardList.Count == 0)
        {
            this.SetActive(false);
        }
        // Re-subscribes to allow the next claim.
        this.evClick += this.OnClick;
    }

    private void OnClick(UIButton src)
    {
        // Unsubscribing first blocks repeat clicks while the request is pending. Every path below
        // re-subscribes.
        src.evClick -= this.OnClick;

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT);

        // The head reward's required star count tells the server which stamp is being claimed.
        Connection.Instance.Server.ClaimStampReward(rewardList[0].reqStarCount,
            (response) =>
            {
                var tRes = response.Object as ClaimStampRewardResponseDto;
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);

                // A null response or a non-success status opens a message box, and closing that
                // box reboots the game.
                if (tRes != null && tRes.status == OperationStatus.Success)
                {
                    this.HandleRewardSpawn();
                }
                else
                {
                    var localization = GameData.Instance.Localization;

                    UIMessageBox.Open(string.Empty,
                                        localization.Get(eLocalizationId.C_COMMON_03_D),
                                        false,
                                        () =>
                                        {
                                            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL);
                                            GameStateManager.Instance.Reboot();
                                        });

                    this.evClick += this.OnClick;

                }
            }
            , (error) =>
            {
                // On a connection error, the handler is hooked up again so the player can retry.
                this.evClick += this.OnClick;
                return false;
            }
        );
    }
}
