using TelreVo.Game.Shared;
using Xunit;

namespace TelreVo.Tests
{
    public class SkillsTests
    {
        [Fact]
        public void GimmickPropsAreTheClassNamedAfterTheGimmickIdOrTheNullProps()
        {
            // Without json the props class is made by name in Assembly-CSharp; with json it is read
            // into that class.
            Assert.IsType<GimmickProps_GBS_SWITCH_FLOOR_00>(GimmickProperties.Create(eGimmickId.GBS_SWITCH_FLOOR_00));
            var ufo = Assert.IsType<GimmickProps_GBS_UFO_FLYER_00>(GimmickProperties.Create(eGimmickId.GBS_UFO_FLYER_00,
                "{\"TriggerType\":\"TRIGGER_JET_COUNT\",\"TriggerValue\":12,\"FlightProps\":[{\"FlySpeed\":3.5,\"IdleDuration\":1}]}"));
            Assert.Equal(eUFOTriggerTypeId.TRIGGER_JET_COUNT, ufo.TriggerType);
            Assert.Equal(12f, ufo.TriggerValue);
            Assert.Equal(3.5f, Assert.Single(ufo.FlightProps).FlySpeed);

            // A block gimmick has no props class: it gets the NULL props.
            Assert.IsType<GimmickProps_NULL>(GimmickProperties.Create(eGimmickId.BTY_GMK_LOCK));
        }
    }
}
