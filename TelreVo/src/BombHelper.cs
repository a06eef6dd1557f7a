/*
 * Static bomb rules for the board: ordered tier lists per bomb family, lookups between block ids,
 * block types and tiers, and the geometry deciding which cells a detonation reaches. Level-ups,
 * type lookup and UpgradeSuperSeven rely on each list holding ids from lowest to highest tier, so
 * reordering a list changes their results. Spawning picks a tier from a group's block count, or
 * for load bombs from a count of unique colors. Detonation pairs GetPattern with GetBombRadius,
 * and IsInRadius dispatches on the detonator's pattern to the circle, cross or vertical test.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.Shared;
using UnityEngine;
using System.Linq;
using Random = UnityEngine.Random;


    public static class BombHelper
    {
        /// <summary>
        /// Shared mutable state that uses NULL as its empty marker.
        /// </summary>
        public static BlockId PreRolledBombId = BlockId.NULL;
        public static BlockType PreRolledBombType = BlockType.NULL;

        #region Unlock

        /// <summary>
        /// Rows are {required unique-color count, load bomb id}, listed from the highest bomb down.
        /// GetUnlockedLoadBomb returns the first row that is met, so this order must stay highest
        /// first.
        /// </summary>
        public static int[][] LoadBombUnlockReq = new[]
        {
            new[]
            {
                (int) GameDefinitions.DEF_BLOCK_LOAD_LEGEND_BOMB_REQ_COLOR_COUNT,
                (int) BlockId.BBS_LOAD_LEGEND_BOMB
            },
            new[]
            {
                (int) GameDefinitions.DEF_BLOCK_LOAD_MIRACLE_BOMB_REQ_COLOR_COUNT,
                (int) BlockId.BBS_LOAD_MIRACLE_BOMB
            },
            new[]
            {
                (int) GameDefinitions.DEF_BLOCK_LOAD_ULTRA_BOMB_REQ_COLOR_COUNT,
                (int) BlockId.BBS_LOAD_ULTRA_BOMB
            },
            new[]
            {
                (int) GameDefinitions.DEF_BLOCK_LOAD_SUPER_BOMB_REQ_COLOR_COUNT,
                (int) BlockId.BBS_LOAD_SUPER_BOMB
            },
            new[]
            {
                (int) GameDefinitions.DEF_BLOCK_LOAD_BOMB_REQ_COLOR_COUNT,
                (int) BlockId.BBS_LOAD_BOMB
            }
        };

        #endregion

        #region Upgrade

        /// <summary>
        /// Ten pairs of ints whose first column runs 1 to 10 in order.
        /// </summary>
        public static int[][] CoinRewardTable = new[]
        {
            new[] {1, 1},
            new[] {2, 2},
            new[] {3, 3},
            new[] {4, 3},
            new[] {5, 10},
            new[] {6, 14},
            new[] {7, 19},
            new[] {8, 25},
            new[] {9, 32},
            new[] {10, 40}
        };

        /// <summary>
        /// Each family list below is ordered lowest tier first. GetLevelUpBombId indexes tiers by
        /// position and GetBlockType searches these lists.
        /// </summary>
        public static List<BlockId> BombLevelIds = new List<BlockId>
        {
            BlockId.BBS_BOMB,
            BlockId.BBS_CROSS_BOMB,
            BlockId.BBS_SUPER_BOMB,
            BlockId.BBS_ULTRA_BOMB,
            BlockId.BBS_LEGEND_BOMB
        };

        public static List<BlockId> RouletteBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_ROULETTE_BOMB,
            BlockId.BBS_ROULETTE_CROSS_BOMB,
            BlockId.BBS_ROULETTE_SUPER_BOMB,
            BlockId.BBS_ROULETTE_ULTRA_BOMB,
            BlockId.BBS_ROULETTE_LEGEND_BOMB
        };

        /// <summary>
        /// Ascending here, the reverse of LoadBombUnlockReq. The fourth tier is the miracle bomb,
        /// which IsCrossBomb counts as a cross bomb.
        /// </summary>
        public static List<BlockId> LoadBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_LOAD_BOMB,
            BlockId.BBS_LOAD_SUPER_BOMB,
            BlockId.BBS_LOAD_ULTRA_BOMB,
            BlockId.BBS_LOAD_MIRACLE_BOMB,
            BlockId.BBS_LOAD_LEGEND_BOMB
        };

        public static List<BlockId> CoinBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_COIN_BOMB,
            BlockId.BBS_COIN_CROSS_BOMB,
            BlockId.BBS_COIN_SUPER_BOMB,
            BlockId.BBS_COIN_ULTRA_BOMB,
            BlockId.BBS_COIN_LEGEND_BOMB
        };

        public static List<BlockId> ElixirBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_ELIXIR_BOMB,
            BlockId.BBS_ELIXIR_CROSS_BOMB,
            BlockId.BBS_ELIXIR_SUPER_BOMB,
            BlockId.BBS_ELIXIR_ULTRA_BOMB,
            BlockId.BBS_ELIXIR_LEGEND_BOMB
        };

        public static List<BlockId> CoinElixirBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_COIN_ELIXIR_BOMB,
            BlockId.BBS_COIN_ELIXIR_CROSS_BOMB,
            BlockId.BBS_COIN_ELIXIR_SUPER_BOMB,
            BlockId.BBS_COIN_ELIXIR_ULTRA_BOMB,
            BlockId.BBS_COIN_ELIXIR_LEGEND_BOMB
        };

        public static List<BlockId> MyBlockBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_MYBLOCK_BOMB,
            BlockId.BBS_MYBLOCK_CROSS_BOMB,
            BlockId.BBS_MYBLOCK_SUPER_BOMB,
            BlockId.BBS_MYBLOCK_ULTRA_BOMB,
            BlockId.BBS_MYBLOCK_LEGEND_BOMB
        };

        public static List<BlockId> MultiplayerRescueBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_RESCUE_BOMB,
            BlockId.BBS_RESCUE_CROSS_BOMB,
            BlockId.BBS_RESCUE_SUPER_BOMB,
            BlockId.BBS_RESCUE_ULTRA_BOMB,
            BlockId.BBS_RESCUE_LEGEND_BOMB
        };

        public static List<BlockId> PoisionElixirBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_POISON_ELIXIR_BOMB,
            BlockId.BBS_POISON_ELIXIR_CROSS_BOMB,
            BlockId.BBS_POISON_ELIXIR_SUPER_BOMB,
            BlockId.BBS_POISON_ELIXIR_ULTRA_BOMB,
            BlockId.BBS_POISON_ELIXIR_LEGEND_BOMB
        };

        /// <summary>
        /// Has only four tiers and no cross tier, so a level-up overflows one step sooner than in
        /// the five-tier lists.
        /// </summary>
        public static List<BlockId> VerticalBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_VERTICAL_BOMB,
            BlockId.BBS_VERTICAL_SUPER_BOMB,
            BlockId.BBS_VERTICAL_ULTRA_BOMB,
            BlockId.BBS_VERTICAL_LEGEND_BOMB
        };

        /// <summary>
        /// Holds a single entry, so any positive level-up overflows and returns BBS_FEVER_TIME with
        /// BBS_FEVER_TIME as the extra.
        /// </summary>
        public static List<BlockId> FeverBombLevelIds = new List<BlockId>
        {
            BlockId.BBS_FEVER_TIME
        };

        #endregion

        #region Group

        /// <summary>
        /// Thresholds are tested from the largest down, so the first one met wins. Below
        /// DEF_MIN_JET_SIZE_SPAWN_BOMB no bomb is made, and a count under the cross threshold
        /// yields a plain BBS_BOMB.
        /// </summary>
        public static BlockId GetBombForBlockCount(int blockCount)
        {
            if (blockCount < GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_BOMB) return BlockId.NULL;
            if (blockCount >=
                GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_LEGEND_BOMB)
                return BlockId.BBS_LEGEND_BOMB;
            if (blockCount >=
                GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_ULTRA_BOMB)
                return BlockId.BBS_ULTRA_BOMB;
            if (blockCount >=
                GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_SUPER_BOMB)
                return BlockId.BBS_SUPER_BOMB;
            return blockCount >= GameDefinitions.DEF_MIN_JET_SIZE_SPAWN_CROSS_BOMB
                ? BlockId.BBS_CROSS_BOMB
                : BlockId.BBS_BOMB;
        }

        /// <summary>
        /// Returns the shared static list itself, so callers must not modify it. Types without a
        /// tier list, such as BTY_CROSS_BOMB or BTY_TIME_STOP, give null.
        /// </summary>
        public static List<BlockId> GetBombLevelIds(BlockType type)
        {
            switch (type)
            {
                case BlockType.BTY_BOMB:
                    return BombLevelIds;

                case BlockType.BTY_COIN_BOMB:
                    return CoinBombLevelIds;

                case BlockType.BTY_ELIXIR_BOMB:
                    return ElixirBombLevelIds;

                case BlockType.BTY_LOAD_BOMB:
                    return LoadBombLevelIds;

                case BlockType.BTY_ROULETTE_BOMB:
                    return RouletteBombLevelIds;

                case BlockType.BTY_COIN_ELIXIR_BOMB:
                    return CoinElixirBombLevelIds;

                case BlockType.BTY_MYBLOCK_BOMB:
                    return MyBlockBombLevelIds;

                case BlockType.BTY_RESCUE_BOMB:
                    return MultiplayerRescueBombLevelIds;

                case BlockType.BTY_POISON_ELIXIR_BOMB:
                    return PoisionElixirBombLevelIds;

                case BlockType.BTY_VERTICAL_BOMB:
                    return VerticalBombLevelIds;

                case BlockType.BTY_FEVER_TIME:
                    return FeverBombLevelIds;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Steps bomb_id up lv_up_amt places in bomb_Levels. An id not in the list comes back
        /// unchanged with extra_bomb_id NULL. Overflow past the top returns the top tier and puts
        /// the entry at (index mod count) in extra_bomb_id. In BombLevelIds, BBS_SUPER_BOMB (index
        /// 2) up 4 gives 6, so the result is BBS_LEGEND_BOMB and the extra is index 1,
        /// BBS_CROSS_BOMB.
        /// </summary>
        public static BlockId GetLevelUpBombId(
            List<BlockId> bomb_Levels,
            BlockId bomb_id,
            int lv_up_amt,
            out BlockId extra_bomb_id)
        {
            extra_bomb_id = BlockId.NULL;
            int currentTierIndex = bomb_Levels.IndexOf(bomb_id);
            if (currentTierIndex < 0)
                return bomb_id;
            currentTierIndex += lv_up_amt;
            int levelTierMax = bomb_Levels.Count;
            if (currentTierIndex < levelTierMax)
                return bomb_Levels[currentTierIndex];
            int extraTierIndex = currentTierIndex % levelTierMax;
            extra_bomb_id = bomb_Levels[extraTierIndex];
            return bomb_Levels[levelTierMax - 1];
        }

        /// <summary>
        /// Reverse lookup from a tier id to its family type, testing the lists in this fixed order.
        /// The first list containing the id decides, and an id found in none gives NULL.
        /// </summary>
        public static BlockType GetBlockType(BlockId bombId)
        {
            var blockType = BlockType.NULL;
            if (BombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_BOMB;
            else if (CoinBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_COIN_BOMB;
            else if (ElixirBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_ELIXIR_BOMB;
            else if (LoadBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_LOAD_BOMB;
            else if (RouletteBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_ROULETTE_BOMB;
            else if (CoinElixirBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_COIN_ELIXIR_BOMB;
            else if (MyBlockBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_MYBLOCK_BOMB;
            else if (MultiplayerRescueBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_RESCUE_BOMB;
            else if (PoisionElixirBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_POISON_ELIXIR_BOMB;
            else if (VerticalBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_VERTICAL_BOMB;
            else if (FeverBombLevelIds.Exists((BlockId p) => p == bombId))
                blockType = BlockType.BTY_FEVER_TIME;
            return blockType;
        }

        /// <summary>
        /// Lifts a normal bomb two tiers in BombLevelIds, capped at legend: bomb to super, cross to
        /// ultra, super to legend, and ultra also to legend. Legend bombs and every other family
        /// come back unchanged.
        /// </summary>
        public static BlockId UpgradeSuperSeven(BlockId bombId)
        {
            switch (bombId)
            {
                case BlockId.BBS_BOMB:
                    return BlockId.BBS_SUPER_BOMB;

                case BlockId.BBS_CROSS_BOMB:
                    return BlockId.BBS_ULTRA_BOMB;

                case BlockId.BBS_SUPER_BOMB:
                case BlockId.BBS_ULTRA_BOMB:
                    return BlockId.BBS_LEGEND_BOMB;

                default:
                    return bombId;
            }
        }

        /// <summary>
        /// Scans LoadBombUnlockReq from the top bomb down and returns the first whose color
        /// requirement uniqueColor meets. Returns NULL when uniqueColor is below every requirement.
        /// </summary>
        public static BlockId GetUnlockedLoadBomb(int uniqueColor)
        {
            for (var i = 0; i < LoadBombUnlockReq.Length; i++)
                if (uniqueColor >= LoadBombUnlockReq[i][0])
                    return (BlockId) LoadBombUnlockReq[i][1];
            return BlockId.NULL;
        }

        /// <summary>
        /// A type-level set that differs from the families GetBombLevelIds maps. BTY_TIME_STOP,
        /// BTY_CROSS_BOMB, BTY_STRAIGHT_CROSS_BOMB and BTY_RANDOM_BOMB count here but have no tier
        /// list.
        /// </summary>
        public static bool IsBomb(BlockType block_type)
        {
            return block_type == BlockType.BTY_BOMB || block_type == BlockType.BTY_ROULETTE_BOMB ||
                   block_type == BlockType.BTY_COIN_BOMB || block_type == BlockType.BTY_ELIXIR_BOMB ||
                   block_type == BlockType.BTY_RESCUE_BOMB || block_type == BlockType.BTY_VERTICAL_BOMB ||
                   block_type == BlockType.BTY_TIME_STOP || block_type == BlockType.BTY_CROSS_BOMB ||
                   block_type == BlockType.BTY_COIN_ELIXIR_BOMB ||
                   block_type == BlockType.BTY_LOAD_BOMB || block_type == BlockType.BTY_STRAIGHT_CROSS_BOMB ||
                   block_type == BlockType.BTY_RANDOM_BOMB;
        }

        /// <summary>
        /// Combines the tier checks below. Each is a hand-written list of ids, so a new family must
        /// be added to every one of them.
        /// </summary>
        public static bool IsAnyBomb(BlockId id)
        {
            return IsBomb(id) || IsSuperBomb(id) || IsUltraBomb(id) || IsCrossBomb(id) ||
                   IsLegendBomb(id) || IsVerticalBomb(id);
        }

        /// <summary>
        /// Matches the lowest tier of each family, vertical included. BBS_VERTICAL_BOMB therefore
        /// also passes IsVerticalBomb, and callers that test IsBomb first treat it as a base bomb.
        /// </summary>
        public static bool IsBomb(BlockId id)
        {
            return id == BlockId.BBS_BOMB || id == BlockId.BBS_ROULETTE_BOMB ||
                   id == BlockId.BBS_COIN_BOMB || id == BlockId.BBS_MYBLOCK_BOMB ||
                   id == BlockId.BBS_VERTICAL_BOMB || id == BlockId.BBS_RESCUE_BOMB ||
                   id == BlockId.BBS_ELIXIR_BOMB ||
                   id == BlockId.BBS_COIN_ELIXIR_BOMB ||
                   id == BlockId.BBS_LOAD_BOMB ||
                   id == BlockId.BBS_POISON_ELIXIR_BOMB;
        }

        public static bool IsSuperBomb(BlockId id)
        {
            return id == BlockId.BBS_SUPER_BOMB || id == BlockId.BBS_ROULETTE_SUPER_BOMB ||
                   id == BlockId.BBS_COIN_SUPER_BOMB || id == BlockId.BBS_MYBLOCK_SUPER_BOMB ||
                   id == BlockId.BBS_VERTICAL_SUPER_BOMB || id == BlockId.BBS_RESCUE_SUPER_BOMB ||
                   id == BlockId.BBS_ELIXIR_SUPER_BOMB || id == BlockId.BBS_COIN_ELIXIR_SUPER_BOMB ||
                   id == BlockId.BBS_LOAD_SUPER_BOMB ||
                   id == BlockId.BBS_POISON_ELIXIR_SUPER_BOMB;
        }

        public static bool IsUltraBomb(BlockId id)
        {
            return id == BlockId.BBS_ULTRA_BOMB || id == BlockId.BBS_ROULETTE_ULTRA_BOMB ||
                   id == BlockId.BBS_COIN_ULTRA_BOMB || id == BlockId.BBS_MYBLOCK_ULTRA_BOMB ||
                   id == BlockId.BBS_VERTICAL_ULTRA_BOMB ||
                   id == BlockId.BBS_RESCUE_ULTRA_BOMB ||
                   id == BlockId.BBS_ELIXIR_ULTRA_BOMB || id == BlockId.BBS_COIN_ELIXIR_ULTRA_BOMB ||
                   id == BlockId.BBS_LOAD_ULTRA_BOMB ||
                   id == BlockId.BBS_POISON_ELIXIR_ULTRA_BOMB;
        }

        public static bool IsLegendBomb(BlockId id)
        {
            return id == BlockId.BBS_LEGEND_BOMB || id == BlockId.BBS_ROULETTE_LEGEND_BOMB ||
                   id == BlockId.BBS_COIN_LEGEND_BOMB || id == BlockId.BBS_MYBLOCK_LEGEND_BOMB ||
                   id == BlockId.BBS_VERTICAL_LEGEND_BOMB || id == BlockId.BBS_RESCUE_LEGEND_BOMB ||
                   id == BlockId.BBS_ELIXIR_LEGEND_BOMB || id == BlockId.BBS_COIN_ELIXIR_LEGEND_BOMB ||
                   id == BlockId.BBS_LOAD_LEGEND_BOMB ||
                   id == BlockId.BBS_POISON_ELIXIR_LEGEND_BOMB;
        }

        /// <summary>
        /// Besides the cross tier of each family, BBS_LOAD_MIRACLE_BOMB counts here. It therefore
        /// detonates with the cross pattern and the board-spanning radius.
        /// </summary>
        public static bool IsCrossBomb(BlockId id)
        {
            return id == BlockId.BBS_CROSS_BOMB || id == BlockId.BBS_ROULETTE_CROSS_BOMB || id == BlockId.BBS_COIN_CROSS_BOMB ||
                   id == BlockId.BBS_RESCUE_CROSS_BOMB ||
                   id == BlockId.BBS_POISON_ELIXIR_CROSS_BOMB ||
                   id == BlockId.BBS_MYBLOCK_CROSS_BOMB ||
                   id == BlockId.BBS_ELIXIR_CROSS_BOMB ||
                   id == BlockId.BBS_LOAD_MIRACLE_BOMB ||
                   id == BlockId.BBS_COIN_ELIXIR_CROSS_BOMB;
        }

        public static bool IsVerticalBomb(BlockId id)
        {
            return id == BlockId.BBS_VERTICAL_BOMB || id == BlockId.BBS_VERTICAL_SUPER_BOMB ||
                   id == BlockId.BBS_VERTICAL_ULTRA_BOMB || id == BlockId.BBS_VERTICAL_LEGEND_BOMB;
        }

        /// <summary>
        /// Covers the plain family plus every vertical tier, while the coin check below has no
        /// vertical members.
        /// </summary>
        public static bool IsNormalBombBlockId(BlockId id)
        {
            return id == BlockId.BBS_BOMB ||
                   id == BlockId.BBS_CROSS_BOMB ||
                   id == BlockId.BBS_SUPER_BOMB ||
                   id == BlockId.BBS_ULTRA_BOMB ||
                   id == BlockId.BBS_LEGEND_BOMB ||
                   IsVerticalBomb(id);
        }

        public static bool IsCoinBombBlockId(BlockId id)
        {
            return id == BlockId.BBS_COIN_BOMB ||
                   id == BlockId.BBS_COIN_CROSS_BOMB ||
                   id == BlockId.BBS_COIN_SUPER_BOMB ||
                   id == BlockId.BBS_COIN_ULTRA_BOMB ||
                   id == BlockId.BBS_COIN_LEGEND_BOMB;
        }

        /// <summary>
        /// BTY_RANDOM_BOMB is also in IsBomb(BlockType), so a caller checking both sees it as a
        /// bomb type that this method singles out.
        /// </summary>
        public static bool IsNonDetonateableBomb(BlockType bt)
        {
            return bt == BlockType.BTY_LOCK || bt == BlockType.BTY_RANDOM_BOMB || bt == BlockType.BTY_COIN_BAG;
        }

        #endregion

        #region Radius

        /// <summary>
        /// Order matters: IsBomb is tested first, so a vertical base bomb gets 1 and the vertical
        /// super, ultra and legend tiers get 2, 3 and 4. Cross bombs get the larger of MaxRows and
        /// Columns so their arms can span the board. Ids matching no check also get 1.
        /// </summary>
        public static int GetBombRadius(BlockId id)
        {
            if (IsBomb(id))
                return 1;
            if (IsCrossBomb(id))
                return Mathf.Max(HexUtils.MaxRows, HexUtils.Columns);
            if (IsSuperBomb(id))
                return 2;
            if (IsUltraBomb(id))
                return 3;
            return IsLegendBomb(id) ? 4 : 1;
        }

        #endregion

        #region Detonation

        /// <summary>
        /// Cross is tested before vertical, and anything else, non-bombs included, falls back to
        /// Circle.
        /// </summary>
        public static BlockDetonator.Pattern GetPattern(BlockId id)
        {
            return IsCrossBomb(id)
                ? BlockDetonator.Pattern.Cross
                : IsVerticalBomb(id)
                    ? BlockDetonator.Pattern.Vertical
                    : BlockDetonator.Pattern.Circle;
        }

        /// <summary>
        /// Takes the slot of the group's last block. The group needs at least one block, or index
        /// -1 throws.
        /// </summary>
        public static Slot GetBombSlot(Stage current, Group group)
        {
            return group.blocks[group.blocks.Count - 1].slot;
        }

        /// <summary>
        /// Circle adds targetRadius to the detonator radius, and vertical adds it to the column
        /// band width. Cross ignores the detonator radius and applies targetRadius around each arm
        /// cell. A null detonator or an unknown pattern reaches nothing.
        /// </summary>
        public static bool IsInRadius(BlockDetonator detonator, HexCoord targetHc, int targetRadius = 0)
        {
            if (detonator == null)
                return false;
            switch (detonator.pattern)
            {
                case BlockDetonator.Pattern.Circle:
                    return HexUtils.IsInRadius(detonator.CenterHc, detonator.radius + targetRadius,
                        targetHc);
                case BlockDetonator.Pattern.Cross:
                    return IsCrossInRadius(detonator.CenterHc, targetHc, targetRadius);
                case BlockDetonator.Pattern.Vertical:
                    return IsVerticalInRadius(detonator.CenterHc, targetHc,
                        detonator.radius + targetRadius);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Walks four arms from centerHc along CrossPatternDir, from one step out to maxRadius
        /// steps. Reports a hit when targetHc lies within targetRadius of any arm cell, so the cost
        /// grows with board size times four.
        /// </summary>
        public static bool IsCrossInRadius(
            HexCoord centerHc,
            HexCoord targetHc,
            int targetRadius)
        {
            int maxRadius =
                Mathf.Max(HexUtils.MaxRows, HexUtils.Columns);
            for (int size = 1; size <= maxRadius; size++)
                for (int dir = 0; dir < 4; dir++)
                {
                    HexCoord crossDirHc =
                        HexUtils.GetNeighbourRadius(centerHc, HexUtils.CrossPatternDir[dir],
                            size);
                    if (HexUtils.IsInRadius(targetHc, targetRadius, crossDirHc))
                        return true;
                }

            return false;
        }

        /// <summary>
        /// Tests only the q column of targetHc against a band radius columns wide that wraps around
        /// the board edges. The band starts floor((radius-1)/2) left of center, so odd widths are
        /// centered and even widths reach one further right. With 8 columns, radius 3 at q 0 gives
        /// left -1, wrapped to 7, covering 7, 0 and 1. A radius of 0 or less covers no column.
        /// </summary>
        public static bool IsVerticalInRadius(HexCoord centerHc, HexCoord targetHc, int radius)
        {
            var vBombLeft = centerHc.q - Mathf.FloorToInt((radius - 1) / 2f);
            if (vBombLeft < 0)
                vBombLeft += HexUtils.Columns;
            int targetQ = targetHc.q;
            for (int size = 0; size < radius; size++)
            {
                int column = vBombLeft + size;
                // Wraps columns past the right edge back to 0.
                column %= HexUtils.Columns;
                if (column == targetQ)
                    return true;
            }

            return false;
        }

        #endregion
    }
