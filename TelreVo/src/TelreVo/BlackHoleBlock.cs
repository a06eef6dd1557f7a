/*
 * A gimmick tile that swallows whatever lands on its hex. An unconnected block dragged over it is
 * taken from the drag, and each swallowed block or unlocked stage element takes TimeReduction off
 * the stage time. The first non-boss monster found on the hex is pulled in and killed, after which
 * the hole stops looking for monsters. Once all its swallow animations finish, the hole frees
 * itself. Tick drives all of this only while the stage state allows it, and the swirl effect
 * appears only after StageStartEvent.
 */
using TelreVo.Game.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class BlackHoleBlock : Block
    {
        /// <summary>
        /// Swallow animations in flight; TickObjects drops finished ones, and the hole frees itself
        /// only once a monster was taken and this list is empty.
        /// </summary>
        List<StageBlackHoleObject> elements = new List<StageBlackHoleObject>();

        /// <summary>
        /// Persists across ticks; Tick turns it off on SpawnEnemyWave and on again on Play, and
        /// leaves it unchanged in any other state.
        /// </summary>
        private bool isEnabled;
        /// <summary>
        /// Set once a monster has been swallowed; from then on CheckMonsters is skipped.
        /// </summary>
        private bool isPendingRemove;

        // effect object
        GameObject fxBlackHole;
        /// <summary>
        /// Set by the StageStartEvent handler; until then SpawnBlackHole does nothing.
        /// </summary>
        bool enableSpawn;

        public BlackHoleBlock() : base(BlockType.BTY_BLACK_HOLE)
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            props.isGimmick = true;
            base.Initialize(id, props);

            IsMatchingEnabled = false;
            CanSwap = false;
            CanDetonate = false;
            CanDrag = false;
            CanDrop = false;
            CanSelect = false;
            CanBeTakenByMonster = false;
            AllowFallThrough = true;

            isPendingRemove = false;
            fxBlackHole = null;
            enableSpawn = false;
            // Later stage starts reach EnableSpawnBlackHole through this subscription; OnFree
            // removes it.
            Stage.Current.Logic.StageStartEvent += EnableSpawnBlackHole;
        }

        public override void OnTouch()
        {
        }

        /// <summary>
        /// The slot background is hidden every tick before any other check, so it stays hidden even
        /// while the hole is disabled.
        /// </summary>
        public override void Tick(float dt)
        {
            // hide block background.
            // note that if there is no block behind, it still shows up.
            if (this.Slot != null && this.Slot.visual.bg.gameObject.activeSelf)
                this.Slot.visual.ShowBg(false);

            // For example, going from Play to SpawnEnemyWave clears the flag, going to any other
            // state keeps the previous value, and Play sets it again.
            isEnabled &= Stage.Current.State != StageState.SpawnEnemyWave;
            isEnabled |= Stage.Current.State == StageState.Play;

            if (!isEnabled)
                return;

            SpawnBlackHole();

            base.Tick(dt);

            // Blocks and elements are checked before monsters, and new swallow objects are ticked
            // in the same frame they are created.
            CheckBlocks();
            CheckStageElements();
            if (!isPendingRemove && CheckMonsters())
                isPendingRemove = true;
            TickObjects(dt);

            // Removal waits for every in-flight animation, including the monster's, whose
            // completion callback applies the kill.
            if (isPendingRemove && elements.Count == 0)
            {
                Remove();
                return;
            }
        }

        /// <summary>
        /// Looks only at the first drag info; the block must not be connected and the drag's
        /// current world position must map to this hex. It ends the drag input, so the board no
        /// longer handles the block. It then detaches the block from its slot and unlocks that
        /// slot, leaving the animation object as the only owner of the block.
        /// </summary>
        public void CheckBlocks()
        {
            var dragGroup = Stage.Current.Board.dragGroup;
            if (!dragGroup.IsActive)
                return;

            var block = dragGroup.dragInfos[0].block;
            if (block == null || block.IsConnected)
                return;

            var pos = dragGroup.Position;
            if (Slot.hc != HexUtils.WorldToHex(pos))
                return;

            ReduceElixir();

            dragGroup.dragInfos.Clear();
            Stage.Current.Board.EndDragInput();

            StageBlackHoleObject blackHoleObject = StageBlackHoleObject.Create(block, Slot.Position, pos, block.anchor.localScale);
            elements.Add(blackHoleObject);

            block.Slot.isLocked = false;
            block.Slot.block = null;
            block.Slot = null;

            Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_BLACK_HOLE);
        }

        public override void OnFree()
        {
            ObjectPool.Instance.ReleaseObject(fxBlackHole);
            fxBlackHole = null;

            Stage.Current.Logic.StageStartEvent -= EnableSpawnBlackHole;
        }

        /// <summary>
        /// Returns at the first non-boss monster whose position maps to this hex, so at most one
        /// monster is taken per call. The monster is hidden and stopped now. When its animation
        /// reaches the hole, the callback sends a zero-damage hit tagged BLACK_HOLE with this
        /// block's instance id and then kills the monster.
        /// </summary>
        bool CheckMonsters()
        {
            HexCoord hc = Slot.hc;
            var monsters = Stage.Current.Monsters;
            for (int i = 0; i < monsters.Count; i++)
            {
                StageMonster monster = monsters[i];
                // No effect on boss
                if (monster.isBoss)
                    continue;
                if (hc != HexUtils.WorldToHex(monsters[i].Position))
                    continue;

                // Note that we do not remove the visual representation - it is a new object.
                StageBlackHoleObject blackHoleObject = StageBlackHoleObject.Create(monster.face.sprite, Slot.Position, monster.face.transform.position, monster.CachedTransform.localScale, () =>
                {
                    // slam on the damage when the monster reaches the black hole
                    StageMonster monster2 = monster;
                    float damage = 0f;
                    Vector3 impactLocation = this.Position;
                    var meta = new DamageMetadata();
                    meta.Id = GetInstanceID().ToString();
                    meta.Source = DamageSource.BLACK_HOLE;
                    meta.BlockType = BlockType.BTY_BLACK_HOLE;
                    monster2.OnDamage(null, damage, impactLocation, meta);
                    monster.Kill();
                });

                elements.Add(blackHoleObject);

                monster.SetActive(false);
                monster.SetMovementActive(false);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every unlocked stage element whose position maps to this hex gets its own swallow
        /// animation, and each one costs TimeReduction.
        /// </summary>
        void CheckStageElements()
        {
            HexCoord hc = Slot.hc;
            var stageElements = Stage.Current.Elements;
            for (int i = 0; i < stageElements.Count; i++)
            {
                var element = stageElements[i];
                if (element.IsLocked || hc != HexUtils.WorldToHex(element.CachedTransform.position))
                    continue;

                StageBlackHoleObject blackHoleObject = StageBlackHoleObject.Create(element, Slot.Position, element.CachedTransform.position, element.CachedTransform.localScale, null);
                elements.Add(blackHoleObject);

                ReduceElixir();
            }
        }

        void TickObjects(float dt)
        {
            // Iterates backwards so RemoveAt does not skip the next entry; finished objects are
            // shut down and their game objects returned to the object pool.
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                StageBlackHoleObject blackHoleObject = elements[i];
                if (blackHoleObject.Tick(dt))
                {
                    blackHoleObject.Shutdown();
                    elements.RemoveAt(i);
                    ObjectPool.Instance.ReleaseObject(blackHoleObject.gameObject);
                }
            }
        }

        /// <summary>
        /// Spawns the disappear effect at the StageElements depth, then returns this block to the
        /// block pool.
        /// </summary>
        void Remove()
        {
            Vector3 pos = Position;
            pos.z = UIDepthDefinition.StageElements;
            ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBlackHoleDisappear, pos);
            BlockPool.Instance.Free(this);
        }

        /// <summary>
        /// Passes the negated TimeReduction to AddTime; with TimeReduction 5 the stage clock loses
        /// 5.
        /// </summary>
        void ReduceElixir()
        {
            BlockProps_BTY_BLACK_HOLE blackHoleProps = (BlockProps_BTY_BLACK_HOLE)Props;
            Stage.Current.Logic.AddTime(-blackHoleProps.TimeReduction);
        }

        void EnableSpawnBlackHole()
        {
            enableSpawn = true;
            Stage.Current.Logic.StageStartEvent -= SpawnBlackHole;
        }

        /// <summary>
        /// Called on every enabled tick, but it creates the effect only once, parented to this
        /// block's transform, at the BlackHole depth. If the effect already exists but is inactive
        /// in the hierarchy, no new one is spawned.
        /// </summary>
        private void SpawnBlackHole()
        {
            if (!enableSpawn ||
                (fxBlackHole != null && fxBlackHole.activeInHierarchy))
            {
                return;
            }
            if (null == fxBlackHole)
            {
                Vector3 pos = Position;
                pos.z = UIDepthDefinition.BlackHole;
                fxBlackHole = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.fxBlackHole, pos, cachedTransform);
            }
        }
    }
}
