// Part of the host: boots the game and runs the typed commands (frames, wait, tap, send, key, alert, pause, resume, notify, show, quit).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class GameHost
{
	static bool s_Paused;

	/// <summary>
	/// Register returns at once when scenes are already in its table, so a second Boot reuses them.
	/// The two hooks are set before LoadLevel so that loading the scene can be served from the same
	/// table. One frame then runs before Program reads its first command.
	/// </summary>
	public static void Boot(string scene = "SplashScene")
	{
		SceneTable.Register();
		s_Paused = false;
		EngineHost.SceneBuilder = SceneTable.BuildScene;
		EngineHost.PrefabProvider = SceneTable.BuildPrefab;
		Application.LoadLevel(scene);
		EngineHost.RunFrame();
	}

	/// <summary>Runs one typed command; false once the game should end.</summary>
	public static bool Execute(string line)
	{
		// At most four words: the command, its target and, for send, a method and a value that
		// keeps its spaces. For example, "send Seat#2 SetName Big Bob" gives ["send", "Seat#2",
		// "SetName", "Big Bob"].
		string[] w = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
		// A blank line or one starting with # does nothing and keeps the loop going.
		if (w.Length == 0 || w[0].StartsWith("#")) return true;
		string arg = w.Length > 1 ? w[1] : null;
		switch (w[0])
		{
			case "frames": EngineHost.RunFrames(int.Parse(arg)); break;
			case "wait":
				// The end is set just under Time.time + s, so float rounding cannot add a frame.
				// With timeScale 0, game time stands still, so the loop stops after s * 60 frames
				// instead: "wait 2" runs at most 120 frames.
				float s = float.Parse(arg, CultureInfo.InvariantCulture), end = Time.time + s - 1e-4f;
				for (int n = 0; Time.time < end && !EngineHost.HasQuit && !(Time.timeScale == 0 && n >= s * 60); n++) EngineHost.RunFrame();
				break;
			case "tap":
				GameObject go = Target(arg);
				if (go == null) break;
				Collider collider = go.GetComponent<Collider>();
				// A disabled collider refuses the tap, and none of the handlers below run.
				if (collider != null && !collider.enabled) { Console.WriteLine("No touch: the collider of " + arg + " is disabled"); break; }
				UIEventListener l = go.GetComponent<UIEventListener>();
				// A real touch is mimicked: press down, press up, then the click, then OnClick to
				// any script on the object that has it.
				if (l != null && l.onPress != null) { l.onPress(go, true); l.onPress(go, false); }
				if (l != null && l.onClick != null) l.onClick(go);
				go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				break;
			case "send":
				go = Target(arg);
				if (go == null || w.Length < 3) break;
				// The first script method of that name with exactly one parameter, public or not,
				// sets the value's type. Without a value, or with no such method, the message is
				// sent with no argument.
				MethodInfo m = go.GetComponents<MonoBehaviour>().Select(c => c.GetType().GetMethod(w[2], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					.FirstOrDefault(x => x != null && x.GetParameters().Length == 1);
				if (w.Length > 3 && m != null) go.SendMessage(w[2], Convert(w[3], m.GetParameters()[0].ParameterType));
				else go.SendMessage(w[2]);
				break;
			case "key": EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
			// Substring drops "alert ", so a button text may hold spaces, while arg is only its
			// first word.
			case "alert": if (!EtceteraAndroid.PressAlertButton(line.Trim().Substring(6))) Console.WriteLine("No open alert with a button " + arg); break;
			// The assignment both records the state for notify and passes it on.
			case "pause": EngineHost.PauseApplication(s_Paused = true); break;
			case "resume": EngineHost.PauseApplication(s_Paused = false); break;
			case "notify":
				// The tapped notification's payload is the launch data; before the first scene starts the game starts with it, else it comes back to the foreground.
				Fun.GCM.LaunchData = line.Trim().Substring(7).Split(';').Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
				// Up to the boot frame the data is only stored.
				if (Time.frameCount <= 1) break;
				// A pause comes first unless one is already in force, so the resume that follows
				// is a real return to the foreground.
				if (!s_Paused) EngineHost.PauseApplication(true);
				EngineHost.PauseApplication(s_Paused = false);
				break;
			case "show":
				Console.WriteLine("Scene: " + Application.loadedLevelName);
				foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>()) if (label.enabled) Console.WriteLine(label.name + ": " + label.text);
				if (EtceteraAndroid.CurrentAlert != null) Console.WriteLine("Alert: " + string.Join(" | ", EtceteraAndroid.CurrentAlert));
				break;
			case "quit": Application.Quit(); break;
			default: Console.WriteLine("Unknown command: " + w[0]); break;
		}
		// False once the engine has quit, for example after the quit command.
		return !EngineHost.HasQuit;
	}

	static GameObject Target(string name)
	{
		// A command with no target prints "No active object " with nothing after it.
		GameObject go = name == null ? null : Find(name);
		if (go == null) Console.WriteLine("No active object " + name);
		return go;
	}

	/// <summary>GameObject.Find, and NAME#N: the N-th active object named NAME, in the order they were made (the clones of a list).</summary>
	static GameObject Find(string name)
	{
		int hash = name.LastIndexOf('#');
		// A name whose text after the last '#' is not a number, such as "Item#a", goes whole to
		// GameObject.Find.
		if (hash < 0 || !int.TryParse(name.Substring(hash + 1), out int n)) return GameObject.Find(name);
		// "Seat#2" gives the second active object named Seat, in EngineHost.Objects order. Too few
		// matches, or N of 0 or less, give null.
		return EngineHost.Objects.Where(g => g != null && g.name == name.Substring(0, hash) && g.activeInHierarchy).ElementAtOrDefault(n - 1);
	}

	static object Convert(string a, Type t)
	{
		// The text is converted to the parameter's type: enum names ignore case, objects and
		// components are found by name (null when none), and a Vector3 is "1,2.5,0".
		if (t.IsEnum) return Enum.Parse(t, a, true);
		if (t == typeof(GameObject)) return Find(a);
		if (typeof(Component).IsAssignableFrom(t)) return Find(a)?.GetComponent(t);
		if (t == typeof(Vector3)) { float[] v = a.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray(); return new Vector3(v[0], v[1], v[2]); }
		// The invariant culture keeps '.' as the decimal sign for every other type.
		return System.Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
	}
}
