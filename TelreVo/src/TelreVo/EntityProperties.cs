using TelreVo.Game.Shared;
using System;
using System.Reflection;

namespace TelreVo
{
	public abstract class EntityProperties
	{
		protected EntityProperties()
		{
		}

		public EntityDropProps DropProps { get; set; }

		/// <summary>
		/// Builds a props object from the type named "TelreVo." + id in Assembly-CSharp: a default
		/// instance for empty json, otherwise deserialized. Any failure, such as an unknown type or
		/// bad json, returns null.
		/// </summary>
		public static EntityProperties CreateById(string id, string json)
		{
			try
			{
				if (string.IsNullOrEmpty(json))
				{
					string typeName = string.Format("{0}.{1}", "TelreVo", id);
					var ret = (EntityProperties)Activator.CreateInstance("Assembly-CSharp", typeName, true, BindingFlags.CreateInstance, null, null, null, null).Unwrap();
					ret.Initialize ();
					return ret;
				}
				string typeId = string.Format("{0}.{1},{2}", "TelreVo", id, "Assembly-CSharp");
				var ret2 = (EntityProperties)JSONWrapper.Deserialize(json, Type.GetType(typeId, true,true));
				ret2.Initialize ();
				return ret2;
			}
			catch (Exception)
			{

				return null;
			}
		}

		public string ToJson()
		{
			// Gives subclasses a chance to update fields before they are written out.
			OnSerialize();
			return JSONWrapper.Serialize(this);
		}

		public virtual void OnSerialize()
		{
		}

		public virtual void Initialize()
		{
		}
	}
}
