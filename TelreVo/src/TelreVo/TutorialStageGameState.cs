/*
 * Runs the scripted tutorial stage as a game state on Stage.Current. Preload builds the stage with
 * charge, falling and matching off, invulnerable monsters and a trimmed HUD, then starts the wave
 * sequencer. Update dispatches on the stage state. SpawnEnemyWave waits for the board to settle.
 * WaitEnemyInPlace waits for the waves and a short delay, then creates the tutorial controller and
 * enters Play. LastHitEnemyDeath starts a two-second wait in WaitForStageFinished, which returns
 * to FromStage or, like ForceEndGame, loads the Main scene.
 */
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;


namespace TelreVo
{
public class TutorialStageGameState : GameState
{
	/// <summary>
	/// Shared countdown: Preload sets 0.25 s to delay WaitEnemyInPlace, and TickLastHitEnemyDeath
	/// resets it to 2 s for WaitForStageFinished.
	/// </summary>
	float idleTimer;

	eStageId stageId = eStageId.SBS_AREA01_TUTORIAL_STAGE01;
	WaveSequencer waveSequencer;

	/// <summary>
	/// Ensures OnStartPlay is called only once, on the first Play tick.
	/// </summary>
	bool isPlayStarted;
	UITutorialController tutController;
	UICharacterIcon charIcon;

	public override void Preload()
	{
		base.Preload();

		InputManager.Instance.Enabled = true;

		CharacterPool.Instance.Initialize();
        BoardVfx.Instance.Load();

		foreach( var template in BlockPool.Instance.blockTemplates )
		{
			template.matchStreakVisual.label.SetActive(false);
		}

		SetTheCorrectLeader();

		// 튜토리얼이 종료되면 튜토리얼 관련 진행을 완료한 것으로 간주 한다.
		// 튜토리얼이 끝나고 1-1 스테이지가 Unlocked 되어 있어야 한다.
		Player.Instance.UserState.Progression[0].UnlockedStages.Add( new ProgressionStageDto() { Id = eStageId.SBS_AREA01_TUTORIAL_STAGE01, AllMonsterDefeated = true, StarStickCount = 3 } );

		Stage.Current = Stage.Create(stageId);
		Stage.Current.LuckyBlockAppearCount = (int)GameDefinitions.DEF_STAGE_LUCKY_BOMB_APPEAR_MAX;
		Stage.Current.SkillBar = new SkillBar(Skill.Create(eSkillId.TRACE_TARGET, 1, true, false));
		// Charge, falling and board matching start disabled; TickWaitEnemyInPlace later sets
		// Logic.IsBlockMatchingEnabled.
		Stage.Current.Board.EnableCharge = false;
		Stage.Current.Board.BlockFallingEnabled = false;
		Stage.Current.Board.MatchingEnabled = false;
		Stage.Current.Logic.DisableBlockInvalidEvent = true;
		RemoveFriendDropBlock();
		ReplaceFriendBlockChar();
		SetMonsterToMaxHealth();

		Hud.Instance.Initialize();
		HideUnusedHud();

		StageLogic stageLogic = Stage.Current.Logic;
		stageLogic.BGMusic = "BGM_STAGE_TUTORIAL_01";

        // BGMusic was just assigned, so the check always passes and both tutorial tracks play as
        // one sequence.
        if (!string.IsNullOrEmpty(stageLogic.BGMusic))
            AudioUtils.PlayNewSequence("bgm.of.full.course.puzzle", new[] { "BGM_STAGE_TUTORIAL_00", "BGM_STAGE_TUTORIAL_01" });

		BoardHintHelper.Initialize();
		waveSequencer = new WaveSequencer();

		Stage.Current.Board.InputEnabled = false;

		Stage.Current.Logic.OnStageStart();
		waveSequencer.Begin(-1, true);
		DisableMonsterAttachToBlock();

		idleTimer = 0.25f;
	}


