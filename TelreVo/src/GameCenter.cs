/*
 * Signs the player in through the Google Play connection and ties that identity to the game server
 * account. Authenticate registers connection and player listeners, then either connects or, when
 * already connected, starts loading the player directly. A successful player load builds a
 * prefixed HMAC id and, when it differs from the one in the user state, sends a validation
 * request. The validation status decides between marking the account linked, switching to an error
 * game state, or showing a popup whose confirm button sends a link request that reboots the game
 * on success.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Net;
using TelreVo.Game.Shared;

public class GameCenter : MonoBehaviour
{

    public class AchievementNode
    {
        public string gcId;
        public float val;
    }

    /// <summary>
    /// ValidateGameCenter sets this and nothing in this class clears it, so once a validation
    /// request has gone out, later player-loaded callbacks neither raise PlayerAuthenticatedEvent
    /// nor validate again.
    /// </summary>
    bool RequestSent = false;

    public static event System.Action PlayerAuthenticatedEvent;
    public static event System.Action<string> PlayerFailedToAuthenticateEvent;

    public static GameCenter Instance { get; private set; }
    public bool Linked { get; private set; }

    /// <summary>
    /// Maps a raw player id to the id the server stores by taking an HMAC of it through
    /// ServiceClient.GetHmac. The same input yields the same output, so the result can be compared
    /// with the stored value.
    /// </summary>
    public string GameCenterIdToServerId(string gcId)
    {
        return ServiceClient.GetHmac(gcId, "YOUR_HMAC_KEY");
    }

    /// <summary>
    /// Builds the id sent to the server from the prefix "gp_" and the HMAC of the Google Play
    /// player id, so the player must be loaded before this is called.
    /// </summary>
    private string GetGameCenterId()
    {
        return "gp_" + GameCenterIdToServerId(Singletone<GooglePlayManager>.instance.player.id);
    }

    /// <summary>
    /// Only the first instance becomes Instance; a later one leaves the existing Instance and its
    /// Linked state untouched.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Linked = false;
        }
    }

    /// <summary>
    /// Listeners are added before connecting so that the connected and loaded events are handled.
    /// When the state is already connected, the connected handler is called directly instead of
    /// connect, so player loading still starts.
    /// </summary>
    public void Authenticate()
    {
        Singletone<GooglePlayConnection>.instance.addEventListener(
            "player_connected", OnGooglePlayPlayerConnected);
        Singletone<GooglePlayConnection>.instance.addEventListener(
            "player_disconnected", OnGooglePlayPlayerDisconnected);
        Singletone<GooglePlayManager>.instance.addEventListener(
            "player_loaded", OnGooglePlayPlayerInfoLoaded);
        Singletone<GooglePlayConnection>.instance.start(3);
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            OnGooglePlayPlayerConnected();
        }
        else
        {
            Singletone<GooglePlayConnection>.instance.connect();
        }
    }

    /// <summary>
    /// Removes the three listeners added in Authenticate, skipping each singleton whose IsDestroyed
    /// flag is set.
    /// </summary>
    void OnDestroy()
    {
        if (!Singletone<GooglePlayConnection>.IsDestroyed)
        {
            Singletone<GooglePlayConnection>.instance.removeEventListener(
                "player_connected", OnGooglePlayPlayerConnected);
            Singletone<GooglePlayConnection>.instance.removeEventListener(
                "player_disconnected", OnGooglePlayPlayerDisconnected);
        }
        if (!Singletone<GooglePlayManager>.IsDestroyed)
        {
            Singletone<GooglePlayManager>.instance.removeEventListener(
                "player_loaded", OnGooglePlayPlayerInfoLoaded);
        }
    }

    /// <summary>
    /// Runs after the player info loads successfully. It raises PlayerAuthenticatedEvent, then
    /// validates only when the derived id differs from UserState.GameCenterId; a matching id leaves
    /// Linked unchanged.
    /// </summary>
    private void OnPlayerAuthenticated()
    {
        if (RequestSent == true)
            return;

        if (PlayerAuthenticatedEvent != null)
        {
            PlayerAuthenticatedEvent();
        }

        string gcId = GetGameCenterId();
        if (Player.Instance.UserState.GameCenterId != gcId)
        {
            ValidateGameCenter(gcId);
        }
    }

    private void OnPlayerFailedToAuthenticate(string error)
    {
        if (PlayerFailedToAuthenticateEvent != null)
        {
            PlayerFailedToAuthenticateEvent(error);
        }
    }

    public void ValidateGameCenter(string gcId)
    {
        RequestSent = true;
        Connection.Instance.Server.ValidateGameCenter(gcId, Connection.Instance.Password,
            (Response result) =>
            {
                OnValidateGameCenter(result.Object as GetPlayerByGameCenterResponseDto);
            });
    }

    /// <summary>
    /// Any status other than the four handled here is ignored. Both popup branches use the same
    /// link and continue buttons and the same OnDialogResponse handler, and differ only in title
    /// and message; GCFound also needs a non-empty Id.
    /// </summary>
    void OnValidateGameCenter(GetPlayerByGameCenterResponseDto result)
    {
        if (result.Status == OperationStatus.Success)
        {
            Linked = true;
        }
        else if (result.Status == OperationStatus.Failure)
        {
            GameStateManager.Instance.SetErrorGameState(
              "Validation Error",
              "Account switch failed",
              "Restart");
        }
        else if (result.Status == OperationStatus.GCFound && result.Id != string.Empty)
        {
            string title = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationTitle);
            string message = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationMessage);
            string confirmButton = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationLink);
            string denyButton = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationContinueWith);

            UIModalPopup.Show(title, message, confirmButton, denyButton, OnDialogResponse);
        }
        else if (result.Status == OperationStatus.SwapFbAccount)
        {
            string title = GameData.Instance.Localization.Get(eLocalizationId.GooglePlayAccountAssociationTitle);
            string message = GameData.Instance.Localization.Get(eLocalizationId.GooglePlayAccountAssociationMessage);
            string confirmButton = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationLink);
            string denyButton = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationContinueWith);

            UIModalPopup.Show(title, message, confirmButton, denyButton, OnDialogResponse);
        }
    }

    /// <summary>
    /// The chosen button is identified by comparing its label with the localized link text, so any
    /// other label, including the continue button, sends nothing. A dropped connection at this
    /// point is treated as a failed account switch.
    /// </summary>
    void OnDialogResponse(string btnLabel)
    {
        if (!IsPlayerAuthenticated())
        {
            GameStateManager.Instance.SetErrorGameState(
              "Validation Error",
              "Account switch failed",
              "Restart");
            return;
        }

        string confirmButton = GameData.Instance.Localization.Get(eLocalizationId.GameCenterAccountAssociationLink);
        if (btnLabel == confirmButton)
        {
            Connection.Instance.Server.LinkGameCenter(GetGameCenterId(), Connection.Instance.Password,
                (Response result) =>
                {
                    OnLinkComplete(result.Object as LinkGameCenterResponseDto);
                });
        }
    }

    /// <summary>
    /// Only Success is acted on: Linked is set and the game state manager reboots.
    /// </summary>
    void OnLinkComplete(LinkGameCenterResponseDto result)
    {
        if (result.Status == OperationStatus.Success)
        {
            Linked = true;
            GameStateManager.Instance.Reboot();
        }
    }

    /// <summary>
    /// Reflects the current connection state only, not whether the player info has loaded.
    /// </summary>
    public bool IsPlayerAuthenticated()
    {
        return GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED;
    }

    /// <summary>
    /// Requests the player info; the player_loaded listener registered in Authenticate handles the
    /// result.
    /// </summary>
    private void OnGooglePlayPlayerConnected()
    {
        Singletone<GooglePlayManager>.instance.loadPlayer();
    }
    private void OnGooglePlayPlayerDisconnected()
    {
    }
    /// <summary>
    /// Routes the load result: success continues to validation, and failure forwards the result
    /// message to PlayerFailedToAuthenticateEvent subscribers.
    /// </summary>
    private void OnGooglePlayPlayerInfoLoaded(CEvent e)
    {
        GooglePlayResult result = e.data as GooglePlayResult;
        if (result.isSuccess)
        {
            this.OnPlayerAuthenticated();
        }
        else
        {
            this.OnPlayerFailedToAuthenticate(result.message);
        }
    }
}
