/*
 * A transitional state that sits above its target state on the manager's stack. On focus it loads
 * the "Loader" scene and shuts down the UI camera. Its Update waits two calls, unloads unused
 * assets and forces a GC, then, inside a fade-in, starts loading the target scene additively. When
 * loading finishes it preloads the target and fades to black; it optionally fetches the player,
 * destroys the loader object and, in a final fade-in, pops itself so that the manager focuses the
 * target.
 */
using UnityEngine;

using TelreVo;

public
class
LoadGameState
	: GameState
{
	string nextScene;
	GameState nextState;
	AsyncOperation async;

	AsyncOperation unloadAssetsAsync;
	bool getPlayer;

	/// <summary>
	/// Counts the first Update calls so that asset unloading starts only on the second call after
	/// OnFocus.
	/// </summary>
	int updateDelayCount;

	public
	LoadGameState(
		string nextScene,
		GameState nextState,
		bool getPlayer
	)
	{
		this.nextScene = nextScene;
		this.nextState = nextState;
		this.async = null;
		this.unloadAssetsAsync = null;
		this.getPlayer = getPlayer;
		this.updateDelayCount = 0;
	}
	
	public
	override
	void
	OnFocus()
	{
		ResourcesManager.UnloadAssetBundles();
		
		Application.LoadLevel( "Loader" );

		updateDelayCount = 0;
		FluidUICamera.Shutdown();

		Screen.orientation = ScreenOrientation.AutoRotation;
	}

	public
	override
	void
	Update(
		float deltaT
	)
	{
		// First call: the counter becomes 1 and the method returns. Second call: the counter
		// becomes 2, UnloadUnusedAssets starts, and the method returns. From the third call on,
		// the code below runs.
		if ( updateDelayCount < 2 )
		{
			updateDelayCount++;
			if ( updateDelayCount >= 2 )
			{
				unloadAssetsAsync = Resources.UnloadUnusedAssets();
				
			}
			return;
		}

		// async is set only in the fade callback below, so this branch cannot run before the
		// unload has completed and the fade-in has finished.
		if ( async != null && async.isDone )
		{
			nextState.Preload();
			nextState.OnPreloaded();
			async = null;

			// Cleared before the fade so that the next Update does not preload again.
			GameStateManager.Instance.fader.FadeToBlack( OnLoadComplete );
		} else
		{
			if ( unloadAssetsAsync != null && unloadAssetsAsync.isDone )
			{
				unloadAssetsAsync = null;

				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();

				GameStateManager.Instance.fader.FadeIn( () => {
					async = Application.LoadLevelAdditiveAsync(nextScene);
				} );
			}
		}
	}

	private
	void
	OnLoadComplete()
	{
		// The player is fetched only when getPlayer was requested and the connection is not
		// offline.
		if( Connection.Instance.Status == Connection.eStage.offline
			|| ( getPlayer == false )
		)
		{
			TransferScene();
		}
		else
		{
			Connection.Instance.GetPlayer( OnGetPlayerComplete );
		}
	}

	private
	void
	OnGetPlayerComplete( TelreVo.Game.ServiceModel.Dtos.GetPlayerResponseDto dto, long latencyTicks )
	{
		//
		// intialize the player
		//

		if ( dto.Status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success ) {
			Player.Instance.InitializeFromServerLocal( dto );
		}

		// The scene transfers even when fetching the player fails; only a Success response updates
		// the player.
		TransferScene();
	}
	
	private
	void
	TransferScene()
	{
		// destroy the loader object
		
		GameObject loader_go = GameObject.FindWithTag("Loader");
		Object.DestroyObject(loader_go);

		// transfer music
		
		bool transferMusic = false;
		
		// Only "NormalStage" passes true to FadeIn as the music-transfer flag.
		switch( nextScene ){
			
			case "NormalStage":
				transferMusic = true;
			break;
		};
		
		GameStateManager.Instance.fader.FadeIn( () => {
			//
			// Now remove the loading state from the stack
			//
			GameStateManager.Instance.Pop();
		} , transferMusic );
	}
	
	public
	override
	void
	OnDestroy()
	{
		// This stops every coroutine running on the manager object, not only ones started by this
		// state.
		GameStateManager.Instance.StopAllCoroutines();
	}

	public
	string GetNextSceneName()
	{
		return nextScene;
	}
};
