/*
 * Runs the game's service client, its Connection wrapper, game data loading, the game state stack
 * and language loading against a LocalService. Each test sets service.Handler to pick replies by
 * path, then queues requests and spins Host's frames with RunUntil until a callback fires. It then
 * checks the paths the service recorded, in arrival order, and the errors gathered in
 * globalErrors. connection.json and a small Resources tree are written into a temporary data
 * folder, which Dispose deletes after stopping the listener and resetting Host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// The start path's service client and connection against an HTTP listener on 127.0.0.1, on the
    /// engine stand-in's frame loop.
    /// </summary>
    [Collection("Host")]
    public class ServiceClientTests : IDisposable
    {
        /// <summary>
        /// A local service: answers each POST to /json/reply/&lt;Request&gt; through the test's
        /// handler and records what came in.
        /// </summary>
        class LocalService : IDisposable
        {
            /// <summary>
            /// One request as received: its absolute path, its whole body as text and its raw
            /// Cookie header, which is null when the request sent none.
            /// </summary>
            public class Call
            {
                public string Path;
                public string Body;
                public string Cookie;
            }

            readonly HttpListener listener = new HttpListener();
            public readonly List<Call> Calls = new List<Call>();
            public readonly string Url;
            /// <summary>
            /// Runs once per request and may set the status code or headers on the response before
            /// returning the body; a null return is sent as {}.
            /// </summary>
            public Func<Call, HttpListenerResponse, string> Handler;

            public LocalService()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // An HttpListener prefix must end with a slash, and the same text serves as the
                // base URL the client is given.
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serve is not awaited; it loops in the background until Dispose stops the
                // listener.
                Task.Run(Serve);
            }

            async Task Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Once the listener stops, the pending GetContextAsync throws, and
                        // returning ends the loop.
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Call call = new Call { Path = context.Request.Url.AbsolutePath, Cookie = context.Request.Headers["Cookie"] };
                    // The body is read in full before Handler runs, so the handler and later
                    // assertions can read it.
                    using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        call.Body = reader.ReadToEnd();
                    // Serve adds calls on a worker thread while the test reads them, so additions
                    // and Paths both take the lock.
                    lock (Calls)
                        Calls.Add(call);
                    // Handler runs before the body is written, because an HttpListener response
                    // must have its status and headers set before its output stream is first
                    // written.
                    string reply = Handler(call, context.Response) ?? "{}";
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            /// <summary>
            /// Returns a copy taken under the lock, so the caller can enumerate it while more calls
            /// arrive.
            /// </summary>
            public List<string> Paths()
            {
                lock (Calls)
                    return Calls.ConvertAll(c => c.Path);
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// xUnit makes a new instance of the test class for each test, so every test gets its own
        /// listener, port, data folder and error list.
        /// </summary>
        readonly LocalService service = new LocalService();
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "TelreVoStart" + Guid.NewGuid().ToString("N"));
        readonly List<ErrorResponse> globalErrors = new List<ErrorResponse>();

        public ServiceClientTests()
        {
            Host.Reset();
            Directory.CreateDirectory(dataPath);
            Host.PersistentDataPath = dataPath;
        }

        /// <summary>
        /// The listener stops first. ResourcesPath and SystemLanguage are put back because
        /// WriteBundledData and the language test change them on the shared Host, and the data
        /// folder is deleted with all it holds.
        /// </summary>
        public void Dispose()
        {
            service.Dispose();
            Host.Reset();
            Host.ResourcesPath = null;
            Host.SystemLanguage = SystemLanguage.English;
            Directory.Delete(dataPath, true);
        }

        /// <summary>
        /// The wrapper records every error in globalErrors before asking the test's onError, whose
        /// answer goes back to the client; the DrStatus test expects true to cancel the requests
        /// still queued.
        /// </summary>
        ServiceClient StartClient(Func<Request, ErrorResponse, bool> onError)
        {
            ServiceClient client = new GameObject("Connection").AddComponent<ServiceClient>();
            client.Initialize(service.Url, service.Url, 1, (request, error) => { globalErrors.Add(error); return onError(request, error); }, TimeSpan.FromSeconds(15));
            // BeginMessagePump starts the pump with a GetServiceUrl that answers the same address.
            client.BeginMessagePump();
            return client;
        }

        static string Json(object o)
        {
            return JSONWrapper.Serialize(o);
        }

        /// <summary>
        /// Handler answers GetPlayer with a success carrying ServerTicks 42, GetServiceUrl with the
        /// service's own URL as a JSON string, and anything else with {}.
        /// </summary>
        [Fact]
        public void RequestsGoOneAtATimeInQueueOrderAndEachReplyReachesItsCallback()
        {
            service.Handler = (call, response) =>
                call.Path.EndsWith("/GetPlayer") ? Json(new GetPlayerResponseDto { Status = OperationStatus.Success, ServerTicks = 42 })
                : call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            ServiceClient client = StartClient((request, error) => false);

            GetPlayerResponseDto player = null;
            bool keptAlive = false;
            client.GetPlayer(false, false, response => player = (GetPlayerResponseDto)response.Object, null);
            client.KeepAlive(response => keptAlive = response.Object is KeepAliveResponseDto);

            Assert.True(Host.RunUntil(() => keptAlive, 600));
            // GetServiceUrl comes first because the pump starts with it, then the two requests
            // follow in the order they were queued.
            Assert.Equal(new[] { "/json/reply/GetServiceUrl", "/json/reply/GetPlayer", "/json/reply/KeepAlive" }, service.Paths());
            Assert.Equal(OperationStatus.Success, player.Status);
            Assert.Equal(42, player.ServerTicks);
            // Calls[1] is the GetPlayer request, whose body must carry a GameDataVersion field.
            Assert.Contains("\"GameDataVersion\"", service.Calls[1].Body);
            Assert.Empty(globalErrors);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ARequestRemovedWhileQueuedIsNeverSent()
        {
            service.Handler = (call, response) => call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            ServiceClient client = StartClient((request, error) => false);

            bool stageInfoAnswered = false;
            bool keptAlive = false;
            // The StageInfo request is removed before any frame runs, so it is still queued; the
            // KeepAlive queued after it proves the queue moved past it.
            long id = client.StageInfo(eStageId.NULL, response => stageInfoAnswered = true, null);
            client.KeepAlive(response => keptAlive = true);
            client.RemoveRequest(id);

            Assert.True(Host.RunUntil(() => keptAlive, 600));
            Assert.False(stageInfoAnswered);
            Assert.DoesNotContain("/json/reply/StageInfo", service.Paths());
        }

        [Fact]
        public void AFailureMarkedIgnorableIsDroppedWithoutTheErrorCallback()
        {
            service.Handler = (call, response) =>
            {
                // Only "/finishTutorial", with its lower-case f, is failed with status 500.
                if (call.Path.EndsWith("/finishTutorial"))
                {
                    response.StatusCode = 500;
                }
                return call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            };
            ServiceClient client = StartClient((request, error) => false);

            bool keptAlive = false;
            client.FinishTutorial("tutorial", response => { });
            client.KeepAlive(response => keptAlive = true);

            Assert.True(Host.RunUntil(() => keptAlive, 600));
            // The failed request was really sent, yet no error reached the callback, and the
            // KeepAlive behind it still went out.
            Assert.Contains(service.Paths(), p => p.EndsWith("/finishTutorial"));
            Assert.Empty(globalErrors);
        }

        [Fact]
        public void AServerStatusHeaderGoesToTheErrorCallbackWhichCanCancelTheQueue()
        {
            service.Handler = (call, response) =>
            {
                if (call.Path.EndsWith("/GetPlayer"))
                {
                    response.AddHeader("DrStatus", "MultipleLogin");
                }
                return call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            };
            // onError answers true here, which the test expects to cancel the rest of the queue.
            ServiceClient client = StartClient((request, error) => true);

            bool answered = false;
            client.GetPlayer(false, false, response => answered = true, null);
            client.KeepAlive(response => answered = true);

            Assert.True(Host.RunUntil(() => globalErrors.Count == 1, 600));
            // The 30 extra frames give a KeepAlive sent in error the time to reach the service.
            Host.Run(30);
            // The expected code is the header name in capitals, the form in which the WWW class in
            // this project hands over response header names.
            Assert.Equal("DRSTATUS", globalErrors[0].ResponseStatus.ErrorCode);
            Assert.Equal("MultipleLogin", globalErrors[0].ResponseStatus.Message);
            Assert.False(answered);
            Assert.DoesNotContain("/json/reply/KeepAlive", service.Paths());
        }

        /// <summary>
        /// Writes connection.json into the data folder, with the service as Url and Url + "cdn" as
        /// CdnUrl.
        /// </summary>
        void WriteConnectionSettings()
        {
            File.WriteAllText(Path.Combine(dataPath, "connection.json"), Json(new Dictionary<string, string> { { "Url", service.Url }, { "CdnUrl", service.Url + "cdn" } }));
        }

        /// <summary>
        /// Connection.Instance is shared across calls, so a second Login in one test reuses the
        /// same connection. A refused login still returns a player, carrying a failed status.
        /// </summary>
        GetPlayerResponseDto Login()
        {
            GameData.CreateInstance();
            GameData.Instance.Localization = new Localization();
            Connection.Instance.Initialize();
            Connection.Instance.BeginMessagePump();
            GetPlayerResponseDto player = null;
            Connection.Instance.Login((dto, latency) => player = dto);
            Assert.True(Host.RunUntil(() => player != null, 600));
            return player;
        }

        [Fact]
        public void TheFirstLoginMakesAnAccountForTheDeviceAndLaterOnesSignInWithIt()
        {
            string session = "session-1";
            // The auth reply sets the ss-pid cookie and returns the current value of session,
            // which the test changes before the third sign-in.
            service.Handler = (call, response) =>
            {
                if (call.Path.EndsWith("/auth/credentials"))
                {
                    response.AddHeader("Set-Cookie", "ss-pid=device-1; path=/");
                    return Json(new AuthenticateUserResponse { SessionId = session });
                }
                return call.Path.EndsWith("/GetPlayer") ? Json(new GetPlayerResponseDto { Status = OperationStatus.Success })
                    : call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            };
            WriteBundledData();
            WriteConnectionSettings();

            Assert.Equal(OperationStatus.Success, Login().Status);
            Assert.Equal(Connection.eStage.online, Connection.Instance.Status);
            // KeepAlive requests are left out because the pump may send them between the login
            // steps.
            List<string> paths = service.Paths().FindAll(p => !p.EndsWith("/KeepAlive"));
            Assert.Equal(new[] { "/json/reply/GetServiceUrl", "/json/reply/CreateUser", "/json/reply/auth/credentials", "/json/reply/GetPlayer" }, paths);
            string username = Connection.Instance.Username;
            Assert.Contains(username, service.Calls.Find(c => c.Path.EndsWith("/CreateUser")).Body);
            string cookie = service.Calls.Find(c => c.Path.EndsWith("/GetPlayer")).Cookie;
            // The GetPlayer request must carry both the session id from the auth reply and the
            // ss-pid cookie from Set-Cookie.
            Assert.Contains("ss-id=" + session, cookie);
            Assert.Contains("ss-pid=device-1", cookie);

            service.Calls.Clear();
            // The second login keeps the same username and never calls CreateUser again.
            Assert.Equal(OperationStatus.Success, Login().Status);
            Assert.Equal(username, Connection.Instance.Username);
            Assert.DoesNotContain("/json/reply/CreateUser", service.Paths());

            // Signing in again on the same client sends the new session in place of the old one.
            service.Calls.Clear();
            // The handler reads session when it replies, so the next auth reply hands out
            // "session-2".
            session = "session-2";
            GetPlayerResponseDto again = null;
            Connection.Instance.Login((dto, latency) => again = dto);
            Assert.True(Host.RunUntil(() => again != null, 600));
            cookie = service.Calls.Find(c => c.Path.EndsWith("/GetPlayer")).Cookie;
            Assert.Contains("ss-id=session-2", cookie);
            Assert.DoesNotContain("ss-id=session-1", cookie);
        }

        [Fact]
        public void ARefusedLoginHandsBackAFailedPlayerAndStaysOffline()
        {
            service.Handler = (call, response) =>
            {
                if (call.Path.EndsWith("/auth/credentials"))
                {
                    // Status 401 on credentials must end the login before any GetPlayer is sent.
                    response.StatusCode = 401;
                }
                return call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            };
            WriteBundledData();
            WriteConnectionSettings();

            Assert.Equal(OperationStatus.FailedToGetPlayer, Login().Status);
            Assert.Equal(Connection.eStage.offline, Connection.Instance.Status);
            Assert.DoesNotContain("/json/reply/GetPlayer", service.Paths());
        }

        /// <summary>
        /// Builds a base64 game data zip with ten empty tables and a protobuf CharacterData holding
        /// characterCount characters with ids 0 to n−1. The character count that LoadFromServer
        /// reads back shows which data set was kept.
        /// </summary>
        static string GameDataZip(int characterCount)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    foreach (string table in new[] { "Progression", "StageData", "Player", "Skill", "RewardPack", "ItemTypeData", "MissionData", "UnlockRequireType", "StampData", "SnipeComboBonus" })
                    {
                        zip.AddEntry(table, new byte[0]);
                    }
                    CharacterData characters = new CharacterData { properties = new CharacterProperties[characterCount] };
                    for (int i = 0; i < characterCount; i++)
                    {
                        characters.properties[i] = new CharacterProperties { id = (eCharacterId)i };
                    }
                    MemoryStream characterTable = new MemoryStream();
                    ProtoBuf.Serializer.Serialize(characterTable, characters);
                    zip.AddEntry("CharacterData", characterTable.ToArray());
                    zip.Save(output);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        // The bundled data: version 7 (from "r7"), holding two characters.
        void WriteBundledData()
        {
            string resources = Path.Combine(dataPath, "Resources");
            Directory.CreateDirectory(Path.Combine(resources, "Build"));
            Directory.CreateDirectory(Path.Combine(resources, "GameData"));
            File.WriteAllText(Path.Combine(resources, "Build", "_TelreVoVersion.txt"), "1.0r7");
            File.WriteAllText(Path.Combine(resources, "GameData", "GameData.txt"), GameDataZip(2));
            // Host.ResourcesPath now points into the temporary folder, so later loads read these
            // files; Dispose sets it back to null.
            Host.ResourcesPath = resources;
        }

        /// <summary>
        /// Starts from a fresh GameData and waits at most 100 frames for the loader to return to
        /// Idle; a null dto means the server sent no data.
        /// </summary>
        int LoadFromServer(GameDataDto serverDto)
        {
            GameData.CreateInstance();
            new GameObject("Resources").AddComponent<ResourcesManager>();
            LoaderState state = LoaderState.Loading;
            GameData.Instance.StartLoadFromServer(serverDto, args => state = args.State);
            Assert.True(Host.RunUntil(() => state == LoaderState.Idle, 100));
            Assert.True(GameData.Instance.IsReady);
            return GameData.Instance.CharacterData.properties.Length;
        }

        /// <summary>
        /// The bundled version is 7, so the version 7 payload of five characters is ignored and two
        /// remain. Version 8 replaces the bundled data with five characters. The last load, with no
        /// server data, still finds five, so the version 8 data outlives the GameData instance.
        /// </summary>
        [Fact]
        public void ServerGameDataIsUnpackedAndKeptOnlyWhenItsVersionDiffers()
        {
            WriteBundledData();

            Assert.Equal(2, LoadFromServer(null));
            Assert.Equal(2, LoadFromServer(new GameDataDto { Version = 7, Data = GameDataZip(5) }));
            Assert.Equal(5, LoadFromServer(new GameDataDto { Version = 8, Data = GameDataZip(5) }));
            Assert.Equal(8, GameData.GetActiveGameDataVersion());
            Assert.Equal(5, LoadFromServer(null));
        }
    
        /// <summary>
        /// Logs each callback by name in the order the state manager calls it.
        /// </summary>
        class RecordingState : GameState
        {
            public List<string> Log = new List<string>();

            public override void OnFocus() { Log.Add("focus"); }
            public override void Update(float deltaT) { Log.Add("update"); }
            public override void OnDestroy() { Log.Add("destroy"); }
        }

        [Fact]
        public void StatesTakeOverAFrameAfterTheirPushAndAnErrorDialogShutsOutLaterOnes()
        {
            GameStateManager manager = new GameObject("GameStateManager").AddComponent<GameStateManager>();
            RecordingState first = new RecordingState();
            RecordingState later = new RecordingState();

            manager.Push(first);
            // Pushing runs nothing; the state gets focus and then its first update only on the
            // next frame.
            Assert.Empty(first.Log);
            Host.Frame();
            Assert.Equal(new[] { "focus", "update" }, first.Log);

            manager.SetErrorGameState("title", "message", "OK");
            manager.Push(later);
            Host.Frame();

            Assert.Contains("destroy", first.Log);
            // Once an error state is set, the state pushed after it never runs, the first state is
            // destroyed and the error state is current.
            Assert.Empty(later.Log);
            Assert.IsType<ErrorGameState>(manager.current);
        }

        [Fact]
        public void AnErrorTheRequestLeavesIsOfferedAsRetryAndTheRetryIsSent()
        {
            int calls = 0;
            service.Handler = (call, response) =>
            {
                // Thanks to &&, calls counts only GetLeaderboard requests, so the first one gets
                // 503 and the retry succeeds.
                if (call.Path.EndsWith("/GetLeaderboard") && ++calls == 1)
                {
                    response.StatusCode = 503;
                }
                return call.Path.EndsWith("/GetServiceUrl") ? Json(service.Url) : "{}";
            };
            WriteConnectionSettings();
            GameStateManager manager = new GameObject("GameStateManager").AddComponent<GameStateManager>();
            Connection.Instance.Initialize();
            Connection.Instance.BeginMessagePump();

            bool answered = false;
            bool nextAnswered = false;
            Connection.Instance.Server.GetLeaderboard(eRankingId.NULL, response => answered = true, error => false);
            Connection.Instance.Server.StageInfo(eStageId.NULL, response => nextAnswered = true, null);

            Assert.True(Host.RunUntil(() => manager.current is OfflineRetryGameState, 600));
            // 30 more frames give the queue the time to wrongly send StageInfo while the retry
            // screen is up.
            Host.Run(30);
            Assert.Equal("/GetLeaderboard", ((OfflineRetryGameState)manager.current).failedRequest.Url);
            Assert.False(answered);
            Assert.DoesNotContain("/json/reply/StageInfo", service.Paths());

            Connection.Instance.RetryErrorRequest();

            Assert.True(Host.RunUntil(() => nextAnswered, 600));
            Assert.True(answered);
            // The retry is the second GetLeaderboard call; its answer arrives, and only then is
            // StageInfo sent and answered.
            Assert.Equal(2, calls);
        }

        // A language bundle as the build ships it: a zip whose entry, named after the language,
        // holds the protobuf table of its texts.
        void WriteLanguageBundle(eLanguages language, params string[] texts)
        {
            // The path is built from Host.ResourcesPath, so WriteBundledData must run first; both
            // the file and its zip entry are named after the language, such as en.bytes.
            string bundles = Path.Combine(Host.ResourcesPath, "Platform", "Android", "Bundles");
            Directory.CreateDirectory(bundles);
            using (MemoryStream output = new MemoryStream())
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    MemoryStream table = new MemoryStream();
                    ProtoBuf.Serializer.Serialize(table, new LanguageTable { indexedStrings = texts });
                    zip.AddEntry(language + ".bytes", table.ToArray());
                    zip.Save(output);
                }
                File.WriteAllBytes(Path.Combine(bundles, language + ".bytes"), output.ToArray());
            }
        }

        [Fact]
        public void TheLanguageStepReadsTheShippedBundleAndFallsBackFromALanguageItCannotGet()
        {
            ResourcesManager.UnloadAssetBundles(); // bundles opened by earlier tests stay cached
            WriteBundledData();
            WriteLanguageBundle(eLanguages.en, "", "Buy {0}", "Log out");
            // Japanese is preferred, but only an English bundle exists, so the loader has to fall
            // back.
            Host.SystemLanguage = SystemLanguage.Japanese;
            GameData.CreateInstance();
            // The fresh GameData is given an empty font size table.
            GameData.Instance.fontSizeTable = ScriptableObject.CreateInstance<FontSizeTable>();
            GameData.Instance.fontSizeTable.fontTable = new List<FontEnumMapping>();
            new GameObject("Resources").AddComponent<ResourcesManager>();
            Connection.Instance.Initialize();

            LanguageLoader loader = new LanguageLoader(5f);
            loader.Initialize();
            Assert.Equal(eLanguages.ja, GameData.Instance.preferredLanguage);
            // The condition steps the loader once per frame, for at most 600 frames, until its
            // progress reaches 1.
            Assert.True(Host.RunUntil(() => { loader.Update(); return loader.Progress >= 1f; }, 600));

            Assert.False(loader.HasFailed);
            Assert.Equal(eLanguages.en, GameData.Instance.currentLanguage);
            Assert.Equal(eLanguages.en, GameData.Instance.preferredLanguage);
            Localization localization = GameData.Instance.Localization;
            // "Buy {0}" is filled with "hero", "Log out" is found by its string key, and
            // AREA_CLEAR_DIAMOND_GET, which this three-text table does not supply, is expected to
            // read "UNDEF".
            Assert.Equal("Buy hero", localization.GetWithArgs(eLocalizationId.ACQUIRE_CHARACTER_BUY_HEADER, "hero"));
            Assert.Equal("Log out", localization.Get("ALERT_CAPTION_LOGOUT_FACEBOOK"));
            Assert.Equal("UNDEF", localization.Get(eLocalizationId.AREA_CLEAR_DIAMOND_GET));
        }
    }
}
