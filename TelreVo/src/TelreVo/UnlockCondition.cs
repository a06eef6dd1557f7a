/*
 * Base unlock rule. Create builds the subclass named "TelreVo.UnlockCondition_" plus the
 * requirement type by reflection, stores the string values and calls OnCreate. Subclasses
 * subscribe to game events in OnCreate, set isUnlocked in Unlock and unsubscribe in Clear.
 * CheckCondition runs Unlock, fires UnlockEvent on success and then calls Clear.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{
	public class UnlockCondition
	{
		public event UnlockEventHandler PartialConditionMetEvent;
		public event UnlockEventHandler UnlockEvent;		
		protected List<string> values;
		protected bool isUnlocked;
			
		public UnlockCondition()
		{
		}

		public bool IsUnlocked{
			get {
				return isUnlocked;
			}
		}
		
		public static UnlockCondition Create(eUnlockRequireType req_type, string[] req_values)
		{		
			UnlockCondition unlock_con = null; 
			try
			{				
				object[] args = new object[0];

				string str = "TelreVo.UnlockCondition_" + req_type.ToString();
				
				// Looks the type up in Assembly-CSharp, ignoring case. Any exception, including a
				// missing type or one thrown from OnCreate, falls back to a plain UnlockCondition
				// that holds the values and never unlocks.
				object obj = Activator.CreateInstance("Assembly-CSharp", str, true, BindingFlags.CreateInstance, null, args, null, null).Unwrap();
				unlock_con = (UnlockCondition)obj;
				Create(unlock_con, req_values);
			} 
			catch(Exception)
			{							
				unlock_con = new UnlockCondition();
				unlock_con.values = new List<string>(req_values);
			}				
			return unlock_con;
		}
		
		
		public static UnlockCondition Create(UnlockCondition unlock_con, string[] req_values)
		{
			if (unlock_con != null)
			{
				unlock_con.values = new List<string>(req_values);
				unlock_con.OnCreate();
			}
			return unlock_con;
		}
		
		/// <summary>
		/// An out-of-range index returns an empty string, which subclasses treat as an unset value.
		/// </summary>
		protected string GetValue(int index)
		{
			if (index < 0 || index >= values.Count)
			{
				return string.Empty;
			}
			return values[index];
		}

		public virtual float GetCurrentProgress()
		{
			return 0;
		}
		
		public virtual void OnCreate()
		{
			
		}
		
		public virtual void Unlock()
		{
			
		}
		
		/// <summary>
		/// Runs Clear for subclass cleanup and drops all event subscribers.
		/// </summary>
		public virtual void OnDestroy()
		{			
			Clear();		
			UnlockEvent = null;
			PartialConditionMetEvent = null;
			
		}
		
		public virtual void Clear()
		{
			
		}
		
		protected void TriggerPartialConditionMetEvent()
		{
			if (PartialConditionMetEvent != null)
			{
				PartialConditionMetEvent();
			}
		}
		
		/// <summary>
		/// Does nothing once unlocked; UnlockEvent is nulled after firing, so its handlers run at
		/// most once.
		/// </summary>
		public void CheckCondition()
		{
			if (IsUnlocked)
			{
				return;
			}
			
			Unlock();
		
			if (IsUnlocked)
			{
				if (UnlockEvent != null)
				{
					UnlockEvent();
					UnlockEvent = null;
				}
				Clear();
			}
		}
				
		
	}
}
