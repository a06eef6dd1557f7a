/*
 * Holds the stamps a player has achieved.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StampDto
    {
        public List<StampItem> achieved { get; set; }

        /// <summary>
        /// Starts achieved as an empty list, so callers can add to it without a null check.
        /// </summary>
        public StampDto()
        {
            achieved = new List<StampItem>();
        }
    }
}
