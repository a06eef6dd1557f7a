using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

/// <summary>
/// The game's calls into Master Audio: sound events, the playlist controller's songs and the mute
/// preferences (PlayerPreference's soundMuted and musicMuted, which the boot reads too).
/// </summary>
public static class AudioUtils
{
	private const float PlaylistFadeTime = 1.0f;

	private static bool isShuttingDown;

	public static PlaylistController OnlyPlaylistController
	{
		get { return MasterAudio.OnlyPlaylistController; }
	}

	public static bool MixerMuted
	{
		get { return MasterAudio.MixerMuted; }
		set { MasterAudio.MixerMuted = value; }
	}

	public static bool PlaylistsMuted
	{
		get { return MasterAudio.PlaylistsMuted; }
		set { MasterAudio.PlaylistsMuted = value; }
	}

	/// <summary>
	/// The saved preference, so it can be asked before the audio is loaded.
	/// </summary>
	public static bool IsSoundMuted()
	{
		bool muted;
		return bool.TryParse(PlayerPreference.Get(PlayerPreference.ePreferences.soundMuted), out muted) && muted;
	}

	public static bool IsMusicMuted()
	{
		bool muted;
		return bool.TryParse(PlayerPreference.Get(PlayerPreference.ePreferences.musicMuted), out muted) && muted;
	}

	public static void LoadPreferences()
	{
		MixerMuted = IsSoundMuted();
		PlaylistsMuted = IsMusicMuted();
	}

	public static void SavePreferences()
	{
		PlayerPreference.Set(PlayerPreference.ePreferences.soundMuted, MixerMuted.ToString());
		PlayerPreference.Set(PlayerPreference.ePreferences.musicMuted, PlaylistsMuted.ToString());
	}

	/// <summary>
	/// While the app shuts down (or reboots) no sound event is fired.
	/// </summary>
	public static void AppIsShuttingDown(bool shuttingDown)
	{
		isShuttingDown = shuttingDown;
	}

	public static void FireCustomEvent(string eventName)
	{
		FireCustomEvent(eventName, 0f);
	}

	/// <summary>
	/// Fires the event after delay seconds (at once when zero).
	/// </summary>
	public static void FireCustomEvent(string eventName, float delay)
	{
		if (isShuttingDown || string.IsNullOrEmpty(eventName))
		{
			return;
		}
		if (delay > 0f)
		{
			MasterAudio.Instance.StartCoroutine(FireCustomEventAfter(eventName, delay));
			return;
		}
		MasterAudio.FireCustomEvent(eventName, Vector3.zero);
	}

	private static IEnumerator FireCustomEventAfter(string eventName, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (!isShuttingDown)
		{
			MasterAudio.FireCustomEvent(eventName, Vector3.zero);
		}
	}

	public static void StopAllOfSound(string soundGroupName)
	{
		MasterAudio.StopAllOfSound(soundGroupName);
	}

	public static void StopBus(string busName)
	{
		MasterAudio.StopBus(busName);
	}

	/// <summary>
	/// Plays the clips of the current playlist one after another. stopPlaylist cuts the current
	/// song and starts the first clip now; otherwise the clips follow the current song.
	/// </summary>
	public static void PlayInSequence(bool stopPlaylist, params string[] clipNames)
	{
		PlaylistController controller = OnlyPlaylistController;
		int first = 0;
		if (stopPlaylist && clipNames.Length > 0)
		{
			controller.TriggerPlaylistClip(clipNames[0]);
			first = 1;
		}
		for (int i = first; i < clipNames.Length; i++)
		{
			controller.QueuePlaylistClip(clipNames[i]);
		}
	}

	/// <summary>
	/// Switches to the playlist without playing its first song, then plays the clips from it.
	/// </summary>
	public static void PlayNewSequence(string playlistName, string[] clipNames)
	{
		OnlyPlaylistController.ChangePlaylist(playlistName, false);
		PlayInSequence(true, clipNames);
	}

	public static void ChangePlaylist(string playlistName)
	{
		OnlyPlaylistController.ChangePlaylist(playlistName);
	}

	public static void PlaylistAutoAdvance(bool autoAdvance)
	{
		OnlyPlaylistController.isAutoAdvance = autoAdvance;
	}

	public static void StopMusic()
	{
		OnlyPlaylistController.StopPlaylist();
	}

	public static void FadeInPlaylist()
	{
		OnlyPlaylistController.FadeToVolume(1.0f, PlaylistFadeTime);
	}

	public static void FadeOutPlaylist()
	{
		OnlyPlaylistController.FadeToVolume(0.0f, PlaylistFadeTime);
	}
}
