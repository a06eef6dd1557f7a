/*
 * Tutorial step in which the player taps a monster to defeat it. On begin every monster is set to
 * 1 health, shows its bandaid and is sent toward hex (3, 2). The timer is also paused, and
 * matching and removers are turned off. After the overlay flies in, board blocks are disabled once
 * the board settles, a hint message repeats above slot (3, 2) and monster touch colliders are
 * enabled. The first monster tap switches to a second message, and collecting a monster completes
 * the step and stops and hides the message.
 */
using System;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;

public class UITutorialStepTapKill : UITutorialStep
{
	/// <summary>
	/// Assigned only in RegisterCallbacks, which therefore has to run before OnBegin reads its
	/// orientation.
	/// </summary>
	FluidUIPanel fluidUiPanel;

	bool isDisable = false;
	bool msgLoop = false;
	bool isUpdate = false;
	bool isMonsterMoved = false;

	eLocalizationId msgLocId = eLocalizationId.MSG_TUTORIAL_TAP_MONSTER;

	private static readonly Vector3 altTextPos = new Vector3(0, 300f, -100f);

	public override bool OnBegin()
	{
		var locale = GameData.Instance.Localization;

		interactiveOverlayUpper = locale.Get(eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_UPPER);
		interactiveOverlayMain = locale.Get(eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_MAIN);
		interactiveOverlayDesc = locale.Get(eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_DESC);

		failureOverlayUpper = locale.Get(eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_FAIL_UPPER);
		failureOverlayMain = locale.Get(eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_FAIL_MAIN);

		// Every monster's damage call shares this one metadata Id, and the amount passed equals
		// the health just set.
		var damageMetadata = new DamageMetadata { Id = Guid.NewGuid().ToString() };
		foreach (var monster in Stage.Current.Monsters)
		{ 
			monster.Health = 1f;
			monster.bandaid.SetActive(true);
			monster.OnDamage(null, monster.Health, Vector3.zero, damageMetadata);
			monster.BitchSlapForcedDestination = new HexCoord(3, 2);
		}

		Stage.Current.PlayTimer.Pause(true);
		Stage.Current.Board.InputEnabled = true;
		Stage.Current.Board.MatchingEnabled = false;
		Stage.Current.Board.EnableRemovers = false;

		var interactiveOverlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		interactiveOverlay.miniScreen.gameObject.SetActive(false);

		var result = base.OnBegin();
		// Assigned after base.OnBegin, so this value replaces whatever the base call set.
		InputManager.Instance.Enabled = true;

		HandleOrientationChangedEvent(fluidUiPanel.loadedOrientation);

		SetupBoard(0, true);

		if(!isUpdate)
		{
			isUpdate = true;
		}

		Analytics.LogEvent("TUTORIAL_UITutorialStepTapKill", 1);
		return result;
	}

	public override void OnEnd()
	{
		var interactiveOverlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		interactiveOverlay.miniScreen.gameObject.SetActive(true);
	}

	public override void FlyIn()
	{
		var interactiveOverlay = Singleton<UITutorialController>.Instance.interactiveOverlay;

		interactiveOverlay.FlyText(UITutorialOverlay.FlyMode.In);
		interactiveOverlay.FlyInset(UITutorialOverlay.FlyMode.In, delegate()
		{
			interactiveOverlay.OnDoneFlyIn();

			DisableBoard();

			msgLoop = true;
			SendMsgLoop();
	
			EnableMonsterTap();
		});
	}

	public override void FlyOut()
	{
		var interactiveOverlay = Singleton<UITutorialController>.Instance.interactiveOverlay;
		interactiveOverlay.FlyInset(UITutorialOverlay.FlyMode.Out);
		interactiveOverlay.FlyText(UITutorialOverlay.FlyMode.Out, delegate()
		{
			// The step is marked done only after the text has flown out; then the controller
			// advances.
			IsDone = true;
			Singleton<UITutorialController>.Instance.GetNextStep();
		}, 0, false);
	}

	public override void RegisterCallbacks()
	{
		base.RegisterCallbacks();

		Stage.Current.Logic.MonsterCollectedEvent += HandleMonsterCollectedEvent;
		Stage.Current.Logic.GroupMatchedEvent += HandleGroupMatchedEvent;
		
		GuiManager.Instance.OnTouched += HandleOnTouched;

		fluidUiPanel = Singleton<UITutorialController>.Instance.interactiveOverlay.transform.GetChild(0).GetComponent<FluidUIPanel>();
		fluidUiPanel.OrientationChangedEvent += HandleOrientationChangedEvent;
	}

