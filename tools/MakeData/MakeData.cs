// Builds the game's data files from the readable sources in TelreVo/Data, through the game's own classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Ionic.Zip;
using TelreVo.Game.Shared;

namespace TelreVo.Tools
{
	/// <summary>
	/// Reads the CSV sources (ShopData.Parse for the shop, TelreVo.Csv for the rest, enum cells by
	/// member name) into the game's table classes and writes, under TelreVo/Resources:
	/// GameData/GameData (base64 of a zip of the 11 protobuf tables), GameData/ShopData,
	/// GameData/Hints, a language bundle per eLanguages member (its table and a blank font under the name the
	/// labels ask for: the font table's fallback "Arial"), and Build/_TelreVoVersion, whose
	/// number goes up whenever GameData changes so that the cached copy is dropped. Tables indexed by
	/// an enum value get an entry for every value, since protobuf drops null elements.
	/// </summary>
	public static class MakeData
	{
		/// <summary>
		/// The one timestamp every zip entry gets, so rebuilding from unchanged sources yields the
		/// same GameData text and the version check in Main finds nothing to bump.
		/// </summary>
		static readonly DateTime ZipTime = new DateTime(2000, 1, 1);
		/// <summary>
		/// Set by Main before any table is built; Read joins source names to it, so a CSV reader
		/// called earlier would look in the wrong place.
		/// </summary>
		static string dataDir;
		/// <summary>
		/// Set by Main; Output resolves every written path under it.
		/// </summary>
		static string resourcesDir;

		public static void Main()
		{
			// int.Parse below and Csv's number cells follow the current culture, so fixing it to
			// invariant makes cells like 1.5 read the same on every machine.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// Walks up from the working directory until a folder holds TelreVo.sln, so the tool
			// must be started from somewhere inside the solution tree.
			string root = Directory.GetCurrentDirectory();
			while (!File.Exists(Path.Combine(root, "TelreVo.sln")))
				root = Path.GetDirectoryName(root);
			dataDir = Path.Combine(root, "TelreVo", "Data");
			resourcesDir = Path.Combine(root, "TelreVo", "Resources");
			// Called before the first Proto call, which happens while the GameData dictionary
			// below is built.
			GameDataCommon.InitializeProtobufEnumPassthru();

			// Entry names and order as ResourcesManager.LoadServerGameData reads them.
			string gameData = Convert.ToBase64String(Zip(new Dictionary<string, byte[]>
			{
				{ "Progression", Proto(Progression()) },
				{ "StageData", Proto(Stages()) },
				{ "CharacterData", Proto(Characters()) },
				{ "Player", Proto(new PlayerData()) },
				{ "Skill", Proto(Skills()) },
				{ "RewardPack", Proto(RewardPacks()) },
				{ "ItemTypeData", Proto(new ItemTypeData()) },
				{ "MissionData", Proto(new MissionData()) },
				{ "UnlockRequireType", Proto(new UnlockRequireTypeData()) },
				{ "StampData", Proto(Stamps()) },
				{ "SnipeComboBonus", Proto(SnipeBonus()) },
			}));
			// Output creates the parent folders, so both paths can be read or written on a fresh
			// tree.
			string gameDataFile = Output("GameData/GameData.txt");
			string versionFile = Output("Build/_TelreVoVersion.txt");
			// GameData is compared as base64 text and rewritten only on a difference, so the
			// version moves only when some table's bytes changed.
			if (!File.Exists(gameDataFile) || File.ReadAllText(gameDataFile) != gameData)
			{
				// The version file holds "1.0r" plus a counter, and the text after the 'r' is
				// parsed, e.g. "1.0r7" gives 7 and "1.0r8" is written; with no file the count
				// starts at 0 and "1.0r1" is written.
				int version = File.Exists(versionFile) ? int.Parse(File.ReadAllText(versionFile).Split('r')[1]) : 0;
				File.WriteAllText(versionFile, "1.0r" + (version + 1));
				File.WriteAllText(gameDataFile, gameData);
			}

			// Reached only after GameData and the version are written, so a failing shop check
			// stops the run with those two already updated.
			ShopData shop = ShopData.Parse(Read("ShopData.csv"), Read("ShopMedal.csv"));
			Check(shop != null, "ShopData.csv or ShopMedal.csv lacks a column that ShopData.Parse reads");
			File.WriteAllBytes(Output("GameData/ShopData.bytes"), Proto(shop));
			File.WriteAllBytes(Output("GameData/Hints.bytes"), Proto(Hints()));
			// Serialized once; every language bundle gets these same bytes.
			byte[] language = Proto(Language());
			// Walks each member from 0 up to COUNT, excluding it; the member's name forms the file
			// names, e.g. a member X gives Bundles/X.bytes holding X.bytes and an empty
			// Arial_X_sdf.ttf.
			for (eLanguages lang = 0; lang < eLanguages.COUNT; lang++)
			{
				File.WriteAllBytes(Output("Platform/Android/Bundles/" + lang + ".bytes"),
					Zip(new Dictionary<string, byte[]> { { lang + ".bytes", language }, { "Arial_" + lang + "_sdf.ttf", new byte[0] } }));
			}
		}

