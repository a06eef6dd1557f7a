using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo
{
    /// <summary>
    /// The game's line to its service: owns the service client and the CDN data client, signs the
    /// player in and fetches the player. The addresses are settings read from connection.json under
    /// the persistent data path; one left out is NoAddress, where the game finds no service.
    /// </summary>
    public class Connection
    {
        public enum Config
        {
            Local,
            Live
        }

        public enum eStage
        {
            offline,
            online
        }

        private const string SettingsFile = "connection.json";
        // A name reserved never to resolve (RFC 2606): a request there fails as on a phone without network.
        private const string NoAddress = "http://service.invalid/";
        private const double KeepAliveIntervalSec = 15d;

        private static readonly Connection instance = new Connection();
        public static Connection Instance { get { return instance; } }

        private GameObject clientObject;

        public Config address { get; private set; }
        public string Url { get; private set; }
        public string FallbackUrl { get; private set; }
        public string CdnUrl { get; private set; }
        public string FallbackCdnUrl { get; private set; }
        public string WebHostUrl { get; private set; }
        public string androidAppRatingUrl { get; private set; }

        public ServiceClient Server { get; private set; }
        public DataClient DataServer { get; private set; }

        public eStage Status { get; set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Run when the game switches to staying offline.
        /// </summary>
        public Action ResponseStayOffline { get; set; }

        public bool StartStageOffline
        {
            get { return Status != eStage.online; }
        }

        /// <summary>
        /// Runs at every boot; a reboot drops the clients of the last run with their queues.
        /// </summary>
        public void Initialize()
        {
            Status = eStage.offline;
            ReadSettings();

            if (clientObject != null)
            {
                UnityEngine.Object.Destroy(clientObject);
            }
            clientObject = new GameObject("Connection");
            UnityEngine.Object.DontDestroyOnLoad(clientObject);

            Server = clientObject.AddComponent<ServiceClient>();
            Server.Initialize(Url, FallbackUrl, GameDataCommon.Version, OnServiceError, TimeSpan.FromSeconds(KeepAliveIntervalSec));

            DataServer = clientObject.AddComponent<CacheDataClient>();
            DataServer.Initialize(CdnUrl, FallbackCdnUrl, OnServiceError);

            clientObject.AddComponent<KeepAliveClient>();
        }

        private void ReadSettings()
        {
            Dictionary<string, string> settings = null;
            string path = Path.Combine(Application.persistentDataPath, SettingsFile);
            if (File.Exists(path))
            {
                settings = JSONWrapper.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
            }
            if (settings == null)
            {
                settings = new Dictionary<string, string>();
            }

            address = GetSetting(settings, "Config", null) == Config.Live.ToString() ? Config.Live : Config.Local;
            Url = GetSetting(settings, "Url", NoAddress);
            FallbackUrl = GetSetting(settings, "FallbackUrl", Url);
            // Asset paths are appended straight to the CDN root, so it ends with a slash.
            CdnUrl = GetSetting(settings, "CdnUrl", NoAddress + "cdn/");
            if (!CdnUrl.EndsWith("/"))
            {
                CdnUrl += "/";
            }
            FallbackCdnUrl = GetSetting(settings, "FallbackCdnUrl", CdnUrl);
            WebHostUrl = GetSetting(settings, "WebHostUrl", null);
            androidAppRatingUrl = GetSetting(settings, "AndroidAppRatingUrl", "market://details?id=sg.telrevo.chubi");
        }

        private static string GetSetting(Dictionary<string, string> settings, string key, string fallback)
        {
            string value;
            return settings.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : fallback;
        }

        public void BeginMessagePump()
        {
            Server.BeginMessagePump();
        }

        /// <summary>
        /// Signs in with the account stored on the device, making one first if there is none, then
        /// fetches the player. Any failure hands back a player reply that has not succeeded.
        /// </summary>
        public void Login(Action<GetPlayerResponseDto, long> callback)
        {
            ErrorCallback onError = error =>
            {
                Status = eStage.offline;
                callback(new GetPlayerResponseDto(), 0);
                return true;
            };

            Dictionary<string, string> credentials = PlayerPreference.GetHash(PlayerPreference.ePreferences.credentials);
            if (credentials != null && credentials.ContainsKey("username") && credentials.ContainsKey("password"))
            {
                Username = credentials["username"];
                Password = credentials["password"];
                Authenticate(callback, onError);
                return;
            }

            Username = Guid.NewGuid().ToString("N");
            Password = Guid.NewGuid().ToString("N");
            Server.CreateUser(Username, Password, string.Empty, GameData.Instance.Localization.DeviceCountryCode, response =>
            {
                credentials = new Dictionary<string, string> { { "username", Username }, { "password", Password } };
                PlayerPreference.Set(PlayerPreference.ePreferences.credentials, JSONWrapper.Serialize(credentials));
                Authenticate(callback, onError);
            }, onError);
        }

        private void Authenticate(Action<GetPlayerResponseDto, long> callback, ErrorCallback onError)
        {
            Server.Authenticate(Username, string.Empty, Password, GameDataCommon.Version, response =>
            {
                // Signed in only when the server handed out a session.
                var auth = response.Object as AuthenticateUserResponse;
                if (auth == null || string.IsNullOrEmpty(auth.SessionId))
                {
                    onError(null);
                    return;
                }
                Status = eStage.online;
                GetPlayer(callback, onError);
            }, onError);
        }

        public void GetPlayer(Action<GetPlayerResponseDto, long> callback)
        {
            GetPlayer(callback, null);
        }

        /// <summary>
        /// The latency handed on is half the round trip: the time the answer took to arrive.
        /// </summary>
        private void GetPlayer(Action<GetPlayerResponseDto, long> callback, ErrorCallback onError)
        {
            long sentTicks = DateTime.UtcNow.Ticks;
            Server.GetPlayer(false, false, response =>
            {
                var dto = response.Object as GetPlayerResponseDto ?? new GetPlayerResponseDto();
                callback(dto, (DateTime.UtcNow.Ticks - sentTicks) / 2);
            }, onError);
        }

        public void RetryErrorRequest()
        {
            Server.RetryErrorRequest();
        }

        public bool IsStayOffline()
        {
            return PlayerPreference.Get(PlayerPreference.ePreferences.stayoffline) == "true";
        }

        public void SetStayOffline()
        {
            PlayerPreference.Set(PlayerPreference.ePreferences.stayoffline, "true");
            Status = eStage.offline;
            if (ResponseStayOffline != null)
            {
                ResponseStayOffline();
            }
        }

        /// <summary>
        /// A request's own error handler goes first; an error it leaves is offered to the player as
        /// retry or stay offline, and the failed request waits for that choice.
        /// </summary>
        private bool OnServiceError(Request request, ErrorResponse error)
        {
            if (error.ResponseStatus != null && error.ResponseStatus.ErrorCode == "DRSTATUS")
            {
                HandleDrStatus(error.ResponseStatus.Message);
                return true;
            }

            if (request.OnError != null && request.OnError(error))
            {
                Server.ClearErrorRequest();
                return true;
            }

            GameStateManager.Instance.SetOfflineRetryGameState(request, error);
            return false;
        }

        /// <summary>
        /// The server names why it turns the client away; a maintenance notice comes as its JSON,
        /// and anything else sends the game back to its start.
        /// </summary>
        private void HandleDrStatus(string status)
        {
            GameStateManager manager = GameStateManager.Instance;
            switch (status)
            {
                case "MultipleLogin":
                    manager.SetMultipleDeviceErrorGameState();
                    break;
                case "ServerVersionOutdated":
                    manager.SetServerVersionOutdatedGameState();
                    break;
                case "UpdateRequired":
                    manager.SetUpdateRequiredGameState();
                    break;
                case "GameDataRequired":
                    manager.SetGameDataRequiredGameState();
                    break;
                default:
                    MaintenanceMessageDto maintenance = null;
                    try
                    {
                        maintenance = JSONWrapper.Deserialize<MaintenanceMessageDto>(status);
                    }
                    catch (Exception)
                    {
                    }
                    if (!manager.SetMaintenanceGameState(maintenance))
                    {
                        manager.Reboot();
                    }
                    break;
            }
        }
    }
}
