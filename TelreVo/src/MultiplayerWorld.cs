/*
 * Drives the multiplayer stage-select screen, where five planet objects sit in fixed viewport
 * slots along a diagonal and show the stage at currentIndex plus its neighbours from stageIdArray.
 * OnStart loads the stage list and captures each planet's original scale. PlanetSetup then derives
 * slot positions and scales from the camera, and runs again on each orientation change. A nonzero
 * moveState makes Update call ZoomIn or ZoomOut, which step currentIndex and run a coroutine that
 * slides each planet one slot over while pushing starfield particles, then snaps every planet back
 * to its slot and reassigns StageIds. The zooming flag blocks a second transition meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Math;
using UnityEngine;

public class MultiplayerWorld : World                    
{
	public MPStageSelectPlanets mpStage;
	public MultiplayerWorldHud MultiplayerWorldHud;
	public Transform passcodeTransform;
	/// <summary>
	/// Orthographic size the camera is pinned to, and the size that all planet, background and
	/// particle scales are measured against.
	/// </summary>
	const float referenceScale = 1500;
	public ParticleSystem zoomIn;
	public ParticleSystem zoomOut;
	public ParticleSystem starField;
	public SpriteRenderer bg;
	/// <summary>
	/// Reused buffer for reading and writing starfield particles on each animation frame; see
	/// InitializeIfNeeded.
	/// </summary>
	ParticleSystem.Particle[] particles;
	/// <summary>
	/// Point that starfield particles stream away from on zoom-in and toward on zoom-out.
	/// </summary>
	Vector3 vanishingPoint;

	eStageId[] stageIdArray;
	public MonsterGooPlanet planetMain;
	public MonsterGooPlanet planetNext;
	public MonsterGooPlanet planetPrev;
	public MonsterGooPlanet planetNext2;
	public MonsterGooPlanet planetPrev2;

	public Animation rocket;
	public UIButton btnArrowUp;
	public UIButton btnArrowDown;

	/// <summary>
	/// Captured once in OnStart; PlanetSetup always scales from these, so repeated orientation
	/// changes don't compound.
	/// </summary>
	Vector3 planetMainOriginalScale;
	Vector3 planetNextOriginalScale;
	Vector3 planetNext2OriginalScale;
	Vector3 planetPrevOriginalScale;
	Vector3 planetPrev2OriginalScale;

	/// <summary>
	/// Slot positions and scales from PlanetSetup; the zoom coroutines lerp planets between these
	/// and snap them back afterwards.
	/// </summary>
	Vector3 planetMainPos;
	Vector3 planetNextPos;
	Vector3 planetNext2Pos;
	Vector3 planetPrevPos;
	Vector3 planetPrev2Pos;

	Vector3 planetMainScale;
	Vector3 planetNextScale;
	Vector3 planetNext2Scale;
	Vector3 planetPrevScale;
	Vector3 planetPrev2Scale;

	int currentIndex;
	int lastIndex;

	bool zooming = false;

	public static MultiplayerWorld GetInstance()
	{
		// The cast throws InvalidCastException if Instance holds a World that is not a
		// MultiplayerWorld.
		return (MultiplayerWorld)Instance;
	}

	protected override void OnOrientationChanged(DeviceOrientation orientation)
	{
		// Both portrait orientations count as portrait; every other orientation, face up or down
		// included, clears the flag before the slots are laid out again.
		mpStage.portrait = (orientation==DeviceOrientation.Portrait ||
			orientation==DeviceOrientation.PortraitUpsideDown);
		PlanetSetup();
	}

	void CameraCheck()
	{
		worldCamera.orthographicSize = referenceScale;
		// Returns early only when the aspect already matches the flag; an aspect of exactly 1
		// never matches, so it clears portrait and redoes the layout on each call.
		if((worldCamera.aspect > 1 && !mpStage.portrait) || (worldCamera.aspect < 1 && mpStage.portrait)) return;
		mpStage.portrait = worldCamera.aspect < 1;
		PlanetSetup();
	}

	public void TogglePlanetMainLock(bool isEnable)
	{
		planetMain.ToggleLockSprite(isEnable, true, passcodeTransform);
		planetNext.ToggleLockSprite(isEnable);
		planetNext2.ToggleLockSprite(isEnable);
		planetPrev.ToggleLockSprite(isEnable);
		planetPrev2.ToggleLockSprite(isEnable);
	}
	
	private void initializeStageIdArray() {
		ProgressionDto progression = PlayerHelper.MultiplayerFindMultiplayerProgression(Player.Instance.UserState.Progression);
		List<StageResource> allStages = GameData.Instance.StageData.GetAllMultiplayerStages (progression);
		this.stageIdArray = new eStageId[allStages.Count];

		for (int i = 0; i < allStages.Count; i++) {
			StageResource stage = allStages [i];
			stageIdArray [i] = stage.Id;
		}
	}

	protected override void OnStart()
	{
		bg.sprite = ResourcesManager.Load<Sprite>("World/Areas/A0/A0.png");
		initializeStageIdArray ();

		// Must be captured before PlanetSetup, which multiplies these by the camera factor.
		planetMainOriginalScale = planetMain.localScale;
		planetNextOriginalScale = planetNext.localScale;
		planetNext2OriginalScale = planetNext2.localScale;
		planetPrevOriginalScale = planetPrev.localScale;
		planetPrev2OriginalScale = planetPrev2.localScale;

		currentIndex = 0;
		// Needs at least one stage: with none, lastIndex is -1 and the index on the next line
		// throws.
		lastIndex = stageIdArray.Length - 1;

		mainStageId = stageIdArray[currentIndex];
		moveState = 0;

		zoomIn.gameObject.SetActive(false);
		zoomOut.gameObject.SetActive(false);

        planetMain.ToggleLockSprite(false);
        planetNext.ToggleLockSprite(false);
        planetNext2.ToggleLockSprite(false);
        planetPrev.ToggleLockSprite(false);
        planetPrev2.ToggleLockSprite(false);

		// Starts at the first stage, so nothing lies below it: the previous planets and the down
		// arrow are hidden.
		PlanetSetup();
		planetPrev.SetActive(false);
		planetPrev2.SetActive(false);
		btnArrowDown.SetActive(false);
    }
	
	void PlanetSetup()
	{
		// Portrait divides by the aspect, which shrinks the planets: with orthographicSize 1500
		// and aspect 0.5, scale is 3000 and each planet gets half its original scale. In landscape
		// the factor is 1.
		float scale = referenceScale / (mpStage.portrait ? worldCamera.aspect : 1);

		planetMainScale = planetMain.localScale = planetMainOriginalScale * worldCamera.orthographicSize / scale;
		planetNextScale = planetNext.localScale = planetNextOriginalScale * worldCamera.orthographicSize / scale;
		planetNext2Scale = planetNext2.localScale = planetNext2OriginalScale * worldCamera.orthographicSize / scale;
		planetPrevScale = planetPrev.localScale = planetPrevOriginalScale * worldCamera.orthographicSize / scale;
		planetPrev2Scale = planetPrev2.localScale = planetPrev2OriginalScale * worldCamera.orthographicSize / scale;

		rocket.transform.localScale = Vector3.one * worldCamera.orthographicSize / scale;
		var distance = worldCamera.transform.position;
		// The negated camera z is the depth handed to ViewportToWorldPoint, so every slot sits at
		// that distance in front of the camera.
		var viewportDistance = -distance.z;

		// Slots run along the viewport diagonal: main in the centre, the next slots toward the
		// top-right corner, and the previous slots below the bottom-left edge, the second one far
		// off screen at -3.
		planetMainPos = planetMain.position = worldCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, viewportDistance));
		planetNextPos = planetNext.position = worldCamera.ViewportToWorldPoint(new Vector3(0.8f, 0.8f, viewportDistance));
		planetNext2Pos = planetNext2.position = worldCamera.ViewportToWorldPoint(new Vector3(0.95f, 0.95f, viewportDistance));
		planetPrevPos = planetPrev.position = worldCamera.ViewportToWorldPoint(new Vector3(-0.2f, -0.2f, viewportDistance));
		planetPrev2Pos = planetPrev2.position = worldCamera.ViewportToWorldPoint(new Vector3(-3, -3, viewportDistance));

		rocket.transform.position = planetMainPos;

		// The midpoint of the two next slots, pushed 10 units along +z; both zoom emitters move
		// there too.
		vanishingPoint = zoomIn.transform.position = zoomOut.transform.position = (planetNextPos + planetNext2Pos) / 2 + Vector3.forward * 10;
		starField.transform.position = Vector3.forward*25;
		mpStage.bg.up = mpStage.portrait ? Vector3.left : Vector3.up;
		mpStage.bg.localScale = Vector3.one * worldCamera.orthographicSize / referenceScale;
		zoomIn.transform.localScale = Vector3.one * worldCamera.orthographicSize / referenceScale;
		zoomOut.transform.localScale = Vector3.one * worldCamera.orthographicSize / referenceScale;
		starField.transform.localScale = Vector3.one * worldCamera.orthographicSize / referenceScale;

		SetPlanetState();
		updateBossCharacter();
	}

	void SetPlanetState()
	{
		// Rest state: every planet's visual is at progress 0, and the coin reward shows on the
		// main planet only if it has one.
		planetNext2.SetVisual(true, 0);
		planetNext.SetVisual(true, 0);
		planetMain.SetVisual(true, 0);
		planetPrev.SetVisual(true, 0);
		planetPrev2.SetVisual(true, 0);

		planetMain.showCoinCollectedReward (planetMain.HasCoinReward ());
	}

	void PlanetBubbleAndTapEffectSetup() {
	}

	// Dynamically calculate coin stage id on page "load"
	public eStageId CalculateCoinStageId() {
		ProgressionDto multiplayerProgress = PlayerHelper.MultiplayerFindMultiplayerProgression (Player.Instance.UserState.Progression);
		eStageId farthestStageId = PlayerHelper.MultiplayerGetFarthestClearedStage (Player.Instance.UserState.Progression, GameData.Instance.StageData);

		int progressStageIndex = -1;

		// If user has not completed any stage we assign first stage as coin stage
		if (farthestStageId == eStageId.NULL) {
			World.coinStageId = stageIdArray [0];
		} else {
			// Check the stage array to find the index match
			for (var i = 0; i < stageIdArray.Length; i++) {
				if (stageIdArray [i] == farthestStageId) {
					progressStageIndex = i;
					break;
				}
			}

			// The coin goes to the stage after the farthest cleared one, if that stage is
			// unlocked. With stages A, B, C and B cleared, index 1 passes and C is checked. With C
			// cleared, or with a cleared stage missing from the array (index -1), the result is
			// NULL.
			if (progressStageIndex >= 0 && progressStageIndex <= stageIdArray.Length - 2) {

				eStageId nextMainStageId = stageIdArray [progressStageIndex + 1];
				ProgressionStageDto stageProgress = multiplayerProgress.UnlockedStages.Find (s => s.Id == nextMainStageId);

				// check for multiplayer progress "UnlockedStages" any match the next stage
				if (stageProgress != null) {
					World.coinStageId = nextMainStageId;
				} else {
					World.coinStageId = eStageId.NULL;
				}
			} else {
				World.coinStageId = eStageId.NULL;
			}
		}

		return World.coinStageId;
	}

	void Update()
	{
		// Negative moveState goes back a stage and positive goes forward. Both methods reset it to
		// 0 once a transition starts. While one is running they return early without resetting it,
		// so the request repeats each frame and fires once the current zoom ends.
		if(moveState < 0)
			ZoomOut();
		else if(moveState > 0)
			ZoomIn();
	}

	void InitializeIfNeeded()
	{
		// Allocates only when the buffer is missing or smaller than maxParticles; a larger buffer
		// is kept.
		if(particles == null || particles.Length < starField.maxParticles)
			particles = new ParticleSystem.Particle[starField.maxParticles];
	}

	public void SetStageButtonsActive(bool active)
	{
		planetMain.enableInput = active;
		planetNext.enableInput = active;
		planetPrev.enableInput = active;
		planetNext2.enableInput = active;
		planetPrev2.enableInput = active;
	}
	
	public void ZoomIn() {
		AudioUtils.FireCustomEvent("MapWorldTransitionZoom");
		
		if(zooming)
			return;
		
		// Turning the object off and on restarts the zoom-in particle effect.
		zoomIn.gameObject.SetActive(false);
		zoomIn.gameObject.SetActive(true);

		// Clamped at the last stage, where the transition still plays but the stage stays the
		// same.
		currentIndex++;
		if(currentIndex > lastIndex)
			currentIndex = lastIndex;

		mainStageId = stageIdArray[currentIndex];

		this.StartCoroutine(ZoomInCR());
		
		moveState = 0;
	}
	
	public void ZoomOut() {
		AudioUtils.FireCustomEvent("MapWorldTransitionZoom");
		
		if(zooming)
			return;
		
		zoomOut.gameObject.SetActive(false);
		zoomOut.gameObject.SetActive(true);

		currentIndex--;
		if(currentIndex < 0)
			currentIndex = 0;

		mainStageId = stageIdArray[currentIndex];

		this.StartCoroutine(ZoomOutCR());

		moveState = 0;
	}

	void updateBossCharacter()
	{
		// Boss lists use the same index as stageIdArray. Next indexes wrap to 0 and the previous
		// index wraps to lastIndex, so with 4 stages and currentIndex 3 the next planets show the
		// bosses of stages 0 and 1. planetPrev2 gets no icon here.
		if (bossCharacterIdList [currentIndex] != eCharacterId.NULL) {
			planetMain.monsterIcon.gameObject.SetActive (true);
			StageCharacter.LoadFaceIntoSprite (planetMain.monsterIcon, World.bossCharacterIdList[currentIndex], World.bossSkillIdList[currentIndex], World.bossSkillLevelList[currentIndex]);
		} else {
			planetMain.monsterIcon.gameObject.SetActive (false);
		}
		
		int nextIndex = currentIndex + 1;
		if(nextIndex > lastIndex) {
			nextIndex = 0;
		}

		if (bossCharacterIdList [nextIndex] != eCharacterId.NULL) {
			planetNext.monsterIcon.gameObject.SetActive (true);
			StageCharacter.LoadFaceIntoSprite (planetNext.monsterIcon, World.bossCharacterIdList[nextIndex], World.bossSkillIdList[nextIndex], World.bossSkillLevelList[nextIndex]);
		} else {
			planetNext.monsterIcon.gameObject.SetActive (false);
		}
			
		int nextIndex2 = nextIndex + 1;
		if(nextIndex2 > lastIndex) {
			nextIndex2 = 0;
		}
			
		if (bossCharacterIdList [nextIndex2] != eCharacterId.NULL) {
			planetNext2.monsterIcon.gameObject.SetActive (true);
			StageCharacter.LoadFaceIntoSprite (planetNext2.monsterIcon, World.bossCharacterIdList[nextIndex2], World.bossSkillIdList[nextIndex2], World.bossSkillLevelList[nextIndex2]);
		} else {
			planetNext2.monsterIcon.gameObject.SetActive (false);
		}
			
		int prevIndex = currentIndex - 1;
		if(prevIndex < 0) {
			prevIndex = lastIndex;
		}

		if (bossCharacterIdList [prevIndex] != eCharacterId.NULL) {
			planetPrev.monsterIcon.gameObject.SetActive (true);
			StageCharacter.LoadFaceIntoSprite (planetPrev.monsterIcon, World.bossCharacterIdList[prevIndex], World.bossSkillIdList[prevIndex], World.bossSkillLevelList[prevIndex]);
		} else {
			planetPrev.monsterIcon.gameObject.SetActive (false);
		}
	}

	IEnumerator ZoomInCR()
	{
		zooming = true;
		SetStageButtonsActive(false);
		rocket.Play("MPRocketFly");

		// When the new index is the last one, the next-next planet, which would slide into the
		// next slot, is hidden.
		if (currentIndex > lastIndex-1) {
			planetNext2.SetActive (false);
		} else {
			planetNext2.SetActive (true);
		}

		planetPrev2.SetActive (true);
		btnArrowUp.SetActive (false);

		planetMain.showCoinCollectedReward (false);

		float t = 0;
		
		// t grows by frame time, so the flight lasts about one second. cameraCurve maps t to
		// progress, and each planet except planetPrev2 lerps one slot toward the previous end.
		while(t < 1) {
			t += Time.deltaTime;

			// Sampling planetNext before and after its move gives this frame's displacement, which
			// drives the starfield.
			Vector3 delta = planetNext.position;

			planetMain.position = Utils.Lerp(planetMainPos, planetPrevPos, mpStage.cameraCurve.Evaluate(t));
			planetMain.localScale = Utils.Lerp(planetMainScale, planetPrevScale, mpStage.cameraCurve.Evaluate(t));

			planetNext.position = Utils.Lerp(planetNextPos, planetMainPos, mpStage.cameraCurve.Evaluate(t));
			planetNext.localScale = Utils.Lerp(planetNextScale, planetMainScale, mpStage.cameraCurve.Evaluate(t));

			planetNext2.position = Utils.Lerp(planetNext2Pos, planetNextPos, mpStage.cameraCurve.Evaluate(t));
			planetNext2.localScale = Utils.Lerp(planetNext2Scale, planetNextScale, mpStage.cameraCurve.Evaluate(t));

			planetPrev.position = Utils.Lerp(planetPrevPos, planetPrev2Pos, mpStage.cameraCurve.Evaluate(t));
			planetPrev.localScale = Utils.Lerp(planetPrevScale, planetPrev2Scale, mpStage.cameraCurve.Evaluate(t));
			
			planetNext2.SetVisual(true, mpStage.cameraCurve.Evaluate(t));
			planetNext.SetVisual(true, mpStage.cameraCurve.Evaluate(t));
			planetMain.SetVisual(true, mpStage.cameraCurve.Evaluate(t));
			planetPrev.SetVisual(true, mpStage.cameraCurve.Evaluate(t));
			planetPrev2.SetVisual(true, mpStage.cameraCurve.Evaluate(t));
			
			delta = planetNext.position - delta;
			InitializeIfNeeded();
			int particleCount = starField.GetParticles(particles);
			for(int i=0; i<particleCount; i++)
			{
				// Flattening p to the vanishing point's z makes the push purely in the xy plane.
				// Each particle moves away from the vanishing point, scaled by its depth |z|, so
				// deeper particles move farther.
				var p = particles[i].position;
				p.z = vanishingPoint.z;
				particles[i].position += (p - vanishingPoint).normalized * delta.magnitude * Mathf.Abs(particles[i].position.z);
			}
			starField.SetParticles(particles, particleCount);
			yield return null;
		}

		// After the flight every planet snaps back to its slot and takes new StageIds clamped to
		// the array ends: with 5 stages and currentIndex 4, main, next and next-next all show
		// stage 4 and prev shows 3.
		planetMain.SetMonsterColor(Color.white);
		planetMain.StageId = stageIdArray[currentIndex];
		planetNext2.StageId = stageIdArray[Mathf.Min(currentIndex+2, stageIdArray.Length-1)];
		planetNext.StageId = stageIdArray[Mathf.Min(currentIndex+1, stageIdArray.Length-1)];
		planetPrev.StageId = stageIdArray[Mathf.Max(currentIndex-1, 0)];
		planetMain.position = planetMainPos;
		planetMain.localScale = planetMainScale;

		updateBossCharacter();

		PlanetBubbleAndTapEffectSetup();

		planetNext.position = planetNextPos;
		planetNext.localScale = planetNextScale;

		planetNext2.position = planetNext2Pos;
		planetNext2.localScale = planetNext2Scale;

		planetPrev.position = planetPrevPos;
		planetPrev.localScale = planetPrevScale;

		planetPrev2.position = planetPrev2Pos;
		planetPrev2.localScale = planetPrev2Scale;

		// The up arrow shows only while a later stage exists; after a forward move the down arrow
		// and previous planet show.
		btnArrowUp.SetActive (currentIndex < lastIndex);
		btnArrowDown.SetActive (true);

		planetPrev.SetActive (true);
		SetPlanetState();
		
		if (currentIndex >= lastIndex) {
			planetNext.SetActive (false);
		} else {
			planetNext.SetActive (true);
		}

		// Input and further zooms stay blocked until the fly animation finishes; then the rocket
		// idles.
		while(rocket.isPlaying) {
			yield return null;
		}
		rocket.Play("MPRocketIdle");
		SetStageButtonsActive(true);
		zooming = false;
	}
	
	IEnumerator ZoomOutCR()
	{
		zooming = true;
		SetStageButtonsActive(false);
		rocket.Play("MPRocketFly");

		// At the first stage no stage lies below, so the second previous planet is hidden during
		// the flight.
		if (currentIndex < 1) {
			planetPrev2.SetActive (false);
		} else {
			planetPrev2.SetActive (true);
		}

		planetNext2.SetActive (true);
		btnArrowDown.SetActive (false);

		// Both previous planets take the destination stage before the flight, since planetPrev
		// slides into the main slot; currentIndex is already decremented.
		planetPrev.StageId = stageIdArray[currentIndex];
		planetPrev2.StageId = planetPrev.StageId;
		
		float t = 0;
		
		// Mirrors the zoom-in loop: planets move one slot toward the next end, with SetVisual
		// given false.
		while(t < 1) {
			t += Time.deltaTime;
			
			Vector3 delta = planetPrev.position;
			
			planetMain.position = Utils.Lerp(planetMainPos, planetNextPos, mpStage.cameraCurve.Evaluate(t));
			planetMain.localScale = Utils.Lerp(planetMainScale, planetNextScale, mpStage.cameraCurve.Evaluate(t));

			planetNext.position = Utils.Lerp(planetNextPos, planetNext2Pos, mpStage.cameraCurve.Evaluate(t));
			planetNext.localScale = Utils.Lerp(planetNextScale, planetNext2Scale, mpStage.cameraCurve.Evaluate(t));
			
			planetPrev.position = Utils.Lerp(planetPrevPos, planetMainPos, mpStage.cameraCurve.Evaluate(t));
			planetPrev.localScale = Utils.Lerp(planetPrevScale, planetMainScale, mpStage.cameraCurve.Evaluate(t));
			
			planetPrev2.position = Utils.Lerp(planetPrev2Pos, planetPrevPos, mpStage.cameraCurve.Evaluate(t));
			planetPrev2.localScale = Utils.Lerp(planetPrev2Scale, planetPrevScale, mpStage.cameraCurve.Evaluate(t));
			
			planetNext2.SetVisual(false, mpStage.cameraCurve.Evaluate(t));
			planetNext.SetVisual(false, mpStage.cameraCurve.Evaluate(t));
			planetMain.SetVisual(false, mpStage.cameraCurve.Evaluate(t));
			planetPrev.SetVisual(false, mpStage.cameraCurve.Evaluate(t));
			planetPrev2.SetVisual(false, mpStage.cameraCurve.Evaluate(t));
			
			delta = planetPrev.position - delta;
			InitializeIfNeeded();
			int particleCount = starField.GetParticles(particles);
			for(int i=0; i<particleCount; i++)
			{
				var p = particles[i].position;
				p.z = vanishingPoint.z;
				// Particles are pulled toward the vanishing point and lose an extra frame of
				// lifetime.
				particles[i].position += (vanishingPoint - p).normalized * delta.magnitude * Mathf.Abs(particles[i].position.z);
				particles[i].lifetime -= Time.deltaTime;
			}
			starField.SetParticles(particles, particleCount);
			
			yield return null;
		}

		planetMain.StageId = stageIdArray[currentIndex];
		planetNext2.StageId = stageIdArray[Mathf.Min(currentIndex+2, stageIdArray.Length-1)];
		planetNext.StageId = stageIdArray[Mathf.Min(currentIndex+1, stageIdArray.Length-1)];
		planetPrev.StageId = stageIdArray[Mathf.Max(currentIndex-1, 0)];
		planetMain.position = planetMainPos;
		planetMain.localScale = planetMainScale;

		updateBossCharacter();

		PlanetBubbleAndTapEffectSetup();
		
		planetNext.position = planetNextPos;
		planetNext.localScale = planetNextScale;
		
		planetNext2.position = planetNext2Pos;
		planetNext2.localScale = planetNext2Scale;
		
		planetPrev.position = planetPrevPos;
		planetPrev.localScale = planetPrevScale;
		
		planetPrev2.position = planetPrev2Pos;
		planetPrev2.localScale = planetPrev2Scale;

		SetPlanetState();
		
		planetNext.SetActive(true);
		btnArrowUp.SetActive(true);
		// Back at the first stage there is nothing below, so the previous planet and the down
		// arrow hide; the next planet and the up arrow always show after a backward move.
		if(currentIndex <= 0) {
			planetPrev.SetActive(false);
			btnArrowDown.SetActive(false);
		} else {
			planetPrev.SetActive(true);
			btnArrowDown.SetActive(true);
		}
		
		while(rocket.isPlaying) {
			yield return null;
		}
		rocket.Play("MPRocketIdle");
		SetStageButtonsActive(true);
		zooming = false;
	}

}
