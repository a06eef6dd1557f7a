/*
 * Starts the app. Run first initializes the shared services in a fixed order and clears the
 * stay-offline preference. It then keeps the screen awake and plays the intro movie between two
 * analytics events. Finally it opens the tutorial stage if the tutorial has never been played,
 * otherwise the Main scene.
 */
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer.Bluetooth;
using UnityEngine;

public class Bootloader : MonoBehaviour
{
    public void Run()
    {
        Bootup();
        PlayerPreference.Delete(PlayerPreference.ePreferences.stayoffline);
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // turn off auto-lock..
        TelreVo.Analytics.LogEvent("INTRO_CINEMATIC", 1);
        PlayMovie();
        TelreVo.Analytics.LogEvent("INTRO_CINEMATIC_COMPLETE", 1);
        if (!PlayerPreference.HasKey(PlayerPreference.ePreferences.playedTutorial))   // hasn't played tutorial yet
        {
            TelreVo.Analytics.LogEvent("TUTORIAL_LOAD", 1);
            GameStateManager.Instance.LoadStageTutorial(true);
        }
        else
        {
            GameStateManager.Instance.LoadSceneTransition("Main", new WorldGameState(), true);
        }
    }

    void PlayMovie()
    {
		// Playback is skipped only when both music and sound are muted; the completion event is
		// still logged afterwards.
		if (AudioUtils.IsMusicMuted() && AudioUtils.IsSoundMuted())
			return;

        Handheld.PlayFullScreenMovie("Opening.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
    }

    void Bootup()
    {
        PlayerHelper.IsRunFromEditor = false;
        AudioUtils.AppIsShuttingDown(false);
        Connection.Instance.Initialize();
        Social.Instance.Initialize();
        GameData.CreateInstance();
        GameDataCommon.InitializeProtobufEnumPassthru();
        BtManager.Instance.Initialize();
        TelreVo.Analytics.StartSession();
    }
}
