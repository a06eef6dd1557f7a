/*
 * Turns unlock requirements into display text and holds shared game data. UnlockRequireTypeData
 * keeps a protobuf-serialized list of requirement entries, each with normal and alternate
 * description and hint localization ids. GetDescString and GetHintString pick one of the two
 * through GetIsAlt, localize it, and fill its placeholders from the requirement's string values
 * through ApplyReqValues. GameDataCommon groups the data tables as settable properties, lists the
 * released areas and multiplayer stages, and sets protobuf-net to serialize the game's enums as
 * raw numbers.
 */
namespace TelreVo.Game.Shared
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	using TelreVo;
	using JsonFx.Json;

	[ProtoContract]
	public class UnlockRequireTypeData
	{
		public UnlockRequireTypeData()
		{
		}

		/// <summary>
		/// Field number 1 is the wire key for this list, so changing it stops previously serialized
		/// data from reading back into it.
		/// </summary>
		[ProtoMember( 1 )]
		public List<UnlockRequire> data;

		/// <summary>
		/// Each getter returns a field of the first entry whose id matches; the four differ only in
		/// which localization id they read.
		/// </summary>
		public eLocalizationId GetDesc( eUnlockRequireType id )
		{
			return  data.Find( e => e.id == id ).desc;
		}
		public eLocalizationId GetAltDesc( eUnlockRequireType id )
		{
			return  data.Find( e => e.id == id ).altDesc;
		}

		public eLocalizationId GetHint( eUnlockRequireType id )
		{
			return  data.Find( e => e.id == id ).hint;
		}
	
		public eLocalizationId GetAltHint( eUnlockRequireType id )
		{
			return  data.Find( e => e.id == id ).altHint;
		}

		public string GetDescString( eUnlockRequireType reqType, string[] reqValues )
		{
			eLocalizationId descId = 0;
			// The alternate text is chosen from the requirement's values, not only its type, so
			// one requirement type can read differently for particular targets.
			if( GetIsAlt( reqType, reqValues ) )
			{
				//Has Alt. Description.
				descId = GetAltDesc( reqType );
			}
			else
			{
				descId = GetDesc(reqType);
			}

			// The localized template is formatted afterwards, so its {n} slots must line up with
			// what ApplyReqValues passes for this type.
			string ret = GameData.Instance.Localization.Get( descId );
			ret = ApplyReqValues( ret, reqType, reqValues );

			return ret;
		}

		/// <summary>
		/// Only five groups of types can select alternate text, each when a referenced value equals
		/// one specific enum member; every other type, including unlisted ones, returns false.
		/// Unlike ApplyReqValues this has no catch, so reqValues must hold the index read here.
		/// </summary>
		bool GetIsAlt( eUnlockRequireType reqType, string[] reqValues )
		{
			bool ret = false;

			// For multi language. Check the language file if new unlock type is added.
			switch ( reqType )
			{
				case eUnlockRequireType.URT_SEALED_CHAR_REQ_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_PLAYER_LEVEL:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_COIN_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_STAGE_CLEAR_ID:
				case eUnlockRequireType.URT_STAGE_ENTER_ID:
					eStageId sid;
					// reqValues[0] names the stage; alternate text applies only to that one boss
					// stage.
					DrUtils.GetEnum( out sid, reqValues[0], false );
					ret = ( sid == eStageId.SBS_AREA01_BOSS_STAGE01  );
					break;

				case eUnlockRequireType.URT_JET_ELEMENT_BLOCK_COUNT:
					eElementTypeId elemId;
					DrUtils.GetEnum( out elemId, reqValues[0], false );
					ret = ( elemId == eElementTypeId.ETY_LIGHT );
					break;

				case eUnlockRequireType.URT_ALL_CLEAR_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_BOMB_FORM_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_STAGE_CLEAR_COUNT:
					eStageId pgsid;
					// For this type the stage sits at index 1 because index 0 holds the count, the
					// same order ApplyReqValues uses.
					DrUtils.GetEnum( out pgsid, reqValues[1], false );
					ret = ( pgsid == eStageId.SBS_AREA01_BOSS_STAGE01 );
					break;

				case eUnlockRequireType.URT_STAGE_SCORE:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_TREASUREBOX_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_SCORE:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_STARSTICK_COUNT:
					// Nothing to do
					break;

				case eUnlockRequireType.URT_AREA_KILL_CHAR_COUNT:
					eAreaId area;
					DrUtils.GetEnum( out area, reqValues[0], false );
					ret = ( area == eAreaId.ABS_AREA01_00 );
					break;

				case eUnlockRequireType.URT_JET_SIZE_COUNT:
					break;
				case eUnlockRequireType.URT_MYSKILL_NORANK_USE_COUNT:
					break;
				case eUnlockRequireType.URT_SEALED_EVENT_AREA_CLEAR_ID:
					break;

				case eUnlockRequireType.URT_MYSKILL_USE_COUNT:
					break;
				case eUnlockRequireType.URT_SKILL_KILL_ENEMY_COUNT:
					break;

				case eUnlockRequireType.URT_GIMMICK_UFO_FLYER_COUNT:
					break;
				case eUnlockRequireType.URT_JET_WEAK_ENEMY_COUNT:
					break;
				case eUnlockRequireType.URT_CHAR_HP_ELIXIR_PERCENT:
					break;
				case eUnlockRequireType.URT_JET_BLOCK_ID_COUNT:
					BlockId block;
					DrUtils.GetEnum( out block, reqValues[0], false );
					ret = ( block == BlockId.BBS_FIRE );
					break;
				default:
					break;
			}

			return ret;
		}
		public string GetHintString( eUnlockRequireType reqType, string[] reqValues )
		{
			eLocalizationId hintId = 0;
			if( GetIsAlt( reqType, reqValues ) )
			{
				//Has Alt. Description.
				hintId = GetAltHint( reqType );
			}
			else
			{
				hintId = GetHint(reqType);
			}

			string ret = GameData.Instance.Localization.Get( hintId );
			ret = ApplyReqValues( ret, reqType, reqValues );

			return ret;
		}

		/// <summary>
		/// Each case converts reqValues entries to enums, localizes them and passes them in the
		/// order the template's slots expect. For URT_JET_ELEMENT_BLOCK_COUNT with reqValues[0]
		/// naming an element and reqValues[1] of "10", {0} gets the localized element name and {1}
		/// gets "10".
		/// </summary>
		string ApplyReqValues( string str, eUnlockRequireType reqType, string[] reqValues )
		{
			try
			{
				Localization localization = GameData.Instance.Localization;

				switch ( reqType )
				{
					case eUnlockRequireType.URT_STAGE_CLEAR_ID:
					case eUnlockRequireType.URT_STAGE_ENTER_ID:
						
						eStageId sid;
						DrUtils.GetEnum( out sid, reqValues[0], false );
						return string.Format( str, localization.Get( sid ) );
	
					case eUnlockRequireType.URT_JET_ELEMENT_BLOCK_COUNT:
						eElementTypeId elemId;
						DrUtils.GetEnum( out elemId, reqValues[0], false );
						return string.Format( str, localization.Get( elemId ), reqValues[1] );
	
					case eUnlockRequireType.URT_STAGE_CLEAR_COUNT:
						eStageId pgsid;
						DrUtils.GetEnum( out pgsid, reqValues[1], false );
						return string.Format( str, reqValues[0], localization.Get( pgsid ) );

					case eUnlockRequireType.URT_AREA_KILL_CHAR_COUNT:
						eAreaId area;
						DrUtils.GetEnum( out area, reqValues[0], false );
						return string.Format( str, localization.Get( area ), reqValues[1] );

					case eUnlockRequireType.URT_JET_BLOCK_ID_COUNT:
						BlockId block;
						DrUtils.GetEnum( out block, reqValues[0], false );
						return string.Format( str, localization.Get( block ), reqValues[1] );
					
					// Character names come from a string key built from MSG_NAME_ plus the enum
					// member name, not from an enum overload of Get.
					case eUnlockRequireType.URT_KILL_CHAR_COUNT:
						eCharacterId cid;
						DrUtils.GetEnum( out cid, reqValues[0], false );
						return string.Format( str, localization.Get( "MSG_NAME_" + cid.ToString() ), reqValues[1] );
					
					// Needs three values: character at 0, stage at 1 and a count at 2 for slot
					// {2}. The stage name also goes through a MSG_NAME_ key here.
					case eUnlockRequireType.URT_STAGE_KILL_CHAR_COUNT:
						eCharacterId cidIce;
						DrUtils.GetEnum( out cidIce, reqValues[0], false );
						string characterNameStr = localization.Get( "MSG_NAME_" + cidIce.ToString() );
						
						eStageId sidIce;
						DrUtils.GetEnum( out sidIce, reqValues[1], false );
						string stageNameStr = localization.Get( "MSG_NAME_" + sidIce.ToString() );
						
						return string.Format( str, characterNameStr, stageNameStr, reqValues[2] );

					default:
						// The fallback passes every value in order; a template slot with no
						// matching value throws and the catch returns the raw template.
						return string.Format( str, (object[])reqValues );
				}
			}
			catch ( Exception )
			{
				// A too-short reqValues array or a bad format string in any case returns the
				// unformatted template rather than throwing.
				return str;
			}
		}

		void LogError( string msg )
		{
		}
	}

	public class GameDataCommon
	{
		/// <summary>
		/// Being static readonly rather than const, the value is read at run time instead of being
		/// copied into other assemblies at build time.
		/// </summary>
		public static readonly int Version = 3;

		public GameDataCommon()
		{
		}

        //　リリースエリア ( ここにないエリアは、デバッグ中） 
        public static eAreaId[] LiveAreas = new eAreaId[]
        {
            eAreaId.ABS_AREA01_00,
            eAreaId.ABS_AREA02_00,
			eAreaId.ABS_AREA03_00,
            eAreaId.ABS_MULTIPLAYER_AREA01_00,
            eAreaId.ABS_EVENT01_AREA01_00,
         };

        //　リリース済みのマルチプレイステージ ( ここにないステージは、デバッグ中！） 
        public static eStageId[] LiveMultiplayerStage = new eStageId[]
        {
        	eStageId.SBS_MULTIPLAYER_STAGE01, eStageId.SBS_MULTIPLAYER_STAGE02, eStageId.SBS_MULTIPLAYER_STAGE03,
        };

        /// <summary>
        /// Each table is a plain auto-property with no null check, so it stays null until assigned.
        /// </summary>
        public ProgressionData ProgressionData	{ get; set; }
		public CharacterData CharacterData		{ get; set; }
		public RouletteData RouletteData		{ get; set; }
		public PlayerData PlayerData			{ get; set; }
		public StageData StageData 				{ get; set; }
		public SkillData SkillData 				{ get; set; }
		public RewardPackData RewardPackData	{ get; set; }
		public ShopData ShopData				{ get; set; }
		public ItemTypeData ItemTypeData		{ get; set; }
		public MissionData MissionData			{ get; set; }
		public UnlockRequireTypeData UnlockRequireTypeData			{ get; set; }
		public StampData StampData				{ get; set; }
		public InviteRewardData InviteRewardData { get; set; }
		public SnipeBonusData SnipeBonusData { get; set; }
		
        /// <summary>
        /// リリース済みのエリアかどうかを返す
        /// </summary>
        public static bool IsLiveArea( eAreaId areaId )
        {
            // Linear scan of LiveAreas; an area not listed is treated as unreleased.
            int i;
            for ( i = 0; i < LiveAreas.Length; ++i )
            {
                if ( LiveAreas[i] == areaId )
                {
                    return true;
                }
            }
            return false;
        }
		/// <summary>
		/// リリース済みのマルチプレイステージかどうかを返す
		/// </summary>
		public static bool IsLiveMultiplayerStage( eStageId stageId )
		{
			int i;
			for ( i = 0; i < LiveMultiplayerStage.Length; ++i )
			{
				if ( LiveMultiplayerStage[i] == stageId )
				{
					return true;
				}
			}
			return false;
		}

		public static void InitializeProtobufEnumPassthru()
		{
			// Sets EnumPassthru on the default runtime model for each listed enum, so protobuf-net
			// writes and reads their underlying integer values without matching them against
			// declared members, and numbers this build does not declare still load. The setting
			// affects only serialization that goes through the default model.
			ProtoBuf.Meta.RuntimeTypeModel model = ProtoBuf.Meta.RuntimeTypeModel.Default;
			model[typeof( eLocalizationId )].EnumPassthru = true;
			model[typeof( eCharacterTypeId )].EnumPassthru = true;
			model[typeof( eElementTypeId )].EnumPassthru = true;
			model[typeof( eAreaId )].EnumPassthru = true;
			model[typeof( eSkillId )].EnumPassthru = true;
			model[typeof( BlockId )].EnumPassthru = true;
			model[typeof( BlockType )].EnumPassthru = true;
			model[typeof( eCharacterId )].EnumPassthru = true;
			model[typeof( eEventAreaId )].EnumPassthru = true;
			model[typeof( eEventAreaTypeId )].EnumPassthru = true;
			model[typeof( eGimmickId )].EnumPassthru = true;
			model[typeof( eInboxMessageType )].EnumPassthru = true;
			model[typeof( eItemTypeId )].EnumPassthru = true;
			model[typeof( eMissionId )].EnumPassthru = true;
			model[typeof( eMovementTriggerType )].EnumPassthru = true;
			model[typeof( eRankingId )].EnumPassthru = true;
			model[typeof( eRewardPackId )].EnumPassthru = true;
			model[typeof( eShop_CategoryId )].EnumPassthru = true;
			model[typeof( eShopId )].EnumPassthru = true;
			model[typeof( eSkillPartId )].EnumPassthru = true;
			model[typeof( eSkillTriggerType )].EnumPassthru = true;
			model[typeof( eStageId )].EnumPassthru = true;
			model[typeof( eStageTypeId )].EnumPassthru = true;
			model[typeof( eUFOTriggerTypeId )].EnumPassthru = true;
			model[typeof( eUnlockRequireType )].EnumPassthru = true;
		}
	}
}
