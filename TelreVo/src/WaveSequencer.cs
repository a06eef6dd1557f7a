/*
 * Drives the intro of each monster wave as a state machine ticked every frame. Begin locks skills
 * and spawns the wave, then either finishes at once (no monsters, stage already cleared, or skip)
 * or starts the board animation and wave label. Monsters then jump in. When one reaches its spawn
 * apex, its description can be shown once per localization id, and the intro pauses for a tap or
 * five seconds. Once all monsters are in place, the first wave of a non-secret stage drops the
 * board's blocks back row by row. Done then restores input, the timer, skills and monsters.
 */
using UnityEngine;
using System.Collections.Generic;
public class WaveSequencer
{
	public enum State
	{
		Idle,
		WaitForMonsterAtApex,
		WaveInPlace,
		MoveBoard,
		MoveBoardUp,
		MoveBoardDown,
		BoardTravel,
	}

	/// <summary>
	/// Tick dispatches on this after ticking stage elements. Idle does nothing.
	/// </summary>
	public State 					state;
	/// <summary>
	/// Indexed by hex row r. Each list holds the boardSlots indices of slots whose blocks were
	/// lifted, and TickMoveBoard empties the lists row by row.
	/// </summary>
	List<int>[]						boardSlotIndices;
	TelreVo.Slot[] 				boardSlots;
	/// <summary>
	/// Parallel to boardSlots: the block removed from each slot in SetupBoardAnimator, waiting to
	/// be handed back.
	/// </summary>
	TelreVo.Block[] 			boardBlocks;
	/// <summary>
	/// Delay before the next drop. It is set to 0 at setup, so one block drops per frame, and to 1
	/// second after the last row.
	/// </summary>
	TelreVo.Timer				boardDelay;
	bool							boardIsIdle;
	int								boardSlotId;
	/// <summary>
	/// Seconds of dark-field fade during MoveBoard. The fade is complete at 1.1 seconds.
	/// </summary>
	float							fadeTimer;
	bool 							isBoss;
	/// <summary>
	/// Shared timer. It counts down the 2.5-second board travel and the label time in TickJumpIn,
	/// and counts up from 0 to 0.5 during the board up and down moves.
	/// </summary>
	float							bossTimer;
	AnimationState		 			zoomIn;
	Animation						activeBoardAnimator;
	
	//for multiplayer dungeons, monster description flashing should appear once for each monster
	List<TelreVo.Game.Shared.eLocalizationId> monsterDescFlashHistory;
	
	/// <summary>
	/// True while a monster description is shown. TickJumpIn pauses until a tap or the countdown
	/// clears it.
	/// </summary>
	bool							waitForUserInput;
	bool							monsterIntroDone;
	/// <summary>
	/// Highest monster index already handled at the apex. It starts at -1, so each index is
	/// processed once, in increasing order.
	/// </summary>
	int								processedMonsterIndex;
	float							waitForUserInputTimer;
	bool							shownText;

	public bool IsDone
	{
		get;
		private set;
	}

	/// <summary>
	/// Wave id override passed to Begin, or -1 when none was given.
	/// </summary>
	public int LatestWaveId
	{
		get; 
		private set;
	}
	
	public WaveSequencer ()
	{
		IsDone = false;
		monsterDescFlashHistory = new List<TelreVo.Game.Shared.eLocalizationId>();
	}

