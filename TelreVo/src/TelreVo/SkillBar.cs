/*
 * Tracks the charge gauge for one Skill as a list of SkillRank segments and turns player
 * activation into skill execution. Charge adds power through UpdateRanks. Activate either calls
 * ReallyActivateSkill directly or, in multiplayer, sends a launch message and parks the rank in
 * MPPendingActivate. ReallyActivateSkill enters skill mode and plays a fly-out, whose callback
 * queues ActivateRank. Tick then starts the skill, spends the rank's power and ticks the skill
 * until it ends. IsInSkillMode is static, so Enter/ExitSkillMode and Skill read one flag shared by
 * every bar.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{
	public class SkillBar
	{
		public SkillBar(Skill skill)
		{
			IsInSkillMode = false;
			Skill = skill;
			InitializeRanks();
		}

		/// <summary>
		/// Indexed by rank minus one, so ranks 1 to 3 each have an event.
		/// </summary>
		private string[] skillAudioEvents = {
			"SkillActivate1",
			"SkillActivate2",
			"SkillActivate3",
		};

		public event PositionEventHandler SkillChargedEvent;
		public event ValueIntEventHandler SkillActivateEvent;

		public float Power { get; private set; }
		public Skill Skill { get; private set; }
		public List<SkillRank> Ranks { get; set; }
		private SkillRank LastRank { get; set; }
		private float MaxPower { get; set; }
		private HexCoord lastBlockHc;

		public SkillRank MPPendingActivate{ get; private set; }
		public static bool IsInSkillMode { get; private set; }

		private SkillRank ActivateRank { get; set; }

		private bool GameEnded
		{
			get
			{
				return Stage.Current.State != StageState.Play;
			}
		}

		public void Shutdown()
		{
			if (Skill != null)
			{
				Skill.Shutdown();
			}
			
			Skill = null;
		}

		public void Mark(Block block)
		{
			// Stored for Skill.Activate and for the charge position sent with SkillChargedEvent.
			lastBlockHc = HexUtils.WorldToHex(block.Position);
		}

		// Adds to the progress bar, and sees if skill can be activated or not.
		public void Charge(float deltaPower)
		{
            // Charge is ignored while the skill runs, so the gauge cannot refill mid-skill.
            if(Skill.IsActive)
                return;

			bool changedRank = UpdateRanks(deltaPower);

			// ChargeFX
			if(changedRank)
			{
				GameObject fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxSkillCharged, Hud.Instance.skillBar.transform.position, null, null);
				fx.particleSystem.Play();

				Hud.Instance.myBlockGroup.PlaySkillCharged();
			}
		}

		private Vector3 GetChargePosition()
		{
			Slot chargeSlot = null;
			Stage currentStage = Stage.Current;
			Board board = currentStage.Board;
			chargeSlot = board.GetSlot(lastBlockHc);

			// Falls back to the world origin when lastBlockHc maps to no slot.
			return chargeSlot != null ? chargeSlot.Position : Vector3.zero;
		}

		public void Activate(SkillRank rank)
		{
			if (Skill.IsActive || GameEnded)
			{
				return;
			}

			if( Stage.Current.IsMultiplayer )
			{
				MultiplayerManager.Instance.SendActSkillLaunch();
				// The rank is held until ReallyActivateSkill is called with it, which clears it
				// again.
				MPPendingActivate = rank;
				return;
			}
			ReallyActivateSkill(rank);
		}
		public void ReallyActivateSkill(SkillRank rank)
		{
			if (rank == null)
			{
				return;
			}
			MPPendingActivate = null;

			// Rank 0 or below maps to the first event.
			AudioUtils.FireCustomEvent(skillAudioEvents[Mathf.Max(rank.Rank - 1, 0)]);
			
			EnterSkillMode();

			Skill.PlayElementVisual(Hud.Instance.myBlockGroup.main.transform, Stage.Current.MyBlockElement, rank.Rank);

            Hud.Instance.skillBar.MyBlockFlyout(rank.Rank, () =>
				{
					// The rank is queued only when the skill is still unlocked and idle by the
					// time the fly-out finishes. Otherwise skill mode is exited, so input is not
					// left disabled.
					if (!Skill.IsLocked() && !Skill.IsActive)
					{
						ActivateRank = rank;
					}
					else if (IsInSkillMode && !Skill.IsActive)
					{
						ExitSkillMode();
					}
				});
		}

		public void Tick(float dt)
		{
			if (ActivateRank != null)
			{
				if (Skill.IsLocked())
				{
					// A lock that arrives between the fly-out and this tick drops the queued
					// activation.
					ActivateRank = null;
					ExitSkillMode();
					return;
				}
				
				Skill.Activate(ActivateRank.Rank, lastBlockHc);
				
				if (SkillActivateEvent != null)
				{
					SkillActivateEvent(ActivateRank.Rank);
				}

				if (!ActivateRank.UseGems)
				{
					// Removing the rank's ReqPower runs UpdateRanks again, which refreshes every
					// segment and fires SkillChargedEvent.
					UpdateRanks(-ActivateRank.ReqPower);
				}
				else
				{
					// The gem flag is reset here, so it applies to one activation only.
					ActivateRank.UseGems = false;
				}

				ActivateRank = null;

				if (!Skill.IsActive)
				{
					// Covers skills that finish inside Activate itself.
					ExitSkillMode();
				}
			}
			
			if (Skill.IsActive)
			{
				Skill.Tick(dt);

				if (!Skill.IsActive)
				{
					ExitSkillMode();
				}
			}
		}

		/// <summary>
		/// Disables board input, block matching and the stage timer, and shows the dark overlay.
		/// ExitSkillMode undoes each of these.
		/// </summary>
		public static void EnterSkillMode()
		{
			IsInSkillMode = true;
			Stage.Current.Board.InputEnabled = false;
			Stage.Current.Logic.IsBlockMatchingEnabled = false;
			Hud.Instance.darkField.gameObject.SetActive(true);
			Stage.Current.Logic.SetPauseStageTimer(true);
		}

		public static void ExitSkillMode()
		{
			IsInSkillMode = false;
			Stage.Current.Board.InputEnabled = true;
			Stage.Current.Logic.IsBlockMatchingEnabled = true;
			Hud.Instance.darkField.gameObject.SetActive(false);
			Stage.Current.Logic.SetPauseStageTimer(false);
		}
		
		/// <summary>
		/// Builds a single segment at the skill's current rank. Because prevPower starts at 0, its
		/// MaxPower equals its ReqPower.
		/// </summary>
		private void InitializeRanks()
        {
			Ranks = new List<SkillRank>();
			float prevPower = 0f;
			
			SkillRank mainRank = new SkillRank();
			mainRank.Rank = Skill.Rank;
			mainRank.UseGems = false;
			mainRank.IsAvailable = mainRank.Rank <= Skill.Rank;
			mainRank.Power = 0f;
			mainRank.ReqPower = Skill.GetRankReqPower(mainRank.Rank);
			mainRank.MaxPower = mainRank.ReqPower - prevPower;
			prevPower = mainRank.ReqPower;
			Ranks.Add(mainRank);
			
			if (Skill.Rank < Skill.MaxRank)
			{
				LastRank = Ranks[Ranks.Count - 1];
				LastRank.AutoPower = 0f;
				LastRank.AutoPower = 0f;
				LastRank.AutoMaxPower = 0f;
			}

			// The gauge limit is the larger of the auto capacity and the current level's capacity.
			MaxPower = System.Math.Max(Skill.AutoMaxRankPower, Skill.MaxRankPower);
		}

		private bool UpdateRanks(float deltaPower)
        {
			// Power stays within 0 to MaxPower.
			Power = DrUtils.Clamp(Power + deltaPower, 0f, MaxPower);
			float mainPower = System.Math.Min(Power, Skill.MaxRankPower);
            float autoPower = Power;
			bool isRankUp = false;

			for (int i = 0; i < Ranks.Count; ++i)
			{
				SkillRank rank = Ranks[i];

				if (!rank.IsAvailable)
				{
					continue;
				}
				
				float prevPower = rank.Power;
				// Fills each available segment in order from the remaining main power. For
				// example, if MaxPower is 100 and Power goes from 90 to 100, the segment moves
				// from 90 to 100 and counts as a rank-up.
				rank.Power = Mathf.Clamp(mainPower, 0f, rank.MaxPower);
				
				if (prevPower < rank.MaxPower && rank.Power >= rank.MaxPower)
				{
					isRankUp = true;
				}
				
				mainPower -= rank.Power;
				autoPower -= rank.Power;
			}
			
			{
				SkillRank lastRank = Ranks[Ranks.Count - 1];
				// Whatever remains beyond the segments goes to the last segment's auto gauge,
				// clamped to its AutoMaxPower.
				lastRank.AutoPower = DrUtils.Clamp(autoPower, 0f, lastRank.AutoMaxPower);

                if (SkillChargedEvent != null)
                {
                    // Fires on every call, including the negative change from an activation.
                    SkillChargedEvent(GetChargePosition());
                }
			}

			return isRankUp;
		}
	}
}
