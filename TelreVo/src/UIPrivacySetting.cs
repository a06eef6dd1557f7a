/*
 * Settings panel with two rows of three buttons that choose who sees the player's profile picture
 * and who sees the player's name. When Facebook reports a login, the stored levels are highlighted
 * and clicking a button opens UIPrivacyConfirmation with that row's new level and the other row's
 * current level. The confirmation writes accepted levels into the shared player summary, and
 * OnFocus redraws any highlight that no longer matches. When logged out, every button is grayed
 * and unclickable, a Facebook login button appears, and the main character's ranked name replaces
 * the player's name.
 */
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;


public class UIPrivacySetting : UIPanel
{
    /// <summary>
    /// Sentinel meaning there is no previous selection, which makes updatePrivacyTextColor skip the
    /// deselect step.
    /// </summary>
    private const int PRIVACY_TEXT_NOT_SELECTED_INDEX = -1;

    public UITextMeshShadow subtitle;

    public UITextMeshShadow pictureSubtitle;
    public UITextMeshShadow nameSubtitle;

    public UIButton btnFacebook;
    public UITextMeshShadow txtLoginDia;
    public GameObject btnFacebookCover;

    // Picture
    public SpriteRenderer profilePicture;

    public UIButton btnPicEveryone;
    public UIButton btnPicBestFriend;
    public UIButton btnPicFBFriend;

    // Name
    public UITextMeshShadow playerName;

    public UIButton btnNameEveryone;
    public UIButton btnNameBestFriend;
    public UIButton btnNameFBFriend;
    

    /// <summary>
    /// Init builds these arrays in a fixed order: slot 0 is Everyone, slot 1 is best friend, slot 2
    /// is Facebook friends. Elsewhere the code casts ePrivacyLevel to int to index them, so the
    /// three enum values must map to those slots.
    /// </summary>
    private UITextMeshShadow[] picTextList;
    private UIMultiStateIcon[] picMultiState;

    private UITextMeshShadow[] nameTextList;
    private UIMultiStateIcon[] nameMultiState;

    /// <summary>
    /// The level currently highlighted in each row. Click handlers pass the untouched row's value
    /// on to the confirmation unchanged.
    /// </summary>
    private PlayerPreferenceDto.ePrivacyLevel currPicturePrivacySetting;
    private PlayerPreferenceDto.ePrivacyLevel currNamePrivacySetting;

    // ----------------------------------
    private PlayerSummaryDto playerSummary;
    // ----------------------------------

    public override void OnPreShow()
    {
        base.OnPreShow();

        // Init must run first, because Refresh and the click handlers use playerSummary and the
        // arrays it builds.
        Init();
        Refresh();
    }
    
    public override void OnPushed()
    {
        base.OnPushed();

        // Each handler added here has a matching removal in OnPopped, so clicks are handled only
        // while the panel is pushed.
        btnPicEveryone.AddUniqueEventHandler(OnBtnPicEveryoneClicked);
        btnPicBestFriend.AddUniqueEventHandler(OnBtnPicBestFriendClicked);
        btnPicFBFriend.AddUniqueEventHandler(OnBtnPicFBFriendClicked);

        btnNameEveryone.AddUniqueEventHandler(OnBtnNameEveryoneClicked);
        btnNameBestFriend.AddUniqueEventHandler(OnBtnNameBestFriendClicked);
        btnNameFBFriend.AddUniqueEventHandler(OnBtnNameFBFriendClicked);

        btnFacebook.AddUniqueEventHandler(OnFacebookLoginClicked);
    }

    public override void OnPopped()
    {
        base.OnPopped();

        btnPicEveryone.evClick -= OnBtnPicEveryoneClicked;
        btnPicBestFriend.evClick -= OnBtnPicBestFriendClicked;
        btnPicFBFriend.evClick -= OnBtnPicFBFriendClicked;

        btnNameEveryone.evClick -= OnBtnNameEveryoneClicked;
        btnNameBestFriend.evClick -= OnBtnNameBestFriendClicked;
        btnNameFBFriend.evClick -= OnBtnNameFBFriendClicked;

        btnFacebook.evClick -= OnFacebookLoginClicked;
    }

