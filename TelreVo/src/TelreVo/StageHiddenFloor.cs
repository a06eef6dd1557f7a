/*
 * Manages a hidden floor tile under one hex that is uncovered by removing blocks on that hex.
 * Initialize subscribes OnBlockRemoved to the stage logic's block-removed event, and each removal
 * on this hex lowers hp and swaps the sprite. At zero hp the handler unsubscribes, locks the slot
 * with a temporary fire hero block and starts bombGlowTime. Tick then runs two timed phases: after
 * one second it adds a glow and a sound, and half a second later it frees the temporary block,
 * unlocks the slot, plays an explosion, tells the stage logic and reports done.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class StageHiddenFloor : StageElement
    {
        public SpriteRenderer floorVisual;
        public Sprite[] allSprites;

        /// <summary>
        /// Removals left before the floor clears. SetHp also uses it to choose the sprite.
        /// </summary>
        private int hp = 1;
        private Slot slot;
        private Block fakeBlock;
        private bool IsDone { get; set; }
        /// <summary>
        /// Countdown of the first reveal phase. When it runs out, showTime starts the second phase.
        /// </summary>
        private float bombGlowTime;
        private float showTime;

        public override void Initialize(params object[] args)
        {
            base.Initialize();
            this.IsDone = false;
            
            gameObject.SetActive(true);

            this.PersistOnStageDone = true;
            this.AutoRemoveByTick = false;

            Stage.Current.Logic.BlockRemovedEvent += OnBlockRemoved;
        }

        public void SetHp(int floor_hp)
        {
            hp = floor_hp;

            // The sprite index is hp - 1 clamped into the array. For example, hp 0 uses the first
            // sprite, and hp 5 with three sprites uses the last.
            int index = hp - 1;

            if (index < 0)
                index = 0;
            if (index >= allSprites.Length)
                index = allSprites.Length - 1;

            floorVisual.sprite = allSprites[index];
        }

        public override void Shutdown()
        {
            // Removing a handler that was already removed at zero hp does nothing, so this also
            // works after the floor has cleared.
            Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;
        }

        public override bool Tick(float dt)
        {
            base.Tick(dt);

            if (bombGlowTime > 0)
            {
                bombGlowTime -= dt;
                if (bombGlowTime <= 0)
                {
                    showTime = .5f;
                    AudioUtils.FireCustomEvent("SecretFloorClear00");

                    fakeBlock.BombGlow = ObjectPool.Instance.SpawnObject(
                            BoardVfx.Instance.bombGlow,
                            this.transform.position + Vector3.forward * UIDepthDefinition.BombGlow,
                            null, null);
                }
            }

            if (showTime > 0)
            {
                showTime -= dt;
                if (showTime <= 0)
                {
                    IsDone = true;
                    // The slot lock, the glow and the temporary block are all undone before the
                    // stage logic is notified.
                    fakeBlock.Slot.isLocked = false;
                    ObjectPool.Instance.ReleaseObject(fakeBlock.BombGlow);
                    fakeBlock.BombGlow = null;
                    BlockPool.Instance.Free(fakeBlock);
                    fakeBlock = null;
                    ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombSplode, this.transform.position + Vector3.forward * UIDepthDefinition.BombGlow);
                    AudioUtils.FireCustomEvent("SecretFloorClear01");
                    Stage.Current.Logic.OnHiddenFloorRemoved();
                }
            }

            return IsDone;
        }

        private void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
        {
            HexCoord hc = HexUtils.WorldToHex(block.Position);

            // Only removals whose block position maps to this element's hex count.
            if (hc == this.Hc)
            {
                SetHp(hp - 1);

                if (hp <= 0)
                {
                    // Unsubscribing first stops later removals on this hex from lowering hp any
                    // further.
                    Stage.Current.Logic.BlockRemovedEvent -= OnBlockRemoved;

                    bombGlowTime = 1;

                    // The slot is looked up from this element's world position and given a pooled
                    // fire hero block, so it holds a locked block until Tick frees it.
                    slot = Stage.Current.Board.GetSlot(HexUtils.WorldToHex(this.transform.position));
                    fakeBlock = BlockPool.Instance.Allocate(BlockType.BTY_HERO, BlockId.BBS_FIRE, slot.Position);

                    slot.isLocked = true;
                    slot.block = fakeBlock;
                    fakeBlock.Slot = slot;

                    Stage.Current.AddGimmickScore(eGimmickId.GBS_HIDDEN_FLOOR_00);
                }
            }
        }
    }
}