	/// <summary>
	/// The WaveIntro skill lock set here is released only in Done or in the early return, so every
	/// finishing path goes through one of them.
	/// </summary>
	public void Begin (int iWaveIdOverride = -1, bool skip = false)
	{
		IsDone = false;
		waitForUserInput = false;
		monsterIntroDone = false;
		processedMonsterIndex = -1;
		LatestWaveId = iWaveIdOverride;
		TelreVo.Stage stage = TelreVo.Stage.Current;
		activeBoardAnimator = TelreVo.Hud.Instance.GetBoardAnimator();

		stage.SkillBar.Skill.SetSkillLock(true, TelreVo.Skill.SkillLockSource.WaveIntro);
		stage.CancelAllSkills();
		// Nothing to introduce, so play is restored directly. The play timer stays paused unless
		// ForcePlayTimerCountdown is true.
		if (stage.GetAllMonsterCount() == 0 || stage.Rules.IsStageCleared())
		{
			IsDone = true;
			monsterIntroDone = true;
			state = State.Idle;
			TelreVo.Hud.Instance.SetEnablePendingSlots(true);
			stage.Board.InputEnabled = true;
			stage.PlayTimer.Pause(!stage.ForcePlayTimerCountdown);
			TelreVo.Hud.Instance.GetBlocksAnchor().SetActive(true);
			activeBoardAnimator.Stop();
			activeBoardAnimator.transform.localScale = UnityEngine.Vector3.one;
			
			stage.SkillBar.Skill.SetSkillLock(false, TelreVo.Skill.SkillLockSource.WaveIntro);
			return;
		}
		
		stage.Logic.SpawnNextEnemyWave(iWaveIdOverride);
		
		// Skip makes every monster skip its spawn and finishes with no animation.
		if (skip)
		{
			for (int i = 0; i < stage.Monsters.Count; ++i)
			{
				TelreVo.StageMonster monster = stage.Monsters[i];
				monster.SkipSpawn ();
			}
			
			Done ();
			return;
		}
		
		
		state = State.WaitForMonsterAtApex;
		TelreVo.Hud.Instance.darkField.gameObject.SetActive(true);
		TelreVo.Hud.Instance.SetEnablePendingSlots(false);
		stage.PlayTimer.Pause(true);
		if (stage.Logic.FirstMonsterIsMidBoss() || stage.Logic.FirstMonsterIsBoss())
		{
			TelreVo.Hud.Instance.enemyWaveLabel.EnableWarning(true);
		}

		// Waves other than the first of a non-secret stage slam the board, queue the hover, and
		// spend 2.5 seconds in BoardTravel. The first wave shows its label at once and keeps the
		// board still.
		if (IsSpecialFirstIntro() == false)
		{
			activeBoardAnimator.Stop();
			activeBoardAnimator.Blend("BoardSlam");
			activeBoardAnimator.CrossFadeQueued("BoardHover");
			TelreVo.Hud.Instance.boardOutline.Enable(false);
			bossTimer = 2.5f;
			state = State.BoardTravel;
		}
		else
		{
			activeBoardAnimator.Stop();
			TelreVo.Hud.Instance.enemyWaveLabel.ShowWaveLabel(stage.CurrentMonsterWaveIndex + 1, stage.MonsterWaves.Count);
		}
		
		TelreVo.Hud.Instance.starStreamEffect.gameObject.SetActive(true);
	}
	
	public void Tick (float dt)
	{
		// Stage elements advance in every state, including Idle.
		TickStageElements(dt);
		
		switch (state)
		{
		case State.Idle:
			break;
		case State.MoveBoardUp:
			TickMoveBoardUp(dt);
			break;
		case State.MoveBoardDown:
			TickMoveBoardDown(dt);
			break;
		case State.WaitForMonsterAtApex:
			TickJumpIn(dt);
			TickWaitForUserInput(dt);
			break;
		case State.WaveInPlace:
			TickWaitForMonstersInPlace(dt);
			break;
		case State.MoveBoard:
			TickMoveBoard(dt);
			break;
		case State.BoardTravel:
			TickBoardTravel(dt);
			break;
		}
		
	}
	
