/*
 * Runs a stage's intro as a small state machine. The constructor hides stage elements, creates the
 * ready/go sound timers when the rules ask for that intro, and opens a transition panel. Tick
 * handles the goal dialog and its wait, and the ready-text phase; a coin coroutine on the HUD and
 * the dialog callbacks advance the other states. Every path reaches AnimateToExit, which either
 * starts the ready text or ends the intro directly. Setting IsDone also toggles whether stage
 * elements are hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using Random = System.Random;

namespace TelreVo
{
	public
		class
		IntroSequencer
	{
		private
			enum
			State
		{
			EnemySpawn,
			WaitForDialog,
			DropCoin,
			Ready,
			MoveBoard,
			AddPreStageBoosts,
			Done
		}

		/// <summary>
		/// Starts at EnemySpawn. DropCoin and Done are not ticked; the coroutine and AnimateToExit
		/// move the sequence out of them.
		/// </summary>
		State state;

		// Text
		Timer readySfxTimer;
		/// <summary>
		/// These timers are created only when the rules request the ready/go intro. TickText is
		/// reached only through BeginReadyText, which checks the same rule.
		/// </summary>
		Timer goSfxTimer;
		Timer wrapperTearSfxTimer;
		
		// Board
		List<int>[] boardSlotIndices;
		Slot[] boardSlots;
		Block[] boardBlocks;
		Timer boardTimer;
		bool boardIsIdle;
		
		UIStageGoal stageGoal;

		private bool isDone;

		/// <summary>
		/// The setter also updates stage visibility: false hides the stage elements, true shows
		/// them.
		/// </summary>
		public bool IsDone
		{
			get { return isDone; }
			private set
			{
				isDone = value;
				Stage.Current.HideAllStageElements( !isDone );
			}
		}

		public IntroSequencer()
		{
			state = State.EnemySpawn;
			IsDone = false;

			var stage = Stage.Current;
			if( stage.Rules.ShowReadyGoIntro() )
			{
				//
				// setup timers
				//
				readySfxTimer = new Timer();
				readySfxTimer.Set( 0.3f );

				goSfxTimer = new Timer();
				goSfxTimer.Set( 1.3f );
				
				wrapperTearSfxTimer = new Timer();
				wrapperTearSfxTimer.Set( 1.0f );
			}
			else
			{
				// Without the ready/go intro, the blocks anchor is hidden. Race stages also hide
				// the active slot backgrounds and the board outline.
				Hud.Instance.GetBlocksAnchor().SetActive( false );
				if( stage.Resource.Type == eStageTypeId.STY_RACE )
				{
					stage.Board.ShowActiveSlotsBg( false );
					Hud.Instance.boardOutline.Enable( false );
				}
			}

			stage.HideAllStageElements( true );
			
			// 화면 전환 연출.
			GuiManager.Instance.OpenUIPanel(
				eGUI_Id.GUI_EMPTY
				, eGUI_Control.GUI_NORMAL
				, p => {
					// Once the empty panel gains focus, queued panels are fetched by force.
					if( p != null ) {
						p.evOnFocus += delegate {
							GuiManager.Instance.ForceFetchQueuedPanel( true );
						};
					}
				}
				, "TransitionCircle"
				, t => {
					var scale = (UITransitionScale)t;
					// The first transition is nearly instant (0.01 s); after it has transitioned
					// in, later transitions on this panel take 0.25 s.
					scale.useLastUIPosOnCreate = false;

					scale.transitionDuration = 0.01f;
					scale.evOnTransitionIn = delegate() {
						scale.transitionDuration = 0.25f;
					};
				}
			);
		}

		public
		void
		Tick( float dt )
		{
			TickSimple( dt );
		}

		private
		void
		TickSimple( float dt )
		{
			// The first two states and the ready text are ticked; the others are advanced by the
			// coroutine or callbacks.
			switch( state )
			{
				case State.EnemySpawn:
				{
					TickOpenDialog();
				}
				break;
					
				case State.WaitForDialog:
				{
					TickPopulateLineup();
				}
				break;
					
				case State.Ready:
				{
					// TickText always returns true, so the intro is marked done on the first tick
					// in Ready.
					IsDone = TickText( dt );
				}
				break;
			}
		}
		
		public
		void
		TickOpenDialog()
		{
			// 몬스터 웨이브의 정체는 이 다이얼로그임.
			if( Stage.Current.MonsterWaves == null )
			{
				// With no monster waves, the coin check runs at once and the empty transition
				// panel is closed, so the state leaves EnemySpawn in this same call.
				CheckIfGetCoin();
				GuiManager.Instance.CloseUIPanel(
					eGUI_Id.GUI_EMPTY
					, eGUI_Control.GUI_NORMAL
					, true
				);
			}
			else
			{
				Hud.Instance.darkField.gameObject.SetActive( true );
				GuiManager.Instance.OpenUIPanelQueued(
					eGUI_Id.GUI_STAGE_GOAL
					, eGUI_Control.GUI_PURGE_PREVIOUS
					, panel => {
						// Kept so that TickPopulateLineup can poll whether the goal panel has
						// finished.
						stageGoal = panel as UIStageGoal;
						stageGoal.waveData = Stage.Current.MonsterWaves;
						stageGoal.evOnFocus += delegate {
							GuiManager.Instance.ForceFetchQueuedPanel( false );
						};
					}
				);
				
				// The state change keeps the goal panel from being queued again on the next tick.
				state = State.WaitForDialog;
			}
		}
		
		public
		void
		TickPopulateLineup()
		{
			if( ( (object)stageGoal != null ) // the goal panel may be closed and gone once the secret shop it handed over to is closed
				&& stageGoal.IsDone
			)
			{
				// CheckIfGetCoin moves the state to DropCoin, Ready or Done, so this runs once.
				CheckIfGetCoin();
			}
		}
		
		public
		void
		OnDialogClose( UIButton src )
		{
			// Unsubscribing stops a second click from running the coin check again.
			src.evClick -= OnDialogClose;
			
			CheckIfGetCoin();
		}

		private
		void
		CheckIfGetCoin()
		{
			var block = Friends.SelectedFriendBlock;
			// Bonus coins are shown when the selected friend has closeness 3 in both directions,
			// or when the current elixir's coin ratio is positive. Otherwise the intro moves
			// straight on to its exit.
			if( block != null
				&& block.Dto.MyCloseness == 3
				&& block.Dto.TheirCloseness == 3
			)
			{
				Hud.Instance.StartCoroutine( ShowGetCoin() );
			}
			else if( Player.Instance.UserState.CurrentElixir.CoinRatio > 0.0f )
			{
				Hud.Instance.StartCoroutine( ShowGetCoin() );
			}
			else
			{
				AnimateToExit();
			}
		}

		private
		IEnumerator ShowGetCoin()
		{
			// StartCoroutine runs this body synchronously up to the first yield, so the state is
			// DropCoin before the call returns.
			state = State.DropCoin;
			
			var block = Friends.SelectedFriendBlock;

			UIFlyingCoin.CoinPhysicsDurationMin = 0.8f;
			UIFlyingCoin.CoinPhysicsDurationMax = 1.2f;
			UIFlyingCoin.CoinTravelDuration = 1.2f;
			UIFlyingCoin.CoinPhysicsDelayMin = 0.0f;
			UIFlyingCoin.CoinPhysicsDelayMax = 1.0f;
			var totalAmount = 0;
			
			if( Player.Instance.UserState.CurrentElixir.CoinRatio > 0.0f )
			{
				// The ratio scales the maximum soda coin amount and the result is truncated to an
				// int; for example, a ratio of 0.25 gives a quarter of that maximum, rounded down.
				totalAmount += (int)( Player.Instance.UserState.CurrentElixir.CoinRatio * GameDefinitions.DEF_MAX_COIN_SODA );
				Hud.Instance.goldSoda.Play();
			}
			
			if( ( block != null )
				&& block.Dto.MyCloseness == 3
				&& block.Dto.TheirCloseness == 3
			)
			{
				// Facebook friends and rented friends use different reward constants.
				totalAmount += block.Dto.IsFacebookFriend ? (int)GameDefinitions.DEF_FRIEND_FB_CLOSENESS_REWARD_COIN_COUNT : (int)GameDefinitions.DEF_FRIEND_RENTED_CLOSENESS_REWARD_COIN_COUNT;
			}

			if( totalAmount > 0 )
			{
				Hud.Instance.textFlasher.Play( GameData.Instance.Localization.Get( eLocalizationId.Stage_Start_BonusCoin ) );
				Stage.Current.AddCoins( totalAmount, Hud.Instance.feverBar.chargeBGMax.position, 50 );
			}
			
			UIFlyingCoin.ResetCoinPhysics();
			// Waits a frame at a time until the stage has no pending elements and the soda
			// animation has stopped, then exits.
			while( Stage.Current.HasPendingElements() )
			{
				yield return new WaitForEndOfFrame();
			}
			
			while( Hud.Instance.goldSoda.isPlaying )
			{
				yield return new WaitForEndOfFrame();
			}

			AnimateToExit();
		}
		
		void
		AnimateToExit()
		{
			if ( Stage.Current.Rules.ShowReadyGoIntro() )
			{
				BeginReadyText();
			} else
			{
				// fake finish and go to intro done
				IsDone = true;
				// Set after IsDone, so the stage elements are already visible when the state
				// becomes Done.
				state = State.Done;
			}
		}
		
		
		void
		BeginIntroAnimation()
		{
		}
		
		void
		BeginReadyText()
		{
			Hud.Instance.darkField.gameObject.SetActive(false);
			AudioUtils.FireCustomEvent( "WrapperShake" );
			state = State.Ready;
		}
		
		bool TickText( float dt )
		{
			readySfxTimer.Update( dt );
			goSfxTimer.Update( dt );
			wrapperTearSfxTimer.Update( dt );

			// Each timer fires its sound once; disabling it after firing stops later ticks from
			// repeating the sound.
			if ( readySfxTimer.IsFinished && readySfxTimer.IsEnabled )
			{
				readySfxTimer.IsEnabled = false;
				AudioUtils.FireCustomEvent( "StageStart0" );
			}

			if ( goSfxTimer.IsFinished && goSfxTimer.IsEnabled )
			{
				goSfxTimer.IsEnabled = false;
				AudioUtils.FireCustomEvent( "StageStart1" );
			}
			
			if ( wrapperTearSfxTimer.IsFinished && wrapperTearSfxTimer.IsEnabled )
			{
				wrapperTearSfxTimer.IsEnabled = false;
				AudioUtils.FireCustomEvent( "WrapperTear" );
			}
			
			// Later Tick calls in Ready still advance the timers and fire any sounds not yet
			// played.
			return true;
		}
	}
}
