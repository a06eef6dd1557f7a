/*
 * Static UI helpers. The first is an offline/retry message box whose button handlers close the box
 * and then run callbacks kept in static fields. The rest are coroutines that animate a
 * GameObject's position, rotation, scale, colour or alpha once per frame from Time.deltaTime. Most
 * turn elapsed or remaining time into a 0..1 value and feed it to Lerp, an AnimationCurve or
 * Spline.Interp over a small path array. A coroutine runner must drive them.
 * ShowConnectionOfflineOption overwrites the stored callbacks on each call, and
 * WaitForThenActionSkippable reads and clears SkipRequest.
 */
using System;
using System.Collections;
using TelreVo;
using TelreVo.Game.ServiceModel;
using TelreVo.Game.Shared;
using UnityEngine;

public static class GuiHelper
{
	/// <summary>
	/// Callback type that WaitForEndOfParticleSystem calls once the system stops or is destroyed.
	/// </summary>
	public delegate void ParticleSystemEventHandler(ParticleSystem ps);

	/// <summary>
	/// Stored by ShowConnectionOfflineOption and run by HandleStayOffline. A second call before the
	/// user answers replaces it. Nothing clears it after it runs.
	/// </summary>
	private static Action ResponseStayOffline;

	private static Action ResponseRetry;

	/// <summary>
	/// Set from outside to cut a WaitForThenActionSkippable wait short. That coroutine resets it to
	/// false when it starts and when it uses a request.
	/// </summary>
	public static bool SkipRequest { get; set; }

	public static void ShowSpinner(bool show)
	{
		AndroidNative.ShowSpinner(show);
	}

