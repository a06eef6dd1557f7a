/*
 * Fires a champagne cork across the hex board in one of six directions and clears the blocks in
 * its path. Initialize orients the bottle, spawns the bottle and cork effects, and at once builds
 * a single timed removal group. That group holds each detonatable block on the line from the
 * cork's start hex to the grid edge. Tick only moves the cork and steps currHc one hex per hex
 * height of travel. It finishes when the coordinate leaves the grid or when Shutdown has cleared
 * the bottle sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class StageChampagneElement
        : StageElement
    {
        public static StageChampagneElement Create(Vector3 from, int hexDir, Sprite bottleSprite, Sprite corkSprite)
        {
            var stageChampagne = (StageChampagneElement)Stage.Current.AddElement(BlockPool.Instance.stageChampagne, from);
            stageChampagne.Initialize(hexDir, bottleSprite, corkSprite);

            return stageChampagne;
        }

        public float speed;
        public SpriteRenderer bottle;
        public SpriteRenderer cork;
        public SpriteRenderer corkAnchor;

        private HexCoord currHc;
        private int hexDir;
        private float timer;
        private Vector3 velocity;
        private Transform cachedTransform;

        public void Initialize(int hexDir, Sprite bottleSprite, Sprite corkSprite)
        {
            corkAnchor.gameObject.SetActive(false);
            // A negative hexDir picks a random direction, and the clamp keeps any value in 0–5.
            this.hexDir = Mathf.Clamp((hexDir < 0 ? Stage.Current.Rand.RangeInt(0, 6) : hexDir), 0, 5);
            // Direction 0 gives −60°, which turns Vector3.up clockwise to about (0.87, 0.5). Each
            // higher direction turns a further 60° clockwise.
            float angle = 60f * (-this.hexDir - 1);
            var direction = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;

            gameObject.SetActive(true);

            var originPosition = gameObject.transform.position;
            originPosition.z = UIDepthDefinition.SkillScreenVfx;

            gameObject.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
            gameObject.transform.position = originPosition;

            cachedTransform = cork.transform;
            // The cork starts at its anchor, copying both the world and the local position.
            cachedTransform.position = corkAnchor.transform.position;
            cachedTransform.localPosition = corkAnchor.transform.localPosition;
            bottle.sprite = bottleSprite;

            velocity = direction * speed;
            var currentPosition = cachedTransform.position;
            currentPosition.z = UIDepthDefinition.SkillScreenVfx;
            cachedTransform.position = currentPosition;

            this.currHc = HexUtils.WorldToHex(cachedTransform.position);
            // Starting at zero makes the first Tick step to the next hex at once.
            this.timer = 0f;

            var bottleTransform = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxChampagneBottle, currentPosition).transform;
            bottleTransform.localRotation = gameObject.transform.localRotation;
            
            var corkTransform = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxChampagneCork, currentPosition).transform;
            // The cork effect is parented to the cork, so it travels with it.
            corkTransform.parent = cachedTransform;
            corkTransform.localPosition = Vector3.zero;
            corkTransform.localRotation = cachedTransform.localRotation;

            InitializeBlockRemover(currHc, this.hexDir, speed);
        }

        public override void Shutdown()
        {
            bottle.sprite = null;
            cork.sprite = null;
        }

        public override bool Tick(float dt)
        {
            // Shutdown clears this sprite, which ends the element on its next tick.
            if (null == bottle.sprite)
            {
                return true;
            }
            
            cachedTransform.position += velocity * dt;
            
            timer -= dt;
            if (timer > 0f)
            {
                return false;
            }

            // Adds the time needed to cross one hex height. For example, with a hex height of 100
            // and a speed of 1000, the coordinate advances every 0.1 s. This is the same value
            // used as each block's clear delay.
            timer += (HexUtils.Height / speed);
            currHc = HexUtils.GetNeighbour(currHc, hexDir);

            if (HexUtils.IsOutsideGrid(ref currHc))
            {
                return true;
            }

            return false;
        }

        private void InitializeBlockRemover(HexCoord startHc, int dir, float detonationSpeed)
        {
            var olist = new List<HexCoord>();
            var hc = startHc;

            // Collects each in-grid hex from the start outward along dir.
            while (!HexUtils.IsOutsideGrid(ref hc))
            {
                olist.Add(hc);
                hc = HexUtils.GetNeighbour(hc, dir);
            }

            if (olist.Count == 0)
            {
                return;
            }

            // One hex height divided by the speed gives the per-block delay.
            InitializeDetonator(olist, HexUtils.Height / detonationSpeed);
        }

        private void InitializeDetonator(List<HexCoord> hexCoords, float clearDelaySeconds)
        {
            var board = Stage.Current.Board;
            var groups = new List<Group>();

            Group group = null;
            group = new Group
            {
                id = 0,
                blocks = new List<BlockInfo>(15),
            };

            for (var i = 0; i < hexCoords.Count; ++i)
            {
                var hc = hexCoords[i];
                var slot = board.GetSlot(hc.q, hc.r);

                // Cells are skipped when there is no slot, the slot is already locked, the slot is
                // empty, the block cannot detonate or the block is not in place.
                if (null == slot || slot.isLocked)
                {
                    continue;
                }

                var block = slot.block;
                if (null == block)
                {
                    continue;
                }

                if (null != block && !block.CanDetonate)
                {
                    continue;
                }

                if (!block.IsInPlace)
                {
                    continue;
                }

                var slotVisual = slot.visual;
                slotVisual.Show(false, true);

                // A block whose object is inactive goes back to the pool and its slot is reset,
                // instead of the block joining the group.
                if (!block.gameObject.activeSelf)
                {
                    BlockPool.Instance.Free(block);
                    slot.block = null;
                    slot.MatchStreakBonus = 0;
                    slot.isLocked = false;
                    continue;
                }

                // The line index sets the clear order. It also counts skipped cells, so the timing
                // follows distance along the line.
                slot.block.ClearPriority = i;
                group.blocks.Add(new BlockInfo(slot, clearDelaySeconds));
                // The slot is locked once its block joins the group, and the scan above skips
                // locked slots.
                slot.isLocked = true;

                // The pop sound for cell i is scheduled i × delay seconds later, so cell 2 plays
                // after twice the per-hex delay.
                AudioUtils.FireCustomEvent("ChampagnePop02", i * clearDelaySeconds);
            }

            foreach (var blockInfo in group.blocks)
            {
                // Each chosen block gets a glow effect 5 units toward negative z, parented to its
                // sprite, and starts shaking.
                blockInfo.block.BombGlow = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.bombGlow, blockInfo.block.Position + -Vector3.forward * 5f);
                blockInfo.block.BombGlow.transform.parent = blockInfo.block.sprite.transform;
                blockInfo.block.EnableShake(true, 5f);
            }

            groups.Add(group);

            // If nothing was collected, no remover is created.
            if (group.blocks.Count == 0)
            {
                return;
            }

            var remover = new BlockRemover();
            remover.Initialize(groups, true, 0.0f, BlockRemover.Options.NONE);

            board.AddBlockRemover(remover);
        }
    }
}
