using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class CharacterData
	{
		/// <summary>
		/// Indexed by the character id's numeric value.
		/// </summary>
		[ProtoMember(1)] public CharacterProperties[] properties;

		/// <summary>
		/// Bonus of an attacker element on a target element, at
		/// [(int)attacker * (int)eElementTypeId.COUNT + (int)target]. 0 means no advantage.
		/// </summary>
		[ProtoMember(2)] public float[] elementAttackBonus;

		/// <summary>
		/// Level cap steps in ascending reqRankValue order.
		/// </summary>
		[ProtoMember(3)] public List<CharacterMaxLevelProperties> maxLevelProps;

		/// <summary>
		/// An id outside the table gives null.
		/// </summary>
		public CharacterProperties GetProperties( eCharacterId id ) {
			int index = (int)id;
			if ( properties == null || index < 0 || index >= properties.Length ) return null;
			return properties[index];
		}

		public static bool IsHero( eCharacterTypeId type ) {
			return type == eCharacterTypeId.CTY_CHAR_FOOD_HERO || type == eCharacterTypeId.CTY_CHAR_SEALED_HERO;
		}

		public bool IsHero( eCharacterId id ) {
			CharacterProperties prop = this.GetProperties( id );
			return prop != null && IsHero( prop.type );
		}

		public eElementTypeId GetCharacterElementType( eCharacterId id ) {
			CharacterProperties prop = this.GetProperties( id );
			if ( prop == null ) return eElementTypeId.NULL;
			return prop.elementType;
		}

		public float GetElementAttackBonus( eElementTypeId attacker, eElementTypeId target ) {
			int index = (int)attacker * (int)eElementTypeId.COUNT + (int)target;
			if ( elementAttackBonus == null || index < 0 || index >= elementAttackBonus.Length ) return 0f;
			return elementAttackBonus[index];
		}

		// =============================================
		// LEVEL

		public CharacterLevelProperties GetLevelProperties( eCharacterId id, int lv ) {
			return this.GetLevelProperties( this.GetProperties( id ), lv );
		}

		/// <summary>
		/// Like SkillData, level 1 is the first valid entry; level 0 or one past the table gives null.
		/// </summary>
		public CharacterLevelProperties GetLevelProperties( CharacterProperties prop, int lv ) {
			if ( prop == null || prop.levelProps == null ) return null;
			if ( lv <= 0 || lv >= prop.levelProps.Count ) return null;
			return prop.levelProps[lv];
		}

		public CharacterRequireProperties GetRequireProperties( CharacterProperties prop, int lv ) {
			if ( prop == null || prop.requireProps == null ) return null;
			if ( lv <= 0 || lv >= prop.requireProps.Count ) return null;
			return prop.requireProps[lv];
		}

		public int GetMaxLevel( CharacterProperties prop ) {
			return prop.levelProps.Count - 1;
		}

		/// <summary>
		/// XP needed to leave level lv; 0 where the level has no requirement.
		/// </summary>
		public int GetCharacterLevelMaxXP( eCharacterId id, int lv ) {
			CharacterRequireProperties req = this.GetRequireProperties( this.GetProperties( id ), lv );
			if ( req == null ) return 0;
			return req.reqXP;
		}

		/// <summary>
		/// XP counted from level 1: the requirements of levels 1 to lv-1 plus xp. Level 3 with 20 XP
		/// gives the XP of levels 1 and 2 plus 20.
		/// </summary>
		public int GetTotalXpFromStart( eCharacterId id, int lv, int xp ) {
			int total = xp;
			for ( int i = 1; i < lv; i++ ) {
				total += this.GetCharacterLevelMaxXP( id, i );
			}
			return total;
		}

		/// <summary>
		/// Inverse of GetTotalXpFromStart: spends totalXp level by level from level 1 and stops at the
		/// character's last level. False when the character has no data.
		/// </summary>
		public bool GetLevelFromXp( eCharacterId id, int totalXp, out int level, out int currentXp ) {
			level = 1;
			currentXp = totalXp;

			CharacterProperties prop = this.GetProperties( id );
			if ( prop == null || prop.levelProps == null ) return false;

			int maxLevel = this.GetMaxLevel( prop );
			CharacterRequireProperties req = this.GetRequireProperties( prop, level );
			while ( req != null && req.reqXP > 0 && currentXp >= req.reqXP && level < maxLevel ) {
				currentXp -= req.reqXP;
				level++;
				req = this.GetRequireProperties( prop, level );
			}
			return true;
		}

		// =============================================
		// LEVEL CAP

		/// <summary>
		/// The cap of the last step whose reqRankValue the rank count has reached; below the first step
		/// the cap is level 1.
		/// </summary>
		public int GetMaxLevelFromCharacterRankValueCount( int rankValueCount, eCharacterTypeId type ) {
			int maxLevel = 1;
			for ( int i = 0; i < maxLevelProps.Count; i++ ) {
				if ( maxLevelProps[i].reqRankValue > rankValueCount ) break;
				maxLevel = maxLevelProps[i].maxLevels[(int)type];
			}
			return maxLevel;
		}

		/// <summary>
		/// Ranks still to collect before the next step raises the cap; 0 once the last step is reached.
		/// </summary>
		public int GetReqRankValueForNextMaxLevel( int rankValueCount ) {
			for ( int i = 0; i < maxLevelProps.Count; i++ ) {
				if ( maxLevelProps[i].reqRankValue > rankValueCount ) {
					return maxLevelProps[i].reqRankValue - rankValueCount;
				}
			}
			return 0;
		}
	}
}
