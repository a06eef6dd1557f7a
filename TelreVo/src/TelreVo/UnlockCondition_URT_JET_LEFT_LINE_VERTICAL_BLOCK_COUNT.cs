/*
 * Requires clearing, in order, up to reqCount occupied slots from the first board column that has
 * any. OnCreate collects them by scanning rows from the highest index down, with reqCount capped
 * at 5. Each group removal checks whether the removed group covers the coordinates of the first
 * remaining slot. If it does, that slot is dropped and partial progress is raised, until the list
 * empties and ok is set.
 */
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    //"URT_JET_LEFT_LINE_VERTICAL_BLOCK_COUNT"
    public class UnlockCondition_URT_JET_LEFT_LINE_VERTICAL_BLOCK_COUNT : UnlockCondition
    {
        private int reqCount;
        private bool ok = false;

        List<Slot> slots;

        public UnlockCondition_URT_JET_LEFT_LINE_VERTICAL_BLOCK_COUNT()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
                reqCount = int.Parse(var);

            // Caps the requirement, so a configured 8 collects at most five slots.
            if (reqCount > 5)
                reqCount = 5;

            slots = new List<Slot>(reqCount);

            for (int c = 0; c < HexUtils.Columns; c++)
            {
                int rMax = HexUtils.NumRows(c);
                for (int r = rMax - 1; r >= 0; r--)
                {
                    Slot slot = Stage.Current.Board.GetSlot(c, r);
                    if (slot == null || slot.block == null || slot.block.Id == BlockId.NULL)
                        continue;

                    slots.Add(slot);
                    if (slots.Count >= reqCount)
                        break;
                }

                // Stops at the first column that yields any slot, so later columns are never
                // scanned even when it held fewer than reqCount.
                if (slots.Count > 0)
                    break;
            }

            Stage.Current.Logic.GroupRemovedEvent += OnGroupRemoved;
        }

        public override void Clear()
        {
            Stage.Current.Logic.GroupRemovedEvent -= OnGroupRemoved;
        }

        bool OnGroupRemoved(Group group)
        {
            // If no slot was collected at creation, ok is never set and the condition cannot
            // unlock.
            if (slots.Count <= 0)
                return true;

            Slot slot = slots[0];

            //가장 왼쪽 세로 한 줄의 젯이 지금 지운 그룹에 포함되는지?
            if (group.blocks.Exists(b => b.hc.r == slot.hc.r && b.hc.q == slot.hc.q) == false)
                return true;

            // Only the head slot is matched, so slots must be cleared in the order they were
            // collected.
            slots.RemoveAt(0);
            if (slots.Count <= 0)
                ok = true;
            else
                TriggerPartialConditionMetEvent();

            CheckCondition();

            return true;
        }

        public override void Unlock()
        {
            if (ok == true)
                isUnlocked = true;
        }

		public override float GetCurrentProgress()
		{
			return 0;
		}
    }
}
