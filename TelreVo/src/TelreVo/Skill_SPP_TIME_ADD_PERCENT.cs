/*
 * Turns a rank-based percent of the stage timer's duration into seconds at activation, then feeds
 * a slice of it into the stage logic on each Tick until nothing is left, and finally waits half a
 * second before hiding the label and deactivating. The label object is built hidden once in the
 * constructor and is parented to the HUD stage timer on each activation. Activate must run first,
 * since it sets both refillAmount, which shrinks as time is added, and actualRefillAmount, which
 * stays fixed and sizes every slice.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Adds a set percent of stage time, flowing in over about 2 seconds with a "+N%" label.
	/// </summary>
	public class Skill_SPP_TIME_ADD_PERCENT : Skill
	{
		float refillAmount = 0f;
		float actualRefillAmount = 0f;
		float delayToExit = 0f;
		int rank = 0;
		readonly float refillSpeed = 0.5f;
		UITextMeshShadow additionalTimeText = null;

		readonly static Vector3 additionalTimeTextOffset = new Vector3(90f, 80f, 0f);

		public Skill_SPP_TIME_ADD_PERCENT(SkillProperties props, int level) : base(props, level)
		{
			GameObject textObject = new GameObject("AdditionalTime");
			textObject.SetActive(false);
			additionalTimeText = textObject.AddComponent<UITextMeshShadow>();
			additionalTimeText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
			additionalTimeText.SetCharacterSize(80f);
			additionalTimeText._anchor = TextAnchor.MiddleRight;
		}

		public override void Tick(float dt)
		{
			base.Tick(dt);

			if(delayToExit > 0f)
			{
				delayToExit -= dt;
				if(delayToExit <= 0f)
				{
					additionalTimeText.gameObject.SetActive(false);
					Deactivate();
				}
				return;
			}

			// At speed 0.5 each second adds half the total, so the refill takes about 2 seconds
			// whatever the amount.
			var delta = refillSpeed * dt * actualRefillAmount;
			// The last step adds whatever remains instead of delta, so the total added equals
			// refillAmount exactly; for example, 9 s at dt 0.02 adds 0.09 s per tick. A zero
			// amount goes straight to the else branch on the first tick.
			if(refillAmount > delta)
			{
				refillAmount -= delta;
				Stage.Current.Logic.AddTime(delta);
			}
			else
			{
				Stage.Current.Logic.AddTime(refillAmount);
				RemoveScreenBorderVisual();
				delayToExit = 0.5f;
			}
		}
		
		public override void Activate(int rank, HexCoord lastBlockHc)
		{
			// A second activation while running is ignored, so the refill and the label are not
			// restarted.
			if (IsActive)
				return;
			base.Activate(rank, lastBlockHc);

			var percentInt = GetParam(rank, 0).GetInt();
			var percent = percentInt / 100f;

			Timer timer = Stage.Current.PlayTimer; // seconds
			// Example: 10 percent of a 90 s stage refills 9 s.
			refillAmount = timer.Duration * percent;
			actualRefillAmount = refillAmount;
			
			Hud.Instance.stageTimer.Flash(2f);
			
			delayToExit = 0f;

			UICharacterIcon icon = ActiveScreenVfx.GetComponent<UICharacterIcon>();
			if (icon != null)
			{
				StageCharacter hero = CharacterPool.Instance.heroTemplates[SkillOwnerBlockId][0];
				icon.sprite.sprite = hero.face.sprite;
			}

			additionalTimeText.transform.parent = Hud.Instance.stageTimer.transform;
			additionalTimeText.transform.localPosition = additionalTimeTextOffset;
			additionalTimeText.gameObject.SetActive(true);
			additionalTimeText.SetText("+" + percentInt + "%");
		}
	}
}
