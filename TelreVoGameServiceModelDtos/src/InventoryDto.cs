/*
 * Holds a player's currency counters, gacha coins and tickets, owned characters, three boost
 * lists, event shop purchases and running history totals as plain settable properties. The
 * constructor creates all five lists empty, so a fresh inventory can be appended to without null
 * checks, and every int counter starts at 0 by default.
 */
using System.Collections.Generic;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class InventoryDto
    {
        /// <summary>
        /// Only the list properties are set here. Every setter is public, so a deserializer or
        /// caller can still replace any list with null.
        /// </summary>
        public InventoryDto()
        {
            Characters = new List<CharacterDto>();
            CharacterBoosts = new List<BoostDto>();
            PreStageBoosts = new List<BoostDto>();
            DecorationBoosts = new List<BoostDto>();
            EventShopPurchased = new List<string>();
        }

        public int Diamond { get; set; }
        public int Coin { get; set; }

        public int FreeDiamond { get; set; }
        public int FreeCoin { get; set; }
        public int FreeElixir { get; set; }

        public int Elixir { get; set; }
        /// <summary>
        /// A refill time kept as a long tick count, not a DateTime.
        /// </summary>
        public long ElixirRefillTicks { get; set; }

        public int Candy { get; set; }
        public int CandyTicket { get; set; }
        public int CandyAccumulated { get; set; }
        public int Medal { get; set; }
        public int RouletteCoin { get; set; }
        public int RouletteSpinTimes { get; set; }
        public int HeroGachaCoin { get; set; }
        public int MonsterGachaCoin { get; set; }
        public int HeroGachaTicket { get; set; }
        public int MonsterGachaTicket { get; set; }

        public List<CharacterDto> Characters { get; set; }
        public List<BoostDto> CharacterBoosts { get; set; }
        public List<BoostDto> PreStageBoosts { get; set; }
        public List<BoostDto> DecorationBoosts { get; set; }

        public List<string> EventShopPurchased { get; set; }

        public int DiamondHistory { get; set; }
        public int FreeDiamondHistory { get; set; }
        public int ElixirHistory { get; set; }
        public int FreeElixirHistory { get; set; }
        public int CoinHistory { get; set; }
        public int FreeCoinHistory { get; set; }
    }
}
