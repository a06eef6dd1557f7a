/*
 * Builds two fixed roulette tables, normal and premium, from GameDefinitions constants and answers
 * queries about them keyed by spin count. A count of zero selects the normal table and any other
 * count, negative included, selects the premium one. The same rule decides the returned list, the
 * item count, the highest multiplier and the spin cost, which is free for the first spin.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game;
using TelreVo.Game.Shared;

namespace TelreVo.Game.Shared
{
	/** Roulette 아이템 하나 */
	public class RouletteItemProperty
	{	
		public float multiplier;	// 승배.
		public float chance;		// 확률 (0~1)
		public int count;  			// 이 아이템이 화살표 밑에 몇 개가 들가야 하는지.
		                   			// RouletteItemObject는 이 숫자의 배수의 개수만큼 만들어지고
		                   			// 해당 아이템의 개수의 비율대로 랜덤에 당첨됨.
	}

	public class RouletteData
	{
		private List<RouletteItemProperty> NormalItems;
		private List<RouletteItemProperty> PremiumItems;

		public RouletteData()
		{
			// Percent constants are divided by 100 so chance lands in 0..1, and slice counts are
			// cast to int.
			this.NormalItems =
				new List<RouletteItemProperty>()
				{
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_NORMAL_MULTIPLIER_00, chance = GameDefinitions.DEF_ROULETTE_NORMAL_PERCENT_00 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_00 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_NORMAL_MULTIPLIER_01, chance = GameDefinitions.DEF_ROULETTE_NORMAL_PERCENT_01 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_01 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_NORMAL_MULTIPLIER_02, chance = GameDefinitions.DEF_ROULETTE_NORMAL_PERCENT_02 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_02 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_NORMAL_MULTIPLIER_03, chance = GameDefinitions.DEF_ROULETTE_NORMAL_PERCENT_03 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_NORMAL_MINI_SLICE_COUNT_03 },
				};

			this.PremiumItems =
				new List<RouletteItemProperty>()
				{
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_00, chance = GameDefinitions.DEF_ROULETTE_PREMIUM_PERCENT_00 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_00 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_01, chance = GameDefinitions.DEF_ROULETTE_PREMIUM_PERCENT_01 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_01 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_02, chance = GameDefinitions.DEF_ROULETTE_PREMIUM_PERCENT_02 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_02 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_03, chance = GameDefinitions.DEF_ROULETTE_PREMIUM_PERCENT_03 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_03 },
					new RouletteItemProperty() { multiplier = GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_04, chance = GameDefinitions.DEF_ROULETTE_PREMIUM_PERCENT_04 / 100f, count = (int)GameDefinitions.DEF_ROULETTE_PREMIUM_MINI_SLICE_COUNT_04 },
				};
		}

		/// <summary>
		/// Returns the stored list itself, so a caller that edits it changes the table for every
		/// later call.
		/// </summary>
		public List<RouletteItemProperty> GetRouletteItems(int spin_times)
		{
			if(spin_times == 0)
				return this.NormalItems;
			else
				return this.PremiumItems;
		}

		public int GetRouletteItemCount(int spin_times)
		{
			if(spin_times == 0)
				return this.NormalItems.Count;
			else
				return this.PremiumItems.Count;
		}

		/// <summary>
		/// Scans the selected table; since maxValue starts at 0, an empty table or one with only
		/// non-positive multipliers yields 0.
		/// </summary>
		public float GetMaxMulitplier(int spin_times)
		{
			List<RouletteItemProperty> curItems = GetRouletteItems(spin_times);

			float maxValue = 0f;
			for(int i=0; i<curItems.Count; i++)
			{
				if(curItems[i].multiplier > maxValue)
				{
					maxValue = curItems[i].multiplier;
				}
			}
			
			return maxValue;
		}



		public int GetRouletteCost(int spin_times, int cur_roulette_coin)
		{
			if(spin_times == 0)
			{
				// 맨 첨은 무료..
				return 0;
			}
			else
			{
				// Later spins cost cur_roulette_coin times the first premium multiplier over 900,
				// rounded half to even by Math.Round; for example 900 coins with a multiplier of 2
				// cost 2, and 450 coins with a multiplier of 1 give 0.5, which rounds to 0.
				return System.Convert.ToInt32( System.Math.Round((cur_roulette_coin * GameDefinitions.DEF_ROULETTE_PREMIUM_MULTIPLIER_00 / 900f)) );
			}
		}
	}
}
