/*
 * Shows a prompt asking the player to rate the app, with Yes, Later and No choices. Yes and No
 * report the answer to the server. Yes also opens the rating page and applies any summary the
 * server returns, while Later only closes the panel. HasShown becomes true the first time the
 * panel prepares to show, and nothing here sets it back.
 */
using System;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;

public class UIReviewInvite : UIPanel
{
	private const string FacePath = "Characters/CBS_CHAR_FOOD_HERO_001/Images/Face_1.png";

	public SpriteRenderer logoFace;
    public UIButton btnYes;
    public UIButton btnLater;
    public UIButton btnNo;

    public static bool HasShown { get; private set; }

    public override void Start()
    {
        // Start runs the same setup as OnPreShow, so the face sprite and button handlers are ready
        // on first activation too.
        OnPreShow();
    }

    public override void OnPreShow()
    {
        base.OnPreShow();
        HasShown = true;

        logoFace.sprite = ResourcesManager.Load<Sprite>(FacePath);

        btnYes.AddUniqueEventHandler(OnBtnYesClicked);
        btnLater.AddUniqueEventHandler(OnBtnLaterClicked);
        btnNo.AddUniqueEventHandler(OnBtnNoClicked);
    }

    public override void OnPopped()
    {
        base.OnPopped();
        btnYes.RemoveEventHandler(OnBtnYesClicked);
        btnLater.RemoveEventHandler(OnBtnLaterClicked);
        btnNo.RemoveEventHandler(OnBtnNoClicked);
    }
   
    private void OnBtnYesClicked(UIButton src)
    {
        Connection.Instance.Server.SendReviewInviteChecked(isPositive: true, callback: delegate(Response r) {
            var response = r.Object as SendReviewInviteCheckedResponseDto;
            if (response != null && response.Summary != null)
            {
                Player.Instance.UserState.Summary = response.Summary;
                WorldHud.Refresh();
            }
        }, errorCallback: null);

        // The rating page opens at once without waiting for the server reply, so the summary
        // update may arrive after the panel has closed.
        Application.OpenURL(Connection.Instance.androidAppRatingUrl);
        ClosePanel();
    }

    private void OnBtnNoClicked(UIButton src)
    {
        // No callbacks are passed, so whatever the server answers is ignored.
        Connection.Instance.Server.SendReviewInviteChecked(isPositive: false, callback: null, errorCallback: null);
        ClosePanel();
    }

    private void OnBtnLaterClicked(UIButton src)
    {
        ClosePanel();
    }

    private void ClosePanel()
    {
        GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_REVIEW_INVITE, eGUI_Control.GUI_NORMAL, true);
    }
}
