/*
 * For a time set by rank parameter 0, touching a slot removes its block outright if it is an
 * element block that can detonate, firing its removal callbacks and a double-size bomb effect.
 * Tick counts the time down, then unsubscribes the touch handler and deactivates.
 */
using UnityEngine;

using TelreVo.Game.Shared;

namespace TelreVo
{
    public class Skill_SPP_JET_ACTION_TAP : Skill
    {
        float timer;

        Group tmpGroup = new Group();

        public Skill_SPP_JET_ACTION_TAP(SkillProperties props, int level) : base (props, level)
        {
            // Starts negative; Activate sets the real time.
            timer = -1;
        }

        
        public override void Activate(int rank, HexCoord lastBlockHc)
        {
            base.Activate(rank, lastBlockHc);
            timer = GetParam(rank, 0).GetFloat();

            var logic = Stage.Current.Logic;
            // Removing before adding keeps a single subscription if Activate runs again while the
            // handler is attached.
            logic.TouchSlotEvent -= OnTouchSlot;
            logic.TouchSlotEvent += OnTouchSlot;
        }

        public override void Tick(float dt)
        {
            if (IsActive == false)
                return;
            
            base.Tick(dt);

            timer -= dt;
            if (timer <= 0)
            {
                Stage.Current.Logic.TouchSlotEvent -= OnTouchSlot;
                Deactivate();
                return;
                
            }
        }

        void OnTouchSlot(Slot slot)
        {
            var board = Stage.Current.Board;
            
            // 필드에서 드래그 중이면 취소.
            board.EndDragInput();
            
            if (null == slot || slot.isLocked || null == slot.block)
                return;

            var block = slot.block;

            if (block.CanDetonate == false)
                return;

            if (StageLogic.IsElementBlockId(block.Id) == false)
                return;
            
            // Callbacks use a shared scratch group, then run once per match streak bonus with
            // indices 0, 1 and so on; a bonus of 2 adds two calls.
            block.OnRemoved(tmpGroup, 1, 0);
            
            for (var i = 0; i < block.MatchStreakBonus; i++)
                block.OnRemovedMatchStreak(tmpGroup, 1, i);

            board.FreeBlock(block);
            
            var vfx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, block.Position);
            var vfxTrans = vfx.transform;
            vfxTrans.localScale = Vector3.one * 2;
        }
    }
}
