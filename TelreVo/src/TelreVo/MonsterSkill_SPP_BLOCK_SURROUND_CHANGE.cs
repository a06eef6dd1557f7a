/*
 * Turns every hero block on the board into a fresh random block when the skill fires. Activate
 * shakes the monster and spawns a dust effect. Because the timer starts at 0, the first active
 * Tick swaps the blocks, plays a large explosion with a camera shake and ends the skill.
 */
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    /// <summary>
    /// ROTATE
    /// BLOCK_SURROUND_CHANGE right after activation
    /// </summary>
    public class MonsterSkill_SPP_BLOCK_SURROUND_CHANGE : MonsterSkill
    {
        public GameObject dustVfx;
        private float timer;

        public MonsterSkill_SPP_BLOCK_SURROUND_CHANGE() : base()
        {
        }

        public override void OnCreate(StageMonster monster, SkillProperties props, int level)
        {
            base.OnCreate(monster, props, level);
        }

        public override void Activate()
        {
            base.Activate();

            Monster.shakeRange = 5f;
            Vector3 pos = Monster.Position;
            pos.z = UIDepthDefinition.StageElements;
            ObjectPool.Instance.SpawnObject(dustVfx, pos, null, null);

            // Zero means the change runs on the next active Tick, because the countdown is already
            // at or below 0.
            timer = 0f;
        }

        public override void Tick(float dt)
        {
            if (!IsActive)
                return;
            
            base.Tick(dt);

            timer -= dt;
            if (timer > 0f)
                return;

            IsActive = false;

            ChangeBlocks();
            Vector3 pos = Monster.Position;
            pos.z = UIDepthDefinition.StageElements + 1f;
            Transform fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, pos, null, null).transform;
            fx.localScale = new Vector3(5f, 5f, 1f);
            BoardVfx.Instance.cameraShake.Shake(4f, 0.4f);
        }
        
        private void ChangeBlocks()
        {
            Slot[] slots = Stage.Current.Board.Slots;
            foreach (Slot slot in slots)
                ChangeBlock(slot);

            // The sounds play once per activation, however many blocks were replaced.
            AudioUtils.FireCustomEvent("BlockConnect");
            AudioUtils.FireCustomEvent("RankResultOvertake1");
            AudioUtils.FireCustomEvent("GachaInstallmentBounce");
            AudioUtils.FireCustomEvent("LockBlockSpawn2");
            AudioUtils.FireCustomEvent("CleanerBombVacuum");
        }

        private void ChangeBlock(Slot slot)
        {
            // Locked slots and locked blocks keep their block.
            if (null == slot || slot.isLocked || null == slot.block || slot.block.IsLocked)
                return;

            if (slot.block.Type != BlockType.BTY_HERO)
                return;

            bool forceCreate = false;
            // The old block is freed only after a replacement is allocated, so a failed allocation
            // leaves the slot as it was.
            Block newBlock = Stage.Current.Logic.AllocateRandomBlock(slot.Position, 0f, ref forceCreate);
            if (null == newBlock)
                return;

            BlockPool.Instance.Free(slot.block);
            // Links both ways, so the slot and the new block point at each other.
            slot.block = newBlock;
            newBlock.Slot = slot;
        }
    }
}