	public override void DeregisterCallbacks()
	{
		base.DeregisterCallbacks();

		Stage.Current.Logic.MonsterCollectedEvent -= HandleMonsterCollectedEvent;
		Stage.Current.Logic.GroupMatchedEvent -= HandleGroupMatchedEvent;
		
		GuiManager.Instance.OnTouched -= HandleOnTouched;

		fluidUiPanel.OrientationChangedEvent -= HandleOrientationChangedEvent;
	}

	bool HandleGroupMatchedEvent(Group group)
	{
		// Auto matches are ignored, and a player-made match before completion cuts input and
		// re-validates the step. The result is false in every case.
		if (group.isAutoMatch)
		{
			return false;
		}

		if(!complete)
		{
			Stage.Current.Board.InputEnabled = false;
			ValidateStep();
		}
		return false;
	}

	void HandleMonsterCollectedEvent(StageMonster monster, bool elementalAttack)
	{
		complete = true;
		ValidateStep();
		// Clearing msgLoop ends the message loop at its next callback.
		msgLoop = false;
		Singleton<UITutorialController>.Instance.interactiveOverlay.msgAnimation.gameObject.SetActive(false);
	}

	void HandleOnTouched(UIEntity entity)
	{
		var tap = entity as UIMonsterTapHandler;
		if(tap == null)
			return;

		// Unsubscribes itself, so only the first tap on a monster switches the message; taps on
		// other UI entities are ignored.
		GuiManager.Instance.OnTouched -= HandleOnTouched;
		msgLocId = eLocalizationId.MSG_TUTORIAL_TAP_MONSTER_2;

		// Stops the controller's running coroutines and swaps in the TutorialTextMsgFlyThrough2
		// clip before the new message is sent.
		Singleton<UITutorialController>.Instance.StopAllCoroutines();
		Singleton<UITutorialController>.Instance.interactiveOverlay.msgAnimation.clip = Singleton<UITutorialController>.Instance.interactiveOverlay.msgAnimation.GetClip("TutorialTextMsgFlyThrough2");
		SendMsgLoop();
	}

	void HandleOrientationChangedEvent(DeviceOrientation orientation) 
	{
		// After a 0.01 s delay the message is placed 300 units above slot (3, 2) with z offset
		// -100, the same hex the monsters are sent to.
		Singleton<UITutorialController>.Instance.PerformAction(delegate()
		{
			Singleton<UITutorialController>.Instance.interactiveOverlay.msgAnimation.transform.position = Stage.Current.Board.GetSlot(3, 2).Position + altTextPos;
		}, 0.01f);
	}

	public override void OnComplete()
	{
		AudioUtils.FireCustomEvent("StageClearTutorial");
		base.OnComplete();
	}

	void DisableBoard()
	{
		if (isDisable)
		{
			return;
		}

		// While the board is not idle and BlockDropVelocity is not positive, it retries every 0.5
		// s. isDisable lets the disabling pass run only once, and locked or empty slots are
		// skipped.
		if(!Stage.Current.Board.IsIdle && Stage.Current.Board.BlockDropVelocity <= 0.0f)
		{
			Singleton<UITutorialController>.Instance.PerformAction(delegate()
			{
				DisableBoard();
			}, 0.5f);
			return;
		}

		isDisable = true;
		foreach(var slot in Stage.Current.Board.Slots)
		{
			if(slot.isLocked || slot.block == null)
				continue;

			DisableBlock(slot.block, true);
		}
	}

	/// <summary>
	/// Sends the current message and calls itself again from the send callback until msgLoop is
	/// cleared; msgLocId is read on each pass, so a change shows on the next message.
	/// </summary>
	void SendMsgLoop()
	{
		if (!msgLoop)
		{
			return;
		}

		var locale = GameData.Instance.Localization;
		Singleton<UITutorialController>.Instance.interactiveOverlay.SendMsg(locale.Get(msgLocId), delegate()
		{
			SendMsgLoop();
		});
	}

	void EnableMonsterTap()
	{
		for(int i=0; i <Stage.Current.Monsters.Count; i++)
		{
			Stage.Current.Monsters[i].touchCollider.enabled = true;
		}
	}
}
