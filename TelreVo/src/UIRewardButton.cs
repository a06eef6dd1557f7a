/*
 * Map button that claims an area reward from the server and plays its payout animation. A click
 * detaches its own handler, opens the wait panel and calls ClaimMapReward. On success the reward
 * is granted: boosts immediately, coins as each flying coin lands, and medals after every flying
 * medal lands. The local reset ticks are then updated and the button hides. A failure status opens
 * a message box that reboots the game state, and both failure paths reattach the handler.
 * SpawnCoins and SpawnMedals share a scatter formula and a landed counter that fires their
 * callback once.
 */
using System;
using System.Linq;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;

public class UIRewardButton : UIMapClickable
{
    public eRewardPackId rewardId;

    public UITextMeshShadow textType;
    public UITextMeshShadow textAmount;

    /// <summary>
    /// Computed once in Start from rewardId and the progression data, before base.Start runs.
    /// </summary>
    public eEventAreaId eventAreaId { get; private set; }

    public override void Start()
    {
        eventAreaId = PlayerHelper.GetEventAreaFromInner<eRewardPackId>(rewardId, GameData.Instance.ProgressionData);
        base.Start();

        evClick += OnClick;
    }

    private void OnClick(UIButton src)
    {
        // The handler is detached first so further clicks cannot send a second claim while this
        // one is pending. Only the failure paths reattach it.
        src.evClick -= OnClick;

        // The parent UIAreaMap supplies the areaId that is sent to the server and used to find the
        // local progression record.
        UIAreaMap parent = transform.parent.GetComponent<UIAreaMap>();

        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, null, null, null);
        Connection.Instance.Server.ClaimMapReward(parent.areaId, rewardId, this.eventAreaId,
            delegate(Response response)
            {
                ClaimMapRewardResponseDto rewardResult = response.Object as ClaimMapRewardResponseDto;
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                if (rewardResult != null && rewardResult.Status == OperationStatus.Success)
                {
                    PlayerDto player = Player.Instance.UserState.Dto;

                    // SkillBoost rewards go straight into the inventory, with no animation.
                    if (rewardResult.Reward.RewardType == eItemTypeId.SkillBoost)
                    {
                        // Reward with booster
                        eSkillId skillId;
                        TelreVo.DrUtils.GetEnum(out skillId, rewardResult.Reward.RewardId);
                        InventoryHelper.AddBoost(player.Inventory, skillId, rewardResult.Reward.RewardAmount, GameData.Instance.SkillData, GameData.Instance.ShopData);
                    }
                    else
                    {
                        Vector3 position = Vector3.zero;
                        Vector3 worldPos = Vector3.zero;
                        switch (rewardResult.Reward.RewardType)
                        {
                            case eItemTypeId.CoinFree:
                            case eItemTypeId.Coin:
                                // Maps the button's position through the world camera to screen
                                // space, then back through the HUD 2D camera, and fixes z at
                                // StageElements.
                                position = World.Instance.worldCamera.WorldToScreenPoint(src.transform.position);
                                worldPos = WorldHud.Instance.camera2d.ScreenToWorldPoint(position);
                                worldPos.z = UIDepthDefinition.StageElements;

                                GameObject flyingCoinResource = Resources.Load("UI/World/FlyingCoin") as GameObject;

                                int numCoins = rewardResult.Reward.RewardAmount;

                                // At most 30 coins fly one by one, each adding 1 coin. For
                                // example, 45 coins spawn 30 single coins plus one coin carrying
                                // 15, and the gacha check hangs only on that bulk coin. A reward
                                // of 0 spawns nothing, so the check never runs.
                                if (numCoins <= 30) // Up to the cap, spawn coins normally
                                {
                                    SpawnCoins
                                    (
                                        amount: numCoins,
                                        flyingCoin: flyingCoinResource,
                                        position: worldPos,
                                        oneEach: true,
                                        callback: delegate ()
                                        {
                                            // Check Gacha prompt
                                            if (PlayerHelper.CheckShouldPromptGacha(player, numCoins))
                                            {
                                                PlayerHelper.CheckCanGacha(true);
                                            }
                                        }
                                    );
                                }
                                else // Else spawn the first 30 normally, the rest at once
                                {
                                    SpawnCoins // The first 30
                                    (
                                        amount: 30,
                                        flyingCoin: flyingCoinResource,
                                        position: worldPos,
                                        oneEach: true,
                                        callback: null
                                    );
                                    SpawnCoins // The rest
                                    (
                                        amount: numCoins - 30,
                                        flyingCoin: flyingCoinResource,
                                        position: worldPos,
                                        oneEach: false,
                                        callback: delegate ()
                                        {
                                            // Check Gacha prompt
                                            if (PlayerHelper.CheckShouldPromptGacha(player, numCoins))
                                            {
                                                PlayerHelper.CheckCanGacha(true);
                                            }
                                        }
                                    );
                                }

                                // We just do this directly since it looks better
                                Invoke("RefreshWorldHud", 1.166f);

                                AudioUtils.FireCustomEvent("CoinGet");

                                break;
                            case eItemTypeId.Medal:
                                // Medals start from the button's own position with StageElements
                                // added to z, without the camera conversion used for coins.
                                worldPos = src.transform.position;
                                worldPos.z += UIDepthDefinition.StageElements;

                                GameObject flyingMedalResource = Resources.Load("UI/World/FlyingMedal") as GameObject;
                                int numMedals = rewardResult.Reward.RewardAmount;
                                // At most 30 medals fly, but the callback adds the full numMedals
                                // once. For example, 80 medals spawn 30 flyers and grant 80 after
                                // the 30th lands.
                                int spawnMedals = Mathf.Min(rewardResult.Reward.RewardAmount, 30);

                                // Medal will not exceed the cap of 30
                                SpawnMedals
                                (
                                    amount: spawnMedals,
                                    flyingMedal: flyingMedalResource,
                                    position: worldPos,
                                    callback: delegate()
                                    {
                                        InventoryHelper.AddHandleFreeVsPaid(player.Id, player.Inventory, eItemTypeId.Medal, numMedals, "ClaimMapReward");
                                    }
                                );

                                break;
                        }
                    }

                    
                    // Copies the server's reset ticks onto the matching unlocked reward in the
                    // local progression for this area.
                    ProgressionDto progression = Player.Instance.UserState.Progression.Find(e => e.AreaId == parent.areaId);
                    ProgressionRewardDto reward = progression.UnlockedRewards.Find(r => r.Id == rewardResult.Reward.Id);
                    if (reward != null) { reward.RewardResetTicks = rewardResult.Reward.RewardResetTicks; }
                    // The button hides after any successful claim, including reward types the
                    // switch does not list, which grant nothing locally.
                    SetActive(false);
                }
                else
                {
                    Localization localization = GameData.Instance.Localization;
                    // On a non-success status, the message box's callback closes a panel with
                    // GUI_NULL and reboots the game state.
                    UIMessageBox.Open(string.Empty, localization.Get(eLocalizationId.UI_REWARD_FAILED), false, delegate ()
                    {
                        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
                        GameStateManager.Instance.Reboot();
                    },null,null,string.Empty, string.Empty, false);

                    evClick += OnClick;
                }
            }, delegate(ErrorResponse error)
            {
                evClick += OnClick;
                return false;
            });
    }

    private void SpawnCoins(int amount, GameObject flyingCoin, Vector3 position, bool oneEach, Action callback)
    {
        PlayerDto player = Player.Instance.UserState.Dto;

        // With oneEach, amount coins spawn and each adds 1 coin on landing. Otherwise a single
        // coin carries the whole amount.
        if (oneEach)
        {
            int landed = 0;
            for (int i = 0; i < amount; i++)
            {
                WorldElement we = World.Instance.AddWorldElement(flyingCoin, position, null);
                // Scatter: even i pushes left, odd i pushes right, and the spread grows with i
                // toward about 500. With amount 10, i 3 gives +150 and i 4 gives -200, each plus
                // an integer in [-50, 50).
                float xShift = i * ((i % 2 - 0.5f) * 2) / amount * 500f + UnityEngine.Random.Range(-50, 50);
                float yShift = UnityEngine.Random.Range(666, 1666);
                Vector3 shift = Vector3.up * yShift + Vector3.right * xShift;
                // Coins fly to just in front of the HUD coin text. The inventory and the displayed
                // total grow with each landing rather than when the server replies.
                we.Play(shift, WorldHud.Instance.textCoin.transform.position + Vector3.back * 50, UnityEngine.Random.Range(0.5f, 0.666f), 0.5f, delegate ()
                {
                    InventoryHelper.AddHandleFreeVsPaid(player.Id, player.Inventory, eItemTypeId.Coin, 1, "ClaimMapReward");
                    WorldHud.Instance.textCoin.SetNumber(player.Inventory.Coin + player.Inventory.FreeCoin);
                    AudioUtils.FireCustomEvent("GachaInstallmentKaching");

                    // All closures share landed, so the callback runs once, when the last coin
                    // lands, and is then cleared.
                    if (callback != null && ++landed == amount)
                    {
                        callback();
                        callback = null;
                    }
                });
            }
        }
        else
        {
            WorldElement we = World.Instance.AddWorldElement(flyingCoin, position, null);
            // This reduces to +500 for an odd amount and -500 for an even one, plus jitter. In
            // OnClick the bulk call passes numCoins - 30, which is positive there, so the division
            // never sees zero.
            float xShift = amount * ((amount % 2 - 0.5f) * 2) / amount * 500f + UnityEngine.Random.Range(-50, 50);
            float yShift = UnityEngine.Random.Range(666, 1666);
            Vector3 shift = Vector3.up * yShift + Vector3.right * xShift;
            we.Play(shift, WorldHud.Instance.textCoin.transform.position + Vector3.back * 50, UnityEngine.Random.Range(0.5f, 0.666f), 0.5f, delegate ()
            {
                InventoryHelper.AddHandleFreeVsPaid(player.Id, player.Inventory, eItemTypeId.Coin, amount, "ClaimMapReward");
                WorldHud.Instance.textCoin.SetNumber(player.Inventory.Coin + player.Inventory.FreeCoin);
                AudioUtils.FireCustomEvent("GachaInstallmentKaching");

                if (callback != null)
                {
                    callback();
                }
            });
        }
    }

    private void SpawnMedals(int amount, GameObject flyingMedal, Vector3 position, Action callback)
    {
        UIAvatarMain avatarPosition = World.Instance.avatarManager.mainAvatar;
        // Medals fly toward the main avatar, with the target offset 50 units along -z like the
        // coin target.
        Vector3 avatarDestination = avatarPosition.transform.position - Vector3.forward * 50;

        int landed = 0;
        for (int i = 0; i < amount; i++)
        {
            WorldElement we = World.Instance.AddWorldElement(flyingMedal, position, null);
            // Moves the medal and its direct children to the Default layer; deeper descendants
            // keep their own layer.
            we.gameObject.layer = LayerMask.NameToLayer("Default");
            for (int childIndex = 0; childIndex < we.transform.childCount; childIndex++)
            {
                we.transform.GetChild(childIndex).gameObject.layer = we.gameObject.layer;
            }

            float xShift = i * ((i % 2 - 0.5f) * 2) / amount * 500f + UnityEngine.Random.Range(-50, 50);
            float yShift = UnityEngine.Random.Range(666, 1666);
            Vector3 shift = Vector3.up * yShift + Vector3.right * xShift;

            we.Play(shift, avatarDestination, UnityEngine.Random.Range(0.5f, 0.666f), 0.5f, delegate ()
            {
                AudioUtils.FireCustomEvent("GachaInstallmentKaching");
                // Same landed counter as in SpawnCoins: the callback fires after the last medal
                // lands, and never when amount is 0.
                if (callback != null && ++landed == amount) { callback(); callback = null; }
            });
        }
    }

    /// <summary>
    /// OnClick calls this only by name through Invoke, about 1.166 seconds after the coins start
    /// flying. Renaming it breaks that call without a compile error.
    /// </summary>
    private void RefreshWorldHud()
    {
        WorldHud.Refresh();
    }
}