		static ProgressionData Progression()
		{
			// Areas come out in the order their first row appears, and each area's unlocks in file
			// order.
			ProgressionData progression = new ProgressionData();
			foreach (Csv row in Rows("Progression.csv"))
			{
				eAreaId areaId = Enum<eAreaId>(row, "Area");
				// The first row naming an area creates its AreaData; later rows for that area
				// append to it.
				AreaData area = progression.areas.Find(a => a.areaId == areaId);
				if (area == null)
				{
					area = new AreaData { areaId = areaId };
					progression.areas.Add(area);
				}
				EventArea unlock = new EventArea
				{
					eventAreaId = Enum<eEventAreaId>(row, "EventArea"),
					eventType = Enum<eEventAreaTypeId>(row, "Type"),
					eventId = row.Get("Event"),
					repopCooldownSec = row.GetInt("RepopSec"),
				};
				// An empty Require cell gives an unlock with no requirements; otherwise exactly
				// one, whose params are RequireParam split on '|'.
				if (row.Get("Require").Length > 0)
				{
					unlock.unlockRequirements.Add(new UnlockRequireData { typeId = Enum<eUnlockRequireType>(row, "Require"), param = row.Get("RequireParam").Split('|') });
				}
				area.unlocks.Add(unlock);
			}
			return progression;
		}