	/// <summary>
	/// Iterates backwards so RemoveAt doesn't skip any element. An element whose Tick returns true
	/// is shut down, removed and released to the pool.
	/// </summary>
	void TickStageElements (float dt)
	{
		List<TelreVo.StageElement> elements = TelreVo.Stage.Current.Elements;
		for (int i = elements.Count - 1; i >= 0; --i)
		{
			TelreVo.StageElement element = elements[i];
			if (element.Tick(dt))
			{
				element.Shutdown();
				elements.RemoveAt(i);
				ObjectPool.Instance.ReleaseObject(element.gameObject);
			}
		}
	}

	/// <summary>
	/// Example: starting from 2.5, the label appears once bossTimer drops below 1, about 1.5
	/// seconds in. shownText stops it repeating and is cleared when the state moves on.
	/// </summary>
	void TickBoardTravel (float dt)
	{		
		TelreVo.Hud.Instance.Tick(dt);
		if (bossTimer > 0f)
		{
			bossTimer -= dt;
			if(bossTimer < 1f && !shownText)
			{
				TelreVo.Stage stage = TelreVo.Stage.Current;
				TelreVo.Hud.Instance.enemyWaveLabel.ShowWaveLabel(stage.CurrentMonsterWaveIndex + 1, stage.MonsterWaves.Count);
				shownText = true;
			}
		}
		else
		{
			shownText = false;
			state = State.WaitForMonsterAtApex;
		}
	}
	
	/// <summary>
	/// Slerps the board from the origin toward 1500 units up using bossTimer / 0.5 as progress, so
	/// at 0.25 it is halfway through the move. Past 0.5 it turns on the warning, clears the boss
	/// flag, sets a 2-second label countdown and waits at the apex.
	/// </summary>
	void TickMoveBoardUp (float dt)
	{
		TelreVo.Hud.Instance.Tick(dt);
		if (bossTimer <= 0.5f)
		{
			activeBoardAnimator.transform.localPosition = Vector3.Slerp(Vector3.zero, Vector3.up * 1500, bossTimer/ 0.5f); //height = 1500
			bossTimer += dt;
		}
		else
		{
			TelreVo.Hud.Instance.enemyWaveLabel.EnableWarning(true);
			TelreVo.Hud.Instance.enemyWaveLabel.SetBoss(false);
			bossTimer = 2f;
			state = State.WaitForMonsterAtApex;
		}
	}
	
	/// <summary>
	/// Reverse of the up move. Once bossTimer passes 0.5, the wave finishes through Done.
	/// </summary>
	void TickMoveBoardDown (float dt)
	{
		TelreVo.Hud.Instance.Tick(dt);
		if (bossTimer <= 0.5f)
		{
			activeBoardAnimator.transform.localPosition = Vector3.Slerp(Vector3.up * 1500, Vector3.zero, bossTimer/ 0.5f);
			bossTimer += dt;
		}
		else
		{
			Done();
		}
	}

	/// <summary>
	/// Returns the lowest index whose monster is at its spawn apex, or -1 when there is none.
	/// </summary>
	int GetMonsterIndexAtApex ()
	{
		List<TelreVo.StageMonster> monsters = TelreVo.Stage.Current.Monsters;
		
		for (int i = 0; i < monsters.Count; ++i)
		{
			if (monsters[i].AtSpawnApex == true)
			{
				return i;
			}
		}

		return -1;
	}
	
	void TickMonsters (float dt)
	{
		List<TelreVo.StageMonster> monsters = TelreVo.Stage.Current.Monsters;
		
		for (int i = 0; i < monsters.Count; ++i)
		{
			monsters[i].Tick (dt);
		}
	}
	
	/// <summary>
	/// Ends the description pause. It unsubscribes itself, so the subscription made for each
	/// description doesn't pile up. The countdown also calls it, passing the tap handler as source.
	/// </summary>
	void HandleUserInput (UIButton source)
	{
		waitForUserInput = false;

		source.evClick -= HandleUserInput;
		
		AudioUtils.FireCustomEvent("GachaInstallmentBounce");
		ObjectPool.Instance.SpawnObject(TelreVo.BoardVfx.Instance.starBurstFx, TelreVo.Hud.Instance.FullScreenTapFinger.position, null);
		TelreVo.Hud.Instance.FullScreenTapHandler.SetActive(false);
	}

