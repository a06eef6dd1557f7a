// Stand-in for the Unity engine: the editor's prefabs and ScriptableObject assets, read from plain ".view" text files.
//
// One line an object, two spaces of indentation a level of the tree ("#" starts a comment line):
//   name [@x,y[,z]] [*sx,sy[,sz]] [#w,h] [-] [!tag] [%layer] [: Type k=v ... [; Type k=v ...]]
// @ local position, * local scale, # a BoxCollider2D of that size, - inactive, ! tag, % layer (name or number).
// A root line whose type is a ScriptableObject (or AnimationClip or Material) makes that asset instead of a GameObject.
// Values: numbers, true/false, enum names (a|b for flags), x,y[,z[,w]] vectors and colours, "text" or a bare word,
// &name (the first object of that name in the view) or &a/b (a path from the root), $path (Resources.Load), null,
// [v v ...] arrays and lists, {k=v ...} a [Serializable] object.
// ".field [k=v ...]" under an object (or a row) opens that field of its first component holding it (of the asset
// for a ScriptableObject): a list gets one element a "- ..." line below it ("- k=v ..." for a [Serializable] class),
// an object gets k=v. Field names may also be set on the root's line of a ScriptableObject.
// Then, as Unity's serialized references would be: a GameObject, Transform or component field left null is bound
// to the object named like the field (below its own object first, then anywhere in the view), adding that component
// to it when it lacks it; an array or list of them to the objects named field[0], field[1], ...
// Last, Unity's defaults: null arrays and lists empty, null strings "", null [Serializable] objects new.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	internal static class ViewLoader
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static Dictionary<string, Type> s_Types;

		class Pending
		{
			public object target;
			public MemberInfo member;
			public string value;
			public IList list;
		}

		internal static Object Load(string file)
		{
			string[] lines = File.ReadAllLines(file);
			List<KeyValuePair<int, object>> stack = new List<KeyValuePair<int, object>>();
			List<Pending> refs = new List<Pending>();
			List<GameObject> all = new List<GameObject>();
			Object root = null;
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].TrimEnd();
				string body = line.TrimStart(' ');
				if (body.Length == 0 || body[0] == '#')
					continue;
				int depth = (line.Length - body.Length) / 2;
				try
				{
					while (stack.Count > 0 && stack[stack.Count - 1].Key >= depth)
						stack.RemoveAt(stack.Count - 1);
					object parent = stack.Count > 0 ? stack[stack.Count - 1].Value : null;
					if (parent == null && root != null)
						throw new FormatException("a second root");
					object made;
					if (body[0] == '.')
						made = OpenField(parent, Tokens(body.Substring(1)), refs);
					else if (body[0] == '-' && (body.Length == 1 || body[1] == ' '))
						made = AddRow((IList)parent, body.Substring(1).Trim(), refs);
					else
					{
						made = MakeObject(parent as GameObject, Tokens(body), refs);
						if (made is GameObject)
							all.Add((GameObject)made);
						if (root == null)
							root = (Object)made;
					}
					stack.Add(new KeyValuePair<int, object>(depth, made));
				}
				catch (Exception e)
				{
					throw new FormatException(file + ":" + (n + 1) + ": " + e.Message, e);
				}
			}
			foreach (Pending p in refs)
				Set(p.target, p.member, p.list != null ? Convert(MemberType(p.member), p.list) : Parse(MemberType(p.member), p.value, all));
			Bind(all);
			if (root is GameObject)
			{
				foreach (GameObject go in all)
					foreach (Component c in go.m_Components)
						Cloner.Defaults(c, 0);
			}
			else if (root != null)
			{
				Cloner.Defaults(root, 0);
				Loop.Call(root, "Awake");
				Loop.Call(root, "OnEnable");
			}
			return root;
		}

		static object MakeObject(GameObject parent, List<string> tokens, List<Pending> refs)
		{
			int colon = tokens.IndexOf(":");
			if (parent == null && colon >= 0 && IsAsset(FindType(tokens[colon + 1])))
			{
				Object so = (Object)Activator.CreateInstance(FindType(tokens[colon + 1]), true);
				so.name = tokens[0];
				SetFields(so, tokens, colon + 2, tokens.Count, refs);
				return so;
			}
			GameObject go = new GameObject(tokens[0]);
			Transform t = go.m_Transform;
			if (parent != null)
			{
				t.m_Parent = parent.m_Transform;
				parent.m_Transform.m_Children.Add(t);
			}
			int end = colon >= 0 ? colon : tokens.Count;
			for (int i = 1; i < end; i++)
			{
				string s = tokens[i];
				if (s[0] == '@')
					t.m_LocalPosition = (Vector3)Parse(typeof(Vector3), s.Substring(1), null);
				else if (s[0] == '*')
					t.m_LocalScale = (Vector3)Parse(typeof(Vector3), s.Substring(1), null);
				else if (s[0] == '#')
					go.AddComponent<BoxCollider2D>().size = (Vector2)Parse(typeof(Vector2), s.Substring(1), null);
				else if (s == "-")
					go.m_ActiveSelf = false;
				else if (s[0] == '!')
					go.tag = s.Substring(1);
				else if (s[0] == '%')
				{
					int layer;
					go.layer = int.TryParse(s.Substring(1), out layer) ? layer : LayerMask.NameToLayer(s.Substring(1));
				}
				else
					throw new FormatException("unknown mark " + s);
			}
			for (int i = colon; i >= 0 && i < tokens.Count; )
			{
				int next = tokens.IndexOf(";", i + 1);
				if (next < 0)
					next = tokens.Count;
				Type type = FindType(tokens[i + 1]);
				Component c = go.GetComponent(type);
				if (c == null || c.GetType() != type)
					c = go.AddComponent(type);
				SetFields(c, tokens, i + 2, next, refs);
				i = next < tokens.Count ? next : -1;
			}
			return go;
		}

		static void SetFields(object target, List<string> tokens, int from, int to, List<Pending> refs)
		{
			for (int i = from; i < to; i++)
			{
				int eq = tokens[i].IndexOf('=');
				if (eq <= 0)
					throw new FormatException("expected field=value: " + tokens[i]);
				MemberInfo m = FindMember(target.GetType(), tokens[i].Substring(0, eq));
				if (m == null)
					throw new FormatException(target.GetType().Name + " has no field " + tokens[i].Substring(0, eq));
				refs.Add(new Pending() { target = target, member = m, value = tokens[i].Substring(eq + 1) });
			}
		}

		// ".field k=v": the field's list (rows follow) or object (its fields set).
		static object OpenField(object owner, List<string> tokens, List<Pending> refs)
		{
			object target = owner;
			MemberInfo m = null;
			GameObject go = owner as GameObject;
			if (go != null)
			{
				foreach (Component c in go.m_Components)
					if ((m = FindMember(c.GetType(), tokens[0])) != null)
					{
						target = c;
						break;
					}
			}
			else if (owner != null)
				m = FindMember(owner.GetType(), tokens[0]);
			if (m == null)
				throw new FormatException("no field " + tokens[0]);
			Type t = MemberType(m);
			if (t.IsArray)
			{
				// An array is filled as a list and set once the view is complete.
				Pending p = new Pending() { target = target, member = m, list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetElementType())) };
				refs.Add(p);
				return p.list;
			}
			object value = Get(target, m);
			if (value == null)
				Set(target, m, value = Cloner.Create(t));
			SetFields(value, tokens, 1, tokens.Count, refs);
			return value;
		}

		static object AddRow(IList list, string text, List<Pending> refs)
		{
			Type type = list.GetType().GetGenericArguments()[0];
			object row;
			if (IsSerializable(type))
			{
				row = Cloner.Create(type);
				Cloner.Defaults(row, 1);
				SetFields(row, Tokens(text), 0, Tokens(text).Count, refs);
			}
			else
				row = Parse(type, text, null);
			list.Add(row);
			return row;
		}

		static void Bind(List<GameObject> all)
		{
			for (int g = 0; g < all.Count; g++)
			{
				GameObject go = all[g];
				for (int ci = 0; ci < go.m_Components.Count; ci++)
				{
					Component c = go.m_Components[ci];
					if (c is Transform || c.GetType().Assembly == typeof(ViewLoader).Assembly)
						continue;
					foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
					{
						Type ft = f.FieldType;
						if (IsReference(ft) && f.GetValue(c) as Object == null)
						{
							GameObject found = Named(go, f.Name, all);
							if (found != null)
								f.SetValue(c, Reference(found, ft, true));
						}
						else if ((ft.IsArray || IsList(ft)) && IsReference(ElementType(ft)) && Count(f.GetValue(c)) == 0)
						{
							List<object> items = new List<object>();
							GameObject found;
							while ((found = Named(go, f.Name + "[" + items.Count + "]", all)) != null)
								items.Add(Reference(found, ElementType(ft), true));
							if (items.Count > 0)
								f.SetValue(c, Convert(ft, items));
						}
					}
				}
			}
		}

		static GameObject Named(GameObject owner, string name, List<GameObject> all)
		{
			GameObject found = Below(owner.m_Transform, name);
			if (found == null)
				foreach (GameObject go in all)
					if (go.name == name && go != owner)
						return go;
			return found;
		}

		static GameObject Below(Transform t, string name)
		{
			foreach (Transform child in t.m_Children)
			{
				if (child.m_GameObject.name == name)
					return child.m_GameObject;
				GameObject found = Below(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		static object Reference(GameObject go, Type type, bool add)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
				return go;
			if (type == typeof(Transform))
				return go.m_Transform;
			Component c = go.GetComponent(type);
			if (c == null && add && !type.IsAbstract)
				c = go.AddComponent(type);
			return c;
		}

		static object Parse(Type type, string s, List<GameObject> all)
		{
			if (s == null || s == "null")
				return null;
			if (type == typeof(string))
				return s.Length >= 2 && s[0] == '"' ? Unquote(s) : s;
			if (s[0] == '&')
			{
				GameObject go = Path(s.Substring(1), all);
				if (go == null)
					throw new FormatException("no object " + s);
				return Reference(go, type, false);
			}
			if (s[0] == '$')
				return Resources.Load(s.Substring(1), type);
			if (type.IsArray || IsList(type))
			{
				List<object> items = new List<object>();
				foreach (string e in Tokens(s.Substring(1, s.Length - 2)))
					items.Add(Parse(ElementType(type), e, all));
				return Convert(type, items);
			}
			if (type.IsEnum)
			{
				long flags = 0;
				foreach (string p in s.Split('|'))
					flags |= System.Convert.ToInt64(Enum.Parse(type, p.Trim()));
				return Enum.ToObject(type, flags);
			}
			if (type == typeof(bool))
				return bool.Parse(s);
			if (type.IsPrimitive || type == typeof(decimal))
				return System.Convert.ChangeType(double.Parse(s, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Rect))
			{
				float[] numbers = new float[4];
				string[] parts = s.Split(',');
				for (int i = 0; i < parts.Length && i < 4; i++)
					numbers[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
				if (type == typeof(Vector2))
					return new Vector2(numbers[0], numbers[1]);
				if (type == typeof(Vector3))
					return new Vector3(numbers[0], numbers[1], numbers[2]);
				if (type == typeof(Vector4))
					return new Vector4(numbers[0], numbers[1], numbers[2], numbers[3]);
				if (type == typeof(Rect))
					return new Rect(numbers[0], numbers[1], numbers[2], numbers[3]);
				return new Color(numbers[0], numbers[1], numbers[2], parts.Length > 3 ? numbers[3] : 1f);
			}
			if (s[0] == '{' && IsSerializable(type))
			{
				object o = Cloner.Create(type);
				Cloner.Defaults(o, 1);
				List<Pending> inner = new List<Pending>();
				List<string> tokens = Tokens(s.Substring(1, s.Length - 2));
				SetFields(o, tokens, 0, tokens.Count, inner);
				foreach (Pending p in inner)
					Set(p.target, p.member, Parse(MemberType(p.member), p.value, all));
				return o;
			}
			throw new FormatException("can't read " + s + " as " + type.Name);
		}

		static GameObject Path(string path, List<GameObject> all)
		{
			if (path.IndexOf('/') < 0)
				return all.Find(go => go.name == path);
			Transform t = all[0].m_Transform;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_Children)
					if (child.m_GameObject.name == part)
					{
						next = child;
						break;
					}
				if (next == null)
					return null;
				t = next;
			}
			return t.m_GameObject;
		}

		// Splits on spaces outside quotes, brackets and braces.
		static List<string> Tokens(string s)
		{
			List<string> tokens = new List<string>();
			StringBuilder b = new StringBuilder();
			int nest = 0;
			bool quoted = false;
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];
				if (quoted && ch == '\\' && i + 1 < s.Length)
				{
					b.Append(ch).Append(s[++i]);
					continue;
				}
				if (ch == '"')
					quoted = !quoted;
				else if (!quoted && (ch == '[' || ch == '{'))
					nest++;
				else if (!quoted && (ch == ']' || ch == '}'))
					nest--;
				if (ch == ' ' && !quoted && nest == 0)
				{
					if (b.Length > 0)
						tokens.Add(b.ToString());
					b.Length = 0;
				}
				else
					b.Append(ch);
			}
			if (b.Length > 0)
				tokens.Add(b.ToString());
			return tokens;
		}

		static string Unquote(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 1; i < s.Length - 1; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length - 1)
				{
					i++;
					b.Append(s[i] == 'n' ? '\n' : s[i]);
				}
				else
					b.Append(s[i]);
			}
			return b.ToString();
		}

		static Type FindType(string name)
		{
			// Assemblies load as they are first used, so a name not seen yet is looked for again among those loaded since.
			if (s_Types == null || !s_Types.ContainsKey(name))
			{
				s_Types = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = Array.FindAll(e.Types, t => t != null);
					}
					foreach (Type t in types)
						if (typeof(Object).IsAssignableFrom(t))
						{
							s_Types[t.FullName] = t;
							// A short name that stands for two types must be written in full.
							Type other;
							s_Types[t.Name] = s_Types.TryGetValue(t.Name, out other) && other != t ? null : t;
						}
				}
			}
			Type type;
			if (!s_Types.TryGetValue(name, out type) || type == null)
				throw new FormatException("unknown or ambiguous type " + name);
			return type;
		}

		static MemberInfo FindMember(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
				if (f != null && !f.IsStatic)
					return f;
				PropertyInfo p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite)
					return p;
			}
			return null;
		}

		static Type MemberType(MemberInfo m) { return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType; }
		static object Get(object target, MemberInfo m) { return m is FieldInfo ? ((FieldInfo)m).GetValue(target) : ((PropertyInfo)m).GetValue(target); }

		static void Set(object target, MemberInfo m, object value)
		{
			if (m is FieldInfo)
				((FieldInfo)m).SetValue(target, value);
			else
				((PropertyInfo)m).SetValue(target, value);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }
		static bool IsReference(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }
		static bool IsSerializable(Type t) { return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && (t.Assembly != typeof(ViewLoader).Assembly || t.IsClass || t == typeof(Keyframe)) && t.IsDefined(typeof(SerializableAttribute), false); }
		static bool IsAsset(Type t) { return typeof(ScriptableObject).IsAssignableFrom(t) || t == typeof(AnimationClip) || t == typeof(Material); }
		static int Count(object v) { return v == null ? 0 : ((ICollection)v).Count; }

		static object Convert(Type type, IList items)
		{
			Type e = ElementType(type);
			IList list = type.IsArray ? (IList)Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(type);
			for (int i = 0; i < items.Count; i++)
			{
				if (type.IsArray)
					list[i] = items[i];
				else
					list.Add(items[i]);
			}
			return list;
		}
	}
}
