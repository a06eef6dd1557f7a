using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace TelreVo.Tests
{
    /// <summary>
    /// The screens part: the panel transitions that GuiManager waits on.
    /// </summary>
    [Collection("Host")]
    public class UIScreensTests
    {
        static UITransition Step(string name, Transform parent, List<string> log)
        {
            var step = new GameObject(name).AddComponent<UITransition>();
            step.transform.parent = parent;
            step.evOnTransitionIn += () => log.Add(name + " in");
            step.evOnTransitionOut += () => log.Add(name + " out");
            return step;
        }

        [Fact]
        public void TransitionChainEntersInOrderAndLeavesBackward()
        {
            Host.Reset();
            var log = new List<string>();
            var chain = new GameObject("chain").AddComponent<UITransitionChain>();
            UITransition first = Step("first", chain.transform, log);
            UITransition second = Step("second", chain.transform, log);
            chain.transitionList.Add(first);
            chain.transitionList.Add(second);
            chain.evOnTransitionIn += () => log.Add("chain in");
            chain.evOnTransitionOut += () => log.Add("chain out");

            chain.TransitIn();
            Host.Frame();
            Assert.Equal(UITransition.State.transitionIn, first.curState);
            Assert.Equal(UITransition.State.done, second.curState);

            Assert.True(Host.RunUntil(() => chain.curState == UITransition.State.done, 200));
            Assert.Equal(new[] { "first in", "second in", "chain in" }, log);

            log.Clear();
            chain.TransitOut();
            Assert.True(Host.RunUntil(() => chain.curState == UITransition.State.done, 200));
            Assert.Equal(new[] { "second out", "first out", "chain out" }, log);
            Assert.False(chain.gameObject.activeSelf);
        }
    }
}