		/// <summary>
		/// A stage gets one Properties entry per star score (its star stick threshold) and its setups:
		/// the waves of StageWaves.csv and the blocks of StageBoards.csv (a row a board column, its
		/// element blocks from the bottom row up); the jet score table is indexed by block count.
		/// </summary>
		static StageData Stages()
		{
			StageData stages = new StageData { Stages = new List<StageResource>() };
			foreach (Csv row in Rows("Stages.csv"))
			{
				// The chest's requirement (Treasure, its values split by '|'), the same at each star level.
				StageTreasureBoxUnlockReq treasure = new StageTreasureBoxUnlockReq { ReqType = Enum<eUnlockRequireType>(row, "Treasure"), ReqValues = row.Get("TreasureParams").Split('|') };
				StageResource stage = new StageResource
				{
					Id = Enum<eStageId>(row, "Stage"),
					Name = Enum<eLocalizationId>(row, "Name"),
					Type = Enum<eStageTypeId>(row, "Type"),
					TreasureBoxUnlockReq = treasure,
					TreasureBoxId = Enum<eRewardPackId>(row, "TreasureBox"),
					UnlockCoinReward = row.GetInt("UnlockCoinReward"),
				};
				// StarScores "100|200|300" gives three Properties entries with ReqValues {100},
				// {200}, {300}; each entry takes both Duration and StartTime from the Duration
				// cell.
				foreach (string score in row.Get("StarScores").Split('|'))
				{
					stage.Properties.Add(new StagePropertiesResource
					{
						StarstickUnlock = new StageStarstickUnlockReq { ReqType = eUnlockRequireType.URT_STAGE_SCORE, ReqValues = new[] { int.Parse(score) } },
						TreasureBoxActualUnlock = treasure,
						Duration = row.GetFloat("Duration"),
						StartTime = row.GetFloat("Duration"),
						BlockIdPriorityList = Enums<BlockId>(row.Get("Blocks"), '|'),
						MaxBlockIds = row.GetInt("MaxBlockIds"),
					});
				}
				// Each stage starts with setup 0 already present, so a stage without wave or board
				// rows still has one empty setup.
				stage.Setups.Add(new StageSetupResource());
				stages.Stages.Add(stage);
			}
			foreach (Csv row in Rows("StageWaves.csv"))
			{
				List<StageMonsterWaveResource> waves = Setup(stages, row).MonsterWaves;
				// The wave list grows to reach the Wave index, e.g. Wave 2 on an empty list adds
				// waves 0, 1 and 2, and the monster goes into wave 2.
				while (waves.Count <= row.GetInt("Wave"))
				{
					waves.Add(new StageMonsterWaveResource());
				}
				waves[row.GetInt("Wave")].Monsters.Add(new StageCharacterResource
				{
					Id = Enum<eCharacterId>(row, "Monster"),
					Level = row.GetInt("Level"),
					SkillLevel = row.GetInt("SkillLevel"),
					Radius = row.GetInt("Radius"),
					IsBoss = row.GetBool("IsBoss"),
					HasBossFlag = row.GetBool("HasBossFlag"),
					SlotIndex = row.GetInt("Slot"),
				});
			}
			foreach (Csv row in Rows("StageBoards.csv"))
			{
				List<StageSlotResource> slots = Setup(stages, row).Slots;
				// Counting starts at the slot for row 0 of the Column, and each further block
				// takes the next index; every slot is a hero block.
				int index = HexUtils.HexCoordToIndex(row.GetInt("Column"), 0);
				foreach (BlockId id in Enums<BlockId>(row.Get("Blocks"), '|'))
				{
					slots.Add(new StageSlotResource { SlotIndex = index++, BlockType = BlockType.BTY_HERO, BlockId = id });
				}
			}
			// The most candy a candy event stage gives (its snipes' cap and its clear's reward).
			foreach (Csv row in Rows("StageCandy.csv"))
			{
				// Runs after all stages exist, so FindStage can resolve the stage named here.
				stages.FindStage(Enum<eStageId>(row, "Stage")).MaxCandy = row.GetInt("MaxCandy");
			}
			List<StageJetScore> jets = new List<StageJetScore>();
			foreach (Csv row in Rows("JetScores.csv"))
			{
				// Keeps each entry's position equal to its block count, e.g. the third row must
				// say 2; a gap or reordering throws InvalidDataException.
				Check(row.GetInt("Blocks") == jets.Count, "JetScores.csv: rows must run 0, 1, 2, ...");
				jets.Add(new StageJetScore
				{
					AttackBonus = row.GetFloat("AttackBonus"),
					ScoreBonus = row.GetFloat("ScoreBonus"),
					FirstHitAttackMultiplier = row.GetFloat("FirstHitAttackMultiplier"),
					FollowOnHitAttackAdditive = row.GetFloat("FollowOnHitAttackAdditive"),
					BlockRewardId = Enum<BlockId>(row, "BlockReward"),
					ChargedRewardId = Enum<BlockId>(row, "ChargedReward"),
				});
			}
			stages.JetScoreTable = jets.ToArray();
			return stages;
		}

		/// <summary>
		/// The setup a row of StageWaves.csv or StageBoards.csv names (Setup, 0 when empty), the setups
		/// before it made empty.
		/// </summary>
		static StageSetupResource Setup(StageData stages, Csv row)
		{
			// The Setup index, e.g. 2 when the stage has one setup, appends setups 1 and 2 empty
			// and returns setup 2.
			List<StageSetupResource> setups = stages.FindStage(Enum<eStageId>(row, "Stage")).Setups;
			while (setups.Count <= row.GetInt("Setup"))
			{
				setups.Add(new StageSetupResource());
			}
			return setups[row.GetInt("Setup")];
		}

