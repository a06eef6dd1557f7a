/*
 * An unlock condition that counts treasure boxes added during the stage, and is met once the count
 * reaches the first argument. OnCreate subscribes to TreasureBoxAddedEvent and Clear unsubscribes.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class UnlockCondition_URT_TREASUREBOX_COUNT : UnlockCondition
	{
		private int curCount;
		private int reqCount;

		public UnlockCondition_URT_TREASUREBOX_COUNT ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				reqCount = int.Parse (value);

			Stage.Current.Logic.TreasureBoxAddedEvent += OnTreasureBoxAdd;
		}

		public override void Clear ()
		{
			Stage.Current.Logic.TreasureBoxAddedEvent -= OnTreasureBoxAdd;
		}

		private void OnTreasureBoxAdd ()
		{
            // Every event adds exactly one, regardless of what the box is.
            curCount ++;
			CheckCondition ();
		}

		public override void Unlock ()
		{
			// With no argument, reqCount is 0, so the first added box meets the condition.
			if (curCount >= reqCount)
				isUnlocked = true;
		}

		public override float GetCurrentProgress ()
		{
			return (float)curCount;
		}
	}
}
