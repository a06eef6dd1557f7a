/*
 * Multiplies the base score of matched groups while the skill has charges and shows the bonus as
 * floating text. Activate reads the charge count and multiplier for the rank and subscribes to the
 * board's match event and the stage's score event. Each match stores its group in grpRef, and the
 * next score change consumes it to play the animation. When charges run out, the skill
 * deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using Store.Model;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class Skill_SPP_BLOCK_SCORE_BONUS : Skill
	{
		/// <summary>
		/// Matches left that still receive the bonus; each match uses one, and reaching zero
		/// deactivates the skill.
		/// </summary>
		int jetLeft;
		int scoreBonusMultiplier;
		
		Group grpRef;
		bool isDone = false;
		
		public Skill_SPP_BLOCK_SCORE_BONUS(SkillProperties props, int level) : base(props, level) {}
		
		// event
		void OnGroupMatched (List<Group> groups) 
		{
			if (!IsActive || jetLeft <= 0)
				return;
				
			// Only the first group of a match gets the multiplier; it is kept until the next score
			// change.
			grpRef = groups[0];
			grpRef.CharBaseScoreMultipler = scoreBonusMultiplier;
			
			jetLeft -= 1;
			if (jetLeft <= 0)
				Deactivate();
		}
		
		// event
		void OnScoreChanged(int value)
		{	
			if (grpRef == null)
				return;
				
			Group groupAccumulatingScore = grpRef;
			// Cleared before the animation starts, so each stored group plays only one animation.
			grpRef = null;
			
			// Integer division recovers the unmultiplied score: a CharBaseScore of 300 with
			// multiplier 3 shows "100 x 3", then 300.
			int score = groupAccumulatingScore.CharBaseScore / scoreBonusMultiplier;
			Vector3 pos = groupAccumulatingScore.GetWorldCenter() + UIDepthDefinition.MonsterDamageOffset;
			
			JobManager.CreateAndStart(PlayScoreAnim (score, scoreBonusMultiplier, pos));
		}
		
		IEnumerator PlayScoreAnim (int baseScore, int multiplier, Vector3 position)
		{
			UIFloatingText floatingText = ObjectPool.Instance.SpawnObject(Hud.Instance.floatingText, position, null, null).GetComponent<UIFloatingText>();
			floatingText.SetText(baseScore + " x " + multiplier, true);
			yield return new WaitForSeconds(1f);
			
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.circleDustGeneric, position, null, null);
			floatingText.OneShot((baseScore * multiplier).ToString(), Color.yellow, 1f);
		}
		
		public override void Activate (int rank, HexCoord lastBlockHc)
		{
			base.Activate (rank, lastBlockHc);
			isDone = false;

			jetLeft = GetParam(rank, 0).GetInt();
			scoreBonusMultiplier = GetParam(rank, 1).GetInt();
			
			Stage stage = Stage.Current;
			StageLogic logic = stage.Logic;
			switch (rank)
			{
				case 1:
				PlayScreenSideVisual(rank, 30f, 0f, Anchor.BotCenter);
				break;
				
				case 2:
				PlayScreenSideVisual(rank, 30f, 0f, Anchor.BotCenter, Anchor.TopCenter);
				break;
				
				case 3:
				PlayScreenSideVisual(rank, 30f, 0f, Anchor.BotCenter, Anchor.TopCenter, Anchor.MidLeft, Anchor.MidRight);
				break;
			}
			
			stage.Board.InputEnabled = true;
			
			stage.Board.BlockFallingEnabled = true;
			stage.Board.BlockDropVelocity = 5500f;
			
			Hud.Instance.darkField.gameObject.SetActive(false);
			
			stage.Board.MatchGroupsJetEvent += OnGroupMatched;
			
			// Removing the handler first keeps it from being attached twice when the skill is
			// activated again.
			logic.ScoreChangedEvent -= OnScoreChanged;
			logic.ScoreChangedEvent += OnScoreChanged;
		}
		
		protected override void Deactivate()
		{
			base.Deactivate ();
			
			Stage.Current.Board.MatchGroupsJetEvent -= OnGroupMatched;
			
			RemoveScreenBorderVisual();
			isDone = true;
		}
		
		public override void Tick (float dt)
		{
			base.Tick (dt);
			if (!IsActive)
				return;
			
			if (isDone)
			{
				Deactivate();
			}
		}
	}
}