	void CreateTutorialController()
	{
		// Instantiated only once the waves are in place; until then Update skips tutController.
		UITutorialController prefab = Resources.Load<UITutorialController>( "UI/Tutorial/UITutorialController" );
		tutController = (UITutorialController)UnityEngine.Object.Instantiate( prefab );
	}

	/// <summary>
	/// Moves the fire-element lunch box entry to index 0 of the selection and expects such an entry
	/// to exist.
	/// </summary>
	void SetTheCorrectLeader()
	{
		List<LunchBoxItemDto> sel = Player.Instance.UserState.Dto.LunchBoxSelection;

		LunchBoxItemDto lunchBoxItem = sel.Find( dto => dto.ElementType == eElementTypeId.ETY_FIRE );

		sel.Remove( lunchBoxItem );
		sel.Insert( 0, lunchBoxItem );
	}

	void RemoveFriendDropBlock()
	{
		List<BlockDesc> dropBlocks = Stage.Current.Logic.DropBlocks;

		// Walks backwards so RemoveAt never shifts entries not yet visited.
		for( int i = dropBlocks.Count - 1; i >= 0; i-- )
		{
			if( dropBlocks[i].Id == BlockId.BBS_FRIEND )
			{
				dropBlocks.RemoveAt( i );
			}
		}
	}

	void ReplaceFriendBlockChar()
	{
		StageCharacter friend = CharacterPool.Instance.GetHeroTemplate( BlockId.BBS_FRIEND, CharacterRole.Main );

		// Only a friend template without a face sprite borrows one from a random hero.
		if( friend.face.sprite != null )
		{
			// Friend에 대한 Sprite가 이미 있으면 더이상 설정하지 않는다.
			return;
		}

		// Unity's integer Random.Range excludes the maximum, so the cast value is 1 through 5.
		BlockId randomBlockId = (BlockId)UnityEngine.Random.Range( 1, 6 );

		Sprite replaceSprite = CharacterPool.Instance.GetHeroTemplate( randomBlockId, CharacterRole.Main ).face.sprite;

		friend.face.sprite = replaceSprite;

		foreach( var hero in Stage.Current.Heroes )
		{
			if( hero.ParentBlock.Id == BlockId.BBS_FRIEND )
			{
				hero.face.sprite = replaceSprite;
			}
		}
	}

	void SetMonsterToMaxHealth()
	{
		foreach( var wave in Stage.Current.MonsterWaves )
		{
			foreach( var monster in wave.Monsters )
			{
				// Health is pinned to float.MaxValue, the bar hidden, skills shut down and the
				// damage label moved far away. TickWaitEnemyInPlace applies this again once the
				// waves arrive.
				monster.Health = float.MaxValue;
				monster.healthBar.gameObject.SetActive( false );
				monster.Skill.IsDisabled = true;
				monster.Skill.IsActive = false;
				monster.skillTrigger.Shutdown();
				monster.damageLabel.transform.localPosition = new Vector3( 100000f, 100000f, 100000f );
			}
		}
	}

	void DisableMonsterAttachToBlock()
	{
		foreach (var wave in Stage.Current.MonsterWaves)
		{
			foreach (var monster in wave.Monsters)
			{
				monster.EnableAttachToBlocks( false );
			}
		}
	}

