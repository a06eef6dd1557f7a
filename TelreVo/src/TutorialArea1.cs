/*
 * Builds the first-area introduction as a tutorial. OnStart stages the scene: it creates the
 * tutorial characters, hides the area's sealed-hero and bonus buttons and the HUD, opens a plain
 * background panel and clears the area's goo. It then queues a single enumerator step,
 * TickGooSplats, and base.OnStart starts that step. TickGooSplats pans the camera while goo
 * spreads, configures the stage-1 button, flies the avatar in and shows a tap prompt, then waits
 * for taps before starting stage 1. The field waitForButtonClick is the shared flag that every
 * wait loop polls and that OnStage1BtnClick clears. The other coroutines are cutscenes that share
 * mainCharacter, stage1Btn and stage1Tap: TickRunBack creates stage1Tap and subscribes the click
 * handler, and TickReturnToLunchbox then reuses both and unsubscribes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

public class TutorialArea1 : MultiStepTutorial
{
	// ===== SETUP =================================
	TutorialCharacter mainCharacter;
	/// <summary>
	/// Created hidden, with its ice sprite turned on, and revealed later when the legend flies in.
	/// </summary>
	TutorialCharacter legendCharacter;
	
	/// <summary>
	/// Target of the legend's exit flight and of the help hint in TickRunBack.
	/// </summary>
	UISealedHeroButton legendHeroBtn;
	/// <summary>
	/// Assigned by the polling loop in TickGooSplats. The later coroutines and UpdateTapPos
	/// dereference it, so they rely on that loop having found the button.
	/// </summary>
	UIStageButton stage1Btn;
	/// <summary>
	/// Drop-in tap object created in TickRunBack and shown again in TickReturnToLunchbox.
	/// </summary>
	StageButtonDropIn stage1Tap;
	
	// ===== INTRO_74_COIN =================================
	bool waitForButtonClick;
	/// <summary>
	/// Tap prompt created in TickGooSplats. It is positioned by UpdateTapPos and destroyed at the
	/// end of that coroutine.
	/// </summary>
	UIButton taptaptap;
	
	public override void OnStart()
	{		
		// area1 tutorial
		TutorialName = eAreaId.ABS_AREA01_00.ToString();
		
		// create main character
		var sel = Player.Instance.UserState.Dto.LunchBoxSelection[0];
		var id = sel.MainCharacter;
		var tut = TutorialController.Instance;
		var pos = new Vector3(0, 0, tut.zValue);
		// Placed at the screen origin on the tutorial depth layer. It is moved onto the selected
		// character icon below if that icon is found.
		mainCharacter = tut.CreateCharacter(id, pos, false);
		
		// create legend 
		legendCharacter = tut.CreateCharacter(TutorialController.LEGEND_TRUCE_HEROID, new Vector3(0, 0, 10), true);
		legendCharacter.gameObject.SetActive(false);
		legendCharacter.ice.gameObject.SetActive(true);
		// Looked up by the hero id converted to a string, the same id used to create the legend.
		legendHeroBtn = World.Instance.GetSealedHeroButton(TutorialController.LEGEND_TRUCE_HEROID.ToString());
		
		// hide other map button
		var map = World.Instance.areaManager.GetAreaMap(eAreaId.ABS_AREA01_00.ToString());
		if (map != null)
		{
			// Every sealed-hero node of area 1 is hidden.
			for (int i = 0; i < map.sealedHeroNodes.Length; ++i)
			{
				map.sealedHeroNodes[i].SetActive(false);
			}
		}
		
		// hide legend map button
		var legend_btn = World.Instance.GetStageButton(eStageId.SBS_AREA01_BONUS_STAGE01.ToString());
		if (legend_btn != null)
		{
			legend_btn.SetActive(false);
		}
		
		WorldHud.Refresh();
		WorldHud.Instance.HideAll();
		
		// update main character on main menu
		var main_menu = GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_CHARACTER_SELECTION) as UICharSelect;
		if (main_menu != null)
		{
			// get item
			var item = main_menu.GetSelectedCharacterItem();
			if (item != null)
			{
				// set same transform with character icon
				pos = item.characterIcon.transform.position;
				pos.z = tut.zValue;
				mainCharacter.transform.position = pos;
				mainCharacter.transform.rotation = item.characterIcon.transform.rotation;
				
				// set same scale with character sprite
				float scale = item.characterIcon.sprite.transform.lossyScale.x;
				mainCharacter.transform.localScale = new Vector3(scale, scale, scale);
			}
		}
		
		// dim the background
		World.Instance.avatarManager.ShowAvatar(false);
		// Replaces earlier panels with an empty panel whose callback switches it to a plain,
		// solid-coloured background.
		GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_EMPTY, eGUI_Control.GUI_PURGE_PREVIOUS, (p) => {
			p.usingSimpleBackground = true;
			p.backgroundColor = new Color32(0xff, 0xee, 0xd8, 0xff);
		});
		

		// clear all splats first
		Goo areaSplats = Singleton<GooManager>.Instance.GetArea(eAreaId.ABS_AREA01_00);
		// Existing splats are cleared here so the enumerator step can splat the area again from
		// scratch.
		if (areaSplats != null)
		{
			areaSplats.ClearGoo();
		}

		// tick the gooSplats, must wait until unload hero's skin
		AddEnumeratorTutorial(TickGooSplats());
		
		// Resolves to MultiStepTutorial.OnStart, which only starts the next step. BaseTutorial's
		// startAction is therefore not invoked from here.
		base.OnStart();
	}
	
	public override void OnEnd()
	{
		// Runs endAction first, then closes the background panel and shows the HUD again.
		base.OnEnd();
		
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
		WorldHud.Instance.ShowAll();
		WorldHud.Refresh();
	}
	
	IEnumerator TickGooSplats()
	{
		// wait for loading completant
		float t = 0f;
		// t grows by deltaTime/0.1, so the wait lasts about 0.1 s. At 60 fps each frame adds about
		// 0.167, so roughly 6 frames pass.
		while (t < 1f)
		{
			t += (Time.deltaTime / 0.1f);
			yield return null;
		}
		
		// Move to area
		World.Instance.MoveTo(World.Instance.worldCamera.aspect > 1 ? new Vector2(4300f, 250f) : new Vector2(5500f, 100f));
		
		// queue camera to start position
		if (World.Instance.worldCamera.aspect > 1f)
			StartCameraSequence (new Vector3(-2200f, 0f, 0f), 1000f);
		else
			StartCameraSequence (new Vector3(-4500f, 0f, 0f), 2000f);
		
		// start goo
		Singleton<GooManager>.Instance.GetArea(eAreaId.ABS_AREA01_00).GetComponent<SplatReveal>().Init();
		Singleton<GooManager>.Instance.GetArea(eAreaId.ABS_AREA01_00).GetComponent<WorldSplats>().StartSplats();
		
		// play fx splash water
		AudioUtils.FireCustomEvent("GooFill");
		
		// fade out gui bg
		yield return JobManager.Instance.StartCoroutine(GuiHelper.Fade(GuiManager.Instance.GUIBackground.gameObject, 0.5f, true, false));
		
		// wait for sequence
		bool stageCounterSetup = false;
		bool stageButtonSetup = false;
		// The area map and the stage-1 button may only appear while the camera moves, so both are
		// looked up every frame. Each is configured once, guarded by its flag. stage1Btn is
		// reassigned on every pass and keeps the last value found.
		while(!SequenceManager.Instance.SequenceFinished())
		{
			var map = World.Instance.areaManager.GetAreaMap(eAreaId.ABS_AREA01_00.ToString());
			if(map != null && stageCounterSetup == false)
			{
				// hide stage counter
				map.stageRemainCounter.gameObject.SetActive(false);
				stageCounterSetup = true;
			}
			
			stage1Btn = World.Instance.GetStageButton(eStageId.SBS_AREA01_NORMAL_STAGE01.ToString());
			if(stage1Btn != null && stageButtonSetup == false)
			{
				// move reward bubble anchor and activate its gameobject
				stage1Btn.rewardBubbleAnchor.localPosition += Vector3.up * 100f + Vector3.right * 150f;
				stage1Btn.rewardBubbleAnchor.gameObject.SetActive(true);
				
				// enable tutorial
				stage1Btn.isTutorialMode = true;
				
				// disable intro tap
				stage1Btn.transform.FindChild("DropInAnchor").gameObject.SetActive(false);
				
				stageButtonSetup = true;
			}
			yield return null;
		}
		
		World.Instance.avatarManager.mainAvatar.gameObject.SetActive(true);
		// Places the avatar 100 left of, 400 below and 10 toward negative z from the stage-1
		// button before its fly-in.
		World.Instance.avatarManager.mainAvatar.SetPosition(stage1Btn.transform.position - Vector3.right * 100f - Vector3.up * 400f - Vector3.forward * 10f);
		World.Instance.avatarManager.mainAvatar.FlyIn();
		AudioUtils.FireCustomEvent("TotalGachaUpWrapperFlyIn");
		
		// wait few then fade in text
		t = 0f;
		// t grows by deltaTime/2, so this pause lasts about 2 seconds.
		while (t < 1f)
		{
			t += Time.deltaTime / 2f;
			yield return null;
		}
		
		// update ui widget to instant refresh
		WorldHud.Refresh();
		
		// create taptaptap
		taptaptap = GameObject.Instantiate(TutorialController.Instance.taptaptapPrefab) as UIButton;
		// The pointing hand stays hidden during the first wait and appears for the second.
		var hand = taptaptap.FindChild("handAnchor").gameObject;
		hand.SetActive(false);
		
		// update the position
		UpdateTapPos(World.Instance.fluidCamera.currentOrientation);
		World.Instance.fluidCamera.onOrientationChange += UpdateTapPos;
		
		// popup it	
		JobManager.Instance.StartCoroutine(GuiHelper.ScaleFrom(taptaptap.gameObject, Vector3.zero, 0.25f));
		WorldHud.Refresh();
		
		// add event
		taptaptap.evClick += OnStage1BtnClick;
		
		// get dto for stage 1
		var stageDto1 = PlayerHelper.GetStageDto(eStageId.SBS_AREA01_NORMAL_STAGE01, Player.Instance.UserState.Progression);
		// The first wait happens only while stage 1's coin reward is uncollected. Its tap triggers
		// the stage button's OnClick. Otherwise the button's goo is set up directly with
		// InitGoo(true).
		if(!stageDto1.CollectedCoinReward)
		{
			// wait for click
			waitForButtonClick = true;
			// The tap sound event is fired every frame while waiting and stopped once the flag
			// clears.
			while(waitForButtonClick)
			{
				AudioUtils.FireCustomEvent("Tap1");
				yield return null;
			}
			AudioUtils.StopAllOfSound("SE_UI_TAPTAPTAP_01");
			AudioUtils.FireCustomEvent("Tap0");
			stage1Btn.OnClick(null);
		}
		else
		{
			stage1Btn.InitGoo(true);
		}
		
		// enable touch for some reason
		waitForButtonClick = true;
		
		hand.SetActive(true);
		// On each frame of the second wait, the GUI background is hidden and input is re-enabled,
		// overriding anything that turns them back off during the wait.
		while(waitForButtonClick)
		{
			GuiManager.Instance.GUIBackground.gameObject.SetActive(false);
			InputManager.Instance.Enabled = true;
			AudioUtils.FireCustomEvent("Tap1");
			yield return null;
		}
		AudioUtils.StopAllOfSound("SE_UI_TAPTAPTAP_01");
		AudioUtils.FireCustomEvent("Tap0");
		
		// remove event
		taptaptap.evClick -= OnStage1BtnClick;
		World.Instance.fluidCamera.onOrientationChange -= UpdateTapPos;
		
		taptaptap.animation.Play("TapTapTapped");
		// Waits for the tapped animation to finish before destroying the prompt.
		while (taptaptap.animation.isPlaying)
		{
			yield return null;
		}
		
		// weird but
		GameObject.Destroy(taptaptap);
		
		// HACK: Start stage
		UIStartStage.TutorialStartStage(stage1Btn.stageId);
	}
	
	/// <summary>
	/// The orientation argument is ignored. The method refocuses the world view, then maps the
	/// stage button's world position to the screen through the world camera and back through the
	/// fluid camera, so the prompt sits over the button in the fluid camera's space, 10 in front of
	/// the tutorial layer.
	/// </summary>
	void UpdateTapPos(DeviceOrientation orientation)
	{
		// focus the new button
		World.Instance.MoveTo(World.Instance.worldCamera.aspect > 1 ? new Vector2(2100f, 250f) : new Vector2(1000f, 100f));
		
		// convert screen -> world pos
		var screen_point = World.Instance.worldCamera.camera.WorldToScreenPoint(stage1Btn.transform.position);
		screen_point = World.Instance.fluidCamera.camera.ScreenToWorldPoint(screen_point);
		screen_point.z = (TutorialController.Instance.zValue - 10f);
		
		// done
		taptaptap.transform.position = screen_point;
	}
	
	/// <summary>
	/// Character-selection cutscene. The character returns to the start point, hovers, flies 2000
	/// up while the screen fades to black, and flies back while it fades in. It is then stamped
	/// into the main-character anchor at scale 5 with two and a half turns, and a dialogue waits to
	/// close. The vfx is parented to the character and returned to the pool before the stamp.
	/// </summary>
	IEnumerator TickCharacterSelected()
	{
		var start_pos = new Vector3(0, 0, TutorialController.Instance.zValue);
		var target_pos = TutorialController.Instance.mainCharacterAnchor.transform.position;		
		
		GameObject vfx = ObjectPool.Instance.SpawnObject(TutorialController.Instance.characterSelectionVfx, mainCharacter.transform.position + new Vector3(0,0,50)
			, null, "Gui");
		
		if (vfx != null)
		{
			vfx.gameObject.GetComponent<ParticleSystem>().Play ();
			vfx.gameObject.transform.parent = mainCharacter.transform;
		}
		
		// Moves back only if the character is more than 1 unit away (squared distance above 1).
		if ((mainCharacter.transform.position - start_pos).sqrMagnitude > 1.0f)
		{
			// move to start position
			mainCharacter.Move(1.0f, start_pos, 5, 360);
			while (mainCharacter.IsIdle() == false)
				yield return null;
		}
		
		// starting position
		mainCharacter.transform.position = start_pos;
		
		// [Cutscene 0-1] Idle
		mainCharacter.StopAnimation();
		mainCharacter.PlayAnimation("TutorialHeroHover");
		yield return new WaitForSeconds(1.0f);
		
		// [Cutscene 0-2] Call Animation
		mainCharacter.StopAnimation();

		AudioUtils.FireCustomEvent("TutorialCharFlies00");
		
		var flyout_pos = start_pos + new Vector3(0, 2000, 0);
		
		mainCharacter.Move (1.5f, start_pos, flyout_pos, 1, 1, 0, 0);
		// The flight and the fade run together. The fade is awaited first, then the loop below
		// waits for the flight to finish.
		yield return JobManager.Instance.StartCoroutine(GuiHelper.Fade(GuiManager.Instance.GUIBackground.gameObject, 1.5f, true, true, Color.black));
		
		while (mainCharacter.IsIdle() == false)
			yield return null;
		
		// teleport to mid-way
		World.Instance.MoveTo(new Vector2(640, 0));
		
		// [Cutscene 0-3] Flyback
		AudioUtils.FireCustomEvent("TutorialCharFlies01");
		mainCharacter.Move (1.5f, flyout_pos, start_pos, 1, 1, 0, 0);
		yield return JobManager.Instance.StartCoroutine(GuiHelper.Fade(GuiManager.Instance.GUIBackground.gameObject, 1.5f, true, false));

		
		// wait for back at the start position
		while (mainCharacter.IsIdle() == false)
			yield return null;
		
		mainCharacter.PlayAnimation("TutorialHeroHover");
		yield return new WaitForSeconds(1.0f);
			
		if (vfx != null)
		{
			ObjectPool.Instance.ReleaseObject(vfx);
		}
		// [Cutscene 0-4] Stamp
		mainCharacter.StopAnimation();
		mainCharacter.transform.position = start_pos;
		mainCharacter.transform.localScale = new Vector3(5.0f, 5.0f, 5.0f);
		AudioUtils.FireCustomEvent("TutorialCharFlies02");
		// Scale goes from 5 to 3 and z rotation from 0 to 900 degrees, which is two and a half
		// turns, over 0.6 units of move time.
		mainCharacter.Move(0.6f, start_pos, target_pos, 5.0f, 3.0f, 0.0f, 900f);
		
		while (mainCharacter.IsIdle() == false)
			yield return null;
		
		// Rotation is reset before parenting so the character sits upright inside the anchor.
		mainCharacter.transform.localRotation = Quaternion.identity;
		mainCharacter.transform.parent = TutorialController.Instance.mainCharacterAnchor;
		
		// [Cutscene 0-5] Say Helo
		TutorialController.Instance.SetDialogueCharacter(mainCharacter);
		var txt = GameData.Instance.Localization.Get(eLocalizationId.TUTORIAL_AREA1_DIALOGUE_1);
		TutorialController.Instance.ShowDialogue(txt, Anchor.BotCenter);
		while (TutorialController.Instance.isDialogueOn == true)
		{
			yield return null;
		}
		
		mainCharacter.SetActive(true);
		yield return null;
	}
	
	IEnumerator TickMoveForward()
	{
		// [Cutscene 0-6] Move with camera
		mainCharacter.PlayAnimation("TutorialHeroBounce");
		// Pans the camera 4000 right at speed 800 while the character bounces.
		StartCameraSequence(new Vector3(4000f, 0f, 0f), 800f);
		while (SequenceManager.Instance.SequenceFinished() == false)
			yield return null;
		mainCharacter.StopAnimation();
			
		// [Cutscene 0-7] charerer: Gawk under threat
		var txt = GameData.Instance.Localization.Get(eLocalizationId.TUTORIAL_AREA1_DIALOGUE_2);
		TutorialController.Instance.ShowDialogue(txt, Anchor.BotCenter);
		while (TutorialController.Instance.isDialogueOn == true)
		{
			yield return null;
		}
		mainCharacter.SetActive(true);
		mainCharacter.PlayAnimation("TutorialHeroScared");
		yield return new WaitForSeconds(3.5f);
		mainCharacter.StopAnimation();
		
		yield return new WaitForSeconds(1.0f);
	}
	
	IEnumerator TickRunBack()
	{
		//start going back
		mainCharacter.PlayAnimation("TutorialHeroBounce");
		// Created without starting so it can run alongside the goo fill inside one
		// ConcurrentSequence.
		BaseSequence cam_seq = StartCameraSequence(new Vector3(-4000, 0, 0), 1500, false);
		
		//make the goo follow the character a bit faster than the camera
		FillGooSequence goo_seq = new FillGooSequence();
		goo_seq.start = 5000f;
		goo_seq.distance = 6000f;
		// The goo starts at 5000 and fills 6000 at speed -1600, while the camera pans 4000 at
		// 1500, so the goo moves faster than the camera.
		goo_seq.speed = -1600f;
		goo_seq.areaId = eAreaId.ABS_AREA01_00;
		
		ConcurrentSequence co_seq = new ConcurrentSequence();
		co_seq.seqs.Add(cam_seq);
		co_seq.seqs.Add(goo_seq);
		
		SequenceManager.Instance.AddSequence(co_seq);
		SequenceManager.Instance.StartSequence();
		
		while (SequenceManager.Instance.SequenceFinished() == false)
			yield return null;
		mainCharacter.StopAnimation();
		
		// legend comes in
		var screen_center = World.Instance.GuiToWorldTranform(new Vector3(0f, 0f, 0f));
		// The GUI origin is converted to world space and placed at z -6. The legend drops in from
		// y 2000 above it.
		screen_center.z = -6.0f;
		
		var start_pos = screen_center;
		start_pos.y = 2000f;
		
		var end_pos = legendHeroBtn.gameObject.transform.position;
		
		legendCharacter.Move(1f, start_pos, screen_center, 3f, 6f, 0f, 0f);
		// Must follow Move, because Move resets the acceleration to 0. Speed grows by 0.1 on each
		// TickMove call, so after 10 calls it is 2.0.
		legendCharacter.SetAcceleration(0.1f);
		legendCharacter.gameObject.SetActive(true);
		while (legendCharacter.IsIdle() == false)
			yield return null;
		
		// [Cutscene 0-9] Legend says: Yo!
		var loc = GameData.Instance.Localization;
		TutorialController.Instance.ShowDialogue(loc.Get(eLocalizationId.TUTORIAL_AREA1_TALK_9), Anchor.BotCenter);
		while (TutorialController.Instance.isDialogueOn == true)
			yield return null;
		mainCharacter.SetActive(true);
		
		yield return new WaitForSeconds(0.5f);
		
		// [Cutscene 0-10] Legend: Hataita 
		legendCharacter.Move(1f, screen_center, end_pos, 6f, 3f, 0f, 0f);
		legendCharacter.SetAcceleration(0.1f);
		
		while (legendCharacter.IsIdle() == false)
			yield return null;
		
		legendCharacter.gameObject.SetActive(false);
		
		legendHeroBtn.SetActive(true);
		var help_hint = TutorialController.Instance.CreateHint(legendHeroBtn.transform, Vector3.zero, -1);
		
		// [Cutscene 0-11] Tap to begin
		stage1Btn.rewardBubbleAnchor.gameObject.SetActive(true);
		stage1Tap = stage1Btn.CreateDropInObj(true);
		stage1Tap.shadow.gameObject.SetActive(false);
		
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_EMPTY);
		
		// Stays subscribed through TickReturnToLunchbox, which reuses this subscription for its
		// own wait and removes it.
		stage1Btn.evClick += OnStage1BtnClick;
		
		waitForButtonClick = true;
		
		TutorialController.Instance.ShowDialogue(loc.Get(eLocalizationId.TUTORIAL_AREA1_TALK_10), Anchor.BotCenter, false, null);
		TutorialController.Instance.FocusOnTransform(stage1Btn.transform, 200f, true, false);
		
		while (waitForButtonClick == true)
			yield return null;
		
		help_hint.SetActive(false);
		
		stage1Tap.PlayTappedFx(false);
		stage1Tap.gameObject.SetActive(false);

		TutorialController.Instance.CloseDialogue(false);
		TutorialController.Instance.mask.SetEnable(false);
		TutorialController.Instance.FocusOnTransform(null);
		
		// The coin counter is shown for about one second with its button disabled, then hidden
		// again.
		WorldHud.Instance.textCoin.transform.parent.gameObject.SetActive(true);
		WorldHud.Instance.btnCoin.isEnabled = false;
		yield return new WaitForSeconds(1);
		WorldHud.Instance.textCoin.transform.parent.gameObject.SetActive(false);
	}
	
	
	/// <summary>
	/// Shared by the tap prompt and the stage-1 button. Clearing the flag ends whichever wait loop
	/// is running.
	/// </summary>
	void OnStage1BtnClick(UIButton btn)
	{
		waitForButtonClick = false;
	}
	
	/// <summary>
	/// Relies on TickRunBack having created stage1Tap and left the stage-1 click handler
	/// subscribed.
	/// </summary>
	IEnumerator TickReturnToLunchbox()
	{
		// [Cutscene 0-13] text
		var loc = GameData.Instance.Localization;
		var content_strs = new List<string>();
		content_strs.Add(loc.Get(eLocalizationId.TUTORIAL_AREA1_TALK_11));
		content_strs.Add(loc.Get(eLocalizationId.TUTORIAL_AREA1_TALK_12));

		bool wait_for_click = true;
		// The callback fires after both texts, so the loop below waits until the dialogue is
		// clicked through.
		TutorialController.Instance.ShowDialogue(content_strs, Anchor.BotCenter, true, (btn) => {
			wait_for_click = false;
			return;
		});
		
		while (wait_for_click == true)
			yield return null;
		
		
		// show character again
		mainCharacter.SetActive(true);
		
		stage1Tap.gameObject.SetActive(true);
		stage1Tap.PlayTapLoopFx(true);
		
		waitForButtonClick = true;
		TutorialController.Instance.FocusOnTransform(stage1Btn.transform, 200f, true, false);
			
		while (waitForButtonClick == true)
			yield return null;
		
		// [Cutscene 0-14] play vfx of jump
		stage1Tap.PlayTappedFx(false);
		stage1Tap.gameObject.SetActive(false);
		
		// remove event
		stage1Btn.evClick -= OnStage1BtnClick;
		
		AudioUtils.FireCustomEvent("TutorialCharFlies02");
		
		// fade-out text
		TutorialController.Instance.CloseDialogue(false);
		TutorialController.Instance.mask.SetEnable(false);
		TutorialController.Instance.FocusOnTransform(null);
		
		// rotate-jump back
		var target_pos = new Vector3(0, 0, TutorialController.Instance.zValue);
		var start_pos = TutorialController.Instance.mainCharacterAnchor.transform.position;
		// Mirrors the stamp in TickCharacterSelected: scale goes from 3 to 5 and rotation from 0
		// to -900 degrees over 0.6.
		mainCharacter.Move(0.6f, start_pos, target_pos, 3.0f, 5f, 0.0f, -900f);
		
		var t = 0f;
		// This timer counts raw deltaTime, separate from the move's own timer, to place the seal
		// sound about 0.67 s into the jump.
		while(t < 0.67f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		
		AudioUtils.FireCustomEvent("MapSealBreakTail01");

		while (mainCharacter.IsIdle() == false)
			yield return null;
	
		mainCharacter.transform.localRotation = Quaternion.identity;
		
		// jump into my burger
		var myblock_pos = World.Instance.avatarManager.mainAvatar.lunchBox.leftEle.transform.position;
		// Jumps from the start point into the main avatar's lunch box element over 3 units of move
		// time, shrinking from 5 to 1.2. The acceleration set next must come after Move.
		mainCharacter.Move(3f, target_pos, myblock_pos, 5f, 1.2f, 0f, 0f);
		mainCharacter.SetAcceleration(0.2f);
		
		while (mainCharacter.IsIdle() == false)
			yield return null;
		
		// vfx temp
		ObjectPool.Instance.SpawnObject(TutorialController.Instance.onReachVfx, myblock_pos, null, "Gui");
		
		// HACK: Start stage
		UIStartStage.TutorialStartStage(stage1Btn.stageId);
		
		yield return null;
	}
}
