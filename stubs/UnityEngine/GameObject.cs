// Stand-in for the Unity engine: GameObject (components, tag, layer, active flags, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroy;
		string m_Tag = "Untagged";

		/// <summary>
		/// Any int is kept here, where Unity only allows layers 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_IsAsset = Loop.assetDepth > 0;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!m_IsAsset)
				Loop.objects.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		/// <summary>
		/// Any string is taken here, where Unity throws for a tag that is not defined.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }

		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			Loop.Refresh(this);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !m_IsAsset)
			{
				Loop.AddBehaviour(mb);
				Loop.Refresh(mb);
			}
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = GetComponentsInChildren(type, false);
			return all.Length > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> r = new List<Component>();
			Collect(type, r, includeInactive);
			return r.ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive)); }

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy)
					continue;
				Component c = t.m_GameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		void Collect(Type type, List<Component> into, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					into.Add(c);
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.Collect(type, into, includeInactive);
		}

		static T[] Cast<T>(Component[] all)
		{
			T[] r = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
				r[i] = (T)(object)all[i];
			return r;
		}

		// Unity 4 shortcut properties.
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Loop.objects)
					if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.name == rootName && go.activeInHierarchy)
					{
						if (slash < 0)
							return go;
						Transform t = go.m_Transform.Find(path.Substring(slash + 1));
						if (t != null && t.m_GameObject.activeInHierarchy)
							return t.m_GameObject;
					}
				return null;
			}
			foreach (GameObject go in Loop.objects)
				if (!go.m_Destroyed && go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Loop.objects)
				if (!go.m_Destroyed && go.m_Tag == tag && go.activeInHierarchy)
					return go;
			return null;
		}
	}
}
