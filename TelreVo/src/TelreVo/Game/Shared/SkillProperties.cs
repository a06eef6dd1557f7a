/*
 * Holds the skill table's rows. SkillParam keeps one raw text cell and parses it each time a
 * getter is called, into an int, float, bool, enum or a '|'-separated array of these.
 * SkillLevelProperties holds one level's numbers and its list of such params, and SkillProperties
 * holds a skill's level list with its names, description and ids.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

using TelreVo;
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Game.Shared
{
	[ProtoContract]
	public class SkillParam
	{
		[ProtoMember(1)] public string Value { get; set; }

		public int GetInt()
		{
			// int.Parse and float.Parse use the current culture and throw on null, empty or
			// non-numeric text.
			return int.Parse(Value);
		}

		public float GetFloat()
		{
			return float.Parse(Value);
		}

		public bool GetBool()
		{
			// Text that bool.Parse rejects is read as a number: "0" gives false, "2" gives true,
			// and text that is neither throws from int.Parse.
			try
			{
				return bool.Parse(Value);
			}
			catch(Exception)
			{
				return int.Parse(Value) != 0;
			}
		}

		public int[] GetIntArray()
		{
			// Each part is parsed on its own: "1|2|3" gives {1, 2, 3}, while an empty part such as
			// "1||3" throws.
			string[] splittedValues = Value.Split('|');
			if(splittedValues == null)
				return null;

			int[] values = new int[splittedValues.Length];
			for(int i = 0; i < splittedValues.Length; i ++)
			{
				values[i] = int.Parse(splittedValues[i]);
			}

			return values;
		}

		public float[] GetFloatArray()
		{
			string[] splittedValues = Value.Split('|');
			if(splittedValues == null)
				return null;
			
			float[] values = new float[splittedValues.Length];
			for(int i = 0; i < splittedValues.Length; i ++)
			{
				values[i] = float.Parse(splittedValues[i]);
			}
			
			return values;
		}

		public T[] GetEnumArray<T>(string defaultEnum="NULL")
		{
			string[] splittedValues = Value.Split('|');
			if(splittedValues == null)
				return null;
			
			T[] values = new T[splittedValues.Length];
			for(int i = 0; i < splittedValues.Length; ++i)
			{
				T currEnum;
				// A part that names no member of T logs a warning and becomes defaultEnum.
				// Enum.Parse throws if defaultEnum is not a member of T, and an empty defaultEnum
				// leaves default(T).
				if(!DrUtils.GetEnum(out currEnum, splittedValues[i]))
				{
					if(!String.IsNullOrEmpty(defaultEnum))
						currEnum = (T)Enum.Parse(typeof(T), defaultEnum);
				}
				values[i] = currEnum;
			}
			
			return values;
		}

		public T GetEnum<T>(string defaultEnum="NULL")
		{
			T eValue;
			if(!DrUtils.GetEnum(out eValue, Value))
			{
				// Unlike GetEnumArray, an empty defaultEnum makes a failed parse throw instead of
				// returning default(T).
				if(!String.IsNullOrEmpty(defaultEnum))
				{
					eValue = (T)Enum.Parse(typeof(T), defaultEnum);
				}
				else
				{
					throw new ArgumentException("Unsupported " + eValue.ToString() + " for Value=" + Value);
				}
			}
			return eValue;
		}
	}

	[ProtoContract]
	public class SkillLevelProperties
	{
		[ProtoMember(1)] public int Rank { get; set; }
		[ProtoMember(2)] public int VisualRank { get; set; }
		[ProtoMember(3)] public float ReqRankGaugeValue { get; set; }
		[ProtoMember(4)] public List<SkillParam> Params { get; set; }
		[ProtoMember(5)] public float DeductRankGaugeValue { get; set; }
		[ProtoMember(6)] public float AttackBonusPercent { get; set; }
		[ProtoMember(7)] public int SkillLevelUpAmount { get; set; }
	}

	[ProtoContract]
	public class SkillProperties
	{
		[ProtoMember(1)] public List<SkillLevelProperties> LevelProps { get; set; }
		[ProtoMember(2)] public eSkillId Id { get; set; }
		[ProtoMember(3)] public List<eLocalizationId> Names { get; set; }
		[ProtoMember(4)] public eLocalizationId Desc { get; set; }
		[ProtoMember(5)] public List<eLocalizationId> AltDescs { get; set; }
		[ProtoMember(6)] public bool IsBoost { get; set; }
		[ProtoMember(7)] public eSkillPartId PartId { get; set; }
		[ProtoMember(8)] public eLocalizationId Hint { get; set; }
	}
}
