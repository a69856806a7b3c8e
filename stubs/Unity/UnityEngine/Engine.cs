// Stand-in for Unity's player loop: the scene's objects, Awake/OnEnable/Start/Update/LateUpdate, coroutines,
// tweens' tickers, Destroy at the end of the frame and the copying of objects by Instantiate.
// The host drives it with Engine.RunFrame and asks Engine.Pending whether anything still waits on frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The scene lives in roots plus the awoken and started sets, and the host, not a clock,
	/// decides when a frame runs, each adding FrameTime of game time. Frame methods are looked up
	/// by name through reflection, only those with no parameters, and cached per type. The
	/// active-behaviour list and the per-name call lists are rebuilt only after Changed clears
	/// them, which destroying, cloning and Reset do.
	/// </summary>
	public static class Engine
	{
		internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		/// <summary>
		/// Every frame advances time by exactly this, so Time.deltaTime is 0.05 times timeScale,
		/// rather than the real time the frame took as in Unity.
		/// </summary>
		public const float FrameTime = 0.05f;

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Func<bool>> tickers = new List<Func<bool>>();
		static readonly HashSet<Func<bool>> endlessTickers = new HashSet<Func<bool>>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static bool creatingAssets;
		// While a scene is built, Awake waits until all its objects and fields are in place, as in Unity.
		internal static bool buildingScene;
		public static int frameCount;

		// Called after each frame's Update, for things (scene loads, input) that the host or a stand-in runs.
		public static event Action EndOfFrame;

		// Registers a function called every frame until it returns false (tweens use it).
		// An endless one (a tween that loops for ever) does not count as pending.
		public static void AddTicker(Func<bool> tick, bool endless) { tickers.Add(tick); if (endless) endlessTickers.Add(tick); }

		// Creates objects that are assets (prefabs): no Awake, Start or Update, not found by Find.
		public static T CreateAsset<T>(Func<T> build)
		{
			bool was = creatingAssets;
			creatingAssets = true;
			try { return build(); }
			finally { creatingAssets = was; }
		}

		// Drops every object and all state (between tests).
		public static void Reset()
		{
			foreach (GameObject go in AllSceneObjects().ToList()) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
			roots.Clear(); coroutines.Clear(); tickers.Clear(); endlessTickers.Clear(); awoken.Clear(); started.Clear(); toDestroy.Clear();
			Rigidbody.woken.Clear();
			EndOfFrame = null;
			Changed();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			SceneManagement.SceneManager.Reset();
			frameCount = 0;
		}

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject root in roots.ToList()) AddTree(root, all);
			return all;
		}
		static void AddTree(GameObject go, List<GameObject> all)
		{
			if (go.destroyed) return;
			all.Add(go);
			foreach (Transform c in go.transform.children) AddTree(c.gameObject, all);
		}

		// The behaviours of the active objects, in order; made again only after the objects have changed.
		static List<Behaviour> activeBehaviours;
		static List<Behaviour> pendingStart = new List<Behaviour>();
		static readonly Dictionary<string, List<KeyValuePair<Behaviour, MethodInfo>>> frameMethods = new Dictionary<string, List<KeyValuePair<Behaviour, MethodInfo>>>();
		internal static void Changed() { activeBehaviours = null; frameMethods.Clear(); }

		static List<Behaviour> ActiveBehaviours()
		{
			if (activeBehaviours == null)
			{
				activeBehaviours = new List<Behaviour>();
				foreach (GameObject root in roots.ToList()) AddActive(root);
				pendingStart = activeBehaviours.Where(b => !started.Contains(b)).ToList();
			}
			return activeBehaviours;
		}

		static void AddActive(GameObject go)
		{
			if (go.destroyed || !go.activeSelf) return;
			foreach (Component c in go.components)
				if (c is Behaviour) activeBehaviours.Add((Behaviour)c);
			foreach (Transform child in go.transform.children) AddActive(child.gameObject);
		}

		public static GameObject[] SceneRoots() { return roots.Where(r => !r.destroyed).ToArray(); }

		internal static MethodInfo Method(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!byName.TryGetValue(name, out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(Flags | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
				byName[name] = m;
			}
			return m;
		}

		internal static void Call(Component c, string name)
		{
			MethodInfo m = Method(c.GetType(), name);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Awaken(Component c)
		{
			if (c.destroyed || buildingScene) return;
			if (awoken.Add(c)) Call(c, "Awake");
			if (!(c is Behaviour) || ((Behaviour)c).enabled) Call(c, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			if (go.isAsset) return;
			List<GameObject> tree = new List<GameObject>();
			AddTree(go, tree);
			foreach (GameObject g in tree)
			{
				bool chainActive = true;
				for (Transform t = g.transform; t != go.transform; t = t.parentField)
					if (!t.gameObject.activeSelf) chainActive = false;
				if (!chainActive) continue;
				foreach (Component c in g.components.ToList())
				{
					if (active) Awaken(c);
					else if (!(c is Behaviour) || ((Behaviour)c).enabled) Call(c, "OnDisable");
				}
			}
		}

		internal static void SetAsset(GameObject go, bool asset)
		{
			go.isAsset = asset;
			foreach (Transform c in go.transform.children) SetAsset(c.gameObject, asset);
		}

		// One frame: time moves on, then Start, the physics step, Update, coroutines, tickers, LateUpdate, the
		// destroys, and a scene load (as in Unity, a scene loads after the frame's destroys).
		public static void RunFrame()
		{
			frameCount++;
			Time.Advance(FrameTime);
			ActiveBehaviours();
			foreach (Behaviour b in pendingStart.ToList())
				if (!b.destroyed && b.isActiveAndEnabled && started.Add(b)) { pendingStart.Remove(b); Call(b, "Start"); }
			Rigidbody.Settle();
			// FixedUpdate runs at most once per frame, and only while timeScale is above zero;
			// Unity runs it zero or more times per frame to keep a fixed step.
			if (Time.timeScale > 0f) Run("FixedUpdate");
			Run("Update");
			foreach (Coroutine c in coroutines.ToList()) c.Step();
			coroutines.RemoveAll(c => c.finished);
			foreach (Func<bool> tick in tickers.ToList())
				if (!tick()) { tickers.Remove(tick); endlessTickers.Remove(tick); }
			Run("LateUpdate");
			ProcessDestroys();
			if (EndOfFrame != null) EndOfFrame();
			Input.EndFrame();
		}

		// Calls the frame method on the started, active and enabled behaviours that have it.
		static void Run(string name)
		{
			List<KeyValuePair<Behaviour, MethodInfo>> list;
			if (!frameMethods.TryGetValue(name, out list))
			{
				list = new List<KeyValuePair<Behaviour, MethodInfo>>();
				foreach (Behaviour b in ActiveBehaviours())
				{
					MethodInfo m = Method(b.GetType(), name);
					if (m != null) list.Add(new KeyValuePair<Behaviour, MethodInfo>(b, m));
				}
				frameMethods[name] = list;
			}
			foreach (KeyValuePair<Behaviour, MethodInfo> p in list.ToList())
			{
				Behaviour b = p.Key;
				if (b.destroyed || !started.Contains(b) || !b.isActiveAndEnabled) continue;
				try { p.Value.Invoke(b, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}

		// Whether something still waits on frames: a coroutine waiting on time, a tween, a Start not yet run,
		// a Destroy that can come due (not a delayed one while time is stopped).
		public static bool Pending
		{
			get
			{
				if (tickers.Count > endlessTickers.Count && Time.timeScale > 0f) return true;
				if (toDestroy.Exists(d => d.Value <= Time.time || Time.timeScale > 0f)) return true;
				if (coroutines.Any(c => c.IsPending())) return true;
				ActiveBehaviours();
				return pendingStart.Any(b => b.enabled && !b.destroyed);
			}
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null)) return;
			toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroys()
		{
			foreach (KeyValuePair<Object, float> d in toDestroy.Where(d => d.Value <= Time.time).ToList())
			{
				toDestroy.Remove(d);
				DestroyNow(d.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			Changed();
			if (obj is GameObject)
			{
				GameObject go = (GameObject)obj;
				List<GameObject> tree = new List<GameObject>();
				AddTree(go, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToList())
					{
						// Only OnDestroy is called; Unity also calls OnDisable first on the
						// active, enabled behaviours it destroys.
						if (g.activeInHierarchy && awoken.Contains(c)) Call(c, "OnDestroy");
						c.destroyed = true;
						awoken.Remove(c); started.Remove(c);
					}
				}
				Transform t = go.transform;
				if (t.parentField != null) t.parentField.children.Remove(t);
				roots.Remove(go);
				foreach (GameObject g in tree) g.destroyed = true;
			}
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is Transform) { DestroyNow(c.gameObject); return; }
				if (awoken.Contains(c)) Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
			foreach (Coroutine c in coroutines.Where(c => c.owner == null)) c.finished = true;
			coroutines.RemoveAll(c => c.owner == null);
		}

		// Builds a scene's content, then wakes its objects in order.
		internal static void BuildScene(Action build)
		{
			buildingScene = true;
			try { build(); }
			finally { buildingScene = false; }
			foreach (GameObject g in AllSceneObjects().ToList())
				if (g.activeInHierarchy)
					foreach (Component c in g.components.ToList())
						if (!awoken.Contains(c)) Awaken(c);
		}

		// Removes the scene's objects, all but the DontDestroyOnLoad ones.
		internal static void UnloadScene()
		{
			foreach (GameObject root in roots.ToList())
				if (!root.dontDestroy) DestroyNow(root);
		}

		// Copies an object tree with its components; fields that point inside the tree point at the copies.
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			bool was = creatingAssets;
			creatingAssets = true;
			GameObject copy = CopyTree(source, map, source.name + "(Clone)");
			creatingAssets = was;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
				else if (pair.Key is Transform) CopyTransform((Transform)pair.Key, (Transform)pair.Value);
			SetAsset(copy, false);
			Changed();
			copy.dontDestroy = false;
			copy.transform.parentField = null;
			roots.Add(copy);
			if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
			if (copy.activeInHierarchy)
			{
				List<GameObject> tree = new List<GameObject>();
				AddTree(copy, tree);
				foreach (GameObject g in tree)
					if (g.activeInHierarchy)
						foreach (Component c in g.components.ToList()) Awaken(c);
			}
			if (original is Component) return map[original];
			return copy;
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, string name)
		{
			GameObject copy = new GameObject(name);
			copy.tag = source.tag;
			copy.activeSelfField = source.activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType());
				cc.gameObjectField = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject cc = CopyTree(child.gameObject, map, child.gameObject.name);
				cc.transform.parentField = copy.transform;
				copy.transform.children.Add(cc.transform);
			}
			return copy;
		}

		static void CopyTransform(Transform from, Transform to)
		{
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			if (from is RectTransform)
			{
				RectTransform f = (RectTransform)from, t = (RectTransform)to;
				t.sizeDelta = f.sizeDelta; t.pivot = f.pivot; t.anchorMin = f.anchorMin; t.anchorMax = f.anchorMax;
			}
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
			for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(IDictionary).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (value is Events.ICopiedEvent) return ((Events.ICopiedEvent)value).CopyFor(o => o is Object ? CopyValue(o, map) : o);
			Type type = value.GetType();
			if (value is Array)
			{
				Array a = (Array)value;
				if (a.Rank != 1) return a.Clone();
				Array c = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
				return c;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object o in (IList)value) list.Add(CopyValue(o, map));
				return list;
			}
			// A plain class instance is returned as it is, so the original and the copy share it,
			// where Unity's Instantiate gives the copy its own copy of serializable class fields.
			return value;
		}
	}
}
