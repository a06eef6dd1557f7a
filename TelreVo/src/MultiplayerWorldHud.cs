/*
 * Runs the multiplayer world's HUD. Awake wires the close button and the optional test button,
 * initializes the passcode generator button and shows the hint only if that button is active. The
 * passcode methods report the generated code, with NetworkPlayer.DEFAULT_PASSCODE meaning no code.
 * Closing returns to the main screen and then restarts the map music.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using System;
using TelreVo.Multiplayer;

public class MultiplayerWorldHud : WorldHud
{
    // input
    public MultiplayerWorld MultiplayerWorld;

    // inner association
    public UIMultiplayerPasscodeGenButton  MultiplayerPasscodeGenButton;
    public UITextMeshShadow MultiplayerPasscodeTextHint;

    public UIButton btnClose;

    public UIButton testGuest;

    protected override void Awake()
    {
        base.Awake();

        // btn association
        if (testGuest != null)
        {
            testGuest.AddUniqueEventHandler(OnTestGuestClicked);
        }

        btnClose.AddUniqueEventHandler(OnBtnCloseClicked);

        MultiplayerPasscodeGenButton.Initialize();

        // The hint copies the generator button's activeSelf as it stands at Awake.
        MultiplayerPasscodeTextHint.gameObject.SetActive( MultiplayerPasscodeGenButton.gameObject.activeSelf );
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public bool HasPasscode()
    {
        if ( MultiplayerPasscodeGenButton != null )
        {
            string passcode = MultiplayerPasscodeGenButton.GeneratedPasscode;
            
            // A code equal to the default counts as no passcode, so GetPasscodeString can return a
            // value even when HasPasscode is false.
            if( TelreVo.Multiplayer.NetworkPlayer.DEFAULT_PASSCODE.Equals( passcode ) == true )
                return false;
            else
                return true;
        }

        return false;
    }

    public string GetPasscodeString()
    {
        if ( MultiplayerPasscodeGenButton != null )
        {
            return MultiplayerPasscodeGenButton.GeneratedPasscode;
        }

        return TelreVo.Multiplayer.NetworkPlayer.DEFAULT_PASSCODE;
    }

    #region Test
    void OnTestGuestClicked(UIButton src)
    {
    }
    #endregion Test

    #region Event Callback

    void OnBtnCloseClicked(UIButton src)
    {
        // The handler is removed first so a repeated click cannot call GoToMain again.
        src.evClick -= OnBtnCloseClicked;

        MultiplayerManager.Instance.GoToMain( StartMapMusic );
    }

    void StartMapMusic()
    {
        // The playlist is only switched when it is not already the main one.
        if (AudioUtils.OnlyPlaylistController.PlaylistName == "bgm.of.full.course.main")
        {
            AudioUtils.PlayInSequence(true, "BGM_MAP_DEFAULT_00");
        }
        else
        {
            AudioUtils.OnlyPlaylistController.ChangePlaylist(
                "bgm.of.full.course.main", false);
            AudioUtils.PlayInSequence(true, "BGM_MAP_DEFAULT_00");
        }
    }
    #endregion Event Callback
}