		/// <summary>
		/// Levels names a table of CharacterLevels.csv (rows from level 0 on); a character's one name
		/// stands for each of the three visual ranks.
		/// </summary>
		static CharacterData Characters()
		{
			// Both dictionaries gain a table name together, so their lists stay parallel: entry i
			// of each describes level i.
			Dictionary<string, List<CharacterLevelProperties>> levels = new Dictionary<string, List<CharacterLevelProperties>>();
			Dictionary<string, List<CharacterRequireProperties>> requires = new Dictionary<string, List<CharacterRequireProperties>>();
			foreach (Csv row in Rows("CharacterLevels.csv"))
			{
				string table = row.Get("Table");
				if (!levels.ContainsKey(table))
				{
					levels[table] = new List<CharacterLevelProperties>();
					requires[table] = new List<CharacterRequireProperties>();
				}
				// Makes list position equal level; rows of different tables may interleave, since
				// each table counts on its own.
				Check(row.GetInt("Level") == levels[table].Count, "CharacterLevels.csv: the levels of " + table + " must run 0, 1, 2, ...");
				levels[table].Add(new CharacterLevelProperties
				{
					healthPoints = row.GetFloat("Health"),
					attackPower = row.GetFloat("Attack"),
					baseScore = row.GetInt("Score"),
					enemyScore = row.GetFloat("EnemyScore"),
					recoveryDuration = row.GetFloat("Recovery"),
				});
				requires[table].Add(new CharacterRequireProperties { reqXP = row.GetInt("ReqXP") });
			}

			CharacterData characters = new CharacterData
			{
				properties = new CharacterProperties[(int)eCharacterId.COUNT],
				elementAttackBonus = new float[(int)eElementTypeId.COUNT * (int)eElementTypeId.COUNT],
				maxLevelProps = new List<CharacterMaxLevelProperties>(),
			};
			// Ids with no row in Characters.csv keep this entry carrying only its id.
			for (int i = 0; i < characters.properties.Length; i++)
			{
				characters.properties[i] = new CharacterProperties { id = (eCharacterId)i };
			}
			foreach (Csv row in Rows("Characters.csv"))
			{
				eCharacterId id = Enum<eCharacterId>(row, "Character");
				// A row replaces its id's placeholder, and a repeated id keeps the last row; a
				// Levels name missing from CharacterLevels.csv throws KeyNotFoundException, and
				// characters naming the same table share its list objects.
				characters.properties[(int)id] = new CharacterProperties
				{
					id = id,
					type = Enum<eCharacterTypeId>(row, "Type"),
					elementType = Enum<eElementTypeId>(row, "Element"),
					names = Repeat(Enum<eLocalizationId>(row, "Name")),
					desc = Enum<eLocalizationId>(row, "Desc"),
					skillId = Enum<eSkillId>(row, "Skill"),
					leaderSkillId = Enum<eSkillId>(row, "LeaderSkill"),
					enemySkillId = Enum<eSkillId>(row, "EnemySkill"),
					levelProps = levels[row.Get("Levels")],
					requireProps = requires[row.Get("Levels")],
					behaviourProps = new CharacterBehaviourProperties { allowFallThrough = row.GetBool("FallThrough"), canDrop = row.GetBool("CanDrop"), canSwap = row.GetBool("CanSwap") },
					gachaProbability = row.GetFloat("GachaProbability"),
					gachaReqType = Enum<eUnlockRequireType>(row, "GachaReqType"),
					gachaReqValues = row.Get("GachaReqValues").Split('|'),
					requiredGachaLevelUpPoints = row.GetInt("GachaPoints"),
					scoreGrades = Array.ConvertAll(row.Get("ScoreGrades").Split('|'), int.Parse),
					powerGrades = Array.ConvertAll(row.Get("PowerGrades").Split('|'), int.Parse),
					sortId = row.GetInt("SortId"),
					skillTriggerType = Enum<eSkillTriggerType>(row, "SkillTrigger"),
					skillTriggerParam0 = row.GetInt("SkillTriggerParam"),
					skillTriggerReqLevel = row.GetInt("SkillTriggerLevel"),
					movementSkillId = Enum<eSkillId>(row, "Movement"),
					movementTriggerType = Enum<eMovementTriggerType>(row, "MovementTrigger"),
				};
			}
			foreach (Csv row in Rows("ElementBonus.csv"))
			{
				// The attacker-by-target grid is stored flat with row length COUNT, e.g. with four
				// elements, attacker 1 against target 2 lands at 1*4+2 = 6; pairs without a row
				// stay 0.
				characters.elementAttackBonus[(int)Enum<eElementTypeId>(row, "Attacker") * (int)eElementTypeId.COUNT + (int)Enum<eElementTypeId>(row, "Target")] = row.GetFloat("Bonus");
			}
			foreach (Csv row in Rows("MaxLevels.csv"))
			{
				// Indexed by type; slot 0 (NULL) stays 0 and each later type reads the column
				// headed by its member name.
				int[] maxLevels = new int[(int)eCharacterTypeId.COUNT];
				for (eCharacterTypeId type = eCharacterTypeId.NULL + 1; type < eCharacterTypeId.COUNT; type++)
				{
					maxLevels[(int)type] = row.GetInt(type.ToString());
				}
				// One entry per MaxLevels.csv row, in file order.
				characters.maxLevelProps.Add(new CharacterMaxLevelProperties { reqRankValue = row.GetInt("RankValue"), maxLevels = maxLevels });
			}
			return characters;
		}

