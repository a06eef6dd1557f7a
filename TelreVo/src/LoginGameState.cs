/*
 * Runs a loading screen as a fixed list of Loader steps, one at a time, each weighted so their
 * shares add up to 100 percent of the progress bar. Update drives only the current loader. When
 * its Progress reaches 1, Update shuts it down and starts a coroutine that frees unused assets and
 * garbage and then starts the next loader; beginLoad pauses Update during that hand-off. The
 * static instance lets loaders call back: the last step, SceneLoader, calls BeginInitNextScene
 * from its Shutdown, which preloads the next state, fades out, destroys the Loader object and pops
 * this state.
 */
using System.Collections;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Ionic.Zip;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using LoadTask = TelreVo.Loader;

public class LoginGameState : GameState
{
	private GameObject loaderGameObject;
	private GetPlayerResponseDto playerDto;
	private bool beginLoad;
	private bool useSplash;
    private LoadingProgressBar loadProgressBar = null;
    private GameState nextState;
    private LoadTask[] loaders;
    private int loaderIndex;
    private LoadTask loader;

    /// <summary>
    /// The tutorial runs five loaders weighted 15/15/40/15/15, with an offline player-state load
    /// and no asset bundles. The normal path runs six loaders weighted 5/60/5/20/5/5. Both lists
    /// sum to 100, the clamp used by UpdateProgressBar.
    /// </summary>
    public LoginGameState(string nextScene, GameState nextState, bool splash=false, bool isTutorial=false)
    {
        // Set first, because the static FadeIn and BeginInitNextScene do nothing while instance is
        // null.
        instance = this;
        useSplash = splash;
        loadProgressBar = null;
        this.nextState = nextState;
        this.loaderIndex = 0;

        if (isTutorial)
        {
            loaders = new LoadTask[]
                    {
                        new LanguageLoader(15f),
                        new ClientGameDataLoader(15f),
                        new ServerPlayerStateLoader(40f, true),
                        new AudioLoader(15f),
                        new SceneLoader(15f, nextScene)
                    };
        }
        else
        {
            loaders = new LoadTask[]
                    {
                        new LanguageLoader(5f),
                        new AssetBundlesLoader(60f),
                        new ClientGameDataLoader(5f),
                        new ServerPlayerStateLoader(20f),
                        new AudioLoader(5f),
                        new SceneLoader(5f, nextScene) 
                    };
        }
        
        // Only the first loader is initialized here; CleanUpAndStartNextLoader initializes each
        // later one when its turn comes.
        loader = loaders[0];
        loader.Initialize();

		beginLoad = true;

        if (!isTutorial)
        {
            this.InitializeServiceRequests();
        }

		GuiHelper.ShowSpinner(true);
	}

    private void InitializeServiceRequests()
    {
        // If the pump fails to start, the game switches to the error state with a Retry option
        // instead of throwing out of the constructor.
        try
        {
            Connection.Instance.BeginMessagePump();
        }
        catch (System.Exception e)
        {
            GameStateManager.Instance.SetErrorGameState("Connection Error", e.Message, "Retry");
        }
    }

	public override void OnFocus()
	{
		GameData.Instance.CheckPreferredLanguage();
	}

	private static LoginGameState instance;

	public static void FadeIn()
	{
		if (instance != null)
		{
			instance.FadeInScreen();
		}
	}

	public static void BeginInitNextScene()
	{
		if (instance != null)
		{
			instance.BeginInitGame();
		}
	}

	public override void Update(float deltaT)
	{
		// Nothing runs during a hand-off between loaders or after the last loader has finished.
		if (!beginLoad || loaderIndex >= loaders.Length)
		{
			return;
		}

		loader.Update();

        UpdateProgress();
		// A failed loader stays current and is never shut down, so loading does not move past it.
		if (loader.HasFailed)
		{
			return;
		}

		if (loader.Progress < 1)
		{
			return;
		}

        // beginLoad is cleared before the coroutine starts, so the following frames cannot shut
        // this loader down a second time.
        loader.Shutdown();
        beginLoad = false;
        JobManager.CreateAndStart(this.CleanUpAndStartNextLoader());
	}

    IEnumerator CleanUpAndStartNextLoader()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        AsyncOperation res = Resources.UnloadUnusedAssets();
        while (!res.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();

        // Past the last loader, beginLoad stays false, so Update returns at once from then on.
        loaderIndex++;
        if (loaderIndex >= loaders.Length)
        {
            yield break;
        }
        
        loader = loaders[loaderIndex];
        loader.Initialize();

        beginLoad = true;
    }

    private void UpdateProgress()
    {
        this.UpdateProgressBar();
        this.SetLoaderStatus();
    }

