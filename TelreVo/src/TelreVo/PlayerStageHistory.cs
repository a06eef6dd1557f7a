/*
 * Records stage events as per-stage counters for unlock requirements, stored in
 * changedHistoryItems. Initialize subscribes handlers to the stage logic events and to the skill
 * bar, then seeds zeroed entries, each keyed by a requirement type and a string sub-key: empty, an
 * area id, a skill rank or a bomb id. The handlers then add to those entries through
 * HistoryHelper.AddHistoryValue, using the same sub-keys the seeding used. Shutdown removes the
 * same handlers. Initialize and Shutdown both read Stage.Current, so both must run while the stage
 * they belong to is current.
 */
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo
{
   /// <summary>
   /// Collects per-stage counters for unlock requirements into changedHistoryItems.
   /// </summary>
   public class PlayerStageHistory
   {
      /// <summary>
      /// Written only through HistoryHelper calls made here, and never cleared in this class, so
      /// calling Initialize again seeds into the same list and adds a second set of subscriptions.
      /// </summary>
      public List<HistoryItemDto> changedHistoryItems = new List<HistoryItemDto>();

      public PlayerStageHistory()
      {
      }

      public void Initialize()
      {
         Stage stage = Stage.Current;

         // Temple run stages subscribe to nothing and seed no counters.
         if (eStageTypeId.STY_RACE == stage.Resource.Type)
         {
            return;
         }
         stage.Logic.BlockRemovedEvent += OnBlockRemoved;
         stage.Logic.MonsterCollectedEvent += OnMonsterKilled;
         stage.Logic.MonsterDamagedEvent += OnMonsterDamaged;
         stage.Logic.ComboEndedEvent += OnComboEnded;
         stage.Logic.FeverTimeStartedEvent += OnFeverStarted;
         stage.Logic.GroupRemovedEvent += OnGroupRemoved;
         stage.Logic.GroupMatchedEvent += OnGroupMatched;
         stage.Logic.BombSpawnedEvent += OnBombSpawned;
         stage.Logic.MatchStreakAppliedEvent += OnMatchStreakApplied;
         // With no skill bar, the rank counters seeded below stay at zero.
         if (null != stage.SkillBar)
         {
            stage.SkillBar.SkillActivateEvent += OnSkillActivated;
         }

         // These counters use an empty sub-key, matching the string.Empty that their handlers
         // pass.
         eUnlockRequireType[] whenInitInitializeds =
         {
            eUnlockRequireType.URT_FEVER_TIME_COUNT,
            eUnlockRequireType.URT_COMBO_COUNT,
            eUnlockRequireType.URT_JET_SIZE_COUNT,
            eUnlockRequireType.URT_JET_ELEMENT_BLOCK_COUNT,
            eUnlockRequireType.URT_JET_CONNECT_COUNT,
            eUnlockRequireType.URT_JET_COUNT,
            eUnlockRequireType.URT_DAMAGE_DONE,
            eUnlockRequireType.URT_LOAD_BLOCK_COUNT,
         };

         // Every tracked counter is seeded to zero, so it appears in changedHistoryItems even if
         // it never changes during the stage.
         foreach (eUnlockRequireType type in whenInitInitializeds)
         {
            HistoryHelper.SetHistoryValue(changedHistoryItems, type, string.Empty, 0, 0);
         }
         // The area key is built the same way in OnMonsterKilled, so kills add to this seeded
         // entry.
         string areaIdString = PlayerHelper.GetAreaFromStage(Stage.Current.Resource.Id, GameData.Instance.ProgressionData).ToString();
         HistoryHelper.SetHistoryValue(changedHistoryItems, eUnlockRequireType.URT_AREA_KILL_CHAR_COUNT, areaIdString, 0, 0);
         // Skill cast counters are keyed by rank, from 1 to 3.
         for (int index = 1; index <= 3; index++)
         {
            // These keys match rank.ToString() in OnSkillActivated; a rank 2 cast adds to the key
            // "2".
            HistoryHelper.SetHistoryValue(changedHistoryItems, eUnlockRequireType.URT_MYSKILL_USE_COUNT, index.ToString(), 0, 0);
         }
         BlockId[] bombs =
         {
            BlockId.BBS_MYBLOCK_BOMB,
            BlockId.BBS_CROSS_BOMB,
            BlockId.BBS_VERTICAL_BOMB,
            BlockId.BBS_BOMB,
         };
         foreach (BlockId bomb in bombs)
         {
            // Enum ToString gives the member name, such as "BBS_CROSS_BOMB", which is the same key
            // OnBombSpawned builds.
            string bombIdString = bomb.ToString();
            HistoryHelper.SetHistoryValue(changedHistoryItems, eUnlockRequireType.URT_BOMB_FORM_SPECIFIC_COUNT, bombIdString, 0, 0);
         }
      }

      /// <summary>
      /// Unsubscribing from an event that was never subscribed, as on temple run stages, does
      /// nothing in C#.
      /// </summary>
      public void Shutdown()
      {
         // Each removal mirrors a subscription made in Initialize, on the stage current at the
         // time of this call.
         Stage stage = Stage.Current;
         stage.Logic.BlockRemovedEvent -= OnBlockRemoved;
         stage.Logic.MonsterCollectedEvent -= OnMonsterKilled;
         stage.Logic.MonsterDamagedEvent -= OnMonsterDamaged;
         stage.Logic.ComboEndedEvent -= OnComboEnded;
         stage.Logic.FeverTimeStartedEvent -= OnFeverStarted;
         stage.Logic.GroupRemovedEvent -= OnGroupRemoved;
         stage.Logic.GroupMatchedEvent -= OnGroupMatched;
         stage.Logic.BombSpawnedEvent -= OnBombSpawned;
         stage.Logic.MatchStreakAppliedEvent -= OnMatchStreakApplied;
         if (null != stage.SkillBar)
         {
            stage.SkillBar.SkillActivateEvent -= OnSkillActivated;
         }
      }
      void OnBlockRemoved(Group group, Block block, DamageMetadata meta)
      {
         if (null == block)
         {
            return;
         }
      }
      void OnFeverStarted()
      {
         // Each fever start adds one.
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_FEVER_TIME_COUNT, string.Empty, 1, 0);
      }
      void OnComboEnded(int combo_count)
      {
         // The trailing argument is 1 for max-style counters (max combo, max streak, largest
         // group) and 0 for running totals.
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_COMBO_COUNT, string.Empty, combo_count, 1);
      }
      bool OnGroupRemoved(Group group)
      {
         // Empty groups are skipped but still return true.
         if (0 == group.blocks.Count)
         {
            return true;
         }
         // Each non-empty removed group adds one. A 4-block group adds 1 here and passes 4 to the
         // next counter with mode 1.
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_JET_SIZE_COUNT, string.Empty, 1, 0);
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_JET_ELEMENT_BLOCK_COUNT, string.Empty, group.blocks.Count, 1);
         return true;
      }
      bool OnGroupMatched(Group group)
      {
         // If there is no drag group, or it is inactive, nothing is counted, and the handler still
         // returns true.
         DragGroup dragGroup = Stage.Current.Board.dragGroup;
         if(null != dragGroup && dragGroup.IsActive)
         {
            // A matched group is counted once if any of its blocks belong to the active drag
            // group.
            foreach(BlockInfo blockInfo in group.blocks)
            {
               if(dragGroup.ContainsBlock(blockInfo.block))
               {
                  // This counts the whole group size, not just the blocks shared with the drag
                  // group. A 5-block match with one dragged block passes 5.
                  HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_LOAD_BLOCK_COUNT, string.Empty, group.blocks.Count, 1);
                  break;
               }
            }
         }
         return true;
      }
      void OnMatchStreakApplied(int streakCount, Block block)
      {
         // The streak length is passed with mode 1, while URT_JET_COUNT below counts one for each
         // applied streak.
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_JET_CONNECT_COUNT, string.Empty, streakCount, 1);
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_JET_COUNT, string.Empty, 1, 0);
      }

      void OnMonsterKilled(StageMonster monster, bool elementalAttack)
      {
         // The area id is worked out again for each kill from the current stage id.
         string areaIdString = PlayerHelper.GetAreaFromStage(Stage.Current.Resource.Id, GameData.Instance.ProgressionData).ToString();
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_AREA_KILL_CHAR_COUNT, areaIdString, 1, 0);
      }

      void OnMonsterDamaged(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
      {
         // The float damage goes in unrounded with mode 0, so it builds on the seeded zero.
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_DAMAGE_DONE, string.Empty, damage, 0);
      }
      void OnSkillActivated(int rank)
      {
         // The rank has no range check, so a rank outside 1 to 3 creates its own unseeded key.
         string skillRankString = rank.ToString();
         HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_MYSKILL_USE_COUNT, skillRankString, 1, 0);
      }
      void OnBombSpawned(Slot slot)
      {
         // Spawns without a slot or a block are ignored.
         if (null == slot || null == slot.block)
         {
            return;
         }
         BlockId bombType = slot.block.Id;
         // Only the four bomb kinds seeded in Initialize are counted.
         switch (bombType)
         {
         case BlockId.BBS_MYBLOCK_BOMB:
         case BlockId.BBS_CROSS_BOMB:
         case BlockId.BBS_VERTICAL_BOMB:
         case BlockId.BBS_BOMB:
            // The key matches the one seeded in Initialize, so each spawn adds one to that bomb's
            // entry.
            string bombIdString = bombType.ToString();
            HistoryHelper.AddHistoryValue(changedHistoryItems, eUnlockRequireType.URT_BOMB_FORM_SPECIFIC_COUNT, bombIdString, 1, 0);
            break;
         }
      }
   }
}
