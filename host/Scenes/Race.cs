// Part of the host: the race map scenes (one per MapName of the Levels data) and the racer and power prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class SceneTable
{
	/// <summary>
	/// The finish stands at x 18000, and the track is laid in platforms 3000 long.
	/// </summary>
	const float RaceLength = 18000f, PlatformLength = 3000f;

	static partial void RegisterRace()
	{
		// Set at run time: the racer that fired a power, the parent of a dodge trigger, the empty power icon.
		NoFill.UnionWith(new[] { "PlayerController", "NetworkRigidbody.m_Skeleton", "HUDManager.m_ActivePowerIcon" });
		// Each distinct map name gets a scene, all built by BuildRaceMap, so the maps here differ
		// only in name.
		foreach (string map in LevelManager.AllLevels.Select(l => l.MapName).Distinct()) AddScene(map, BuildRaceMap);
		AddPrefab("Characters/GenericPlayer", () => Racer("GenericPlayer", sPlayerTag.Player, typeof(PlayerController)));
		AddPrefab("Characters/GenericAIPlayer", () => Racer("GenericAIPlayer", sPlayerTag.Ghost, typeof(PlayerController), typeof(TinyAI)));
		// The network racers are registered under both paths, so a load from the root or from
		// Characters/ gets the same racer.
		foreach (string folder in new[] { "", "Characters/" })
		{
			AddPrefab(folder + "GenericNetworkPlayer", () => Racer("GenericNetworkPlayer", sPlayerTag.Player, typeof(PhotonView), typeof(NetworkedPlayerController), typeof(NetworkRigidbody)));
			AddPrefab(folder + "GenericAINetworkPlayer", () => Racer("GenericAINetworkPlayer", sPlayerTag.AIPlayer, typeof(PhotonView), typeof(AINetworkedPlayerController), typeof(NetworkRigidbody), typeof(TinyAI)));
		}
		// Characters with a null or empty Trail get no trail prefab; the rest each get a particle
		// object named after the trail.
		foreach (Character c in CharacterManager.AllCharacters.Where(c => !string.IsNullOrEmpty(c.Trail)))
			AddPrefab("Prefabs/" + c.Trail, () => Add(c.Trail, typeof(ParticleSystem)));
		AddPrefab("Powers/PunchBox", PunchBox);
		AddPrefab("Powers/Portal", Portal);
	}

	static GameObject Racer(string name, string tag, params Type[] scripts)
	{
		GameObject go = Add(name, typeof(CharacterController), typeof(AudioSource), typeof(SkeletonAnimationControl));
		go.tag = tag;
		// The tag string also names the layer.
		go.layer = LayerMask.NameToLayer(tag);
		var cc = go.GetComponent<CharacterController>();
		// The capsule's centre at half its 150 height puts its bottom at the object's origin,
		// where it stands on the ground.
		cc.radius = 40f; cc.height = 150f; cc.center = new Vector3(0, 75f, 0);
		foreach (Type t in scripts) go.AddComponent(t);
		// GetComponent returns the PlayerController, or a script assignable to it, added from the
		// list above.
		PlayerController pc = go.GetComponent<PlayerController>();
		pc.m_Body = Add("Body", go, typeof(SkeletonAnimation));
		pc.m_SpeechBubble = Add("SpeechBubble", go, typeof(tk2dTextMesh));
		pc.m_TimeFreezeEffect = Add("TimeFreezeEffect", go, typeof(ParticleSystem));
		pc.m_ShieldEffect = Add("ShieldEffect", go, typeof(ParticleSystem));
		pc.m_FBPic = Add("FBPic", go);
		// The speech bubble, the two effects and the picture start inactive.
		foreach (GameObject hidden in new[] { pc.m_SpeechBubble, pc.m_TimeFreezeEffect, pc.m_ShieldEffect, pc.m_FBPic }) hidden.SetActive(false);
		if (go.GetComponent<TinyAI>() != null)
		{
			// The dodge trigger reaches a few runner lengths ahead.
			GameObject dodge = Add("AIDodge", go, typeof(BoxCollider), typeof(AIDodge));
			dodge.layer = go.layer;
			var box = dodge.GetComponent<BoxCollider>();
			// The box runs from x 0 to 400 ahead of the racer and from y 0 to 150, level with the
			// capsule.
			box.isTrigger = true; box.size = new Vector3(400f, 150f, 100f); box.center = new Vector3(200f, 75f, 0);
		}
		return go;
	}

	static BoxCollider Trigger(GameObject go, Vector3 size)
	{
		// An existing BoxCollider is reused, so objects added with one get no second collider.
		var box = go.GetComponent<BoxCollider>() ?? go.AddComponent<BoxCollider>();
		// The centre is raised by half the height so the box rests on the origin: size.y 300
		// covers y 0 to 300.
		box.isTrigger = true; box.size = size; box.center = new Vector3(0, size.y / 2, 0);
		return box;
	}

	/// <summary>A punch box left on the track: the launcher (sound, collider) and the trap under it.</summary>
	static GameObject PunchBox()
	{
		GameObject box = Add("PunchBox", typeof(AudioSource), typeof(BoxCollider));
		GameObject trap = Add("Trap", box, typeof(PhotonView), typeof(TrapBase));
		// The trap's trigger is 100 wide and 120 tall and reaches 1000 deep across the track.
		Trigger(trap, new Vector3(100f, 120f, 1000f));
		var tb = trap.GetComponent<TrapBase>();
		tb.m_PunchSprite = Add("PunchSprite", trap, typeof(tk2dSpriteAnimator)).transform;
		// The punch sprite starts inactive.
		tb.m_PunchSprite.gameObject.SetActive(false);
		return box;
	}

	static GameObject Portal()
	{
		GameObject portal = Add("Portal", typeof(AudioSource), typeof(BoxCollider), typeof(PhotonView), typeof(PortalBase));
		Trigger(portal, new Vector3(100f, 150f, 1000f));
		return portal;
	}

	/// <summary>
	/// A straight run of platforms from four spawn points to the winning point, with power-ups, a speed
	/// pad, a star and a trap junction on the way, the camera, the HUD and the managers.
	/// </summary>
	static void BuildRaceMap()
	{
		GameObject camera = Add("GameCamera", typeof(Camera), typeof(CameraControl));
		// The MainCamera tag is what Camera.main looks up.
		camera.tag = "MainCamera";
		Add("GameTimer", typeof(GameTimer));
		Add("AIManager", typeof(AIManager));
		Add("NetworkNotifier", typeof(NetworkNotifier));
		Add("WeatherManager", typeof(RainyWeatherRenderer), typeof(WeatherManager));
		RaceHud();
		for (int i = 1; i <= 4; i++)
		{
			GameObject spawn = Add("SpawnPoint" + i, typeof(LevelSpawnPoint));
			// Spawns stand at x 0, -40, -80 and -120, with starting position 1 in front.
			spawn.transform.position = new Vector3(-(i - 1) * 40f, 0, 0);
			spawn.GetComponent<LevelSpawnPoint>().m_iStartingPosition = i;
		}
		// Platforms start at x -500, 2500, and so on up to 17500: seven of them, covering x -500
		// to 20500, beyond the finish.
		for (float x = -500f; x < RaceLength + 1000f; x += PlatformLength)
		{
			GameObject platform = Add("Platform", typeof(BoxCollider));
			// A box 188 tall centred at y -94 has its top at y 0, the height the spawn points
			// stand on.
			platform.transform.position = new Vector3(x, -94f, 0);
			var box = platform.GetComponent<BoxCollider>();
			box.size = new Vector3(PlatformLength, 188f, 60f); box.center = new Vector3(PlatformLength / 2, 0, 0);
			platform.AddComponent<Platform>().m_OutOfScreenCheckObject = Add("OutOfScreen", platform);
			// The out-of-screen marker sits at the platform's far end, 3000 along.
			platform.GetComponent<Platform>().m_OutOfScreenCheckObject.transform.localPosition = new Vector3(PlatformLength, 0, 0);
		}
		GameObject powers = Add("PowerUps");
		// Power-ups stand every 4000 from x 2000 to 14000.
		foreach (float x in new[] { 2000f, 6000f, 10000f, 14000f })
		{
			GameObject power = Add("PowerUp", powers, typeof(BoxCollider), typeof(PowerUps));
			power.transform.position = new Vector3(x, 0, 0);
			Trigger(power, new Vector3(100f, 300f, 1000f));
			power.GetComponent<PowerUps>().m_SFX = Add("SFX", power, typeof(ParticleSystem));
		}
		// Trigger returns the collider, whose transform is the object's, so the position can be
		// set on the result.
		Trigger(Add("SpeedBoost", typeof(SpeedBoost)), new Vector3(100f, 300f, 1000f)).transform.position = new Vector3(8000f, 0, 0);
		Trigger(Add("Star", typeof(BoxCollider), typeof(StarAnimation), typeof(Stars)), new Vector3(100f, 300f, 1000f)).transform.position = new Vector3(4000f, 100f, 0);
		// The trap junction gets no collider.
		Add("TrapJunction", typeof(TrapJunction)).transform.position = new Vector3(12000f, 0, 0);

		GameObject finish = Add("WinningPoint", typeof(BoxCollider), typeof(PhotonView), typeof(WinningPoint));
		finish.transform.position = new Vector3(RaceLength, 0, 0);
		// The finish trigger is 4000 tall, so it catches racers at any height.
		Trigger(finish, new Vector3(50f, 4000f, 1000f));
		var wp = finish.GetComponent<WinningPoint>();
		// First place stands furthest on, so the distance order of finished racers stays their finish order.
		wp.m_PodiumPositions = Enumerable.Range(1, 4).Select(i => new FinishPodiumTransform { name = "Podium" + i, m_PodiumTransform = Add("Podium" + i, finish).transform }).ToList();
		// The podiums are at local x 600, 500, 400 and 300: world x 18600 down to 18300.
		for (int i = 0; i < 4; i++) wp.m_PodiumPositions[i].m_PodiumTransform.localPosition = new Vector3(600f - i * 100f, 0, 0);
		wp.m_EffectsList = new List<GameObject> { Add("Fireworks", finish, typeof(ParticleSystem)) };
		(wp.m_ForcedPlayerShiftPoint = Add("ForcedPlayerShiftPoint", finish).transform).localPosition = new Vector3(-300f, 0, 0);
		// The catch-up point stands 1500 before the finish, at x 16500.
		Add("FinishLineCatchupPoint").transform.position = new Vector3(RaceLength - 1500f, 0, 0);
	}

	/// <summary>The race HUD: buttons JumpButton, PowerButton, PauseButton, HomeButton and ResumeButton can be tapped.</summary>
	static void RaceHud()
	{
		GameObject root = Add("HUD", typeof(UIPanel), typeof(HUDManager));
		var hud = root.GetComponent<HUDManager>();
		hud.m_fConsoleWindowDisplayTime = 2f;
		hud.m_CounterSprite = Add("CounterSprite", root, typeof(UISprite), typeof(TweenScale));
		TweenScale counter = hud.m_CounterSprite.GetComponent<TweenScale>();
		// The countdown's tween starts off and lasts 1 second once played.
		counter.enabled = false; counter.duration = 1f;
		hud.m_CounterSprite.SetActive(false);
		// The GameObject overload takes the TweenScale just added and turns it off.
		hud.m_JumpButtonScaleAnim = StillTween(Add("JumpButtonScale", root, typeof(TweenScale)));
		hud.m_PowerButtonScaleAnim = StillTween(Add("PowerButtonScale", root, typeof(TweenScale)));
		hud.m_PauseMenu = Add("PauseMenu", root);
		StillTween(Add("PauseMenuPanel", hud.m_PauseMenu, typeof(TweenPosition)).GetComponent<TweenPosition>());
		hud.m_HomeButton = Add("HomeButton", hud.m_PauseMenu);
		hud.m_ResumeButton = Add("ResumeButton", hud.m_PauseMenu);
		Add("Label", hud.m_HomeButton, typeof(UILabel));
		Add("Label", hud.m_ResumeButton, typeof(UILabel));
		hud.m_PauseMessage = Add("PauseMessage", hud.m_PauseMenu, typeof(UILabel)).GetComponent<UILabel>();
		hud.m_PauseHeader = Add("PauseHeader", hud.m_PauseMenu, typeof(UILabel)).GetComponent<UILabel>();
		hud.m_PauseCharacter = Add("PauseCharacter", hud.m_PauseMenu, typeof(SkeletonAnimation)).GetComponent<SkeletonAnimation>();
		hud.m_PauseMenu.SetActive(false);
		// Shown when needed: the alert, the multiplayer waiting text and the race end count.
		GameObject popup = Add("PopUpWindow", root), loading = Add("LoadingText", root);
		hud.m_WaitingText = Add("WaitingText", loading, typeof(UILabel)).GetComponent<UILabel>();
		hud.m_RaceEndingCounter = Add("RaceEndingCounter", root, typeof(UILabel)).GetComponent<UILabel>();
		// The assignment inside the array also stores the loading object in m_LoadingText before
		// all three are hidden.
		foreach (GameObject hidden in new[] { popup, hud.m_LoadingText = loading, hud.m_RaceEndingCounter.gameObject }) hidden.SetActive(false);
		hud.m_PopUpWindow = popup.AddComponent<AlertPopupScript>();
		hud.m_PauseButton = Add("PauseButton", root, typeof(BoxCollider));
		hud.m_JumpButtonSprite = Add("JumpButton", root, typeof(UISprite)).GetComponent<UISprite>();
		hud.m_PowerButtonContainer = Add("PowerButton", root);
		hud.m_JumpButtonSingleTapParticle = Add("JumpSingleTap", root, typeof(ParticleSystem));
		hud.m_JumpButtonDoubleTapParticle = Add("JumpDoubleTap", root, typeof(ParticleSystem));
		hud.m_PowerButtonTapParticle = Add("PowerTap", root, typeof(ParticleSystem));
		hud.m_TimeFreezeEffect = Add("TimeFreezeEffect", root, typeof(ParticleSystem));
		foreach (string icon in new[] { "m_SpeedPower", "m_DoubleSpeedPower", "m_ShurikenPower", "m_DoubleShurikenPower", "m_RocketPower", "m_DoubleRocketPower",
			"m_ShieldPower", "m_DoubleShieldPower", "m_PortalPower", "m_DoublePortalPower", "m_TimeFreezePower", "m_MegaTrapPower", "m_TrapPower" })
		{
			// Each icon object is named without the "m_" prefix: "m_SpeedPower" becomes
			// "SpeedPower".
			GameObject go = Add(icon.Substring(2), hud.m_PowerButtonContainer, typeof(UISprite), typeof(TweenScale), typeof(TweenPosition));
			StillTween(go.GetComponent<TweenScale>()); StillTween(go.GetComponent<TweenPosition>());
			go.SetActive(false);
			// The field is set by its name, so each listed name must be a public field of
			// HUDManager.
			typeof(HUDManager).GetField(icon).SetValue(hud, go);
		}
		hud.m_MissionToast = Add("MissionToast", root, typeof(MissionToastScript));
		hud.m_AchievementToast = Add("AchievementToast", root, typeof(AchievementToastScript));
		hud.m_RainParticles = Add("RainParticles", root);
		foreach (GameObject hidden in new[] { hud.m_MissionToast, hud.m_AchievementToast, hud.m_RainParticles }) hidden.SetActive(false);
		hud.m_InGameTutorialMessages = Add("InGameTutorialMessages", root, typeof(InGameTutorialMessageHandler));
		var tutorial = hud.m_InGameTutorialMessages.GetComponent<InGameTutorialMessageHandler>();
		tutorial.m_TutorialEndPopup = Add("TutorialEndPopup", hud.m_InGameTutorialMessages);
		tutorial.m_TutorialEndOkButton = Add("TutorialEndOkButton", tutorial.m_TutorialEndPopup);
		// The tutorial's end popup, with its OK button inside, starts closed.
		tutorial.m_TutorialEndPopup.SetActive(false);
		Add("Minimap", root, typeof(Minimap));
		Add("ConnectionStatus", root, typeof(NetworkConnectionStatusScript));
	}

	static TweenScale StillTween(GameObject go) { return StillTween(go.GetComponent<TweenScale>()); }
	/// <summary>
	/// The tween is turned off and returned as it is, so a call can be chained or assigned.
	/// </summary>
	static T StillTween<T>(T tween) where T : UITweener { tween.enabled = false; return tween; }
}
