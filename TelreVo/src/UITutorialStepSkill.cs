/*
 * Introduces the skill button. OnBegin unlocks the skill bar, fully charges it and sets the first
 * rank button to rank 3. It pulls the hand pointer and the skillbar image out of the mini-screen
 * child named after this step, sends every monster's slap destination to hex (3,2) and turns off
 * monster taps. It also pauses the play timer and disables every unlocked block. Pressing the
 * skill button re-enables the blocks and sets complete. The step advances from OnBoardIdle or
 * OnBoardCleared only after FlyOut has also set IsDone. BoardClearedEvent is subscribed in
 * RegisterCallbacks but removed only in OnEnd, not in DeregisterCallbacks.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

/// <summary>
/// 상어 튜토리얼 스퍼 소개
/// </summary>
public class UITutorialStepSkill : UITutorialStep
{
	/// <summary>
	/// Local position of the hand pointer in portrait; the landscape position is computed from the
	/// camera in HandleOrientationChangedEvent.
	/// </summary>
	private static readonly Vector3 fingerPosPortrait = new Vector3(-40, 0f);
	/// <summary>
	/// Local position of the skillbar image after it is reparented under the overlay's main text.
	/// </summary>
	private static readonly Vector3 skillImagePos = new Vector3(-220f, 60f, 1f);
	/// <summary>
	/// World position the overlay text animation is moved to 0.01 after each orientation handling.
	/// </summary>
	private static readonly Vector3 altTextPos = new Vector3(0f, 150f, -1000f);

	private FluidUIPanel fluidUiPanel;
	private Transform finger;
	private Transform skillbar;
	/// <summary>
	/// Latch that makes DisableBoard apply only once, even when it reschedules itself.
	/// </summary>
	private bool isDisable;

	public override bool OnBegin()
	{
		var localization = GameData.Instance.Localization;
		interactiveOverlayUpper = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SKILL_01);
		interactiveOverlayMain = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SKILL_02);
		interactiveOverlayDesc = localization.Get(eLocalizationId.WID_TUTORIAL_SHARK_SKILL_03);

		Hud.Instance.ShowMyBlock(true);
		Stage.Current.SkillBar.Skill.SetSkillLock(false, Skill.SkillLockSource.Tutorial);
		Hud.Instance.skillBar.rankButtons[0].Rank.Rank = 3;
		Hud.Instance.skillBar.rankButtons[0].Unlocked = true;
		// Charges by float.MaxValue, so the amount given exceeds any charge requirement of the
		// bar.
		Stage.Current.SkillBar.Charge(float.MaxValue);
		// The as-cast yields null for any other skill type, and then the width override is
		// skipped.
		var jet = Stage.Current.SkillBar.Skill as Skill_SPP_JET_VERTICAL_LINE;
		if (jet != null)
		{
			jet.tutorialOverwriteWidth = 7;
		}
		Hud.Instance.myBlockGroup.chargedVfx.gameObject.SetActive(false);
		Singleton<UITutorialController>.Instance.ShowMiniScreenBorder(false);
		// base.OnBegin runs after the HUD is prepared and before the mini screen is searched; its
		// result is kept and returned at the end.
		var resule = base.OnBegin();

		var screen = Singleton<UITutorialController>.Instance.interactiveOverlay.miniScreen;
		screen.gameObject.SetActive(true);
		foreach (Transform childA in screen)
		{
			// Only mini-screen children whose name contains this step's ToString() text are
			// searched for the pointer and the skillbar.
			if (!childA.name.Contains(ToString()))
			{
				continue;
			}
			foreach (Transform child in childA)
			{
				switch (child.name)
				{
					case "Hand_tap_01":
						finger = child;
						break;
					case "skillbar":
						skillbar = child;
						// Reparenting moves the skillbar image with the main overlay text; OnEnd
						// destroys it, because it no longer lives under the mini screen.
						skillbar.parent = Singleton<UITutorialController>.Instance.interactiveOverlay.textMain.transform;
						skillbar.localPosition = skillImagePos;
						skillbar.localRotation = Quaternion.identity;
						break;
				}
			}
		}

		foreach (var monster in Stage.Current.Monsters)
		{
			monster.BitchSlapForcedDestination = new HexCoord(3, 2);
		}
		DisableMonsterTap();

		// Runs after the search above because the handler positions finger; it applies the current
		// orientation once, since the event only reports later changes.
		HandleOrientationChangedEvent(FluidUICamera.GetFluidUICamera().currentOrientation);
		Stage.Current.PlayTimer.Pause(true);

		// Both the overlay panel and the HUD's normal-stage panel are told the current orientation
		// so their layouts match it at the start.
		fluidUiPanel = Singleton<UITutorialController>.Instance.interactiveOverlay.transform.GetChild(0).GetComponent<FluidUIPanel>();
		fluidUiPanel.OnOrientationChanged(FluidUICamera.GetFluidUICamera().currentOrientation);

		var hudPanel = Hud.Instance.transform.FindChild("LayerRoot").FindChild("FluidPanel_NormalStage");
		var fluidPanel = hudPanel.GetComponent<FluidUIPanel>();
		fluidPanel.OnOrientationChanged(FluidUICamera.GetFluidUICamera().currentOrientation);

		// Sets up the board with star id 0 and no per-block callback, then disables all its
		// unlocked blocks until the skill button is pressed.
		SetupBoard(0, true, null);
		DisableBoard();
		Analytics.LogEvent("TUTORIAL_UITutorialStepSkill");

		return resule;
	}

	public override void OnEnd()
	{
		Hud.Instance.ShowMyBlock(false);
		Hud.Instance.skillBar.gameObject.SetActive(false);
		Object.Destroy(skillbar.gameObject);
		Singleton<UITutorialController>.Instance.ShowMiniScreenBorder(true);

		Stage.Current.Logic.BoardClearedEvent -= OnBoardCleared;
	}

	public override void FlyIn()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.In, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.In, null, 0f, true);
	}

	public override void FlyOut()
	{
		var overlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		overlay.FlyText(UITutorialOverlay.FlyMode.Out, null, 0f, true);
		overlay.FlyInset(UITutorialOverlay.FlyMode.Out, () =>
		{
			IsDone = true;
		}, 0f, true);
	}

	public override void OnBoardIdle()
	{
		// Advancing needs the button press (complete) and the finished fly-out (IsDone). The skill
		// must also no longer be active and block falling must be enabled.
		if (complete && IsDone &&
			!Stage.Current.SkillBar.Skill.IsActive &&
			Stage.Current.Board.BlockFallingEnabled)
		{
			Singleton<UITutorialController>.Instance.GetNextStep();
		}
	}

	private void OnBoardCleared()
	{
		// On a cleared board only complete and IsDone are checked, unlike OnBoardIdle.
		if (complete && IsDone)
		{
			Singleton<UITutorialController>.Instance.GetNextStep();
		}
	}

	public override void RegisterCallbacks()
	{
		base.RegisterCallbacks();
		// AddUniqueEventHandler is used for the click handler; RemoveEventHandler in
		// DeregisterCallbacks takes it off again.
		Hud.Instance.skillBar.rankButtons[0].activateButton.AddUniqueEventHandler(SkillButtonClicked);
		Stage.Current.SkillBar.SkillActivateEvent += HandleSkillActivateEvent;
		// fluidUiPanel is assigned here as well as in OnBegin, so DeregisterCallbacks can
		// unsubscribe from the same panel.
		fluidUiPanel = Singleton<UITutorialController>.Instance.interactiveOverlay.transform.GetChild(0).GetComponent<FluidUIPanel>();
		fluidUiPanel.OrientationChangedEvent += HandleOrientationChangedEvent;
		Stage.Current.Logic.BoardClearedEvent += OnBoardCleared;
	}

	public override void DeregisterCallbacks()
	{
		base.DeregisterCallbacks();
		Hud.Instance.skillBar.rankButtons[0].activateButton.RemoveEventHandler(SkillButtonClicked);
		Stage.Current.SkillBar.SkillActivateEvent -= HandleSkillActivateEvent;
		fluidUiPanel.OrientationChangedEvent -= HandleOrientationChangedEvent;
	}

	private void SkillButtonClicked(UIButton src)
	{
		// Order on press: global input off, every monster's health set to 1 and the pointer
		// hidden. The blocks are re-enabled, and only then is complete set and ValidateStep
		// called.
		Hud.Instance.myBlockGroup.main.enabled = true;
		InputManager.Instance.Enabled = false;
		foreach (StageMonster monster in Stage.Current.Monsters)
		{
			monster.Health = 1f;
		}
		finger.gameObject.SetActive(false);
		EnableBoard();
		complete = true;
		ValidateStep();
	}

	private void HandleSkillActivateEvent(int value)
	{
		// After the skill fires, the HUD block group's main component is disabled again and the
		// rank button's Unlocked flag is cleared.
		Hud.Instance.myBlockGroup.main.enabled = false;
		Hud.Instance.skillBar.rankButtons[0].Unlocked = false;
	}

	private void HandleOrientationChangedEvent(DeviceOrientation orientation)
	{
		switch (orientation)
		{
			case DeviceOrientation.Portrait:
			case DeviceOrientation.PortraitUpsideDown:
				finger.localPosition = fingerPosPortrait;
				break;
			case DeviceOrientation.LandscapeLeft:
			case DeviceOrientation.LandscapeRight:
				{
					// Screen point (0,0) is the bottom-left corner; its world y is halved and
					// lowered by 100, e.g. zero.y = -400 gives a finger y of -300 at x 150.
					var zero = Hud.Instance.camera2d.ScreenToWorldPoint(Vector3.zero);
					finger.localPosition = new Vector3(150f, zero.y / 2 - 100);
				}
				break;
		}
		// The text animation is moved through PerformAction with a 0.01 delay rather than
		// immediately.
		Singleton<UITutorialController>.Instance.PerformAction(() =>
		{
			Singleton<UITutorialController>.Instance.interactiveOverlay.textAnimation.transform.position = altTextPos;
		}, 0.01f);
	}

	private void DisableBoard()
	{
		if (isDisable)
		{
			return;
		}
		// While the board is busy and blocks are not dropping (velocity ≤ 0), the call reschedules
		// itself every 0.5 and returns; isDisable is set only when the disabling actually happens.
		if (!Stage.Current.Board.IsIdle && Stage.Current.Board.BlockDropVelocity <= 0f)
		{
			Singleton<UITutorialController>.Instance.PerformAction(() =>
			{
				DisableBoard();
			}, 0.5f);
			return;
		}
		isDisable = true;
		var slots = Stage.Current.Board.Slots;
		// Locked slots and empty slots are skipped; every other block is disabled.
		for (int index = 0; index < slots.Length; ++index)
		{
			if (slots[index].isLocked || slots[index].block == null)
			{
				continue;
			}
			DisableBlock(slots[index].block, true);
		}
	}

	private void EnableBoard()
	{
		// Reverses DisableBoard for the same set of slots; it neither checks nor resets isDisable.
		var slots = Stage.Current.Board.Slots;
		for (int index = 0; index < slots.Length; ++index)
		{
			if (slots[index].isLocked || slots[index].block == null)
			{
				continue;
			}
			DisableBlock(slots[index].block, false);
		}
	}

	private void DisableMonsterTap()
	{
		// Switches off each monster's touch collider so monsters cannot be tapped during this
		// step.
		for (int m = 0; m < Stage.Current.Monsters.Count; m++)
		{
			Stage.Current.Monsters[m].touchCollider.enabled = false;
		}
	}
}