		/// <summary>
		/// Levels names a table of SkillLevels.csv, whose row holds from its FromLevel up to the next
		/// row, through DEF_MAX_SKILL_LEVEL; Params (cells split by ';') are the same at every level.
		/// </summary>
		static SkillData Skills()
		{
			Dictionary<string, List<SkillLevelProperties>> tables = new Dictionary<string, List<SkillLevelProperties>>();
			foreach (Csv row in Rows("SkillLevels.csv"))
			{
				string table = row.Get("Table");
				if (!tables.ContainsKey(table))
				{
					tables[table] = new List<SkillLevelProperties>();
				}
				SkillLevelProperties level = new SkillLevelProperties
				{
					Rank = row.GetInt("Rank"),
					VisualRank = row.GetInt("VisualRank"),
					ReqRankGaugeValue = row.GetFloat("ReqGauge"),
					DeductRankGaugeValue = row.GetFloat("DeductGauge"),
					AttackBonusPercent = row.GetFloat("AttackBonus"),
					SkillLevelUpAmount = row.GetInt("LevelUp"),
				};
				// A row fills every level from its FromLevel through the maximum, overwriting
				// earlier rows, e.g. FromLevel 0 then 5 gives the first row at levels 0 to 4 and
				// the second from 5 up; Add appends at the end, so level and position agree only
				// when a table's first row starts at 0 and later rows rise.
				for (int i = row.GetInt("FromLevel"); i <= (int)GameDefinitions.DEF_MAX_SKILL_LEVEL; i++)
				{
					if (i < tables[table].Count)
						tables[table][i] = level;
					else
						tables[table].Add(level);
				}
			}

			// As with characters, ids without a Skills.csv row keep an entry holding only the id.
			SkillData skills = new SkillData { Properties = new SkillProperties[(int)eSkillId.COUNT] };
			for (int i = 0; i < skills.Properties.Length; i++)
			{
				skills.Properties[i] = new SkillProperties { Id = (eSkillId)i };
			}
			foreach (Csv row in Rows("Skills.csv"))
			{
				eSkillId id = Enum<eSkillId>(row, "Skill");
				List<SkillParam> parameters = new List<SkillParam>();
				// An empty cell is checked first, since splitting it would give one empty
				// parameter rather than none.
				if (row.Get("Params").Length > 0)
				{
					parameters = new List<string>(row.Get("Params").Split(';')).ConvertAll(p => new SkillParam { Value = p });
				}
				skills.Properties[(int)id] = new SkillProperties
				{
					Id = id,
					PartId = Enum<eSkillPartId>(row, "PartId"),
					IsBoost = row.GetBool("IsBoost"),
					Names = Repeat(Enum<eLocalizationId>(row, "Name")),
					Desc = Enum<eLocalizationId>(row, "Desc"),
					AltDescs = Repeat(Enum<eLocalizationId>(row, "AltDesc")),
					Hint = Enum<eLocalizationId>(row, "Hint"),
					LevelProps = tables[row.Get("Levels")].ConvertAll(l => new SkillLevelProperties
					{
						Rank = l.Rank, VisualRank = l.VisualRank, ReqRankGaugeValue = l.ReqRankGaugeValue, Params = parameters,
						DeductRankGaugeValue = l.DeductRankGaugeValue, AttackBonusPercent = l.AttackBonusPercent, SkillLevelUpAmount = l.SkillLevelUpAmount,
					}),
				};
			}
			return skills;
		}