	void HideUnusedHud()
	{
		// Some HUD widgets are hidden by deactivating their parent or grandparent, which hides
		// their siblings too.
		Stage.Current.PlayTimer.IsEnabled = false;
		Stage.Current.PlayTimer.Pause( true );

		Hud.Instance.stageTimer.gameObject.SetActive( false );
		Hud.Instance.scoreLabel.transform.parent.gameObject.SetActive( false );
		Hud.Instance.coinsLabel.transform.parent.parent.gameObject.SetActive( false );
		Hud.Instance.currentBlockCount.transform.parent.gameObject.SetActive( false );

		Hud.Instance.ComboFeedbackShared.graphicNumItemA.transform.parent.gameObject.SetActive( false );
		Hud.Instance.iconAllClear.gameObject.SetActive( false );
		Hud.Instance.iconTreasureBox.gameObject.SetActive( false );
		Hud.Instance.starstickGroup.gameObject.SetActive( false );

		Stage.Current.SkillBar.Skill.SetSkillLock(true, Skill.SkillLockSource.Tutorial);
		Stage.Current.Logic.DisableAutoSkillCharge = true;

		Sprite heartSprite = Resources.Load<Sprite>( "Characters/CBS_CHAR_FOOD_HERO_053/Images/Face_1" );
		Hud.Instance.myBlockGroup.main.sprite = heartSprite;
		Hud.Instance.myBlockGroup.main.renderer.enabled = false;
		Hud.Instance.myBlockGroup.subAnchor.gameObject.SetActive( false );

		Hud.Instance.myBlockGroup.chargedVfx.gameObject.SetActive( false );
		Hud.Instance.myBlockGroup.lunchboxBack.transform.parent.gameObject.SetActive( false );

		// Cached for TickPlay, which releases its Rank4Vfx whenever one appears.
		charIcon = Hud.Instance.myBlockGroup.main.GetComponent<UICharacterIcon>();

		Hud.Instance.btnSettings.SetActive( false );
		Hud.Instance.feverBar.chargeLine.SetActive( false );
	}

	void SetupGimmeWinBtn()
	{
		// Rebinds only the first HUD button named debug_end to ForceEndGame, dropping its earlier
		// handlers.
		UIButton[] buttons = Hud.Instance.GetComponentsInChildren<UIButton>();

		foreach( var button in buttons )
		{
			if( button.gameObject.name == "debug_end" )
			{
				button.ClearEventHandler();
				button.AddUniqueEventHandler( ForceEndGame );
				break;
			}
		}
	}




	// 씬 전환후 호출되는 함수. 씬 전환에 필요한 디바이스 상태변경(로테이션 등)을 처리하면 된다.
	public override void OnFocus()
	{
		base.OnFocus();
		GuiManager.Instance.RefreshCache();
	}


	public override void Update(float dt)
	{
		switch( Stage.Current.State )
		{
		case StageState.Play :				TickPlay(dt);				break;
		case StageState.SpawnEnemyWave :	TickSpawnEnemyWave(dt);		break;
		case StageState.WaitEnemyInPlace :	TickWaitEnemyInPlace(dt);	break;
		case StageState.LastHitEnemyDeath :	TickLastHitEnemyDeath(dt);	break;
		case StageState.WaitForStageFinished:	TickWaitForStageFinished(dt);	break;
		}

		if( tutController != null )
		{
			tutController.OnUpdate( dt );
		}

		Stage.ActivatePendingStage();
	}
	
	// 다른 씬으로 전환되기 전 까지만 호출된다. 다른 씬 혹은 팝업으로 교체될때 호출된다.
	public override void OnLoseFocus()
	{
		base.OnLoseFocus();
	}
	
	/// 씬이 완전히 Destroy 되기 직전 호출된다.
	public override void OnDestroy()
	{
		base.OnDestroy();

		Hud.Instance.Shutdown();

		BoardHintHelper.Destroy();
		Stage.Current.Shutdown();
	}
	
	/// <summary>
	/// 앱이 공유하기 결과에 따른 처리가 완료되고, 앱이 다시 동작하기 직전에 호출된다. 앱이 정상적으로 다시 Focus를 얻으면 OnFocus가 다시 호출된다.
	/// </summary>
	/// <param name='param'>
	/// 공유하기 결과 관련된 parameter
	/// </param>
	/// <param name='cancelReboot'>
	/// 공유하기에 의한 앱 상태전환시 앱의 재시작 여부. 항상 true로 설정한다.
	/// </param>
	public override void OnApplicationDidBecomeActive( string param, out bool cancelReboot )
	{
		cancelReboot = true;
	}


