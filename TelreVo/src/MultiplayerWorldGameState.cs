/*
 * Runs the multiplayer world screen as a game state. Preload marks the world as multiplayer,
 * initializes it and removes the world camera's culling mask from GUI selection; in join mode it
 * also opens the multiplayer room panel over the current UI. OnFocus adds that mask back, enables
 * input, picks the map music for the selected mode and refreshes the HUD and GUI cache. Each frame
 * the world is ticked, and returning to the foreground clears notifications and suppresses a
 * reboot.
 */
using UnityEngine;

public class MultiplayerWorldGameState : GameState
{
    public MultiplayerWorldGameState()
    {
    }

    public override void Preload()
    {
        World.IsMultiplayer = true;
        World.Instance.Initialize();
        // Selection is masked out while loading; OnFocus adds the same mask back, so the two calls
        // stay paired.
        GuiManager.Instance.RemoveSelectionMask(World.Instance.worldCamera.cullingMask);

        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.JOIN)
        {
            GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_ROOM, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        }
    }

    public override void OnFocus()
    {
        base.OnFocus();

        var inputManager = TelreVo.InputManager.Instance;
        if (inputManager != null)
        {
            TelreVo.InputManager.Instance.Enabled = true;
        }

        GuiManager.Instance.AddSelectionMask(World.Instance.worldCamera.cullingMask);

        if (World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.JOIN)
        {
            // Join mode shows the room panel opened in Preload, so map music is stopped; other
            // modes start it with a false argument.
            TelreVo.Multiplayer.MultiplayerManager.Instance.StopMultiplayerMapMusic();
        }
        else
        {
            TelreVo.Multiplayer.MultiplayerManager.Instance.StartMultiplayerMapMusic(false);
        }

        AudioUtils.OnlyPlaylistController.PlaylistVolume = 1.0f;
        AudioUtils.PlaylistAutoAdvance(true);

        WorldHud.Refresh();
        GuiManager.Instance.RefreshCache();
    }

    public override void Update(float deltaT)
    {
        World.Instance.Tick(deltaT);
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        Notifier.Clear();
        // Resuming never reboots from this state; pending notifications are cleared instead.
        cancelReboot = true;
    }

    public override void OnApplicationWillResignActive(string param)
    {
        base.OnApplicationWillResignActive(param);
    }

    public override void OnDestroy()
    {
    }
}
