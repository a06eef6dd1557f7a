/*
 * Score block that is never matched. When removed, it awards juice points for every character in
 * the clearing group.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class JuiceBlock : BombBlock
	{
		public JuiceBlock()
			: base(BlockType.BTY_SCORE)
		{

		}

		public override void Initialize(BlockId id, BlockProperties props)
		{
			base.Initialize(id, props);
			IsMatchingEnabled = false;
		}

		public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
		{
			base.OnRemoved(group, blockIndex, subBlockIndex);

			var stage = Stage.Current;
			var record = stage.Logic.StageScore.RequestRecord();
			var totalCharCount = group.TotalSubCount() + group.blocks.Count;
			// Characters are the group's subs plus its blocks, times the per-character score,
			// clamped between 0 and DEF_JUICE_SCORE_MAX.
			var score = Mathf.Clamp(totalCharCount * (int)GameDefinitions.DEF_JUICE_SCORE_PER_CHAR, 0, (int)GameDefinitions.DEF_JUICE_SCORE_MAX);
			record.SetJuiceScore(score);
			stage.SpawnScoreElement(record, Position);
		}
	}
}
