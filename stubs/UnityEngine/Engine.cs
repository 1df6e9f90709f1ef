// Part of the engine stand-in: the frame loop, script life, coroutines, destroys, cloning and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Engine control for the host and the tests.</summary>
	public static class EngineHost
	{
		/// <summary>Builds the named scene; false when the table lacks it.</summary>
		public static Func<string, bool> SceneBuilder;
		/// <summary>Returns the prefab template for a Resources path (null if none).</summary>
		public static Func<string, GameObject> PrefabProvider;
		/// <summary>Every live scene object, inactive ones too.</summary>
		public static GameObject[] Objects { get { return Engine.s_Objects.ToArray(); } }
		/// <summary>Set once Application.Quit was called.</summary>
		public static bool HasQuit { get; internal set; }
		/// <summary>False while a scene is open as in the editor, not playing (Application.isPlaying).</summary>
		public static bool IsPlaying = true;

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
		public static void RunFrame()
		{
			Input.NextFrame();
			Time.NextFrame();
			Engine.RunStarts();
			// FixedUpdate runs at most once per RunFrame, gated only by timeScale. Unity runs it
			// zero or more times per frame to keep a fixed timestep.
			if (Time.timeScale > 0) Engine.CallAll("FixedUpdate");
			Physics.Step();
			Engine.CallAll("Update");
			Engine.StepCoroutines(false);
			Engine.RunInvokes();
			Engine.CallAll("LateUpdate");
			Engine.StepCoroutines(true);
			Engine.RunDestroys();
			Engine.LoadPending();
		}
		public static void PressKey(KeyCode key) { Input.s_Pending.Add(key); }
		public static void PauseApplication(bool paused) { Engine.SendAll("OnApplicationPause", paused); }
		public static void Reset()
		{
			foreach (GameObject go in Engine.s_Objects.ToArray()) if (go.transform.parent == null) Engine.DestroyNow(go);
			Engine.s_Objects.Clear(); Engine.s_Coroutines.Clear(); Engine.s_Invokes.Clear(); Engine.s_Destroys.Clear(); Engine.s_Prefabs.Clear();
			Engine.s_PendingLoad = null; Engine.s_PendingOp = null; HasQuit = false; IsPlaying = true;
			Application.s_Level = ""; Time.Reset(); Input.Reset(); Physics.Reset(); PlayerPrefs.s_Values = null; Random.seed = 0;
		}
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> s_Invokes = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		internal static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		internal static bool s_BuildingPrefab, s_Deferring;
		internal static string s_PendingLoad;
		internal static AsyncOperation s_PendingOp;
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

		internal class Invocation { internal MonoBehaviour m_Owner; internal string m_Name; internal float m_Time, m_Repeat; }

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			string key = type.FullName + ":" + name + ":" + parameterCount;
			if (s_Methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount && !x.IsGenericMethodDefinition);
			return s_Methods[key] = m;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object arg)
		{
			try
			{
				if (m.GetParameters().Length == 0) return m.Invoke(mb, null);
				Type pt = m.GetParameters()[0].ParameterType;
				return m.Invoke(mb, new[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg });
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			return m == null ? null : Call(mb, m, null);
		}

		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool found = false;
			foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.m_Destroyed) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, value == null ? 0 : 1) ?? FindMethod(mb.GetType(), name, value == null ? 1 : 0);
				if (m == null) continue;
				found = true;
				Call(mb, m, value);
			}
			return found;
		}

		internal static IEnumerable<MonoBehaviour> Scripts()
		{
			return s_Objects.ToArray().SelectMany(g => g.m_Components.OfType<MonoBehaviour>().ToArray());
		}

		internal static void CallAll(string name)
		{
			foreach (MonoBehaviour mb in Scripts())
				if (mb.m_OnEnabled && mb.m_Started && !mb.m_Destroyed) Call(mb, name);
		}

		internal static void SendAll(string name, object value)
		{
			foreach (MonoBehaviour mb in Scripts())
			{
				MethodInfo m = FindMethod(mb.GetType(), name, value == null ? 0 : 1);
				if (m != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Call(mb, m, value);
			}
		}

		/// <summary>Brings the scripts of a tree in line with its active state: Awake, OnEnable, OnDisable.</summary>
		internal static void Refresh(GameObject go)
		{
			if (!go.m_InScene || s_Deferring || go.m_Destroyed) return;
			bool active = go.activeInHierarchy;
			foreach (MonoBehaviour mb in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				if (active && !mb.m_Awoken) { mb.m_Awoken = true; Call(mb, "Awake"); }
				bool want = go.activeInHierarchy && mb.m_Enabled && mb.m_Awoken && !mb.m_Destroyed;
				if (want && !mb.m_OnEnabled) { mb.m_OnEnabled = true; Call(mb, "OnEnable"); }
				else if (!want && mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
				if (!go.activeInHierarchy) StopCoroutines(mb);
			}
			foreach (Transform c in go.transform.m_Children.ToArray()) Refresh(c.gameObject);
		}

		internal static void RunStarts()
		{
			for (bool any = true; any;)
			{
				any = false;
				foreach (MonoBehaviour mb in Scripts())
				{
					if (!mb.m_OnEnabled || mb.m_Started || mb.m_Destroyed) continue;
					mb.m_Started = any = true;
					if (Call(mb, "Start") is IEnumerator e && mb.gameObject.activeInHierarchy) Start(mb, e);
				}
			}
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { m_Owner = owner, m_Routine = routine };
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			bool more = false;
			try { more = c.m_Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); }
			if (c.m_Done) return;
			if (!more) { c.Stop(); return; }
			object y = c.m_Routine.Current;
			if (y is IEnumerator e2) y = Start(c.m_Owner, e2);
			c.m_Wait = y;
			c.m_Frame = Time.frameCount;
			if (y is WaitForSeconds w) c.m_Until = Time.time + w.m_Seconds;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			object w = c.m_Wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || c.m_Frame >= Time.frameCount) return false;
			if (w is Coroutine n) return n.m_Done;
			if (w is WaitForSeconds) return Time.time >= c.m_Until;
			if (w is AsyncOperation a) return a.isDone;
			return true;
		}

		internal static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (!c.m_Done && Ready(c, endOfFrame)) Step(c);
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine c in s_Coroutines.Where(c => c.m_Owner == mb).ToArray()) c.Stop();
		}

		internal static void RunInvokes()
		{
			foreach (Invocation i in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(i) || Time.time < i.m_Time) continue;
				if (i.m_Repeat < 0) s_Invokes.Remove(i); else i.m_Time += i.m_Repeat;
				MethodInfo m = FindMethod(i.m_Owner.GetType(), i.m_Name, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.m_Owner.GetType().Name + "." + i.m_Name + " couldn't be called.");
				else Call(i.m_Owner, m, null);
			}
		}

		internal static void DestroyLater(Object obj, float t) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		internal static void RunDestroys()
		{
			foreach (var d in s_Destroys.ToArray())
				if (Time.time >= d.Value) { s_Destroys.Remove(d); DestroyNow(d.Key); }
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Component c in go.m_Components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				foreach (Transform t in go.transform.m_Children.ToArray()) DestroyNow(t.gameObject);
				go.transform.m_Destroyed = go.m_Destroyed = true;
				go.transform.parent?.m_Children.Remove(go.transform);
				s_Objects.Remove(go);
			}
			else if (obj is Transform tr) DestroyNow(tr.gameObject);
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					if (mb.m_OnEnabled) { mb.m_OnEnabled = false; Call(mb, "OnDisable"); }
					if (mb.m_Awoken) Call(mb, "OnDestroy");
					StopCoroutines(mb);
					s_Invokes.RemoveAll(i => i.m_Owner == mb);
				}
				comp.m_Destroyed = true;
				comp.gameObject.m_Components.Remove(comp);
			}
			else obj.m_Destroyed = true;
		}

		internal static GameObject Prefab(string path)
		{
			if (s_Prefabs.TryGetValue(path, out GameObject p) && p) return p;
			if (EngineHost.PrefabProvider == null) return null;
			bool was = s_BuildingPrefab;
			s_BuildingPrefab = true;
			try { p = EngineHost.PrefabProvider(path); }
			finally { s_BuildingPrefab = was; }
			if (p) s_Prefabs[path] = p;
			return p;
		}

		internal static AsyncOperation RequestLoad(string name)
		{
			s_PendingLoad = name;
			return s_PendingOp = new AsyncOperation();
		}

		internal static void LoadPending()
		{
			if (s_PendingLoad == null) return;
			AsyncOperation op = s_PendingOp;
			// Progress is simulated from the frames left: 15 left gives 0.9 × (1 − 15/30) = 0.45.
			// It then holds at 0.9 until allowSceneActivation is set. Unity's progress follows the
			// real load.
			if (op.m_Frames > 0) { op.m_Frames--; op.m_Progress = 0.9f * (1 - op.m_Frames / 30f); return; }
			if (!op.allowSceneActivation) { op.m_Progress = 0.9f; return; }
			string name = s_PendingLoad;
			s_PendingLoad = null; s_PendingOp = null;
			GameObject[] old = s_Objects.Where(g => g.transform.parent == null && !g.m_Keep).ToArray();
			bool found = false;
			s_Deferring = true;
			try { found = EngineHost.SceneBuilder != null && EngineHost.SceneBuilder(name); }
			catch (Exception e) { Debug.LogException(e); found = true; }
			finally { s_Deferring = false; }
			op.m_Progress = 1f; op.m_Done = true;
			if (!found) { Debug.LogError("Scene '" + name + "' is not in the host's scene table"); return; }
			foreach (GameObject go in old) DestroyNow(go);
			Application.SetLevel(name);
			foreach (GameObject go in s_Objects.ToArray()) if (go.transform.parent == null) Refresh(go);
			SendAll("OnLevelWasLoaded", Application.loadedLevel);
		}

		internal static Object Clone(Object original, bool place = false, Vector3 position = default, Quaternion rotation = default)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(src, map);
			root.name = src.name + "(Clone)";
			foreach (var pair in map) if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
			if (src.m_InScene && src.transform.parent != null) root.transform.SetParent(src.transform.parent, false);
			if (place) { root.transform.position = position; root.transform.rotation = rotation; }
			Refresh(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, m_ActiveSelf = src.m_ActiveSelf };
			Transform st = src.transform, t = go.transform;
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			map[src] = go; map[st] = t;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = go;
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				go.m_Components.Add(n);
				map[c] = n;
			}
			foreach (Transform ch in st.m_Children)
			{
				Transform nt = CloneTree(ch.gameObject, map).transform;
				nt.m_Parent = t;
				t.m_Children.Add(nt);
			}
			return go;
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType))
						f.SetValue(dst, Remap(f.GetValue(src), map, depth));
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList l && t.IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object e in l) n.Add(Remap(e, map, depth));
				return n;
			}
			// Nested plain classes are copied only down to depth 7, and deeper ones are shared by
			// reference with the source, whereas Unity's serializer goes to depth 10.
			if (t.IsClass && t != typeof(string) && depth < 7 && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object n = Activator.CreateInstance(t, true);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}
	}
}
