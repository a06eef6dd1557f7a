// Stands in for Master Audio's PlaylistController: the current playlist, song, queue and volume; no sound is played, so a song that doesn't loop ends at once.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaylistController : MonoBehaviour
	{
		public static PlaylistController Instance { get; private set; }

		private string playlistName = string.Empty;
		private MusicSetting currentSong;
		private float playlistVolume = 1.0f;
		private readonly Queue<string> queuedClips = new Queue<string>();
		private float fadeTarget = -1.0f;
		private float fadeSpeed;

		/// <summary>
		/// When a song ends with nothing queued, the next song of the playlist plays.
		/// </summary>
		public bool isAutoAdvance = true;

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
			queuedClips.Clear();
		}

		/// <summary>
		/// Plays the clip after the current song; at once when nothing plays.
		/// </summary>
		public void QueuePlaylistClip(string clipName)
		{
			if (currentSong == null)
			{
				TriggerPlaylistClip(clipName);
				return;
			}
			queuedClips.Enqueue(clipName);
		}

		public void FadeToVolume(float targetVolume, float fadeTime)
		{
			if (fadeTime <= 0.0f)
			{
				PlaylistVolume = targetVolume;
				fadeTarget = -1.0f;
				return;
			}
			fadeTarget = Mathf.Clamp01(targetVolume);
			fadeSpeed = Mathf.Abs(fadeTarget - playlistVolume) / fadeTime;
		}

		void Update()
		{
			if (fadeTarget >= 0.0f)
			{
				PlaylistVolume = Mathf.MoveTowards(playlistVolume, fadeTarget, fadeSpeed * Time.deltaTime);
				if (playlistVolume == fadeTarget)
				{
					fadeTarget = -1.0f;
				}
			}
			if (currentSong == null || currentSong.isLoop)
			{
				return;
			}
			if (queuedClips.Count > 0)
			{
				TriggerPlaylistClip(queuedClips.Dequeue());
				return;
			}
			List<MusicSetting> songs = MasterAudio.GrabPlaylist(playlistName).MusicSettings;
			int next = songs.IndexOf(currentSong) + 1;
			currentSong = isAutoAdvance && next < songs.Count ? songs[next] : null;
		}
	}
}
