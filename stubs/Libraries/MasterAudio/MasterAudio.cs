// Stands in for Master Audio's MasterAudio: keeps the playlists, their songs and the volumes; no sound is played.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public enum AudioLocation
		{
			Clip,
			ResourceFile
		}

		public class Playlist
		{
			public enum CrossfadeTimeMode
			{
				UseMasterSetting,
				Override
			}

			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
			public CrossfadeTimeMode crossfadeMode = CrossfadeTimeMode.UseMasterSetting;
			public float crossFadeTime = 1.0f;
		}

		private static MasterAudio instance;
		private static float playlistMasterVolume = 1.0f;
		private static readonly List<Playlist> musicPlaylists = new List<Playlist>();
		private static readonly List<string> playingSounds = new List<string>();

		public float DuckedVolumeMultiplier = 0.0f;

		/// <summary>
		/// The scene's MasterAudio, made and kept across scenes when there is none.
		/// </summary>
		public static MasterAudio Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject gameObject = new GameObject("MasterAudio");
					DontDestroyOnLoad(gameObject);
					instance = gameObject.AddComponent<MasterAudio>();
				}
				return instance;
			}
		}

		public static float PlaylistMasterVolume
		{
			get { return playlistMasterVolume; }
			set { playlistMasterVolume = Mathf.Clamp01(value); }
		}

		/// <summary>
		/// Mutes every sound group: custom events start no sound while it is set.
		/// </summary>
		public static bool MixerMuted { get; set; }

		public static bool PlaylistsMuted { get; set; }

		/// <summary>
		/// The sole playlist controller, named "PlaylistController", made and kept across scenes when there is none.
		/// </summary>
		public static PlaylistController OnlyPlaylistController
		{
			get
			{
				PlaylistController controller = PlaylistController.Instance;
				if (controller == null)
				{
					GameObject gameObject = new GameObject("PlaylistController");
					DontDestroyOnLoad(gameObject);
					controller = gameObject.AddComponent<PlaylistController>();
				}
				return controller;
			}
		}

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
		}

		/// <summary>
		/// The playlist of that name; the first grab of a name makes it, empty.
		/// </summary>
		public static Playlist GrabPlaylist(string playlistName)
		{
			Playlist playlist = musicPlaylists.Find(p => p.playlistName == playlistName);
			if (playlist == null)
			{
				playlist = new Playlist();
				playlist.playlistName = playlistName;
				musicPlaylists.Add(playlist);
			}
			return playlist;
		}

		public static void AddSongToPlaylist(string playlistName, AudioClip song, bool loopSong = false)
		{
			Playlist playlist = GrabPlaylist(playlistName);
			playlist.MusicSettings.Add(new MusicSetting {
				songName = song != null ? song.name : string.Empty,
				clip = song,
				audLocation = AudioLocation.Clip,
				isLoop = loopSong,
				pitch = 1.0f,
				volume = 1.0f
			});
		}

		/// <summary>
		/// Starts the sound group named after the event (no sound is heard), unless the mixer is muted.
		/// </summary>
		public static void FireCustomEvent(string customEventName, Vector3 originPoint)
		{
			if (!MixerMuted)
			{
				playingSounds.Add(customEventName);
			}
		}

		public static void StopAllOfSound(string soundGroupName)
		{
			playingSounds.RemoveAll(s => s == soundGroupName);
		}

		/// <summary>
		/// No buses are set up here, so every sound group is on the one bus that this stops.
		/// </summary>
		public static void StopBus(string busName)
		{
			playingSounds.Clear();
		}

		/// <summary>
		/// Stops the playlist controller's song.
		/// </summary>
		public static void StopEverything()
		{
			if (PlaylistController.Instance != null)
			{
				PlaylistController.Instance.StopPlaylist();
			}
		}
	}
}
