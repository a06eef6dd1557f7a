using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Flashes what happens to the players of a multiplayer stage (a wave taken or defeated, a
	/// rescue, a death) through the HUD's text flasher: the player's name, with the wave number
	/// where there is one. The local player's own events are flashed without a name.
	/// </summary>
	public static class MultiplayerHintFlasher
	{
		static void Flash(bool isMe, string playerName, int wave)
		{
			if (Hud.Instance == null || Hud.Instance.textFlasher == null)
				return;
			string text = isMe || string.IsNullOrEmpty(playerName) ? string.Empty : playerName;
			if (wave > 0)
				text = string.IsNullOrEmpty(text) ? wave.ToString() : text + " " + wave;
			if (string.IsNullOrEmpty(text))
				return;
			Hud.Instance.textFlasher.Play(text);
		}

		public static void OnPlayerIntroWave(bool isMe, int wave, string playerName)
		{
			Flash(isMe, playerName, wave);
		}

		public static void OnPlayerNextWave(bool showContinue, int wave, string playerName, bool isLast, bool bossEngaged)
		{
			if (showContinue)
				return;
			Flash(false, playerName, wave);
		}

		public static void OnDefeatWave(bool isMe, int waveId, string playerName, bool isBoss)
		{
			Flash(isMe, playerName, waveId + 1);
		}

		public static void OnRescueBombUsed(bool isMe, string playerName)
		{
			Flash(isMe, playerName, 0);
		}

		public static void OnRescueComplete(bool isMe, string playerName)
		{
			Flash(isMe, playerName, 0);
		}

		public static void OnPlayerDied(bool isMe, string playerName)
		{
			Flash(isMe, playerName, 0);
		}
	}
}
