/*
 * Runs the main menu panel. When pushed, it wires button clicks to handlers, tints five buttons
 * with element colors and asks the server for the player's like count. When shown or focused, it
 * fills localized labels, new-item badges, the player's stats and the lunch box from
 * Player.Instance and related state. Most click handlers only open another panel through
 * GuiManager, but the notification and leaderboard handlers open a wait panel that an asynchronous
 * callback later closes. The like count is kept in likeCount, written by the server reply and
 * drawn by RefreshLikeStatus, while OnPopped removes button click handlers and refreshes WorldHud.
 */
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo;

public class UIMainMenu : UIPanel {
    public UnityEngine.SpriteRenderer profilePicture;
    public UITextMeshShadow playerName;
    public UITextMeshShadow playerLevel;
    public UITextMeshShadow totalStars;
    public UITextMeshShadow totalTreasure;
    public UITextMeshShadow totalAllClear;
    public UIButton btnClearlist;
    public UIButton btnFriends;
    public UIButton btnCollection;
    public UIButton btnLeaderboard;
    public UIButton btnNotification;
    public UIButton btnSetting;
    public UIButton btnTutorial;
    public UIButton btnCode;
    public UITextMeshShadow txtClearNewCount;
    public UITextMeshShadow txtFriendNewCount;
    public UITextMeshShadow txtCollectionNewCount;
    public UITextMeshShadow txtLikeCount;
    public UILunchBox_ElementPair lunchBox;
    public UIMainMenu() {
    }
    /// <summary>
    /// Holds the last like count received from the server. OnPushed sets it to 0 before each
    /// request, so any refresh before the reply arrives shows 0.
    /// </summary>
    private int likeCount {
        get;
        set;
    }
    public override void OnPushed() {
        base.OnPushed();
        btnFriends.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnFriendsClicked);
        btnSetting.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnSettingClicked);
        btnLeaderboard.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnLeaderboardClicked);
        btnCollection.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnCollectionClicked);
        btnNotification.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnNotificationClicked);
        btnClearlist.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnClearlistClicked);
        btnTutorial.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnBtnTutorialClick);
        btnCode.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnCodeClicked);
        lunchBox.AddUniqueEventHandler((UIButton.ButtonEventHandler)OnLunchboxClick);
        // Friends, Collection, Leaderboard, Notification and Tutorial take entries 3, 2, 1, 4 and
        // 5 of ElementColors, so that table needs at least six entries; Setting, Clearlist and
        // Code keep their own sprite color.
        btnFriends.buttonSprite.color = ElementColor.ElementColors[3];
        btnCollection.buttonSprite.color = ElementColor.ElementColors[2];
        btnLeaderboard.buttonSprite.color = ElementColor.ElementColors[1];
        btnNotification.buttonSprite.color = ElementColor.ElementColors[4];
        btnTutorial.buttonSprite.color = ElementColor.ElementColors[5];
        likeCount = 0;
        LoadLikeStatus();
    }
    public override void OnPopped() {
        base.OnPopped();
        btnFriends.evClick -= (UIButton.ButtonEventHandler)OnFriendsClicked;
        btnSetting.evClick -= (UIButton.ButtonEventHandler)OnSettingClicked;
        btnLeaderboard.evClick -= (UIButton.ButtonEventHandler)OnLeaderboardClicked;
        btnCollection.evClick -= (UIButton.ButtonEventHandler)OnCollectionClicked;
        btnNotification.evClick -= (UIButton.ButtonEventHandler)OnNotificationClicked;
        btnClearlist.evClick -= (UIButton.ButtonEventHandler)OnClearlistClicked;
        btnTutorial.evClick -= (UIButton.ButtonEventHandler)OnBtnTutorialClick;
        WorldHud.Refresh();
    }
    public override void OnPreShow() {
        base.OnPreShow();
        // The same value, 360, is passed as the second SetText argument for all six button labels.
        float x = 360f;
        TelreVo.Localization localization = GameData.Instance.Localization;
        btnFriends.SetText(localization.Get(eLocalizationId.LC_FRIENDS_NAME), x);
        btnCollection.SetText(localization.Get(eLocalizationId.LC_COLLECTION_COLLECTION), x);
        btnLeaderboard.SetText(localization.Get(eLocalizationId.LC_LEADERBOARD_TITLE), x);
        btnNotification.SetText(localization.Get(eLocalizationId.LC_CAMPAIGNWINDOW_TITLE), x);
        btnSetting.SetText(localization.Get(eLocalizationId.LC_SETTINGS_TITLE), x);
        btnTutorial.SetText(localization.Get(eLocalizationId.LC_TUTORIAL_BUTTON), x);
        NewFlags newFlags = PlayerState.GetNewFlags();
        // The collection badge adds new heroes and new monsters, so 2 new heroes and 1 new monster
        // show 3; the friends badge adds new friends, followers and followings the same way.
        int collectionNewCount = newFlags.NewHeroCollection.Count + newFlags.NewMonsterCollection.Count;
        int friendNewCount = TelreVo.Friends.totalNewFriend + TelreVo.Friends.totalNewFollower + TelreVo.Friends.totalNewFollowing;
        // A badge's parent object is hidden when its count is 0, and its text is only rewritten
        // for positive counts, so a hidden badge keeps its old text until it is shown again.
        txtFriendNewCount.transform.parent.gameObject.SetActive(friendNewCount > 0);
        txtCollectionNewCount.transform.parent.gameObject.SetActive(collectionNewCount > 0);
        if (friendNewCount > 0) {
            txtFriendNewCount.SetText(friendNewCount.ToString());
        }
        if (collectionNewCount > 0) {
            txtCollectionNewCount.SetText(collectionNewCount.ToString());
        }
        // Shows the stored likeCount, which is still 0 if the server has not answered yet.
        RefreshLikeStatus();
    }
    public override void OnShow() {
        base.OnShow();
        InitLunchbox();
    }
    public override void OnFocus() {
        base.OnFocus();
        // Stats and the lunch box are read again from Player.Instance on every focus, so they
        // match the current user state whenever the menu regains focus.
        InitializeLocalPlayer();
        InitLunchbox();
    }
    private void LoadLikeStatus() {
        // Asks for the local player's likes by PlayerId. On success the reply's LikeCount replaces
        // likeCount and the label is redrawn; the error callback does nothing but return false.
        Connection.Instance.Server.GetLike(Player.Instance.UserState.Summary.PlayerId, delegate(TelreVo.Net.Response response) {
            GetLikeResponseDto getLikeResponseDto = response.Object as GetLikeResponseDto;
            likeCount = getLikeResponseDto.LikeCount;
            RefreshLikeStatus();
        }, delegate(TelreVo.Game.ServiceModel.Dtos.ErrorResponse error) {
            return false;
        }, true);
    }
    private void RefreshLikeStatus() {
        txtLikeCount.SetText(likeCount.ToString());
    }
    private void OnFriendsClicked(UIButton src) {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIENDS, eGUI_Control.GUI_NORMAL, null, null);
    }
    private void OnNotificationClicked(UIButton src) {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_PURGE_ALL, null, null);
        // The wait panel is closed by CampaignManager once the campaigns are loaded.
        // Both callbacks remove themselves when they fire, so repeated clicks do not pile them up,
        // as long as one of them runs.
        CampaignManager.instance.CampaignComplete += OnNotificationComplete;
        CampaignManager.instance.CampaignNone += OnNotificationNone;
        // The subscriptions are made before this call, so an event raised during it is not missed.
        CampaignManager.instance.ShowOngoingCampaignForce();
    }
    /// <summary>
    /// Runs when a campaign was found; closing the wait panel is left to CampaignManager, so this
    /// handler only drops both subscriptions.
    /// </summary>
    private void OnNotificationComplete() {
        CampaignManager.instance.CampaignComplete -= OnNotificationComplete;
        CampaignManager.instance.CampaignNone -= OnNotificationNone;
    }
    /// <summary>
    /// Runs when no campaign is active. It drops its subscription, then closes the wait panel and
    /// shows a message box with the no-active-campaign text and an OK button whose callback is
    /// empty; the UI steps are skipped when GuiManager.Instance is null.
    /// </summary>
    private void OnNotificationNone() {
        CampaignManager.instance.CampaignNone -= OnNotificationNone;
        if (!(GuiManager.Instance == null)) {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            TelreVo.Localization localization = GameData.Instance.Localization;
            UIMessageBox.Open(localization.Get(eLocalizationId.LC_COUPON_ERROR_NO_ACTIVE), localization.Get(eLocalizationId.LC_COUPON_ERROR_NO_ACTIVE_MES), true, delegate {

            }, null, null, localization.Get(eLocalizationId.LABEL_OK));
        }
    }
    private void OnSettingClicked(UIButton src) {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_SETTING, eGUI_Control.GUI_NORMAL, null, null);
    }
    private void OnBluetoothClicked(UIButton src) {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_BLUETOOTH_LOBBY, eGUI_Control.GUI_NORMAL, null, null);
    }
    private void OnLeaderboardClicked(UIButton src) {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        // The wait panel covers the request. The reply callback closes it before any check, so it
        // is also removed when the status is not a success.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, null, null);
        ServiceClient server = Connection.Instance.Server;
        // Both leaderboards go in one request: friends with ResultOnly false, and world with
        // ResultOnly true.
        System.Collections.Generic.List<GetLeaderboards.Params> list = new System.Collections.Generic.List<GetLeaderboards.Params>();
        list.Add(new GetLeaderboards.Params {
            Type = eRankingId.GRK_FRIEND,
            ResultOnly = false
        });
        list.Add(new GetLeaderboards.Params {
            Type = eRankingId.GRK_WORLD,
            ResultOnly = true
        });
        server.GetLeaderboards(list, delegate(TelreVo.Net.Response response) {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
            GetLeaderboardsResponseDto getLeaderboardsResponseDto = (GetLeaderboardsResponseDto)response.Object;
            // A null reply or a non-success status ends here without showing anything. A summary
            // in the reply replaces the local player's summary before the leaderboards are
            // displayed.
            if (getLeaderboardsResponseDto == null || getLeaderboardsResponseDto.Status != OperationStatus.Success) {
                return;
            }
            if (getLeaderboardsResponseDto.Summary != null) {
                Player.Instance.UserState.Summary = getLeaderboardsResponseDto.Summary;
            }
            TelreVo.Friends.ShowLeaderboards(getLeaderboardsResponseDto.ResponseList);
        }, null);
    }
    private void OnCollectionClicked(UIButton src) {
        // The callback receives the opened panel and turns on the character panel's back button;
        // it treats the panel as a UICollection.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_COLLECTION, eGUI_Control.GUI_NORMAL, delegate(UIPanel p) {
            UICollection collection = p as UICollection;
            collection.characterPanel.btnGoBack.gameObject.SetActive(true);
        }, null, null);
    }
    private void OnClearlistClicked(UIButton src) {
        // Updates the last-viewed stage clear count before the stage summary opens.
        PlayerState.UpdateLastViewStageClearCount();
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_STAGE_SUMMARY, eGUI_Control.GUI_NORMAL, null, null);
    }
    private void OnCodeClicked(UIButton src) {
        GuiManager instance = GuiManager.Instance;
        // The URL is WebHostUrl, then the current language, then coupon with query uu set to the
        // device id from DetectUDID and u set to the summary's LastUserId, all joined as plain
        // strings.
        System.Action<UIPanel> a = delegate (UIPanel panel) {
            (panel as UIClaimCode).Initialize(Connection.Instance.WebHostUrl + "/" + GameData.Instance.currentLanguage.ToString() + "/coupon?uu=" + TelreVo.DrUtils.DetectUDID() + "&u=" + Player.Instance.UserState.Summary.LastUserId);
        };
        instance.OpenUIPanel(eGUI_Id.GUI_CLAIM_CODE, eGUI_Control.GUI_NORMAL, a, null);
    }
    private void OnLunchboxClick(UIButton src) {
        GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL, null);
    }
    private void OnBtnTutorialClick(UIButton src) {
        GameStateManager.Instance.LoadStageTutorial(false);
    }
    public void InitializeLocalPlayer() {
        TelreVo.Game.ServiceModel.Dtos.PlayerSummaryDto summary = Player.Instance.UserState.Summary;
        playerName.SetText(summary.Name);
        playerLevel.SetText(summary.Class.ToString());
        totalStars.SetText(summary.TotalStarstick.ToString());
        totalTreasure.SetText(summary.TotalTreasure.ToString());
        totalAllClear.SetText(summary.TotalAllClear.ToString());
        // Loads the Facebook picture for FacebookId into profilePicture at 256 by 256. When the
        // last callback runs, the name label is replaced with the localized anonymous text.
        Social.LoadFacebookProfilePicture(summary.FacebookId, profilePicture, 256, 256, null, delegate(string fbId, UnityEngine.SpriteRenderer renderer, UnityEngine.Texture tex) {
            playerName.SetText(GameData.Instance.Localization.Get(eLocalizationId.LC_ANONYMOUS));
        });
    }
    /// <summary>
    /// Null textures are ignored. The renderer's current property block is read first so its other
    /// per-renderer values are kept, then _MainTex is set and the block is written back.
    /// </summary>
    private void SetProfilePicture(UnityEngine.Texture texture) {
        if (!(null == texture)) {
            UnityEngine.MaterialPropertyBlock materialPropertyBlock = new UnityEngine.MaterialPropertyBlock();
            profilePicture.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.AddTexture("_MainTex", texture);
            profilePicture.SetPropertyBlock(materialPropertyBlock);
        }
    }
    private void InitLunchbox() {
        System.Collections.Generic.List<TelreVo.Game.ServiceModel.Dtos.DecorationDto> decorations = PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection);
        // Uses the first lunch box selection, so LunchBoxSelection must hold at least one entry;
        // its element type and its main and sub characters fill the lunch box.
        TelreVo.Game.ServiceModel.Dtos.LunchBoxItemDto lunchBoxItemDto = Player.Instance.UserState.Dto.LunchBoxSelection[0];
        eElementTypeId elementType = lunchBoxItemDto.ElementType;
        lunchBox.SetDecorations(decorations);
        lunchBox.SetElement(elementType, lunchBoxItemDto.MainCharacter, lunchBoxItemDto.SubCharacter, true);
        lunchBox.SetDecorationMode(false);
        // The colliders on both element halves are turned off so the halves do not take clicks
        // themselves.
        lunchBox.leftEle.collider2D.enabled = false;
        lunchBox.rightEle.collider2D.enabled = false;
    }
}
