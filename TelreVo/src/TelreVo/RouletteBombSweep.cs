/*
 * Waits out a delay, then removes every block in sweepTargets as one group handed to the board,
 * and finishes on that same tick.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class RouletteBombSweep
        : StageElement
    {
        public float delayDuration { get; set; }
        public List<Slot> sweepTargets { get; set; }

        public override bool Tick(float dt)
        {
            // For example, a delay of 0.5 with dt 0.2 becomes 0.3, 0.1 and then −0.1 over three
            // ticks, and the removal runs on the fourth tick.
            if (delayDuration > 0f)
            {
                delayDuration -= dt;
                return false;
            }

            var remover = new BlockRemover();
            remover.Initialize(
                new List<Group>()
                    {
                        CreateBlockGroup(),
                    },
                false,
                0,
                BlockRemover.Options.NONE
            );

            Stage.Current.Board.AddBlockRemover(remover);
            return true;
        }

        private Group CreateBlockGroup()
        {
            var group = new Group { blocks = new List<BlockInfo>() };
            for (int i = 0; i < sweepTargets.Count; ++i)
            {
                // Every target gets the same 0.2 value. sweepTargets must be set before the delay
                // ends.
                var blockInfo = new BlockInfo(sweepTargets[i], 0.2f);
                group.blocks.Add(blockInfo);
            }

            return group;
        }
    }
}
