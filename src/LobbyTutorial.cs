/*
 * Runs a scripted tutorial lobby that imitates matchmaking; it does nothing unless GameManager's
 * race type is "t" when Start runs. Start fills GameManager's lobby list with the local player and
 * three randomly drawn bots, lays out the podium, and starts a timer chain. InitiateQuickRaceLobby
 * schedules OnJuneLobbyJoined after 3 s, which fills the bot podiums and schedules StartGame 1 s
 * later. StartGame starts the GameStarting countdown, which switches to gameplay and loads the
 * tutorial level partway through. Podium widget 0 holds the local player, and widgets 1 to 3
 * mirror lobby players 1 to 3; the taunt buttons show text in the local player's speech bubble.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using June;
using Random = UnityEngine.Random;

public class LobbyTutorial : MonoBehaviour
{
	/// <summary>
	/// Set in Start from LevelManager.TutorialLevel, then reused by OnJuneLobbyJoined and
	/// GameStarting when the level is loaded.
	/// </summary>
	private int TUTORIAL_LEVEL_ID;
    private bool m_UserTappedBackbutton;
	public UITexture m_BackgroundTexture;
	public List<KeyValuePair<string, string>> m_AIUserDetails;
	public GameObject m_StartGameButton;
    public UILabel m_Status;
    public GameObject m_BackButton;
    public UIGrid m_PlayersGrid;
    public AlertPopupScript m_Popup;
    private string m_sStatusText;
    private int m_SelectedLevelNumber;
    public List<ConnectedPlayersWidget> m_ConnectedPlayerNames = new List<ConnectedPlayersWidget>();
    /// <summary>
    /// Countdown value shown in the status label; GameStarting lowers it by one on each tick, and
    /// nothing here resets it.
    /// </summary>
    private int m_GameStartCounter = 5;
    private ConnectedPlayersWidget m_MyPlayerWidget;
    public GameObject m_TauntsGrid;
    public GameObject m_GreetingsTauntButton;
    public GameObject m_BragTauntButton;
    public GameObject m_InsultTauntButton;
    public GameObject m_FarewellTauntButton;
    public GameObject m_MainPlayerSpeechBubble;
	/// <summary>
	/// Total countdown length in seconds; each GameStarting tick waits a fifth of it, so the 5.0
	/// set by StartGame gives 1 s ticks.
	/// </summary>
	public double m_GameStartTime;
    public GameObject m_Panel;
    private bool m_PlayerInstantiationStarted;
    private bool m_GameStartInitiated;
    public JuneLobbyState m_LobbyState;
	public GameObject m_MainPlayerContainer;
	public GameObject m_CardsSection;
	public GameObject m_FriendsSection;
	public GameObject m_MapNameSection;
	public GameObject m_CoinsHud;

	/// <summary>
	/// Makes OnJuneLobbyJoined fill the podium and schedule StartGame only once.
	/// </summary>
	private bool m_EnterRoomCalled;

	void Start ()
	{
        // For any other race type the method returns before any listeners, bots or timers are set
        // up.
        if(GameManager.Instance.m_RaceType!="t")
            return;

		TUTORIAL_LEVEL_ID = LevelManager.TutorialLevel.LevelNumber;

		// Bot name and picture pairs; pairs are removed as they are drawn, so no bot appears twice
		// in one lobby.
		m_AIUserDetails = new List<KeyValuePair<string, string>>()
		{
			new KeyValuePair<string, string>("Felix","BotPic_01"),new KeyValuePair<string, string>("Lucas","BotPic_02"),new KeyValuePair<string, string>("Bruce","BotPic_03"),new KeyValuePair<string, string>("Percy","BotPic_04"),new KeyValuePair<string, string>("Pete","BotPic_05"),
			new KeyValuePair<string, string>("Walter","BotPic_06"),new KeyValuePair<string, string>("Rudy","BotPic_07"),new KeyValuePair<string, string>("Clinton","BotPic_08"),new KeyValuePair<string, string>("Lisa","BotPic_09")
		};

		GameManager.Instance.m_CurrentGamePlayLevelNumber = TUTORIAL_LEVEL_ID;
        GameManager.SetBackButtonPressedCallback(BackButtonPressed);
        
		GameManager.Instance.m_GameState = GameState.Menu;
		GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
		
		AddEventListeners();
		
		GameManager.Instance.m_LobbyPlayers.Clear();

		LevelInfo tutorialLevelInfo = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);

		GameManager.Instance.m_LobbyPlayers.Add(new PlayerInfo()
		{
            isAIPlayer = false,
            m_sCharacterName = PlayerProfile.CurrentCharacterName,
            m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas,
            m_sCharacterColor = PlayerProfile.CurrentCharacterColor,
            m_sUserName = PlayerProfile.Username,
            m_sPlayerName = PlayerProfile.Username,
            m_AvatarURL = PlayerProfile.AvatarPictureURL
		});

		string npcName = string.Empty;
		string npcProfilePicURL = string.Empty;

		// One human plus bots until there are four lobby players, so three bots are drawn.
		while (GameManager.Instance.m_LobbyPlayers.Count < 4) //This value identify the total no. of players in the game
		{
			//To get any random bot name
			int listIndex = Random.Range(0, m_AIUserDetails.Count - 1);

			// The integer Random.Range leaves out its upper bound, so with nine pairs the first
			// draw picks an index from 0 to 7.
			KeyValuePair<string, string> dataPair = m_AIUserDetails.ToArray() [listIndex];

			npcName = dataPair.Key;
			npcProfilePicURL = dataPair.Value;
			// Shrinks the pool so the next pass draws from the pairs still left.
			m_AIUserDetails.Remove(dataPair);

			//Retrieving Character(NPC)
			PlayerInfo playerNPC = AILevelManager.GetAIForMap(tutorialLevelInfo.MapName, GameManager.Instance.m_LobbyPlayers);
			// The drawn name and picture replace whatever name and avatar came with the generated
			// character.
			playerNPC.m_sPlayerName = npcName;
            playerNPC.m_AvatarURL = npcProfilePicURL;
			GameManager.Instance.m_LobbyPlayers.Add(playerNPC);
		}

		m_StartGameButton.SetActive(false);
		m_LobbyState = JuneLobbyState.None;
		AdjustGridPositions();
		// SetCharacter must run before InitiateQuickRaceLobby, because InitializeMultiplayer skips
		// m_MyPlayerWidget when it turns on placeholder particles, and SetCharacter is what
		// assigns it.
		SetCharacter();
		InitiateQuickRaceLobby();
		AdjustTauntButtonsScale();

		// In the "Lobby" scene the card, friends, map name and coins sections are hidden and the
		// tutorial guide message is shown over the panel.
		if(Application.loadedLevelName == "Lobby") {
			DisableMultiplayerLobbyItems();
			ShowSenseiMessage();
		}
	}

	void DisableMultiplayerLobbyItems() {
		m_CardsSection.SetActive(false);
		m_FriendsSection.SetActive(false);
		m_MapNameSection.SetActive(false);
		m_CoinsHud.SetActive(false);
	}

	void ShowSenseiMessage() {
		// The loaded prefab is instantiated and parented to m_Panel, and its scale and position
		// are reset so it sits at the panel's origin at its authored size.
		GameObject senseiMessagePrefab = Resources.Load("Prefabs/LobbyTutorialSenseiMessage") as GameObject;
		GameObject senseiMessageGo = Instantiate(senseiMessagePrefab, Vector3.zero, Quaternion.identity) as GameObject;
		senseiMessageGo.transform.parent = m_Panel.transform;
		senseiMessageGo.transform.localScale = Vector3.one;
		senseiMessageGo.transform.localPosition = Vector3.zero;
	}
	/// <summary>
	/// Registered through GameManager.SetBackButtonPressedCallback in Start; unlike
	/// BackButtonClicked it pops the scene without logging an analytics event.
	/// </summary>
	void BackButtonPressed() {
		SceneManager.PopScene(false);
	}

	void AddEventListeners()
	{
		// NGUI click handlers for the on-screen back, start and four taunt buttons.
		UIEventListener.Get(m_BackButton).onClick += BackButtonClicked;
		UIEventListener.Get(m_StartGameButton).onClick += StartGameClicked;
		UIEventListener.Get(m_GreetingsTauntButton).onClick += GreetingsTauntButtonsOnTap;
		UIEventListener.Get(m_FarewellTauntButton).onClick += FarewellTauntButtonsOnTap;
		UIEventListener.Get(m_BragTauntButton).onClick += BragTauntButtonsOnTap;
		UIEventListener.Get(m_InsultTauntButton).onClick += InsultTauntButtonsOnTap;
	}
	
	void ShowSpeech (string message)
	{
		// Always speaks as the local player's widget.
		ShowBubbleMessage(m_MyPlayerWidget, message);
	}

	void OnDestroy()
	{
	}

	void AdjustGridPositions ()
	{
		// Four cells fit across the background with some margin; with a 1024 wide texture each
		// cell is about 243.8 wide, and the grid moves to x = 51.2.
		m_PlayersGrid.cellWidth = m_BackgroundTexture.width / 4.2f;
		m_PlayersGrid.Reposition();
		
		Vector3 pos = m_PlayersGrid.transform.localPosition;
		pos.x = m_BackgroundTexture.width * 0.05f;
		m_PlayersGrid.transform.localPosition = pos;
		
		TweenPosition tweenPos = m_PlayersGrid.GetComponent<TweenPosition>();
		
		// The grid's slide-in tween gets the same x at both ends, so playing it changes only the
		// other axes and keeps the new horizontal offset.
		Vector3 pos1 = tweenPos.from;
		pos1.x = pos.x;
		tweenPos.from = pos1;

		pos1 = tweenPos.to;
		pos1.x = pos.x;
		tweenPos.to = pos1;
	}
	//sets the Player model on tutorial map
	void SetCharacter ()
	{
		// Slot 0 is the local player's podium; if no skeleton data is found the method returns
		// before the name and avatar are set.
		m_MyPlayerWidget = m_ConnectedPlayerNames[0];

		SkeletonDataAsset skeletonData = AssetManager.Instance.GetSkeletonDataForFrontCharacter(PlayerProfile.CurrentCharacter.CharacterAtlas);
		if (skeletonData == null) {
			Util.Log("[LobbyTutorial] Front Skeleton data not found for " + PlayerProfile.CurrentCharacter.CharacterAtlas);
			return;
		}

		SkeletonAnimation sa = m_MyPlayerWidget.m_PlayerCharacter.GetComponent<SkeletonAnimation>();
		sa.skeletonDataAsset = skeletonData;
		sa.Reset();

		// Set character color if present in PlayerPrefs
		if (!String.IsNullOrEmpty(PlayerProfile.CurrentCharacterColor)) {
			// An empty saved colour code falls back to the character's default colour value.
			PlayerProfile.CurrentCharacter.SetCharacterColor(sa.skeleton, Util.GetColorByCode(PlayerProfile.CurrentCharacterColor));
		} else {
			PlayerProfile.CurrentCharacter.SetCharacterColor(sa.skeleton, Util.GetColorByCode(PlayerProfile.CurrentCharacter.DefaultCharacterColorValue));
		}

		// Loops the "Front" animation on track 0.
		sa.state.SetAnimation(0, "Front", true);

		m_MyPlayerWidget.m_PlayerName.text = PlayerProfile.Username;
		m_MyPlayerWidget.m_Particles.SetActive(false);
		m_MyPlayerWidget.m_fbPic.DisplayImage(PlayerProfile.AvatarPictureURL);
	}
	//shows player & opponent on the tutorial map
	void ShowPlayersGrid ()
	{
		TweenPosition tp = m_PlayersGrid.GetComponent<TweenPosition>();
		// When the slide-in finishes, the local slot's placeholder particles stop and the
		// character's appear effect is attached and played.
		tp.AddOnFinished(
			delegate {
				DisableParticlesOf(m_MyPlayerWidget.m_Particles);
				EnableParticlesOf(GetCharacterAppearParticles(m_MyPlayerWidget.m_SpawnParticlesParent, PlayerProfile.CurrentCharacter.CharacterAtlas));
			});

		tp.PlayForward();
	}

	void InitiateQuickRaceLobby ()
	{
		// The race type changes from "t" to "q" here; ResetPodium, called next through
		// InitializeMultiplayer, reads both this type and m_LobbyState.
		m_LobbyState = JuneLobbyState.QuickRace;
		GameManager.Instance.m_RaceType = "q";
		m_Status.gameObject.SetActive(true);
		InitializeMultiplayer();
		ShowPlayersGrid();
	}

	void InitializeMultiplayer()
	{
		ResetPodium();
		m_Status.text = ScriptLocalization.Get("Searching for a game...");
		m_Status.gameObject.SetActive(true);

		// Fake search delay: OnJuneLobbyJoined runs 3 s later, and the screen is kept awake
		// meanwhile.
		Invoke("OnJuneLobbyJoined", 3.0f);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Every slot except the local one shows particles while it waits for an opponent.
		foreach (ConnectedPlayersWidget item in m_ConnectedPlayerNames) {
			if (item != m_MyPlayerWidget) {
				EnableParticlesOf(item.m_Particles);
			}
		}
	}
	
	/// <summary>
	/// Logs the back event, sets m_UserTappedBackbutton and pops the scene without a countdown.
	/// </summary>
	void BackButtonClicked(GameObject go)
	{
		//In case of tutorial-- "Leave match" is hidden on white panel, so this event whill sufice for analytics for the same
		GameEvents.LogEvent("FirstTime-StartTraining-LobbyBack", false);
        m_UserTappedBackbutton = true;
		SceneManager.PopScene(false);
	}
	
	void StartGameClicked(GameObject go)
	{
		//Tracking tutorial session which has started for this time
		GameEvents.LogEvent("Tutorial-Init", false);
		
		// Also reached from StartGame with a null sender, so the "Tutorial-Init" event is logged
		// on the automatic start too.
		m_GameStartInitiated = true;
		GameStarting();
	}

	public void GameStarting ()
	{
		// Clears any pending tick so a repeated call does not leave two countdown timers running.
		CancelInvoke("GameStarting");
		if(m_GameStartCounter > 0) {
			m_Status.text = string.Format(ScriptLocalization.Get("Game Starting in {0}"), m_GameStartCounter);
			m_GameStartCounter--;
			// Trace with counter 5 and 1 s ticks: the ticks show 5, 4, 3 and 2, and the tick that
			// shows 2 leaves the counter at 1 and triggers the level change about 3 s after the
			// first tick.
			Invoke("GameStarting", (float)m_GameStartTime/5);
			
			if(m_GameStartCounter == 1) {
                m_PlayerInstantiationStarted = true;
				GameManager.Instance.m_CurrentGamePlayLevelNumber = TUTORIAL_LEVEL_ID; //for level 
				// Sets the race type to "p" before the game state changes to gameplay and the
				// tutorial level is loaded.
				GameManager.Instance.m_RaceType = "p";
				GameManager.Instance.m_GameMode = GameMode.SinglePlayer;
				GameManager.Instance.ChangeGameState(GameState.GamePlay);
				GameManager.Instance.ChangeLevel(GameManager.Instance.m_CurrentGamePlayLevelNumber);
			}
		}
	}
	//for particle id enable when opponent spawns
	void EnableParticlesOf (GameObject obj)
	{
		// The object is turned on before its child particle systems are collected and played.
		obj.SetActive(true);
		ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles) {
			particle.Play();
		}
	}
	//for particle id disable 
	void DisableParticlesOf(GameObject obj) {
		// Only stops the systems; the object itself stays active.
		ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem particle in particles) {
			particle.Stop();
		}
	}
	
	/// <summary>
	/// Finds the first slot whose sourceObject has the same ID as the given player, returns it to
	/// its empty searching look, clears its power icons and stops; slots without a sourceObject are
	/// skipped.
	/// </summary>
	public void RemovePlayerFromPodium (PhotonPlayer player)
	{
		foreach (ConnectedPlayersWidget item in m_ConnectedPlayerNames) {
			if (item.sourceObject != null && item.sourceObject.ID == player.ID) {
				item.sourceObject = null;
				item.m_bPodiumOccupied = false;
				item.m_PlayerCharacter.SetActive(false);
				item.m_PlayerName.gameObject.SetActive(false);
				item.m_PlayerCharacter.gameObject.SetActive(false);
				item.m_MyIndicator.SetActive(false);
				item.m_Particles.SetActive(true);
				EnableParticlesOf(item.m_Particles);
				ParticleSystem[] particles = item.m_Particles.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem particle in particles) {
					particle.Play();
				}
				item.m_Power_01.spriteName = null;
				item.m_Power_02.spriteName = null;
				item.m_Power_03.spriteName = null;
				item.m_fbPic.Reset();
				item.m_fbPic.gameObject.SetActive(true);
				// A slot whose character is tagged "Player" does not restart the picture search.
				if (item.m_PlayerCharacter.tag != "Player") {
						item.m_fbPic.StartSearch();
				}
				break;
			}
		}
	}

	public void RefreshPodium ()
	{
		lock(m_ConnectedPlayerNames) {
			// Starts at 1 because SetCharacter has already filled slot 0; m_ConnectedPlayerNames
			// needs at least as many widgets as there are lobby players.
			for (int i = 1; i < GameManager.Instance.m_LobbyPlayers.Count; i++) {
				PlayerInfo player = GameManager.Instance.m_LobbyPlayers[i];
				ConnectedPlayersWidget item = m_ConnectedPlayerNames[i];
				string sCharacterAtlas = player.m_sCharacterAtlas;
				string sName = player.m_sPlayerName;
				string sCharacterColor = player.m_sCharacterColor;
                string sUserPicURL = player.m_AvatarURL;
				
				item.m_bPodiumOccupied = true;
				item.m_PlayerName.text = sName;
				item.m_PlayerCharacter.SetActive(true);
				
				SkeletonDataAsset skeletonData = AssetManager.Instance.GetSkeletonDataForFrontCharacter(sCharacterAtlas);
				SkeletonAnimation sa = item.m_PlayerCharacter.GetComponent<SkeletonAnimation>();
				sa.skeletonDataAsset = skeletonData;
				sa.Reset();
				sa.state.SetAnimation(0, "Front", true);
				// Plays the bots' looping front animation at 0.8 speed.
				sa.state.TimeScale = 0.8f;
				

				// Uses the same colour fallback as SetCharacter, but with the character found by
				// this player's atlas.
				Character character = CharacterManager.GetCharacterByAtlas(sCharacterAtlas);
				if (!String.IsNullOrEmpty(sCharacterColor)) {
					character.SetCharacterColor(sa.skeleton, Util.GetColorByCode(sCharacterColor));
				} else {
					character.SetCharacterColor(sa.skeleton, Util.GetColorByCode(character.DefaultCharacterColorValue));
				}

				item.m_PlayerName.gameObject.SetActive(true);
				item.m_PlayerCharacter.gameObject.SetActive(true);
				// A non-AI player here becomes m_MyPlayerWidget and gets the indicator; an AI slot
				// shows its avatar and swaps its placeholder particles for the character's appear
				// effect.
				if (!player.isAIPlayer) {
					m_MyPlayerWidget = item;
					m_MyPlayerWidget.m_MyIndicator.SetActive(true);
				}
                else {
                    item.m_Particles.SetActive (true);
                    item.m_fbPic.gameObject.SetActive (true);
                    item.m_fbPic.DisplayImage (sUserPicURL);
                    DisableParticlesOf (item.m_Particles);
                    EnableParticlesOf (GetCharacterAppearParticles (item.m_SpawnParticlesParent, sCharacterAtlas));
                }
			}
		}
	}

	GameObject GetCharacterAppearParticles (GameObject parent, string characterAtlas)
	{
		// The effect from CharacterAppearParticleManager is parented under the given spawn point
		// at local zero, so it plays where the character stands.
		GameObject particleObj = CharacterAppearParticleManager.Instance.GetAppearParticleFor(characterAtlas);
		particleObj.transform.parent = parent.transform;
		particleObj.transform.localPosition = Vector3.zero;
		return particleObj;
	}

	void ResetPodium ()
	{
		// Slots whose character is tagged "Player" keep their character, name and picture; every
		// slot loses its particles, occupancy, source object and power icons.
		foreach (ConnectedPlayersWidget item in m_ConnectedPlayerNames) {
			if (!item.m_PlayerCharacter.tag.Equals("Player")) {
				item.m_PlayerCharacter.gameObject.SetActive(false);
				item.m_MyIndicator.SetActive(false);
				item.m_PlayerName.gameObject.SetActive(false);
				// Pictures are hidden for race type "f" or an invited game; otherwise each such
				// slot shows the picture search.
				if(GameManager.Instance.m_RaceType=="f" || m_LobbyState == JuneLobbyState.InvitedGame) {
					item.m_fbPic.gameObject.SetActive(false);
				} else {
					item.m_fbPic.gameObject.SetActive(true);
					item.m_fbPic.StartSearch();
				}
			}
			item.m_Particles.SetActive(false);
			item.sourceObject = null;
			item.m_bPodiumOccupied = false;

			item.m_Power_01.spriteName = null;
			item.m_Power_02.spriteName = null;
			item.m_Power_03.spriteName = null;
		}
		m_StartGameButton.SetActive(false);
	}

	void ShowFBPicSearchAnimation()
	{
		// Restarts the picture search on slots that are empty and not tagged "Player".
		foreach (ConnectedPlayersWidget item in m_ConnectedPlayerNames) {
			if (!item.m_bPodiumOccupied && !item.m_PlayerCharacter.tag.Equals("Player")) {
				item.m_fbPic.gameObject.SetActive(true);
				item.m_fbPic.StartSearch();
			}
		}
	}

	void OnJuneLobbyJoined ()
	{
        // Logs the Photon master server address before the m_EnterRoomCalled check, so the log
        // appears even on a repeated call.
        Util.Log("[LobbyTutorial] - OnJoinedLobby Connected region : " + PhotonNetwork.networkingPeer.MasterServerAddress);

		if(m_EnterRoomCalled) {
			return;
		}
		m_Status.text = Messeges.WAITING_FOR_PLAYERS;
		m_Status.gameObject.SetActive(true);

		// The podium is filled directly from the lobby list already built in Start, and StartGame
		// follows 1 s later.
		m_SelectedLevelNumber = TUTORIAL_LEVEL_ID;

		//Now forcefully starting tourial
		RefreshPodium();
		m_EnterRoomCalled = true;
		Invoke("StartGame", 1.0f);
	}

	void StartGame()
	{
		CancelInvoke("StartGame");
		// Sets a 5 s countdown, which gives 1 s per tick in GameStarting, then starts it as if the
		// start button were pressed.
		m_GameStartTime = 5.0;
		StartGameClicked(null);
		
		// One second into the countdown a bot greets the lobby.
		Invoke("ShowRandomTaunt", 1.0f);
	}
	string GetCurrentMapDisplayName()
	{
		int currentLevelNumber = GameManager.Instance.m_CurrentGamePlayLevelNumber;
		// Looks up the display name for the level number currently held by GameManager.
		return LevelManager.GetLevelInfoByLevelNumber(currentLevelNumber).Name;
	}
	
	public void ShowBubbleMessage(ConnectedPlayersWidget playerWidget, string message, GameObject tauntButton = null)
	{
		// A null widget or an empty message shows no bubble; the taunt button, if given, is passed
		// to the bubble.
		if (playerWidget == null || string.IsNullOrEmpty(message))
			return;
		playerWidget.m_SpeechBubble.ShowSpeechBubble(message, tauntButton);
	}

	void ShowRandomTaunt()
	{
		CancelInvoke("ShowRandomTaunt");

		// The integer Random.Range(1, 3) returns 1 or 2, so only the bots in slots 1 and 2 can
		// greet.
		int playerNumber = Random.Range(1, 3);
		ConnectedPlayersWidget player = m_ConnectedPlayerNames[playerNumber];

		ShowBubbleMessage(player, "Hello fellow ninjas!");
	}

	void AdjustTauntButtonsScale()
	{
		// Only backgrounds wider than 1024 are scaled; for example, width 1536 gives a factor of
		// 1.5, a 100 wide cell becomes 150, and the tween target x moves right by 25, half the
		// added width.
		if(m_BackgroundTexture.width>1024) {
			UIGrid tauntsGrid = m_TauntsGrid.GetComponent<UIGrid>();
			Vector3 tauntScale = m_BragTauntButton.transform.localScale;
			float prevCellwidth = tauntsGrid.cellWidth;
			float bgScale = m_BackgroundTexture.width/1024f;
            tauntScale.x = tauntScale.y = bgScale;
            m_BragTauntButton.transform.localScale = tauntScale;
            m_FarewellTauntButton.transform.localScale = tauntScale;
            m_InsultTauntButton.transform.localScale = tauntScale;
            m_GreetingsTauntButton.transform.localScale = tauntScale;

            tauntsGrid.cellWidth = tauntsGrid.cellWidth * bgScale;
            // Cell height grows by only 90% of the width factor.
            tauntsGrid.cellHeight = tauntsGrid.cellHeight * bgScale*0.9f;
			prevCellwidth = tauntsGrid.cellWidth - prevCellwidth;
			Vector3 tauntsTweenTo = m_TauntsGrid.GetComponent<TweenPosition>().to;
			tauntsTweenTo.x+= prevCellwidth*0.5f;
			m_TauntsGrid.GetComponent<TweenPosition>().to = tauntsTweenTo;
              tauntsGrid.Reposition();
		}
		
		// The taunt row slides in whether or not it was scaled.
		m_TauntsGrid.GetComponent<TweenPosition>().PlayForward();
	}
	
	void GreetingsTauntButtonsOnTap (GameObject go)
	{
		string taunt = string.Empty;
		//Should show player selected taunt
		if(PlayerProfile.TauntGreet != null) {
			taunt = PlayerProfile.TauntGreet.Taunt;
		} else {
			taunt = TauntPackManager.GetTauntById ("IGT-MGR-001").Taunt;
		}
		ShowBubbleMessage (m_MyPlayerWidget, taunt, go);
	}
	
	void FarewellTauntButtonsOnTap (GameObject go)
	{
		string taunt = string.Empty;
		//Should show player selected taunt
		if(PlayerProfile.TauntFarewell != null) {
			taunt = PlayerProfile.TauntFarewell.Taunt;
		} else {
			taunt = TauntPackManager.GetTauntById ("IGT-MTH-001").Taunt;
		}
		ShowBubbleMessage (m_MyPlayerWidget, taunt, go);
	}
	
	void BragTauntButtonsOnTap (GameObject go)
	{
		string taunt = string.Empty;
		//Should show player selected taunt
		if(PlayerProfile.TauntBrag != null) {
			taunt = PlayerProfile.TauntBrag.Taunt;
		} else {
			taunt = TauntPackManager.GetTauntById ("IGT-MBR-001").Taunt;
		}
		ShowBubbleMessage (m_MyPlayerWidget, taunt, go);
	}
	
	void InsultTauntButtonsOnTap (GameObject go)
	{
		string taunt = string.Empty;
		//Should show player selected taunt
		if(PlayerProfile.TauntInsult != null) {
			taunt = PlayerProfile.TauntInsult.Taunt;
		} else {
			taunt = TauntPackManager.GetTauntById ("IGT-MIN-001").Taunt;
		}
		ShowBubbleMessage (m_MyPlayerWidget, taunt, go);
	}
}
