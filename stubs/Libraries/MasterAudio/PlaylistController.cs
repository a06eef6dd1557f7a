// Stands in for Master Audio's PlaylistController: the current playlist, song and volume; no sound is played.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public static PlaylistController Instance { get; private set; }

		private string playlistName = string.Empty;
		private MusicSetting currentSong;
		private float playlistVolume = 1.0f;

		public string PlaylistName
		{
			get { return playlistName; }
		}

		public float PlaylistVolume
		{
			get { return playlistVolume; }
			set { playlistVolume = Mathf.Clamp01(value); }
		}

		void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		/// <summary>
		/// Switches to the named playlist, playing its first song when asked.
		/// </summary>
		public void ChangePlaylist(string newPlaylistName, bool playFirstClip = true)
		{
			playlistName = newPlaylistName;
			MasterAudio.Playlist playlist = MasterAudio.GrabPlaylist(newPlaylistName);
			currentSong = playFirstClip && playlist.MusicSettings.Count > 0 ? playlist.MusicSettings[0] : null;
		}

		/// <summary>
		/// Plays the song of that name from the current playlist; false when the playlist has none.
		/// </summary>
		public bool TriggerPlaylistClip(string clipName)
		{
			if (string.IsNullOrEmpty(playlistName))
			{
				return false;
			}
			MusicSetting song = MasterAudio.GrabPlaylist(playlistName).MusicSettings.Find(s => s.songName == clipName);
			if (song == null)
			{
				return false;
			}
			currentSong = song;
			return true;
		}

		public void StopPlaylist()
		{
			currentSong = null;
		}
	}
}
