/*
 * A large gimmick block that fills its neighbouring slots with locked child blocks carrying its
 * own id and attributes. It counts bomb detonations landing within radius 1 of its hex, shows
 * crack visuals, and after ReqBombCount bombs hands itself and its children to a BlockRemover.
 * When that removal reaches OnRemoved, the hero is enlarged and its attack power multiplied, any
 * children still listed are freed, and an optional configured block is spawned. Initialize
 * subscribes OnBombDetonate to BombDetonateEvent and OnFree unsubscribes it, so the two must stay
 * paired.
 */
using System;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Collections.Generic;

namespace TelreVo
{
    public class BigHeroBlock : HeroBlock
    {
        public GameObject smallCracks;
        public GameObject bigCracks;

        /// <summary>
        /// Count of bombs counted so far; Initialize also sets it back to zero.
        /// </summary>
        int numBombs = 0;
        static Vector3 BlockScale = new Vector3(2.5f, 2.5f, 1f);
        static Vector3 HeroScale = new Vector3(3f, 3f, 1f);
        /// <summary>
        /// World-space offsets of the two break effects spawned for every counted bomb, added to
        /// this block's position.
        /// </summary>
        static Vector3 BreakFxOffset0 = new Vector3(-108, 60, 0);
        static Vector3 BreakFxOffset1 = new Vector3(92, -77, 0);

        public BigHeroBlock()
        {
            Type = BlockType.BTY_BIG_BLOCK;
        }

        BlockProps_BTY_BIG_BLOCK BlockProps
        {
            get { return (BlockProps_BTY_BIG_BLOCK)Props; }
        }

        /// <summary>
        /// Child blocks created by AddChildBlocks in the neighbour slots; Break empties this list
        /// after putting them into its removal group.
        /// </summary>
        List<Block> Blocks { get; set; }

        /// <summary>
        /// Forces isGimmick on the incoming props before base.Initialize, then turns off matching,
        /// swapping, dragging and selecting and locks the block, so bombs counted in OnBombDetonate
        /// are the way it gets broken. Children are built for radius 1 around its own slot, and the
        /// bomb handler is subscribed here and removed in OnFree.
        /// </summary>
        public override void Initialize(BlockId id, BlockProperties props)
        {
            props.isGimmick = true;
            id = RemapSpecialId(id);
            base.Initialize(id, props);

            IdleScale = BlockScale;
            sprite.transform.localScale = IdleScale;
            IsMatchingEnabled = false;
            AllowFallThrough = true;
            CanSwap = false;
            CanDetonate = false;
            CanDrag = false;
            CanDrop = false;
            CanSelect = false;
            CanBeTakenByMonster = false;
            IsLocked = true;
            Hero.face.transform.localScale = HeroScale;
            AddChildBlocks(Slot.hc, 1);
            numBombs = 0;
            Stage.Current.Logic.BombDetonateEvent += OnBombDetonate;
       }

        /// <summary>
        /// Targets are chosen on the group before base.OnRemoved runs, and the hero is held in a
        /// local that the later steps use. The big-hero scale is HeroScale times 0.6, giving (1.8,
        /// 1.8, 0.6); with PowerMultiplier 2, an attack power of 10 becomes 20.
        /// </summary>
        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            var stageHero = Hero;

            group.ChooseTargets();
            base.OnRemoved(group, blockIndex, subBlockIndex);

            stageHero.SetBigHero(HeroScale*0.6f);

            {   // power modifier
                stageHero.AttackPower *= BlockProps.PowerMultiplier;
                stageHero.additionalAttackAudio = "SuperBlockAttackHit";
            }
            {   // add score
                Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_BIG_BLOCK);
            }
            {   // free extra blocks
                // When removal came through Break, Blocks was already cleared there, so this loop
                // frees nothing in that case.
                for (int i = 0; i < Blocks.Count; i++)
                {
                    Block b = Blocks[i];

                    Stage.Current.Board.FreeBlock(b);
                }
            }

