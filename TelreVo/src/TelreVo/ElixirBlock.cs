/*
 * Defines an elixir gimmick that survives removals until enough bomb hits arrive, and a bomb that
 * grants elixir when it goes off. ElixirBlock counts hits from groups whose id is BlockId.NULL and
 * fills its bar by one per hit. On the last hit it pays out a share of the remaining play time,
 * raised by the match-streak bonus it has collected. ElixirBombBlock sets the reward on elixir
 * blocks in its group and adds elixir at its own position.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class BlockProps_BTY_ELIXIR_BLOCK : BlockProperties
    {
        [EditorInt("Required Bomb Count", 1, int.MaxValue)]
        public int ReqBombCount { get; set; }

        [EditorPercent("Elixir Percent", 0, 100)]
        public float ElixirPercent { get; set; }
    }

    public class ElixirBlock : Block
    {
        public HealthBar bombBar;

        int ReqBombCount { get { return ((BlockProps_BTY_ELIXIR_BLOCK)Props).ReqBombCount; } }

        /// <summary>
        /// Hits still needed; starts at ReqBombCount.
        /// </summary>
        int bombsLeft;

        /// <summary>
        /// Sum of match-streak bonuses received; each point adds 1/100 to the payout share.
        /// </summary>
        int loadCount = 0;

        public ElixirBlock()
            : base(BlockType.BTY_ELIXIR_BLOCK)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            props.isGimmick = true;
            base.Initialize(id, props);

            bombsLeft = ReqBombCount;

            IsMatchingEnabled = false;
            CanBeTakenByMonster = false;

            bombBar.Initialize(ReqBombCount - 1, false, 0, eElementTypeId.NULL, null, true);
            // The bar starts empty and gains one unit for each bomb hit in OnRemoved.
            bombBar.SetHealth(0);
        }

        public override void AddMatchStreakBonus(int bonus, bool spawnFlyingSub, bool forceAllow)
        {
            if (bonus == 0)
                return;

            loadCount += bonus;
            matchStreakVisual.SetBonus(loadCount);
            matchStreakVisual.Sync();
        }

        /// <summary>
        /// Only a group with id BlockId.NULL counts as a hit. Any removal that leaves bombsLeft
        /// above zero keeps the block: with ReqBombCount 3, the first two hits keep it and the
        /// third pays out.
        /// </summary>
        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            if (group.id == BlockId.NULL)
            {
                bombsLeft--;
                bombBar.AddHealth(1);
            }

            if (bombsLeft <= 0)
            {
                var properties = (BlockProps_BTY_ELIXIR_BLOCK)Props;

                // For example, ElixirPercent 0.1, loadCount 5 and 20 s left give 0.1 + 0.05 =
                // 0.15, which adds 3 to the reward.
                var rewardPercent = properties.ElixirPercent + loadCount / 100f;
                this.elixirRewardOnRemoved += Stage.Current.PlayTimer.TimeLeft * rewardPercent;
                base.OnRemoved(group, blockIndex, subBlockIndex);

                Stage.Current.AddGimmickScore(eGimmickId.BTY_GMK_ELIXIR_BLOCK);
            }
            else
            {
                // Surviving path: stop the shake, drop the bomb glow, and put the block back in
                // its slot so it is not destroyed.
                EnableShake(false, 0, -1);
                ObjectPool.Instance.ReleaseObject(BombGlow);
                BombGlow = null;
                DestroyOnFree = false;
                this.Slot.block = this;
            }
        }

        public override void OnFree()
        {
            base.OnFree();
            matchStreakVisual.Sync();
        }
    }

    public class ElixirBombBlock : BombBlock
    {
        public ElixirBombBlock()
            : base(BlockType.BTY_ELIXIR_BOMB)
        {
        }

        public override void Initialize(BlockId id, BlockProperties props)
        {
            base.Initialize(id, props);
            IsMatchingEnabled = false;

            // The spawn sound is skipped while purchased bombs are shown, during the intro, or
            // while the HUD dark field is active.
            if (Stage.Current.State != StageState.ShowPurchasedBombs &&
                Stage.Current.State != StageState.Intro &&
                !Hud.Instance.darkField.gameObject.activeSelf)
                AudioUtils.FireCustomEvent("SpawnElixirBomb");
        }

        public override void OnRemoved(Group group, int blockIndex, int subBlockIndex)
        {
            base.OnRemoved(group, blockIndex, subBlockIndex);

            var reward = 1f;
            // Starts at index 1, so the first group entry never gets a reward. Each elixir block
            // gets 1 × (MatchStreakBonus + 1); a bonus of 2 gives 3.
            for (int i = 1; i < group.blocks.Count; ++i)
            {
                var block = group.blocks[i].block;
                if (block.Type == BlockType.BTY_ELIXIR_BLOCK) 
                {
                    block.elixirRewardOnRemoved = reward * (block.MatchStreakBonus + 1);
                }
            }
            Stage.Current.AddElixir(3, Position);
        }
    }
}