		static RewardPackData RewardPacks()
		{
			// Every pack id gets an entry, and packs with no rows keep rewards null.
			RewardPackData packs = new RewardPackData { rewardPackProperties = new RewardPackProperties[(int)eRewardPackId.COUNT] };
			for (int i = 0; i < packs.rewardPackProperties.Length; i++)
			{
				packs.rewardPackProperties[i] = new RewardPackProperties { id = (eRewardPackId)i };
			}
			foreach (Csv row in Rows("RewardPacks.csv"))
			{
				RewardPackProperties pack = packs.GetProperties(Enum<eRewardPackId>(row, "Pack"));
				// A pack's reward list is created on its first row; later rows append in file
				// order.
				if (pack.rewards == null)
				{
					pack.rewards = new List<RewardPackItem>();
				}
				pack.rewards.Add(new RewardPackItem
				{
					itemType = Enum<eItemTypeId>(row, "ItemType"),
					itemId = row.Get("ItemId"),
					itemNum = row.GetInt("ItemNum"),
					dropRate = row.GetFloat("DropRate"),
				});
			}
			return packs;
		}

		static StampData Stamps()
		{
			// Rows are kept in file order with no index check.
			StampData stamps = new StampData { rows = new List<StampItemProperty>() };
			foreach (Csv row in Rows("Stamps.csv"))
			{
				stamps.rows.Add(new StampItemProperty
				{
					volume = row.GetInt("Volume"),
					reqStarCount = row.GetInt("Stars"),
					rewardTypeId = Enum<eItemTypeId>(row, "RewardType"),
					rewardId = row.Get("RewardId"),
					rewardAmount = row.GetInt("RewardAmount"),
				});
			}
			return stamps;
		}

		static SnipeBonusData SnipeBonus()
		{
			SnipeBonusData bonus = new SnipeBonusData { rows = new List<SnipeBonusProperty>() };
			foreach (Csv row in Rows("SnipeBonus.csv"))
			{
				// Keeps row position equal to the snipe count, e.g. the first row must say 0;
				// otherwise InvalidDataException.
				Check(row.GetInt("Snipes") == bonus.rows.Count, "SnipeBonus.csv: rows must run 0, 1, 2, ...");
				bonus.rows.Add(new SnipeBonusProperty { scoreBonus = row.GetFloat("ScoreBonus"), attackMultiplier = row.GetFloat("AttackMultiplier") });
			}
			return bonus;
		}

		/// <summary>
		/// List names a field of HintData (data, stageClearHint, ...).
		/// </summary>
		static HintData Hints()
		{
			HintData hints = new HintData();
			foreach (Csv row in Rows("Hints.csv"))
			{
				// The List cell is looked up as a public field name; a name HintData lacks gives
				// null and the next call throws, and a field not typed List<eLocalizationId> fails
				// the cast.
				System.Reflection.FieldInfo field = typeof(HintData).GetField(row.Get("List"));
				// A field's list is created on its first row and appended to afterwards.
				if (field.GetValue(hints) == null)
				{
					field.SetValue(hints, new List<eLocalizationId>());
				}
				((List<eLocalizationId>)field.GetValue(hints)).Add(Enum<eLocalizationId>(row, "Text"));
			}
			return hints;
		}