	void TickPlay(float dt)
	{
		Stage stage = Stage.Current;

		if( isPlayStarted == false )
		{
			stage.Logic.OnStartPlay();
			isPlayStarted = true;
		}

		stage.Tick(dt);
		// Fever is disabled if it became active, and it is reset on every Play tick.
		if( stage.FeverTime.IsActive )
			stage.Logic.DisableFeverTime();
		stage.FeverTime.Reset();
		Hud.Instance.Tick(dt);

		if( charIcon.Rank4Vfx != null )
		{
			charIcon.RelaseRank4Vfx();
		}
	}

	void TickSpawnEnemyWave(float dt)
	{
		Stage stage = Stage.Current;

        stage.Tick(dt);
        Hud.Instance.Tick(dt);

        // 보드가 움직임이 멈출때까지 기다립니다
        bool waitSpawnMonster = !stage.Board.IsIdle || stage.HasPendingElements() || !stage.HeroesAllIdle();
        if (waitSpawnMonster) return;
        
        waveSequencer.Tick(dt);

        stage.State = StageState.WaitEnemyInPlace;
	}

	void TickWaitEnemyInPlace(float dt)
	{
		Stage stage = Stage.Current;
		
		waveSequencer.Tick(dt);

		if( idleTimer > 0f )
		{
			idleTimer -= dt;
			return;
		}

		if (waveSequencer.IsDone == false)
		{
			return;
		}

		SetMonsterToMaxHealth();

		CreateTutorialController();

		// Play begins only after the monsters are reset and the tutorial controller exists.
		stage.Logic.IsBlockMatchingEnabled = true;
		stage.State = StageState.Play;
	}

	void TickLastHitEnemyDeath(float dt)
	{
		// Success 화면을 보여줄 준비를 합니다
		idleTimer = 2f;
		Stage.Current.State = StageState.WaitForStageFinished;
	}

	public void TickWaitForStageFinished(float dt)
	{
		Stage stage = Stage.Current;
		
		// Stage.Current.Tick may switch the current stage; the reference taken before it detects
		// that.
		Stage.Current.Tick(dt);
		
		if (stage != Stage.Current)
		{
			// 이 틱에서 스테이지를 이전합니다. 이후 코드는 실행하지 마세요.
			return;
		}
		
		Hud.Instance.Tick(dt);
		
		// Decremented before the idle check, so the two seconds also run while the board is busy.
		idleTimer -= dt;
		if (stage.Board.IsIdle == false)
		{
			return;
		}
		
		stage.CleanupElements(true);

		// 아직 다음 요소가 남아 있으면 계속 실행하세요
		if (stage.HasPendingElements())
			return;
		
		// Idle board, no pending elements, an expired timer and idle heroes must all hold in the
		// same tick.
		if( idleTimer > 0f || stage.HeroesAllIdle() == false )
		{
			return;
		}

		// A stage entered from another stage returns to it; otherwise the tutorial ends in the
		// Main scene.
		if( stage.FromStage != null )
		{
			StageTransitionElement.Instance.ReturnToMainStage();
		}
		else
		{
			PushResultGameState();
		}
	}
	
	public void ForceEndGame( UIButton src )
	{
		PushResultGameState();
	}

	private void PushResultGameState()
	{
		// Result has no case in Update, so stage ticking stops while the Main scene loads.
		Stage.Current.State = StageState.Result;

		Stage.Current.Board.EnableCharge = false;
		InputManager.Instance.Touches.Clear();
		InputManager.Instance.Enabled = true;

		AudioUtils.ChangePlaylist( "bgm.of.full.course.main" );

		// 튜토리얼 씬에서 Main씬으로 전환되었다는 것은 튜토리얼 과정을 완료한 것임.
		PlayerPreference.Set( PlayerPreference.ePreferences.playedTutorial, string.Empty);

		GameStateManager.Instance.LoadSceneTransition( "Main", new WorldGameState(), true );
	}
}

}
