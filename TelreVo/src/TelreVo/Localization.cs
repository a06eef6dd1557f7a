/*
 * Resolves display text for the current language from a string table indexed by eLocalizationId.
 * SetLanguage loads that table and the SDF parameters through ResourcesManager, and every lookup
 * ends in Get(eLocalizationId), so a language must be set before any lookup. Typed overloads
 * either build a key such as "MSG_NAME_" plus an enum name and parse it, or read key names from
 * GameData character, skill and stage properties. A missing key yields "UNDEF", while absent game
 * data mostly yields an empty string.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo {
	public class Localization {

		/// <summary>
		/// Stays null until SetLanguage runs, so lookups made after the parameterless constructor
		/// fail until a language is set.
		/// </summary>
		private LanguageTable langData;
		private eLanguages language;
		public string DeviceCountryCode { get; private  set; }
		public string LanguageStr { get; private set; }

		public eLanguages Language { get { return language; } }

		// 요일 매치 인덱스
		public Dictionary<DayOfWeek, eLocalizationId> dayToLocId = new Dictionary<DayOfWeek, eLocalizationId>{
			{ DayOfWeek.Monday, eLocalizationId.DAY_MON },
			{ DayOfWeek.Tuesday, eLocalizationId.DAY_TUE },
			{ DayOfWeek.Wednesday, eLocalizationId.DAY_WED },
			{ DayOfWeek.Thursday, eLocalizationId.DAY_THU },
			{ DayOfWeek.Friday, eLocalizationId.DAY_FRI },
			{ DayOfWeek.Saturday, eLocalizationId.DAY_SAT },
			{ DayOfWeek.Sunday, eLocalizationId.DAY_SUN }
		};


		/// <summary>
		/// Leaves the language unset; SetLanguage must follow before any Get call.
		/// </summary>
		public Localization() {

		}

		public Localization(eLanguages language) {
			LanguageStr = language.ToString();
			SetLanguage(language);
		}

		public void SetDeviceCountryCode(string countryCode) {
			DeviceCountryCode = countryCode;
		}

		/// <summary>
		/// Replaces the string table, so every later lookup uses the new language.
		/// </summary>
		public void SetLanguage(eLanguages language) {
			this.language = language;
			langData = ResourcesManager.Instance.GetLanguageDB(language);
			ResourcesManager.Instance.SetupSDFParameter(language);
		}


		/// <summary>
		/// The enum value is used directly as an array index; a value outside the table, including
		/// a negative one, gives "UNDEF" instead of throwing.
		/// </summary>
		public string Get(eLocalizationId id) {
			if ((int)id > -1 && (int)id < langData.indexedStrings.Length)
				return langData.indexedStrings[(int)id];
			return "UNDEF";
		}


		/// <summary>
		/// Enum.Parse is case-sensitive and also accepts numeric text, which then goes through the
		/// same bounds check; any parse failure is turned into "UNDEF".
		/// </summary>
		public string Get(string id) {
			try {
				eLocalizationId lid = (eLocalizationId)Enum.Parse(typeof(eLocalizationId), id);
				return Get(lid);
			}
			catch (Exception) {
				return "UNDEF";
			}
		}
		/// <summary>
		/// The dictionary maps all seven DayOfWeek values, so this lookup cannot miss a key.
		/// </summary>
		public string GetDay(DateTime date) {
			return Get(dayToLocId[date.DayOfWeek]);
		}
		// Get with arguments
		public string GetWithArgs(eLocalizationId id, params object[] args) {
			// "UNDEF" is returned without formatting; a format string whose placeholders need more
			// args than were given throws, which becomes "FMTEXP".
			string fmt = Get(id);
			if ("UNDEF" == fmt) { return fmt; }
			try {
				return string.Format(fmt, args);
			}
			catch (Exception) {
				return "FMTEXP";
			}
		}
		// 캐릭터 레벨에 따른 이름 
		public string GetCharacterName(CharacterDto charDto) {
			// Names are chosen by visual rank, not raw skill level.
			return Get(charDto.Id, charDto.SkillLevel);
		}
		public string Get(eCharacterId charId, int skillLevel) {
			var prop = GameData.Instance.CharacterData.GetProperties(charId);
			if (prop == null) { return string.Empty; }
			if (null == prop.names) { return string.Empty; }
			// 스킬레벨을 비주얼레벨로 변환
			int visualLevel = GameData.Instance.SkillData.GetVisualRank(prop.skillId, skillLevel);
			// Visual ranks are 1-based, so rank 2 reads names[1].
			return Get(prop.names[visualLevel - 1]);
		}
		/// <summary>
		/// Ref outputs keep the same empty-string fallbacks, so both are always assigned.
		/// </summary>
		public void Get(eCharacterId charId, int skillLevel, ref string name, ref string ingredient_name) {
			var prop = GameData.Instance.CharacterData.GetProperties(charId);
			if (prop == null) { name = string.Empty; ingredient_name = string.Empty; return; }
			if (null == prop.names) { name = string.Empty; }
			// 스킬레벨을 비주얼레벨로 변환
			int visualLevel = GameData.Instance.SkillData.GetVisualRank(prop.skillId, skillLevel);
			if (null != prop.names) { name = Get(prop.names[visualLevel - 1]); }
			if (null == prop.ingredients) { ingredient_name = string.Empty; }
			else { ingredient_name = Get(prop.ingredients[visualLevel - 1]); }
		}

		// 각종 아이템들로 
		public string Get(eElementTypeId eleTypeId) {
			// Keys follow "MSG_NAME_" plus the enum name, for example an element named FIRE looks
			// up MSG_NAME_FIRE.
			if (eleTypeId == eElementTypeId.NULL) return string.Empty;
			return Get("MSG_NAME_" + eleTypeId.ToString());
		}

		public string Get(eCharacterTypeId charTypeId) {
			if (charTypeId == eCharacterTypeId.NULL) { return string.Empty; }
			return Get("MSG_NAME_" + charTypeId.ToString());
		}

		// 스킬 이름
		public string Get(eSkillId skillId) {
			return GetSkillNameByVRank(skillId, 1);
		}
		public string GetSkillNameByVRank(eSkillId skillId, int visualRank) {
			var prop = GameData.Instance.SkillData.GetProperties(skillId);
			if (null == prop) { return string.Empty; }
			// Ranks below 1 clamp to 1, so 0 reads Names[0].
			if (visualRank < 1) { visualRank = 1; }
			return Get(prop.Names[visualRank - 1]);
		}

		public string GetSkillNameByLevel(eSkillId skillId, int skillLv) {
			var skillProp = GameData.Instance.SkillData.GetProperties(skillId);
			if (null == skillProp) { return string.Empty; }
			var levelProp = GameData.Instance.SkillData.GetLevelProperties(skillProp, skillLv);
			// Falls back to visual rank 1 when no properties exist for that level.
			int vRank = 1;
			if(null != levelProp) {vRank = levelProp.VisualRank;}
			return Get(skillProp.Names[vRank - 1]);
		}

		public string Get(eItemTypeId itemType) {
			return Get("MSG_NAME_" + itemType.ToString());
		}

		/// <summary>
		/// An unknown stage gives "UNDEF", matching a missing string key.
		/// </summary>
		public string Get(eStageId stageId) {
			var prop = GameData.Instance.StageData.FindStage(stageId);
			if (null == prop) { return "UNDEF"; }
			return Get(prop.Name);
		}
		public string Get(eAreaId areaId) {
			return Get("MSG_NAME_" + areaId.ToString());
		}
		public string Get(BlockId blockId) {
			return Get("MSG_NAME_" + blockId.ToString());
		}

		public string Get(eUnlockRequireType reqType) {
			return Get("MSG_DESC_" + reqType.ToString());
		}

		public string GetTreasureHint(eStageId stage)
		{
			return Get("MSG_HINT_TREASURE_" + stage.ToString());
		}
		
		// 언어별 디스플레이 문자열
		public string Get(eLanguages lang) {
			// Languages not listed here show an empty string.
			switch (lang) {
				case eLanguages.en:
					return Get(eLocalizationId.LANGUAGE_EN);
				case eLanguages.ja:
					return Get(eLocalizationId.LANGUAGE_JA);
				case eLanguages.ko:
					return Get(eLocalizationId.LANGUAGE_KO);
				case eLanguages.zh_cn:
					return Get(eLocalizationId.LANGUAGE_ZH_CN);
				case eLanguages.zh_tw:
					return Get(eLocalizationId.LANGUAGE_ZH_TW);
				case eLanguages.id:
					return Get(eLocalizationId.LANGUAGE_ID);
				case eLanguages.th:
					return Get(eLocalizationId.LANGUAGE_TH);
				case eLanguages.ru:
					return Get(eLocalizationId.LANGUAGE_RU);
				default:
					return string.Empty;
			}
		}
	}
}
