/*
 * An unlock condition that is met once the score in one given stage reaches the required value.
 * The properties class supplies the editor fields for the score and the stage. OnCreate subscribes
 * to ScoreChangedEvent and Clear unsubscribes. The condition is checked on each score change,
 * using the current stage's own score rather than the value the event passes in.
 */
using System;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class UnlockProps_URT_STAGE_SCORE : UnlockProperties
	{
		[EditorInt("Score", 0, int.MaxValue)]
		public int Score { get; set; }
		public eStageId Stage { get; set; }
	}

	// args: score, stageid
	public class UnlockCondition_URT_STAGE_SCORE : UnlockCondition
	{
		private int reqScore;
		private eStageId stageId;

		public UnlockCondition_URT_STAGE_SCORE ()
		{
		}

		public override void OnCreate ()
		{
			string value = GetValue (0);
			if (string.IsNullOrEmpty (value) == false)
				reqScore = Int32.Parse (value); 

			value = GetValue (1);
			if (string.IsNullOrEmpty (value) == false)
				DrUtils.GetEnum<eStageId> (out stageId, value, false);

			Stage.Current.Logic.ScoreChangedEvent += OnScoreChanged;
		}

		public override void Clear ()
		{
			Stage.Current.Logic.ScoreChangedEvent -= OnScoreChanged;
		}

		private void OnScoreChanged (int score)
		{
			CheckCondition ();
		}

		public override void Unlock ()
		{
			// Both tests must hold: the current stage is the configured one, and its score is at
			// least reqScore.
			if (Stage.Current.Resource.Id == stageId && Stage.Current.Score >= reqScore)
				isUnlocked = true;
		}

		public override float GetCurrentProgress ()
		{
			// Reports the raw score, not a fraction of the requirement, and reports 0 in any other
			// stage.
			if (Stage.Current.Resource.Id == stageId)
				return Stage.Current.Score;
			else
				return 0f;
		}
	}
}
