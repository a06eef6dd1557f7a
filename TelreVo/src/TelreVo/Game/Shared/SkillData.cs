/*
 * Holds skill definitions indexed by eSkillId and answers level, rank and visual rank queries over
 * each skill's LevelProps list, then builds localized description and hint text by formatting
 * level parameters into it. GetLevelProperties accepts levels 1 to LevelProps.Count - 1 and
 * returns null otherwise; on that null GetRank falls back to 0, GetVisualRank to 3 and GetDesc to
 * the unformatted text. Parameter text passes through ApplyValueToPraram, which scales numbers and
 * turns enum names into localized names, before string.Format fills {0} to {2}.
 */
using System;
using ProtoBuf;
using TelreVo;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class SkillData
	{
        [ProtoMember(1)]
        public SkillProperties[] Properties { get; set; }

		public SkillProperties GetProperties( eSkillId id ) {
			// The enum value is the array index, so Properties must be ordered by id.
			return this.Properties[ (int)id ];
		}

		public SkillLevelProperties GetLevelProperties( eSkillId id, int lv ) {
			return this.GetLevelProperties( this.GetProperties( id ), lv );
		}

		public SkillLevelProperties GetLevelProperties( SkillProperties prop, int lv ) {

			if ( prop == null ) return null;

			// Level 0 is never returned; with five entries, levels 1 to 4 resolve.
			if ( lv <= 0 || lv >= prop.LevelProps.Count ) return null;
			
			return prop.LevelProps[lv];
		}

		public static SkillLevelProperties GetLevelPropertiesForRank( SkillProperties prop, int rank ) {
			if ( prop == null ) {
				return null;
			}
			// Returns the first level whose Rank matches, the lowest level of that rank.
			return prop.LevelProps.Find( (l) => l.Rank == rank );
		}

		/// <summary>
		/// rankが表示すべきランクの場合、その最大のレベルを計算する.
		/// </summary>
		public static SkillLevelProperties GetMaxLevelPropertiesForRank( SkillProperties prop, int rank ) {
			if ( prop == null || rank <= 0) {
				return null;
			}

			// rankで上がれる最大rankより1つ上のrankが、一つ上のランクグループのスキルレベルとして始まっている
			int next_rank_index = prop.LevelProps.FindIndex( (l) => l.Rank == rank+1 );
			SkillLevelProperties max_lv_for_rank = null;

			// 上限レベル以上であれば最大のスキルLvを取得
			if ( next_rank_index == -1 ) {
				int prop_count = prop.LevelProps.Count;
				if ( prop_count > 0 ) {
					max_lv_for_rank = prop.LevelProps[ prop_count-1 ];
				}
			} else {
				max_lv_for_rank = prop.LevelProps[ next_rank_index-1 ];
			}

			return max_lv_for_rank;
		}

		public int GetRank( eSkillId id, int lv ) {
			SkillLevelProperties l = this.GetLevelProperties( id, lv );
			if ( l == null ) return 0;
			return l.Rank;
		}

		public int GetVisualRank( eSkillId id, int lv ) {
			SkillLevelProperties l = this.GetLevelProperties( id, lv );
			if ( l == null ) return 3; // 3 is secret
			return l.VisualRank;
		}

		public int GetVisualRank( SkillProperties skill_prop, int lv ) {
			SkillLevelProperties l = this.GetLevelProperties( skill_prop, lv );
			if ( l == null ) return 3; // 3 is secret
			return l.VisualRank;
		}

		public int GetMaxLevelForVisualRank( eSkillId id, int visual_rank ) {
			SkillProperties prop = this.GetProperties( id );
			return this.GetMaxLevelForVisualRank( prop, visual_rank );
		}

        public int GetMaxLevelForVisualRank(SkillProperties prop, int visual_rank)
        {

            if (prop == null || visual_rank == 0)
            {
                return 0;
            }

            // With visual ranks 0,1,1,2 and visual_rank 1, the first visual rank 2 sits at index
            // 3, giving level 2; the highest visual rank finds nothing and gives
            // DEF_MAX_SKILL_LEVEL.
            int index = prop.LevelProps.FindIndex((l) => l.VisualRank == visual_rank + 1);

            if (index == -1)
            {
                return (int)GameDefinitions.DEF_MAX_SKILL_LEVEL;
            }

            return index - 1;
        }

		public int GetMinLevelForViusalRank( eSkillId id, int visual_rank ) {
			SkillProperties prop = this.GetProperties( id );
			return this.GetMinLevelForViusalRank( prop, visual_rank );
		}

        public int GetMinLevelForViusalRank(SkillProperties prop, int visual_rank)
		{

			if ( prop == null || visual_rank == 0 ) {
				return 0;
			}
			
			// The first level showing this visual rank: with visual ranks 0,1,1,2, visual rank 2
			// gives level 3, and an absent rank gives DEF_MAX_SKILL_LEVEL.
			int index = prop.LevelProps.FindIndex( ( l ) => l.VisualRank == visual_rank );

			if ( index == -1 ) {
				return (int)GameDefinitions.DEF_MAX_SKILL_LEVEL;
			}
				
			return index;
		}

        public bool IsCharacterBoost(eSkillId id)
        {
            SkillProperties prop = this.GetProperties(id);
            if (prop == null)
            {
                return false;
            }

            return prop.IsBoost;
        }

		// =============================================
		// ゲージ関係

		// 進化してた目のゲージ数
		public static float GetGagueValueForRank( SkillProperties prop, int rank ) {
			SkillLevelProperties lvProp = GetLevelPropertiesForRank( prop, rank );

			if ( lvProp == null ) return 0;
			return lvProp.ReqRankGaugeValue;
		}

        public int GetFaceIndex( eSkillId skillId, int skillLevel ) {
            // Caps the face index at 3, the value GetVisualRank returns for an unknown level.
            return System.Math.Min( GetVisualRank( skillId, skillLevel ), 3 );
        }

		// ====================================================================
		// STRING

        public string GetAltDesc( SkillProperties prop, int skill_lv ) {

            SkillLevelProperties lv_prop = this.GetLevelProperties(prop, skill_lv);
			if ( lv_prop == null ) {
				return string.Empty;
			}
			int vr = lv_prop.VisualRank;
			// Visual rank 0 is treated as 1 and the index is clamped to 0..2, so AltDescs needs
			// three entries and ranks above 3 reuse the third; numbers stay unscaled with
			// multiplier 1.
			if ( vr < 1 ) {
				vr = 1;
			}

			Localization loc = GameData.Instance.Localization;

			string desc_a = loc.Get( prop.AltDescs[ DrUtils.Clamp( vr-1, 0, 2 ) ] );
            return this.ApplyParamToDesc( desc_a, lv_prop, 1 );
        }

        public string GetDesc(SkillProperties prop, int skill_lv)
        {
			Localization loc = GameData.Instance.Localization;

			string desc = loc.Get( prop.Desc );
			SkillLevelProperties lv_prop = this.GetLevelProperties(prop, skill_lv);
			if ( lv_prop == null ) return desc;

			return this.ApplyParamToDesc( desc, lv_prop );
		}

        public string GetHint(SkillProperties prop, int skillLevel)
        {
            Localization loc = GameData.Instance.Localization;
            string hint = loc.Get(prop.Hint);

			// Unlike GetDesc, this indexes LevelProps directly, so skillLevel must lie in
			// 0..Count-1 or the indexer throws.
			SkillLevelProperties lv_prop = prop.LevelProps[skillLevel];
            if (lv_prop == null) return hint;

            return this.ApplyParamToDesc(hint, lv_prop);
        }

        public string GetRawHint( SkillProperties prop, int rank ) {
            Localization loc = GameData.Instance.Localization;
            return loc.Get( prop.Hint );
        }

		// ----------------------------------------

		/// ArgsをPramに適用する
		public string ApplyValueToPraram( ref string paramText, SkillLevelProperties lv_prop, int multiplier ) {

			Localization loc = GameData.Instance.Localization;

			// Null or empty text is returned unchanged.
			if ( string.IsNullOrEmpty( paramText ) != false ) {
				// nop.
			} else {
				int param_val;
				if ( int.TryParse( paramText, out param_val ) == false ) {
					// 数値じゃない場合は 文字列として扱う

					BlockId blockId = BlockId.NULL;
					eElementTypeId elementTypeId = eElementTypeId.NULL;
					eCharacterId characterId = eCharacterId.NULL;

					// blockId
					// 数値に変換不可の値は文字列
					if ( DrUtils.GetEnum( out blockId, paramText, false ) ) {
						paramText = loc.Get( blockId );
					}
					// elementTypeId
					else if ( DrUtils.GetEnum( out elementTypeId, paramText, false ) ) {
						paramText = loc.Get( elementTypeId );
					}
					// characterId
					else if ( DrUtils.GetEnum( out characterId, paramText, false ) ) {
						string locName = "MSG_NAME_" + paramText;
						// Character names use the localization id MSG_NAME_ plus the parameter
						// text; Enum.Parse throws if no such id exists.
						eLocalizationId id = (eLocalizationId)Enum.Parse( typeof( eLocalizationId), locName );
						paramText = loc.Get( id );
					}

				} else { // 数値に変換できた場合は 設定されたレベル基礎値と掛ける

					// Numbers are scaled only when multiplier isn't 1: "5" with 2 gives "10", and
					// with 1 the original text is kept as written.
					if ( multiplier != 1 ) {
						paramText = ( param_val * multiplier ).ToString();
					}
				}

			}

			return paramText;
		}


		public string ApplyParamToDesc( string desc_str, SkillLevelProperties lv_prop, int multiplier = 1 ) {

			// Missing parameters become empty strings; only the first two go through
			// ApplyValueToPraram, the third is formatted as stored.
			string param0 = ( lv_prop.Params.Count > 0 ) ? lv_prop.Params[0].Value : string.Empty;
			string param1 = ( lv_prop.Params.Count > 1 ) ? lv_prop.Params[1].Value : string.Empty;
			string param2 = ( lv_prop.Params.Count > 2 ) ? lv_prop.Params[2].Value : string.Empty;

			this.ApplyValueToPraram( ref param0, lv_prop, multiplier );
			this.ApplyValueToPraram( ref param1, lv_prop, multiplier );

			return string.Format( desc_str, param0, param1, param2 );
		}

		public string ApplyParamToDescWithDelta( string desc_str, SkillLevelProperties lv_prop, int multiplier, int delta ) {

			string param0 = ( lv_prop.Params.Count > 0 ) ? lv_prop.Params[0].Value : string.Empty;
			string param1 = ( lv_prop.Params.Count > 1 ) ? lv_prop.Params[1].Value : string.Empty;
			string param2 = ( lv_prop.Params.Count > 2 ) ? lv_prop.Params[2].Value : string.Empty;

			string paramD0 = param0;
			string paramD1 = param1;

			this.ApplyValueToPraram( ref param0, lv_prop, multiplier );
			this.ApplyValueToPraram( ref param1, lv_prop, multiplier );

			this.ApplyValueToPraram( ref paramD0, lv_prop, delta );
			this.ApplyValueToPraram( ref paramD1, lv_prop, delta );

			// Each of the first two parameters shows a scaled value plus a delta-scaled one: "5"
			// with multiplier 2 and delta 3 gives "(10 + 15)".
			return string.Format( desc_str, "(" + param0 + " + " + paramD0 + ")", "(" + param1 + " + " + paramD1 + ")", param2 );
		}


		// ----------------------------------------

		private void LogError( string msg ) {
		}

		private void LogWarning( string msg ) {
		}
	}
}
