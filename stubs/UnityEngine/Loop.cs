// Stand-in for the Unity engine: the player loop (messages, coroutines, Invoke, Destroy and level loads, frame by frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Loop
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static int assetDepth;
		internal static Dictionary<string, Action> scenes = new Dictionary<string, Action>();

		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Coroutine> endOfFrame = new List<Coroutine>();
		static List<Invocation> invokes = new List<Invocation>();
		static List<Object> destroyQueue = new List<Object>();
		static List<KeyValuePair<string, AsyncOperation>> loads = new List<KeyValuePair<string, AsyncOperation>>();
		static List<bool> loadAdditive = new List<bool>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		// Times summed frame by frame drift from the exact multiples of the step; waits allow for it.
		const float Epsilon = 1E-04f;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Finds a method by name on the class or its bases (private ones included), as Unity's messages do.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> cache;
			if (!messageCache.TryGetValue(type, out cache))
				messageCache[type] = cache = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (cache.TryGetValue(name, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			cache[name] = found;
			return found;
		}

		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Host.Exceptions.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		internal static object Call(object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null)
				return null;
			return CallMethod(target, m, args);
		}

		static object CallMethod(object target, MethodInfo m, object[] args)
		{
			ParameterInfo[] parameters = m.GetParameters();
			object[] callArgs = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				callArgs[i] = args != null && i < args.Length ? args[i] : (parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType) : null);
			try
			{
				return m.Invoke(target, callArgs);
			}
			catch (Exception e)
			{
				Report(e);
				return null;
			}
		}

		static Action Bind(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null || m.GetParameters().Length != 0)
				return null;
			if (m.ReturnType == typeof(void))
				return (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
			return delegate { CallMethod(mb, m, null); };
		}

		internal static void AddBehaviour(MonoBehaviour mb)
		{
			mb.m_Update = Bind(mb, "Update");
			mb.m_LateUpdate = Bind(mb, "LateUpdate");
			mb.m_FixedUpdate = Bind(mb, "FixedUpdate");
			behaviours.Add(mb);
			pendingStart.Add(mb);
		}

		// Sends Awake, OnEnable and OnDisable to the behaviours under go whose state has changed (and starts or stops its particle systems).
		internal static void Refresh(GameObject go)
		{
			if (go.m_IsAsset || go.m_Destroyed)
				return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour)
					Refresh((MonoBehaviour)c);
				else if (c is ParticleSystem)
					((ParticleSystem)c).Activate(go.activeInHierarchy);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				Refresh(child.m_GameObject);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			if (mb.m_Destroyed || go.m_IsAsset)
				return;
			bool active = go.activeInHierarchy;
			if (active && !mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
				if (mb.m_Destroyed)
					return;
				active = go.activeInHierarchy;
			}
			bool live = active && mb.enabled && mb.m_Awoken;
			if (live != mb.m_Live)
			{
				mb.m_Live = live;
				Call(mb, live ? "OnEnable" : "OnDisable");
			}
			if (!active)
				StopCoroutines(mb, null, null);
		}

		internal static void Frame()
		{
			Time.Advance();
			WWW.WaitForPending();
			Input.BeginFrame();
			RunStarts();
			// FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
			// per frame according to its fixed time step.
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.m_Live && mb.m_Started && mb.m_FixedUpdate != null)
					Run(mb.m_FixedUpdate);
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.m_Live && mb.m_Started && mb.m_Update != null)
					Run(mb.m_Update);
			RunInvokes();
			RunCoroutines();
			Animation.FireEvents();
			RunStarts();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.m_Live && mb.m_Started && mb.m_LateUpdate != null)
					Run(mb.m_LateUpdate);
			Coroutine[] eof = endOfFrame.ToArray();
			endOfFrame.Clear();
			foreach (Coroutine co in eof)
				if (!co.m_Done && co.m_Wait is WaitForEndOfFrame)
					Step(co);
			ProcessDestroys();
			ProcessLoads();
			Input.EndFrame();
		}

		static void Run(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		static void RunStarts()
		{
			if (pendingStart.Count == 0)
				return;
			HashSet<object> done = new HashSet<object>(ReferenceEqualityComparer.Instance);
			foreach (MonoBehaviour mb in pendingStart.ToArray())
			{
				if (mb.m_Destroyed)
				{
					done.Add(mb);
					continue;
				}
				if (!mb.m_Live)
					continue;
				done.Add(mb);
				mb.m_Started = true;
				object r = Call(mb, "Start");
				if (r is IEnumerator)
					StartCoroutine(mb, (IEnumerator)r, "Start");
			}
			pendingStart.RemoveAll(done.Contains);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null)
				return null;
			if (mb.m_GameObject.m_IsAsset || !mb.m_GameObject.activeInHierarchy || mb.m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = mb;
			co.m_Root = routine;
			co.m_Method = method;
			co.m_Stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		// Runs a coroutine up to its next yield and records what it waits for.
		static void Step(Coroutine co)
		{
			while (!co.m_Done)
			{
				if (co.m_Stack.Count == 0)
				{
					Finish(co);
					return;
				}
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Report(e);
					Finish(co);
					return;
				}
				if (co.m_Done)
					return;
				if (!more)
				{
					co.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				co.m_Wait = y;
				co.m_Frame = Time.frameCount;
				if (y is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)y);
					continue;
				}
				Coroutine other = y as Coroutine;
				if (other != null)
				{
					if (other.m_Done)
						continue;
					if (other.m_Waiters == null)
						other.m_Waiters = new List<Coroutine>();
					other.m_Waiters.Add(co);
					return;
				}
				if (y is WaitForSeconds)
					co.m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
				else if (y is WaitForEndOfFrame)
					endOfFrame.Add(co);
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			if (co.m_Waiters == null)
				return;
			foreach (Coroutine w in co.m_Waiters)
				if (!w.m_Done && w.m_Wait == co)
					Step(w);
		}

		static void RunCoroutines()
		{
			coroutines.RemoveAll(c => c.m_Done);
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.m_Done || co.m_Owner.m_Destroyed)
				{
					co.m_Done = true;
					continue;
				}
				object w = co.m_Wait;
				bool ready;
				if (w is Coroutine || w is WaitForEndOfFrame)
					ready = false;
				else if (w is WaitForSeconds)
					ready = Time.time + Epsilon >= co.m_Until && Time.frameCount > co.m_Frame;
				else if (w is WWW)
					ready = ((WWW)w).isDone;
				else if (w is AsyncOperation)
					ready = ((AsyncOperation)w).isDone;
				else
					ready = Time.frameCount > co.m_Frame;
				if (ready)
					Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine, string method)
		{
			foreach (Coroutine co in coroutines)
				if (co.m_Owner == (object)mb && (routine == null || co.m_Root == routine) && (method == null || co.m_Method == method))
					co.m_Done = true;
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			Invocation invocation = new Invocation();
			invocation.owner = mb;
			invocation.method = method;
			invocation.time = Time.time + time;
			invocation.repeat = repeat;
			invokes.Add(invocation);
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			invokes.RemoveAll(i => i.owner == (object)mb && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour mb, string method)
		{
			return invokes.Exists(i => i.owner == (object)mb && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (Invocation invocation in invokes.ToArray())
			{
				if (invocation.owner.m_Destroyed)
				{
					invokes.Remove(invocation);
					continue;
				}
				if (Time.time + Epsilon < invocation.time || !invocation.owner.m_GameObject.activeInHierarchy || !invokes.Contains(invocation))
					continue;
				if (invocation.repeat > 0f)
					invocation.time += invocation.repeat;
				else
					invokes.Remove(invocation);
				Call(invocation.owner, invocation.method);
			}
		}

		internal static void Destroy(Object obj)
		{
			if (obj != null)
				destroyQueue.Add(obj);
		}

		// Destroys what was queued during the frame, and what their OnDestroy queues in turn.
		static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] due = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in due)
					DestroyNow(o);
			}
			objects.RemoveAll(g => g.m_Destroyed);
			behaviours.RemoveAll(b => b.m_Destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyTree(go);
				return;
			}
			Component c = obj as Component;
			if (c == null)
			{
				obj.m_Destroyed = true;
				return;
			}
			if (c is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.m_Live)
				{
					mb.m_Live = false;
					Call(mb, "OnDisable");
				}
				if (mb.m_Awoken)
					Call(mb, "OnDestroy");
				StopCoroutines(mb, null, null);
				CancelInvoke(mb, null);
			}
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		static void DestroyTree(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Live)
					{
						mb.m_Live = false;
						Call(mb, "OnDisable");
					}
				}
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
						Call(mb, "OnDestroy");
				}
			Transform t = root.m_Transform;
			if (t.m_Parent != null)
				t.m_Parent.m_Children.Remove(t);
			t.m_Parent = null;
			foreach (GameObject g in all)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components)
				{
					c.m_Destroyed = true;
					if (c is MonoBehaviour)
					{
						StopCoroutines((MonoBehaviour)c, null, null);
						CancelInvoke((MonoBehaviour)c, null);
					}
				}
			}
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
				Collect(child.m_GameObject, into);
		}

		internal static AsyncOperation LoadLevel(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			loads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			loadAdditive.Add(additive);
			return op;
		}

		static void ProcessLoads()
		{
			while (loads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> p = loads[0];
				bool additive = loadAdditive[0];
				loads.RemoveAt(0);
				loadAdditive.RemoveAt(0);
				LoadNow(p.Key, additive);
				p.Value.m_Done = true;
			}
		}

		internal static void LoadNow(string name, bool additive)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in objects.ToArray())
					if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy)
						DestroyTree(go);
				objects.RemoveAll(g => g.m_Destroyed);
				behaviours.RemoveAll(b => b.m_Destroyed);
				Application.s_LoadedLevelName = name;
				Time.LevelLoaded();
			}
			try
			{
				build();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		internal static void SendToAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.m_Live)
					Call(mb, message);
		}

		internal static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
					DestroyTree(go);
			objects.Clear();
			behaviours.Clear();
			pendingStart.Clear();
			coroutines.Clear();
			endOfFrame.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			loads.Clear();
			loadAdditive.Clear();
			assetDepth = 0;
		}
	}
}
