/*
 * Settings for a secret monster wave: an unlock condition given as a type plus json, and a list of
 * monsters, each with id, level, skill level and radius.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;

namespace TelreVo
{
	public class GimmickProps_GBS_SECRET_WAVE_00 : GimmickProperties
	{
		public GimmickProps_GBS_SECRET_WAVE_00()
		{
		}

		public class Monster
		{
			public Monster()
			{
			}

			public eCharacterId Id{ get; set; }

			public int Level{ get; set; }

			public int SkillLevel{ get; set; }

			public int Radius{ get; set; }
		}

		public eUnlockRequireType UnlockType { get; set; }

		public string UnlockPropsJson { get; set; }

		public List<Monster> Monsters{ get; set; }
	}
}
