using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// The services part: jobs on the engine stand-in's frame loop, the input replay buffer.
    /// </summary>
    [Collection("Host")]
    public class ServicesTests
    {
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

            Job job = JobManager.CreateAndStart(Steps("a", 100, log));
            Job child = job.createAndAddChildJob(Steps("child", 5, log));
            job.jobComplete += (j, k) => killed = k;
            Host.Run(3);
            int stepped = log.Count;
            Assert.True(stepped > 0);

            JobManager.Pause();
            Host.Run(5);
            Assert.Equal(stepped, log.Count);

            JobManager.Unpause();
            Host.Run(2);
            Assert.True(log.Count > stepped);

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
            var recorder = new ActionBuffer(null);
            recorder.WriteTouchInput(new DrTouch { fingerId = 1, phase = TouchPhase.Began, position = new Vector2(10.7f, 20f), worldPosition = new Vector3(1, 2, 3), beganTime = 0.5f }, 2);
            recorder.WriteTouchInput(new DrTouch { fingerId = 2, phase = TouchPhase.Moved, position = new Vector2(-5f, 7f) }, 2);
            recorder.WriteTouchInput(new DrTouch { fingerId = 1, phase = TouchPhase.Ended, position = new Vector2(30f, 40f) }, 5);

            var player = new ActionBuffer(recorder.GetBuffer());
            var replayed = new Dictionary<int, List<DrTouch>>();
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
            Assert.Equal(3, replayed[0].Count + replayed[1].Count + replayed[2].Count + replayed[3].Count + replayed[4].Count + replayed[5].Count + replayed[6].Count + replayed[7].Count);
            Assert.Equal(TouchPhase.Began, replayed[2][0].phase);
            Assert.Equal(new Vector2(10f, 20f), replayed[2][0].position);
            Assert.Equal(new Vector3(1, 2, 3), replayed[2][0].worldPosition);
            Assert.Equal(0.5f, replayed[2][0].beganTime);
            Assert.Equal(2, replayed[2][1].fingerId);
            Assert.Equal(TouchPhase.Ended, replayed[5][0].phase);
        }
    }
}
