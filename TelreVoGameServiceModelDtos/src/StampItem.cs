/*
 * One stamp: its star amount and its claim time as a 64-bit tick count.
 */
using System;

namespace TelreVo.Game.ServiceModel.Dtos
{
    public class StampItem
    {
        public int StarAmount { get; set; }
        public Int64 ClaimTicks { get; set; }
    }
}
