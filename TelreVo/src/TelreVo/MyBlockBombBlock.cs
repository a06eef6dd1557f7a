/*
 * A bomb that turns nearby element hero and coin blocks into the player's own block id instead of
 * blasting them. Initialize copies the detonator's radius and pattern into fields and zeroes the
 * detonator radius. OnRemoved uses those copies to build the hex range and cancels all active
 * skills. It then reloads each qualifying hero from the first hero template of that id, or changes
 * each qualifying coin to that id. CanConvert decides which slots in the range qualify.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
    public class MyBlockBombBlock : BombBlock
    {
        int radius;
        BlockDetonator.Pattern pattern;
        private List<Slot> slotsInRange = new List<Slot>();

        public MyBlockBombBlock() : base(Game.Shared.BlockType.BTY_MYBLOCK_BOMB)
        {
        }

        public override void Initialize(Game.Shared.BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);

            // From here on the configured reach lives only in these fields; the detonator itself
            // keeps a zero radius.
            radius = this.Detonator.radius;
            pattern = this.Detonator.pattern;
            this.Detonator.radius = 0;

            IsMatchingEnabled = false;
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            // Scan range
            this.slotsInRange.Clear();
            List<HexCoord> range = null;
            // Circle takes every neighbour within radius, while Cross ignores the radius. With
            // radius 0 the loop body never runs, so range stays null and the method returns before
            // cancelling skills; any other pattern also leaves it null.
            for (int i = 1; i <= this.radius; i++)
            {
                switch (this.pattern)
                {
                    case BlockDetonator.Pattern.Circle:
                        range = HexUtils.GetNeighbours(this.Slot.hc, this.radius, false);
                        break;
                    case BlockDetonator.Pattern.Cross:
                        range = HexUtils.GetCrossNeighbors(this.Slot.hc);
                        break;
                }
            }

            if (range == null)
                return;

            Stage.Current.CancelAllSkills();
            // The first template for MyBlockId supplies the character, level, skill level and boss
            // flag given to every converted hero.
            StageCharacter template = CharacterPool.Instance.heroTemplates[Stage.Current.MyBlockId][0];
            for (int i = 0; i < range.Count; i++)
            {
                var slot = Stage.Current.Board.GetSlot(range[i]);
                if (!this.CanConvert(slot))
                    continue;

                // CanConvert also lets element blocks of other types through; only heroes and
                // coins are actually converted.
                if (slot.block.Type != Game.Shared.BlockType.BTY_HERO && slot.block.Type != Game.Shared.BlockType.BTY_COIN)
                    continue;

                if (slot.block.Type == Game.Shared.BlockType.BTY_HERO)
                {
                    var heroBlock = slot.block as HeroBlock;

                    StageHero hero = heroBlock.Hero;

                    // The character is reloaded from the template in the Main role before the
                    // block itself takes the new id.
                    hero.Load(template.characterId, template.level,
                      template.skillLevel, template.isBoss, CharacterRole.Main,
                      Stage.Current.MyBlockId
                      );

                    heroBlock.ChangeTo(Stage.Current.MyBlockId, heroBlock.Props);
                    heroBlock.wasSkillModified = true;

                }
                else if (slot.block.Type == Game.Shared.BlockType.BTY_COIN)
                {
                    var coinBlock = slot.block as CoinBlock;

                    coinBlock.ChangeTo(Stage.Current.MyBlockId, coinBlock.Props);
                    coinBlock.wasSkillModified = true;
                }
            }

            this.slotsInRange.Clear();
        }

        private bool CanConvert(Slot slot)
        {
            // A slot qualifies only when it is unlocked and holds a settled, detonatable element
            // block or coin whose id is not MyBlockId. Blocks already at that id are skipped, so a
            // second conversion changes nothing.
            if (null == slot ||
                slot.isLocked)
            {
                return false;
            }

            Block block = slot.block;
            if (null == block)
            {
                return false;
            }

            if (!StageLogic.IsElementBlockId(block.Id) &&
                block.Type != Game.Shared.BlockType.BTY_COIN)
            {
                return false;
            }

            if (block.Id == Stage.Current.MyBlockId)
            {
                return false;
            }

            if (!block.CanDetonate)
            {
                return false;
            }

            if (!block.IsInPlace)
            {
                return false;
            }

            return true;
        }
    }

}