	void TickJumpIn (float dt)
	{
		TelreVo.Stage stage = TelreVo.Stage.Current;
		
		TelreVo.Hud.Instance.Tick(dt);

		// While a description waits for a tap, monsters don't move, because TickMonsters is
		// skipped.
		if (waitForUserInput == true) return;

		// Counts down a positive bossTimer, such as the 2 seconds set by TickMoveBoardUp. When it
		// reaches zero, the name is hidden and the wave label shown again.
		if (bossTimer > 0f) // 연출 시간
		{
			bossTimer -= dt;
			if (bossTimer <= 0f)
			{
				TelreVo.Hud.Instance.enemyWaveLabel.HideLabel();
				TelreVo.Hud.Instance.enemyWaveLabel.HideName();
				TelreVo.Hud.Instance.enemyWaveLabel.ShowWaveLabel(stage.CurrentMonsterWaveIndex + 1, stage.MonsterWaves.Count);
			}
		}
		// As in the wait for the monsters in place, a defeated multiplayer boss ends the wait for the apex (a monster
		// killed on the way never reaches it).
		else if(!monsterIntroDone && !stage.MultiplayerBossDefeated)
		{
			TickMonsters(dt);
			int index = GetMonsterIndexAtApex();
			// For index 0, the monster label is set only when its description was newly flashed.
			// With 3 monsters, indices 0, 1 and 2 are handled in turn, and monsterIntroDone
			// becomes true at 2.
			if (index == 0 && index > processedMonsterIndex)
			{
				if(CheckFlashMonsterDesc(TelreVo.Stage.Current.Monsters[index]))
					TelreVo.Hud.Instance.enemyWaveLabel.SetMonster();
				monsterIntroDone = index == TelreVo.Stage.Current.Monsters.Count - 1;
				processedMonsterIndex = index;
			}
			else if (index > 0 && index > processedMonsterIndex)
			{
				CheckFlashMonsterDesc(TelreVo.Stage.Current.Monsters[index]);
				monsterIntroDone = index == TelreVo.Stage.Current.Monsters.Count - 1;
				processedMonsterIndex = index;
			}
		}
		else if (TelreVo.Hud.Instance.enemyWaveLabel.animation.isPlaying) // 연출 종료 대기
		{
			// Runs in addition to the HUD tick at the top of the method.
			TelreVo.Hud.Instance.Tick(dt);
		}
		else
		{
			TelreVo.Hud.Instance.enemyWaveLabel.HideLabel();
			TelreVo.Hud.Instance.enemyWaveLabel.HideName();
			// If the board animator is still playing, blends in the forward slam before the
			// monsters settle.
			if (activeBoardAnimator.isPlaying == true)
			{
				activeBoardAnimator.Blend("BoardSlamForward");
			}
			state = State.WaveInPlace;
		}
	}
	
	/// <summary>
	/// Counts down the 5 seconds set by CheckFlashMonsterDesc and acts as if the full-screen tap
	/// happened when the countdown runs out.
	/// </summary>
	void TickWaitForUserInput (float dt)
	{
		if(!waitForUserInput)
			return;
		waitForUserInputTimer = waitForUserInputTimer - dt;
		if(waitForUserInputTimer <= 0)
			HandleUserInput(TelreVo.Hud.Instance.FullScreenTapHandler);
	}
	
	/// <summary>
	/// True only for the first wave of a non-secret stage. This selects the label-first intro and
	/// the block drop.
	/// </summary>
	bool IsSpecialFirstIntro ()
	{
		return TelreVo.Stage.Current.CurrentMonsterWaveIndex == 0 
			&& TelreVo.Stage.Current.Rules.IsSecretStage() == false;
	}
	
