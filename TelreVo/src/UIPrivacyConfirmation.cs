/*
 * Previews how the player's Facebook picture and name will look to Facebook friends, best friends
 * and other players under a pending privacy choice, then commits that choice. UIPrivacySetting
 * fills playerSummary, chosenPicturePrivacy and chosenNamePrivacy while opening this panel, and
 * OnPreShow reads them, so they must be set before it shows. On confirm, the choice goes to the
 * server only if it differs from the stored preferences. On success the live summary's
 * PlayerPreference is overwritten, and UIPrivacySetting.OnFocus compares against it to move its
 * highlights.
 */
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;


public class UIPrivacyConfirmation : UIPanel
{
    public UIButton btnConfirm;

    public SpriteRenderer pictureOnFacebookFriend;
    public SpriteRenderer pictureOnBestFriend;
    public SpriteRenderer pictureOnOtherFriend;

    public UITextMeshShadow textNameFacebookFriend;
    public UITextMeshShadow textNameBestFriend;
    public UITextMeshShadow textNameOtherFriend;
    
    /// <summary>
    /// Placeholder shown instead of the real name in the rows the chosen name privacy hides.
    /// </summary>
    private string anonymousName = "Player";
    
    // ----------------------------------
    public PlayerSummaryDto playerSummary;
    public PlayerPreferenceDto.ePrivacyLevel chosenPicturePrivacy;
    public PlayerPreferenceDto.ePrivacyLevel chosenNamePrivacy;
    // ----------------------------------

    public override void OnPushed()
    {
        base.OnPushed();
        // The handler is attached only while the panel is on the stack: added on push and removed
        // on pop.
        btnConfirm.AddUniqueEventHandler(OnBtnConfirmClicked);
    }

    public override void OnPopped()
    {
        base.OnPopped();
        btnConfirm.evClick -= OnBtnConfirmClicked;
    }

    public override void OnPreShow()
    {
        base.OnPreShow();

        // Picture
        displayFacebookPicture(pictureOnFacebookFriend);

        // Facebook friends always see the picture. Any level other than SHOW_FACEBOOK_FRIEND adds
        // best friends, and only SHOW_EVERYONE adds other players. The renderers of hidden rows
        // are left untouched.
        if (chosenPicturePrivacy != PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND)
        {
            displayFacebookPicture(pictureOnBestFriend);

            if (chosenPicturePrivacy == PlayerPreferenceDto.ePrivacyLevel.SHOW_EVERYONE)
            {
                displayFacebookPicture(pictureOnOtherFriend);
            }
        }

        // Name
        string nameOnFacebookFriend = playerSummary.Name;
        string nameOnBestFriend = anonymousName;
        string nameOnOtherFriend = anonymousName;

        // Names widen the same way as pictures. For example, SHOW_BEST_FRIEND puts the real name
        // in the first two rows and anonymousName in the third.
        if (chosenNamePrivacy != PlayerPreferenceDto.ePrivacyLevel.SHOW_FACEBOOK_FRIEND)
        {
            nameOnBestFriend = playerSummary.Name;

            if (chosenNamePrivacy == PlayerPreferenceDto.ePrivacyLevel.SHOW_EVERYONE)
            {
                nameOnOtherFriend = playerSummary.Name;
            }
        }

        textNameFacebookFriend.SetText(nameOnFacebookFriend);
        textNameBestFriend.SetText(nameOnBestFriend);
        textNameOtherFriend.SetText(nameOnOtherFriend);
    }

    private void displayFacebookPicture(SpriteRenderer profilePicture)
    {
        Social.LoadFacebookProfilePicture(playerSummary.FacebookId, profilePicture);
    }

    private void OnBtnConfirmClicked(UIButton src)
    {
        // This local shadows the field and reads the live summary, so the comparison is against
        // the stored preferences rather than the copy handed in.
        PlayerSummaryDto playerSummary = Player.Instance.UserState.Summary;
        
        // If neither level changed, no request is sent and the else branch only closes the panel.
        if (playerSummary.PlayerPreference.ProfilePicturePrivacy != chosenPicturePrivacy || playerSummary.PlayerPreference.ProfileNamePrivacy != chosenNamePrivacy)
        {
            Connection.Instance.Server.UpdatePlayerPreference(chosenPicturePrivacy, chosenNamePrivacy, delegate (Response res)
            {
                Player.SyncToOfflinePlayer(Player.Instance.UserState);
                // Local preferences change only after the server accepts the update, and that
                // change is what UIPrivacySetting.OnFocus detects.
                playerSummary.PlayerPreference.ProfilePicturePrivacy = chosenPicturePrivacy;
                playerSummary.PlayerPreference.ProfileNamePrivacy = chosenNamePrivacy;
        
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
            }, delegate (ErrorResponse response)
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true);
                // On error the local preferences keep their old values and the connection is
                // marked offline before the panel closes.
                Connection.Instance.Status = Connection.eStage.offline;
        
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
                return true;
            });
        }
        else
        {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
        }
    }
}
