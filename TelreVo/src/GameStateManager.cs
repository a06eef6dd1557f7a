/*
 * Keeps a stack of GameState objects and drives the one on top from Unity's Update and
 * FixedUpdate. Update compares the cached current state with the stack top; when they differ it
 * calls OnLoseFocus on the old one and OnFocus on the new one, then ticks it. The scene-load
 * methods fade the screen and, inside the fade callback, pop the top state, push the target state
 * and push a loading or login state above it, so the loader runs first and the target gains focus
 * once the loader pops itself. The error methods empty the stack, rebuild it as a base state plus
 * an ErrorGameState and set errorState, after which Push and the load methods return without
 * acting. Reboot only sets a flag; the next Update tears everything down and loads the bootstrap
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo;
using TelreVo.Extensions;
using TelreVo.Net;

public
class
GameStateManager
	: MonoBehaviour

{
	/// <summary>
	/// OnApplicationPause forwards pause and resume to the current state only while this is true.
	/// </summary>
	public bool debugPause = false;

	private bool isShowingExitPopup = false;
	public Fader fader;
	/// <summary>
	/// The bottom entry is the plain GameState pushed in Awake, and Pop never removes the last
	/// entry, so Peek in Update has something to read. SetErrorGameState and ExecuteReboot empty it
	/// completely; SetErrorGameState rebuilds it at once.
	/// </summary>
	private Stack<GameState> stateStack;
	/// <summary>
	/// The state that last received OnFocus. It can lag behind the stack top until the next Update
	/// swaps focus.
	/// </summary>
	public GameState current;

	/// <summary>
	/// The first instance to wake becomes the shared one. A later instance still sets up its own
	/// stack, but Instance keeps pointing at the first.
	/// </summary>
	private static GameStateManager sInstance = null;
	public static GameStateManager Instance { get { return sInstance; } }

	public AsyncOperation async {get; set;}

	/// <summary>
	/// Set by SetErrorGameState. It blocks Push, every load method and any further error or
	/// offline-retry state, and only Awake resets it.
	/// </summary>
	private bool errorState;

	void
	Awake()
	{
		if( sInstance == null )
		{
			sInstance = this;
		}

		errorState = false;

		// Seeding the stack with a base state means current is non-null and Peek succeeds from the
		// first frame.
		stateStack = new Stack<GameState>();
		current = new GameState();
		stateStack.Push( current );
	}

	void
	OnApplicationPause( bool pause )
	{
		// Pause and resume are ignored unless debugPause is enabled.
		if( debugPause == false )
		{
			return;
		}

		if ( pause )
		{
			OnApplicationWillResignActive(string.Empty);
		}
		else
		{
			OnApplicationDidBecomeActive(string.Empty);
		}
	}

	private
	void
	OnApplicationFocus( bool didFocus )
	{
		// The keep-alive client is reset on every focus change, whether focus is gained or lost.
		KeepAliveClient.Reset();
		
		// When auto-rotation is not set natively, the screen is locked to the device's current
		// landscape side. Any other reading, such as face up or portrait upside down, locks it to
		// portrait.
		if( AndroidNative.didSetAutoRotation() == false )
		{
			switch( Input.deviceOrientation )
			{
				case DeviceOrientation.LandscapeLeft:
				{
					Screen.orientation = ScreenOrientation.LandscapeLeft;
					break;
				}
				case DeviceOrientation.LandscapeRight:
				{
					Screen.orientation = ScreenOrientation.LandscapeRight;
					break;
				}
				default:
				{
					Screen.orientation = ScreenOrientation.Portrait;
					break;
				}
			}
		}
		else
		{
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		// Forwards to the shared instance's current state rather than this object's.
		if ( Instance != null
			&& Instance.current != null )
		{
			Instance.current.OnApplicationFocus(didFocus);
		}
	}

	public void OnApplicationDidBecomeActive(string param)
	{
		KeepAliveClient.Reset();
		
		// A launch URL saved in PlayerPrefs is handled once. Only the chubi scheme is parsed; of
		// its query keys, r is the referral code and c the category.
		if ( PlayerPrefs.HasKey("DR_Launch_Url") )
		{
			var appUrl = PlayerPrefs.GetString( "DR_Launch_Url" );
			if( appUrl.StartsWith( "chubi://" ) )
			{
				var url = new Uri( appUrl );
				var referralCode = DrUtils.GetUrlEncodedKey( url.Query, "r" );
				var category = DrUtils.GetUrlEncodedKey( url.Query, "c" );
				// A referral is reported only for category "line" with a non-empty code. Both
				// callbacks are null, so the result is not handled.
				if ( category == "line" && !string.IsNullOrEmpty(referralCode) )
				{
					Connection.Instance.Server.ReferredByLine(referralCode, null, null);
				}
			}
			// The key is deleted even when the scheme doesn't match, so the same URL is not
			// processed again on the next activation.
			PlayerPrefs.DeleteKey( "DR_Launch_Url" );
		}

		if ( current != null )
		{
			// The state may set cancelReboot, but this method ignores it.
			bool cancelReboot;
			current.OnApplicationDidBecomeActive(param, out cancelReboot);
		}
	}

	public void OnApplicationWillResignActive(string param)
	{
		if ( Instance != null
			&& Instance.current != null )
		{
			Instance.current.OnApplicationWillResignActive(param);
		}
	}

	/// <summary>
	/// Closes the wait panel in every case. Player data and the world HUD are refreshed only when
	/// the response status is Success.
	/// </summary>
	private void OnGetPlayerComplete( TelreVo.Game.ServiceModel.Dtos.GetPlayerResponseDto dto, long latencyTicks )
	{
		GuiManager.Instance.CloseUIPanel( eGUI_Id.GUI_WAIT, eGUI_Control.GUI_NORMAL, true );

		if ( dto.Status == OperationStatus.Success ) {
			Player.Instance.InitializeFromServerLocal( dto );

			WorldHud.Refresh();
		}
	}

	void
	Update()
	{
		// A pending reboot runs before anything else and ends the frame, so no state is ticked
		// during teardown.
		if( rebootActivated )
		{
			ExecuteReboot();
			return;
		}

		// Focus switches on reference inequality. If Pop removed the old current, it has already
		// had OnDestroy and still receives OnLoseFocus here, because current still points at it.
		if( current != stateStack.Peek() )
		{
			current.OnLoseFocus();
			current = stateStack.Peek();
			current.OnFocus();
		}

		// Time.deltaTime is passed in seconds.
		current.Update( Time.deltaTime );

		if ( Input.GetKeyDown(KeyCode.Escape) )
		{
			if ( isShowingExitPopup == false )
			{
				isShowingExitPopup = true;
			}
		}
	}

	void
	FixedUpdate()
	{
		// Ticks current, not the stack top, so for up to one frame after a push the previous state
		// still gets the physics step.
		current.FixedUpdate( Time.fixedDeltaTime );
	}

	public
	void
	Pop()
	{
		// The bottom entry is never popped. With only the base state on the stack, this does
		// nothing.
		if ( stateStack.Count > 1 )
		{
			stateStack.Pop().OnDestroy();

		}
	}

	public
	void
	Push( GameState newState )
	{
		// While an error screen is up, new states are dropped silently.
		if( errorState )
		{
			return;
		}

		stateStack.Push( newState );
	}

	public
	bool
	IsCurrentState(
		GameState check_state )
	{
		// Compares against the stack top, which can differ from current until the next Update.
		return( check_state == stateStack.Peek() );
	}

	public
	GameState
	GetStateInStack(
		Type type
	)
	{
		// ToArray lists the top first, so walking from the end finds the match closest to the
		// bottom. The type must match exactly; subclasses are not matched.
		var states = stateStack.ToArray();
		for( int i = states.Length - 1 ; i >= 0 ; i-- )
		{
			var state = states[i];
			if( state.GetType() == type )
			{
				return state;
			}
		}
		return null;
	}

	public void LoadStage(string sceneName, GameState nextState)
	{
		if( errorState )
		{
			return;
		}

		// The stack is changed only when the fade callback runs. For example, [Base, Menu] becomes
		// [Base, Next, LoadGameState]; the next Update focuses the loader, and Next gains focus
		// once the loader pops itself.
		fader.FadeToBlack( () => {
			Pop();
			stateStack.Push( nextState );
			// push scene transition to top of updater.
			stateStack.Push( new LoadGameState( sceneName, nextState, false ) );
		} );
	}

	/// <summary>
	/// Same sequence as the black fade, but fading to the given colour, optionally without
	/// animation.
	/// </summary>
	public void LoadStage(string sceneName, GameState nextState, Color fadeTo, bool instant = false)
	{
		if( errorState )
		{
			return;
		}
		fader.FadeToColor( () => {
			Pop();
			stateStack.Push( nextState );
			// push scene transition to top of updater.
			stateStack.Push( new LoadGameState( sceneName, nextState, false ) );
		}, fadeTo, instant );
	}

	public void LoadStageMultiplayerSelection(string sceneName, GameState nextState, Color fadeTo, bool instant = false, Action completeCallback = null)
	{
		if( errorState )
		{
			return;
		}
		fader.FadeToColor( () => {
			Pop();
			stateStack.Push( nextState );
			// push scene transition to top of updater.
			stateStack.Push( new LoadGameState( sceneName, nextState, false ) );
		
			// The callback runs inside the fade callback, after both pushes, so the stack is
			// already rearranged.
			if( completeCallback != null ) {
				completeCallback();
			}
		}, fadeTo, instant );
	}


	public
	void
	LoadStageGetPlayer(
		string sceneName,
		GameState nextState
	)
	{
		// Same as LoadStage, except the loader is created with getPlayer true, so it fetches the
		// player after the scene loads unless the connection is offline.
		if( errorState )
		{
			return;
		}

		//
		// This method pushes a LoadGameState that fetches the player
		// into our player singleton state once the scene is loaded
		//

		fader.FadeToBlack( () => {
			Pop();
			stateStack.Push( nextState );
			// push scene transition to top of updater.
			stateStack.Push( new LoadGameState( sceneName, nextState, true ) );
		} );
	}

	public
	void
	LoadStageTutorial(
		bool loadData = false
	)
	{
		var sceneName = "NormalStage";
		// Both states are built before the error check, so they are created and then discarded
		// while errorState is set.
		GameState nextState = new TutorialStageGameState();
		
		if( errorState )
		{
			return;
		}
		
		GameState gameState = null;
		// With loadData, a LoginGameState with two true flags goes on top. Otherwise a plain
		// LoadGameState goes on top, without a player fetch.
		if ( loadData ) {
			gameState = new LoginGameState( sceneName, nextState, true, true );
		} else {
			gameState = new LoadGameState( sceneName, nextState, false );
		}

		fader.FadeToBlack( () => {
			Pop();
			stateStack.Push( nextState );
			// push scene transition to top of updater.
			stateStack.Push( gameState );
		} );
	}

	public
	void
	LoadSceneTransition(
		string sceneName,
		GameState nextState,
		bool splash = false
	)
	{
		if( errorState )
		{
			return;
		}

		// Same pop-and-push sequence, with a LoginGameState above the target; its splash flag
		// comes from the caller.
		fader.FadeToBlack( () => {
			Pop();

			stateStack.Push( nextState );
			stateStack.Push(
				new LoginGameState(
					sceneName,
					nextState,
					splash,
					false
					) );
		} );
	}

	public
	void
	DebugDump(
		 string prefix = ""
	)
	{
		// States are enumerated from the top. The index test adds " -> " after every type except
		// the last; with three states, separators follow the first and the second.
		string str = "[GameStateManager] " + prefix + " Stack Top = ";
		int index = 0;
		foreach (GameState state in stateStack)
		{
			index++;
			str += state.GetType();
			if ( index <= stateStack.Count - 1 )
			{
				str += " -> ";
			}
		}
	}

	public
	void
	Flush()
	{
		// Unlike Pop, this removes states without calling OnDestroy, and it leaves only the bottom
		// entry. current is not updated here; the next Update swaps focus.
		while( stateStack.Count > 1 )
		{
			stateStack.Pop();
		}
	}

	/// <summary>
	/// Read once per frame in Update, so a reboot requested from inside a state's Update runs on
	/// the following frame.
	/// </summary>
	bool rebootActivated = false;

	public
	void
	Reboot()
	{
		rebootActivated = true;
	}

	public
	void
	SetConnectionErrorGameState()
	{
		// Title and message are localized, but the button label is a literal "OK".
		var title		= GameData.Instance.Localization.Get( eLocalizationId.Notice_Offline );
		var message		= GameData.Instance.Localization.Get( eLocalizationId.Warning_ClientOfflineOrOverloaded );
		var buttonlabel	= "OK";
		
		SetErrorGameState(
			title:			title,
			msg:			message,
			buttonlabel:	buttonlabel);
	}
	
	public
	void
	SetMultipleDeviceErrorGameState()
	{
		var title		= GameData.Instance.Localization.Get( eLocalizationId.Notice_Offline );
		var message		= GameData.Instance.Localization.Get( eLocalizationId.General_MultipleLogin );
		var buttonlabel	= "OK";

		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
	}

	public
	void
	SetServerVersionOutdatedGameState()
	{
		var title		= GameData.Instance.Localization.Get( eLocalizationId.VerionOutdatedMessage );
		var message		= GameData.Instance.Localization.Get( eLocalizationId.ServerVersionIsOutDated );
		var buttonlabel	= GameData.Instance.Localization.Get( eLocalizationId.Button_UpdateNow );

		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
	}

	public
	void
	SetUpdateRequiredGameState()
	{
		var title = GameData.Instance.Localization.Get( eLocalizationId.ResourcesVersionIsOutDated );
		var message = GameData.Instance.Localization.Get( eLocalizationId.ResourcesNeedUpdate );
		var buttonlabel = GameData.Instance.Localization.Get( eLocalizationId.LABEL_OK );

		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
	}
	
	public
	void
	SetGameDataRequiredGameState()
	{
		var title		= GameData.Instance.Localization.Get( eLocalizationId.ResourcesVersionIsOutDated );
		var message		= GameData.Instance.Localization.Get( eLocalizationId.ResourcesNeedUpdate );
		var buttonlabel	= GameData.Instance.Localization.Get( eLocalizationId.Button_UpdateNow );

		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
	}
	
	public
	static
	bool
	IsMaintenanceActive(
		TelreVo.Game.ServiceModel.Dtos.MaintenanceMessageDto dto
		)
	{
		// A null message means no maintenance.
		if( dto == null )
		{
			return false;
		}
		
		// Both ISO 8601 bounds are converted to local time and compared with local now, inclusive
		// at both ends.
		var maintenanceStartTime = TelreVo.Extensions.DateTimeExtension.FromIso8601String( dto.StartDate ).ToLocalTime();
		var maintenanceEndTime = TelreVo.Extensions.DateTimeExtension.FromIso8601String( dto.EndDate ).ToLocalTime();
		var today = System.DateTime.Now;

		var isMaintenanceActive = ( maintenanceStartTime <= today && maintenanceEndTime >= today );
		return isMaintenanceActive;
	}
	
	public
	bool
	SetMaintenanceGameState(
		MaintenanceMessageDto dto
		)
	{
		// Returns false without touching the stack when the window is not active, so callers can
		// continue their normal flow.
		if( IsMaintenanceActive( dto ) == false )
		{
			return false;
		}
		
		TelreVo.Localization localization = GameData.Instance.Localization;
		
		var maintenanceStartTime = TelreVo.Extensions.DateTimeExtension.FromIso8601String( dto.StartDate ).ToLocalTime();
		var maintenanceEndTime = TelreVo.Extensions.DateTimeExtension.FromIso8601String( dto.EndDate ).ToLocalTime();
		
		var title = localization.Get( eLocalizationId.VerionOutdatedMessage );
		var message = localization.Get( eLocalizationId.MaintenanceWarningMessage );
		// The localized template receives the start time as {0} and the end time as {1}, each in
		// the "g" (general short) date-time format; two blank lines follow.
		message = string.Format( message, maintenanceStartTime.ToString( "g" ), maintenanceEndTime.ToString( "g" ) );
		message += Environment.NewLine + Environment.NewLine;
		
		var language = localization.Language.ToString();
		// The server text is keyed by the current language's name. If that key is missing, only
		// the localized notice is shown.
		if( dto.Message.ContainsKey( language ) )
		{
			message += dto.Message[language];
		}
		var buttonlabel = GameData.Instance.Localization.Get( eLocalizationId.Button_UpdateNow );

		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
		
		return true;
	}

	public
	void
	SetErrorGameState(
		string title,
		string msg,
		string buttonlabel )
	{
		// The keep-alive timer is disabled before the errorState check, so it happens even when an
		// error screen is already up.
		if ( Connection.Instance != null &&
		     Connection.Instance.Server != null )
		{
			Connection.Instance.Server.EnableKeepAliveTimer( false, TimeSpan.FromSeconds( 4d ) );
		}
		
		if( errorState )
		{
			return;
		}

		// Every state, the base one included, gets OnDestroy before the stack is rebuilt.
		while( stateStack.Count > 0 ){
			stateStack.Pop().OnDestroy();
		}
		
		// need to initialize the state stack again
		stateStack.Push( new GameState() );
		// The error state is pushed through Push before errorState is set. Setting the flag first
		// would make Push drop it.
		Push( new ErrorGameState( title, msg, buttonlabel ) );
		errorState = true;
	}
	
	public
	void
	SetOfflineRetryGameState( Request request = null, ErrorResponse error = null )
	{
		if ( Connection.Instance != null &&
		     Connection.Instance.Server != null )
		{
			Connection.Instance.Server.EnableKeepAliveTimer( false, TimeSpan.FromSeconds( 4d ) );
		}		
		
		if( errorState )
		{
			return;
		}
		
		// Only one offline-retry state is stacked. A repeat call while one is already on top does
		// nothing.
		var state = stateStack.Peek();
		
		if ( state is OfflineRetryGameState == false ) {
			Push( new OfflineRetryGameState{ failedRequest = request, errorResponse = error } );
		}
	}

	public
	void
	SetRetryGameState(
	)
	{
		var title		= GameData.Instance.Localization.Get( eLocalizationId.Notice_Offline );
		var message		= GameData.Instance.Localization.Get( eLocalizationId.General_PleaseTryAgain );
		var buttonlabel	= "OK";
		
		SetErrorGameState(
			title: title,
			msg: message,
			buttonlabel: buttonlabel);
	}

	void ExecuteReboot()
	{
		// Cleared first so that the teardown runs only once per request.
		rebootActivated = false;

		AudioUtils.AppIsShuttingDown(true);

		// States are destroyed before resources are released. Then the tagged persistent and debug
		// objects are destroyed, and the bootstrap scene is loaded.
		while(stateStack.Count > 0)
		{
			stateStack.Pop().OnDestroy();
		}

		ResourcesManager.Instance.ReleaseAll();

		//
		// Destroy the persistent game object
		//
		var persistent = GameObject.FindGameObjectWithTag("Persistent");
		if ( persistent != null )
		{
			// The second argument also allows asset objects to be destroyed.
			DestroyImmediate( persistent, true );
		}

		var debugObj = GameObject.FindGameObjectWithTag("Debug");
		if ( debugObj != null )
		{
			DestroyImmediate( debugObj );
		}

		Application.LoadLevel("MicroBootstrap");
	}
}