	void TickWaitForMonstersInPlace (float dt)
	{
		TelreVo.Stage stage = TelreVo.Stage.Current;

		TickMonsters(dt);
		TelreVo.Hud.Instance.Tick(dt);
		// A defeated multiplayer boss also ends the wait.
		if (stage.Logic.AllMonstersInPlace () == false && stage.MultiplayerBossDefeated == false) return;

		TelreVo.Hud.Instance.starStreamEffect.gameObject.SetActive(false);
		TelreVo.Hud.Instance.boardOutline.Enable(true);
		
		if(IsSpecialFirstIntro() == true)
		{
			TelreVo.Hud.Instance.GetBlocksAnchor().SetActive(true);
			SetupBoardAnimator();
			state = State.MoveBoard;
		}
		else
		{
			Done();
		}
	}

	/// <summary>
	/// Takes every block out of its slot, locks the slot, lifts the block 1200 units and records
	/// the slot index under its hex row, so TickMoveBoard can hand the blocks back.
	/// </summary>
	void SetupBoardAnimator ()
	{
		boardSlotId = 0;
		boardIsIdle = false;
		boardDelay = new TelreVo.Timer();
		boardDelay.Set(0f);
		boardSlots = TelreVo.Stage.Current.Board.Slots;
		boardBlocks = new TelreVo.Block[boardSlots.Length];
		boardSlotIndices = new List<int>[TelreVo.HexUtils.MaxRows];

		UnityEngine.Vector3 upperHalf = new UnityEngine.Vector3(0f, 1200f, 0f);
		for (int i = 0; i < boardSlots.Length; ++i)
		{
			TelreVo.Slot slot = boardSlots[i];
			boardBlocks[i] = boardSlots[i].block;
			// Slots without a block stay unlocked and are not listed.
			if (boardBlocks[i] == null) continue;
			slot.isLocked = true;
			slot.block = null;

			boardBlocks[i].transform.localPosition += upperHalf;

			int r = boardSlots[i].hc.r;
			if (boardSlotIndices[r] == null) boardSlotIndices[r] = new List<int>();
			boardSlotIndices[r].Add(i);

		}

		TelreVo.Stage.Current.Board.BlockDropVelocity = 9000f; // ease out 효과를 위해 기본 초기 속도를 임시 상향
	}
	
	void Done ()
	{
		TelreVo.Stage stage = TelreVo.Stage.Current;

		TelreVo.Hud.Instance.SetEnablePendingSlots(true);
		stage.Board.InputEnabled = true;
		stage.Logic.ActivateMonsters();
		stage.PlayTimer.Pause(!stage.ForcePlayTimerCountdown);
		stage.SkillBar.Skill.SetSkillLock(false, TelreVo.Skill.SkillLockSource.WaveIntro);
		
		TelreVo.Hud.Instance.darkField.gameObject.SetActive(false);
		TelreVo.Hud.Instance.darkField.color = TelreVo.Hud.DarkFieldColor;
		TelreVo.Hud.Instance.enemyWaveLabel.HideWarning();
		TelreVo.Hud.Instance.GetBlocksAnchor().SetActive(true);
		activeBoardAnimator.Stop();
		activeBoardAnimator.transform.localScale = UnityEngine.Vector3.one;

		IsDone = true;
		state = State.Idle;
	}
	
