/*
 * Base rules for a stage. Subclasses must report when the stage is done and when it is cleared.
 * They may override the virtual switches, which by default enable block dropping, star sticks,
 * fever and the ready-go intro and disable continues and the leader flag. The last three methods
 * read Stage.Current, so they need an active stage.
 */
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{
	public abstract class StageRules
	{
		public enum HintLevel
		{
			MonsterDead = 1
		}

		public abstract bool IsStageDone();
		public abstract bool IsStageCleared();

		public virtual bool IsBlockDroppingEnabled()
		{
			return true;
		}

		public virtual bool IsSecretStage()
		{
			return false;
		}

		public virtual bool AllowStarStickSpawning()
		{
			return true;
		}

		public virtual bool AllowStageContinue()
		{
			return false;
		}

		public virtual void CheckStageContinue()
		{
			return;
		}

		public virtual bool ShowLastHitEffect()
		{
			return true;
		}

		public virtual bool DisplayMatchStreakCounter()
		{
			return true;
		}

		public virtual bool AllowLeaderFlag()
		{
			return false;
		}

		public virtual bool AllowFever()
		{
			return true;
		}

		public virtual bool AllowSpawnElixirCoin()
		{
			return true;
		}

		public virtual bool ShowReadyGoIntro()
		{
			return true;
		}

		public virtual void OnSetupSlots(Stage stage)
		{
		}

		public virtual void Tick(float dt)
		{
			return;
		}

		// specific per-stage settings	
		public virtual bool GetHintLevel(int mask)
		{
			return false;
		}

		/// <summary>
		/// Monster tapping is off on the first tutorial stage; elsewhere it is on only once the
		/// stage's rank from its progression data is above zero.
		/// </summary>
		public virtual bool GetMonsterTapEnabled()
		{
			TelreVo.Game.Shared.eStageId stage = Stage.Current.Resource.Id;
			ProgressionStageDto stageData = Stage.Current.Progression;

			switch ((TelreVo.Game.Shared.eStageId)stage)
			{
				case TelreVo.Game.Shared.eStageId.SBS_AREA01_TUTORIAL_STAGE01:
					return false;
			}
			int rank = PlayerHelper.GetStageRank(stageData);
			return (rank > 0);
		}

		/// <summary>
		/// Treasure gets 1 health in area ABS_AREA02_00 and 3 in every other area.
		/// </summary>
		public virtual int GetTreasureMaxHealth()
		{
			TelreVo.Game.Shared.eStageId curStageId = Stage.Current.Resource.Id;			
			TelreVo.Game.Shared.eAreaId areaId = PlayerHelper.GetAreaFromStage(curStageId, GameData.Instance.ProgressionData);
			switch ((TelreVo.Game.Shared.eAreaId)areaId)
			{		
			case TelreVo.Game.Shared.eAreaId.ABS_AREA02_00:
				return 1;
			}
			return 3;
		}

		/// <summary>
		/// True only in area ABS_AREA02_00 while the stage rank is still 0; the tutorial stage
		/// returns false before the area lookup.
		/// </summary>
		public virtual bool GetTechnicalFeedbackEnabled()
		{
			TelreVo.Game.Shared.eStageId curStageId = Stage.Current.Resource.Id;
			if (curStageId == TelreVo.Game.Shared.eStageId.SBS_AREA01_TUTORIAL_STAGE01)
			{
				return false;
			}
			TelreVo.Game.Shared.eAreaId areaId = PlayerHelper.GetAreaFromStage(curStageId, GameData.Instance.ProgressionData);
			int rank = PlayerHelper.GetStageRank(Stage.Current.Progression);
			return areaId == TelreVo.Game.Shared.eAreaId.ABS_AREA02_00 && rank == 0;
		}
	}
}
