/*
 * Follow-up swap step. It shows the swap and failure texts and completes when any matched group
 * covers a monster's hex. For a slapped or tossed monster hit by a touch match, its slap
 * destination counts instead. The step advances once both complete and IsDone hold; whichever of
 * the FlyOut callback and OnBoardIdle comes last calls GetNextStep.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// 상어 저격 튜토리얼 완료
/// </summary>
public class UITutorialStepSnipe2 : UITutorialStep
{
	public override bool OnBegin()
	{
		var localization = GameData.Instance.Localization;
		interactiveOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_01);
		interactiveOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_02);
		interactiveOverlayDesc = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SWAP_03);
		failureOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_ALERT_SWAP_01);
		failureOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_ALERT_SWAP_02);

		return base.OnBegin();
	}

	public override void FlyIn()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.In, () =>
		{
			overlay.OnDoneFlyIn();
		}, 0f, true);
	}

	public override void FlyOut()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.Out, () =>
		{
			IsDone = true;
			// When the fly-out ends first, the step waits here for complete and an idle board;
			// otherwise OnBoardIdle advances it later.
			if (complete && Stage.Current.Board.IsIdle)
			{
				Singleton<UITutorialController>.Instance.GetNextStep();
			}
		}, 0f, true);
	}

	public override void OnBoardIdle()
	{
		if (complete && IsDone)
		{
			Singleton<UITutorialController>.Instance.GetNextStep();
		}
	}

	public override void RegisterCallbacks()
	{
		base.RegisterCallbacks();
		Stage.Current.Logic.GroupMatchedEvent += HandleGroupMatchedEvent;
	}

	public override void DeregisterCallbacks()
	{
		base.DeregisterCallbacks();
		Stage.Current.Logic.GroupMatchedEvent -= HandleGroupMatchedEvent;
	}

	private bool HandleGroupMatchedEvent(Group group)
	{
		// A group with the NULL id counts as touched unless it is an auto match, so slap
		// destinations apply to it.
		bool containsTouchBlock = group.Contains(Stage.Current.Board.lastTouchBlock);
		// DidJetDamage is cleared on every matched group before the monster tests.
		group.DidJetDamage = false;
		if (group.id == BlockId.NULL)
		{
			containsTouchBlock = !group.isAutoMatch;
		}
		var monsters = Stage.Current.Monsters;
		for (int index = 0; index < monsters.Count; ++index)
		{
			if (HasSnipeAMonster(containsTouchBlock, monsters[index], group))
			{
				complete = true;
				break;
			}
		}
		// ValidateStep runs after every match, whether or not a monster was hit; the handler
		// returns false in every case.
		ValidateStep();
		return false;
	}

	private bool HasSnipeAMonster(bool containsTouchBlock, StageMonster target, Group group)
	{
		if (target == null || !target.CanJetDamage(group))
		{
			return false;
		}
		bool isSlapped = target.state == StageMonster.State.BitchSlapped || StageMonster.State.Toss == target.state;
		// Slapped or tossed monsters are tested at their slap destination only for touch matches;
		// otherwise at the hex under their world position.
		var position = isSlapped && containsTouchBlock ? target.GetSlapDestination() : HexUtils.WorldToHex(target.Position);
		return group.Contains(position);
	}
}
