/*
 * Settings for a flying UFO: which trigger brings it in and its threshold, appear timing, and a
 * list of flight entries, each giving speed and idle time. StageUFO uses one entry per hit it can
 * take.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
	public class GimmickProps_GBS_UFO_FLYER_00 : GimmickProperties
	{
		public GimmickProps_GBS_UFO_FLYER_00()
		{
		}

		public eUFOTriggerTypeId TriggerType{ get; set; }

		public float TriggerValue{ get; set; }

		public float AppearDelay{ get; set; }

		public float AppearDuration{ get; set; }

		public class FlightProperties
		{
			public FlightProperties()
			{
			}

			public float FlySpeed{ get; set; }

			public float IdleDuration{ get; set; }
		}

		public List<FlightProperties> FlightProps{ get; set; }
	}
}
