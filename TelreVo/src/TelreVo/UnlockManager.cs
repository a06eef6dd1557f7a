/*
 * Collects the unlock conditions for one unlock and answers whether all of them are met, and how
 * much progress has been made. Conditions are built by UnlockCondition.Create, either from string
 * arguments or from JSON properties that are first turned into an array of strings.
 * ClearAllConditions calls OnDestroy on each condition before dropping it.
 */
using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

namespace TelreVo
{
	public class UnlockManager
	{
		private List<UnlockCondition> allConditions = new List<UnlockCondition>();
	
		public UnlockManager () 
		{
		}

		public UnlockCondition AddConditionWithProps (eUnlockRequireType type, string propsJson)
		{
			if (type == eUnlockRequireType.NULL)
				return null;

			// A type with no properties class of its own falls back to UnlockProps_Count.
			UnlockProperties props = UnlockProperties.Create (type, propsJson);
			if (props == null)
				return null;

			// Passes the property values as up to three strings, in the order GetProperties
			// returns them.
			return AddCondition (type, props.ConvertToStringArray ());
		}

		public UnlockCondition AddCondition (eUnlockRequireType req_type, params string[] req_values)
		{
			if (req_type == eUnlockRequireType.NULL)
				return null;

			UnlockCondition con = UnlockCondition.Create (req_type, req_values);
			allConditions.Add (con);
			return con;
		}

		public UnlockCondition AddCondition (UnlockCondition con, params string[] req_values)
		{
			// Reuses the given instance rather than creating a new one.
			UnlockCondition.Create (con, req_values);
			allConditions.Add (con);
			return con;
		}

		public bool HasValidCondition ()
		{
			return allConditions.Count > 0;
		}

		public int GetConditionIndex (UnlockCondition unlock_con)
		{
			return allConditions.IndexOf (unlock_con);
		}

		public void ClearAllConditions ()
		{
			foreach (UnlockCondition con in allConditions) 
			{
				con.OnDestroy ();
			}
			allConditions.Clear ();
		}

		public bool AllUnlocked ()
		{
			foreach (UnlockCondition con in allConditions) 
			{
				if (con.IsUnlocked == false)
					return false;
			}	
			// An empty list counts as all unlocked, so callers check HasValidCondition separately.
			return true;
		}

		public float GetCurrentProgress ()
		{
			float progress = 0f;
			foreach (UnlockCondition con in allConditions) 
			{
				// Adds up the raw values from each condition; for example, a score of 1200 and a
				// count of 3 give 1203.
				progress += con.GetCurrentProgress ();
			}
			return progress;
		}
	}

	/// <summary>
	/// The fallback properties when a type has no "UnlockProps_" class: a single Count value.
	/// </summary>
	public class UnlockProps_Count : UnlockProperties
	{
		public int Count { set; get; }
	}
}
