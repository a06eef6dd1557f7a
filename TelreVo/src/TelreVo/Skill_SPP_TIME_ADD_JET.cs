/*
 * Turns the first matched group after activation into flying visuals that idle, travel to the
 * stage timer and add time when they arrive. ActivateFunction reads the refill percentage, puts
 * the owner's face into the screen effect and subscribes OnGroupMatched. That handler acts once:
 * it computes time per block as a share of the timer duration and spawns one Soul per block.
 * TickFunction ticks the souls until all are done, then shows the added-time text for 1.5 s, then
 * runs the 0.5 s exit delay before Deactivate cleans up the visuals and the handler.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using System.Linq;
namespace TelreVo
{
	public class Skill_SPP_TIME_ADD_JET : Skill
	{
		float percentRefill = 0f;
		float delayToExit = 0f;

		bool isDone = false;

		readonly List<Soul> souls = new List<Soul>();
		
		/// <summary>
		/// Built once in the constructor and moved under the stage timer on the first activation;
		/// kept across activations.
		/// </summary>
		UITextMeshShadow additionalTimeText = null;

		float additionalTimeTextShowDuration = 0f;

		GameObject spiralStar = null;
		readonly static Vector3 additionalTimeTextOffset = new Vector3(-75f, -70f, 0f);

		static readonly Color dark = new Color(0.3f, 0.3f, 0.3f);

		public Skill_SPP_TIME_ADD_JET(SkillProperties props, int level) : base(props, level)
		{
			GameObject textObject = new GameObject("AdditionalTime");
			textObject.SetActive(false);
			additionalTimeText = textObject.AddComponent<UITextMeshShadow>();
			additionalTimeText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
			additionalTimeText.SetCharacterSize(40f);
			additionalTimeText.textWrapWidth = 200f;
			additionalTimeText._anchor = TextAnchor.UpperLeft;
			additionalTimeText._alignment = TextAlignment.Center;
			additionalTimeText.SetActive(false);
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);

			// Re-enables input once the screen effect has switched itself off.
			if (ActiveScreenVfx != null && ActiveScreenVfx.activeSelf == false && Stage.Current.Board.InputEnabled == false)
			{
				Stage.Current.Board.InputEnabled = true;
			}
				
			if (souls.Count > 0)
			{
				// Done souls are removed and the rest are ticked. A soul that finishes on this
				// tick is removed on the next one.
				for(int i = souls.Count - 1; i >= 0; --i)
				{
					if(souls[i].IsDone == true)
					{
						souls.RemoveAt(i);
					}
					else
					{
						souls[i].Tick(dt);
					}
				}
				return;
			}

			if (additionalTimeTextShowDuration > 0f)
			{
				additionalTimeText.SetActive(true);
				additionalTimeTextShowDuration -= dt;
				return;
			}
			
			if(delayToExit > 0f && isDone == true)
			{
				delayToExit -= dt;
				if(delayToExit <= 0f)
				{
					Deactivate();
				}
				return;
			}
	
		}

		protected override void ActivateFunction()
		{
			base.ActivateFunction();
			percentRefill = GetParam(Rank, 0).GetInt()  / 100f;
		
			delayToExit = 0f;
			isDone = false;

			Stage.Current.Logic.IsBlockMatchingEnabled = true;

			Hud.Instance.darkField.gameObject.SetActive(false);
			TintBackground(dark);

			if (ActiveScreenVfx != null)
			{
				OnParticleStartAnim anim = ActiveScreenVfx.GetComponent<OnParticleStartAnim>();
				if ( anim != null )
				{
					anim.character.GetComponent<SpriteRenderer>().sprite = SkillOwner.face.sprite;

					for(int i = 0; i < anim.characterFx.Length; ++i)
					{
						anim.characterFx[i].GetComponent<SpriteRenderer>().sprite = SkillOwner.face.sprite;
					}
				}
			}

			// The parent is set only the first time; later activations reuse that placement.
			if (additionalTimeText.transform.parent == null)
			{
				additionalTimeText.transform.parent = Hud.Instance.stageTimer.transform;
				additionalTimeText.transform.localPosition = additionalTimeTextOffset;
			}
			additionalTimeTextShowDuration = 0f;

			Stage.Current.Board.GroupMatchedEvent += this.OnGroupMatched;

			AudioUtils.FireCustomEvent("BlockTapDark");
			AudioUtils.FireCustomEvent("CriticalAttackFire");
			AudioUtils.FireCustomEvent("MPSkillComboLevelUp", 1f);
			AudioUtils.FireCustomEvent("SkillPikoSlash", 1f);
		}
		
		bool OnGroupMatched(Group group)
		{
			// Only the first match after activation is used; later matches return false.
			if (IsActive == false || isDone == true)
				return false;

			isDone = true;
			delayToExit = 0.5f;
			souls.Clear();

			// Seconds added per block: param 5 (0.05) with a 60 s timer gives 3 s per block.
			var percent = percentRefill * Stage.Current.PlayTimer.Duration;

			for (int i = 0; i < group.TotalBlockCount; ++i)
			{
				AddElixir(percent, group.blocks[i].block);
			}

			Localization localization = GameData.Instance.Localization;
			// Shows the per-block time times group.blocks.Count, cut to whole seconds: 3 s with 4
			// blocks shows 12.
			var convertedString = string.Format(localization.Get(eLocalizationId.SKILLUI_012_DESC_ADD_TIME), (int)(percent * group.blocks.Count));
			// The text is set while the object is active and then hidden; TickFunction shows it
			// after the souls arrive.
			additionalTimeText.SetActive(true);
			additionalTimeText.SetText(convertedString);
			additionalTimeText.SetActive(false);
			additionalTimeTextShowDuration = 1.5f;

			AudioUtils.FireCustomEvent("MPHighScorePlatformRise", 1.5f);
			spiralStar = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.spiralStarLoopFX, Hud.Instance.stageTimer.transform.position + (Vector3.up * 150f), null);
			return true;
		}
		
		protected override void Deactivate()
		{
			// Destroys each soul's spawned root, which is the parent of the stored transform,
			// because the constructor rebinds tr to the SoulController child.
			for (int i = souls.Count - 1; i >= 0; --i)
			{
				GameObject.Destroy(souls[i].tr.parent.gameObject);
				souls[i].tr = null;
				souls[i] = null;
			}
			souls.Clear();

			additionalTimeText.SetActive(false);
			TintBackground(Color.white);
			ObjectPool.Instance.ReleaseObject(spiralStar);

			RemoveScreenBorderVisual();

			Stage.Current.Board.GroupMatchedEvent -= this.OnGroupMatched;
			base.Deactivate();
		}

		void AddElixir(float amount, Block block)
		{
			Transform tr = SpawnBlockVisual(Rank).transform;
			// VisualTemplate[Rank][1] supplies only the SoulController local offset for the new
			// soul.
			souls.Add(new Soul(tr, block.Position, Hud.Instance.stageTimer.transform, amount, VisualTemplate[Rank][1]));

			if(amount > 0f)
			{
				AudioUtils.FireCustomEvent("ElixirRecovery");
			}
		}

		/// <summary>
		/// Waits at the block's position for idleDuration, then lerps over duration toward a point
		/// 50 units below the target. It adds amount to stage time once, when t reaches 1, and is
		/// marked done so later ticks do nothing.
		/// </summary>
		class Soul
		{
			public Transform tr;
			public Vector3 startPos;
			public Transform target;
			public float amount;
			float time;
			float duration = 1.0f;
			public bool IsDone { get; private set; }

			float idleDuration = 1.5f;
			bool isIdle = false;

			public Soul(Transform _tr, Vector3 pos, Transform _target, float _amount, GameObject prefab)
			{
				this.tr = _tr;
				this.startPos = pos;
				this.target = _target;
				this.amount = _amount;
				tr.position = pos;
				isIdle = true;
				IsDone = false;

				// From here on, movement applies to the SoulController child, which is given the
				// prefab's local offset.
				tr = tr.FindChild("SoulController");
				tr.localPosition = prefab.transform.FindChild("SoulController").localPosition;
			}

			public void Tick(float dt)
			{
				if (target == null || this.IsDone == true)
					return;

				time += dt;

				if(isIdle == true)
				{
					if(time < idleDuration)
						return;

					// Resets time so that travel starts at t = 0 after the idle phase.
					time = 0f;
					isIdle = false;
				}

				var t = time / duration;
				if(t >= 1f)
				{
					this.IsDone = true;
					t = 1f;

					Stage.Current.Logic.AddTime(this.amount);
				}

				tr.position = Vector3.Lerp(this.startPos, target.position + Vector3.down * 50f, t);
			}
		}
	}
}