    private void UpdateProgressBar()
    {
        // The bar is looked up by name on each call until loadingPanel exists; its dot animation
        // starts once, on the call that finds it.
        if (loadProgressBar == null)
        {
            GameObject loadingPanel = GameObject.Find("loadingPanel");
            if (null != loadingPanel)
            {
                loadProgressBar = loadingPanel.GetComponent<LoadingProgressBar>();
                loadProgressBar.StartDotAnimation();                
            }
        }

        float progress = 0;

        // Adds the full shares of finished loaders plus the current loader's fraction of its own
        // share. Example, normal path: loaderIndex 2 and Progress 0.5 give 5 + 60 + 0.5 × 5 =
        // 67.5.
        for (int i = 0; i < loaderIndex; ++i)
        {
            progress += loaders[i].PercentOfProgressBar;
        }

        if (loadProgressBar != null)
        {
            loadProgressBar.SetTotalProgressionValue(Mathf.Clamp(progress + loader.Progress * loader.PercentOfProgressBar, 0, 100.0f));
        }
    }

    private void SetLoaderStatus()
    {
        if (loadProgressBar == null)
        {
            return;
        }

        loadProgressBar.SetProgessionText(loader.Message, loader.PercentUnit);
        // Shows a one-based step count, for example 3 of 6 while loaderIndex is 2 on the normal
        // path.
        loadProgressBar.SetLoaderIndex(loaderIndex+1, loaders.Length);
    }

	private static void OnPlayerAuthenticated()
	{
		// Each handler removes both handlers, so after either outcome neither runs again until
		// BeginInitGame subscribes them anew.
		GameCenter.PlayerAuthenticatedEvent -= OnPlayerAuthenticated;
		GameCenter.PlayerFailedToAuthenticateEvent -= OnPlayerFailedToAuthenticate;
	}

	private static void OnPlayerFailedToAuthenticate(string error)
	{
		// A cancelled sign-in deletes the stored preference, so later BeginInitGame calls skip
		// authentication.
		if (error.Contains("cancelled"))
		{
			PlayerPreference.Delete(PlayerPreference.ePreferences.loginGameCenter);
		}

		GameCenter.PlayerAuthenticatedEvent -= OnPlayerAuthenticated;
		GameCenter.PlayerFailedToAuthenticateEvent -= OnPlayerFailedToAuthenticate;
	}

	private void BeginInitGame()
	{
		if (PlayerPreference.HasKey(PlayerPreference.ePreferences.loginGameCenter))
		{
			// Removing a handler before adding it keeps it subscribed only once, even if
			// BeginInitGame runs repeatedly.
			GameCenter.PlayerAuthenticatedEvent -= OnPlayerAuthenticated;
			GameCenter.PlayerAuthenticatedEvent += OnPlayerAuthenticated;

			GameCenter.PlayerFailedToAuthenticateEvent -= OnPlayerFailedToAuthenticate;
			GameCenter.PlayerFailedToAuthenticateEvent += OnPlayerFailedToAuthenticate;

			GameCenter.Instance.Authenticate();
		}

		ResolveCachedStatesForFreshReinstalls();

		nextState.Preload();
		nextState.OnPreloaded();

		GameStateManager.Instance.fader.FadeToBlack(OnLevelLoadComplete);
	}

	private void ResolveCachedStatesForFreshReinstalls()
	{
		if (Player.Instance.UserState.Dto == null) { return; }

		var userState = Player.Instance.UserState;

		bool isMultiplayerAvailable = PlayerHelper.IsEventAreaAvailable(eEventAreaId.SBS_MULTIAREA01_NEW_STAGE01, userState.Progression);

		if (isMultiplayerAvailable)
		{
			PlayerState.UpdateIsViewedMultiplayerPopup(isViewed: true);
		}
	}

	private void OnLevelLoadComplete()
	{
		// The object tagged Loader is destroyed while the screen is black; this state is popped
		// only after the fade-in ends.
		loaderGameObject = GameObject.FindWithTag("Loader");
		GameObject.DestroyObject(loaderGameObject);

		GameStateManager.Instance.fader.FadeIn(() => GameStateManager.Instance.Pop());
	}

	public override void OnDestroy()
	{
		GameStateManager.Instance.StopAllCoroutines();
		GuiHelper.ShowSpinner(false);
	}

	private void FadeInScreen()
	{
		// Loading pauses while bundles are unloaded and the loader scene replaces the current one,
		// and resumes in the fade-in callback.
		beginLoad = false;
		ResourcesManager.UnloadAssetBundles();

		if (useSplash)
		{
			Application.LoadLevel("SplashLoader");
		}
		else
		{
			Application.LoadLevel("Loader");
		}

		FluidUICamera.Shutdown();
		GameStateManager.Instance.fader.FadeIn(() => { beginLoad = true; });
	}
}
