/*
 * Offers a one-time special boost for purchase before a retried single-player stage and adds the
 * bought boost to the player's pre-stage boost selection. TryOpenPanel checks the stored
 * stage-start response and the stage history, then queues the panel or calls the popped callback
 * at once. OnPushed resolves the shop item, skill and sprite; Refresh shows the main character,
 * boost text, price and whether the price is affordable. Pressing pay sends a purchase request,
 * and a success reloads the player and closes the panel through OnPurchased.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class UISecretShop : UIPanel {
    public eShopId speicalBoostShopId { get; set; }
    /// <summary>
    /// Static, so a stage-start response stored before the panel exists can be read by
    /// TryOpenPanel, which clears it once it queues the panel.
    /// </summary>
    public static StageStartResponseDto resDto { get; set; }

    private eSkillId specialBoostId;
    public  UICharacterIcon characterIcon;
    public  UITextMeshShadow boostDescText;
    public  UIButton btnPay;
    public  SpriteRenderer itemImg;

    private Boolean                  insufficientFund = false;
    private Boolean                  purchased;
    private ShopData.ShopItem shopItem;

    public static Boolean TryOpenPanel(UIPanel.PanelEventHandler OnPanelPopped = null) {
        string csv = Stage.Current.Resource.Id.ToString();

        ProgressionStageDto psDto = PlayerHelper.GetStageDto(Stage.Current.Resource.Id, Player.Instance.UserState.Progression);

        // With no stage record, or one attempt or fewer, this counts as a first try and no shop
        // appears.
        bool isFirstTry = psDto == null ? true : psDto.Attempts <= 1;

        // Because && binds tighter than ||, the tutorial test holds only for a valid tutorial
        // stage the player has not finished. Each skip still calls OnPanelPopped so the caller's
        // follow-up runs.
        if (resDto == null || isFirstTry || resDto.SpecialBoostShopId == eShopId.NULL || Stage.Current.IsMultiplayer || TutorialController.IsTutorialNameValid(csv) && !Player.Instance.UserState.HasFinishedTutorial(csv)) {
            if (OnPanelPopped != null) {
                OnPanelPopped();
            }

            return false;
        }

        GuiManager.Instance.OpenUIPanelQueued(eGUI_Id.GUI_SECRET_SHOP, eGUI_Control.GUI_NORMAL, p => {
            UISecretShop panel = p as UISecretShop;

            if (panel != null) {
                panel.speicalBoostShopId = resDto.SpecialBoostShopId;
                panel.evOnPopped += OnPanelPopped;
            }
        });

        // Clearing the response means later calls return false until a new one is stored.
        resDto = null;

        return true;
    }

    public override void OnPushed() {
        base.OnPushed();

        // The unique-handler helper keeps a re-pushed panel from firing two purchases per press.
        this.btnPay.AddUniqueEventHandler(this.OnBoostItemClick);

        this.shopItem  = GameData.Instance.ShopData.FindById(this.speicalBoostShopId);
        this.specialBoostId = (eSkillId)Enum.Parse(typeof(eSkillId), this.shopItem.itemId);

        // The sprite name is the skill id without "SBS_"; for example, SBS_X loads
        // "UI/SecretShopItems/X.png".
        var i = ResourcesManager.Load<Sprite>("UI/SecretShopItems/" + this.specialBoostId.ToString().Replace("SBS_", String.Empty) + ".png");

        this.itemImg.sprite = i;

        Hud.Instance.darkField.gameObject.SetActive(true);
    }

    public override void OnPopped() {
        Hud.Instance.darkField.gameObject.SetActive(false);
        this.btnPay.evClick -= this.OnBoostItemClick;

        base.OnPopped();
    }

    public override void OnPreShow() {
        Refresh();
    }

    public override void Refresh() {
        // Uses the main character of the first lunch box selection, shown at its inventory skill
        // level.
        eCharacterId mainCharId = Player.Instance.UserState.Dto.LunchBoxSelection[0].MainCharacter;
        this.characterIcon.Set(mainCharId, InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, mainCharId).SkillLevel);

        SkillProperties sp = GameData.Instance.SkillData.GetProperties(this.specialBoostId);
        
        string desc = GameData.Instance.SkillData.GetDesc(sp, 1);

        this.boostDescText.SetText(desc);

        this.insufficientFund = false;
        var    payAmount    = (Int32)this.shopItem.payAmount;
        this.btnPay.label.SetText(payAmount.ToString());

        var skin = UITextMeshShadow.SkinColor.Orange;
        // Checks whether subtracting the price from the pay currency is allowed; if not, the price
        // label switches to the insufficient skin.
        if (!InventoryHelper.CanAdd(Player.Instance.UserState.Dto.Inventory, this.shopItem.payType, -payAmount)) {
            this.insufficientFund = true;
            skin         = UITextMeshShadow.SkinColor.Insufficient;
        }

        this.btnPay.label.SetSkinColor(skin);

        // After a purchase, a refresh disables paying and closes the top panel.
        if (this.purchased) {
            this.btnPay.isEnabled = false;
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        }
    }

    private void OnBoostItemClick(UIButton btn) {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);

        Connection.Instance.Server.Purchase(this.speicalBoostShopId, res => {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            GetPlayerResponseDto resDto = res.Object as GetPlayerResponseDto;

            if (resDto != null && resDto.Status == OperationStatus.Success) {
                AudioUtils.FireCustomEvent("DiamondPurchase");
                Player.Instance.InitializeFromServerLocal(resDto);
                WorldHud.Refresh();
                OnPurchased(this.speicalBoostShopId);

                // Logs two counters: "PURCHASE_<stage>_<shop>" and "PURCHASE_<shop>".
                Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + Stage.Current.Resource.Id + "_" + this.speicalBoostShopId,1 );
                Analytics.LogEvent(AnalyticsEvent.Purchase.ToString().ToUpper() + "_" + this.speicalBoostShopId,1 );
                
            } else {
                // A response that is not a success opens the purchaser without a confirmation box,
                // which reports back through OnPurchased.
                UIPurchaser.OpenWithoutConfirmationBox(this.speicalBoostShopId, this.OnPurchased);
            }

        }, response => {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            UIMessageBox msgBox = UIMessageBox.Open(
            GameData.Instance.Localization.Get(eLocalizationId.NET_UNKNOWN_NETWORK_ERROR), 
                GameData.Instance.Localization.Get(eLocalizationId.GENERAL_CHECK_YOUR_INTERNET_CONN), 
                true
            );
            if (msgBox != null) {
                msgBox.btnCancel.SetActive(false);
            }
            // A network failure closes the wait panel and shows an error box with only a confirm
            // button.
            return true;
        });
    }

    private void OnPurchased(eShopId shop_id) {
        this.purchased = true;

        // Records the bought boost among the player's pre-stage boosts, then closes this panel.
        Player.Instance.UserState.PreStageBoostSelection.Add(this.specialBoostId);

        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_SECRET_SHOP, eGUI_Control.GUI_NORMAL, true);
    }
}
