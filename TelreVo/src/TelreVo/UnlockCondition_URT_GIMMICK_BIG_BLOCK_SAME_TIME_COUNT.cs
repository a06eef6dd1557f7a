/*
 * Counts big hero block pieces removed by the same attack, keyed by DamageMetadata.Id, and unlocks
 * when one attack removes the required number (default 2). Removals reported while a different
 * stage id is current than at creation are ignored.
 */
namespace TelreVo {
using TelreVo.Game.Shared;
using UnityEngine;

public class UnlockCondition_URT_GIMMICK_BIG_BLOCK_SAME_TIME_COUNT : UnlockCondition
{
	private int numBlockReqCount = 2;
	private int curCount;
	private Group lastGroup;
	private eStageId BelongStageId;

	private string lastAttack = string.Empty;

	public UnlockCondition_URT_GIMMICK_BIG_BLOCK_SAME_TIME_COUNT() : base()
	{
	}

	public override void OnCreate()
	{
		string val = GetValue(0);
		if (!string.IsNullOrEmpty(val)) numBlockReqCount = int.Parse(val);
		
		Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
		BelongStageId = Stage.Current.Resource.Id;
	}

	public override void Clear()
	{
		Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
	}

	private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
	{
		if (Stage.Current.Resource.Id != BelongStageId) return;

		// A removal carrying the same group as the previous one is skipped, so consecutive blocks
		// from one group count once.
		if( group == lastGroup) return;

		lastGroup = group;
		if (block.ParentBlock !=null && block.ParentBlock is BigHeroBlock)
		{
			// A new attack id restarts the tally at 1 without calling CheckCondition, so the check
			// first runs on that attack's second block.
			if ( lastAttack == meta.Id )
			{
				curCount ++;
				CheckCondition();
			}
			else
			{
				lastAttack = meta.Id;
				curCount = 1;
			}
		}
	}

	public override void Unlock()
	{
		if (curCount >= numBlockReqCount)
		{
			isUnlocked = true;
		}
	}

	public override float GetCurrentProgress()
	{
		return 0;
	}
}
}
