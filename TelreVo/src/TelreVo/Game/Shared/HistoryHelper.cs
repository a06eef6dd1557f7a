/*
 * Keeps play history as HistoryItemDto entries keyed by requirement type and id, each holding a
 * running total and a count. It also turns that history into the target value string of an unlock
 * requirement. AddHistoryValue accumulates into an entry and SetHistoryValue overwrites one, and
 * both create the entry when it is absent. The readers return averages through GetAverage, which
 * returns the total when the count is zero. GetHistoryValue picks which average or which stage,
 * area, element or bomb type a requirement refers to. It then scales the result by the first
 * requirement value, rounds it by a per-type rule and raises it to the second value as a floor.
 */
using System.Collections.Generic;

using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Game.Shared
{
    public static class HistoryHelper
    {
        /// <summary>
        /// req_values[0] is a multiplier (1 when unparsable), req_values[1] a minimum, and
        /// req_values[2] the id for the specific-id types. The "highest" types return an enum name
        /// instead of a number. The method returns empty for NULL and for types that match no
        /// rounding rule and lack "_CHK_AVG_" in their name.
        /// </summary>
        public static string GetHistoryValue(List<HistoryItemDto> history_items, List<ProgressionDto> progression, StageData stageData, eUnlockRequireType req_type, string[] req_values)
        {
            string id = string.Empty;

            float value = 0;
            float count = 0;

            switch (req_type)
            {
                case eUnlockRequireType.NULL:
                    return string.Empty;
                case eUnlockRequireType.URT_CHK_AVG_ELEMENT_BLOCK_COUNT:
                    // The id is parsed into the enum and turned back into its name, so the lookup
                    // key matches how entries are stored.
                    id = req_values[2];
                    eElementTypeId element_type;
                    DrUtils.GetEnum<eElementTypeId>(out element_type, id, false);
                    value = HistoryHelper.GetValue(history_items, eUnlockRequireType.URT_CHK_AVG_ELEMENT_BLOCK_COUNT, element_type.ToString(), true);
                    count = 1;
                    break;
                case eUnlockRequireType.URT_CHK_HIGHEST_AVG_ELEMENT_TYPE_ID:
                    {
                        return HistoryHelper.GetElementTypeWithHighestBlockCount( history_items ).ToString();
                    }
                case eUnlockRequireType.URT_CHK_AVG_AREA_KILL_CHAR_COUNT:
                    id = req_values[2];
                    eAreaId area_id;
                    DrUtils.GetEnum<eAreaId>(out area_id, id, false);
                    value = HistoryHelper.GetValue(history_items, eUnlockRequireType.URT_CHK_AVG_AREA_KILL_CHAR_COUNT, area_id.ToString(), false);
                    count = 1;
                    break;
                case eUnlockRequireType.URT_CHK_HIGHEST_STAGE_ENTER_ID:
                    {
                        eStageId stage_id = PlayerHelper.GetRandomStage(progression, stageData);
                        // When no stage qualifies, the raw first requirement value is returned as
                        // the default.
                        if (stage_id == eStageId.NULL) return req_values[0]; // 要求条件を満たすステージがない場合はデフォルト値を返す
                        return stage_id.ToString();
                    }
                case eUnlockRequireType.URT_CHK_HIGHEST_AREA_ENTER_ID:
                    {
                        eAreaId rand_area_id = PlayerHelper.GetRandomArea(progression);
                        if (rand_area_id == eAreaId.NULL) return req_values[0]; // 要求条件を満たすエリアがない場合はデフォルト値を返す
                        return rand_area_id.ToString();
                    }
                case eUnlockRequireType.URT_CHK_AVG_BOMB_FORM_SPECIFIC_COUNT:
                    id = req_values[2];
                    BlockId block_type;
                    DrUtils.GetEnum<BlockId>(out block_type, id, false);
                    value = HistoryHelper.GetValue(history_items, eUnlockRequireType.URT_CHK_AVG_BOMB_FORM_SPECIFIC_COUNT, block_type.ToString(), false);
                    count = 1;
                    break;
                case eUnlockRequireType.URT_CHK_HIGHEST_AVG_BOMB_FORM_BASE_ID:
                {
                    return HistoryHelper.GetBombBlockIdWithHighestCount( history_items ).ToString();
                }
                case eUnlockRequireType.URT_CHK_AVG_SKILL_RANK_USE_COUNT:
                    id = req_values[2];
                    // "NULL" makes GetValue treat the id as absent, so it sums per-entry averages
                    // across every entry of this type.
                    if (id == "0") id = "NULL"; // int型無しはNULLで0が入ってるので補正
                    value = HistoryHelper.GetValue(history_items, eUnlockRequireType.URT_CHK_AVG_SKILL_RANK_USE_COUNT, id, true);
                    count = 1;
                    break;
                default:
                {
                    // id is still empty on this path, so this matches the entry stored under an
                    // empty id and takes its raw total and count.
                    HistoryItemDto dto = history_items.Find(t => (t.ReqType == req_type && t.Id == id));
                    if (dto != null)
                    {
                        value = dto.TotalValue;
                        count = dto.Count;
                    }
                    break;
                }
            }

            float avg_value = value;
            // Only the default case can leave a count above 1. The other cases already hold an
            // average and set count to 1.
            if (count > 1) avg_value = avg_value / count;

            float multi = 1f;
            float def_value = 0;
            // TryParse writes 0 on failure, so the multiplier is put back to 1. The default stays
            // 0 when the second value is unparsable.
            if (!float.TryParse(req_values[0], out multi)) multi = 1;
            float.TryParse(req_values[1], out def_value);
            float final_value = 0;

            // 切り捨て
            switch (req_type)
            {
                case eUnlockRequireType.URT_CHK_AVG_COIN_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_TREASUREBOX_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_STARSTICK_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_FEVER_TIME_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_DAILY_STAGE_CLEAR_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_ALLCLEAR_COUNT:
                    // Rounds down. For example, an average of 3.7 with multiplier 2 gives 7.4,
                    // which floors to 7 before the default is applied.
                    final_value = HistoryHelper.AdjustValueByDefault((float)System.Math.Floor(avg_value * multi), def_value);
                    return final_value.ToString();
                // 四捨五入
                case eUnlockRequireType.URT_CHK_AVG_STAGE_LOAD_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_BOMB_FORM_SPECIFIC_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_SKILL_RANK_USE_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_COMBO_COUNT:
                    // Math.Round on a double rounds halves to the even neighbour, so 2.5 becomes 2
                    // and 3.5 becomes 4.
                    final_value = HistoryHelper.AdjustValueByDefault((float)System.Math.Round(avg_value * multi), def_value);
                    return final_value.ToString();
                // 四捨五入　概算（500）
                case eUnlockRequireType.URT_CHK_AVG_DAMAGE_DONE:
                case eUnlockRequireType.URT_CHK_AVG_JET_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_JET_CONNECT_COUNT:
                    // Rounds to the nearest 500. For example, 1320 / 500 = 2.64, which rounds to
                    // 3, giving 1500.
                    final_value = HistoryHelper.AdjustValueByDefault((float)System.Math.Round(avg_value * multi / 500) * 500, def_value);
                    return final_value.ToString();
                // 四捨五入　概算（5）
                case eUnlockRequireType.URT_CHK_AVG_AREA_KILL_CHAR_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_STAGE_SCORE:
                case eUnlockRequireType.URT_CHK_AVG_STAGE_LOAD_BLOCK_COUNT:
                case eUnlockRequireType.URT_CHK_AVG_STAGE_JET_SIZE:
                case eUnlockRequireType.URT_CHK_AVG_ELEMENT_BLOCK_COUNT:
                    // Rounds to the nearest 5. For example, 17.4 / 5 = 3.48, which rounds to 3,
                    // giving 15.
                    final_value = HistoryHelper.AdjustValueByDefault((float)System.Math.Round(avg_value * multi / 5) * 5, def_value);
                    return final_value.ToString();
                default:
                    // (未定義系)
                    if (req_type.ToString().Contains("_CHK_AVG_")){
                        final_value = HistoryHelper.AdjustValueByDefault((float)System.Math.Round(avg_value * multi), def_value);
                        return final_value.ToString();
                    }
                    return string.Empty;
            }
        }

        /// <summary>
        /// Scans every element type below COUNT except NULL and keeps the one with the highest
        /// average block count. Ties keep the earlier type. With no history, the first non-NULL
        /// type wins, because its 0 beats the starting -1.
        /// </summary>
        public static eElementTypeId GetElementTypeWithHighestBlockCount(List<HistoryItemDto> history_items)
        {
            // エレメント別平均コンボ数データから、一番多いエレメントを取得
            eElementTypeId ret = eElementTypeId.ETY_FIRE;
            float max = -1;
            for (int elem_type_idx = 0; elem_type_idx < (int)eElementTypeId.COUNT; elem_type_idx++)
            {
                eElementTypeId elem_type = (eElementTypeId)elem_type_idx;
                if (elem_type == eElementTypeId.NULL)
                {
	                continue;
	            }

                string elem_type_str = elem_type.ToString();
                float cur_value = HistoryHelper.GetValueByReqTypeAndId( history_items, eUnlockRequireType.URT_CHK_AVG_ELEMENT_BLOCK_COUNT, elem_type_str );
                if (cur_value > max)
                {
                    max = cur_value;
                    ret = elem_type;
                }
            }

            return ret;
        }

        /// <summary>
        /// Compares only these four bomb types, in array order. Ties keep the earlier entry, and
        /// with no history BBS_VERTICAL_BOMB is returned.
        /// </summary>
        public static BlockId GetBombBlockIdWithHighestCount( List<HistoryItemDto> history_items )
        {
            BlockId ret = BlockId.BBS_VERTICAL_BOMB;
            float max = -1;
			BlockId[] bombTypes = new BlockId[]{BlockId.BBS_VERTICAL_BOMB, BlockId.BBS_CROSS_BOMB, BlockId.BBS_MYBLOCK_BOMB, BlockId.BBS_BOMB};
            foreach ( BlockId currBlockId in bombTypes ) {
                float cur_value = HistoryHelper.GetValueByReqTypeAndId( history_items, eUnlockRequireType.URT_CHK_AVG_BOMB_FORM_SPECIFIC_COUNT, currBlockId.ToString() );
                if (cur_value > max)
                {
                    max = cur_value;
                    ret = currBlockId;
                }
            }

            return ret;
        }

        /// <summary>
        /// A zero value means no data and yields the default. Otherwise the default acts as a
        /// floor. For example, (0, 50) gives 50, (30, 50) gives 50 and (80, 50) gives 80.
        /// </summary>
        private static float AdjustValueByDefault(float avg_value, float default_value)
        {
            if (avg_value == 0) return default_value;
            return System.Math.Max(avg_value, default_value);
        }

        /// <summary>
        /// A real id reads that single entry's average. An empty id or "NULL" aggregates every
        /// entry of the type.
        /// </summary>
        public static float GetValue(List<HistoryItemDto> history_items, eUnlockRequireType req_type, string id_str, bool use_avg_total)
        {
            if ( !string.IsNullOrEmpty( id_str) && id_str != "NULL") 
                return HistoryHelper.GetValueByReqTypeAndId( history_items, req_type, id_str );

            return HistoryHelper.GetValueByReqType( history_items, req_type, use_avg_total);
        }

        /// <summary>
        /// With use_avg_total false, this returns the pooled average: summed totals divided by
        /// summed counts. With it true, it returns the sum of per-entry averages. For example,
        /// entries (10, 2) and (30, 3) give 40 / 5 = 8 pooled, or 5 + 10 = 15 summed.
        /// </summary>
        public static float GetValueByReqType(List<HistoryItemDto> history_items, eUnlockRequireType req_type, bool use_avg_total)
        {
            float value = 0;
            int count = 0;
            //  現在エントリーは一つのみ。将来的に一つのタイプでも複数の条件がある場合は、編集してください。
            List<HistoryItemDto> dtos = history_items.FindAll(t => (t.ReqType == req_type));
            foreach (HistoryItemDto dto in dtos) {
                if (!use_avg_total)
                {
                    value += dto.TotalValue;
                    count += dto.Count;
                }
                else
                {
                    value += HistoryHelper.GetAverage(dto.TotalValue, dto.Count);
                }
            }

            // With a summed count of zero, GetAverage returns the summed total unchanged.
            if (!use_avg_total) return HistoryHelper.GetAverage(value, count);

            return value;
        }
        public static float GetValueByReqTypeAndId(List<HistoryItemDto> history_items, eUnlockRequireType req_type, string id_str)
        {
            HistoryItemDto dto = history_items.Find(t => (t.ReqType == req_type && t.Id == id_str));
            if (dto == null) return 0;

            return HistoryHelper.GetAverage( dto.TotalValue, dto.Count );
        }

        /// <summary>
        /// A zero count returns the total itself instead of dividing.
        /// </summary>
        public static float GetAverage(float total_value, int total_count)
        {
			if (total_count == 0) {
				return total_value;	// zero divide対策
			}
			return (total_value / total_count);
        }

        public static HistoryItemDto GetHistoryItem(List<HistoryItemDto> history_items, eUnlockRequireType req_type, string id) 
        {
            return history_items.Find(t => (t.ReqType == req_type && t.Id == id));
        }
        /// <summary>
        /// Adds value and attempts to the first entry matching the type and id, creating it from
        /// zero if it is missing. An attempts value of 0 raises the total without changing the
        /// count.
        /// </summary>
        public static HistoryItemDto AddHistoryValue(List<HistoryItemDto> history_items, eUnlockRequireType req_type, string id, float value, int attempts)
        {
            HistoryItemDto dto = history_items.Find(t => (t.ReqType == req_type && t.Id == id));
            if (dto == null)
            {
                dto = new HistoryItemDto();
                dto.ReqType = req_type;
                dto.Id = id;
                dto.TotalValue = 0;
                dto.Count = 0;
                history_items.Add(dto);
            }
            dto.TotalValue += value;
            dto.Count += attempts;
            return dto;
        }

        /// <summary>
        /// Replaces the total and count of the matching entry, creating it if it is missing, so
        /// earlier accumulated values are discarded.
        /// </summary>
        public static HistoryItemDto SetHistoryValue(List<HistoryItemDto> history_items, eUnlockRequireType req_type, string id, float value, int attempts)
        {
            HistoryItemDto dto = history_items.Find(t => (t.ReqType == req_type && t.Id == id));
            if (dto == null)
            {
                dto = new HistoryItemDto();
                dto.ReqType = req_type;
                dto.Id = id;
                dto.TotalValue = 0;
                dto.Count = 0;
                history_items.Add(dto);
            }
            dto.TotalValue = value;
            dto.Count = attempts;
            return dto;
        }
    }
}
