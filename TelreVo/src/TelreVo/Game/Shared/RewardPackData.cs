/*
 * Reward pack definitions, each with an id, a localized name and reward items carrying type,
 * amount, unlock requirement and drop rate, looked up by pack id.
 */
using System.Collections.Generic;
using ProtoBuf;

using TelreVo;
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Game.Shared
{
	/**
	 * 랜덤 보상 아이템
	 * */
	[ProtoContract]
	public class RewardPackItem
	{
		[ProtoMember(1)]
		public eItemTypeId itemType;		// 아이템 타입 id, (currency)

		[ProtoMember(2)]
		public string itemId;				// 특정한 아이템 id

		[ProtoMember(3)]
		public int itemNum;					// 아이템 개수

		[ProtoMember(4)]
		public eUnlockRequireType unlockReqType;	// 아이템 언락 타입

		[ProtoMember(5)]
		public string[] unlockReqValue;			// 언락 타입 값.

		[ProtoMember(6)]
		public float dropRate;				// 드랍률.
	}

	[ProtoContract]
	public class RewardPackProperties
	{
		[ProtoMember(1)]
		public eRewardPackId id;

		[ProtoMember(2)]
		public eLocalizationId name;

		[ProtoMember(3)]
		public List<RewardPackItem> rewards;
	}
	
	[ProtoContract]
	public class RewardPackData
	{
		[ProtoMember(1)]
		public RewardPackProperties[] rewardPackProperties;

		public RewardPackProperties GetProperties(eRewardPackId id)
		{
			// The id's numeric value is the array index, so the array must be ordered by id with
			// no gaps.
			return rewardPackProperties[(int)id];
		}
	}
}
