/*
 * Unlocks once the stage score reaches the configured threshold, rechecking on every score change.
 */
namespace TelreVo
{
    // "URT_SCORE,2000"
    public class UnlockCondition_URT_SCORE : UnlockCondition
    {
		private int reqScore;     //조건 클리어 점수

        public UnlockCondition_URT_SCORE()
        {
       
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqScore = int.Parse(var); 

            Stage.Current.Logic.ScoreChangedEvent += OnScoreChanged;
        }

        public override void Clear()
        {
            Stage.Current.Logic.ScoreChangedEvent -= OnScoreChanged;
        }

        /// <summary>
        /// The passed score is not used; Unlock reads Stage.Current.Score instead.
        /// </summary>
        void OnScoreChanged(int score)
        {
            CheckCondition();
        }

        public override void Unlock()
        {
            if (Stage.Current.Score >= reqScore)
                isUnlocked = true;
        }

		public override float GetCurrentProgress()
		{
			// Progress is the live stage score, not a stored count.
			return Stage.Current.Score;
		}
    }
}
