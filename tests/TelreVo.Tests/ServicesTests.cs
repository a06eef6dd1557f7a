/*
 * Drives jobs, the input recorder, and the purchase and campaign flows, then checks what each one
 * produces. The network tests build a LocalService whose callback picks a JSON reply by the
 * lowercased request path. They then call ConnectTo, which resets Host, writes a connection.json
 * naming the listener's URL into a fresh temp directory, points Host.PersistentDataPath at it, and
 * starts Connection's message pump. xUnit's Host collection keeps these tests from running in
 * parallel, since they all share Host and the static managers it resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Billing;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Purchase;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// The services part: jobs on the engine stand-in's frame loop, the input replay buffer, and
    /// a refused purchase receipt and campaigns through the connection against a service on this machine.
    /// </summary>
    [Collection("Host")]
    public class ServicesTests
    {
        /// <summary>
        /// A game service on this machine: answers each request by its path, and keeps what it got.
        /// </summary>
        sealed class LocalService : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly Func<string, string> answer;
            public readonly string Url;
            public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();

            public LocalService(Func<string, string> answer)
            {
                this.answer = answer;
                // Binding a TcpListener to port 0 lets the operating system pick a free port. The
                // listener is stopped at once so that HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // The trailing slash is required, because HttpListener prefixes must end with one.
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Requests are served on a background thread so the test thread stays free to
                // drive Host, and the thread does not keep the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                // GetContext blocks until a request arrives. Dispose stops the listener, which
                // makes GetContext throw, and the catch then ends the thread.
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    // Lowercasing lets answer callbacks and BodiesTo match endpoint names with
                    // plain lowercase EndsWith checks, whatever casing the request used.
                    string path = context.Request.Url.AbsolutePath.ToLowerInvariant();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // Received is filled on the listener thread and read on the test thread, so
                    // both sides lock on it.
                    lock (Received) Received.Add(new KeyValuePair<string, string>(path, body));
                    // A null answer falls back to an empty JSON object. The tests' callbacks
                    // instead return a JSON empty string for paths they don't care about.
                    byte[] reply = Encoding.UTF8.GetBytes(answer(path) ?? "{}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    // Closing the response finishes the reply, so the client's request can
                    // complete.
                    context.Response.Close();
                }
            }

            public List<string> BodiesTo(string name)
            {
                // Returns, in arrival order, the bodies of requests whose lowercased path ends
                // with name.
                lock (Received) return Received.FindAll(r => r.Key.EndsWith(name)).ConvertAll(r => r.Value);
            }

            public void Dispose()
            {
                listener.Stop();
                listener.Close();
            }
        }

        static void ConnectTo(string url)
        {
            Host.Reset();
            // A fresh GUID-named directory on each call keeps one test's connection.json apart
            // from another's.
            string dir = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The file and PersistentDataPath are in place before Connection is initialized and
            // its pump started.
            File.WriteAllText(Path.Combine(dir, "connection.json"), "{\"Url\":\"" + url + "\"}");
            Host.PersistentDataPath = dir;
            Connection.Instance.Initialize();
            Connection.Instance.BeginMessagePump();
        }

        /// <summary>
        /// Logs name plus the step index, then yields once per step. For example, Steps("a", 3,
        /// log) logs a0, a1 and a2 over three advances of the job running it.
        /// </summary>
        static IEnumerator Steps(string name, int count, List<string> log)
        {
            for (int i = 0; i < count; i++)
            {
                log.Add(name + i);
                yield return null;
            }
        }

        [Fact]
        public void JobRunsChildJobsAfterItselfOrBesideIt()
        {
            Host.Reset();
            var log = new List<string>();
            var completions = new List<bool>();

            // A child added with createAndAddChildJob waits for its parent. start runs all parent
            // steps before child0, and jobComplete fires once, with killed false.
            Job job = JobManager.Create(Steps("parent", 3, log));
            job.createAndAddChildJob(Steps("child", 2, log));
            job.jobComplete += (j, killed) => completions.Add(killed);
            job.start();
            Host.Run(20);

            Assert.Equal(new[] { "parent0", "parent1", "parent2", "child0", "child1" }, log);
            Assert.Equal(new[] { false }, completions);

            log.Clear();
            Job together = JobManager.Create(Steps("a", 3, log));
            together.addChildJob(JobManager.Create(Steps("b", 3, log)));
            together.jobComplete += (j, killed) => completions.Add(killed);
            // startConcurrently runs the child beside the parent, so b0 comes before a2.
            // completions gains a second false, added to the first job's.
            together.startConcurrently();
            Host.Run(20);

            Assert.True(log.IndexOf("b0") < log.IndexOf("a2"), string.Join(",", log));
            Assert.Equal(6, log.Count);
            Assert.Equal(new[] { false, false }, completions);
        }

        [Fact]
        public void PausedJobsHoldAndAKilledJobStopsWithItsChild()
        {
            Host.Reset();
            var log = new List<string>();
            bool? killed = null;

            // The child would only begin after the parent's 100 steps, so the kill lands before it
            // ever logs.
            Job job = JobManager.CreateAndStart(Steps("a", 100, log));
            Job child = job.createAndAddChildJob(Steps("child", 5, log));
            job.jobComplete += (j, k) => killed = k;
            Host.Run(3);
            int stepped = log.Count;
            Assert.True(stepped > 0);

            // Pause holds every job: five runs pass without a new log entry.
            JobManager.Pause();
            Host.Run(5);
            Assert.Equal(stepped, log.Count);

            JobManager.Unpause();
            Host.Run(2);
            Assert.True(log.Count > stepped);

            // Two runs are allowed for the kill to take effect before afterKill is read. After
            // that, nothing more logs and jobComplete reports killed as true.
            JobManager.Kill(job);
            Host.Run(2);
            int afterKill = log.Count;
            Host.Run(5);

            Assert.True(killed);
            Assert.Equal(afterKill, log.Count);
            Assert.DoesNotContain("child0", log);
        }

        [Fact]
        public void ActionBufferReplaysRecordedTouchesOnTheirFrames()
        {
            // A null buffer gives a recorder. The bytes from GetBuffer, handed to a new
            // ActionBuffer, give a player that reads the touches back.
            var recorder = new ActionBuffer(null);
            // Position x of 10.7 replays as 10, so the fraction of the screen position is dropped.
            // worldPosition and beganTime come back exact.
            recorder.WriteTouchInput(new DrTouch { fingerId = 1, phase = TouchPhase.Began, position = new Vector2(10.7f, 20f), worldPosition = new Vector3(1, 2, 3), beganTime = 0.5f }, 2);
            recorder.WriteTouchInput(new DrTouch { fingerId = 2, phase = TouchPhase.Moved, position = new Vector2(-5f, 7f) }, 2);
            recorder.WriteTouchInput(new DrTouch { fingerId = 1, phase = TouchPhase.Ended, position = new Vector2(30f, 40f) }, 5);

            var player = new ActionBuffer(recorder.GetBuffer());
            var replayed = new Dictionary<int, List<DrTouch>>();
            // Each frame drains every touch recorded for it. GetNextAction(frame) reports
            // TouchInput while one is due, and ReadTouchInput consumes it. Frames 0 to 7 cover
            // both recorded frames, 2 and 5.
            for (int frame = 0; frame < 8; frame++)
            {
                replayed[frame] = new List<DrTouch>();
                while (player.GetNextAction(frame) == ActionType.TouchInput)
                {
                    var touch = new DrTouch();
                    player.ReadTouchInput(ref touch);
                    replayed[frame].Add(touch);
                }
            }

            Assert.Equal(2, replayed[2].Count);
            Assert.Single(replayed[5]);
            // A total of 3 shows that no touch is replayed twice or on a frame other than its own.
            Assert.Equal(3, replayed[0].Count + replayed[1].Count + replayed[2].Count + replayed[3].Count + replayed[4].Count + replayed[5].Count + replayed[6].Count + replayed[7].Count);
            Assert.Equal(TouchPhase.Began, replayed[2][0].phase);
            Assert.Equal(new Vector2(10f, 20f), replayed[2][0].position);
            Assert.Equal(new Vector3(1, 2, 3), replayed[2][0].worldPosition);
            Assert.Equal(0.5f, replayed[2][0].beganTime);
            Assert.Equal(2, replayed[2][1].fingerId);
            Assert.Equal(TouchPhase.Ended, replayed[5][0].phase);
        }

        [Fact]
        public void APaidPurchaseWhoseReceiptTheServerRefusesFails()
        {
            // The service hands out payload-7, then refuses the receipt with IsValid false. Any
            // other path gets a JSON empty string.
            using (var service = new LocalService(path =>
                path.EndsWith("getpurchasepayload") ? "{\"Payload\":\"payload-7\"}" :
                path.EndsWith("verifypayment") ? "{\"IsValid\":false,\"ProductId\":\"shop.diamond.1\"}" :
                "\"\""))
            {
                ConnectTo(service.Url);
                // The store knows the product and reports the payment as paid, so a failure can
                // only come from the server's verdict.
                BillingStore.AddProduct("shop.diamond.1", "1.99", "USD");
                BillingStore.SetPaid(true);
                var outcomes = new List<string>();
                Action<string> paid = id => outcomes.Add("paid " + id);
                Action<PurchaseError> failed = e => outcomes.Add("failed " + e.ProductId);
                PurchaseManager.PurchaseSuccessfulEvent += paid;
                PurchaseManager.PurchaseFailedEvent += failed;
                try
                {
                    PurchaseManager.Initialize();
                    PurchaseManager.Purchase("shop.diamond.1");
                    // Exactly one outcome must arrive within 600 runs. It must be the failure, and
                    // the only verifypayment request must carry the payload the service issued.
                    Assert.True(Host.RunUntil(() => outcomes.Count == 1, 600));
                    Assert.Equal("failed shop.diamond.1", outcomes[0]);
                    Assert.Contains("payload-7", Assert.Single(service.BodiesTo("verifypayment")));
                }
                finally
                {
                    // The events are static, so the handlers are removed and the manager shut down
                    // even when an assert fails. This keeps them from firing in later tests.
                    PurchaseManager.PurchaseSuccessfulEvent -= paid;
                    PurchaseManager.PurchaseFailedEvent -= failed;
                    PurchaseManager.Shutdown();
                    BillingStore.SetPaid(false);
                }
            }
        }

        [Fact]
        public void CampaignsComeFromTheServerOnceASessionAndOnlyRunningOnesCount()
        {
            // Dates are built relative to the current UTC time, with milliseconds and a Z suffix.
            // COIN_SALE is running, ELIXIR_SALE ended two days ago, DIAMOND_SALE is current but
            // disabled, and BEGINNER_SALE is current.
            Func<int, string> day = d => DateTime.UtcNow.AddDays(d).ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            string campaigns = "{\"Campaigns\":[" +
                "{\"CampaignId\":\"COIN_SALE\",\"StartDate\":\"" + day(-1) + "\",\"EndDate\":\"" + day(1) + "\",\"Enabled\":true}," +
                "{\"CampaignId\":\"ELIXIR_SALE\",\"StartDate\":\"" + day(-3) + "\",\"EndDate\":\"" + day(-2) + "\",\"Enabled\":true}," +
                "{\"CampaignId\":\"DIAMOND_SALE\",\"StartDate\":\"" + day(-1) + "\",\"EndDate\":\"" + day(1) + "\",\"Enabled\":false}," +
                "{\"CampaignId\":\"BEGINNER_SALE\",\"StartDate\":\"" + day(-1) + "\",\"EndDate\":\"" + day(1) + "\",\"Enabled\":true}]}";
            using (var service = new LocalService(path => path.EndsWith("getcampaign") ? campaigns : "\"\""))
            {
                ConnectTo(service.Url);
                CampaignManager campaign = CampaignManager.instance;
                int complete = 0, none = 0;
                VoidEventHandler onComplete = () => complete++;
                VoidEventHandler onNone = () => none++;
                campaign.CampaignComplete += onComplete;
                campaign.CampaignNone += onNone;
                try
                {
                    // The first call in a session fetches from the server and ends with one
                    // CampaignComplete and one CampaignNone.
                    campaign.ShowOngoingCampaignOnce();
                    Assert.True(Host.RunUntil(() => complete == 1, 600));
                    Assert.Equal(1, none);

                    // Only the running, enabled COIN_SALE is returned. The ended and the disabled
                    // campaigns give null.
                    Assert.NotNull(campaign.GetCampaign(eCampaignId.COIN_SALE));
                    Assert.Null(campaign.GetCampaign(eCampaignId.ELIXIR_SALE));
                    Assert.Null(campaign.GetCampaign(eCampaignId.DIAMOND_SALE));
                    var player = new PlayerDto();
                    // A player with no BEGINNER_SALE entry in CampaignParam has the beginner
                    // campaign. Storing today's date under that key takes it away.
                    Assert.True(campaign.HasBeginnerCampaign(player));
                    player.CampaignParam[eCampaignId.BEGINNER_SALE.ToString()] = day(0);
                    Assert.False(campaign.HasBeginnerCampaign(player));

                    // A second call in the same session completes at once, before any run. Thirty
                    // more runs bring no second getcampaign request.
                    campaign.ShowOngoingCampaignOnce();
                    Assert.Equal(2, complete);
                    Host.Run(30);
                    Assert.Single(service.BodiesTo("getcampaign"));
                }
                finally
                {
                    campaign.CampaignComplete -= onComplete;
                    campaign.CampaignNone -= onNone;
                }
            }
        }
    }
}