    public override void OnFocus()
    {
        base.OnFocus();

        if (FB.IsLoggedIn)
        {
            // HACK: since Refresh doesn't get called when UIPrivacyConfirmation is closed (using CloseUIGroup),
            // we check for changes and apply changes to the UI here.
            // If we use GuiManger.Close for UIPrivacyConfirmation, the set won't get applied to UIPrivacySetting
            // and will revert back to the original (the pop() method restores back the UIPrivacySetting without
            // refreshing it as the state didn't change)

            if (playerSummary == null)
            {
                playerSummary = Player.Instance.UserState.Summary;
            }

            // Only a row whose level changed is redrawn. For example, if 2 is highlighted and 0 is
            // stored, slot 2 turns gray and slot 0 lights up.
            if (currPicturePrivacySetting != playerSummary.PlayerPreference.ProfilePicturePrivacy)
            {
                int chosenPictureTextIndex = (int)playerSummary.PlayerPreference.ProfilePicturePrivacy;
                int previousPictureTextIndex = (int)currPicturePrivacySetting;
                updatePrivacyTextColor(picTextList, picMultiState, chosenPictureTextIndex, previousPictureTextIndex);

                currPicturePrivacySetting = playerSummary.PlayerPreference.ProfilePicturePrivacy;
            }

            if (currNamePrivacySetting != playerSummary.PlayerPreference.ProfileNamePrivacy)
            {
                int chosenNameTextIndex = (int)playerSummary.PlayerPreference.ProfileNamePrivacy;
                int previousNameTextIndex = (int)currNamePrivacySetting;
                updatePrivacyTextColor(nameTextList, nameMultiState, chosenNameTextIndex, previousNameTextIndex);

                currNamePrivacySetting = playerSummary.PlayerPreference.ProfileNamePrivacy;
            }
        }
    }
    
    public override void Refresh()
    {
        base.Refresh();

        if (FB.IsLoggedIn)
        {
            // Logged-in layout: pink subtitles, the login button hidden, the real name and picture
            // shown, and the stored levels highlighted.
            subtitle.SetText(eLocalizationId.UI_PRIVACY_SETTING_SUBTITLE);
            
            pictureSubtitle.SetSkinColor(UITextMeshShadow.SkinColor.TonysPinkNoShadow);
            nameSubtitle.SetSkinColor(UITextMeshShadow.SkinColor.TonysPinkNoShadow);

            btnFacebook.SetActive(false);

            playerName.SetSkinColor(UITextMeshShadow.SkinColor.BrownNoShadow);
            playerName.SetText(playerSummary.Name, 500f, null);
            
            displayAsClickablePanel();
            
            // Enablet these buttons when logged in    
            for (int i = 0; i < 3; i++)
            {
                // The loop bound 3 matches the length of the arrays Init creates.
                picMultiState[i].collider2D.enabled = true;
                nameMultiState[i].collider2D.enabled = true;
            }
        }
        else
        {
            subtitle.SetText(eLocalizationId.UI_PRIVACY_SETTING_SUBTITLE_NOT_LOGGED_IN);

            pictureSubtitle.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
            nameSubtitle.SetSkinColor(UITextMeshShadow.SkinColor.Gray);

            btnFacebook.SetActive(true);
            // The cover is shown when the summary already carries a FacebookId even though FB
            // reports no login.
            btnFacebookCover.SetActive(!string.IsNullOrEmpty(Player.Instance.UserState.Summary.FacebookId));

            playerName.SetSkinColor(UITextMeshShadow.SkinColor.Gray);
            
            CharacterDto mainCharacter = InventoryHelper.GetCharacter(Player.Instance.UserState.Dto.Inventory, playerSummary.MainHero.Id);
            CharacterProperties mainCharacterProp = GameData.Instance.CharacterData.GetProperties(playerSummary.MainHero.Id);
            // The visual rank is 1-based, as the names[characterRank - 1] lookup shows: rank 1
            // selects names[0] and rank 3 selects names[2].
            int characterRank = GameData.Instance.SkillData.GetVisualRank(mainCharacterProp.skillId, mainCharacter.SkillLevel);
            playerName.SetText(mainCharacterProp.names[characterRank - 1], 500f, null);

            // Disable these buttons when not logged in
            for (int i = 0; i < 3; i++)
            {
                picMultiState[i].collider2D.enabled = false;
                nameMultiState[i].collider2D.enabled = false;
            }
        }
    }
    
    private void Init()
    {
        playerSummary = Player.Instance.UserState.Summary;
        
        int numPrivacySetting = 3;    // Everyone, Best, FB friends

        picTextList = new UITextMeshShadow[numPrivacySetting];
        picTextList[0] = btnPicEveryone.label;
        picTextList[1] = btnPicBestFriend.label;
        picTextList[2] = btnPicFBFriend.label;

        nameTextList = new UITextMeshShadow[numPrivacySetting];
        nameTextList[0] = btnNameEveryone.label;
        nameTextList[1] = btnNameBestFriend.label;
        nameTextList[2] = btnNameFBFriend.label;

        picMultiState = new UIMultiStateIcon[numPrivacySetting];
        picMultiState[0] = btnPicEveryone.gameObject.GetComponent<UIMultiStateIcon>();
        picMultiState[1] = btnPicBestFriend.gameObject.GetComponent<UIMultiStateIcon>();
        picMultiState[2] = btnPicFBFriend.gameObject.GetComponent<UIMultiStateIcon>();

        nameMultiState = new UIMultiStateIcon[numPrivacySetting];
        nameMultiState[0] = btnNameEveryone.gameObject.GetComponent<UIMultiStateIcon>();
        nameMultiState[1] = btnNameBestFriend.gameObject.GetComponent<UIMultiStateIcon>();
        nameMultiState[2] = btnNameFBFriend.gameObject.GetComponent<UIMultiStateIcon>();

        // Every button starts gray in the DEFAULT state. Refresh then highlights the stored levels
        // only when logged in.
        for (int i = 0; i < numPrivacySetting; i++)
        {
            SetState(picTextList, picMultiState, i, false);
            SetState(nameTextList, nameMultiState, i, false);
        }

        // Shows the Facebook-login diamond amount constant, truncated to an int.
        txtLoginDia.SetText(((int)GameDefinitions.DEF_SOCIAL_FB_LOGIN_DIAMOND_SHOP_FREE_AMT).ToString());
    }

