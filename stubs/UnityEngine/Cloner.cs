// Stand-in for the Unity engine: Instantiate's copy of a hierarchy, with references inside it pointed at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly object Skip = new object();
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (go == null)
			{
				Object copy = (Object)Create(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CloneTree(go, null, map);
			// The clone stands at the scene's root where the original stands in the world.
			root.m_Transform.m_LocalPosition = go.m_Transform.position;
			root.m_Transform.m_LocalRotation = go.m_Transform.rotation;
			foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
				if (p.Key is Component && !(p.Key is Transform))
					CopyFields(p.Key, p.Value, map, 0);
			root.name = go.name + "(Clone)";
			return (Object)map[original];
		}

		// Sends Awake and OnEnable to the clone's behaviours, as Instantiate does once the copy is made.
		internal static void Awaken(Object clone)
		{
			GameObject go = clone is Component ? ((Component)clone).gameObject : clone as GameObject;
			if (go != null)
				Loop.Refresh(go);
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject dst = new GameObject(src.name);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			Transform srcTransform = src.m_Transform, dstTransform = dst.m_Transform;
			dstTransform.m_LocalPosition = srcTransform.m_LocalPosition;
			dstTransform.m_LocalRotation = srcTransform.m_LocalRotation;
			dstTransform.m_LocalScale = srcTransform.m_LocalScale;
			if (parent != null)
			{
				dstTransform.m_Parent = parent;
				parent.m_Children.Add(dstTransform);
			}
			map[src] = dst;
			map[srcTransform] = dstTransform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component copy = (Component)Create(c.GetType());
				copy.m_GameObject = dst;
				dst.m_Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in srcTransform.m_Children)
				CloneTree(child.m_GameObject, dstTransform, map);
			foreach (Component c in dst.m_Components)
				if (c is MonoBehaviour && !dst.m_IsAsset)
					Loop.AddBehaviour((MonoBehaviour)c);
			return dst;
		}

		internal static object Create(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (Exception)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		static bool IsEngine(Type t) { return t.Assembly == typeof(Cloner).Assembly; }

		// Copies the fields Unity would serialize: public or [SerializeField] ones of the game's classes,
		// all but [NonSerialized] ones of the engine's own.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = IsEngine(t);
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
						continue;
					object v = Copy(f.GetValue(src), map, depth, engine);
					if (v == null && !engine)
						v = Default(f.FieldType, depth);
					if (v != Skip)
						f.SetValue(dst, v);
				}
			}
		}

		// The fields Unity serializes of a game class: public or [SerializeField], not static, readonly or [NonSerialized].
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object) && !IsEngine(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
						fields.Add(f);
			return fields;
		}

		// Gives the serialized fields left null Unity's defaults: empty arrays and lists, "" strings, new [Serializable] objects (also inside [Serializable] structs).
		internal static void Defaults(object o, int depth)
		{
			foreach (FieldInfo f in SerializedFields(o.GetType()))
				if (f.GetValue(o) == null)
				{
					object v = Default(f.FieldType, depth);
					if (v != Skip)
						f.SetValue(o, v);
				}
				else if (depth < 7 && f.FieldType.IsValueType && !f.FieldType.IsPrimitive && !IsEngine(f.FieldType) && f.FieldType.IsDefined(typeof(SerializableAttribute), false))
				{
					object v = f.GetValue(o);
					Defaults(v, depth + 1);
					f.SetValue(o, v);
				}
		}

		static object Default(Type t, int depth)
		{
			if (t == typeof(string))
				return "";
			if (t.IsArray && t.GetArrayRank() == 1 && Serialized(t.GetElementType()))
				return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]))
				return Activator.CreateInstance(t);
			if (depth < 7 && !t.IsValueType && !t.IsAbstract && Serialized(t) && !typeof(Object).IsAssignableFrom(t))
			{
				object n = Create(t);
				Defaults(n, depth + 1);
				return n;
			}
			return Skip;
		}

		static bool Serialized(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && IsEngine(t))
				|| (t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System")));
		}

		static object Copy(object value, Dictionary<object, object> map, int depth, bool engine)
		{
			if (value == null)
				return null;
			Object o = value as Object;
			if (o != null)
			{
				object clone;
				return map.TryGetValue(o, out clone) ? clone : o;
			}
			// Copies go by the value's own type, not the field's: a subclass instance stays a
			// subclass, and values in object fields or nested lists are copied, where Unity's
			// serializer goes by the declared type and leaves such fields out.
			Type t = value.GetType();
			if (t.IsValueType && !t.IsPrimitive && !engine && !IsEngine(t) && t.IsDefined(typeof(SerializableAttribute), false))
			{
				// A [Serializable] struct of the game's: its references are pointed at the clones too.
				object n = Activator.CreateInstance(t);
				CopyFields(value, n, map, depth + 1);
				return n;
			}
			if (t.IsValueType || value is string)
				return value;
			// Unity's serializer stops at 10 levels of nesting; here copying stops past depth 8
			// and defaulting at 7.
			if (depth > 8 || value is Delegate)
				return engine ? value : Skip;
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array a = (Array)value;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = Copy(a.GetValue(i), map, depth + 1, engine);
					n.SetValue(e == Skip ? null : e, i);
				}
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value)
				{
					object c = Copy(e, map, depth + 1, engine);
					n.Add(c == Skip ? null : c);
				}
				return n;
			}
			if (engine && value is IDictionary)
			{
				IDictionary n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)value)
					n[e.Key] = e.Value;
				return n;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != null && t.Namespace.StartsWith("System"))
				return engine ? value : Skip;
			if (t.IsDefined(typeof(SerializableAttribute), false))
			{
				object n = Create(t);
				CopyFields(value, n, map, depth + 1);
				return n;
			}
			return engine ? value : Skip;
		}
	}
}
