/*
 * Protobuf-serialized table of snipe bonuses, looked up by snipe count.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class SnipeBonusProperty
	{
		/// <summary>
		/// 1スナイプで得られるスコアの加算倍率
		/// </summary>
		[ProtoMember(2)]
		public float scoreBonus;
		/// <summary>
		/// 1スナイプあたりのコンボダメージ乗算倍率
		/// </summary>
		[ProtoMember(3)]
		public float attackMultiplier;
	}

	[ProtoContract]
	public class SnipeBonusData
	{
		[ProtoMember(1)]
		public List<SnipeBonusProperty> rows;
		public SnipeBonusProperty Get(int snipeCount)
		{
			// Counts beyond the table reuse its last row, so with 3 rows a count of 5 gives index
			// 2, and negative counts give row 0.
			int index = DrUtils.Clamp(snipeCount, 0, this.rows.Count - 1);
			return this.rows[index];
		}
	}
}
