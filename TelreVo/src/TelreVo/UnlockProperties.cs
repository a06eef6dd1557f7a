/*
 * Unlock properties built by type name from optional JSON, and then flattened into the string
 * arguments that UnlockCondition expects.
 */
using System.Reflection;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public abstract class UnlockProperties : EntityProperties
	{
		protected UnlockProperties ()
		{
		}

		public static UnlockProperties Create (eUnlockRequireType unlockType, string json = null)
		{
			// The type name is "UnlockProps_" followed by the enum name, for example
			// UnlockProps_URT_STAGE_SCORE.
			UnlockProperties props = (UnlockProperties)EntityProperties.CreateById("UnlockProps_" + unlockType, json);

			if (props == null) {
				// 1ByOne unlock props
				props = (UnlockProperties)EntityProperties.CreateById("UnlockProps_Count", json);
			}

			return props;
		}

		public string[] ConvertToStringArray()
		{
			PropertyInfo[] props = this.GetType().GetProperties();

			// up to 3 properties
			string[] converted = new string[]{string.Empty, string.Empty, string.Empty};
			int idx = 0;

			for (int i = 0; i < props.Length; i++) 
			{
				PropertyInfo pInfo = props [i];
				// Skips properties that cannot be read, and reference types, which include string.
				// Value types such as int and enums are kept.
				if (pInfo.CanRead == false || pInfo.PropertyType.IsClass)
					continue;
				
				converted [idx++] = pInfo.GetValue (this, null).ToString ();
			}
			return converted;
		}
	}
}
