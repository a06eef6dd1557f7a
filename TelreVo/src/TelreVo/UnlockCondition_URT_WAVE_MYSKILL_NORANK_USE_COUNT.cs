/*
 * An unlock condition that counts skill-bar activations during one chosen monster wave. It is met
 * once the count reaches the required value. OnCreate subscribes to SkillActivateEvent and Clear
 * unsubscribes.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	// arg1: reqCount
	// arg2: wave number (1-based)
	public class UnlockCondition_URT_WAVE_MYSKILL_NORANK_USE_COUNT : UnlockCondition
	{
		private int reqCount;
		private int currentCount;
		private int waveID;

		public UnlockCondition_URT_WAVE_MYSKILL_NORANK_USE_COUNT ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				reqCount = int.Parse (value);

			value = GetValue (1);
			if (string.IsNullOrEmpty (value) == false)
				waveID = int.Parse (value) - 1;
			
			Stage.Current.SkillBar.SkillActivateEvent += OnSkillActivated;
		}

		public override void Clear ()
		{
			Stage.Current.SkillBar.SkillActivateEvent -= OnSkillActivated;
		}

		private void OnSkillActivated (int rank)
		{
			// The rank is not checked; any activation during the chosen wave counts.
			if (Stage.Current.CurrentMonsterWaveIndex == waveID) {
				currentCount ++;

				CheckCondition ();
				// Both the check and the partial-progress event fire only for activations within
				// the chosen wave.
				TriggerPartialConditionMetEvent ();
			}
		}

		public override void Unlock ()
		{
			if (currentCount >= reqCount)
				isUnlocked = true;
		}

		public override float GetCurrentProgress ()
		{
			return (float)currentCount;
		}
	}
}
