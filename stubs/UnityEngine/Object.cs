// Stand-in for the Unity engine: Object (a destroyed Object compares equal to null).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;

		int m_InstanceID = ++s_NextId;
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public int GetInstanceID() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (other != null && o == null)
				return false;
			return this == o;
		}

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn)
				return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static Object Instantiate(Object original)
		{
			Object clone = Cloner.Clone(original);
			Cloner.Awaken(clone);
			return clone;
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Cloner.Clone(original);
			Transform t = clone is GameObject ? ((GameObject)clone).transform : (clone is Component ? ((Component)clone).transform : null);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			Cloner.Awaken(clone);
			return clone;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static void Destroy(Object obj) { Loop.Destroy(obj); }
		public static void DestroyObject(Object obj) { Loop.Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Loop.DestroyNow(obj); }
		/// <summary>
		/// Unity refuses to destroy an asset unless allowDestroyingAssets is true, but this stub
		/// ignores the flag, and Loop.DestroyNow destroys assets as well.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Loop.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null)
				go.transform.root.gameObject.m_DontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Loop.objects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				r[i] = (T)all[i];
			return r;
		}
	}
}