    private void displayAsClickablePanel()
    {
        playerName.SetText(playerSummary.Name);
        Social.LoadFacebookProfilePicture(playerSummary.FacebookId, profilePicture);

        // Seeds both highlighted levels from the stored preferences. Passing the NOT_SELECTED
        // sentinel means no earlier highlight is cleared.
        currPicturePrivacySetting = playerSummary.PlayerPreference.ProfilePicturePrivacy;
        currNamePrivacySetting = playerSummary.PlayerPreference.ProfileNamePrivacy;

        updatePrivacyTextColor(picTextList, picMultiState, (int)currPicturePrivacySetting, PRIVACY_TEXT_NOT_SELECTED_INDEX);
        updatePrivacyTextColor(nameTextList, nameMultiState, (int)currNamePrivacySetting, PRIVACY_TEXT_NOT_SELECTED_INDEX);
    }

    private void updatePrivacyTextColor(UITextMeshShadow[] label, UIMultiStateIcon[] multiState, int chosenTextIndex, int previousTextIndex)
    {
        // Deselecting happens before selecting, so if both indices are equal the button still ends
        // up selected.
        if (previousTextIndex != PRIVACY_TEXT_NOT_SELECTED_INDEX)
        {
            SetState(label, multiState, previousTextIndex, false);
        }

        SetState(label, multiState, chosenTextIndex, true);
    }

    private void SetState(UITextMeshShadow[] label, UIMultiStateIcon[] multiState, int idx, bool isSelected)
    {
        // A selected button gets a white label and the OVER icon state; any other button gets a
        // gray label and DEFAULT.
        if (isSelected)
        {
            label[idx].SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
            multiState[idx].SetState((int)UIMultiStateIcon.State.OVER);
        }
        else
        {
            label[idx].SetSkinColor(UITextMeshShadow.SkinColor.Gray);
            multiState[idx].SetState((int)UIMultiStateIcon.State.DEFAULT);
        }
    }

    private void openUIPrivacyConfirmation(PlayerPreferenceDto.ePrivacyLevel picturePrivacySetting, PlayerPreferenceDto.ePrivacyLevel namePrivacySetting)
    {
        // GUI_KEEP_PREVIOUS_ACTIVE opens the confirmation on top of this panel. The delegate
        // copies this panel's playerSummary field and both levels into it.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_PRIVACY_SETTING_CONFIRMATION, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE, delegate (UIPanel p)
        {
            UIPrivacyConfirmation UIPrivacySettingConfirmation = (UIPrivacyConfirmation)p;
            UIPrivacySettingConfirmation.playerSummary = playerSummary;
            UIPrivacySettingConfirmation.chosenPicturePrivacy = picturePrivacySetting;
            UIPrivacySettingConfirmation.chosenNamePrivacy = namePrivacySetting;
        });

        playerSummary = null;   // to avoid refreshing the panel
    }

    private void OnFacebookLoginClicked(UIButton src)
    {
        // Refresh runs whatever the login result r is, so the panel is redrawn after both success
        // and failure.
        Social.Instance.Login(delegate (bool r)
        {
            Refresh();
        });
    }
    
    private void OnBtnPicEveryoneClicked(UIButton src)
    {
        // Each picture handler changes only the picture level and passes the current name level
        // unchanged. The three name handlers below mirror this with the roles swapped.
        openUIPrivacyConfirmation(PlayerPreferenceDto.ePrivacyLevel.SHOW_EVERYONE, currNamePrivacySetting);
    }
    
    private void OnBtnPicBestFriendClicked(UIButton src)
    {
        openUIPrivacyConfirmation(PlayerPreferenceDto.ePrivacyLevel.SHOW_BEST_FRIEND, currNamePrivacySetting);
    }

    private void OnBtnPicFBFriendClicked(UIButton src)
    {
        openUIPrivacyConfirmation(PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND, currNamePrivacySetting);
    }

    private void OnBtnNameEveryoneClicked(UIButton src)
    {
        openUIPrivacyConfirmation(currPicturePrivacySetting, PlayerPreferenceDto.ePrivacyLevel.SHOW_EVERYONE);
    }

    private void OnBtnNameBestFriendClicked(UIButton src)
    {
        openUIPrivacyConfirmation(currPicturePrivacySetting, PlayerPreferenceDto.ePrivacyLevel.SHOW_BEST_FRIEND);
    }

    private void OnBtnNameFBFriendClicked(UIButton src)
    {
        openUIPrivacyConfirmation(currPicturePrivacySetting, PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND);
    }
}