		/// <summary>
		/// Every eLocalizationId's text is its own name, followed by the placeholders {0}, {1}, ... for
		/// the values its callers format into it (LanguageArgs.csv); numbers that no id holds are empty.
		/// </summary>
		static LanguageTable Language()
		{
			// A repeated Id keeps the Args of its last row.
			Dictionary<eLocalizationId, int> args = new Dictionary<eLocalizationId, int>();
			foreach (Csv row in Rows("LanguageArgs.csv"))
			{
				args[Enum<eLocalizationId>(row, "Id")] = row.GetInt("Args");
			}
			string[] texts = new string[(int)eLocalizationId.COUNT];
			for (int i = 0; i < texts.Length; i++)
			{
				// Every slot starts empty, so numbers with no member keep a string the serializer
				// will write instead of a null it would drop.
				texts[i] = string.Empty;
			}
			foreach (string name in System.Enum.GetNames(typeof(eLocalizationId)))
			{
				eLocalizationId id = (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), name);
				// COUNT indexes one past the array, so it gets no text.
				if (id == eLocalizationId.COUNT)
				{
					continue;
				}
				StringBuilder text = new StringBuilder(name);
				int count;
				// Ids without a LanguageArgs row leave count at 0 and get their bare name; with
				// Args 2 a name N becomes "N {0} {1}".
				args.TryGetValue(id, out count);
				for (int i = 0; i < count; i++)
				{
					text.Append(" {").Append(i).Append('}');
				}
				texts[(int)id] = text.ToString();
			}
			return new LanguageTable { indexedStrings = texts };
		}

		static IEnumerable<Csv> Rows(string file)
		{
			Csv csv = new Csv(Read(file));
			// The same Csv object is yielded each time, moved to the next record; callers read a
			// row's cells before advancing and cannot keep a row for later.
			while (csv.reader.ReadNextRecord())
			{
				yield return csv;
			}
		}

		static string Read(string file)
		{
			// Reads from dataDir, so this works only after Main has set it.
			return File.ReadAllText(Path.Combine(dataDir, file));
		}

		/// <summary>
		/// An empty cell is the enum's NULL (0); any other must be a member name.
		/// </summary>
		static T Enum<T>(Csv row, string header)
		{
			return row.Get(header).Length == 0 ? default(T) : row.GetEnum<T>(header);
		}

		static List<T> Enums<T>(string cell, char separator)
		{
			// Each piece must be a member name; Enum.Parse is case-sensitive and throws
			// ArgumentException on an unknown name or on an empty piece from "A||B" or a trailing
			// '|'.
			return new List<string>(cell.Split(separator)).ConvertAll(s => (T)System.Enum.Parse(typeof(T), s));
		}

		/// <summary>
		/// One id for each of the three visual ranks.
		/// </summary>
		static List<eLocalizationId> Repeat(eLocalizationId id)
		{
			// Each call builds a new list, so entries never share one.
			return new List<eLocalizationId> { id, id, id };
		}

		static void Check(bool condition, string message)
		{
			if (!condition)
			{
				// Stops the whole run; files already written stay as written.
				throw new InvalidDataException(message);
			}
		}

		static string Output(string path)
		{
			string file = Path.Combine(resourcesDir, path);
			// Creates any missing folders so the write that follows succeeds on a fresh tree.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			return file;
		}

		static byte[] Proto<T>(T table)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				// Uses protobuf-net with the type given by T, so each table is written as its
				// declared class.
				ProtoBuf.Serializer.Serialize(stream, table);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Fixed entry times, so that the same tables give the same bytes.
		/// </summary>
		static byte[] Zip(Dictionary<string, byte[]> entries)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (ZipFile zip = new ZipFile())
				{
					// Dropping the extra Windows and Unix time fields leaves only LastModified,
					// fixed to ZipTime, so the bytes depend only on entry names and contents.
					zip.EmitTimesInWindowsFormatWhenSaving = false;
					zip.EmitTimesInUnixFormatWhenSaving = false;
					foreach (KeyValuePair<string, byte[]> entry in entries)
					{
						// Entries go in the dictionary's enumeration order.
						zip.AddEntry(entry.Key, entry.Value).LastModified = ZipTime;
					}
					zip.Save(output);
				}
				return output.ToArray();
			}
		}
	}
}
