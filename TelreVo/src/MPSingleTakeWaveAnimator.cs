/*
 * Plays a cut-scene while the stage is paused, when a multiplayer friend takes a monster wave. The
 * wave's monsters spawn and grow at screen centre and the friend's rocket flies to mid-screen.
 * Monsters and rocket then move off to the right, and the monsters end up under the friend's
 * MonsterAnchor, activated on the board. StartSingleTake queues an entry, and Update feeds Tick,
 * which steps through START, SPAWN and WAIT_FLY_IN in turn. After each entry the machine returns
 * to START while entries remain; otherwise DoneWaveSequencer unpauses. fTime, fWaitTime and
 * fPreSpawnWait carry timing between ticks.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Math;
using UnityEngine;

public class MPSingleTakeWaveAnimator : MonoBehaviour
{
	public enum State
	{
		MSWA_START = 0,
		MSWA_SPAWN = 1,
		MSWA_WAIT_FLY_IN = 2,
		MSWA_DONE = 3,
	}

	/// <summary>
	/// One queued take: the taking friend, the wave index, its monsters, and each monster's start
	/// position at the same index.
	/// </summary>
	public class SingleWaveEntry
	{
		public MultiplayerStageFriend takerfriend;
		public List<StageMonster> monsters;
		public List<Vector3> startPositions;
		public int waveid;
	}

	/// <summary>
	/// Waves waiting to play, taken first-in first-out by TickStart; spawnedentries keeps those
	/// already started.
	/// </summary>
	private List<SingleWaveEntry> entries;
	private List<SingleWaveEntry> spawnedentries;
	public AnimationCurve positionCurve;
	public AnimationCurve scaleCurve;
	public AnimationCurve rocketPosCurve;
	public AnimationCurve rocketScaleCurveX;
	public AnimationCurve rocketScaleCurveY;
	public MultiplayerStageFriend[] StageFriends;
	public GameObject[] RocketAnchors;
	public static MPSingleTakeWaveAnimator Instance { get; private set; }
	public MPSingleTakeWaveAnimator.State state { get; private set; }
	private SingleWaveEntry CurrentEntry;
	/// <summary>
	/// Seconds of the spawn-and-grow phase. The rocket phases are timed past it, and the mid-screen
	/// flight ends at duration + 1 = 2.2 s.
	/// </summary>
	private float duration = 1.2f;
	private float fTime;
	private float fWaitTime;
	public float targetScale = 3f;
	public float rocketTargetScale = 3f;
	private float fPreSpawnWait = 2f;
	private float monsterZPos = -301f;
	private float rocketMiddleZPos = -380f;

	/// <summary>
	/// Starts in DONE so that IsDone is true before any take.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			Instance.state = State.MSWA_DONE;
		}

		entries = new List<SingleWaveEntry>();
		spawnedentries = new List<SingleWaveEntry>();
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public bool IsDone()
	{
		return (state == State.MSWA_DONE);
	}

	public void StartSingleTake(MultiplayerStageFriend pTaker, int iWaveId)
	{
		pTaker.CurrentWaveId = iWaveId;
		// For the last wave index only CurrentWaveId is set; nothing is discarded, queued or
		// animated.
		if (iWaveId == Stage.Current.MonsterWaves.Count -1)
		{
			return;
		}

		Stage.Current.Logic.DiscardNextEnemyWave(iWaveId, pTaker.RocketObject.transform.position);
		prepareInterimTargetPos (pTaker, iWaveId);

		if (Screen.width > Screen.height)
		{
			pTaker.animation.Play ("MPStageRocketFlyOutLeft");
		}
		else
		{
			pTaker.animation.Play ("MPStageRocketFlyOutRight");
		}

		// Only a start from idle resets the wait, pauses the stage and raises the dark field.
		// During a running sequence the new entry just waits in the queue.
		if (IsDone())
		{
			this.fPreSpawnWait = 2f;
			state = State.MSWA_START;

			Stage.Current.Board.EndDragInput ();
			Stage.Current.Pause = true;
			Hud.Instance.MultiplayerDarkFieldHighPriority (true, Hud.DarkFieldColorDeep);
		}
	}

	private bool prepareInterimTargetPos(MultiplayerStageFriend taker, int iWaveId)
	{
		SingleWaveEntry existing = entries.Find (swe => swe.takerfriend == taker || swe.waveid == iWaveId);
		if (existing == null)
		{
			existing = spawnedentries.Find (swe => swe.takerfriend == taker && swe.waveid == iWaveId);
		}

		SingleWaveEntry entry = new SingleWaveEntry ();
		entry.takerfriend = taker;
		entry.waveid = iWaveId;
		entry.monsters = Stage.Current.MonsterWaves [iWaveId].Monsters;
		entry.startPositions = new List<Vector3> ();
		// startPositions stays index-aligned with monsters, keeping each spawn block's x and y
		// with z at monsterZPos (-301).
		for (int i = 0; i < entry.monsters.Count; i++)
		{
			Vector3 pos = entry.monsters[i].BlockSpawnPosition;
			entry.startPositions.Add(new Vector3(pos.x, pos.y, monsterZPos));
		}

		entries.Add (entry);

		return true;
	}

	private void Update()
	{
		Tick (Time.deltaTime);
	}

	public void Tick (float dt)
	{
		switch (state)
		{
			case State.MSWA_START:
			{
				TickStart (dt);
				break;
			}
			case State.MSWA_SPAWN:
			{
				TickSpawn (dt);
				break;
			}
			case State.MSWA_WAIT_FLY_IN:
			{
				TickWaitFlyIn (dt);
				break;
			}
		}
	}

	/// <summary>
	/// With the queue empty the state stays START, and because the wait is already spent, a later
	/// queued entry starts on its first tick.
	/// </summary>
	public void TickStart (float dt)
	{
		fPreSpawnWait -= dt;

		if (fPreSpawnWait > 0f)
		{
			return;
		}

		if (entries.Count == 0)
		{
			return;
		}

		CurrentEntry = entries [0];
		entries.RemoveAt (0);
		spawnedentries.Add (CurrentEntry);

		// spawn monsters
		for (int i = 0; i < CurrentEntry.monsters.Count; i += 1)
		{
			StageMonster stageMonster = CurrentEntry.monsters[i];
			stageMonster.SpawnNow(false);
		}

		fTime = 0f;
		fPreSpawnWait = 2f;
		state = State.MSWA_SPAWN;

		// audio
		PlayAudio ("MPEnemySpawn00");
		PlayAudio ("MPEnemySpawn01", 0.9f);
		PlayAudio ("MPEnemySpawn02", 1.5f);
		PlayAudio ("MPEnemySpawn03", 2.0f);
	}

	private void PlayAudio(string clipName, float delay = 0)
	{
		if (delay == 0f)
		{
			AudioUtils.FireCustomEvent (clipName);
		}
		else
		{
			StartCoroutine (PlayAudioDelayedCR (clipName, delay));
		}
	}

	/// <summary>
	/// Counts down per frame with Time.deltaTime; a 0.9 s delay at 60 fps fires after about 54
	/// frames.
	/// </summary>
	private IEnumerator PlayAudioDelayedCR(string clipName, float delay)
	{
		float t = delay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		AudioUtils.FireCustomEvent (clipName);
	}
	
	/// <summary>
	/// Phases are keyed on fTime: monsters grow until duration, hold 0.5 s, the rocket flies to
	/// mid-screen over the next second, then rocket and monsters leave to the right.
	/// </summary>
	public void TickSpawn (float dt)
	{
		// With targetScale 3 at fTime 0.6, the normalised time is 0.5 and the scale is
		// scaleCurve(0.5) × Lerp(1, 3, 0.5) = scaleCurve(0.5) × 2. fTime is added before
		// evaluating, so the last growth frame can read past 1.
		if (fTime < duration)
		{
			fTime += dt;
			
			for (int i = 0; i < CurrentEntry.monsters.Count; i += 1)
			{
				StageMonster stageMonster = CurrentEntry.monsters [i];
				stageMonster.CachedTransform.position = Utils.Lerp (CurrentEntry.startPositions[i], Vector3.zero + Vector3.forward * monsterZPos, positionCurve.Evaluate (fTime / duration));
				Vector3 vecScale = scaleCurve.Evaluate (fTime / duration) * Mathf.Lerp (1f, targetScale, fTime / duration) * Vector3.one;
				vecScale.z = 1f;
				stageMonster.CachedTransform.localScale = vecScale;
				stageMonster.CachedTransform.localEulerAngles = Vector3.zero;
			}

			// Re-armed on every growth frame, so the hold counts only once growth has ended.
			fWaitTime = 0.5f;
		}
		else
		{
			if (fWaitTime > 0f)
			{
				fWaitTime -= dt;
				return;
			}

			CurrentEntry.takerfriend.animation.Stop();

			// ft = fTime - 2.2 is unclamped, so the entry completes on the first tick where ft
			// exceeds 1, near fTime 3.2.
			if (fTime > duration + 1f)
			{
				fTime += dt;

				float ft = fTime - (duration + 1f);
				bool bCompelte = false;

				for (int i = 0; i < CurrentEntry.monsters.Count; i++)
				{
					// Monsters head for (4 × Screen.width, -Screen.height / 2) and tilt about z
					// toward -45°, both driven by rocketPosCurve.
					CurrentEntry.monsters [i].CachedTransform.position = Utils.Lerp (Vector3.zero + Vector3.forward * monsterZPos, Vector3.right * (float)Screen.width * 4f - Vector3.up * (float)Screen.height / 2f + Vector3.forward * monsterZPos, rocketPosCurve.Evaluate(ft));
					CurrentEntry.monsters [i].CachedTransform.localEulerAngles = Vector3.forward * -45f * rocketPosCurve.Evaluate(ft);

					// The rocket runs from world x 0 to viewport x 1.5, past the right edge, at
					// viewport height 0.45.
					Vector3 vecFrom = Vector3.up * Hud.Instance.camera2d.ViewportToWorldPoint (new Vector3 (0f, 0.45f, 0f)).y;
					Vector3 vecTo = Vector3.right * Hud.Instance.camera2d.ViewportToWorldPoint (new Vector3 (1.5f, 0f, 0f)).x;
					Vector3 vecUp = Vector3.up * Hud.Instance.camera2d.ViewportToWorldPoint (new Vector3 (0f, 0.45f, 0f)).y;
					Vector3 vecStartPos = Vector3.zero + vecFrom + Vector3.forward * rocketMiddleZPos;
					Vector3 vecEndPos = vecTo + vecUp + Vector3.forward * rocketMiddleZPos;

					// rocket
					CurrentEntry.takerfriend.RocketObject.transform.position = Utils.Lerp (vecStartPos, vecEndPos, rocketPosCurve.Evaluate (ft));
					Vector3 vecScale = new Vector3 (
						                   rocketScaleCurveX.Evaluate (ft), 
						                   rocketScaleCurveY.Evaluate (ft), 
						                   1f) * rocketTargetScale;
					vecScale.z = 1f;
					CurrentEntry.takerfriend.RocketObject.transform.localScale = vecScale;

					// Each monster then sits under the friend's MonsterAnchor with an identity
					// local transform.
					if (ft > 1f)
					{
						// go to the monster wave animator state
						fTime = -1f;
						CurrentEntry.monsters [i].transform.SetParent (CurrentEntry.takerfriend.MonsterAnchor);
						CurrentEntry.monsters [i].transform.localPosition = Vector3.zero;
						CurrentEntry.monsters [i].transform.localEulerAngles = Vector3.zero;
						CurrentEntry.monsters [i].transform.localScale = Vector3.one;
						bCompelte = true;
						state = State.MSWA_WAIT_FLY_IN;
					}
				}

				if (bCompelte)
				{
					if (Screen.width > Screen.height)
					{
						CurrentEntry.takerfriend.animation.Play ("MPStageRocketFlyInLandscape");
					}
					else
					{
						CurrentEntry.takerfriend.animation.Play ("MPStageRocketFlyInPortrait");
					}
				}
			}
			else
			{
				fTime += dt;

				// ft is clamped to 0..1 over one second (fTime 1.7 gives 0.5), moving the rocket
				// from viewport x -0.1 to 0.5.
				float ft = Mathf.Clamp01 ((fTime - duration)/1f);
				Vector3 vecFrom = Hud.Instance.camera2d.ViewportToWorldPoint (new Vector3 (-0.1f, 0.45f, 0f));
				Vector3 vecTo = Hud.Instance.camera2d.ViewportToWorldPoint (new Vector3 (0.50f, 0.45f, 0f));
				vecFrom.z = 0f;
				vecTo.z = 0f;
				Vector3 vecStartPos = vecFrom + Vector3.forward * rocketMiddleZPos;
				Vector3 vecEndPos = vecTo + Vector3.forward * rocketMiddleZPos;

				// rocket
				CurrentEntry.takerfriend.RocketObject.transform.position = Utils.Lerp (vecStartPos, vecEndPos, rocketPosCurve.Evaluate (ft));
				Vector3 vecScale = new Vector3 (
					rocketScaleCurveX.Evaluate (ft), 
					rocketScaleCurveY.Evaluate (ft), 
					1f) * rocketTargetScale;
				vecScale.z = 1f;
				CurrentEntry.takerfriend.RocketObject.transform.localScale = vecScale;
			}
		}
	}
	
	public void TickWaitFlyIn (float dt)
	{
		bool bWait = CurrentEntry.takerfriend.animation.IsPlaying ("MPStageRocketFlyInLandscape") || 
		    CurrentEntry.takerfriend.animation.IsPlaying ("MPStageRocketFlyInPortrait");
		bWait = false;

		if (!bWait)
		{
			// The entry is finalised here, then START returns with a fresh 2 s wait while entries
			// remain.
			doneEntry (CurrentEntry);

			if (entries.Count != 0)
			{
				fPreSpawnWait = 2f;
				state = State.MSWA_START;
			}
			else
			{
				DoneWaveSequencer ();
			}
		}
	}

	/// <summary>
	/// Unpauses the stage and restores the normal dark field colour set aside by StartSingleTake.
	/// </summary>
	public void DoneWaveSequencer()
	{
		state = State.MSWA_DONE;
		Stage.Current.Pause = false;

		Hud.Instance.MultiplayerDarkFieldHighPriority (false, Hud.DarkFieldColor);
	}

	/// <summary>
	/// Hands each monster to the board and disables its faceAnimator.
	/// </summary>
	private void doneEntry (SingleWaveEntry entry)
	{
		for (int i = 0; i < entry.monsters.Count; i++)
		{
			entry.monsters [i].ActivateInBoard (true);
			entry.monsters [i].OnBoardReady ();
			entry.monsters [i].faceAnimator.enabled = false;
		}
	}
}
