/*
 * Plain data holder pairing a slot resource with its probability and its current and previous
 * counts.
 */
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class DropSlotResource
    {
        public StageSlotResource SlotResource { get; set; }
        public int Probability { get; set; }

        public int Count { get; set; }
        public int PrevCount { get; set; }

        public DropSlotResource()
        {
        }
    }
}
