using System.Collections.Generic;
using ProtoBuf;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class CharacterProperties
	{
		[ProtoMember(1)] public eCharacterId id;
		[ProtoMember(2)] public eCharacterTypeId type;
		[ProtoMember(3)] public eElementTypeId elementType;
		[ProtoMember(4)] public List<eLocalizationId> names;		// one name per visual rank
		[ProtoMember(5)] public List<eLocalizationId> ingredients;	// one ingredient per visual rank
		[ProtoMember(6)] public eLocalizationId desc;
		[ProtoMember(7)] public eSkillId skillId;
		[ProtoMember(8)] public eSkillId leaderSkillId;
		[ProtoMember(9)] public eSkillId enemySkillId;
		[ProtoMember(10)] public List<CharacterLevelProperties> levelProps;		// indexed by level, entry 0 unused
		[ProtoMember(11)] public List<CharacterRequireProperties> requireProps;	// indexed by level, entry 0 unused
		[ProtoMember(12)] public CharacterBehaviourProperties behaviourProps;
		[ProtoMember(13)] public float gachaProbability;
		[ProtoMember(14)] public eUnlockRequireType gachaReqType;
		[ProtoMember(15)] public string[] gachaReqValues;
		[ProtoMember(16)] public int requiredGachaLevelUpPoints;
		[ProtoMember(17)] public bool gameEventFlag;
		[ProtoMember(18)] public string gameEventId;
		[ProtoMember(19)] public int[] scoreGrades;		// one grade per visual rank
		[ProtoMember(20)] public int[] powerGrades;		// one grade per visual rank
		[ProtoMember(21)] public int sortId;			// order in the collection
		[ProtoMember(22)] public eSkillTriggerType skillTriggerType;
		[ProtoMember(23)] public int skillTriggerParam0;
		[ProtoMember(24)] public int skillTriggerReqLevel;
		[ProtoMember(25)] public eSkillId movementSkillId;
		[ProtoMember(26)] public eMovementTriggerType movementTriggerType;
	}
}
