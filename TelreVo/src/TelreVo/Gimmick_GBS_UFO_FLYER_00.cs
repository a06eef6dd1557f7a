/*
 * Adds itself to the stage logic's UFO list and records the stage it was created in. CheckSpawn
 * places a UFO element carrying these properties at a random off-screen point when the caller's
 * trigger type matches the configured one and that trigger's stage counter reaches TriggerValue.
 * It then counts the spawn and returns true.
 */
using TelreVo.Game.Shared;
using TelreVo;
using UnityEngine;

namespace TelreVo
{
	public class Gimmick_GBS_UFO_FLYER_00 : Gimmick
	{
		private eStageId BelongStageId;

		public Gimmick_GBS_UFO_FLYER_00()
		{
		}

		public override void Initialize()
		{
			base.Initialize();
			BelongStageId = Stage.Current.Resource.Id;
			Stage.Current.Logic.Ufos.Add(this);
		}

		public bool CheckSpawn(eUFOTriggerTypeId triggerType)
		{
			// Only spawn in the stage this gimmick belongs to
			Stage stage = Stage.Current;
			// A gimmick created for one stage never spawns in another, even though it stays in the
			// list.
			if (stage.Resource.Id != BelongStageId)
				return false;

			var props = (GimmickProps_GBS_UFO_FLYER_00)Props;
			if (props == null)
				return false;

			bool check = false;

			if(props.TriggerType != triggerType)
				return false;

			switch(props.TriggerType)
			{
				case eUFOTriggerTypeId.TRIGGER_TIME:
					if(stage.State == StageState.Play && (stage.TimeSinceStageStart >= props.TriggerValue))
						check = true;
					break;
				case eUFOTriggerTypeId.TRIGGER_MONSTER_DEFEAT:
					if(stage.GetCollectedCount() >= (int)props.TriggerValue)
						check = true;
					break;
				case eUFOTriggerTypeId.TRIGGER_UFO_DEFEAT:
					if(stage.UFORemovedCount >= (int)props.TriggerValue)
						check = true;
					break;
				case eUFOTriggerTypeId.TRIGGER_JET_COUNT:
					int matchedBlock = 0;
					// Sums both columns of the hero attack counts for rows 1 to 5, leaving row 0
					// out. TriggerValue is truncated to an int, so a value of 2.9 needs only 2.
					for (int i = 1; i < 6; i++)
					{
						matchedBlock += stage.ElementHeroAttackCount[i, 0];
						matchedBlock += stage.ElementHeroAttackCount[i, 1];
					}
					if (matchedBlock >= (int)props.TriggerValue)
						check = true;
					break;
			}
			if(check)
			{
				Vector3 pos = FluidUICamera.GetFluidUICamera().GetRandomPointOffScreen(Stage.Current.Rand.Rand);
				pos.z = UIDepthDefinition.UFO;
				Stage.Current.AddElement(BlockPool.Instance.ufoTemplate, pos, props);
				stage.UFOSpawnedCount++;
				return true;
			}
			return false;
		}
	}
}
