/*
 * An unlock condition that is met once the star stick count reported by StarStickUnlockEvent
 * reaches the required count. OnCreate subscribes to the event and Clear unsubscribes.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	// arg1: reqCount
	public class UnlockCondition_URT_STARSTICK_COUNT : UnlockCondition
	{
		private int reqCount;
		private int currentCount;

		public UnlockCondition_URT_STARSTICK_COUNT ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				reqCount = int.Parse (value);

			Stage.Current.Logic.StarStickUnlockEvent += OnStarStickUnlocked;
		}

		public override void Clear ()
		{
			Stage.Current.Logic.StarStickUnlockEvent -= OnStarStickUnlocked;
		}

		private void OnStarStickUnlocked (int starStickCount)
		{
			// Takes the count the event reports instead of adding to it, so the progress shows the
			// latest value.
			currentCount = starStickCount;
			CheckCondition ();
		}

		public override void Unlock ()
		{
			// With no argument, reqCount is 0, and the first event then meets the condition.
			if (currentCount >= reqCount)
				isUnlocked = true;
		}

		public override float GetCurrentProgress ()
		{
			return (float)currentCount;
		}
	}
}
