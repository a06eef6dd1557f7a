/*
 * Shows the player's lunchbox avatar on the area map, moves it along map path nodes, and pins a
 * shrunken marker to the screen edge when its map position falls outside the visible width.
 * Initialize must run first: it hooks orientation changes, measures the screen inset, builds the
 * lunchbox from the player's selection and wires the click handlers. An outside owner calls Tick
 * for path movement and camera panning, while LateUpdate separately places the edge marker. MoveTo
 * either walks a spline between two stage nodes or hands off to a previous area map's transition,
 * and both routes end by raising MoveEndedEvent. The rest plays lunchbox clips and the balloon and
 * rocket coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using TelreVo;

public class UIAvatarMain : MonoBehaviour 
{
	/// <summary>
	/// Vertical shift from a map node to where the avatar is drawn; the camera targets add the same
	/// shift so they aim at the drawn position.
	/// </summary>
	private const float lunchboxOffsetY = -100f;
	private static readonly Vector3 defaultScale = new Vector3(0.4f, 0.4f, 1.0f);
	/// <summary>
	/// Scales used while the avatar sits at the screen edge; OnOrientationChanged copies one of
	/// them into offScreenScale.
	/// </summary>
	private static readonly Vector3 offScreenPortraitScale = new Vector3(0.2f, 0.2f, 1.0f);
	private static readonly Vector3 offScreenLandscapeScale = new Vector3(0.3f, 0.3f, 1.0f);

	public UILunchBox_ElementPair lunchBox;
	public UITextMeshShadow	lunchBoxNewFlag;
	public UIButton btnBorder;
	public ex3DSprite border;
	public ex3DSprite border2;
	public Transform balloonLeft;
	public Transform balloonRight;
	public GameObject shadow;

	public AnimationCurve positionCurve;
	public AnimationCurve scaleCurve;
	public AnimationCurve rotationCurve;

	public Vector3 CurrentPosition { get; private set; }
	public Vector3 CameraFocusPosition { get; set; }

	public delegate void MoveEndedEventHandler(UIAvatarMain avatar);
	public event MoveEndedEventHandler MoveEndedEvent;

	/// <summary>
	/// Spline for the current walk. targetTimer runs from 0 to targetDuration, and walking is idle
	/// whenever targetTimer has reached targetDuration, which holds at start since both are 0.
	/// </summary>
	private Spline.Path targetPath;
	private float targetTimer;
	private float targetDuration;

	/// <summary>
	/// Camera pan state started by a click on the edge marker; focusTime counts up to focusDuration
	/// seconds.
	/// </summary>
	private bool isGettingFocus;
	private float focusTime;
	private float focusDuration = 1f;

	/// <summary>
	/// World-space screen bounds inset by screenOffset on each side, recomputed every LateUpdate.
	/// </summary>
	private Rect screenRect;
	private Vector2 screenOffset;
	private Vector3 offScreenScale;

	private FluidUIPanel fluidUiPanel;

	public Texture profileTexture;

	//###########################################################
	public void Initialize() {
		// The handler is subscribed and then called once with the loaded orientation, so
		// offScreenScale is set before any edge check.
		fluidUiPanel = WorldHud.Instance.GetComponentInChildren<FluidUIPanel>();
		fluidUiPanel.OrientationChangedEvent += OnOrientationChanged;
		OnOrientationChanged(fluidUiPanel.loadedOrientation);
		transform.localScale = defaultScale;

		// The object is switched on just long enough to read the lunchbox collider bounds, then
		// off again. The inset is 1.5 times the lunchbox size at default scale, keeping the marker
		// that far inside each screen edge.
		gameObject.SetActive(true);
		screenOffset = new Vector2();
		screenOffset.x = lunchBox.collider2D.bounds.size.x * defaultScale.x * 1.5f;
		screenOffset.y = lunchBox.collider2D.bounds.size.y * defaultScale.y * 1.5f;
		gameObject.SetActive(false);

		Refresh();
		RefreshLunchBoxNewFlag();

		lunchBox.AddUniqueEventHandler(OnLunchBoxClicked);
		btnBorder.AddUniqueEventHandler(OnLunchBoxClicked);
	}

	/// <summary>
	/// Only LandscapeLeft and Portrait change offScreenScale; other orientations keep the previous
	/// value. An avatar already outside the width gets the new scale at once.
	/// </summary>
	private void OnOrientationChanged(DeviceOrientation orientation) {
		switch (orientation) {
			case DeviceOrientation.LandscapeLeft:
				offScreenScale = offScreenLandscapeScale;
				break;
			case DeviceOrientation.Portrait:
				offScreenScale = offScreenPortraitScale;
				break;
		}

		//refresh off-screen size
		if (!WithinScreenWidth(CurrentPosition.x)) {
			transform.localScale = offScreenScale;
		}
	}

	public void Refresh() {
		// The lunchbox always shows the first entry of LunchBoxSelection, and its element type
		// also indexes elementColors to tint the border.
		var decorationList = PlayerHelper.CloneDecorationSelection(Player.Instance.UserState.Summary.DecorationSelection);
		var lunchBoxSelection = Player.Instance.UserState.Dto.LunchBoxSelection[0];
		var elementType = (eElementTypeId)lunchBoxSelection.ElementType;
		lunchBox.SetDecorations(decorationList);
		lunchBox.SetElement(elementType, lunchBoxSelection.MainCharacter, lunchBoxSelection.SubCharacter, true);
		lunchBox.SetDecorationMode(false);

		lunchBox.leftEle.collider2D.enabled = false;
		lunchBox.rightEle.collider2D.enabled = false;

		border.color = GameConfig.Instance.elementColors[(int)elementType];
	}

	public void RefreshLunchBoxNewFlag()
	{
		if( lunchBoxNewFlag != null )
		{
			// The badge counts new characters, new decorations and held unlock tickets, e.g. 2 + 1
			// + 0 shows "3". The badge's parent is hidden when the sum is 0, though the text is
			// still set.
			int ticketCount = InventoryHelper.GetBoostAmount( Player.Instance.UserState.Dto.Inventory.CharacterBoosts, eSkillId.LunchBoxUnlockItemBaseSkillId );
			NewFlags flags = PlayerState.GetNewFlags();
			int newFlagCount = flags.Characters.Count + flags.Decorations.Count + ticketCount;
			lunchBoxNewFlag.transform.parent.gameObject.SetActive( newFlagCount > 0 );
			lunchBoxNewFlag.SetText( newFlagCount.ToString() );
		}
	}

	/// <summary>
	/// Keeps the current depth, shifts y by lunchboxOffsetY and records the result as
	/// CurrentPosition; node (300, 200) becomes (300, 100). Edge handling later moves
	/// transform.position elsewhere but always measures against CurrentPosition.
	/// </summary>
	public void SetPosition(Vector3 pos) {
		pos.z = transform.position.z;
		pos.y += lunchboxOffsetY;
		transform.position = pos;
		CurrentPosition = pos;
	}

	/// <summary>
	/// Path movement runs first, so a focus pan in the same call reads the updated CurrentPosition.
	/// </summary>
	public void Tick(float dt) {
		TickMoveTo(dt);
		TickCamFocus(dt);
	}

	/// <summary>
	/// Edge placement runs every frame on its own, whether or not Tick is called.
	/// </summary>
	void LateUpdate() {
		TickUpdateOffScreenPosition(Time.deltaTime);
	}

	public void MoveTo(UIAreaMap areaMap, eEventAreaId from, eEventAreaId to) {
		// A from value of 0 goes to AreaTransition, which works out the starting stage itself.
		if (from == 0) {
			AreaTransition(areaMap, from, to);
			return;
		}

		var posFrom = areaMap.GetNodeIdForStage(from);
		var posTo = areaMap.GetNodeIdForStage(to);
		// If either stage has no node (negative id), nothing starts and MoveEndedEvent is not
		// raised. Otherwise the path holds every node from posFrom to posTo inclusive.
		if (posFrom >= 0 && posTo >= 0) {
			targetPath = new Spline.Path();
			targetPath.path = new Vector3[posTo - posFrom + 1];

			for (int i = posFrom; i <= posTo; ++i) {
				targetPath.path[i - posFrom] = areaMap.pathNodes[i].position;
			}

			// A single-node path ends the move at once.
			if (targetPath.path.Length < 2) {
				if (MoveEndedEvent != null) MoveEndedEvent(this);
				return;
			}

			SetPosition(targetPath.path[0]);
			targetTimer = 0;
			// Half a second per node: nodes 3 to 6 give 4 points and a 2 second walk.
			targetDuration = 0.5f * targetPath.path.Length;
		}
	}

	private void AreaTransition(UIAreaMap areaMap, eEventAreaId from, eEventAreaId to) {
		// The previous area is taken as areaId minus one; when that is NONE there is no area to
		// come from, so the move ends at once.
		var nextAreaId = (eAreaId)(areaMap.areaId - 1);
		if (nextAreaId == eAreaId.NULL) {
			if (MoveEndedEvent != null) MoveEndedEvent(this);
			return;
		}

		var lastStageId = eStageId.NULL;
		var progression = Player.Instance.UserState.Progression;
		// Scans progressions last to first and each one's unlocked stages last to first, skipping
		// bonus and multiplayer stages, stages without a collected coin reward, and stages in the
		// destination event area. The first stage left over supplies the from area passed to the
		// transition.
		for (int j = progression.Count - 1; j >= 0; j--) {
			for (int i = progression[j].UnlockedStages.Count - 1; i >= 0; i--) {
				var stage = progression[j].UnlockedStages[i];
				var stage_id = stage.Id.ToString();
				if (stage_id.Contains("BONUS") || stage_id.Contains("MULTIPLAYER")) continue;
				if (!stage.CollectedCoinReward) continue;
				from = PlayerHelper.GetEventAreaFromInner(stage.Id, GameData.Instance.ProgressionData);
				if (from == to) continue;
				lastStageId = stage.Id;
				break;
			}
			if (lastStageId != eStageId.NULL) break;
		}

		// The map looked up is the one named after the previous area id.
		var prevAreaMap = World.Instance.areaManager.GetAreaMap(nextAreaId.ToString());
		// The handler removes itself when the transition ends, so repeated transitions on the
		// same map raise MoveEndedEvent once each.
		UIAreaMap.AreaTransitionEnded onTransitionEnded = null;
		onTransitionEnded = () => {
			prevAreaMap.AreaTransitionEndedEvent -= onTransitionEnded;
			if (MoveEndedEvent != null) MoveEndedEvent(this);
		};
		prevAreaMap.AreaTransitionEndedEvent += onTransitionEnded;
		prevAreaMap.StartAreaTransition(from, areaMap, to);
	}

	private void TickMoveTo(float dt) {
		if (targetTimer >= targetDuration) return;

		var curPos = Vector3.zero;
		targetTimer += dt;
		if (targetTimer < targetDuration) {
			// The camera is lerped from where it is toward the avatar by the path fraction, so it
			// closes in faster as the walk goes on.
			var delta = targetTimer / targetDuration;
			curPos = Spline.Interp(targetPath, delta);
			SetPosition(curPos);

			var camPos = Vector2.Lerp(World.Instance.worldCamera.transform.position, (Vector2)curPos + Vector2.up * lunchboxOffsetY, delta);
			World.Instance.MoveTo(camPos);
		}
		else {
			targetTimer = targetDuration;
			curPos = Spline.Interp(targetPath, 1);
			SetPosition(curPos);

			World.Instance.MoveTo((Vector2)CameraFocusPosition + Vector2.up * lunchboxOffsetY);
			if (MoveEndedEvent != null) MoveEndedEvent(this);
		}
	}

	private void TickCamFocus(float dt) {
		if (!isGettingFocus) return;

		focusTime += dt;
		// The lerp fraction grows with focusTime, so the camera eases in from its current spot;
		// after focusDuration (1 s) it snaps to CurrentPosition and the pan stops.
		World.Instance.MoveTo(Vector2.Lerp(World.Instance.worldCamera.transform.position, CurrentPosition, focusTime / focusDuration));
		if (focusTime >= focusDuration) {
			isGettingFocus = false;
			World.Instance.MoveTo(CurrentPosition);
		}
	}

	private void TickUpdateOffScreenPosition(float dt) {
		UpdateScreenRect();
		// Back inside the width, a scale below default marks edge mode, so the border is hidden
		// and the avatar returns to its map position and default scale.
		if (WithinScreenWidth(CurrentPosition.x)) {
			if (transform.localScale.x < defaultScale.x) {
				border.gameObject.SetActive(false);
				transform.position = CurrentPosition;
				transform.localScale = defaultScale;
			}
			return;
		}

		// With a GUI panel open the marker stays where it last was.
		if (GuiManager.Instance.HasPanelOpen()) {
			return;
		}

		var screenPos = transform.position;

		//set off-screen scale
		if (!border.gameObject.activeSelf) {
			border.gameObject.SetActive(true);
			screenPos.z -= 50; //move to front
			if (screenPos.z <= lunchboxOffsetY) {
				screenPos.z = -50;
			}
			transform.localScale = offScreenScale;
		}

		// The marker sits where the line from the view centre to the avatar meets the left or
		// right inset edge. With centre (0, 0), avatar (1000, 200) and xMax 400, rx is 400 and ry
		// is 80, giving (400, 80). Only the side edges are used; y follows the same slope.
		var camPos = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		camPos = World.Instance.worldCamera.ScreenToWorldPoint(camPos);
		var dir_x = CurrentPosition.x - camPos.x;
		var dir_y = CurrentPosition.y - camPos.y;
		var rx = (dir_x > 0 ? screenRect.xMax : screenRect.xMin) - camPos.x;
		var ry = rx * dir_y / dir_x;

		screenPos.x = camPos.x + rx;
		screenPos.y = camPos.y + ry;
		transform.position = screenPos;

		// Negates both border widths whenever their sign disagrees with the side the avatar lies
		// on.
		if ((dir_x > 0 && border.width < 0) || (dir_x < 0 && border.width > 0)) {
			var w = -border.width;
			border.width = border2.width = w;
		}

		border.transform.localScale = lunchBox.transform.localScale;
	}

	/// <summary>
	/// Each of these plays a one-off clip and queues the idle loop after it; Idle plays the loop
	/// straight away.
	/// </summary>
	public void FlyIn() {
		AudioUtils.FireCustomEvent("GachaStart01", 0.8333f);
		AudioUtils.FireCustomEvent("CharDialogue", 0.8333f);
		lunchBox.transform.parent.animation.Play("LunchboxFlyIn");
		lunchBox.transform.parent.animation.PlayQueued("LunchboxIdle");
	}

	public void Jump() {
		lunchBox.transform.parent.animation.Play("AvatarJump");
		lunchBox.transform.parent.animation.PlayQueued("LunchboxIdle");
	}

	public void Stretch() {
		lunchBox.transform.parent.animation.Play("LunchboxStretch");
		lunchBox.transform.parent.animation.PlayQueued("LunchboxIdle");
	}

	public void Idle() {
		lunchBox.transform.parent.animation.Play("LunchboxIdle");
	}

	//###########################################################
	private void OnLunchBoxClicked(UIButton src) {
		if (WithinScreenWidth(CurrentPosition.x)) {
			//move to lunchbox page
			GuiManager.Instance.OpenUILunchBox(eGUI_Control.GUI_NORMAL);
		} else {
			isGettingFocus = true;
			focusTime = 0;
		}
	}

	/// <summary>
	/// The screen corners (0, 0) and (width, height) are converted to world space and pulled inward
	/// by screenOffset.
	/// </summary>
	private void UpdateScreenRect() {
		var camPos1 = Vector3.zero;
		var camPos2 = new Vector3(Screen.width, Screen.height, 0);
		camPos1 = World.Instance.worldCamera.ScreenToWorldPoint(camPos1);
		camPos2 = World.Instance.worldCamera.ScreenToWorldPoint(camPos2);

		screenRect.xMin = camPos1.x + screenOffset.x;
		screenRect.yMin = camPos1.y + screenOffset.y;
		screenRect.xMax = camPos2.x - screenOffset.x;
		screenRect.yMax = camPos2.y - screenOffset.y;
	}

	/// <summary>
	/// Only x is tested, so an avatar above or below the view still counts as on-screen.
	/// </summary>
	private bool WithinScreenWidth(float x) {
		return x >= screenRect.xMin && x <= screenRect.xMax;
	}

	public IEnumerator GrowBalloon() {
		// Balloons are shown before the grow clip starts; ShrinkBalloon hides them only after its
		// 2 second wait.
		balloonLeft.gameObject.SetActive(true);
		balloonRight.gameObject.SetActive(true);
		lunchBox.transform.parent.animation.Play("LunchboxGrowBalloon");
		AudioUtils.FireCustomEvent("MPHighScorePlatformRise");
		yield return new WaitForSeconds(2);
	}

	public IEnumerator ShrinkBalloon() {
		lunchBox.transform.parent.animation.Play("LunchboxShrinkBalloon");
		yield return new WaitForSeconds(2);
		balloonLeft.gameObject.SetActive(false);
		balloonRight.gameObject.SetActive(false);
	}

	/// <summary>
	/// Reparents the two element transforms under the rocket seats and flies them there over one
	/// second of frame time, then snaps them to each seat's origin, the end scale and the seat's
	/// rotation. The copilot runs on a delayed clock (t - 0.25) / 0.75, so at t = 0.625 it is at
	/// 0.5.
	/// </summary>
	public IEnumerator JumpToRocket(Transform pilotTarget, Transform copilotTarget) {
		this.lunchBox.transform.parent.animation.Stop();

		var pilot = this.lunchBox.leftEle.transform;
		var copilot = this.lunchBox.rightEle.transform;
		pilot.parent = pilotTarget;
		copilot.parent = copilotTarget;
		var startScalePilot = pilot.localScale;
		var startScaleCopilot = copilot.localScale;
		var startPosPilot = pilot.position;
		var startPosCopilot = copilot.position;
		var t = 0f;
		var copilotDelay = 0.25f;
		var scalePeak = new Vector3(2, 2, 1);
		var scalePeakCopilot = new Vector3(2.5f, 2.5f, 1);
		var scaleEnd = new Vector3(0.4f, 0.4f, 1);

		// 810 degrees of spin when the pilot seat is left of the pilot, otherwise -630.
		var rotationAmount = (pilotTarget.position.x < startPosPilot.x) ? 360 * 2 + 90 : -(360 + 270);
		while (t < 1f) {
			t += Time.deltaTime;
			pilot.localEulerAngles += Vector3.forward * Time.deltaTime * rotationAmount;
			copilot.localEulerAngles += Vector3.forward * Time.deltaTime * rotationAmount;
			// Position follows positionCurve, while scaleCurve also pulls each toward the camera
			// by up to 33 (pilot) or 50 (copilot).
			pilot.position = Vector3.Lerp(startPosPilot, pilotTarget.position, positionCurve.Evaluate(t))
				- Vector3.forward * 33 * scaleCurve.Evaluate(t);
			pilot.eulerAngles = Vector3.forward * rotationAmount * rotationCurve.Evaluate(t);
			copilot.position = Vector3.Lerp(startPosCopilot, copilotTarget.position, positionCurve.Evaluate((t - copilotDelay) / (1f - copilotDelay)))
				- Vector3.forward * 50 * scaleCurve.Evaluate((t - copilotDelay) / (1f - copilotDelay));
			copilot.eulerAngles = Vector3.forward * rotationAmount * rotationCurve.Evaluate((t - copilotDelay) / (1f - copilotDelay));
			// During the first half scale rises from the start scale toward the peak; in the
			// second half it moves between the peak and 0.4, read through 1 minus scaleCurve.
			if (t < 0.5f) {
				pilot.localScale = Vector3.Lerp(startScalePilot, scalePeak, scaleCurve.Evaluate(t));
				copilot.localScale = Vector3.Lerp(startScaleCopilot, scalePeakCopilot, scaleCurve.Evaluate((t - copilotDelay) / (1f - copilotDelay)));
			}
			else {
				pilot.localScale = Vector3.Lerp(scalePeak, scaleEnd, 1f - scaleCurve.Evaluate(t));
				copilot.localScale = Vector3.Lerp(scalePeakCopilot, scaleEnd, 1f - scaleCurve.Evaluate((t - copilotDelay) / (1f - copilotDelay)));
			}
			yield return null;
		}

		pilot.localPosition = Vector3.zero;
		copilot.localPosition = Vector3.zero;
		pilot.localScale = scaleEnd;
		copilot.localScale = scaleEnd;
		pilot.rotation = pilotTarget.rotation;
		copilot.rotation = copilotTarget.rotation;
	}
}
