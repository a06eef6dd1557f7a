/*
 * Represents one skill rank on the gauge. It keeps a current and a target bar width for the rank's
 * power and for its auto power, and, when the owning HudSkillBar asks, steps the current width
 * toward the target with rising speed. Initialize ties it to a rank, skill and owner and decides
 * availability from the skill's rank. OnSkillChanged recomputes targets and visuals from the
 * rank's normalized power. Unlock shows a gem cost for ranks above 1, and a click activates the
 * rank through the stage's skill bar when allowed.
 */
using UnityEngine;

namespace TelreVo
{
	public class HudSkillRankBar : MonoBehaviour
	{
		public const float ChargeBarAcc = 1000f; // Accelation (px/s^2)

		public UIButton activateButton;
		public ex3DSprite gem;
		public UITextMeshShadow gemLabel;
		public GameObject buttonGroup;
		public GameObject glowingCover;
		public GameObject popVfx;

		public HudSkillBar ownerBar { get; set; }

		public float DeltaWidth
		{
			get
			{
				// Positive when the bars must shrink and negative when they must grow. Both the
				// manual and the auto pair count toward it.
				return (this.currentBarWidth - this.targetBarWidth)
					+ (this.currentAutoBarWidth - this.autoTargetBarWidth);
			}
		}

		public float totalBarWidth
		{
			get
			{
				// This button's full span in pixels, which is 0 + 180 with Initialize's values.
				return barStart + barWidth;
			}
		}

		[System.NonSerialized]
		public float currentBarWidth;

		[System.NonSerialized]
		public float currentAutoBarWidth;

		private float barStart;
		private float barWidth;
		private float autoBarWidth;
		private float targetBarWidth;
		private float autoTargetBarWidth;

		private float speed;
		private SkillRank rank;
		public SkillRank Rank { get { return rank; } }
		
		private Skill skill;

		public bool IsAvailable { get; private set; }

		private int gemCost;
		public bool Unlocked;
		
		public VoidEventHandler UnlockTriggered;
		
		void Start()
		{
			currentBarWidth = 0f;
			currentAutoBarWidth = 0f;

			targetBarWidth = 0f;
			autoTargetBarWidth = 0f;

			OnSkillChanged(0f);
		}
		
		public void Initialize(SkillRank rank, Skill skill, HudSkillBar owner)
		{
			this.ownerBar = owner;
			barStart = 0;
			barWidth = 180;
			autoBarWidth = 180;
			activateButton.AddUniqueEventHandler(OnActivateSkillClick);
			this.skill = skill;
			this.rank = rank;

			OnSkillChanged(0f);
			if (gem != null && gemLabel != null)
			{
				gemLabel.gameObject.SetActive(false);
				gem.gameObject.SetActive(false);
			}

			// For ranks above the skill's own rank, OnSkillChanged and UpdateChargeBar do nothing.
			IsAvailable = rank.Rank <= skill.Rank;

			SetActiveVisual(rank.Rank <= skill.Rank);
		}
		
		void SetActiveVisual(bool is_active)
		{
			if (rank == null)
				return;

			// The button group shows for an active rank or once unlocked. The glow needs the rank
			// to be active, available and full.
			buttonGroup.gameObject.SetActive(is_active || Unlocked);
			
			bool isFull = rank.NormalizedPower >= 1.0f;
			glowingCover.SetActive(is_active && IsAvailable && isFull);
		}
		
		void SetDiaVisual()
		{
			if (rank == null)
				return;

			if (gem == null)
				return;

			bool isFull = rank.NormalizedPower >= 1.0f;
			// Rank 1 never shows a gem. Higher unlocked ranks show it until they are full.
			if (rank.Rank > 1)
			{
				bool gemVisible = Unlocked && !isFull;
				if (gemVisible != gem.gameObject.activeSelf)
					gem.gameObject.SetActive(gemVisible);

				gemLabel.SetActive(gemVisible);
			}
		}
		
		public void Shutdown()
		{
			activateButton.evClick -= OnActivateSkillClick;
		}
		
