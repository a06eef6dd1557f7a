/*
 * Defines the load steps that LoginGameState runs in order. Each Loader reports Progress as a
 * fraction, a weight for its share of the bar, a status message and an error. A step succeeds when
 * Progress reaches 1 and fails once Error is set; SetErrorState sets it and also opens the error
 * game state. SceneLoader loads the next scene additively and, on Shutdown, calls back into
 * LoginGameState to start the next game state. ServerPlayerStateLoader loads game data and builds
 * the Player, either online through a login or offline from stored or new local state.
 */
using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Ionic.Zip;
using UnityEngine;

namespace TelreVo
{
    public abstract class Loader
    {
        public Loader(float percentOfProgressBar)
        {
            PercentOfProgressBar = percentOfProgressBar;
            Message = string.Empty;
            PercentUnit = 0.0f;
            Error = LoaderError.None;
        }

        /// <summary>
        /// Fraction of this step that is done; a value of 1 or more tells LoginGameState the step
        /// has finished.
        /// </summary>
        public float Progress { get; set; }
        /// <summary>
        /// This step's share of the whole bar, in percent.
        /// </summary>
        public float PercentOfProgressBar { get; set; }
        public string Message { get; set; }
        public float PercentUnit { get; set; }
        public bool HasFailed
        {
            get { return Error != LoaderError.None; }
        }

        public LoaderError Error { get; set; }

        public virtual void Initialize()
        {
            // Clearing Error here means a step that is initialized again starts without its
            // earlier failure.
            Error = LoaderError.None;
        }

        public virtual void Update() { }

        public virtual void Shutdown() { }

        protected void SetErrorState(LoaderError error, eLocalizationId msgLocId, params object[] args )
        {
            Error = error;

            eLocalizationId titleId = eLocalizationId.ERROR;
            // Only NotEnoughStorage gets the Warning title; every other error uses ERROR.
            switch (error)
            {
                case LoaderError.NotEnoughStorage:
                    titleId = eLocalizationId.Warning;
                    break;
            }

            var localize = GameData.Instance.Localization;
            // With no extra arguments, C# passes an empty params array rather than null, so
            // GetWithArgs is used; plain Get is reached only when null is passed explicitly.
            GameStateManager.Instance.SetErrorGameState(localize.Get(titleId), args == null ? localize.Get(msgLocId) : localize.GetWithArgs(msgLocId, args), localize.Get(eLocalizationId.RetryButton));
        }
    }

    public class SceneLoader : Loader
    {
        private string nextScene;

        public SceneLoader(float max, string nextScene)
            : base(max)
        {
            this.nextScene = nextScene;
        }

        public override void Initialize()
        {
            base.Initialize();

            Message = GameData.Instance.Localization.Get(eLocalizationId.Loading);
            PercentUnit = 0.0f;

            // An operation GameStateManager already holds is reused instead of starting a second
            // additive load.
            if (GameStateManager.Instance.async != null)
            {
                return;
            }

            GameStateManager.Instance.async = UnityEngine.Application.LoadLevelAdditiveAsync(nextScene);
        }

        public override void Update()
        {
            if (GameStateManager.Instance.async != null)
            {
                // isDone forces Progress to 1, so the step completes as soon as Unity reports the
                // load finished.
                Progress = GameStateManager.Instance.async.isDone ? 1f : GameStateManager.Instance.async.progress;
                Message = GameData.Instance.Localization.Get(eLocalizationId.Loading);
                PercentUnit = Progress * 100.0f;
            }
        }

        public override void Shutdown()
        {
            // Clears the shared operation so a later SceneLoader starts its own load, then hands
            // over to the next state through LoginGameState.
            GameStateManager.Instance.async = null;
            LoginGameState.BeginInitNextScene();
        }
    }

    public class ServerPlayerStateLoader : Loader
    {
        private GetPlayerResponseDto getPlayerResponseDto;
        private bool isOffline;

        public ServerPlayerStateLoader(float max)
            : base(max) { }

        public ServerPlayerStateLoader(float max, bool isOffline)
            : base(max)
        {
            this.isOffline = isOffline;
        }

        public override void Initialize()
        {
            base.Initialize();

            Message = GameData.Instance.Localization.Get(eLocalizationId.LoadingPlayerData);
            PercentUnit = 0.0f;
            // IsReady is cleared so Update waits for this load to finish.
            GameData.Instance.IsReady = false;

            // Offline, game data loads without server data. Online, loading starts only after
            // login returns the player response carrying the game data.
            if (isOffline)
            {             
                GameData.Instance.StartLoadFromServer(null, OnProgressUpdate);
            }
            else
            {                
                Connection.Instance.Login(OnGetPlayerComplete);
            }         
        }

        public override void Update()
        {
            if (!GameData.Instance.IsReady)
            {
                return;
            }

            InitializePlayerState();
        }

        public override void Shutdown() { }

        private void OnProgressUpdate(LoaderEventArgs args)
        {
            if (args.State == LoaderState.Error)
            {
                SetErrorState(args.Error, eLocalizationId.Loading);
                return;
            }     

            // Capped at 0.99 so data loading alone cannot finish the step; only
            // InitializePlayerState sets Progress to 1.
            Progress = Mathf.Clamp(args.Progress, 0, 0.99f);
            Message = GameData.Instance.Localization.Get(eLocalizationId.Loading);
            PercentUnit = Progress * 100.0f;
        }      

        private void OnGetPlayerComplete(GetPlayerResponseDto dto, long latencyTicks)
        {
            getPlayerResponseDto = dto;                                              

            // The server clock ticks are applied before game data starts loading.
            WorldClock.Instance.SetServerTime(getPlayerResponseDto.ServerTicks, 0);
            GameData.Instance.StartLoadFromServer(dto.GameData, OnProgressUpdate);            
        }

        private void InitializePlayerState()
        {
            if (isOffline)
            {
                // Offline, a stored offline player is used if there is one; otherwise a new local
                // state is created.
                getPlayerResponseDto = Player.GetOfflinePlayer();

                if (getPlayerResponseDto == null)
                {
                    getPlayerResponseDto = Player.CreateLocalPlayerState();
                }
            }                                    

            Player.CreateInstance();
            Player.Instance.InitializeFromServerLocal(getPlayerResponseDto);
            Player.Instance.UserState.InitializeStageLunchBox();

            Friends.InitializeDefaultFriendBlock();

			// On success, Progress becomes 1. Any other status sets FailedToConnect with the
			// username as the message argument and skips the campaign check.
			if (getPlayerResponseDto.Status == OperationStatus.Success)
            {
                Social.Instance.OnPlayerLogin();               

                if (!isOffline)
                {
                    Friends.OnLogin(getPlayerResponseDto);
                }

                Progress = 1.0f;
            }           
            else
            {
				SetErrorState(LoaderError.FailedToConnect, eLocalizationId.LoginFailed, Connection.Instance.Username);
                return;
            }
            
            // Online only: a CampaignSequence is queued if the campaign has not been shown yet.
            if (!isOffline)
            {
                if (!CampaignManager.instance.Shown)
                    SequenceManager.Instance.AddSequence(new CampaignSequence());
            }
        }
    }
}
