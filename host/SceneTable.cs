// Part of the host: the scene and prefab table, and the filling of inspector fields after each build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class SceneTable
{
	static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
	static readonly Dictionary<string, Func<GameObject>> s_Prefabs = new Dictionary<string, Func<GameObject>>();

	/// <summary>Fields the fill leaves null: "DeclaringType.field", or a type name (every field of that type or of a type derived from it).</summary>
	public static readonly HashSet<string> NoFill = new HashSet<string>();

	public static void AddScene(string name, Action build) { s_Scenes[name] = build; }
	public static void AddPrefab(string resourcePath, Func<GameObject> build) { s_Prefabs[resourcePath] = build; }

	/// <summary>A new active object with the given scripts, under parent when one is given.</summary>
	public static GameObject Add(string name, GameObject parent, params Type[] scripts)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent.transform, false);
		foreach (Type t in scripts) go.AddComponent(t);
		return go;
	}
	public static GameObject Add(string name, params Type[] scripts) { return Add(name, null, scripts); }

	static partial void RegisterBoot();
	static partial void RegisterMenus();
	static partial void RegisterLobby();
	static partial void RegisterRace();
	static partial void RegisterResults();
	static partial void RegisterStore();
	static partial void RegisterPopups();
	static partial void RegisterTools();

	public static void Register()
	{
		if (s_Scenes.Count > 0) return;
		AddScene("SplashScene", () => { });
		RegisterBoot(); RegisterMenus(); RegisterLobby(); RegisterRace(); RegisterResults(); RegisterStore(); RegisterPopups(); RegisterTools();
	}

	public static bool BuildScene(string name)
	{
		if (!s_Scenes.TryGetValue(name, out Action build)) return false;
		var before = new HashSet<GameObject>(EngineHost.Objects);
		build();
		foreach (GameObject go in EngineHost.Objects) if (!before.Contains(go)) Fill(go);
		return true;
	}

	public static GameObject BuildPrefab(string path)
	{
		if (!s_Prefabs.TryGetValue(path, out Func<GameObject> build)) return null;
		GameObject prefab = build();
		foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true)) Fill(t.gameObject);
		return prefab;
	}

	static bool Skipped(Type t) { return t != null && (NoFill.Contains(t.Name) || Skipped(t.BaseType)); }

	static void Fill(GameObject go)
	{
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) Fill(mb, new List<Type> { mb.GetType() });
	}

	/// <summary>Each null public field of a game script holding a GameObject, Component or asset gets a blank child or placeholder named after it.</summary>
	static void Fill(MonoBehaviour mb, List<Type> path)
	{
		if (mb.GetType().Assembly.GetName().Name != "Assembly-CSharp" || path.Count > 3) return;
		foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type t = f.FieldType;
			if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || path.Contains(t) || f.IsDefined(typeof(HideInInspector), true) || f.GetValue(mb) != null
				|| NoFill.Contains(f.DeclaringType.Name + "." + f.Name) || Skipped(t)) continue;
			if (typeof(GameObject) == t || typeof(Component).IsAssignableFrom(t))
			{
				GameObject child = Add(f.Name, mb.gameObject);
				Component c = t == typeof(Transform) ? child.transform : t == typeof(GameObject) ? null : child.AddComponent(t);
				f.SetValue(mb, (object)c ?? child);
				if (c is MonoBehaviour m) Fill(m, path.Append(t).ToList());
			}
			else
			{
				var asset = (Object)Activator.CreateInstance(t, true);
				asset.name = f.Name;
				f.SetValue(mb, asset);
			}
		}
	}
}
