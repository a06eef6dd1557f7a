/*
 * Lets the player choose after a failed request: staying offline reboots the game, while retrying
 * clears the stay-offline preference, resends the failed request and pops this state. The button
 * callbacks only set flags, and Update acts on them once no panel transition is playing.
 */
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

public class OfflineRetryGameState : GameState {
    
    public Request failedRequest {
        get;
        set;
    }
    
    public ErrorResponse errorResponse {
        get;
        set;
    }
    
    private bool WaitForAsyncEnd;
    private bool Retry;
    private bool Reboot;
    
    public OfflineRetryGameState() {
        // This is true when GameStateManager has an async load that is still running at
        // construction time; Update drops that reference once the load finishes.
        WaitForAsyncEnd = (GameStateManager.Instance.async != null && !GameStateManager.Instance.async.isDone);
        Retry = false;
        Reboot = false;
    }

    public override void OnFocus() {
        GuiHelper.ShowConnectionOfflineOption(ResponseStayOffline, ResponseRetry, false,false);
    }
    
    private void ResponseRetry() {
        PlayerPreference.Set(PlayerPreference.ePreferences.stayoffline, "false");
        Retry = true;
    }
    
    private void ResponseStayOffline() {
        Reboot = true;
    }
    
    public override void Update(float deltaT) { 
        base.Update(deltaT);
        
        if (GuiManager.Instance != null && GuiManager.Instance.isPanelTransitionPlaying)
            return;
        
        if (WaitForAsyncEnd && GameStateManager.Instance.async.isDone) {
            WaitForAsyncEnd = false;
            GameStateManager.Instance.async = null;
        }
        
        // Reboot is checked before Retry, so it wins if both flags are set.
        if (Reboot) {
            Reboot = false;
            GameStateManager.Instance.Reboot();
            return;
        }
        
        if (!Retry) {
            return;
        }
        
        Retry = false;
        Connection.Instance.RetryErrorRequest();
        GameStateManager.Instance.Pop();
    }
}
