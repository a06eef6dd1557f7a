/*
 * Converts blocks around the highest-health monsters into hero blocks of an element strong against
 * each monster, one block at a time over roughly three seconds. ActivateFunction gathers
 * candidates within a rank-set radius of each chosen monster, shuffles them into convertList,
 * disables matching and removers, and sets the delays. TickFunction then steps through
 * convertList, first playing a falling-character visual, then marking and converting the block.
 * Blocks that stopped qualifying are skipped without delay. After the last entry, a half-second
 * exit delay releases the mark effects, and Deactivate re-enables matching and removers and resets
 * block depth and connection layer.
 */
using TelreVo.Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TelreVo
{
    // SPP_ENEMY_AROUND_SWITCH_WEAK_ELEMENT (Rapunzel)
    // - 3블록이 다찼을때 바꾸지 마시고, 1개의 블럭이 변경될때마다 잠시 연출이 있도록 뷰를 부탁드립니다.(연출 굳이 보여주지 않아도 되는데 중간에 있으면 좋아서)
    // - 연출이 생긴만큼 지속시간은 8초에서 3초로 줄여주세요.
    // - 연출 텀을 조정해서 변화되는 타이밍을 말씀드렸던것처럼 반쯤 완료되었을때 다른일(폭탄 발동 등)이 일어나지 않도록 보류해주세요.

    public class Skill_SPP_ENEMY_AROUND_SWITCH_WEAK_ELEMENT : Skill
    {
        /// <summary>
        /// Number of monsters whose surroundings are converted (rank parameter 0); radius
        /// (parameter 1) is passed to HexUtils.GetNeighbours.
        /// </summary>
        int enemyCount;
        int radius;

        /// <summary>
        /// Index of the next convertList entry to process, which also equals the number of entries
        /// already handled.
        /// </summary>
        int completeCount = 0;

        /// <summary>
        /// Both delays are overwritten in ActivateFunction from the candidate count.
        /// </summary>
        float DelayBetweenBlocks = 0.5f;
        float DelayForVfx = 0.3f;
        float delayTimer;
        float delayToExit;

        bool begin;
        /// <summary>
        /// Alternates the two steps of each conversion: false means the falling visual is next,
        /// true means the conversion itself is next.
        /// </summary>
        bool waitForVfx;

        /// <summary>
        /// One pending conversion: the board block, the block id it becomes, and the mark effect
        /// spawned on it.
        /// </summary>
        class BlockConvert
        {
            public Block block;
            public BlockId convertTo;
            public GameObject vfx;
        };

        List<BlockConvert> convertList = new List<BlockConvert>();

        /// <summary>
        /// Hero blocks allocated to replace non-hero blocks, kept so Deactivate can reset their
        /// depth and connection layer.
        /// </summary>
        List<Block> newBlocks = new List<Block>();
        GameObject blockMarkVfx;

        public Skill_SPP_ENEMY_AROUND_SWITCH_WEAK_ELEMENT(SkillProperties props, int level)
            : base(props, level)
        {
            blockMarkVfx = Resources.Load<GameObject>("Skills/Visual/SBS_SKILL00_CHAR_FOOD_HERO_052_BLOCK_RANK1");
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);


            // Exit phase: once the half-second delay ends, mark effects go back to the pool before
            // deactivating.
            if (delayToExit > 0)
            {
                delayToExit -= dt;
                if (delayToExit <= 0)
                {
                    for (int i = 0; i < convertList.Count; ++i)
                    {
                        if (convertList[i].vfx != null)
                            ObjectPool.Instance.ReleaseObject(convertList[i].vfx);
                        convertList[i].vfx = null;
                    }

                    Deactivate();
                }

                return;
            }

            if (delayTimer > 0)
            {
                delayTimer -= dt;
                return;
            }


            // No candidates were found, so the skill ends at once.
            if (convertList.Count == 0)
            {
                Deactivate();
                return;
            }

            delayTimer = DelayBetweenBlocks;

            var p = convertList[completeCount];
            // The board may have changed since the candidate was chosen, so each block is checked
            // again with CanChange.
            if (p == null || p.block == null || CanChange(p.block) == false)
            {
                completeCount++;
                delayTimer = 0f; // 안바뀌는 블럭이면 기다리지 않고 바로 넘어간다

                if (convertList.Count <= completeCount)
                    delayToExit = 0.5f;

                return;
            }

            // Uses the first hero template registered for the target block id, both for the visual
            // and for the hero data.
            StageCharacter heroTemplate = CharacterPool.Instance.heroTemplates[p.convertTo][0];

            if (waitForVfx == false)
            {
                waitForVfx = true;
                PlayCharFallVisual(heroTemplate, p.block.Position, Rank);
                delayTimer = DelayForVfx; // 캐릭이 떨어지는 vfx 기다린다
                return;
            }

            waitForVfx = false;

            // play vfx effect
            AudioUtils.FireCustomEvent("BlockCombo");
            GameObject vfx = ObjectPool.Instance.SpawnObject(blockMarkVfx, p.block.Position);
            vfx.transform.parent = p.block.transform;
            vfx.particleSystem.Play();
            p.vfx = vfx;

            HeroBlock hero = p.block as HeroBlock;
            // A non-hero block is returned to the pool and a new hero block is allocated in the
            // same slot and position; a hero block keeps its object and is reloaded with the
            // template's hero.
            if (hero == null)
            {
                var slot = p.block.Slot;
                var position = p.block.Position;
                BlockPool.Instance.Free(p.block);
                p.block = null;

                Block block = BlockPool.Instance.Allocate(BlockType.BTY_HERO, p.convertTo, position, null, true, slot);
                slot.block = block;
                block.ConnectionLayer = (int)ConnectionLayer.Above;
                block.wasSkillModified = true;

                newBlocks.Add(block);
            }
            else
            {
                hero.Hero.Load(heroTemplate.characterId, heroTemplate.level, heroTemplate.skillLevel, heroTemplate.isBoss, heroTemplate.role, p.convertTo);
                hero.ChangeTo(p.convertTo, hero.Props);
                hero.wasSkillModified = true;
            }

            ++completeCount;
            if (convertList.Count <= completeCount)
                delayToExit = 0.5f;
        }

        /// <summary>
        /// A block qualifies only if it exists, can detonate, has matching enabled, is unlocked, is
        /// in place and is not a bomb.
        /// </summary>
        bool CanChange(Block block)
        {
            if (null == block) return false;
            if (!block.CanDetonate || !block.IsMatchingEnabled || block.IsLocked) return false;
            if (!block.IsInPlace) return false;

            BombBlockBase bomb = block as BombBlockBase;
            if (bomb != null) return false;

            return true;
        }

        /// <summary>
        /// Linear scan for any stage element on the given hex; slots holding one are left alone.
        /// </summary>
        bool ContainsStageElement(HexCoord hc)
        {
            for (int i = 0; i < Stage.Current.Elements.Count; ++i)
            {
                var element = Stage.Current.Elements[i];
                if (element.Hc == hc)
                    return true;
            }

            return false;
        }

        BlockRemover CreateRemover(Group group)
        {
            var groups = new List<Group>();
            groups.Add(group);

            var remover = new BlockRemover();
            remover.Initialize(groups, false, 0f, BlockRemover.Options.NO_SORT | BlockRemover.Options.NO_WAIT);
            return remover;
        }

        /// <summary>
        /// Returns the block id of the first element, in enum order starting at fire, whose attack
        /// bonus against the monster's element is positive; falls back to fire when there is none.
        /// </summary>
        BlockId FindWeakness(eElementTypeId monsterElement)
        {
            for (int element = (int)eElementTypeId.ETY_FIRE; element < (int)eElementTypeId.COUNT; ++element)
            {
                if (GameData.Instance.CharacterData.GetElementAttackBonus((eElementTypeId)element, monsterElement) > 0f)
                {
                    switch ((eElementTypeId)element)
                    {
                        case eElementTypeId.ETY_FIRE: return BlockId.BBS_FIRE;
                        case eElementTypeId.ETY_WATER: return BlockId.BBS_WATER;
                        case eElementTypeId.ETY_TREE: return BlockId.BBS_TREE;
                        case eElementTypeId.ETY_LIGHT: return BlockId.BBS_LIGHT;
                        case eElementTypeId.ETY_DARK: return BlockId.BBS_DARK;
                    }
                }
            }

            return BlockId.BBS_FIRE;
        }

        protected override void ActivateFunction()
        {
            convertList.Clear();

            base.ActivateFunction();

            enemyCount = GetParam(Rank, 0).GetInt();
            radius = GetParam(Rank, 1).GetInt();

            // Copies the monster list and sorts it by health, highest first, so the strongest
            // enemies are picked first.
            var list = new List<StageMonster>(Stage.Current.Monsters);

            list.Sort((a, b) => { return (int)(b.Health - a.Health); });

            var convertCandidates = new List<BlockConvert>();
            int enemyConvertedCount = 0;
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].IsCollected)
                    continue;

                // Boss monsters are looked up at the board centre rather than at their own
                // position; monsters with no slot there are skipped and not counted.
                var slot = Stage.Current.Board.FindSlot(list[i].isBoss ? Vector2.zero : (Vector2)list[i].Position);
                if (slot == null)
                    continue;

                var neighbours = HexUtils.GetNeighbours(slot.hc, radius, false);
                neighbours.Remove(slot.hc); // 현재 블럭은 뺀다

                var element = FindWeakness(list[i].ElementType);

                for (int j = 0; j < neighbours.Count; ++j)
                {
                    var neighbour = Stage.Current.Board.GetSlot(neighbours[j]);

                    if (null == neighbour || neighbour.isLocked)
                        continue;

                    if (ContainsStageElement(neighbour.hc))
                        continue;

                    var block = neighbour.block;
                    if (CanChange(block) == false)
                        continue;

                    // A block near several enemies keeps the weakness of the first one found,
                    // which has the higher health.
                    if (convertCandidates.Exists((b) => { return b.block == block; }) == false)
                    {
                        var convert = new BlockConvert();
                        convert.block = block;
                        convert.convertTo = element;
                        convertCandidates.Add(convert);
                    }
                }

                // Counts every enemy that had a slot, even if none of its neighbours qualified.
                ++enemyConvertedCount;
                if (enemyConvertedCount >= enemyCount)
                    break;
            }

            // after search complete, then apply

            Stage.Current.Board.MatchingEnabled = false;
            // Matching and removers stay off until Deactivate, so the board cannot react to a
            // half-converted area.
            Stage.Current.Board.EnableRemovers = false;

            // shuffle
            for (int i = convertCandidates.Count - 1; i >= 0; i--)
            {
                // Each pass moves a random remaining candidate to the end of convertList, giving a
                // random order; every candidate ends up in the list, raised in depth and layer.
                var index = UnityEngine.Random.Range(0, convertCandidates.Count);
                var member = convertCandidates[index];
                convertCandidates.RemoveAt(index); // shuffle convertCandidates;
                member.block.Position += Vector3.forward * UIDepthDefinition.SkillScreenVfx; // 일단 다른 블럭들보다 앞쪽으로 보내준다
                member.block.ConnectionLayer = (int)ConnectionLayer.Above;
                convertList.Add(member);
            }

            completeCount = 0;
            delayToExit = 0;
            waitForVfx = false;
            // Spreads three seconds over the blocks, half as wait and half as visual: 6 blocks
            // give 3 / 6 / 2 = 0.25 s per step, so 0.5 s per block and 3 s in total, plus the
            // first wait and the exit delay.
            DelayBetweenBlocks = convertList.Count == 0 ? 0 : 3f / convertList.Count / 2; // 스킬 시전 시간의 절반만큼 블럭 딜레이를 지정한다
            DelayForVfx = DelayBetweenBlocks;
            delayTimer = DelayBetweenBlocks;

        }

        protected override void Deactivate()
        {
            // Re-enables what ActivateFunction turned off, then shifts remaining listed blocks and
            // new hero blocks back by the skill depth offset and below the connection layer.
            Stage.Current.Board.MatchingEnabled = true;
            Stage.Current.Board.EnableRemovers = true;

            for (int i = 0; i < convertList.Count; ++i)
            {
                var b = convertList[i].block;
                if (b != null)
                {
                    b.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
                    b.ConnectionLayer = (int)ConnectionLayer.Below;
                }

                if (convertList[i].vfx != null)
                    ObjectPool.Instance.ReleaseObject(convertList[i].vfx);
            }

            convertList.Clear();

            for (int i = 0; i < newBlocks.Count; ++i)
            {
                var b = newBlocks[i];
                if (b == null)
                    continue;

                b.Position -= Vector3.forward * UIDepthDefinition.SkillScreenVfx;
                b.ConnectionLayer = (int)ConnectionLayer.Below;
            }

            newBlocks.Clear();

            base.Deactivate();
        }
    }
}