	/// <summary>
	/// Fades the dark field toward transparent each frame. Whenever boardDelay has finished, it
	/// hands back one random block from the current row, and an empty row just advances the row
	/// counter. Past MaxRows it waits 1 second, then sets drop velocity to 5500 and calls Done.
	/// Returns true only on that final frame. Example: a row of 4 blocks takes 4 frames, plus one
	/// frame to move on.
	/// </summary>
	bool TickMoveBoard (float dt)
	{
		TelreVo.Stage.Current.Tick(dt);
		TelreVo.Hud.Instance.Tick(dt);
		boardDelay.Update(dt);
		UnityEngine.Color fadedColor = TelreVo.Hud.DarkFieldColor;
		fadedColor.a = 0f;
		TelreVo.Hud.Instance.darkField.color = UnityEngine.Color.Lerp(TelreVo.Hud.DarkFieldColor, fadedColor, Mathf.Clamp01(fadeTimer / 1.1f));
		fadeTimer += dt;
		if (boardDelay.IsFinished == false) return false;
		
		if (boardIsIdle == false)
		{
			if (boardSlotId >= TelreVo.HexUtils.MaxRows)
			{
				boardIsIdle = true;
				boardDelay.Set(1.0f);
				return false;
			}
			
			List<int> slotIds = boardSlotIndices[boardSlotId];
			if (slotIds == null || slotIds.Count == 0)
			{
				boardSlotId++;
				return false;
			}
			
			// Random order within a row. RemoveAt keeps any slot from being chosen twice.
			int index = UnityEngine.Random.Range(0, slotIds.Count);
			int slotIndex = slotIds[index];
			slotIds.RemoveAt(index);
			TelreVo.Slot slot = boardSlots[slotIndex];
			slot.block = boardBlocks[slotIndex];
			slot.isLocked = false;
		}
		else
		{
			TelreVo.Stage.Current.Board.BlockDropVelocity = 5500f;
			Done();
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Builds the intro key from the visual rank and the character id with its CBS_CHAR_ prefix
	/// removed. Example: rank 2 and id CBS_CHAR_X give MSG_GEN_INTRO_RANK_2_X. A key already
	/// recorded returns false. Otherwise it records the key, starts the 5-second tap wait and shows
	/// names[visualRank - 1].
	/// </summary>
	bool CheckFlashMonsterDesc(TelreVo.StageMonster monster)
	{
		TelreVo.Game.Shared.CharacterProperties charProps = monster.CharProps;
		int visualRank = GameData.Instance.SkillData.GetVisualRank( charProps.enemySkillId, monster.skillLevel );
		string locKey = "MSG_GEN_INTRO_RANK_" + visualRank + "_" + charProps.id.ToString().Replace("CBS_CHAR_", string.Empty);
		TelreVo.Game.Shared.eLocalizationId enumId;
		TelreVo.DrUtils.GetEnum(out enumId, locKey);
		
		if(monsterDescFlashHistory.Contains(enumId))
			return false;
		
		monsterDescFlashHistory.Add(enumId);
		
		waitForUserInput = true;
		waitForUserInputTimer = 5f;
		TelreVo.Hud.Instance.FullScreenTapHandler.SetActive(true);
		TelreVo.Hud.Instance.FullScreenTapHandler.evClick += HandleUserInput;
	
		TelreVo.Hud.Instance.enemyWaveLabel.SetName(charProps.names[visualRank - 1], enumId, monster.skillLevel, monster.isBoss);
		return true;
	}
	
	/// <summary>
	/// Same key lookup as CheckFlashMonsterDesc, for the first monster, showing its name as a boss
	/// with no history check and no tap wait.
	/// </summary>
	void SetBossName()
	{
		TelreVo.StageMonster bossMonster = TelreVo.Stage.Current.Monsters[0];
		TelreVo.Game.Shared.CharacterProperties charProps = bossMonster.CharProps;
		int visualRank = GameData.Instance.SkillData.GetVisualRank( charProps.enemySkillId, bossMonster.skillLevel );
		string locKey = "MSG_GEN_INTRO_RANK_" + visualRank + "_" + charProps.id.ToString().Replace("CBS_CHAR_", string.Empty);
		TelreVo.Game.Shared.eLocalizationId enumId;
		TelreVo.DrUtils.GetEnum(out enumId, locKey);
		TelreVo.Hud.Instance.enemyWaveLabel.SetName(charProps.names[visualRank - 1], enumId, bossMonster.skillLevel, true);
	}
}
