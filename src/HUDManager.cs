/*
 * Runs the in-race HUD: the pre-race "2, 1, Go" countdown, the live race timer, the held power-up
 * icon, jump and power button feedback, the pause menu and the handling of network loss. Start
 * launches the single-player countdown coroutine, which calls StartCountDown; that only sets a
 * flag, and Update picks it up on the next frame, works out how late the start is and calls
 * StartGame. Each StartGame call shows one counter sprite and names itself as the tween's finish
 * callback, so the tween drives the next step until m_iCount reaches 0, which broadcasts StartRace
 * and StartTimer and turns on the per-frame timer refresh. The disconnect paths lead to
 * ShowDisconnectedPopup, whose callback goes through OnExitRaceConfirm back to the main menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class HUDManager : Photon.MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened HUD overwrites any earlier one.
	/// </summary>
	public static HUDManager Instance;
	
	/// <summary>
	/// Mirrors the jump button sprite; ShowSwimButton keeps it in step with the sprite name.
	/// </summary>
	public bool m_IsShowingSwimButton;
	public bool m_IsShowingSwimTutorial;
	
	public UILabel m_TimerUi;
	public UILabel m_PlayerRank;
	public UILabel m_PlayerRankSuperScript;
	
	public AlertPopupScript m_PopUpWindow;
	
	private Camera m_GUICamera;

	[HideInInspector]
	public int m_iDistanceTravelled;
	[HideInInspector]
	public int m_iTimeTaken;

	public GameObject m_Player;
	public GameObject m_CounterSprite;
	public UILabel m_WaitingText;
	public UILabel m_PauseMessage;
	public UILabel m_PauseHeader;
	public GameObject m_PauseMenu;
	public GameObject m_PauseButton;
	public GameObject m_HomeButton;
	public GameObject m_ResumeButton;
	public UISprite m_JumpButtonSprite;
	public GameObject m_JumpButtonArrow;
	public GameObject m_SwimTapMessage;
	public SkeletonAnimation m_PauseCharacter;
	public TweenScale m_JumpButtonScaleAnim;
	/// <summary>
	/// Keeps a tap during a running pulse from restarting it. The onFinished handler added in Start
	/// clears it when the reverse leg ends.
	/// </summary>
	bool m_JumpButtonScalePlaying;
	public GameObject m_JumpButtonSingleTapParticle;
	public GameObject m_JumpButtonDoubleTapParticle;
	public GameObject m_TimeFreezeEffect;
	
	public GameObject m_PowerButtonTapParticle;
	public GameObject m_PowerButtonContainer;
	public TweenScale m_PowerButtonScaleAnim;
	public GameObject m_SpeedPower;
	public GameObject m_DoubleSpeedPower;
	public GameObject m_ShurikenPower;
	public GameObject m_DoubleShurikenPower;
	public GameObject m_RocketPower;
	public GameObject m_DoubleRocketPower;
	public GameObject m_ShieldPower;
	public GameObject m_DoubleShieldPower;
	public GameObject m_PortalPower;
	public GameObject m_DoublePortalPower;
	public GameObject m_TimeFreezePower;
	public GameObject m_MegaTrapPower;
	public GameObject m_TrapPower;
	/// <summary>
	/// Icon shown for the held power, or null when none is held; PowerChanged and
	/// PowerAnimationDone both work on it.
	/// </summary>
	public GameObject m_ActivePowerIcon;

	public GameObject m_LoadingText;
	public UILabel m_ConsoleWindow;

	float m_fStartTime;
	int m_iRestSeconds;
	int m_iRoundedRestSeconds;
	int m_iDisplaySeconds;
	int m_iDisplayMinutes;
	bool m_bStartCountDown;
	int countDownSeconds;
	
	public float m_fPreviousTimeScale;

	//Wait time before consuming triggers and actually starting the race
	public float m_fStartGameInterval;
	/// <summary>
	/// One-frame handoff: StartCountDown sets it, and Update clears it and then runs the first
	/// StartGame step.
	/// </summary>
	bool m_bCountDownStarted;
	//time at which the counting starts
	float m_GameStartTime;
	//offset at which the game started since the start Camera control said so
	float m_GameStartTimeOffset;
	//Counter sprite sprite number
	int m_iCount;
	private string m_sCurrentTimeString = "00:00";
	
	public GameObject m_GameUI;	
	//channel to play count in sfx
	public AudioClip m_CountDownBeep;
	public AudioClip m_GunShot;
	
	public float m_fConsoleWindowDisplayTime;
	/// <summary>
	/// Time of the last console message; Update blanks the console once m_fConsoleWindowDisplayTime
	/// seconds have passed since then.
	/// </summary>
	private float m_fConsoleSaveTime;
	/// <summary>
	/// Cycles 0 to 3 and picks how many dots follow the waiting text.
	/// </summary>
	private int m_iLoadingCount;
	/// <summary>
	/// True from "Go" until StopGameTimer; while it is set, Update rewrites the timer label every
	/// frame.
	/// </summary>
	bool m_bUpdateTimer;
	/// <summary>
	/// On the tutorial map the wait before the countdown drops from 2 seconds to 0.5.
	/// </summary>
	bool m_bDontWaitOnStart;
	PowerUpType m_CurrentPowerType;
	
	public GameObject m_InGameTutorialMessages;
	public GameObject m_JumpTutorial;
	public GameObject m_PowerTutorial;

	public UILabel m_RaceEndingCounter;
	/// <summary>
	/// Set by ShowDisconnectedPopup so that the back button then exits the race.
	/// </summary>
	public bool DisconnectPopupShown;

    public GameObject m_MissionToast;
    public GameObject m_AchievementToast;

	public GameObject m_RainParticles;
	
	/// <summary>
	/// Registers the message listeners and caches the HUD-layer camera here, before any Start runs.
	/// </summary>
	void Awake()
	{
		Instance = this;
		Messenger.AddListener<GameObject>("PlayerSpawnComplete", PlayerSpawnComplete);
		Messenger.AddListener<string>("UpdateConsoleWindow", UpdateConsoleWindow);
		m_GUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("HUD"));
	}
	
	/// <summary>
	/// Wires the buttons and the back-button callback, then branches on mode. In single player it
	/// starts the countdown coroutine; in multiplayer nothing here starts the countdown, and the
	/// race is abandoned at once if the connection is gone or NetManager says the game can't start.
	/// </summary>
	void Start()
	{
		Debug.Log("Level load time: " + (Time.time - GameManager.m_LevelLoadStartTime));
		m_fConsoleSaveTime = Time.time;
		
		UIEventListener.Get (m_HomeButton).onClick += HomeButtonClicked;
		UIEventListener.Get (m_ResumeButton).onClick += ResumeButtonClicked;
		UIEventListener.Get (m_PauseButton).onClick += PauseButtonClicked;
		
		GameManager.SetBackButtonPressedCallback(BackButtonPressed);
		
		if (GameManager.Instance.m_IsPlayingTutorialMap) {
			m_bDontWaitOnStart = true;
		}

		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer) {
			StartCoroutine ("StartGameCounter");
			
			if (GameManager.Instance.m_IsPlayingTutorialMap) {
				m_InGameTutorialMessages.SetActive (true);
			} else {
				m_InGameTutorialMessages.SetActive (false);
			}

			TweenScale m_CounterTW = m_CounterSprite.GetComponent<TweenScale> ();
			// The counter tween follows Time.timeScale in single player, so pausing (timeScale 0)
			// also freezes the countdown.
			m_CounterTW.ignoreTimeScale = false;

			// Before the tutorial is complete, the pause button is hidden on every level except
			// number 9.
			if (!Tutorial.IsComplete && GameManager.Instance.m_CurrentGamePlayLevelNumber != 9) {
				//tutorial mode hide the button
				m_PauseButton.SetActive (false);
			}
		} else {
			m_InGameTutorialMessages.SetActive (false);

			//check for connection status
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) {
				StopLoading ();
				CancelInvoke ("StartGame");
				ShowDisconnectedPopup (Messeges.DISCONECTEDFROMSERVER, Messeges.DISCONNECTED);
			} else {
				if (null == NetManager.instance || !NetManager.instance.CanStartTheGame) {

					StopLoading ();
					CancelInvoke ("StartGame");
					JuneNetworkingManager.LeaveRoom (null);
					ShowDisconnectedPopup (Messeges.ALL_OTHER_PLAYERS_DISCONNECTED, "Game Ended");
				}
			}
		}

		//delay music play a bit coz hud takes time to show the game start sprite
		Invoke ("StartBgMusic", 0.5f);
		// Cleared so that PauseButtonClicked loads the character skeleton on the first pause.
		m_PauseCharacter.skeletonDataAsset = null;

		// Gives the jump button a single pulse: the forward scale finishes, the reverse plays, and
		// only when the reverse finishes can a new pulse start.
		m_JumpButtonScaleAnim.AddOnFinished(delegate() {
			if (m_JumpButtonScaleAnim.direction == AnimationOrTween.Direction.Forward) {
				m_JumpButtonScaleAnim.PlayReverse ();
			} else {
				m_JumpButtonScalePlaying = false;
			}
			
		});

		// The power button only bounces back; it has no flag, so PlayPowerTapAnim can restart it
		// at any time.
		m_PowerButtonScaleAnim.AddOnFinished(delegate() {
			
			if (m_PowerButtonScaleAnim.direction == AnimationOrTween.Direction.Forward) {
				m_PowerButtonScaleAnim.PlayReverse ();
			}
		});

		GameManager.Instance.ChangeOnlineStatus (Application.loadedLevelName);

		// The UI rain particles are used only on low-end devices when the weather is rainy.
		if (Settings.IsLowEndDevice && WeatherManager.Instance.m_WeatherType == WeatherType.Rainy) {
			ShowUIWeatherParticle();
		}
	}

	/// <summary>
	/// If the disconnect popup is up, this exits the race first. Race types "q" and "f" toggle the
	/// pause menu by whether it is visible; other races toggle by GameState, and any other state
	/// does nothing.
	/// </summary>
	void BackButtonPressed()
	{
		if (DisconnectPopupShown) {
			DisconnectedPopupCallback(true);
		}
		if(GameManager.Instance.m_RaceType == "q" || GameManager.Instance.m_RaceType == "f")
		{
			if(m_PauseMenu.activeInHierarchy){
				ResumeButtonClicked(null);
			}else{
				PauseButtonClicked(null);
			}
		}
		else if(GameManager.Instance.m_GameState == GameState.GamePlay){
			PauseButtonClicked(null);
		}
		else if(GameManager.Instance.m_GameState == GameState.Pause){
			ResumeButtonClicked(null);
		}
	}
	
	void ShowPowerIntro()
	{
	}
	
	void PowerIntroCloseButtonOnTap(GameObject go)
	{
	}
	
	void ShowGamePlayIntro()
	{
	}
	
	void GamePlayIntroCloseButtonOnTap(GameObject go)
	{
	}
	
	void DisableTutorial()
	{
		CancelInvoke("DisableTutorial");
		m_JumpTutorial.SetActive(false);
		m_PowerTutorial.SetActive(false);
	}
	
	/// <summary>
	/// Waits 2 seconds, or 0.5 with m_bDontWaitOnStart, then passes Time.time as the start time.
	/// The offset Update computes is then about one frame.
	/// </summary>
	IEnumerator StartGameCounter()
	{
		if(!m_bDontWaitOnStart)
		{
			yield return new WaitForSeconds(2.0f);
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}

		StartCountDown (Time.time);
	}

	/// <summary>
	/// Resetting m_iCount to 2 here means the countdown always takes three StartGame calls: "2",
	/// "1", "Go".
	/// </summary>
	void OnEnable()
	{
		m_iCount = 2;

		m_fStartTime = Time.time;

		Messenger.AddListener<float>("Loading", Loading);
	}

	void PlayerSpawnComplete(GameObject arg1)
	{
		m_Player = arg1;
	}

	/// <summary>
	/// In single player each type maps to its plain icon. In multiplayer the NetManager card flag
	/// for that power picks the double (or mega trap) icon. TimeFreeze has no variant, and any type
	/// not listed returns null.
	/// </summary>
	GameObject GetPowerIcon(PowerUpType power)
	{
		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer) {
			switch (power) {
			case PowerUpType.Shuriken:
				return m_ShurikenPower;
			case PowerUpType.SuperRun:
				return m_SpeedPower;
			case PowerUpType.HomingRocket:
				return m_RocketPower;
			case PowerUpType.PortalGun:
				return m_PortalPower;
			case PowerUpType.Shield:
				return m_ShieldPower;
			case PowerUpType.TimeFreeze:
				return m_TimeFreezePower;
			case PowerUpType.Trap:
				return m_TrapPower;
			}
		} else {
			switch(power) {
			case PowerUpType.Shuriken:
				return NetManager.instance.SpecialShuriken? m_DoubleShurikenPower: m_ShurikenPower;
			case PowerUpType.SuperRun:
				return NetManager.instance.SpecialSuperRun? m_DoubleSpeedPower: m_SpeedPower;
			case PowerUpType.HomingRocket:
				return NetManager.instance.SpecialRocket? m_DoubleRocketPower: m_RocketPower;
			case PowerUpType.PortalGun:
				return NetManager.instance.SpecialPortal? m_DoublePortalPower: m_PortalPower;
			case PowerUpType.Shield:
				return NetManager.instance.SpecialShield? m_DoubleShieldPower: m_ShieldPower;
			case PowerUpType.TimeFreeze:
				return m_TimeFreezePower;
			case PowerUpType.Trap:
				return NetManager.instance.SpecialPunchBox? m_MegaTrapPower: m_TrapPower;
			}
		}

		return null;
	}

	/// <summary>
	/// With an icon, it shows it and plays a 1.5 to 0.6 shrink over 0.5 s plus a position tween.
	/// With no icon, it hides the current icon and every other visible one, and restores each tween
	/// to the same entry settings so the next show starts from scratch.
	/// </summary>
	public void PowerChanged(PowerUpType type)
	{
		m_CurrentPowerType = type;

		GameObject newPowerIcon = GetPowerIcon (type);

		//player changed to new power
		if (newPowerIcon != null) {
			newPowerIcon.SetActive (true);
			newPowerIcon.GetComponent<UISprite> ().MakePixelPerfect ();
			
			TweenScale ts = newPowerIcon.GetComponent<TweenScale> () ;
			ts.style = UITweener.Style.Once;
			Vector3 tsFrom = ts.from;
			tsFrom.x = tsFrom.y = 1.5f;
			ts.from = tsFrom;
			Vector3 tsTo = ts.to;
			tsTo.x = tsTo.y = 0.6f;
			ts.to = tsTo;
			ts.duration = 0.5f;
			ts.Play ();
			newPowerIcon.GetComponent<TweenPosition> ().Play (true);
			m_ActivePowerIcon = newPowerIcon;
		} else {
			//player dint get any power
			if(m_ActivePowerIcon != null)
			{
				m_ActivePowerIcon.SetActive(false);
				m_ActivePowerIcon.GetComponent<TweenPosition> ().ResetToBeginning ();
				m_ActivePowerIcon.GetComponent<UISprite> ().MakePixelPerfect ();
				
				TweenScale ts = m_ActivePowerIcon.GetComponent<TweenScale> ();
				ts.style = UITweener.Style.Once;
				Vector3 tsFrom = ts.from;
				tsFrom.x = tsFrom.y = 1.5f;
				ts.from = tsFrom;
				Vector3 tsTo = ts.to;
				tsTo.x = tsTo.y = 0.6f;
				ts.to = tsTo;
				ts.duration = 0.5f;

				m_ActivePowerIcon = null;
			}

			// Sweeps the enum values 1 to 7 so that an icon still visible but not held in
			// m_ActivePowerIcon is also hidden and reset.
			for(int i = 1; i <= 7; ++i){
				GameObject tempPowerIconOld = GetPowerIcon((PowerUpType) i);
				if(null == tempPowerIconOld || !tempPowerIconOld.activeInHierarchy){
					continue;
				}

				tempPowerIconOld.GetComponent<TweenPosition> ().ResetToBeginning ();
				tempPowerIconOld.GetComponent<UISprite> ().MakePixelPerfect ();
				
				TweenScale ts2 = tempPowerIconOld.GetComponent<TweenScale> ();
				ts2.style = UITweener.Style.Once;
				{
					Vector3 tsFrom = ts2.from;
					tsFrom.x = tsFrom.y = 1.5f;
					ts2.from = tsFrom;
				}
				{
					Vector3 tsTo = ts2.to;
					tsTo.x = tsTo.y = 0.6f;
					ts2.to = tsTo;
				}
				ts2.duration = 0.5f;

				tempPowerIconOld.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Switches the shown icon from its entry shrink to an idle ping-pong pulse between 0.6 and
	/// 0.65 scale, every 0.2 s.
	/// </summary>
	void PowerAnimationDone()
	{
		if (m_ActivePowerIcon != null) {
			m_ActivePowerIcon.GetComponent<UISprite> ().MakePixelPerfect ();
			TweenScale ts = m_ActivePowerIcon.GetComponent<TweenScale> () ;
			ts.style = UITweener.Style.PingPong;
			Vector3 tsFrom = ts.from;
			tsFrom.x = tsFrom.y = 0.6f;
			ts.from = tsFrom;
			Vector3 tsTo = ts.to;
			tsTo.x = tsTo.y = 0.65f;
			ts.to = tsTo;
			ts.duration = 0.2f;
			ts.Play ();
		}
	}
	
	void Update()
	{
		// ensure that the game has actually started
		//it was set in previous frame
		if(m_bCountDownStarted)
		{
			// Cleared first so that one StartCountDown call leads to exactly one StartGame call
			// here.
			m_bCountDownStarted = false;
			if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
			{
				// Multiplayer lateness uses network time. For example, a start at 100.0 seen at
				// 103.5 gives 3.5; 10 seconds or more abandons the race.
				m_GameStartTimeOffset = (float)(PhotonNetwork.time - m_GameStartTime);
				if(m_GameStartTimeOffset >= 10.0f)
				{
					Debug.Log("Disconnecting because of timeout in race start" + m_GameStartTimeOffset);
					JuneNetworkingManager.LeaveRoom(null);
					ShowDisconnectedPopup(Messeges.DISCONECTEDFROMSERVER, "Disconnected");
					return;
				}
				// The minimap is filled only in multiplayer.
				Minimap.instance.PopulateMinimap(gameObject);
			}
			else
			{
				//phone time is not reliable for multiplayer
				m_GameStartTimeOffset = Time.time - m_GameStartTime;
			}
			
			StartGame();
		}
		
		// Blanks the console with a space once its message is older than the display time.
		if(Time.time - m_fConsoleSaveTime > m_fConsoleWindowDisplayTime)
		{
			m_ConsoleWindow.text = " ";
		}
		
		if(m_bUpdateTimer)
			m_TimerUi.text = GameTimer.instance.GetCurrentTimeString ();
	}
	
	/// <summary>
	/// One countdown step, chained through the tween's finish callback. m_iCount 2 and 1 show that
	/// digit, beep and re-arm the callback; 0 shows "Go", fires the gunshot, starts the race and
	/// the timer, and ends the chain.
	/// </summary>
	public void StartGame()
	{
		if (GameManager.Instance.m_GameMode == GameMode.Multiplayer) {
			// Ensure that countdown cannot start if all other players leave just before we start race.
			if (null == NetManager.instance || !NetManager.instance.CanStartTheGame) {
				StopLoading ();
				CancelInvoke ("StartGame");
				JuneNetworkingManager.LeaveRoom (null);
				ShowDisconnectedPopup (Messeges.ALL_OTHER_PLAYERS_DISCONNECTED, "Game Ended");
				return;
			}
		}
		m_CounterSprite.SetActive(true);
		
		UISprite s = m_CounterSprite.GetComponent<UISprite>();
		TweenScale ts = m_CounterSprite.GetComponent<TweenScale>();
		// callWhenFinished names a method, so the receiver must be this object for "StartGame" to
		// resolve here.
		ts.eventReceiver = gameObject;
		ts.ResetToBeginning();
		
		// A late multiplayer start shortens each step so the countdown catches up.
		if(GameManager.Instance.m_GameMode == GameMode.Multiplayer && m_GameStartTimeOffset > 0.2)
		{
			// For example, an offset of 1.5 s gives (3 - 1.5) / 3 = 0.5 s per step, and an offset
			// of 3 s or more gives the floor of 0.2 s.
			ts.duration = ((m_GameStartTimeOffset >= 3.0f) ? 0.2f : (3.0f - m_GameStartTimeOffset)/3.0f);
		}
		
		switch(m_iCount)
		{
		case 2:
			s.spriteName = m_iCount.ToString();
			ts.callWhenFinished = "StartGame";
			CameraControl.instance.PlaySoundEffect (m_CountDownBeep);
			break;
		case 1:
			s.spriteName = m_iCount.ToString();
			ts.callWhenFinished = "StartGame";
			CameraControl.instance.PlaySoundEffect (m_CountDownBeep);
			break;
		case 0:
			s.spriteName = "Go";
			// An empty callback stops the chain after "Go".
			ts.callWhenFinished = string.Empty;
			
			CameraControl.instance.PlaySoundEffect (m_GunShot);
			
			//start race
			CameraControl.instance.m_RaceStarted = true;
			//ui timer starts after 3, 2, 1
			Messenger.Broadcast<GameObject>("StartRace", gameObject);
			Messenger.Broadcast<GameObject>("StartTimer", gameObject);
			m_bUpdateTimer = true;
			CancelInvoke("StartGame");


			// Cards are consumed and the race charged only once the tutorial is complete.
			if(Tutorial.IsComplete)
			{
				ConsumeUsedCardsAndChargeForRace();
			}
			
			break;
		// After "Go", m_iCount is negative; a further call only replays the tween on the current
		// sprite.
		default:
			break;
		}
		
		s.MakePixelPerfect();
		
		// Starts the tween from the sprite's scale after MakePixelPerfect, so each digit grows
		// from its own native size.
		ts.from = new Vector3(s.transform.localScale.x, s.transform.localScale.y, s.transform.localScale.z);
		ts.Play(true);
		
		m_iCount--;
		
	}
	
	void StartBgMusic()
	{
		CameraControl.instance.StartBgMusic();
	}
	
	void UpdateCount()
	{
		m_CounterSprite.SetActive(false);
	}
	
	/// <summary>
	/// Single player clears the lobby, restores the time scale and returns to the main menu,
	/// logging a tutorial or race event. Multiplayer goes through the full network exit.
	/// </summary>
	void HomeButtonClicked(GameObject go)
	{
		PauseAllSounds (false);

		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer) {
			GameManager.Instance.m_LobbyPlayers.Clear ();
			Time.timeScale = GameManager.m_fDefaultTimeScale;
			GameManager.Instance.ChangeGameState (GameState.Menu);
			if (GameManager.Instance.m_IsPlayingTutorialMap && !Tutorial.IsComplete) {
				PlayerInteractionEvents.IncrementTutorialQuitCount();
				GameEvents.LogEvent("Tutorial-Pause-Retry", new Dictionary<string, string> {
					{"Times", PlayerInteractionEvents.TutorialQuitCount.ToString()}
				});
				June.SceneManager.PopSceneTo("MainMenu", true);
			} else {
				GameEvents.LogEvent("InRacePauseHome", new Dictionary<string, string> {
					{"Pos", GameManager.Instance.m_IngameHumanPlayer != null ? GameManager.Instance.m_IngameHumanPlayer.m_iPlayerCurrentRank.ToString() : "0"}
				});
				June.SceneManager.PopSceneTo("MainMenu", true);
			}
		} else {
			OnExitRaceConfirm ();
		}
	}
	
	void ResumeButtonClicked(GameObject go)
	{
		PauseAllSounds(false);

		// Only single player actually froze time. Multiplayer only blocked input, so resuming just
		// re-enables it.
		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer) {
			Time.timeScale = GameManager.m_fDefaultTimeScale;
			GameManager.Instance.ResumeGame ();
		} else {
			if (GameManager.Instance.m_IngameHumanPlayer != null) {
				GameManager.Instance.m_IngameHumanPlayer.m_DisableUserInputs = false;
			}
		}
		
		m_PauseMenu.SetActive(false);

		if (GameManager.Instance.m_CurrentGamePlayLevelNumber == 9) {
			PlayerInteractionEvents.IncrementTutorialResumedCount();
			GameEvents.LogEvent("Tutorial-Pause-Resume", new Dictionary<string, string>{
				{"Times", PlayerInteractionEvents.TutorialResumedCount.ToString()}
			});
		} else {
			GameEvents.LogEvent("InRacePauseResume", new Dictionary<string, string>{
				{"Pos", GameManager.Instance.m_IngameHumanPlayer != null ? GameManager.Instance.m_IngameHumanPlayer.m_iPlayerCurrentRank.ToString() : "0"}
			});
		}
	}
	
	/// <summary>
	/// Replaces the stats with an empty dictionary before the same level is reloaded.
	/// </summary>
	void RestartRace()
	{
		Time.timeScale = GameManager.m_fDefaultTimeScale;
		
		GameManager.Instance.m_GameStats = null;
		GameManager.Instance.m_GameStats = new Dictionary<string, GameStats>();
		
		GameManager.Instance.ChangeGameState(GameState.GamePlay);
		GameManager.Instance.ChangeLevel(GameManager.Instance.m_CurrentGamePlayLevelNumber);
	}

	/// <summary>
	/// When both sound effects and music are off, the listener's pause state is left as it is.
	/// </summary>
	void PauseAllSounds(bool pause)
	{
		if(!Settings.IsSoundFxOn && !Settings.IsBackgroundMusicOn)
		{
			//both sfx and music are off just return;
			return;
		}

		if (pause) {
			AudioListener.pause =  true;
		} else {
			AudioListener.pause =  false;
		}
	}
	
	/// <summary>
	/// Opens the pause menu. Single player freezes time only if it is in GamePlay, so a second call
	/// while paused does not pause again. Multiplayer keeps running and only disables player input.
	/// </summary>
	public void PauseButtonClicked(GameObject go)
	{
		m_PauseMenu.SetActive(true);

		PauseAllSounds (true);

		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer) {

			if (Tutorial.IsComplete) {
				m_PauseMessage.text = ScriptLocalization.Get("Are you sure you want to leave the match?");
			} else {
				m_PauseMessage.text = ScriptLocalization.Get("Are you sure you want to quit the training?");
				m_PauseHeader.text = ScriptLocalization.Get("Paused");

				m_HomeButton.SetActive (true);
				m_HomeButton.GetComponentInChildren<UILabel> ().text = ScriptLocalization.Get("Restart");
			}


			if (GameManager.Instance.m_GameState == GameState.GamePlay) {
				Time.timeScale = 0.0f;
				GameManager.Instance.PauseGame ();
			}

		} else {
			if (GameManager.Instance.m_IngameHumanPlayer != null) {
				GameManager.Instance.m_IngameHumanPlayer.m_DisableUserInputs = true;
			}
		}

		TweenPosition tp = m_PauseMenu.GetComponentInChildren<TweenPosition> ();
		//do this for multiple plays
		tp.ResetToBeginning ();
		tp.Play (true);

		// Tutorial levels other than 9 get the single "OK" button layout.
		if (!Tutorial.IsComplete && GameManager.Instance.m_CurrentGamePlayLevelNumber != 9) {
			ShowSingleButton ();		
		}
		
		// The pause character is built only once, with the saved colour code or the character's
		// default when no colour is set.
		if (null == m_PauseCharacter.skeletonDataAsset) {
			m_PauseCharacter.skeletonDataAsset = AssetManager.Instance.GetSkeletonDataForFrontCharacter (PlayerProfile.CurrentCharacterAtlas);
			
			m_PauseCharacter.Reset ();
			
			if (!string.IsNullOrEmpty (PlayerProfile.CurrentCharacterColor)) {
				PlayerProfile.CurrentCharacter.SetCharacterColor (m_PauseCharacter.skeleton, Util.GetColorByCode (PlayerProfile.CurrentCharacterColor));
			} else {
				PlayerProfile.CurrentCharacter.SetCharacterColor (m_PauseCharacter.skeleton, Util.GetColorByCode (PlayerProfile.CurrentCharacter.DefaultCharacterColorValue));
			}
			
			m_PauseCharacter.state.SetAnimation (0, "Front", true);
			// to bring the character to the front while rendering, example tap to start button
			m_PauseCharacter.GetComponent<Renderer> ().sortingOrder = 10;
		}

		if (GameManager.Instance.m_CurrentGamePlayLevelNumber == 9) {
			PlayerInteractionEvents.IncrementTutorialPausedCount();
			GameEvents.LogEvent("Tutorial-Paused", new Dictionary<string, string> {
				{"Times", PlayerInteractionEvents.TutorialPausedCount.ToString()}
			});
		} else {
			GameEvents.LogEvent("InRacePause", new Dictionary<string, string> {
				{"Pos", GameManager.Instance.m_IngameHumanPlayer != null ? GameManager.Instance.m_IngameHumanPlayer.m_iPlayerCurrentRank.ToString() : "0"}
			});
		}
	}

	/// <summary>
	/// Leaves only the resume button, relabelled "OK" and centred by setting its x to 0.
	/// </summary>
	void ShowSingleButton(){
		m_HomeButton.SetActive(false);
		m_PauseHeader.text = ScriptLocalization.Get("Paused");
		m_PauseMessage.text = ScriptLocalization.Get("The Tutorial will resume now.");
		m_ResumeButton.GetComponentInChildren<UILabel>().text = ScriptLocalization.Get("OK");
		
		Vector3 tempPos = m_ResumeButton.transform.localPosition;
		m_ResumeButton.transform.localPosition = new Vector3(0, tempPos.y, tempPos.z);
	}
	
	/// <summary>
	/// Unity passes true here when the app gains focus, so in single player the pause menu opens on
	/// regaining focus.
	/// </summary>
	void OnApplicationFocus(bool pause)
	{
		if(pause && GameManager.Instance.m_GameMode == GameMode.Singleplayer){
			PauseButtonClicked (this.gameObject);
		}
	}
	
	/// <summary>
	/// Single player opens the pause menu when the app is suspended; multiplayer is left running.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(pause && GameManager.Instance.m_GameMode == GameMode.Singleplayer){
			PauseButtonClicked (this.gameObject);
		}
	}
	
	/// <summary>
	/// In multiplayer it collects one card id for each NetManager special flag, in a fixed order
	/// (portal, trap, rocket, shield, shuriken, super run, doubler, tripler, fourplay). It stores
	/// them comma-joined in the human player's stats and reports the race start to the server. A
	/// practice "p" race after the tutorial only logs the race start, with position 1.
	/// </summary>
	void ConsumeUsedCardsAndChargeForRace()
	{
		if (GameManager.Instance.m_GameMode == GameMode.Multiplayer && null != NetManager.instance) {
			List<string> usedCards = new List<string>();
			string usedSlotsString = string.Empty;
			
			if (NetManager.instance.SpecialPortal) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.PortalGun).Id);
			}
			
			if (NetManager.instance.SpecialPunchBox) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Trap).Id);
			}
			
			if (NetManager.instance.SpecialRocket) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.HomingRocket).Id);
			}
			
			if (NetManager.instance.SpecialShield) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Shield).Id);
			}
			
			if (NetManager.instance.SpecialShuriken) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Shuriken).Id);
			}
			
			if (NetManager.instance.SpecialSuperRun) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.SuperRun).Id);
			}

			if (NetManager.instance.Doubler) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Doubler).Id);
			}
			
			if (NetManager.instance.Tripler) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Tripler).Id);
			}
			
			if (NetManager.instance.Fourplay) {
				usedCards.Add(CardManager.GetCardByPowerType(PowerUpType.Fourplay).Id);
			}
			
			GameManager.Instance.m_HumanStats.cards_used_in_race = string.Join(",", usedCards.ToArray());
			
			GameManager.Instance.m_LastPlayerRoomName = NetManager.instance.CurrentRoomName;

			Util.Log("[HudManager] Calling RaceStart with room name: " + NetManager.instance.CurrentRoomName);
			NinjumpAPI.RaceStart(GameManager.Instance.m_CurrentGamePlayLevelNumber.ToString(), GameManager.Instance.m_RaceType, NetManager.instance.CurrentRoomName, usedCards.ToArray(), string.Empty, this.VerifyCallback<bool>(RaceStartAPICallBack));
			// Marked as called right after the request is sent, before the callback arrives.
			GameManager.Instance.m_RaceStartAPICalled = true;

			GameEvents.LogRaceInitEvent(GameManager.Instance.m_RaceType, GameManager.Instance.m_HumanStats.starting_pos);
		} else if (GameManager.Instance.m_RaceType == "p" && Tutorial.IsComplete) {
            GameEvents.LogRaceInitEvent(GameManager.Instance.m_RaceType, 1);
		}
	}

	/// <summary>
	/// A false status means the server rejected the race start, so the player leaves the room and
	/// sees the disconnect popup.
	/// </summary>
	void RaceStartAPICallBack(bool status)
	{
		Util.Log("[HudManager] RaceStartAPI call back: " + status);
		if (!status) {
			JuneNetworkingManager.LeaveRoom(null);
			ShowDisconnectedPopup(Messeges.DISCONECTEDFROMSERVER, Messeges.DISCONNECTED);
		}
	}
	
	public void PlayPowerTapAnim()
	{
		m_PowerButtonTapParticle.GetComponent<ParticleSystem>().Play();
		m_PowerButtonScaleAnim.PlayForward();
	}
	
	/// <summary>
	/// A jumpCount of 0 plays the single-tap particle; 1 or more plays the double-tap one.
	/// </summary>
	public void JumpButtonClicked(int jumpCount)
	{
		if (!m_JumpButtonScalePlaying) {
			m_JumpButtonScalePlaying = true;
			m_JumpButtonScaleAnim.PlayForward ();
		}

		if (jumpCount < 1) {
			m_JumpButtonSingleTapParticle.GetComponent<ParticleSystem> ().Play ();
		} else {
			m_JumpButtonDoubleTapParticle.GetComponent<ParticleSystem> ().Play ();
		}
	}
	
	/// <summary>
	/// Re-enables the pause button's collider, destroys the counter sprite and sets
	/// m_bStartCountDown.
	/// </summary>
	void DestroyTapToStart(GameObject go)
	{	
		if(m_PauseButton != null)
		{
			//enable pause button
			m_PauseButton.GetComponent<Collider>().enabled = true;
		}
		
		Destroy(m_CounterSprite);
		
		m_bStartCountDown = true;
	}
	
	public void StartTimer()
	{
		m_bStartCountDown = true;
	}
	
	/// <summary>
	/// The guard makes repeat calls harmless. The first call snapshots the player's time and
	/// freezes the label on it instead of the live clock.
	/// </summary>
	public void StopGameTimer()
	{
		if(!m_bUpdateTimer)
		{
			return;
		}
		m_bUpdateTimer = false;
		GameTimer.instance.TakePlayeTimeSnapShot ();
		m_TimerUi.text = GameTimer.instance.GetPlayerTimeString ();
	}
	
	public void DisablePauseButton()
	{
		//disable pause button
		m_PauseButton.GetComponent<Collider>().enabled = false;
	}
	
	/// <summary>
	/// Only ranks 1 to 4 set a suffix; for any other rank the suffix label keeps whatever it showed
	/// before.
	/// </summary>
	public void UpdatePlayerRank(int playerRank)
	{
		string superScript = string.Empty;
		
		switch(playerRank)
		{
		case 1:
			m_PlayerRankSuperScript.text = ScriptLocalization.Get("st");
			break;
		case 2:
			m_PlayerRankSuperScript.text = ScriptLocalization.Get("nd");
			break;
		case 3:
			m_PlayerRankSuperScript.text = ScriptLocalization.Get("rd");
			break;
		case 4:
			m_PlayerRankSuperScript.text = ScriptLocalization.Get("th");
			break;
		}
		
		m_PlayerRank.text = playerRank.ToString();
	}
	
	/// <summary>
	/// The progress value is not used; the first message only makes the loading text visible.
	/// </summary>
	void Loading(float progress)
	{
		if(m_LoadingText == null)
		{
			return;
		}
		if(!m_LoadingText.gameObject.activeInHierarchy)
		{
			m_LoadingText.gameObject.SetActive(true);
		}
	}

	public void ActivatePodiumUI()
	{
		//podium
		m_GameUI.SetActive (false);
	}

	public void ShowSwimButton(bool show)
	{
		if (show) {
			m_JumpButtonSprite.spriteName = "SwimButton";
			m_IsShowingSwimButton =  true;
		} else {
			m_JumpButtonSprite.spriteName = "Jump";
			m_IsShowingSwimButton = false;
		}
	}

	/// <summary>
	/// The shown count stops at 20. For example, 19 becomes 20, and later shows leave it at 20.
	/// </summary>
	public void ShowSwimTutorial(bool show)
	{
		//# limit to 20 times
		if (show) {
			m_JumpButtonArrow.SetActive (true);

			m_SwimTapMessage.SetActive (true);
			m_IsShowingSwimTutorial = true;

			//increment count only when tutorial is shown
			if(PlayerProfile.SwimTutorialShownCount < 20)
				PlayerProfile.SwimTutorialShownCount++;
		} else {
			m_JumpButtonArrow.SetActive(false);

			m_SwimTapMessage.SetActive (false);
			m_IsShowingSwimTutorial = false;
		}
	}

	public void UpdateConsoleWindow(string messege)
	{
		m_ConsoleWindow.text = messege;
		m_fConsoleSaveTime = Time.time;
	}

	/// <summary>
	/// Stores the start time in the clock Update compares against: PhotonNetwork.time in
	/// multiplayer, Time.time in single player. The work happens on the next frame.
	/// </summary>
	public void StartCountDown(double gameStartTime)
	{
		m_GameStartTime =  (float)gameStartTime;
		m_bCountDownStarted = true;
	}

	/// <summary>
	/// Unfreezes time, destroys the NetManager object, drops a pending game invite, clears the
	/// parallax camera reference, marks the race finished and leaves the room.
	/// </summary>
	public void DisconnectFromRace()
	{
		if (Time.timeScale == 0) {
			Time.timeScale = 1;
		}

		GameObject netManagerObject = GameObject.Find("NetManager");
		if (null != netManagerObject) {
			Util.Log("[HudManager] Destroying netmanager");
			Destroy(netManagerObject);
		}

		if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite")) {
			June.SceneManager.SceneAttributes.Remove("GameInvite");
		}


		CameraControl.instance.m_ParallaxController.m_mainCamera = null;

		CameraControl.instance.m_RaceFinished = true;
		JuneNetworkingManager.LeaveRoom(null);
	}

	/// <summary>
	/// Always restores a frozen time scale, but exits the race only for the
	/// disconnected-from-server and exit-game messages.
	/// </summary>
	private void OnOkClicked(string message)
	{
		if (Time.timeScale == 0) {
			Time.timeScale = 1;
		}


		if (message == Messeges.DISCONECTEDFROMSERVER || message == Messeges.EXITGAME) {
			OnExitRaceConfirm ();
		}
	}
	
	/// <summary>
	/// Tears down the network race first, then requests the player data, then switches to the menu
	/// state and pops back to the main menu.
	/// </summary>
	void OnExitRaceConfirm()
	{
		Util.Log("[HudManager] - OnExitRaceConfirm");

		DisconnectFromRace ();
		NinjumpAPI.GetPlayer (null);
		
		GameManager.Instance.ChangeGameState (GameState.Menu);
		June.SceneManager.PopSceneTo ("MainMenu", true);
	}

	public void StartLoading() {
	}


	public void StopLoading()
	{
		CancelInvoke ("Loading");
	}

	public void ShowRaceEndingCount(int count)
	{
		// Shows the race-ending countdown with the given number and beeps once per call.
		m_RaceEndingCounter.gameObject.active = true;
		m_RaceEndingCounter.text = string.Format(ScriptLocalization.Get("Race ending in\n\n{0}"), count);
		CameraControl.instance.PlaySoundEffect (m_CountDownBeep);
	}

	public void PlayTimeFreezeEffect()
	{
		if (null != m_TimeFreezeEffect) {
			m_TimeFreezeEffect.GetComponent<ParticleSystem> ().Play ();
		}
	}

	/// <summary>
	/// Steps the dot count as 0 → 1 → 2 → 3 → 0. For example, 3 + 1 = 4 and 4 % 4 = 0 gives the
	/// text with no dots.
	/// </summary>
	void Loading() {
		m_iLoadingCount += 1;
		m_iLoadingCount %= 4;

		if (m_iLoadingCount == 0) {
			m_WaitingText.text = ScriptLocalization.Get("Waiting for other players");
		}
		if (m_iLoadingCount == 1) {
			m_WaitingText.text = ScriptLocalization.Get("Waiting for other players.");
		}
		if (m_iLoadingCount == 2) {
			m_WaitingText.text = ScriptLocalization.Get("Waiting for other players..");
		}
		if (m_iLoadingCount == 3) {
			m_WaitingText.text = ScriptLocalization.Get("Waiting for other players...");
		}
	}

	/// <summary>
	/// Runs only in multiplayer after the tutorial. It shows the first recently completed daily
	/// mission and the first achievement, and tells the achievement toast whether a mission toast
	/// is also showing.
	/// </summary>
	public void CheckAndShowMissions()
	{
		if (GameManager.Instance.m_GameMode == GameMode.Singleplayer)
			return;

		if (!Tutorial.IsComplete)
			return;

        bool missionsShown = false;
        if (MissionManager.DailyMissionsMgr.RecentlyCompleted != null && MissionManager.DailyMissionsMgr.RecentlyCompleted.Count > 0) {
            m_MissionToast.SetActive(true);
            m_MissionToast.GetComponent<MissionToastScript>().Populate(MissionManager.DailyMissionsMgr.RecentlyCompleted[0], false);
            missionsShown = true;
        }
        if (MissionManager.AchievementsMgr.RecentlyCompleted != null && MissionManager.AchievementsMgr.RecentlyCompleted.Count > 0) {
            m_AchievementToast.SetActive(true);
            m_AchievementToast.GetComponent<AchievementToastScript>().Populate(MissionManager.AchievementsMgr.RecentlyCompleted[0], missionsShown);
        }
    }

	#region popup management
	/// <summary>
	/// Sets the flag and stops the timer in every mode, but shows the popup only in multiplayer;
	/// its OK button exits the race.
	/// </summary>
	public void ShowDisconnectedPopup(string message, string header)
	{
		Util.Log("[HudManager] - ShowDisconnectedPopup");
		//set flag , done to deal with ctrl esc issue twice
		DisconnectPopupShown = true;
		StopGameTimer ();

		if (GameManager.Instance.m_GameMode == GameMode.Multiplayer) {
			ShowNativePopup ("DisconnectedIcon", Messeges.DISCONNECTED, message, Messeges.OK, string.Empty, DisconnectedPopupCallback);
		}
	}

	public void ShowUIWeatherParticle()
	{
		m_RainParticles.SetActive (true);
	}

	/// <summary>
	/// Gives back input that the multiplayer pause took away.
	/// </summary>
	void AlertPopupCallback(bool response)
	{
		if (GameManager.Instance.m_IngameHumanPlayer != null) {
			GameManager.Instance.m_IngameHumanPlayer.m_DisableUserInputs = false;
		}
	}
	
	void DisconnectedPopupCallback(bool response)
	{
		OnExitRaceConfirm();
	}

	/// <summary>
	/// Passes the title before the icon, the order AlertPopupScript.Show takes them in.
	/// </summary>
	void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
	{
		m_PopUpWindow.Show (title, icon, message, positiveButtonText, negativeButtonText, callback);

	}
	#endregion
}
