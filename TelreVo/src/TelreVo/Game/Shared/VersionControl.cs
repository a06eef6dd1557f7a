/*
 * Brings stored player and progression DTOs up to the current schema version in place.
 * UpgradePlayerDto enters a chain of per-step upgrades at the DTO's version, falls through every
 * later step, then stamps version 19. UpgradeProgressionDto does the same for each progression
 * entry, up to version 2. The order of the step calls matters because a later step can read data
 * an earlier one wrote, as the version 4 step reads the lunch box selection set by the version 1
 * step.
 */
using TelreVo.Game.ServiceModel.Dtos;
using System.Collections.Generic;

namespace TelreVo.Game.Shared
{
    public static class VersionControl
    {
        public static void UpgradePlayerDto(PlayerDto outdated)
        {
            // A DTO that is already current or newer is left untouched, including its version
            // number.
            if (outdated.Version >= 19)
            {
                return;
            }

            // Each case runs its step and jumps to the next, so steps run in ascending order from
            // the entry point. Example: version 16 runs 16 to 17, 17 to 18 and 18 to 19. Versions
            // 0 and 1 share the first step.
            switch (outdated.Version)
            {
                case 0:
                case 1:
                    UpgradePlayerDtoV1_2(outdated);
                    goto case 2;
                case 2:
                    UpgradePlayerDtoV2_3(outdated);
                    goto case 3;
                case 3:
                    UpgradePlayerDtoV3_4(outdated);
                    goto case 4;
                case 4:
                    UpgradePlayerDtoV4_5(outdated);
                    goto case 5;
                case 5:
                    UpgradePlayerDtoV5_6(outdated);
                    goto case 6;
                case 6:
                    UpgradePlayerDtoV6_7(outdated);
                    goto case 7;
                case 7:
                    UpgradePlayerDtoV7_8(outdated);
                    goto case 8;
                case 8:
                    UpgradePlayerDtoV8_9(outdated);
                    goto case 9;
                case 9:
                    UpgradePlayerDtoV9_10(outdated);
                    goto case 10;
                case 10:
                    UpgradePlayerDtoV10_11(outdated);
                    goto case 11;
                case 11:
                    UpgradePlayerDtoV11_12(outdated);
                    goto case 12;
                case 12:
                    UpgradePlayerDtoV12_13(outdated);
                    goto case 13;
                case 13:
                    UpgradePlayerDtoV13_14(outdated);
                    goto case 14;
                case 14:
                    UpgradePlayerDtoV14_15(outdated);
                    goto case 15;
                case 15:
                    UpgradePlayerDtoV15_16(outdated);
                    goto case 16;
                case 16:
                    UpgradePlayerDtoV16_17(outdated);
                    goto case 17;
                case 17:
                    UpgradePlayerDtoV17_18(outdated);
                    goto case 18;
                case 18:
                    UpgradePlayerDtoV18_19(outdated);
                    break;
                default:
                    break;
            }

            // Stamping after the chain makes a DTO upgraded once skip the chain on every later
            // load.
            outdated.Version = 19;
            return;
        }

        public static void UpgradeProgressionDto(string playerId, List<ProgressionDto> progression)
        {
            // Entries are changed in place and the list itself is not modified, so enumerating it
            // stays valid.
            var iter = progression.GetEnumerator();
            ProgressionDto entry;
            while (iter.MoveNext())
            {
                entry = iter.Current;
                // Entries at version 2 or above keep their version.
                if (entry.Version >= 2)
                {
                    continue;
                }

                switch (entry.Version)
                {
                    case 0:
                    case 1:
                        UpgradeProgressionDtoV1_2(entry);
                        break;
                    default:
                        break;
                }

                // Every entry below 2 ends at version 2, whether or not a case matched.
                entry.Version = 2;
            }
        }

        public static void UpgradeProgressionDtoV1_2(ProgressionDto progressionDto)
        {
        }

        public static void UpgradePlayerDtoV1_2(PlayerDto outdated)
        {
            // Replaces any existing selection with the default one built by PlayerHelper.
            outdated.LunchBoxSelection = PlayerHelper.CreateDefaultLunchBoxSelection();
        }

        public static void UpgradePlayerDtoV2_3(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV3_4(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV4_5(PlayerDto outdated)
        {
            // Indexes the first selection item, so LunchBoxSelection must hold at least one item
            // when this step runs.
            LunchBoxItemDto box = outdated.LunchBoxSelection[0];
            CharacterDto mainCharacter = InventoryHelper.GetCharacter(outdated.Inventory, box.MainCharacter);
            if (mainCharacter == null)
            {
                mainCharacter = new CharacterDto();
            }

            CharacterDto subCharacter = InventoryHelper.GetCharacter(outdated.Inventory, box.SubCharacter);
            if (subCharacter == null)
            {
                subCharacter = new CharacterDto();
            }
        }

        public static void UpgradePlayerDtoV5_6(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV6_7(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV7_8(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV8_9(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV9_10(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV10_11(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV11_12(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV12_13(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV13_14(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV14_15(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV15_16(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV16_17(PlayerDto outdated)
        {
        }

        public static void UpgradePlayerDtoV17_18(PlayerDto outdated)
        {
            // Runs only for DTOs entering the chain at version 17 or below, and once per DTO,
            // since the version is stamped afterwards.
            outdated.FinishedTutorials.Add("FREE_HERO_GACHA");
        }

        public static void UpgradePlayerDtoV18_19(PlayerDto outdated)
        {
        }
    }
}
