/*
 * Static helpers for the current stage. They shuffle slot indices with the stage's random source
 * and pick random blocks, hero slots and drop columns. They also send the stage-start request,
 * apply pre-stage boost skills, find a stage's boss and count connected slots. Most helpers read
 * Stage.Current, so a stage must be running. ProcessRandomBlocks and GetConnectedSlotsCount reuse
 * the static tmpIndices and tmpBlockInfos buffers between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Net;

namespace TelreVo
{
	public class StageUtils
	{
		/// <summary>
		/// Sized to cover every slot index, so ProcessRandomBlocks visits the whole board in
		/// shuffled order.
		/// </summary>
		static int[] tmpIndices = new int[HexUtils.MaxSlots];
		static List<BlockInfo> tmpBlockInfos = new List<BlockInfo>(HexUtils.MaxSlots);

		/// <summary>
		/// An element missing from this map makes GetBlockIdFromCharacterId throw
		/// KeyNotFoundException.
		/// </summary>
		public static Dictionary<eElementTypeId, BlockId> elementToBlockIdMap = 
			new Dictionary<eElementTypeId, BlockId>() {
				{ eElementTypeId.ETY_FIRE, BlockId.BBS_FIRE }, 
				{ eElementTypeId.ETY_WATER, BlockId.BBS_WATER }, 
				{ eElementTypeId.ETY_LIGHT, BlockId.BBS_LIGHT }, 
				{ eElementTypeId.ETY_TREE, BlockId.BBS_TREE }, 
				{ eElementTypeId.ETY_DARK, BlockId.BBS_DARK } 
		};

		public static BlockId GetBlockIdFromCharacterId(eCharacterId charId)
		{
			CharacterData charData = GameData.Instance.CharacterData;
			CharacterProperties cprops = charData.GetProperties(charId);
			eElementTypeId etype = cprops.elementType;
			return elementToBlockIdMap[etype];
		}

		/// <summary>
		/// Inside-out Fisher–Yates shuffle: fills the first numIndices entries with a random
		/// permutation of startIndex up to startIndex+numIndices-1, and leaves later entries as
		/// they were. E.g. with start 0, count 3 and draws j=0 then j=1: [0] becomes [1,0], then
		/// [1,2,0]. When numIndices exceeds the array length, the array is returned unchanged.
		/// </summary>
		public static void GetShuffledIndices(Stage stage, int startIndex, int numIndices, ref int[] indices)
		{
			if (numIndices > indices.Length) {
				// numIndices must be always less than or equal to indices.Length
				return;
			}
			// indices array always contains the calculation from the latest, so we don't need to always worry about stale data.
			System.Random rand = stage.Rand.Rand;
			indices[0] = startIndex;
			for (int i = 1; i < numIndices; i++) {
				int j = rand.Next(i + 1);
				if (j != i) {
					indices[i] = indices[j];
				}
				indices[j] = startIndex + i;
			}
		}

		public static void GetShuffledIndices(Stage stage, int startIndex, ref int[] indices)
		{
			GetShuffledIndices(stage, startIndex, indices.Length, ref indices);
		}

		/// <summary>
		/// Visits every slot once in random order and passes each in-place block in an unlocked
		/// slot to action; a true return stops the walk, so action can take a single block or go on
		/// through many.
		/// </summary>
		public static void ProcessRandomBlocks(Func<Block, bool> action)
		{
			Stage stage = Stage.Current;
			Board board = stage.Board;
			GetShuffledIndices(stage, 0, ref tmpIndices);
			for (int i = 0; i < tmpIndices.Length; i++) {
				Slot slot = board.Slots[tmpIndices[i]];
				if (null == slot || slot.isLocked || null == slot.block || !slot.block.IsInPlace) {
					continue;
				}
				
				if (action.Invoke(slot.block)) {
					break;
				}
			}
		}

		/// <summary>
		/// Success needs a non-null StageStartResponseDto with status Success. A different object
		/// type, a failed status or a transport error all lead to errorCallback. New best friends
		/// are stored before callback runs, and the error handler returns false to the connection
		/// layer.
		/// </summary>
		public static void TryStageStart (eStageId stageId, List<eSkillId> prestage_boost_list, bool bDeductElixir, 
		                                  List<String> multiplayerFriends, Action<StageStartResponseDto> callback, Action errorCallback) {
			Connection.Instance.Server.StageStart(stageId, Player.Instance.UserState.Dto.LunchBoxSelection, prestage_boost_list, bDeductElixir, multiplayerFriends,
				new ResponseCallback ((Response res) => {
					StageStartResponseDto response = res.Object as StageStartResponseDto;    
					if (response != null  && response.status == TelreVo.Game.ServiceModel.Dtos.OperationStatus.Success) {
						if (response.NewMultiplayerBestFriends != null && response.NewMultiplayerBestFriends.Count > 0) {
							Friends.UpdateBestFriendList(response.NewMultiplayerBestFriends );
						}
						if (callback != null) {
							callback(response);
						}
					} 
					else {
						if (errorCallback != null) {
							errorCallback();
						}
					}
				}),    
				new ErrorCallback ((ErrorResponse response) => {
					if (errorCallback != null) {
						errorCallback();
					}
					return false;
				})
			);
		}

		/// <summary>
		/// Starts at a random column and wraps with modulo, so each column is tried once; with 8
		/// columns and start 6 the order is 6, 7, 0 … 5. Without a block, the first valid column
		/// wins; with a block, the column also needs a row that passes CheckSlotIsDropSuitable.
		/// Returns -1 if no column qualifies.
		/// </summary>
		public static int GetValidPendingColumn(Block block = null)
		{
			Board board = Stage.Current.Board;
			int startColumn = Stage.Current.Rand.RangeInt(0, HexUtils.Columns);
			for (int j = startColumn; j < startColumn + HexUtils.Columns; j++)
			{
				int column = j % HexUtils.Columns;
				if (board.ValidColumns[column])
				{
					if (block == null)
						return column;
					int len = HexUtils.NumRows(column);
					for (int r = 0; r < len; r++)
					{
						if (block.CheckSlotIsDropSuitable(new HexCoord(column, r)))
							return column;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Scans rows from the highest index down and returns one above the first existing slot
		/// whose setup entry (index column × MaxRows + row) is missing or not BlockType.NULL. If
		/// none qualifies, row ends at -1 and 0 is returned.
		/// </summary>
		public static int GetValidPendingRow(int column)
		{
			Board board = Stage.Current.Board;
			List<StageSlotResource> stage_slots = Stage.Current.Setup.Slots;
			int row = HexUtils.NumRows(column) - 1;
			for (; row >= 0; row--)
			{
				Slot slot = board.GetSlot(column, row);
				if (slot != null)
				{
					StageSlotResource s_r = stage_slots.Find((StageSlotResource res) => res.SlotIndex == column * HexUtils.MaxRows + row);
					if (s_r != null && s_r.BlockType == BlockType.NULL)
						continue;
					else
						return row + 1;
				}
			}
			return row + 1;
		}

		/// <summary>
		/// Returns up to count coordinates of hero blocks in unlocked slots, in random order, and
		/// fewer when the board has fewer heroes; it uses its own index array rather than
		/// tmpIndices.
		/// </summary>
		public static List<HexCoord> GetRandomHeroCoords(int count)
		{
			List<HexCoord> coords = new List<HexCoord>();
			int[] indices = new int[HexUtils.Columns * HexUtils.MaxRows];
			GetShuffledIndices(Stage.Current, 0, ref indices);
			for (int i = 0; i < indices.Length; i++)
			{
				Slot slot = Stage.Current.Board.Slots[indices[i]];
				if (null == slot || slot.isLocked || null == slot.block || slot.block.Type != BlockType.BTY_HERO) {
					continue;
				}				
				coords.Add(slot.hc);
				if (coords.Count >= count)
				{
					break;
				}				
			}
			return coords;
		}

		/// <summary>
		/// Reads only entry 1 of the skill's LevelProps; each matching part id applies its effect,
		/// and other ids do nothing.
		/// </summary>
		public static void ApplySkill(eSkillId skillId, Transform parent = null)
		{
			SkillProperties sprops = GameData.Instance.SkillData.GetProperties(skillId);
			if (sprops == null) return;

			if (sprops.PartId == eSkillPartId.PS_BOOST_BLOCK_SPAWN)
			{
				ApplyBoostBlockSpawn(sprops.LevelProps[1].Params);
			}
			if (sprops.PartId == eSkillPartId.PS_BOOST_MULTI_SPAWN)
			{
				ApplyBoostMultiSpawn(sprops.LevelProps[1].Params, parent);
			}

			if( sprops.PartId == eSkillPartId.PS_ENABLE_BOMB )
			{
				Stage.Current.Logic.EnableBombReplace = true;
			}

			if( sprops.PartId == eSkillPartId.PS_BOOST_CHARACTER_XP )
			{
				// Params[0] is a percentage turned into an extra fraction: 150 gives 0.5, and
				// values of 100 or less clamp to 0.
				Stage.Current.Logic.CharacterXPBoost = Mathf.Max( sprops.LevelProps[1].Params[0].GetFloat()/100.0f - 1, 0 );
			}
		}

		private static void ApplyBoostBlockSpawn(List<SkillParam> skillParams)
		{
			// Params are read by position: block id, amount, block type.
			BlockId blockId = skillParams[0].GetEnum<BlockId>("NULL");
			int amount = skillParams[1].GetInt();
			BlockType blockType = skillParams[2].GetEnum<BlockType>("NULL");

			for (int i = 0; i < amount; i++)
			{
				SpawnBlock(blockType, blockId);
			}
		}

		private static void ApplyBoostMultiSpawn(List<SkillParam> skillParams, Transform parent)
		{
			// Parallel arrays: the loop stops at the shorter of blockIds and amounts, so
			// blockTypes must be at least that long.
			BlockId[] blockIds = skillParams[0].GetEnumArray<BlockId>("NULL");
			int[] amounts = skillParams[1].GetIntArray();
			BlockType[] blockTypes = skillParams[2].GetEnumArray<BlockType>("NULL");
			// Shared by ref across all spawned items so they line up in one row.
			int xPos = -50;

			for (int i = 0; i < blockIds.Length && i < amounts.Length; i++)
			{
				int amount = amounts[i];
				for (int j = 0; j < amount; j++)
				{
					if (parent == null)
					{
						SpawnBlock(blockTypes[i], blockIds[i]);
					}
					else
					{
						SpawnAdditionalItem(blockTypes[i], blockIds[i], parent, ref xPos);
					}
				}
			}
		}

		private static void SpawnBlock(BlockType type, BlockId id)
		{
			Block block = BlockPool.Instance.Allocate(type, id, Vector3.zero, null, true);
			UIFlyingPreStageBoost.Create(block);
		}

		private static void SpawnAdditionalItem(BlockType type, BlockId id, Transform parent, ref int xPos)
		{
			Block block = BlockPool.Instance.Allocate(type, id, Vector3.zero, null, true);
			block.transform.parent = parent;
			// Each item moves xPos by 70 plus the block's local x after parenting, so with that x
			// at 0 the first item lands at 20 and the next at 90.
			xPos += (int)block.transform.localPosition.x + 70;
			block.transform.localPosition = new Vector3(xPos, 0, 0);
			block.transform.localScale = new Vector3(0.3f, 0.3f, 1.0f);
		}

		/// <summary>
		/// Returns the first monster flagged IsBoss, searching setups, then waves, then monsters in
		/// list order; when the stage or a boss is not found, the outs stay NULL or -1.
		/// </summary>
		public static bool FindBoss(eStageId stageId, 
		                            out eCharacterId eBossId, out int iBossLevel,
		                            out eSkillId eBossSkillId, out int iBossSkillLevel)
		{
			eBossId = eCharacterId.NULL;
			iBossLevel = -1;
			eBossSkillId = eSkillId.NULL;
			iBossSkillLevel = -1;
		
			StageResource stage = GameData.Instance.StageData.FindStage(stageId);
			if (stage == null)
			{
				return false;
			}
			List<StageSetupResource> setups = stage.Setups;
			for (int setupIdx = 0; setupIdx < setups.Count; setupIdx++)
			{
				StageSetupResource setup = setups[setupIdx];
				List<StageMonsterWaveResource> waves = setup.MonsterWaves;
				for (int waveIdx = 0; waveIdx < waves.Count; waveIdx++)
				{
					StageMonsterWaveResource wave = waves[waveIdx];
					for (int monIdx = 0; monIdx < wave.Monsters.Count; monIdx++)
					{
						StageCharacterResource mon = wave.Monsters[monIdx];
						if (mon.Id != eCharacterId.NULL && mon.IsBoss == true)
						{
							eBossId = mon.Id;
							iBossLevel = mon.Level;
							eBossSkillId = GameData.Instance.CharacterData.GetProperties(eBossId).skillId;
							iBossSkillLevel = mon.SkillLevel;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Counts slots reachable through unlocked neighbours, using isRecursiveLocked as a visited
		/// mark, then clears those marks so the next search starts fresh; a null or locked start
		/// gives 0.
		/// </summary>
		public static int GetConnectedSlotsCount(Slot slot)
		{
			if (null == slot || slot.isLocked) {
				return (0);
			}
			tmpBlockInfos.Clear();
			FindConnectedSlots(slot, tmpBlockInfos);

			int count = tmpBlockInfos.Count;
			for (int i = 0; i < count; i++) {
				tmpBlockInfos[i].slot.isRecursiveLocked = false;
			}
			tmpBlockInfos.Clear();
			return count;
		}

		/// <summary>
		/// Depth-first over the six hex neighbours; marking the slot before recursing stops it
		/// being counted twice. Only lock state is checked, not whether a slot holds a block.
		/// </summary>
		private static void FindConnectedSlots(Slot slot, List<BlockInfo> blockInfos) 
		{
			slot.isRecursiveLocked = true;
			HexCoord hc = slot.hc;
			blockInfos.Add(new BlockInfo(slot, debrisDelayTime:0.2f));
			
			Board board = Stage.Current.Board;
			for (int i = 0; i < 6; i++)
			{
				HexCoord n = HexUtils.GetNeighbour(hc.q, hc.r, i);
				Slot s = board.GetSlot(n);
				if (null != s && !s.isRecursiveLocked && !s.isLocked) {
					FindConnectedSlots(s, blockInfos);
				}
			}
		}
	}
}