            // Runs last, after the hero, score and child cleanup.
            SpawnInternalBlock();
        }

        public override void OnFree()
        {
            base.OnFree();
            Stage.Current.Logic.BombDetonateEvent -= OnBombDetonate;
        }

        void UpdateFaceColor(Color faceColor)
        {
            if (Hero != null && Hero.face != null)
                Hero.face.color = faceColor;
        }

        /// <summary>
        /// Starts from the hex that GetNeighbourRadius returns and walks radius steps in each of
        /// the MaxNeighbours directions, so it visits MaxNeighbours times radius cells; with radius
        /// 1 that is one cell per direction. Each visited slot has its block freed and replaced by
        /// an empty pooled block carrying this block's Attributes and Id, locked, non-matching and
        /// parented to this block. The slot is then locked. Missing or already locked slots are
        /// skipped and get no child.
        /// </summary>
        void AddChildBlocks(HexCoord centerHc, int radius)
        {
            Blocks = new List<Block>();
            var board = Stage.Current.Board;
            var hc = HexUtils.GetNeighbourRadius(centerHc, 4, radius);
            for (int dir = 0; dir < HexUtils.MaxNeighbours; dir++)
            {
                for (int i = 0; i < radius; i++, hc = HexUtils.GetNeighbour(hc, dir))
                {
                    var slot = board.GetSlot(hc);
                    if (slot == null || slot.isLocked)
                        continue;

                    var block = slot.block;
                    BlockPool.Instance.Free(block);
                    block = BlockPool.Instance.Allocate(BlockType.NULL, BlockId.NULL, slot.Position, null, true);
                    block.Attributes = Attributes;
                    block.Id = Id;
                    block.IsMatchingEnabled = false;
                    block.IsLocked = true;

                    Blocks.Add(block);
                    block.ParentBlock = this;
                    slot.isLocked = true;
                    slot.block = block;
                    block.Slot = slot;
                }
            }
        }

        /// <summary>
        /// Receives every bomb detonation on the board; it returns without counting when meta or
        /// its Detonator is null, or when the detonator is not within radius 1 of this block's hex.
        /// With ReqBombCount 3, the first counted bomb shows small cracks, the second swaps them
        /// for big cracks, and the third calls Break. Crack sound and both break effects play on
        /// every counted bomb, including the one that breaks it.
        /// </summary>
        void OnBombDetonate(Slot slot, DamageMetadata meta)
        {
            if (meta == null)
                return;

            var detonator = meta.Detonator;
            if (detonator == null)
                return;

            if (!BombHelper.IsInRadius(detonator, Slot.hc, 1))
                return;

            numBombs++;
            if (numBombs == 1)
            {
                smallCracks.SetActive(true);
            }
            else if (numBombs == 2)
            {
                smallCracks.SetActive(false);
                bigCracks.SetActive(true);
            }

            AudioUtils.FireCustomEvent("BlockCrack"); 

            BreakFx(cachedTransform.position + BreakFxOffset0);
            BreakFx(cachedTransform.position + BreakFxOffset1);

            if (numBombs < BlockProps.ReqBombCount)
                return;

            Break(meta);
        }

        /// <summary>
        /// Builds one group with this block's own slot first and then each child's slot, all with
        /// delay 0. It queues that group on the board as a BlockRemover with 0.25 and no options,
        /// passing meta along. If no slot exists at this block's world position, nothing is queued
        /// and the children stay listed.
        /// </summary>
        public void Break(DamageMetadata meta)
        {
            // break
            var hc = HexUtils.WorldToHex(this.Position);
            var slot = Stage.Current.Board.GetSlot(hc);
            if (null == slot)
                return;

            var rGroups = new List<Group>();

            // sets the hero first then adds the child blocks
            var newGroup = new Group();
            newGroup.id = BlockId.NULL;
            newGroup.blocks = new List<BlockInfo>(1);
            var main = new BlockInfo(slot, 0f);
            newGroup.blocks.Add(main);
            for (int i = 0; i < Blocks.Count; i++)
            {
                Block b = Blocks[i];
                newGroup.blocks.Add(new BlockInfo(b.Slot, 0f));
            }
            // Cleared here so OnRemoved later does not free children that the remover already
            // holds.
            Blocks.Clear();
            rGroups.Add(newGroup);

            // add blocks to board
            var board = Stage.Current.Board;

            var remover = new BlockRemover() {meta = meta};
            remover.Initialize(rGroups, true, 0.25f, BlockRemover.Options.NONE);
            board.AddBlockRemover(remover);

            AudioUtils.FireCustomEvent("SuperBlockBreak"); 
        }

        public void BreakFx(Vector3 position)
        {
            // The effect is pushed 10 units back along z so that it sits in front of the board,
            // and it is tinted with the colour configured for this block's id.
            var fx = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBreakBlock, position + Vector3.forward * -10);
            var color = GameConfig.Instance.GetBlockIdColor(Id);
            fx.GetComponent<IceBreak>().SetColor(color);
            AudioUtils.FireCustomEvent("iceBreak"); 
        }

        /// <summary>
        /// Does nothing when no internal block is configured or the target hex has no slot.
        /// SpawnDirection 0 targets this block's own hex, and values 1 to 6 pick neighbour
        /// direction SpawnDirection minus 1; for example, 3 uses direction 2. The new block is
        /// built from its stored type, id and props JSON. It is placed in the slot, which is
        /// unlocked in both its locked flags. IsInPlace is set to false on the block.
        /// </summary>
        private void SpawnInternalBlock()
        {
            if (BlockProps.Block == null)
                return;

            var originHc = HexUtils.WorldToHex(this.Position);
            var hc = BlockProps.SpawnDirection == 0 ? originHc : HexUtils.GetNeighbour(originHc, BlockProps.SpawnDirection - 1);
            var slot = Stage.Current.Board.GetSlot(hc);
            if (null == slot)
                return;

            var block = BlockPool.Instance.Allocate(BlockProps.Block.Type, 
                BlockProps.Block.Id, 
                slot.Position,
                BlockProperties.Create(BlockProps.Block.Type, BlockProps.Block.PropsJson),
                true);
            slot.block = block;
            slot.block.Slot = slot;
            slot.isLocked = false;
            block.IsInPlace = false;
            slot.isRecursiveLocked = false;
        }
    }
}