	/// <summary>
	/// Does nothing, and stores no callbacks, when GuiManager.Instance is null. purge picks
	/// GUI_3_LEVELS instead of GUI_NORMAL as the panel control mode. delay_callback is handed to
	/// the box unchanged.
	/// </summary>
	public static void ShowConnectionOfflineOption(Action stayOffline, Action retry, bool purge, bool delay_callback = false)
	{
		if (!(GuiManager.Instance == null))
		{
			ResponseStayOffline = stayOffline;
			ResponseRetry = retry;
			eGUI_Control control = ((!purge) ? eGUI_Control.GUI_NORMAL : eGUI_Control.GUI_3_LEVELS);
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MESSAGE_BOX, control, delegate(UIPanel panel)
			{
				UIMessageBox messageBox = panel as UIMessageBox;
				Localization localization = GameData.Instance.Localization;
				// HandleRetry is passed ahead of HandleStayOffline. Each handler closes the box
				// before it runs the stored action.
				messageBox._Show(localization.Get(eLocalizationId.LOCALIZATION_635), localization.Get(eLocalizationId.LOCALIZATION_636), delay_callback, HandleRetry, HandleStayOffline, null, localization.Get(eLocalizationId.LOCALIZATION_637), localization.Get(eLocalizationId.LOCALIZATION_7352), false, false);
				// Hiding the close button leaves the two choice buttons as the only way to answer.
				messageBox.btnClose.SetActive(false);
				Vector3 position = messageBox.gameObject.transform.position;
				// Only z is changed. The box keeps its x and y and is placed at a fixed depth of
				// -3000.
				position.z = -3000f;
				messageBox.gameObject.transform.position = position;
				messageBox.SetActive(false);
			});
		}
	}

	/// <summary>
	/// Closes the message box first, then runs the stay-offline action if one is stored.
	/// </summary>
	private static void HandleStayOffline()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
		if (ResponseStayOffline != null)
		{
			ResponseStayOffline();
		}
	}

	private static void HandleRetry()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MESSAGE_BOX, eGUI_Control.GUI_NORMAL, true);
		if (ResponseRetry != null)
		{
			ResponseRetry();
		}
	}

	/// <summary>
	/// Each frame, moves the object to its starting local position plus a random offset of up to
	/// ±magnitude on x and y. z is left alone. The start position is restored only if the coroutine
	/// runs to the end; if it is stopped early, the last offset remains.
	/// </summary>
	public static IEnumerator Wobble(GameObject gameObj, float duration, float magnitude = 5f)
	{
		Vector3 localPositionCached = gameObj.transform.localPosition;
		while (duration > 0f)
		{
			duration -= Time.deltaTime;
			gameObj.transform.localPosition = localPositionCached + Vector3.left * UnityEngine.Random.Range(0f - magnitude, magnitude) + Vector3.up * UnityEngine.Random.Range(0f - magnitude, magnitude);
			yield return null;
		}
		gameObj.transform.localPosition = localPositionCached;
	}

	/// <summary>
	/// Like Wobble, and also adds a random roll of up to ±roll degrees about z on top of the cached
	/// rotation. Position and rotation are both restored at the end.
	/// </summary>
	public static IEnumerator Shiver(GameObject gameObj, float duration, float magnitude = 5f, float roll = 5f)
	{
		Vector3 localPositionCached = gameObj.transform.localPosition;
		Quaternion localRotationCached = gameObj.transform.localRotation;
		while (duration > 0f)
		{
			duration -= Time.deltaTime;
			gameObj.transform.localPosition = localPositionCached + Vector3.left * UnityEngine.Random.Range(0f - magnitude, magnitude) + Vector3.up * UnityEngine.Random.Range(0f - magnitude, magnitude);
			gameObj.transform.localRotation = localRotationCached * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f - roll, roll));
			yield return null;
		}
		gameObj.transform.localPosition = localPositionCached;
		gameObj.transform.localRotation = localRotationCached;
	}

	/// <summary>
	/// Goes backwards from scale to the current scale. normalized = timeLeft / duration falls from
	/// 1 to 0, so the first frames are near scale. For example, with duration 0.5, after 0.25 s the
	/// object is halfway. The last line snaps to the exact original scale.
	/// </summary>
	public static IEnumerator ScaleFrom(GameObject gameObj, Vector3 scale, float duration)
	{
		Vector3 localScaleCached = gameObj.transform.localScale;
		float timeLeft = duration;
		float normalized = 1f;
		while (timeLeft > 0f)
		{
			timeLeft -= Time.deltaTime;
			normalized = timeLeft / duration;
			gameObj.transform.localScale = Vector3.Lerp(localScaleCached, scale, normalized);
			yield return null;
		}
		gameObj.transform.localScale = localScaleCached;
	}

	/// <summary>
	/// Runs a two-point spline from the current scale to scale, with easing chosen by easingType.
	/// If duration is 0 or less, the loop is skipped and the scale is set at once.
	/// </summary>
	public static IEnumerator ScaleTo(GameObject gameObj, Vector3 scale, float duration, EasingType easingType = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		float elapsedTime = 0f;
		float normalized = 1f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[2];
		Vector3 localScale = gameObj.transform.localScale;
		path.path[0] = localScale;
		path.path[1] = scale;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			gameObj.transform.localScale = Spline.Interp(path, normalized, easingType, easeIn, easeOut);
			yield return null;
		}
		gameObj.transform.localScale = scale;
	}

	/// <summary>
	/// Yields one frame and ends.
	/// </summary>
	public static IEnumerator ContainerCoroutine()
	{
		yield return null;
	}

	/// <summary>
	/// Sets x and y to curve(t) × scale and keeps z at 1 while running. The final snap sets all
	/// three axes to scale; for example, scale 2 ends at (2,2,2). Each step waits for the end of
	/// the frame.
	/// </summary>
	public static IEnumerator ScaleAnimateXY(GameObject gameObj, AnimationCurve curveXY, float duration, float scale)
	{
		float time = 0f;
		Vector3 setter = Vector3.zero;
		while (time < duration)
		{
			time += Time.deltaTime;
			float t = Mathf.Clamp01(time / duration);
			setter.x = (setter.y = curveXY.Evaluate(t) * scale);
			setter.z = 1f;
			// Unity's overloaded comparison treats a destroyed object as null. The animation
			// stops, and the final snap below is skipped too.
			if (!(gameObj != null))
			{
				break;
			}
			gameObj.transform.localScale = setter;
			yield return new WaitForEndOfFrame();
		}
		if (gameObj != null)
		{
			gameObj.transform.localScale = Vector3.one * scale;
		}
	}

	/// <summary>
	/// Offsets the starting local position along direction by curve(normalized) × magnitude. There
	/// is no final snap, so the object rests where the curve's value at 1 puts it.
	/// </summary>
	public static IEnumerator Translate(GameObject gameObj, AnimationCurve curve, float magnitude, Vector3 direction, float duration)
	{
		Vector3 localPositionCached = gameObj.transform.localPosition;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			float normalized = Mathf.Clamp01(elapsed / duration);
			gameObj.transform.localPosition = localPositionCached + direction * curve.Evaluate(normalized) * magnitude;
			yield return null;
		}
	}

	/// <summary>
	/// Reverse of TranslateTo. It moves from position back to the object's current world position
	/// and snaps to that position at the end.
	/// </summary>
	public static IEnumerator TranslateFrom(GameObject gameObj, Vector3 position, float duration, EasingType easingType = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		float elapsedTime = 0f;
		float normalized = 1f;
		Vector3 positionCached = gameObj.transform.position;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[2];
		Vector3 from = position;
		path.path[0] = from;
		path.path[1] = positionCached;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			gameObj.transform.position = Spline.Interp(path, normalized, easingType, easeIn, easeOut);
			yield return null;
		}
		gameObj.transform.position = positionCached;
	}

	/// <summary>
	/// Splits a fixed 0.7 s push into intervals ticks; for example, 7 intervals gives 0.1 s each.
	/// The root tilts 20° about z and glides toward 300 units up. Each frame it jitters ±30 on x.
	/// On every tick it plays a sound and spawns a star burst. If intervals is 0 or less, the loop
	/// is skipped and complete runs at once.
	/// </summary>
	public static IEnumerator GenericElementHitShake(int intervals, Transform root, Action complete)
	{
		int interval = 0;
		float intervalSeconds = 0.7f / (float)intervals;
		Vector3 startPosition = root.position;
		Vector3 basePosition = root.position;
		Vector3 setter = Vector3.zero;
		float waitTimer = intervalSeconds;
		float pushTimer = 0f;
		Vector3 targetPosition = basePosition + Vector3.up * 300f;
		root.localRotation = Quaternion.AngleAxis(20f, Vector3.forward);
		BoardVfx.Instance.cameraShake.Shake(40f, 0.5f);
		while (interval < intervals)
		{
			// pushTimer / 0.7 can pass 1. Vector3.Lerp clamps it, so the root holds at the target
			// once 0.7 s have gone by.
			float time = pushTimer / 0.7f;
			basePosition = Vector3.Lerp(startPosition, targetPosition, time);
			pushTimer += Time.deltaTime;
			setter.Set(UnityEngine.Random.Range(-30f, 30f), 0f, 0f);
			root.position = basePosition + setter;
			// A tick counts only after waitTimer goes below zero, so each interval takes slightly
			// longer than intervalSeconds.
			if (waitTimer >= 0f)
			{
				waitTimer -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
				continue;
			}
			interval++;
			waitTimer = intervalSeconds;
			AudioUtils.FireCustomEvent("EnemySnipe01");
			ObjectPool.Instance.SpawnObject(BoardVfx.Instance.starBurstFx, root.position - Vector3.forward);
			yield return new WaitForEndOfFrame();
		}
		// Only the rotation is reset. The root stays at its last pushed position.
		root.localRotation = Quaternion.identity;
		if (complete != null)
		{
			complete();
		}
		yield return null;
	}

	/// <summary>
	/// Runs a two-point spline in world space from the current position to position. It snaps to
	/// position, then calls done with the object.
	/// </summary>
	public static IEnumerator TranslateTo(GameObject gameObj, Vector3 position, float duration, GameObjectEventHandler done = null, EasingType easingType = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		float elapsedTime = 0f;
		float normalized = 1f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[2];
		Vector3 from = gameObj.transform.position;
		path.path[0] = from;
		path.path[1] = position;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			gameObj.transform.position = Spline.Interp(path, normalized, easingType, easeIn, easeOut);
			yield return null;
		}
		gameObj.transform.position = position;
		if (done != null)
		{
			done(gameObj);
		}
	}

	/// <summary>
	/// Fades the alpha of every SpriteRenderer and ex3DSprite under the object, inactive ones
	/// included. A fade-in activates the object first, and a fade-out deactivates it at the end.
	/// The loop test is &gt;= 0, so the last pass runs with normalized clamped to 0 and sets the
	/// exact end alpha.
	/// </summary>
	public static IEnumerator FadeAll(GameObject gameObj, float duration, bool isFadeOut)
	{
		if (!isFadeOut && !gameObj.activeSelf)
		{
			gameObj.SetActive(true);
		}
		SpriteRenderer[] spriteRenderers = gameObj.GetComponentsInChildren<SpriteRenderer>(true);
		global::ex3DSprite[] sprites = gameObj.GetComponentsInChildren<global::ex3DSprite>(true);
		float start_a = 1f;
		float end_a = 0f;
		float blend_a = 0f;
		if (!isFadeOut)
		{
			start_a = 0f;
			end_a = 1f;
		}
		float timeLeft = duration;
		float normalized = 1f;
		while (timeLeft >= 0f)
		{
			timeLeft -= Time.deltaTime;
			normalized = Mathf.Clamp01(timeLeft / duration);
			blend_a = Mathf.Lerp(end_a, start_a, normalized);
			for (int i = 0; i < spriteRenderers.Length; i++)
			{
				Color color = spriteRenderers[i].color;
				color.a = blend_a;
				spriteRenderers[i].color = color;
			}
			for (int j = 0; j < sprites.Length; j++)
			{
				Color spriteColor = sprites[j].color;
				spriteColor.a = blend_a;
				sprites[j].color = spriteColor;
			}
			yield return null;
		}
		if (isFadeOut)
		{
			gameObj.SetActive(false);
		}
	}

	/// <summary>
	/// Works only on the object's own SpriteRenderer, or on its ex3DSprite if it has no
	/// SpriteRenderer. If it has neither, the coroutine still waits duration but changes nothing.
	/// Unlike FadeAll, it never changes the active state.
	/// </summary>
	public static IEnumerator Fade(GameObject gameObj, float duration, bool isFadeOut, bool applyFadeColor = false, Color fadeColor = default(Color))
	{
		SpriteRenderer spriteRenderer = gameObj.GetComponent<SpriteRenderer>();
		global::ex3DSprite sprite = gameObj.GetComponent<global::ex3DSprite>();
		Color colorCached = new Color(0f, 0f, 0f, 0f);
		if (spriteRenderer != null)
		{
			colorCached = spriteRenderer.color;
		}
		else if (sprite != null)
		{
			colorCached = sprite.color;
		}
		Color colorEnd = new Color(colorCached.r, colorCached.g, colorCached.b, 0f);
		// With applyFadeColor, the fade ends on fadeColor's RGB instead of the sprite's own.
		if (applyFadeColor)
		{
			colorEnd = fadeColor;
		}
		// For a fade-in, start and end alpha swap. A cached alpha of 0.8 becomes a run from alpha
		// 0 up to 0.8.
		if (!isFadeOut)
		{
			colorEnd.a = colorCached.a;
			colorCached.a = 0f;
		}
		float timeLeft = duration;
		float normalized = 1f;
		while (timeLeft > 0f)
		{
			timeLeft -= Time.deltaTime;
			normalized = Mathf.Clamp01(timeLeft / duration);
			if (spriteRenderer != null)
			{
				spriteRenderer.color = Color.Lerp(colorEnd, colorCached, normalized);
			}
			else if (sprite != null)
			{
				sprite.color = Color.Lerp(colorEnd, colorCached, normalized);
			}
			yield return null;
		}
		if (spriteRenderer != null)
		{
			spriteRenderer.color = colorEnd;
		}
		else if (sprite != null)
		{
			sprite.color = colorEnd;
		}
	}

	/// <summary>
	/// Each frame, sets alpha from alphaCurve on SpriteRenderers, exSpriteBase sprites and
	/// UITextMeshShadow texts under the object. The component lists are gathered once at the start,
	/// so children added later are not affected. The last frame clamps t to 1, so the final alpha
	/// is the curve's value at 1.
	/// </summary>
	public static IEnumerator Alpha(GameObject gameObj, AnimationCurve alphaCurve, float duration)
	{
		Component[] spriteRenderers = gameObj.transform.GetComponentsInChildren(typeof(SpriteRenderer), true);
		global::exSpriteBase[] ex3dSprites = gameObj.transform.GetComponentsInChildren<global::exSpriteBase>(true);
		UITextMeshShadow[] uiTxts = gameObj.transform.GetComponentsInChildren<UITextMeshShadow>(true);
		float elapsedTime = 0f;
		float normalized = 0f;
		float newAlpha = 0f;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			newAlpha = alphaCurve.Evaluate(normalized);
			for (int i = 0; i < spriteRenderers.Length; i++)
			{
				Color color = ((SpriteRenderer)spriteRenderers[i]).color;
				((SpriteRenderer)spriteRenderers[i]).color = new Color(color.r, color.g, color.b, newAlpha);
			}
			for (int j = 0; j < ex3dSprites.Length; j++)
			{
				Color spriteColor = ex3dSprites[j].color;
				ex3dSprites[j].color = new Color(spriteColor.r, spriteColor.g, spriteColor.b, newAlpha);
			}
			for (int k = 0; k < uiTxts.Length; k++)
			{
				uiTxts[k].SetAlpha(newAlpha);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Flies along a three-point spline that bends sideways. The middle point is the midpoint plus
	/// 0.4 × (from − to) turned 90° in the xy plane. For example, from (0,0) to (100,0): dir is
	/// (−100,0) and the offset is (0,−100), so the control point is (50,−40). isWldSpace decides
	/// whether position or localPosition is both read and written.
	/// </summary>
	public static IEnumerator FlyTo(GameObject gameObj, Vector3 to, float flyDuration, EasingType easingType = EasingType.Quadratic, bool isWldSpace = true, Action callback = null)
	{
		float flyTime = 0f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[3];
		Vector3 from = ((!isWldSpace) ? gameObj.transform.localPosition : gameObj.transform.position);
		path.path[0] = from;
		path.path[2] = to;
		Vector3 dir = from - to;
		Vector3 offsetDir = new Vector3(0f - dir.y, dir.x, 0f);
		Vector3 midPoint = (from + to) * 0.5f;
		path.path[1] = midPoint + offsetDir * 0.4f;
		while (flyTime < flyDuration)
		{
			flyTime += Time.deltaTime;
			float nt = Mathf.Clamp01(flyTime / flyDuration);
			if (isWldSpace)
			{
				gameObj.transform.position = Spline.Interp(path, nt, easingType);
			}
			else
			{
				gameObj.transform.localPosition = Spline.Interp(path, nt, easingType);
			}
			yield return null;
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// stops must be at least 2, because path point 1 is always written. Point 0 is the current
	/// local position. The inner loop fills the remaining points from available slots, 50 above
	/// each slot and at the start's z. It waits a frame and retries while no slot is free or a
	/// monster stands on it.
	/// </summary>
	public static IEnumerator FlyToNextSlot(GameObject gameObj, int stops, float speed, Action callback)
	{
		float duration = 0f;
		bool done = false;
		float elapsedTime = 0f;
		Slot slot = null;
		int index = 1;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[stops];
		float distance = 0f;
		do
		{
			duration = 0f;
			distance = 0f;
			elapsedTime = 0f;
			index = 1;
			path.path[0] = gameObj.transform.localPosition;
			do
			{
				slot = Stage.Current.Logic.FindAvailableElementSlot(false);
				if (null == slot || Stage.Current.Logic.FindMonsterByHexCoord(slot.hc) != null)
				{
					slot = null;
					yield return null;
					continue;
				}
				Vector3 slotPosition = HexUtils.HexToWorld(ref slot.hc);
				slotPosition.y += 50f;
				slotPosition.z = path.path[0].z;
				path.path[index] = slotPosition;
				distance += (slotPosition - path.path[index - 1]).magnitude;
				index++;
			}
			while (null == slot || index < stops);
			// speed acts as seconds per unit of the summed segment lengths. For example, speed
			// 0.002 over 500 units gives a 1 s flight.
			duration = speed * distance;
			while (elapsedTime < duration)
			{
				elapsedTime += Time.deltaTime;
				float nt = Mathf.Clamp01(elapsedTime / duration);
				Vector3 position = Spline.Interp(path, nt, EasingType.Quadratic);
				gameObj.transform.localPosition = position;
				// Yields the current position each frame instead of null.
				yield return position;
			}
			// slot here is the last slot picked for the path. If an element has filled it during
			// the flight, the whole path is built again from where the object now is.
			if (!Stage.Current.Logic.HasElementInSlot(slot))
			{
				done = true;
				if (callback != null)
				{
					callback();
				}
			}
		}
		while (!done);
	}

	/// <summary>
	/// Flies to one available slot after another, at StageStarstick depth, with 1.5 s legs in world
	/// space. Each leg takes 1.5 s plus one frame's deltaTime off duration; for example, a duration
	/// of 4 gives three legs. The do-while always flies at least one leg.
	/// </summary>
	public static IEnumerator FlyAroundSlots(GameObject gameObj, float duration)
	{
		Slot slot = null;
		do
		{
			slot = Stage.Current.Logic.FindAvailableElementSlot(false);
			Vector3 slotPosition = HexUtils.HexToWorld(ref slot.hc);
			yield return JobManager.Instance.StartCoroutine(JobManager.Create(FlyTo(gameObj, new Vector3(slotPosition.x, slotPosition.y, UIDepthDefinition.StageStarstick), 1.5f)).startAsCoroutine());
			duration -= Time.deltaTime + 1.5f;
		}
		while (duration > 0f);
	}

	/// <summary>
	/// Same as FlyAroundSlots, but it aims 50 units above each slot and uses linear easing.
	/// </summary>
	public static IEnumerator FlyAround(GameObject gameObj, float duration)
	{
		Slot slot = null;
		do
		{
			slot = Stage.Current.Logic.FindAvailableElementSlot(false);
			Vector3 slotPosition = HexUtils.HexToWorld(ref slot.hc);
			yield return JobManager.Instance.StartCoroutine(JobManager.Create(FlyTo(gameObj, new Vector3(slotPosition.x, slotPosition.y + 50f, UIDepthDefinition.StageStarstick), 1.5f, EasingType.Linear)).startAsCoroutine());
			duration -= Time.deltaTime + 1.5f;
		}
		while (duration > 0f);
	}

	/// <summary>
	/// Bobs 50 units up and back every 1.5 s at StageStarstick depth until the object is destroyed.
	/// Otherwise the caller must stop it. Subtracting cycleTime carries any overshoot into the next
	/// cycle instead of jumping to 0.
	/// </summary>
	public static IEnumerator Hover(GameObject gameObj)
	{
		float cycleTime = 1.5f;
		float elapsedTime = 0f;
		float normalized = 1f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[3];
		Vector3 localPosition = gameObj.transform.localPosition;
		localPosition.z = UIDepthDefinition.StageStarstick;
		Vector3 raisedPosition = localPosition;
		raisedPosition.y += 50f;
		path.path[0] = localPosition;
		path.path[1] = raisedPosition;
		path.path[2] = localPosition;
		while (gameObj != null)
		{
			elapsedTime += Time.deltaTime;
			if (elapsedTime > cycleTime)
			{
				elapsedTime -= cycleTime;
			}
			normalized = Mathf.Clamp01(elapsedTime / cycleTime);
			gameObj.transform.localPosition = Spline.Interp(path, normalized, EasingType.Quadratic);
			yield return null;
		}
	}

	/// <summary>
	/// Eases angle from 0 to π. x follows sin(2·angle), one full swing of ±magnitude·xDirection/2.
	/// y follows sin(angle), one arc of up to magnitude·yDirection. Both are 0 at the end, so the
	/// object finishes back at its start.
	/// </summary>
	public static IEnumerator Oscillate(GameObject gameObj, float duration, float xDirection, float yDirection, float magnitude)
	{
		float elapsedTime = 0f;
		float normalized = 0f;
		float angle = 0f;
		Vector3 cachedPosition = gameObj.transform.position;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			normalized = Spline.Ease(normalized, EasingType.Quadratic);
			angle = normalized * (float)Math.PI * 1f;
			Vector3 position = cachedPosition;
			position.x += Mathf.Sin(angle * 2f) * xDirection * magnitude / 2f;
			position.y += Mathf.Sin(angle) * yDirection * magnitude;
			gameObj.transform.position = position;
			yield return null;
		}
	}

	/// <summary>
	/// position only sets the midpoint the swirl centres on. The path is the start point followed
	/// by 25 samples, i = 0..24, of the Oscillate curve around that midpoint. The last sample has
	/// angle π and lands back on the midpoint.
	/// </summary>
	public static IEnumerator SwirlFromHud(GameObject gameObj, Vector3 position, float swirlDiameter, float duration, float xDirection, float yDirection)
	{
		Vector3 midPoint = (gameObj.transform.position + position) * 0.5f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[26];
		path.path[0] = gameObj.transform.position;
		float angle = 0f;
		int i = 0;
		while (i <= 24)
		{
			Vector3 swirlPosition = midPoint;
			angle = (float)Math.PI * 1f * ((float)i / 24f);
			swirlPosition.x += Mathf.Sin(angle * 2f) * swirlDiameter * xDirection / 2f;
			swirlPosition.y += Mathf.Sin(angle) * swirlDiameter * yDirection;
			path.path[i + 1] = swirlPosition;
			i++;
		}
		float elapsedTime = 0f;
		float normalized = 0f;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			gameObj.transform.position = Spline.Interp(path, normalized, EasingType.Quadratic);
			yield return null;
		}
	}

	/// <summary>
	/// Moves in world space from the start to start + displacement. There is no final snap, but the
	/// last frame clamps to 1, so the object reaches the end point. done is called afterwards.
	/// </summary>
	public static IEnumerator TranslateBy(GameObject gameObj, Vector3 displacement, float duration, GameObjectEventHandler done = null, EasingType easingType = EasingType.Linear, bool easeIn = true, bool easeOut = true)
	{
		float elapsedTime = 0f;
		float normalized = 1f;
		Spline.Path path = new Spline.Path();
		path.path = new Vector3[2];
		Vector3 from = gameObj.transform.position;
		path.path[0] = from;
		path.path[1] = from + displacement;
		while (elapsedTime < duration)
		{
			elapsedTime += Time.deltaTime;
			normalized = Mathf.Clamp01(elapsedTime / duration);
			gameObj.transform.position = Spline.Interp(path, normalized, easingType, easeIn, easeOut);
			yield return null;
		}
		if (done != null)
		{
			done(gameObj);
		}
	}

	/// <summary>
	/// Ends at once if the object has no renderer. Otherwise it lerps the material colour from its
	/// current alpha to 0. The last frame clamps normalized to 0, so the final alpha is 0.
	/// </summary>
	public static IEnumerator FadeOutRenderer(GameObject gameObj, float duration)
	{
		Renderer renderer = gameObj.renderer;
		if (renderer == null)
		{
			yield break;
		}
		Material material = renderer.material;
		Color materialColor = material.color;
		Color color = new Color(materialColor.r, materialColor.g, materialColor.b, 0f);
		float timeLeft = duration;
		float normalized = 1f;
		while (timeLeft > 0f)
		{
			timeLeft -= Time.deltaTime;
			normalized = Mathf.Clamp01(timeLeft / duration);
			material.color = Color.Lerp(color, materialColor, normalized);
			yield return null;
		}
	}

	/// <summary>
	/// Waits with WaitForSeconds, which follows scaled game time, then runs action.
	/// </summary>
	public static IEnumerator WaitForThenAction(float seconds, Action action)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>
	/// Counts deltaTime one frame at a time and clears SkipRequest first, so an earlier request
	/// doesn't end this wait. The action runs whether the wait is waited out or skipped, but only
	/// if container still exists.
	/// </summary>
	public static IEnumerator WaitForThenActionSkippable(float seconds, Action action, GameObject container)
	{
		float dt = 0f;
		SkipRequest = false;
		while (dt < seconds)
		{
			if (SkipRequest)
			{
				SkipRequest = false;
				break;
			}
			dt += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		if (container != null)
		{
			action();
		}
	}

	/// <summary>
	/// Polls once per frame until the system stops playing or is destroyed. done may then receive a
	/// destroyed system.
	/// </summary>
	public static IEnumerator WaitForEndOfParticleSystem(ParticleSystem ps, ParticleSystemEventHandler done)
	{
		while (ps != null && ps.isPlaying)
		{
			yield return null;
		}
		if (done != null)
		{
			done(ps);
		}
	}
}
