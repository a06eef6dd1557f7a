/*
 * Works through the TickFunction and ActivateFunction hooks. Activation takes the refill straight
 * from the rank param as seconds, flashes the stage timer and shows a localized "+" label above
 * it. Each tick then moves a slice of the remaining seconds into the stage logic. After the
 * remainder is added, a half-second countdown hides the label and calls Deactivate. The label
 * object is created hidden in the constructor and re-parented to the HUD timer on every
 * activation.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// Adds a fixed number of seconds from the rank param, flowing in over about 2 seconds.
	/// </summary>
	public class Skill_SPP_TIME_ADD_VALUE : Skill
	{
		float refillAmount = 0f;
		float actualRefillAmount = 0f;
		float delayToExit = 0f;
		readonly float refillSpeed = 0.5f;
		UITextMeshShadow additionalTimeText = null;

		readonly static Vector3 additionalTimeTextOffset = new Vector3(0f, 110f, 0f);

		public Skill_SPP_TIME_ADD_VALUE(SkillProperties props, int level) : base(props, level)
		{
			GameObject textObject = new GameObject("AdditionalTime");
			textObject.SetActive(false);
			additionalTimeText = textObject.AddComponent<UITextMeshShadow>();
			additionalTimeText.SetSkinColor(UITextMeshShadow.SkinColor.WhiteNoShadow);
			additionalTimeText.SetCharacterSize(60f);
			additionalTimeText._anchor = TextAnchor.MiddleCenter;
		}

		public override void TickFunction(float dt)
		{
			base.TickFunction(dt);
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

			// Slices are sized from the fixed full amount, not the shrinking remainder, so the
			// rate stays constant: a 10 s refill adds 0.5 × dt × 10 per tick, which is 5 s each
			// second, and finishes in about 2 s.
			var delta = refillSpeed * dt * actualRefillAmount;
			if(refillAmount > delta)
			{
				refillAmount -= delta;
				Stage.Current.Logic.AddTime(delta);
				// Fires every tick while time is still flowing in, not once.
				AudioUtils.FireCustomEvent("MPTolalScoreCount");
			}
			else
			{
				// Adds the leftover, which is at most one slice, so the sum matches the param
				// exactly; setting delayToExit then sends later ticks into the exit countdown.
				Stage.Current.Logic.AddTime(refillAmount);
				RemoveScreenBorderVisual();
				delayToExit = 0.5f;
			}
		}
		
		protected override void ActivateFunction()
		{
			base.ActivateFunction();
			// Param is whole seconds.
			refillAmount = GetParam(Rank, 0).GetInt();
			actualRefillAmount = refillAmount;
			
			Hud.Instance.stageTimer.Flash(2f);
			delayToExit = 0f;

			UICharacterIcon icon = ActiveScreenVfx.GetComponent<UICharacterIcon>();
			if (icon != null)
			{
				StageCharacter hero = CharacterPool.Instance.heroTemplates[SkillOwnerBlockId][0];
				icon.sprite.sprite = hero.face.sprite;
			}

			Localization localization = GameData.Instance.Localization;
			// Formats the full amount, not what is left to add.
			var convertedString = string.Format(localization.Get(eLocalizationId.SKILLUI_012_DESC_ADD_TIME), actualRefillAmount);
			additionalTimeText.transform.parent = Hud.Instance.stageTimer.transform;
			additionalTimeText.transform.localPosition = additionalTimeTextOffset;
			additionalTimeText.gameObject.SetActive(true);
			additionalTimeText.SetText("+" + convertedString );

			AudioUtils.FireCustomEvent("GachaInstallmentBounce");
		}
	}
}
