/*
 * One charge segment of a SkillBar, holding main and auto gauge values and their normalized 0 to 1
 * fill ratios.
 */
using UnityEngine;

namespace TelreVo
{
	public class SkillRank
	{
		
		public bool UseGems { get; set;}
		public bool IsAvailable { get; set;}
		public int Rank { get; set;}
		public float Power { get; set;}
		public float MaxPower { get; set;}
		public float ReqPower { get; set;}

		public float NormalizedPower
		{
			get
			{
				// For example, Power 50 and MaxPower 200 give 0.25. A MaxPower of zero or below
				// yields 0.
				return MaxPower > 0f ? Mathf.Clamp(Power / MaxPower, 0f, 1f) : 0f;
			}
		}
		
		public float AutoPower { get; set;}
		public float AutoMaxPower { get; set;}
		public float AutoReqPower { get; set;}

		public float AutoNormalizedPower
		{
			get
			{
				return AutoMaxPower > 0f ? Mathf.Clamp(AutoPower / AutoMaxPower, 0f, 1f) : 0f;
			}
		}
	}
}