		private void OnActivateSkillClick(UIButton src)
		{
			if (!Stage.Current.CanActivateSkill())
				return;

			// Locked ranks above the skill's rank are ignored. An unlocked rank must also be
			// available and full, while a locked rank at or below the skill's rank activates
			// directly.
			if (rank == null || (!Unlocked) && rank.Rank > skill.Rank)
				return;

			if (Unlocked)
			{
				if (IsAvailable && rank.NormalizedPower >= 1.0f)
				{
					Stage.Current.SkillBar.Activate(rank);
				}
			}
			else
			{
				Stage.Current.SkillBar.Activate(rank);
			}
		}

		private void SpawnPopVfx()
		{
			GameObject go = ObjectPool.Instance.SpawnObject(popVfx, transform.position - Vector3.forward);
			go.transform.up = Vector3.up;
		}

		public void OnSkillChanged(float speed)
		{
			if (!IsAvailable)
				return;

			if (rank == null)
			{
				SetActiveVisual(false);
				return;
			}
			
			float normalized_power = rank.NormalizedPower;

			SetActiveVisual(normalized_power >= 1.0f);
			SetDiaVisual();

			// Play sound when a skill bar is fully charged
			if (normalized_power >= 1.0f)
			{
                AudioUtils.FireCustomEvent("SkillGaugeFull");
			}

			// update bars
			this.targetBarWidth = Mathf.Clamp(barWidth * normalized_power, 0f, barWidth);
			this.autoTargetBarWidth = Mathf.Clamp (autoBarWidth * rank.AutoNormalizedPower, 0f, autoBarWidth);

			this.speed = speed;
			// A speed of 0 snaps both widths to their targets with no animation.
			if(speed == 0.0f)
			{
				currentBarWidth = targetBarWidth;
				currentAutoBarWidth = autoTargetBarWidth;
			}
		}

		public bool UpdateChargeBars(float dt)
		{
			// Only the manual bar is stepped here. Its width feeds the owner's circular fill as
			// (width + barStart) / totalBarWidth.
			bool updated = this.UpdateChargeBar (ref this.currentBarWidth, this.targetBarWidth, dt);

			if(updated)
			{
				ownerBar.UpdateProgress((currentBarWidth + barStart) / HudSkillBar.totalBarWidth);
			}

			return updated;
		}

		public bool UpdateChargeBar(ref float bar_width, float targetWidth, float dt)
		{
			if(bar_width == targetWidth || !IsAvailable) return false;

			// speed grows by 1000 px/s each second and carries over between calls until
			// OnSkillChanged resets it.
			this.speed += HudSkillRankBar.ChargeBarAcc*dt;

			// The direction comes from DeltaWidth, which includes the auto pair, not just
			// bar_width against targetWidth.
			if(this.DeltaWidth > 0.0f)
			{
				bar_width -= this.speed*dt;
				if (bar_width <= targetWidth)
				{
					bar_width = targetWidth;
				}
			}
			else
			{
				bar_width += this.speed*dt;
				if(bar_width >= targetWidth)
				{
					bar_width = targetWidth;
				}
			}

			return true;
		}
		
		public void Unlock()
		{
			if (Unlocked)
				return;
			
			// Ranks of 1 and below get no gem cost. Any rank other than 2 uses the rank-3 cost.
			if (1 >= rank.Rank)
				return;
			
			StageLogic logic = Stage.Current.Logic;
			gemCost = rank.Rank == 2 ? logic.SkillRank2DiamondCost : logic.SkillRank3DiamondCost;
			gemLabel.SetText(gemCost.ToString());
			UpdateLock();
		}
		
		public void UpdateLock()
		{
			// Marks the button unlocked without the cost step. OnUnlockTriggered calls this on
			// buttons that are already unlocked to refresh their visuals.
			Unlocked = true;
			SetActiveVisual(Unlocked);
			SetDiaVisual();
		}

		public bool GetHeroTargetPos(ref Vector3 targetPos)
		{
			// A button with any filled width reports its own position as the target.
			if (currentBarWidth > 0f)
			{
				targetPos = this.transform.position;
				return true;
			}
			
			return false;
		}
	}
}
