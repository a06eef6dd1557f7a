// Stand-in for the Unity engine: Component.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.m_Transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		/// <summary>
		/// Read-only here, though Unity's Component.tag can also be set.
		/// </summary>
		public string tag { get { return m_GameObject.tag; } }

		// Unity 4 shortcut properties.
		public Animation animation { get { return m_GameObject.animation; } }
		public Renderer renderer { get { return m_GameObject.renderer; } }
		public Collider2D collider2D { get { return m_GameObject.collider2D; } }
		public ParticleSystem particleSystem { get { return m_GameObject.particleSystem; } }
		public Camera camera { get { return m_GameObject.camera; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
	}
}
