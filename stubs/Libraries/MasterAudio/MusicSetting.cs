// Stands in for Master Audio's MusicSetting: one song of a playlist, as a clip or a resource path.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MusicSetting
	{
		public string songName;
		public string resourceFileName;
		public AudioClip clip;
		public MasterAudio.AudioLocation audLocation = MasterAudio.AudioLocation.Clip;
		public bool isExpanded;
		public bool isLoop;
		public float pitch = 1.0f;
		public float volume = 1.0f;
	}
}
