/*
 * Sets the rules for a bonus stage: it ends when the play timer finishes, always counts as
 * cleared, drops blocks, shows the match streak counter, and turns off fever and the last-hit
 * effect. During slot setup, coin bags and big coins past their configured caps become plain
 * coins.
 */
using TelreVo.Game.Shared;
using System;
using UnityEngine;

namespace TelreVo
{
	public class BonusStageRules : StageRules
	{
		public override bool IsStageDone()
		{
			Stage current = Stage.Current;
			return current.PlayTimer.IsFinished;
		}

		public override bool IsStageCleared()
		{
			return true;
		}

		public override bool IsBlockDroppingEnabled()
		{
			return true;
		}

		public override bool ShowLastHitEffect()
		{
			return false;
		}

		public override bool DisplayMatchStreakCounter()
		{
			return true;
		}

		public override bool AllowFever()
		{
			return false;
		}

		public override void OnSetupSlots(Stage stage)
		{
			Board board = stage.Board;
			// FindAll keeps board slot order, so the first matches found keep their special
			// visual.
			Slot[] coinBagSlots = Array.FindAll<Slot>(board.Slots, (Slot s) => this.CheckCoinVisualType(s, eCoinVisualType.COIN_BAG));
			Slot[] bigCoinSlots = Array.FindAll<Slot>(board.Slots, (Slot s) => this.CheckCoinVisualType(s, eCoinVisualType.BIG_COIN));
			// Starts at the cap, so with a cap of 2 and 5 bags, indices 2 to 4 become plain coins.
			// With fewer bags than the cap, nothing changes.
			int coinBagIndex = (int)GameDefinitions.DEF_STAGE_BONUS_COIN_BAG_MAX_COUNT;
			while (coinBagIndex < coinBagSlots.Length)
			{
				CoinBlock coinBlock = coinBagSlots[coinBagIndex].block as CoinBlock;
				coinBlock.SetVisual(eCoinVisualType.COIN);
				coinBagIndex++;
			}
			int i = (int)GameDefinitions.DEF_STAGE_BONUS_COIN_BIG_MAX_COUNT;
			while (i < bigCoinSlots.Length)
			{
				CoinBlock bigCoinBlock = bigCoinSlots[i].block as CoinBlock;
				bigCoinBlock.SetVisual(eCoinVisualType.COIN);
				i++;
			}
		}

		/// <summary>
		/// Matches only coin blocks with the given visual. A null slot, an empty slot or a block of
		/// another type gives false.
		/// </summary>
		private bool CheckCoinVisualType(Slot s, eCoinVisualType visual_type)
		{
			if (s == null || s.block == null || s.block.Type != BlockType.BTY_COIN)
			{
				return false;
			}
			CoinBlock coinBlock = s.block as CoinBlock;
			return !(coinBlock == null) && coinBlock.VisualType == visual_type;
		}
	}
}
