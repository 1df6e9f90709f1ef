using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The shared fixture of the job tests: the server stand-in and its chat relay once per test process
/// on free ports, a fresh data folder for each new player, the engine and the game's static state
/// reset as on a new launch, the game booted from SplashScene until MainMenu has started, and the
/// host's typed commands.
/// </summary>
public static class TestGame
{
	static GameServer s_Server;

	/// <summary>The data folder of the running game.</summary>
	public static string DataDir { get; private set; }

	/// <summary>A first start (new install): a new data folder, booted until MainMenu runs.</summary>
	public static void Start()
	{
		Boot(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")));
	}

	/// <summary>The game closed and started again with the same data folder.</summary>
	public static void Restart()
	{
		Boot(DataDir);
	}

	/// <summary>A first start, then username registered through MainMenu's registration popup, with its session.</summary>
	public static void StartRegistered(string username)
	{
		Start();
		Send("m_UserLoginPopup", "ShowUsernamePopup");
		Send("m_UserLoginPopup", "OnUsernameSubmit", username);
		Tap("m_OkButton");
		if (!RunUntil(() => PlayerProfile.IsRegistered && NinjumpAPI.IsSessionValid))
			throw new InvalidOperationException("Registering " + username + " failed: " + Label("m_Message"));
		Run(60);
	}

	static void Boot(string dir)
	{
		if (s_Server == null)
		{
			int port = FreePort();
			s_Server = new GameServer();
			s_Server.Start(port);
			Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + port + "/");
			port = FreePort();
			new ChatRelay().Start(port);
			Environment.SetEnvironmentVariable("GAME_CHAT_ADDRESS", "127.0.0.1:" + port);
		}
		EngineHost.Reset();
		// What a new process would not have: the open database, the cached flags and name of the last
		// player, listeners of the destroyed scripts.
		(Private(typeof(Database), "_Database").GetValue(null) as IDisposable)?.Dispose();
		Private(typeof(Database), "_Database").SetValue(null, null);
		if (DataDir != null && DataDir != dir) Directory.Delete(DataDir, true);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir = dir);
		foreach (FieldInfo f in typeof(PlayerProfile).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("_Is") && f.FieldType == typeof(int)))
			f.SetValue(null, 0);
		Private(typeof(PlayerProfile), "_Name").SetValue(null, null);
		((IDictionary)Private(typeof(Messenger), "_EventTable").GetValue(null)).Clear();
		((IList)Private(typeof(Messenger), "_PermanentMessages").GetValue(null)).Clear();
		NinjumpAPI.Logout();
		MissionManager.ClearAll();
		TimeLimitedOffer.ClearCurrentOffer();
		PushNotificationManager.ClearLaunchNotification();
		June.SceneManager.PopScenesTill("MainMenu");
		June.SceneManager.SceneAttributes.Clear();
		June.SceneManager.VIA_SCENE = string.Empty;
		GameManager.StoreType = string.Empty;
		GameManager.m_PlayerStats = new PlayerStats();
		typeof(EtceteraAndroid).GetProperty("CurrentAlert").SetValue(null, null);
		Etcetera.m_IsShowingNativePopup = false;
		GameHost.Boot("SplashScene");
		if (!RunUntil(() => Application.loadedLevelName == "MainMenu"))
			throw new InvalidOperationException("The game did not reach MainMenu from SplashScene");
		Run(60);
	}

	public static void Run(int frames) { EngineHost.RunFrames(frames); }

	/// <summary>Runs frames until done holds (true) or maxFrames have run (false).</summary>
	public static bool RunUntil(Func<bool> done, int maxFrames = 600)
	{
		for (int i = 0; !done(); i++)
		{
			if (i == maxFrames) return false;
			EngineHost.RunFrame();
		}
		return true;
	}

	/// <summary>The typed `tap NAME`; the object must be active.</summary>
	public static void Tap(string name) { GameHost.Execute("tap " + Active(name)); }

	/// <summary>The typed `send NAME METHOD [ARG]`; the object must be active.</summary>
	public static void Send(string name, string method, string arg = null) { GameHost.Execute("send " + Active(name) + " " + method + (arg == null ? "" : " " + arg)); }

	/// <summary>The typed `key KEY`, and the frame that reads it.</summary>
	public static void Key(KeyCode key) { EngineHost.PressKey(key); EngineHost.RunFrame(); }

	/// <summary>The text of the first active label named name (as `show` prints it), or null.</summary>
	public static string Label(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.enabled && l.name == name).Select(l => l.text).FirstOrDefault();
	}

	/// <summary>What the game and the server stand-in print while run runs.</summary>
	public static string Printed(Action run)
	{
		var output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			run();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	static FieldInfo Private(Type type, string name) { return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static); }

	static string Active(string name)
	{
		if (GameObject.Find(name) == null) throw new InvalidOperationException("No active object " + name);
		return name;
	}
}
