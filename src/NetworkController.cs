/*
 * Runs the multiplayer race lobby screen. Start chooses a mode: a pending invite found in scene
 * attributes, a quick race ("q") or a friends race ("f"). It then sets up the podium widgets and
 * card grid and asks JuneNetworkingManager to join or create a room. Network callbacks (lobby
 * joined, room created or joined, join failed, Photon player connect and disconnect, property
 * changes, master switch) fill and clear podium slots and drive the start chain: StartGameClicked
 * leads to OpenRoomForOthers or StartGameCounter, then NetManager's countdown, GameStarting ticks
 * and player instantiation. That chain runs on Invoke timers that later calls cancel by name. Card
 * toggles fill the local player's three power slots and publish them as "p1".."p3" player
 * properties, which other clients render in UpdateSpecialPowersFor.
 */
using June;
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class NetworkController : Photon.MonoBehaviour {
	/// <summary>
	/// Seconds added to PhotonNetwork.time to form the countdown end time in StartGameCounter; if a
	/// player dropped at least 3 seconds earlier the end moves 3 seconds closer, e.g. 6 becomes 3.
	/// </summary>
	private const float COUNTER_TIME_IN_LOBBY = 6f;

	/// <summary>
	/// Set only by BackButtonClicked; OnPhotonPlayerDisconnected and OnDisconnectedFromPhoton check
	/// it so a deliberate exit does not raise the disconnection popup.
	/// </summary>
	private bool m_UserTappedBackbutton;
	/// <summary>
	/// Set whenever the room is left or the connection drops; OnJuneLobbyJoined refuses to enter a
	/// room while this is set and the alert popup is still on screen.
	/// </summary>
	private bool m_PlayerGotDisconnected;

	public List<GameObject> m_ButtonList;
	public UITexture m_BackgroundTexture;
	public SceneBackgroundWithWeatherScript m_WeatherBackground;
	public GameObject m_StartGameButton;
	public UILabel m_Status;
	public GameObject m_JoinRoomFailedSection;
	public UILabel m_JoinRoomFailedMessage;
	public GameObject m_BackButton;
	public GameObject m_BuyCardsButton;

	public UIGrid m_PlayersGrid;
	public AlertPopupScript m_Popup;
	public CoinsTradePopupScript m_CoinsTradePopup;

	private string m_sStatusText;

	/// <summary>
	/// Level chosen for the current room, kept in step with the room properties through NetManager;
	/// a value of 0 read from the room means none was set yet, and OnJuneCreatedRoom then picks a
	/// random level.
	/// </summary>
	private int m_SelectedLevelNumber;

	/// <summary>
	/// Podium slots. SetCharacter takes index 0 as the local player's slot, and widgets whose
	/// character carries the "Player" tag are skipped by ResetPodium, InitiateFriendsLobby and the
	/// search animation.
	/// </summary>
	public List<ConnectedPlayersWidget> m_ConnectedPlayerNames = new List<ConnectedPlayersWidget>();

	/// <summary>
	/// Slot showing the local player; its three power sprites are the source of truth for the cards
	/// this client has equipped, read by SyncSpecialPowers and the card toggle handler.
	/// </summary>
	private ConnectedPlayersWidget m_MyPlayerWidget;
	public UIGrid m_BoostCardGrid;
	public UIPanel m_BoostCardPanel;
	public UISprite m_BoostGridLeftArrow;

	public List<LobbyCardItem> m_SpecialPowers;
	/// <summary>
	/// Remaining ticks of the visible countdown: GameStarting lowers it from 5 to 0, 0 means
	/// instantiation is due, and ResetGameStartCounter restores it to 5.
	/// </summary>
	private int m_GameStartCounter = 5;
	/// <summary>
	/// Guard against re-entry while a card toggle is processed, since the handler itself changes
	/// UIToggle values and those changes raise the same callback again.
	/// </summary>
	private bool m_SelectingSpecialPower;

	/// <summary>
	/// Countdown length read by GameStarting, which spaces its five ticks at a fifth of it; a value
	/// above 0 also tells OnPhotonPlayerDisconnected that a countdown is running. This class only
	/// resets it to 0.
	/// </summary>
	public double m_GameStartTime;

	public GameObject m_LobbyCardsAnimationPrefab;
	private GameObject m_LobbyCardsAnimation;

	public GameObject m_Panel;

	public CoinsHudScript m_CoinsHud;

	/// <summary>
	/// Read here so players are not instantiated twice, by CheckAndStartPlayerInstantiation and
	/// OnMasterClientSwitched; this class never sets it.
	/// </summary>
	public bool m_PlayerInstantiationStarted;
	/// <summary>
	/// True once StartGameClicked has run. It decides whether a fourth arriving player triggers
	/// StartGameClicked or just StartGameCounter, and it suppresses card fly-in animations for a
	/// friends-race host before the start.
	/// </summary>
	private bool m_GameStartInitiated;
	/// <summary>
	/// True while the jade-for-coins trade popup is pending, so GetMoreCoinsOnTap does not leave
	/// the lobby on a negative answer; every server purchase outcome clears it.
	/// </summary>
	private bool m_BuyCardCoinsAlertShown;

	public GameObject m_SpecialPowersScroll;
	public GameObject m_SpecialPowersScrollContent;
	public GameObject m_MainPlayerContainer;

	public FriendsEditPopupScript m_FriendsPanel;
	public GameObject m_FriendsSelectionContent;

	/// <summary>
	/// Invite taken from the "GameInvite" scene attribute in Start; OnJuneJoinRoomFailed clears it
	/// when joining the invited room fails.
	/// </summary>
	public Request GameInvite;
	public bool IsInvitedGame;

	public JuneLobbyState m_LobbyState;

	public FriendsCollection _FriendsCollection;
	/// <summary>
	/// Set by ShowRoomClosed; AlertPopupCallback leaves the lobby on OK only when this is set or
	/// the session is invalid.
	/// </summary>
	public bool FriendRoomClosed;
	
	public UILabel m_MapName;
	public UILabel m_DisplayMapName;
	public GameObject m_MapNameAnchor;
	public GameObject m_ChangeMapButton;
	public MapSelectorScript m_MapSelector;

	public GameObject m_TauntsGrid;
	public GameObject m_GreetingsTauntButton;
	public GameObject m_BragTauntButton;
	public GameObject m_InsultTauntButton;
	public GameObject m_FarewellTauntButton;
	public GameObject m_MainPlayerSpeechBubble;

	public GameObject PurchaseLoading;
	public UILabel PurchaseLoadingLabel;

	public GameObject m_FBIntroPopup;
	public GameObject m_FBIntroLoginButton;
	public GameObject m_FBIntroCloseButton;
	public GameObject m_NoFriendsTutorial;
	public GameObject m_NoFriendsTutorialOkButton;

	public GameObject m_CardSelectPopup;
	public GameObject m_CardSelectOkButton;
	
	/// <summary>
	/// These three flags tell BackButtonPressed which popup is open, so the hardware back key
	/// closes or confirms that popup instead of leaving straight away.
	/// </summary>
	private bool DisconnectionPopupShown;
	private bool RoomClosedPopupShown;
	private bool CustomServerUnavailablePopupShown;

	public AudioClip m_PlayerSpawnSound;
	public AudioSource m_AudioSource;
	
	public GameObject m_FBConnectMessage;

	/// <summary>
	/// Seconds spent waiting for other players after the room is opened. OpenRoomForOthers sets 10
	/// and StartGameCounter adds 5 per retry while alone. Retries come at 10, 15, 20 and 25
	/// seconds; the call at 30 finds the value at 30 and gives up with a disconnect.
	/// </summary>
	private float m_PlayerWaitTime;
	/// <summary>
	/// Seconds since the first recorded player drop, or 0 if none was recorded. The setter ignores
	/// the assigned value and stores Time.time only the first time; e.g. recorded at 100 and read
	/// at 104 gives 4.
	/// </summary>
	private float FirstPlayerDisconnectedTime
	{
		get
		{
			if (_FirstPlayerDisconnectedTime == 0f) return 0f;
			return Time.time - _FirstPlayerDisconnectedTime;
		}
		set
		{
			if (_FirstPlayerDisconnectedTime == 0f)
			{
				_FirstPlayerDisconnectedTime = Time.time;
			}
		}
	}
	private bool m_CouldntJoinRoom;
	/// <summary>
	/// Raw Time.time of the first recorded drop; 0 stands for "not recorded yet".
	/// </summary>
	private float _FirstPlayerDisconnectedTime;
	/// <summary>
	/// Ensures EnterRoom is requested only once per join attempt; it is cleared when falling back
	/// to a quick race or after a failed invite so the next lobby join can enter again.
	/// </summary>
	private bool m_EnterRoomCalled;

	/// <summary>
	/// Race type "t" returns before any listener or UI setup. Otherwise listeners are registered
	/// before any join request, so the callbacks produced by that join reach this object.
	/// </summary>
	private void Start() {
		if(GameManager.Instance.m_RaceType == "t")
		{
			return;
		}
		GameManager.SetBackButtonPressedCallback(BackButtonPressed);
		PlayerProfile.StartSessionConflictCheck = true;
		GameManager.Instance.m_IsResultsMismatchedInLastRace = false;
		GameManager.Instance.m_StartingFriendRaceAlone = false;
		NetworkConnectionStatusScript.m_LastPlayerPositionReceivedTimestamp = 0;
		
		// Without the game server the lobby leaves the room and shows the server popup instead of
		// building the UI.
		if(!CanProceedToGame())
		{
			DisconnectFromRoom();
			ShowCustomServerUnavailablePopup();
			return;
		}
			
		m_AudioSource = gameObject.GetComponent<AudioSource>();
		
		GameManager.Instance.m_GameState = GameState.Menu;
		GameManager.Instance.m_GameMode = GameMode.Multiplayer;
		AddEventListeners();
		
		if(PlayerProfile.IsLeagueUnlocked) NinjumpAPI.GetActiveLeague(null);
		
		m_StartGameButton.SetActive(false);
		m_CouldntJoinRoom = false;
		m_LobbyState = JuneLobbyState.None;

		m_CoinsHud.Refresh();
		m_CoinsHud.m_Coins.text = PlayerProfile.Coins.ToString();

		// SetCharacter has to run before the mode initializers below, because ShowPlayersGrid's
		// finish handler and the card logic use m_MyPlayerWidget, which it assigns.
		AdjustGridPositions();
		CheckUnlockedCards();
		AdjustTauntButtonsScale();
		SetCharacter();
		
		m_FBConnectMessage.SetActive(false);

		// An invite in the scene attributes takes precedence over the race type. It puts the lobby
		// in the InvitedGame state while the race type becomes "f".
		if(June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
		{
			GameInvite = (Request)June.SceneManager.SceneAttributes["GameInvite"];
			m_LobbyState = JuneLobbyState.InvitedGame;
			InitializeInvitedGame(GameInvite.RoomName);
			JuneNetworkingManager.JoinFriendsRace();
			GameManager.Instance.m_AloneFriendRaceAttemptCount = 0;
		}
		else if(GameManager.Instance.m_RaceType == "q")
		{
			InitiateQuickRaceLobby();
			JuneNetworkingManager.JoinQuickRace();
			GameManager.Instance.m_AloneFriendRaceAttemptCount = 0;
		}
		else if(GameManager.Instance.m_RaceType == "f")
		{
			InitiateFriendsLobby();
			// Unlike the other two paths, this one keeps AloneFriendRaceAttemptCount, which
			// StartGameClicked raises each time a friends race is started alone.
			JuneNetworkingManager.StartFriendsRace();
		}
		
		NinjumpAPI.Status(null);
	}
	
	/// <summary>
	/// Cancels any pending timed call of itself first, so a direct call and a scheduled one both
	/// leave the message hidden exactly once.
	/// </summary>
	void HideFBConnectMessage()
	{
		CancelInvoke("HideFBConnectMessage");
		m_FBConnectMessage.SetActive(false);
	}
	
	/// <summary>
	/// The hardware back key resolves the topmost thing first: the add-friend popup, the map
	/// selector, the disconnection popup, the room-closed popup, the server popup, and only then a
	/// normal lobby exit.
	/// </summary>
	void BackButtonPressed()
	{
		if(m_FriendsPanel.IsAddFriendPopupShown())
		{
			m_FriendsPanel.CloseAddFriendPopup();
		}
		else if(null != m_MapSelector && m_MapSelector.gameObject.activeSelf)
		{
			m_MapSelector.Hide();	
		}
		else if(DisconnectionPopupShown && m_Popup.gameObject.activeInHierarchy)
		{
			DisconnectionPopupShown = false;
			// Pops the scene directly rather than through BackButtonClicked, so no exit event is
			// logged and DisconnectFromRoom is not called again.
			June.SceneManager.PopScene(false);
		}
		else if(RoomClosedPopupShown && m_Popup.gameObject.activeInHierarchy)
		{
			RoomClosedPopupShown = false;
			m_Popup.ClosePopup();
		}
		else if(CustomServerUnavailablePopupShown)
		{
			CustomServerUnavailablePopupOkPressed();
		}
		else BackButtonClicked(null);
	}

	/// <summary>
	/// Called once from Start. OnDestroy removes only the JuneNetworkingManager and NinjumpAPI
	/// handlers, which are static events; the UI button and map selector handlers are not removed
	/// there.
	/// </summary>
	private void AddEventListeners() {
		JuneNetworkingManager.OnJuneLobbyJoined += OnJuneLobbyJoined;
		JuneNetworkingManager.OnJuneCreatedRoom += OnJuneCreatedRoom;
		JuneNetworkingManager.OnJuneJoinedRoom += OnJuneJoinedRoom;
		JuneNetworkingManager.OnJuneJoinRoomFailed += OnJuneJoinRoomFailed;
		JuneNetworkingManager.OnJuneDisconnected += OnJuneDisconnected;

		UIEventListener.Get(m_BackButton).onClick += BackButtonClicked;
		UIEventListener.Get(m_StartGameButton).onClick += StartGameClicked;
		UIEventListener.Get(m_BuyCardsButton).onClick += BuyCardsButtonClicked;
		UIEventListener.Get(m_ChangeMapButton).onClick += ChangeMapButtonClicked;

		UIEventListener.Get(m_GreetingsTauntButton).onClick += GreetingsTauntButtonsOnTap;
		UIEventListener.Get(m_FarewellTauntButton).onClick += FarewellTauntButtonsOnTap;
		UIEventListener.Get(m_BragTauntButton).onClick += BragTauntButtonsOnTap;
		UIEventListener.Get(m_InsultTauntButton).onClick += InsultTauntButtonsOnTap;
		UIEventListener.Get(m_FBIntroCloseButton).onClick += FBIntroCloseButtonOnTap;
		UIEventListener.Get(m_FBIntroLoginButton).onClick += FBIntroLoginButtonOnTap;

		UIEventListener.Get(m_CardSelectOkButton).onClick += CardSelectOkButtonOnTap;
		UIEventListener.Get(m_NoFriendsTutorialOkButton).onClick += NoFriendsTutorialOkButtonOnTap;

		m_MapSelector.OnMapSelected += HandleOnMapSelected;
		m_MapSelector.OnWeatherSelected += HandleOnWeatherSelected;
		m_CoinsHud.m_Target = gameObject;

		NinjumpAPI.OnSessionExpired += HandleOnSessionExpired;
	}

	/// <summary>
	/// Shows the server popup itself when the game server is unavailable and returns false.
	/// </summary>
	private bool CanProceedToGame()
	{
		if(!NinjumpAPI.IsServerAvailable)
		{
			ShowCustomServerUnavailablePopup();
			return false;
		}
		
		return true;	
	}

	/// <summary>
	/// Resolves missing card info by power type. Each locked card shows its unlock level and hides
	/// its count. The buy button is hidden only when every card is locked; e.g. with six cards, six
	/// locked hides it and five locked keeps it.
	/// </summary>
	private void CheckUnlockedCards() 
	{
		int numCardsLocked = 0;
		foreach(LobbyCardItem card in m_SpecialPowers) 
		{
			if(card.m_CardInfo == null) 
			{
				card.m_CardInfo = CardManager.GetCardByPowerType(card.m_PowerType);
			}
			if(card.m_CardInfo.IsUnlocked) 
			{
				card.m_LockedStatus.SetActive(false);
			} 
			else 
			{
				card.m_CardCount.transform.parent.gameObject.SetActive(false);
				card.m_LockedStatus.SetActive(true);
				card.m_LockedLabel.text = string.Format("{0}", card.m_CardInfo.UnlockLevel);
				numCardsLocked++;
			}
		}
		if(numCardsLocked == m_SpecialPowers.Count) 
		{
			m_BuyCardsButton.SetActive(false);
		}
	}
	
	private void ShowCardSelectTutorial()
	{
		m_CardSelectPopup.SetActive(true);
	}
	
	/// <summary>
	/// Closing the card tutorial starts the random game that Start did not begin for the tutorial
	/// path.
	/// </summary>
	private void CardSelectOkButtonOnTap(GameObject go)
	{
		m_CardSelectPopup.SetActive(false);
		JuneNetworking.PlayRandomGame();
	}

	/// <summary>
	/// For the local player the null and empty checks are skipped and m_MyPlayerWidget is used. For
	/// others, a null player or empty message does nothing. No matching widget also does nothing.
	/// </summary>
	public void ShowBubbleMessage(PhotonPlayer player, string message, bool isMyPlayer = false, GameObject tauntButton = null)
	{
		if(!isMyPlayer)
		{
			if(player == null || string.IsNullOrEmpty(message)) return;	
		}

		var playerWidget = isMyPlayer ? m_MyPlayerWidget : GetPlayerWidgetByPhotonPlayer(player);

		if(playerWidget == null) return;

		playerWidget.m_SpeechBubble.ShowSpeechBubble(message, tauntButton);
	}

	/// <summary>
	/// The bubble is shown locally first; the taunt is sent to others only while in a room and
	/// while NetManager exists, so taunts before joining stay local.
	/// </summary>
	void ShowSpeech(string message, bool isMyPlayer = false, GameObject tauntButton = null)
	{
		ShowBubbleMessage(PhotonNetwork.player, message, isMyPlayer, tauntButton);
		if(PhotonNetwork.inRoom && null != NetManager.instance) NetManager.instance.SendTauntForLobby(message, PhotonNetwork.player);
	}

	/// <summary>
	/// Each taunt button logs its own event tagged with the race type, then shows the profile's
	/// taunt of that kind, passing the button so the bubble can use it.
	/// </summary>
	void GreetingsTauntButtonsOnTap(GameObject go)
	{
		GameEvents.LogEvent("Lobby-TauntGreet", new Dictionary<string, string>{
			{"VIA", GameManager.Instance.m_RaceType}
		});
		
		ShowSpeech(PlayerProfile.TauntGreet.Taunt, true, go);
	}
	
	void FarewellTauntButtonsOnTap(GameObject go)
	{
		GameEvents.LogEvent("Lobby-TauntFarewellt", new Dictionary<string, string>{
			{"VIA", GameManager.Instance.m_RaceType}
		});
		
		ShowSpeech(PlayerProfile.TauntFarewell.Taunt, true, go);
	}
	
	void BragTauntButtonsOnTap(GameObject go)
	{
		GameEvents.LogEvent("Lobby-TauntBrag", new Dictionary<string, string>{
			{"VIA", GameManager.Instance.m_RaceType}
		});
		
		ShowSpeech(PlayerProfile.TauntBrag.Taunt, true, go);
	}
	
	void InsultTauntButtonsOnTap(GameObject go)
	{
		GameEvents.LogEvent("Lobby-TauntInsult", new Dictionary<string, string>{
			{"VIA", GameManager.Instance.m_RaceType}
		});
		
		ShowSpeech(PlayerProfile.TauntInsult.Taunt, true, go);
	}

  	/// <summary>
  	/// Static event handlers must be removed here; otherwise the managers would keep calling into a
  	/// destroyed lobby.
  	/// </summary>
  	private void OnDestroy() {		
  		JuneNetworkingManager.OnJuneLobbyJoined -= OnJuneLobbyJoined;
		JuneNetworkingManager.OnJuneCreatedRoom -= OnJuneCreatedRoom;
		JuneNetworkingManager.OnJuneJoinedRoom -= OnJuneJoinedRoom;
		JuneNetworkingManager.OnJuneJoinRoomFailed -= OnJuneJoinRoomFailed;
		JuneNetworkingManager.OnJuneDisconnected -= OnJuneDisconnected;

		NinjumpAPI.OnSessionExpired -= HandleOnSessionExpired;
  	}

	/// <summary>
	/// Sizes both grids from the background width. For width 1260, player cells are 300 wide and
	/// the grid sits at x 63; both tween ends get that x, so the slide-in only moves on y and z.
	/// The boost grid gets the width left between the arrows: with arrow x 40 and width 40 the
	/// margin is 60, leaving 1140 and cells of about 181.
	/// </summary>
	private void AdjustGridPositions()
	{
		m_PlayersGrid.cellWidth = m_BackgroundTexture.width / 4.2f;
		m_PlayersGrid.Reposition();
		
		Vector3 pos = m_PlayersGrid.transform.localPosition;
		pos.x = m_BackgroundTexture.width * 0.05f;
		m_PlayersGrid.transform.localPosition = pos;
		TweenPosition tweenPos = m_PlayersGrid.GetComponent<TweenPosition>();
		Vector3 from = tweenPos.from;
		from.x = pos.x;
		tweenPos.from = from;
		from = tweenPos.to;
		from.x = pos.x;
		tweenPos.to = from;
		
		float boostGridWidth = m_BackgroundTexture.width - (m_BoostGridLeftArrow.transform.localPosition.x + m_BoostGridLeftArrow.width * 0.5f) * 2;
		
		m_BoostCardGrid.cellWidth = boostGridWidth / 6.3f;
		m_BoostCardGrid.Reposition();
	}

	private void AdjustTauntButtonsScale()
	{
		m_TauntsGrid.GetComponent<TweenPosition>().PlayForward();
	}

	/// <summary>
	/// Used when a friends-race host leaves. The room is left before the popup appears, and
	/// FriendRoomClosed makes OK leave the lobby; the room id is logged as "NA" without an invite.
	/// </summary>
	private void ShowRoomClosed(string errorMessage) {
		FriendRoomClosed = true;
		DisconnectFromRoom();
		RoomClosedPopupShown = true;
		GameEvents.LogEvent("FriendRace-HostLeft", new Dictionary<string, string> {{"RoomId", (GameInvite != null)?GameInvite.RoomName:"NA"}});
		ShowNativePopup("Host_left", Messeges.GAME_CLOSED_HEADER, errorMessage, Messeges.OK, string.Empty, AlertPopupCallback);
	}

	/// <summary>
	/// Opens the selector on the level currently chosen for the room.
	/// </summary>
	private void ChangeMapButtonClicked(GameObject go)
	{
		m_MapSelector.Show(false, m_SelectedLevelNumber);
	}

	/// <summary>
	/// Choosing a map applies it and closes the selector, while a weather choice applies the level
	/// but keeps the selector open.
	/// </summary>
	void HandleOnMapSelected(int selectedLevelNumber)
	{
		SelectMap(selectedLevelNumber);
		m_MapSelector.Hide();
	}

	void HandleOnWeatherSelected(int selectedLevelNumber)
	{
		SelectMap(selectedLevelNumber);
	}

	/// <summary>
	/// Writes the level into the room properties through NetManager, which must exist. The map
	/// label changes only in a friends race, and the background always follows the new level.
	/// </summary>
	void SelectMap(int selectedLevelNumber)
	{
		m_SelectedLevelNumber = selectedLevelNumber;
		NetManager.instance.SetCurrentLevelInRoomProperties(m_SelectedLevelNumber);

		if(m_LobbyState == JuneLobbyState.FriendsRace) m_MapName.text = ScriptLocalization.Get(LevelManager.GetLevelInfoByLevelNumber(m_SelectedLevelNumber).Name);
    
		m_WeatherBackground.SetBackgroundForCurrentWeather(true, m_SelectedLevelNumber);
	}

	/// <summary>
	/// Takes slot 0 as the local player. If no front skeleton exists for the current character the
	/// method stops early: the slot stays assigned but gets no animation, name or picture.
	/// </summary>
	private void SetCharacter()
	{	
		m_MyPlayerWidget = m_ConnectedPlayerNames[0];

		// Get Skeleton Data
		SkeletonDataAsset skeletonData = AssetManager.Instance.GetSkeletonDataForFrontCharacter(PlayerProfile.CurrentCharacter.CharacterAtlas);
		if(null == skeletonData)
		{
			Util.Log("[NetworkController] Front Skeleton data not found for " + PlayerProfile.CurrentCharacter.CharacterAtlas);
			return;
		}

		// Replace Skeleton Data
		SkeletonAnimation playerAnimation = m_MyPlayerWidget.m_PlayerCharacter.GetComponent<SkeletonAnimation>();
		playerAnimation.skeletonDataAsset = skeletonData;
		playerAnimation.Reset();

		// The saved colour code wins; without one the character's default colour is applied.
		if(!string.IsNullOrEmpty(PlayerProfile.CurrentCharacterColor)) PlayerProfile.CurrentCharacter.SetCharacterColor(playerAnimation.skeleton, Util.GetColorByCode(PlayerProfile.CurrentCharacterColor));
		else PlayerProfile.CurrentCharacter.SetCharacterColor(playerAnimation.skeleton, Util.GetColorByCode(PlayerProfile.CurrentCharacter.DefaultCharacterColorValue));
		
		playerAnimation.state.SetAnimation(0, "Front", true);
		
		m_MyPlayerWidget.m_PlayerName.text = PlayerProfile.PlayerName;
		m_MyPlayerWidget.m_Particles.SetActive(false);
		m_MyPlayerWidget.m_fbPic.DisplayImage(PlayerProfile.AvatarPictureURL);

		// Marks the slot as taken so RefreshPodium never seats another player on it.
		m_MyPlayerWidget.m_bPodiumOccupied = true;
	}

	/// <summary>
	/// When the podium slide-in finishes, the idle particles on the local slot are swapped for that
	/// character's appear effect.
	/// </summary>
	private void ShowPlayersGrid()
	{
		TweenPosition tp = m_PlayersGrid.GetComponent<TweenPosition>();
		tp.AddOnFinished(delegate() { DisableParticlesOf(m_MyPlayerWidget.m_Particles); EnableParticlesOf(GetCharacterAppearParticles(m_MyPlayerWidget.m_SpawnParticlesParent, PlayerProfile.CurrentCharacter.CharacterAtlas)); });
		tp.PlayForward();
	}
	
	/// <summary>
	/// An invalid session shows the no-connection popup and skips all lobby setup below.
	/// </summary>
	private void InitiateQuickRaceLobby()
	{
		if(!NinjumpAPI.IsSessionValid) {
			ShowNoConnectionPopup();
			return;
		}
		
		m_CoinsHud.Refresh();
		m_CoinsHud.m_Coins.text = PlayerProfile.Coins.ToString();
		
		m_LobbyState = JuneLobbyState.QuickRace;
		HideCoinsHud();
		GameManager.Instance.m_RaceType = "q";
		IsInvitedGame = false;
		m_Status.gameObject.SetActive(true);
		
		ShowPlayersGrid();
		ShowSpeicalPowers();
		// Arriving from the card tutorial scene shows the card selection popup once and clears the
		// marker; its OK button then starts the random game.
		if(June.SceneManager.VIA_SCENE == "PodiumCardTutorial")
		{
			ResetPodium();
			ShowCardSelectTutorial();
			June.SceneManager.VIA_SCENE = string.Empty;
		}
		InitializeMultiplayer();
	}
	
	/// <summary>
	/// A client that is already master of a room picks a random level and writes it to the room.
	/// Every podium slot other than the local one gets idle particles, and the friend list is
	/// filled and refreshed before multiplayer setup.
	/// </summary>
	private void InitiateFriendsLobby()
	{
		GameManager.Instance.m_RaceType = "f";

		if (PhotonNetwork.isMasterClient && PhotonNetwork.room != null && null != NetManager.instance) 
		{
			m_SelectedLevelNumber = GameManager.Instance.GetRandomLevelToPlay();
			NetManager.instance.SetCurrentLevelInRoomProperties(m_SelectedLevelNumber);
			m_WeatherBackground.SetBackgroundForCurrentWeather(false, m_SelectedLevelNumber);
		}
		
		m_CoinsHud.Refresh();
		m_CoinsHud.m_Coins.text = PlayerProfile.Coins.ToString();
		
		m_LobbyState = JuneLobbyState.FriendsRace;
		HideCoinsHud();
		
		ShowPlayersGrid();
		
		ResetPodium();
		foreach(ConnectedPlayersWidget other in m_ConnectedPlayerNames)
		{
			if(other.m_PlayerCharacter.tag != "Player")
			{
				EnableParticlesOf(other.m_Particles);
			}
		}

		m_FriendsPanel.PopulateFriends();
		m_FriendsPanel.RefreshFriendsList();
		
		InitializeMultiplayer();
	}
	
	private void ShowNoFriendsTutorial()
	{
		m_NoFriendsTutorial.SetActive(true);
	}
	
	private void NoFriendsTutorialOkButtonOnTap(GameObject go)
	{
		m_NoFriendsTutorial.SetActive(false);
	}
	
	private void FBIntroCloseButtonOnTap(GameObject go)
	{
		m_FBIntroPopup.SetActive(false);
		ShowNoFriendsTutorial();
	}
	
	/// <summary>
	/// Every login outcome ends by closing the intro, which also shows the no-friends tutorial.
	/// Found links the existing player and re-initialises the API first. Unlinked asks the server
	/// to link and marks success only if it agrees. Mismatch and Failed show a popup, and Mismatch
	/// also logs out.
	/// </summary>
	private void FBIntroLoginButtonOnTap(GameObject go)
	{
		if(!GameHubManager.Facebook.IsLoggedIn) {
			GameHubManager.Facebook.Login((GameHubState state) => {
				if(state == GameHubState.Success) {
					FBIntroCloseButtonOnTap(null);
					GameEvents.LogEvent("Facebook-Connected-Successfully", new Dictionary<string, string>{{"VIA", June.SceneManager.CurrentScene}});
				} else if (state == GameHubState.Found) {
					PlayerProfile.SetUserDetails(GameHubManager.Facebook.AssociatedPlayer.Name);
					NinjumpAPI.Init(MonobehaviourExtensions.VerifyCallback<bool>(this, (bool status) => {
						FBIntroCloseButtonOnTap(null);
					}));
				} else if (state == GameHubState.Unlinked) {
					NinjumpAPI.UpdateFacebook(MonobehaviourExtensions.VerifyCallback<bool, string>(this, (bool status, string error) => {
						if(status) GameHubManager.Facebook.UpdateState(GameHubState.Success);
						FBIntroCloseButtonOnTap(null);
					}));
				} else if (state == GameHubState.Cancel) {
					FBIntroCloseButtonOnTap(null);
				} else if (state == GameHubState.Mismatch) {
					ShowNativePopup(string.Empty, Messeges.Facebook, Messeges.This_Facebook_Id_is_already_associated_with_another_account__Please_login_from_Settings_, Messeges.OK, string.Empty, null);
					GameHubManager.Facebook.Logout();
					FBIntroCloseButtonOnTap(null);
				} else if (state == GameHubState.Failed) {
					ShowNativePopup(string.Empty, Messeges.Facebook, Messeges.Facebook_Login_failed_, Messeges.OK, string.Empty, null);
					FBIntroCloseButtonOnTap(null);
				}
			});
		} else {
			FBIntroCloseButtonOnTap(null);
		}
	}
	
	/// <summary>
	/// Sets the invite mode's UI. The lobby state is already InvitedGame when Start calls this, and
	/// the race type becomes "f".
	/// </summary>
	private void InitializeInvitedGame(string roomName)
	{
		IsInvitedGame = true;
		m_CoinsHud.Refresh();
		m_CoinsHud.m_Coins.text = PlayerProfile.Coins.ToString();
		
		GameManager.Instance.m_RaceType = "f";
		m_Status.gameObject.SetActive(true);

		ShowPlayersGrid();
		ShowSpeicalPowers();
		InitializeMultiplayer();		
	}
	
	/// <summary>
	/// Needs NetManager.instance to exist, since it registers this controller first. It refreshes
	/// the card items and podium for whatever room state is current. When already in a room as
	/// master, four or more players start at once; otherwise the Go button appears.
	/// </summary>
	private void InitializeMultiplayer()
	{
		NetManager.instance.RegisterNetworkController(this);
		ResetPodium();

		// After a failed join the status keeps the error text set by OnJuneJoinRoomFailed instead
		// of the per-state message.
		if(!m_CouldntJoinRoom)
		{
			switch(m_LobbyState) 
			{
				case JuneLobbyState.QuickRace:
					m_Status.text = Messeges.SEARCHING_FOR_GAME;
					break;
				case JuneLobbyState.InvitedGame:
					if(GameInvite != null)
					{
						m_Status.text = string.Format(Messeges.JOINING_GAME_FORMAT, GameInvite.SenderName); 
					}
					else
					{
						m_Status.text = string.Empty;
					}
					break;
				case JuneLobbyState.FriendsRace:
					m_Status.text = PhotonNetwork.inRoom? Messeges.WAITING_FOR_PLAYERS: Messeges.CREATING_GAME;
					break;
				default:
					break;
			}
		}
		
		m_Status.gameObject.SetActive(true);
		
		if (PhotonNetwork.room != null && m_LobbyState == JuneLobbyState.FriendsRace)
		{
			m_SelectedLevelNumber = NetManager.instance.GetCurrentLevelNumberFromRoom();
			ShowFriendsPanel();
		}

		// Keeps the device awake while waiting in the lobby; nothing here sets it back.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Each card is re-read from CardManager, shown with its full count and marked unequipped;
		// cards not owned are disabled.
		foreach(LobbyCardItem card in m_SpecialPowers)
		{
			CardInfo cardInfo = CardManager.GetCardByPowerType(card.m_PowerType);
			card.m_CardInfo = cardInfo;
			card.m_CardIcon.spriteName = cardInfo.Icon;

			card.m_CardCount.text = string.Format("{0}", cardInfo.Count);
			card.IsEquipped = false;

			if(!cardInfo.IsOwned)
			{
				card.Disable();
			}
		}
		
		foreach(ConnectedPlayersWidget other in m_ConnectedPlayerNames)
		{
			if(other != m_MyPlayerWidget)
			{
				EnableParticlesOf(other.m_Particles);
			}
		}
		
		if(PhotonNetwork.room != null)
		{
			RefreshPodium();

			// With four or more players the master starts without a tap, passing null so no
			// analytics event is logged.
			if(PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length >= 4)
			{
				StartGameClicked(null);
			}
			else if(PhotonNetwork.isMasterClient)
			{
				m_StartGameButton.SetActive(true);
			}
		}		
	}

	/// <summary>
	/// Slides in the friend list and map controls and shows the room's map name. The no-friends
	/// tutorial appears only on the first friends visit and only when the friend list is null or
	/// empty; that visit is then marked done.
	/// </summary>
	private void ShowFriendsPanel()
	{
		m_Status.GetComponent<TweenPosition>().PlayForward();
		m_FriendsSelectionContent.GetComponent<TweenPosition>().method = UITweener.Method.BounceIn;
		m_FriendsSelectionContent.GetComponent<TweenPosition>().PlayForward();
		
		//Show MapName
        m_MapNameAnchor.SetActive(true);
		m_ChangeMapButton.GetComponent<TweenPosition>().PlayForward();

		m_MapName.text = ScriptLocalization.Get(NetManager.instance.GetCurrentMapDisplayName());

		if(PlayerProfile.IsFriendsFirstTime)
		{
			if(NinjumpAPI.Friends == null || NinjumpAPI.Friends.Count == 0) 
			{
				PlayerProfile.IsFriendsFirstTime = false;
				ShowNoFriendsTutorial();
			}
		}
	}

	/// <summary>
	/// The exit uses a linear 0.3 second tween instead of the bounce used on entry.
	/// </summary>
	private void HideFriendsPanel()
	{
		m_Status.GetComponent<TweenPosition>().PlayReverse();
		m_FriendsSelectionContent.GetComponent<TweenPosition>().method = UITweener.Method.Linear;
		m_FriendsSelectionContent.GetComponent<TweenPosition>().duration = 0.3f;
		m_FriendsSelectionContent.GetComponent<TweenPosition>().PlayReverse();

		m_ChangeMapButton.GetComponent<TweenPosition>().PlayReverse();
	}

	private void ShowSpeicalPowers()
	{		
		m_SpecialPowersScrollContent.GetComponent<TweenPosition>().PlayForward();
		m_BuyCardsButton.GetComponent<TweenPosition>().PlayForward();
		m_CoinsHud.AnimateIn();
		
		EnableSpecialPowers();
	}
	
	private void HideSpecialPowers()
	{
		m_SpecialPowersScrollContent.GetComponent<TweenPosition>().PlayReverse();
		m_BuyCardsButton.GetComponent<TweenPosition>().PlayReverse();
		m_CoinsHud.AnimateOut();
	}

	/// <summary>
	/// A null or empty message falls back to the purchase verification text.
	/// </summary>
	private void ShowPurchaseLoading(string message = null)
	{
		if(string.IsNullOrEmpty(message)) message = Messeges.VERIFYING_PURCHASE_MESSAGE;
		PurchaseLoadingLabel.text = message;
		PurchaseLoading.SetActive(true);
	}

	private void HidePurchaseLoading()
	{
		PurchaseLoading.SetActive(false);
	}
	
	/// <summary>
	/// A positive answer leaves the lobby only when the session is invalid or the friend room
	/// closed; otherwise the popup just closes.
	/// </summary>
	private void AlertPopupCallback(bool response)
	{
		if(response)
		{
			if(!NinjumpAPI.IsSessionValid || FriendRoomClosed)
			{
				BackButtonClicked(null);
			}
		}
	}
	
	private void DisconnectedPopupCallback(bool status)
	{
		BackButtonClicked(null);
	}
	
	/// <summary>
	/// Yes opens the coin store through the HUD. No leaves the lobby unless the jade trade popup is
	/// pending. The pending flag is cleared either way.
	/// </summary>
	private void GetMoreCoinsOnTap(bool response)
	{
		Util.Log("GetMoreCoinsOnTap: " + response);
		if(response) 
		{
			m_CoinsHud.AddCurrencyButtonOnTap(null);
		} 
		else if(!m_BuyCardCoinsAlertShown)
		{
			BackButtonClicked(null);
		}
		m_BuyCardCoinsAlertShown = false;
	}

	/// <summary>
	/// Runs 2 seconds after a pack purchase, in step with the small-card animations: the buy button
	/// returns and every card count is re-read.
	/// </summary>
	private void RePopulateCardsGrid()
	{
		m_BuyCardsButton.SetActive(true);
		
		foreach(LobbyCardItem card in m_SpecialPowers)
		{
			card.RefreshCount();
		}
	}
	
	private void HideCardsAnimation()
	{
		Destroy(m_LobbyCardsAnimation);
	}
	
	/// <summary>
	/// Waits, then plays every TweenScale on the object together.
	/// </summary>
	private IEnumerator AnimateSmallCard(GameObject go, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		TweenScale[] scales = go.GetComponents<TweenScale>();
		foreach (var sca in scales) 
		{
			sca.PlayForward();
		}
	}
	
	/// <summary>
	/// Expects every name passed to match a card in m_SpecialPowers.
	/// </summary>
	private GameObject GetCardObjectByName(string cardName)
	{
		return Util.FirstOrDefault<LobbyCardItem>(m_SpecialPowers, c => c.m_CardInfo.Name == cardName ).gameObject;
	}
	
	/// <summary>
	/// Only the host of a friends race with a room name and at least one invite withdraws the
	/// invites for that room.
	/// </summary>
	private void RemoveRaceRequests()
	{
		if(PhotonNetwork.isMasterClient && GameManager.Instance.m_RaceType == "f" && !string.IsNullOrEmpty(JuneNetworkingManager.RoomName) && m_FriendsPanel.m_InvitedUserNames.Count > 0)
		{
			PhotonChatManager.RemoveRaceRequest(m_FriendsPanel.m_InvitedUserNames, JuneNetworkingManager.RoomName);
		}	
	}

	/// <summary>
	/// Invites are withdrawn first, while the room name and master status are still those of this
	/// room. The NetManager object is then destroyed, and the countdown, retry and bot timers are
	/// cancelled so none of them fires after leaving. Race type "n" marks that no race is active.
	/// </summary>
	private void DisconnectFromRoom() {
		RemoveRaceRequests();
		JuneNetworkingManager.LeaveRoom(null);
		GameObject g = GameObject.Find("NetManager");
		if(g != null)
		{
			Destroy(g);
		}
		
		if(June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
		{
			June.SceneManager.SceneAttributes.Remove("GameInvite");
		}
		
		m_PlayerGotDisconnected = true;
		CancelInvoke("GameStarting");
		CancelInvoke("StartGameCounter");
		m_BackButton.SetActive(true);
		GameManager.Instance.m_RaceType = "n";
		CancelInvoke("CheckIfNoPlayersConnected");
		
		PushNotificationManager.ClearRoomOptions();
	}
	
	/// <summary>
	/// A null argument means a code path such as a popup or a disconnect, logged as "ServerDC"; a
	/// button object means a tap, logged as "Back". m_UserTappedBackbutton is set before
	/// disconnecting so the disconnect callbacks this causes do not raise the disconnection popup.
	/// </summary>
	private void BackButtonClicked(GameObject go = null)
	{
		CancelInvoke("ShowBackButton");

		if(null == go) GameEvents.LogEvent("Race-Lobby-Exit", new Dictionary<string, string>{{"Exit", "ServerDC"}, {"Type", GameManager.Instance.m_RaceType}} );
		else GameEvents.LogEvent("Race-Lobby-Exit", new Dictionary<string, string>{{"Exit", "Back"}, {"Type", GameManager.Instance.m_RaceType}} );

		if(null != go && GameManager.Instance.m_RaceType == "f")
		{
			GameEvents.LogEvent("FriendRace-LobbyBackTap", new Dictionary<string, string> {
				{"RoomId", JuneNetworkingManager.RoomName},
				{"InvtOn", m_FriendsPanel.m_InvitedUserNames_Online.Count.ToString()},
				{"InvtOff", m_FriendsPanel.m_InvitedUserNames_Offline.Count.ToString()},
				{"JoinOn", m_FriendsPanel.m_JoinedUserNames_Online.Count.ToString()},
				{"JoinOff", m_FriendsPanel.m_JoinedUserNames_Offline.Count.ToString()}});
		}
		
		m_UserTappedBackbutton = true;
		m_FriendsPanel.m_Deactivated = true;
		DisconnectFromRoom();
		
		June.SceneManager.PopScene(false);
	}

	/// <summary>
	/// Runs only while the back button is visible: it hides Go and back and keeps the status shown,
	/// making a second call harmless.
	/// </summary>
	void DisableButtons()
	{	
		if(m_BackButton.activeInHierarchy)
		{
			m_StartGameButton.SetActive(false);
			m_Status.gameObject.SetActive(true);
			m_BackButton.SetActive(false);
		}
	}
	
	/// <summary>
	/// A null argument is an automatic start, so no analytics are logged. Four or more players
	/// start the counter now. A friends race with one player leaves its room and falls back to a
	/// quick race through OnCreatedRoomLeft. Any other case opens the room to others and bots; e.g.
	/// a friends race with 2 players takes that last branch.
	/// </summary>
	private void StartGameClicked(GameObject go) 
	{
		if(null != go)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add("Type", RaceType.RaceTypeFullStringWithType(GameManager.Instance.m_RaceType));
			dict.Add("Players", PhotonNetwork.playerList.Length.ToString());
			GameEvents.LogEvent("Race-Lobby-Go", dict);

			if(null != go && GameManager.Instance.m_RaceType == "f")
			{
				dict = new Dictionary<string, string>();
				dict.Add("RoomId", JuneNetworkingManager.RoomName);
				dict.Add("InvtOn", m_FriendsPanel.m_InvitedUserNames_Online.Count.ToString());
				dict.Add("InvtOff", m_FriendsPanel.m_InvitedUserNames_Offline.Count.ToString());
				dict.Add("JoinOn", m_FriendsPanel.m_JoinedUserNames_Online.Count.ToString());
				dict.Add("JoinOff", m_FriendsPanel.m_JoinedUserNames_Offline.Count.ToString());
				dict.Add("Players", PhotonNetwork.playerList.Length.ToString());
				GameEvents.LogEvent("FriendRace-LobbyRaceTap", dict);
			}
		}
		
		m_GameStartInitiated = true;
		
		if(PhotonNetwork.playerList.Length >= 4)
		{	
			StartGameCounter();
			GameManager.Instance.m_AloneFriendRaceAttemptCount = 0;
		}
		else if(m_LobbyState == JuneLobbyState.FriendsRace && PhotonNetwork.playerList.Length == 1)
		{
			DisableButtons();
			GameManager.Instance.m_StartingFriendRaceAlone = true;
			GameManager.Instance.m_AloneFriendRaceAttemptCount++;
			m_Status.text = ScriptLocalization.Get("Leaving created friends room...");
			JuneNetworkingManager.LeaveRoom(OnCreatedRoomLeft);
			RemoveRaceRequests();
		}
		else
		{
			OpenRoomForOthers();
			DisableButtons();
			GameManager.Instance.m_AloneFriendRaceAttemptCount = 0;
		}
		
		// A friends race swaps the friend list for the card panel once the start is requested.
		if(m_LobbyState == JuneLobbyState.FriendsRace)
		{
			HideFriendsPanel();
			ShowSpeicalPowers();
		}
	}

	/// <summary>
	/// Stops the pending bot check and opens the room. It sets "ba" to 1, which clients watch in
	/// OnPhotonCustomRoomPropertiesChanged to show searching pictures, and marks the race open.
	/// StartGameCounter is then scheduled in 10 seconds, with the wait time starting at 10.
	/// </summary>
	private void OpenRoomForOthers()
	{
		CancelInvoke("CheckIfNoPlayersConnected");
		PhotonNetwork.room.open = true;
		PhotonNetwork.room.visible = true;
		Util.Log("Opening room for otehr players and bots - " + PhotonNetwork.playerList.Length);
		Hashtable customRoomProperties = PhotonNetwork.room.customProperties;
		customRoomProperties["ba"] = 1;
		customRoomProperties["O"] = JuneNetworking.OPEN_RACE;
		PhotonNetwork.room.SetCustomProperties(customRoomProperties, null, false);
		m_Status.text = Messeges.WAITING_FOR_PLAYERS_TO_JOIN;
		ShowFBPicSearchAnimation();
		Invoke("StartGameCounter", 10f);
		m_PlayerWaitTime = 10f;
	}

	/// <summary>
	/// Resets the join flags so the next OnJuneLobbyJoined enters a room again, then searches for a
	/// quick race.
	/// </summary>
	private void OnCreatedRoomLeft()
	{
		GameManager.Instance.m_RaceType = "q";
		m_LobbyState = JuneLobbyState.QuickRace;
		IsInvitedGame = false;
		m_EnterRoomCalled = false;
		m_GameStartInitiated = false;
		m_BackButton.SetActive(true);
		m_Status.text = ScriptLocalization.Get("Searching for a game...");
		ShowFBPicSearchAnimation();
		JuneNetworkingManager.JoinQuickRace();
	}

	/// <summary>
	/// Cancels any pending copy of itself first. With one player or fewer it retries every 5
	/// seconds until the wait reaches 30, then gives up; otherwise it closes the room and hands the
	/// end time to NetManager.
	/// </summary>
	private void StartGameCounter()
	{
		CancelInvoke("StartGameCounter");
		
		// If no players connected stop the game from happening.
		if(PhotonNetwork.playerList.Length <= 1)
		{
			if(m_PlayerWaitTime >= 30f)
			{
				DisconnectFromRoom();
				DisconnectionPopupShown = true;
				ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
			}
			else
			{
				m_BackButton.SetActive(true);
				m_PlayerWaitTime += 5f;
				Invoke("StartGameCounter", 5f);
			}
			return;
		}

		// The room is closed and hidden so nobody joins during the countdown.
		DisableButtons();
		PhotonNetwork.room.open = false;
		PhotonNetwork.room.visible = false;

		// E.g. PhotonNetwork.time 500 gives 506; if the first recorded drop was 3 or more seconds
		// ago it becomes 503.
		double counterTime = PhotonNetwork.time + COUNTER_TIME_IN_LOBBY;
		if(FirstPlayerDisconnectedTime >= 3f)
			counterTime -= 3d;

		Util.Log("[NetworkController] StartGameCounter for: " + (counterTime - PhotonNetwork.time));

		if(null != NetManager.instance)
			NetManager.instance.ShowGameStartingCountDown(counterTime);
	}

	/// <summary>
	/// Each tick shows the remaining count, lowers it and schedules the next tick at
	/// m_GameStartTime / 5. With 5 seconds, "5" to "1" appear one second apart. After showing 3 the
	/// buy button and any popup are hidden. Reaching 0 schedules the back button and the
	/// instantiation check 5 seconds out, and the master instantiates players at once.
	/// </summary>
	public void GameStarting()
	{
		CancelInvoke("GameStarting");

		if(m_BackButton.activeInHierarchy)
		{
			m_StartGameButton.SetActive(false);
			m_Status.gameObject.SetActive(true);
			m_BackButton.SetActive(false);
		}
		
		if(m_GameStartCounter > 0)
		{
			if(PlayerLevelManager.GetUnlockLevelForFirstCard() > PlayerLevelManager.CurrentPlayerLevel.Level)
			{
				m_Status.text = string.Format(ScriptLocalization.Get("Game Starting in {0}"), m_GameStartCounter);
			}
			else
			{
				m_Status.text = string.Format(ScriptLocalization.Get("Select cards, Game Starting in {0}"), m_GameStartCounter);
			}
			
			m_GameStartCounter--;
			// The tick scheduled just before the count hits 0 still fires and schedules the check
			// again; CheckAndStartPlayerInstantiation cancels pending copies of itself when it
			// runs.
			Invoke("GameStarting", (float) m_GameStartTime / 5f);

			if(m_GameStartCounter == 0)
			{
				Invoke("ShowBackButton", 5f);

				if(PhotonNetwork.isMasterClient && null != NetManager.instance)
					NetManager.instance.InstantiatePlayers();
			}
		}
		
		if(m_GameStartCounter == 2)
		{
			m_BuyCardsButton.SetActive(false);
			if(m_Popup.gameObject.activeInHierarchy)
			{
				m_Popup.gameObject.SetActive(false);
			}
		}
		
		if(m_GameStartCounter == 0)
		{
			Invoke("CheckAndStartPlayerInstantiation", 5f);
		}
	}
	
	/// <summary>
	/// Acts as a master fallback: if instantiation has not started and at least two players remain,
	/// it starts it. It then arms CheckIfStuckAndTimeout for 10 seconds later, which no other
	/// method here cancels.
	/// </summary>
	private void CheckAndStartPlayerInstantiation()
	{
		CancelInvoke("CheckAndStartPlayerInstantiation");
		Util.Log("CheckAndStartPlayerInstantiation: " + m_PlayerInstantiationStarted);
		if(PhotonNetwork.isMasterClient && !m_PlayerInstantiationStarted && PhotonNetwork.playerList.Length >= 2 && null != NetManager.instance)
		{
			NetManager.instance.InstantiatePlayers();
		}
		Invoke("CheckIfStuckAndTimeout", 10f);
	}
	
	/// <summary>
	/// Leaves the room and shows the disconnection popup; the popup's OK leaves the lobby.
	/// </summary>
	private void CheckIfStuckAndTimeout()
	{
		CancelInvoke("CheckIfStuckAndTimeout");
		DisconnectFromRoom();
		DisconnectionPopupShown = true;
		ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
	}
	
	void ShowBackButton()
	{
		CancelInvoke("ShowBackButton");
		m_BackButton.SetActive(true);
	}

	/// <summary>
	/// Restores the countdown to 5 ticks, records the first drop time, reopens the room for a
	/// master and puts the UI back into waiting. In a friends race under four players the friend
	/// list is maximised so the host can invite more.
	/// </summary>
	public void ResetGameStartCounter()
	{
		Util.Log("[NetworkController] FirstPlayerDisconnectedTime: " + FirstPlayerDisconnectedTime);
		CancelInvoke("GameStarting");
		CancelInvoke("ShowBackButton");

		m_GameStartCounter = 5;
		m_GameStartTime = 0;

		if(FirstPlayerDisconnectedTime == 0f)
		{
			// The setter ignores this value and stores Time.time itself, and only if nothing was
			// recorded yet.
			FirstPlayerDisconnectedTime = Time.time;			
		}

		m_GameStartInitiated = false;
		m_Status.gameObject.SetActive(true);
		m_BackButton.SetActive(true);
		
		m_Status.text = Messeges.WAITING_FOR_PLAYERS_TO_JOIN;
		
		if(PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.room.open = true;
			PhotonNetwork.room.visible = true;

			if(GameManager.Instance.m_RaceType == "f" && PhotonNetwork.playerList.Length < 4)
			{
				m_FriendsPanel.MaximizePopup();
			}
		}
	}

	//Particles
	private void EnableParticlesOf(GameObject obj)
	{
		obj.SetActive(true);
		ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
		
		for (int i = 0; i < particles.Length; i++) 
		{
			particles[i].Play();
		}
	}
	
	/// <summary>
	/// Stops the systems but leaves the object active.
	/// </summary>
	private void DisableParticlesOf(GameObject obj)
	{
		ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
		
		for (int i = 0; i < particles.Length; i++) 
		{
			particles[i].Stop();
		}
	}

	/// <summary>
	/// Finds the slot by Photon ID and empties it: idle particles come back, power sprites and
	/// picture are cleared. In a friends or invited game the picture stays hidden; otherwise a
	/// searching picture starts, except on the local slot.
	/// </summary>
	public void RemovePlayerFromPodium(PhotonPlayer player)
	{
		foreach(ConnectedPlayersWidget w in m_ConnectedPlayerNames)
		{
			if(w.sourceObject != null && w.sourceObject.ID == player.ID)
			{
				w.sourceObject = null;
				w.m_bPodiumOccupied = false;
				w.m_PlayerCharacter.SetActive(false);
				w.m_PlayerName.gameObject.SetActive(false);
				w.m_PlayerCharacter.gameObject.SetActive(false);
				w.m_MyIndicator.SetActive(false);
				w.m_Particles.SetActive(true);
				EnableParticlesOf(w.m_Particles);
				
				ParticleSystem[] particles = w.m_Particles.GetComponentsInChildren<ParticleSystem>();
				for (int i = 0; i < particles.Length; i++) 
				{
					particles[i].Play();
				}
				
				w.m_Power_01.spriteName = null;
				w.m_Power_02.spriteName = null;
				w.m_Power_03.spriteName = null;

				w.m_fbPic.Reset();

				if(GameManager.Instance.m_RaceType == "f" || m_LobbyState == JuneLobbyState.InvitedGame) {
					w.m_fbPic.gameObject.SetActive(false);
				} else {
					w.m_fbPic.gameObject.SetActive(true);
					if (!w.m_PlayerCharacter.CompareTag("Player")) w.m_fbPic.StartSearch();
				}
				
				break;
			}
		}
	}

	/// <summary>
	/// For each other player not yet seated, the scan runs from the last slot down, so the last
	/// free slot it sees is the lowest-index free one. E.g. slots 0 and 1 taken and 2 and 3 free
	/// seat a new player in slot 2. The scan stops early when the player is already seated.
	/// </summary>
	public void RefreshPodium()
	{
		lock(m_ConnectedPlayerNames)
		{
			for(int playerCounter = 0; playerCounter < PhotonNetwork.otherPlayers.Length; playerCounter++)
			{
				PhotonPlayer player = PhotonNetwork.otherPlayers[playerCounter];
				
				int emptyIndex = 0;
				bool bPodiumOccupied = false;
				for(int i = m_ConnectedPlayerNames.Count - 1; i >= 0; i--)
				{
					ConnectedPlayersWidget widget = m_ConnectedPlayerNames[i];

					if(!widget.m_bPodiumOccupied)
					{
						emptyIndex = i;
						continue;
					}
					
					if(widget.sourceObject != null && widget.sourceObject.ID == player.ID)
					{
						bPodiumOccupied = true;
						break;
					}
				}
				
				if(bPodiumOccupied == false)
				{
					ConnectedPlayersWidget emptyWidget = m_ConnectedPlayerNames[emptyIndex];
				
					//Data extracted from the other player's hash table data
					Hashtable customProperties = player.customProperties;
					string currentCharUsed = customProperties["cr"].ToString();
					string playerName = customProperties["pn"].ToString();
					string playerCharacterColor = customProperties["cl"].ToString();
					string playerAvataUrl = string.Empty;

					if(null != customProperties["av"])
						playerAvataUrl = customProperties["av"].ToString();

					// Fill the empty widget:
					emptyWidget.m_bPodiumOccupied = true;
					emptyWidget.m_PlayerName.text = playerName;
					emptyWidget.m_PlayerCharacter.SetActive(true);
					
					// Fill Skeleton Data
					SkeletonDataAsset frontSkeletonData = AssetManager.Instance.GetSkeletonDataForFrontCharacter(currentCharUsed);
					SkeletonAnimation otherPlayerAnimation = emptyWidget.m_PlayerCharacter.GetComponent<SkeletonAnimation>();
					otherPlayerAnimation.skeletonDataAsset = frontSkeletonData;
					otherPlayerAnimation.Reset();
					otherPlayerAnimation.state.SetAnimation(0, "Front", true);
					// Other players' idle animation plays at 0.8 speed.
					otherPlayerAnimation.state.TimeScale = 0.8f;
					
					Character character = CharacterManager.GetCharacterByAtlas(currentCharUsed);
					if(!string.IsNullOrEmpty(playerCharacterColor)) character.SetCharacterColor(otherPlayerAnimation.skeleton, Util.GetColorByCode(playerCharacterColor));
					else character.SetCharacterColor(otherPlayerAnimation.skeleton, Util.GetColorByCode(character.DefaultCharacterColorValue));
					
					emptyWidget.m_PlayerName.gameObject.SetActive(true);
					emptyWidget.m_PlayerCharacter.gameObject.SetActive(true);

					// store a reference to the actual photon player
					emptyWidget.sourceObject = player;

					// If the seated player is this client the slot becomes m_MyPlayerWidget;
					// otherwise the avatar is shown, idle particles give way to the appear effect
					// and the spawn sound plays.
					if(player == PhotonNetwork.player)
					{
						m_MyPlayerWidget = emptyWidget;
						m_MyPlayerWidget.m_MyIndicator.SetActive(true);
					}
					else
					{
						emptyWidget.m_Particles.SetActive(true);
						emptyWidget.m_fbPic.gameObject.SetActive(true);
						emptyWidget.m_fbPic.DisplayImage(playerAvataUrl);
						DisableParticlesOf(emptyWidget.m_Particles);
						EnableParticlesOf(GetCharacterAppearParticles(emptyWidget.m_SpawnParticlesParent, currentCharUsed));
						PlaySound(m_PlayerSpawnSound);
					}
					
					// Runs after sourceObject is set, because UpdateSpecialPowersFor finds the
					// slot by that reference.
					UpdateSpecialPowersFor(player, customProperties);
				}
			}
		}
	}

	/// <summary>
	/// The appear particle from the manager is re-parented under the slot's spawn point and centred
	/// there.
	/// </summary>
	private GameObject GetCharacterAppearParticles(GameObject parent, string characterAtlas)
	{
		// Get Character's Particle.
		GameObject particleObject = CharacterAppearParticleManager.Instance.GetAppearParticleFor(characterAtlas);
		particleObject.transform.parent = parent.transform;

		// Set it zero position.
		particleObject.transform.localPosition = Vector3.zero;

		return particleObject;
	}

	/// <summary>
	/// Empties every slot except the local one (tagged "Player"). In a friends or invited game the
	/// pictures stay hidden; otherwise they start searching. The Go button is hidden too.
	/// </summary>
	private void ResetPodium()
	{
		foreach(ConnectedPlayersWidget w in m_ConnectedPlayerNames)
		{
			if(w.m_PlayerCharacter.tag != "Player")
			{
				w.m_PlayerCharacter.gameObject.SetActive(false);
				w.m_MyIndicator.SetActive(false);
				w.m_PlayerName.gameObject.SetActive(false);
				
				if(GameManager.Instance.m_RaceType == "f" || m_LobbyState == JuneLobbyState.InvitedGame) {
					w.m_fbPic.gameObject.SetActive(false);
				} else {
					w.m_fbPic.gameObject.SetActive(true);
					w.m_fbPic.StartSearch();
				}
				
				w.m_Particles.SetActive(false);
				
				w.sourceObject = null;
				w.m_bPodiumOccupied = false;
				
				// Remove power if any
				w.m_Power_01.spriteName = null;
				w.m_Power_02.spriteName = null;
				w.m_Power_03.spriteName = null;
			}
		}
		m_StartGameButton.SetActive(false);
	}

	/// <summary>
	/// Free non-local slots show a searching picture while the room waits for strangers or bots.
	/// </summary>
	private void ShowFBPicSearchAnimation()
	{
		foreach(ConnectedPlayersWidget cw in m_ConnectedPlayerNames)
		{
			if(!cw.m_bPodiumOccupied && !cw.m_PlayerCharacter.CompareTag("Player")) {
				cw.m_fbPic.gameObject.SetActive(true);
				cw.m_fbPic.StartSearch();
			}
		}
	}

	private List<string> PhotonPlayerNames()
	{
		List<string> photonPlayerNames = new List<string>();
		
		foreach(var player in PhotonNetwork.otherPlayers) 
		{
			photonPlayerNames.Add(player.name);
		}
		
		return photonPlayerNames;
	}
	
	/// <summary>
	/// Only a friends race reports the names of joined players to the friend panel.
	/// </summary>
	private void UpdateFriendsStatus()
	{
		if(m_LobbyState == JuneLobbyState.FriendsRace) 
		{
			var joinedPlayerNames = PhotonPlayerNames();
			m_FriendsPanel.UpdateJoinedUsersStatus(joinedPlayerNames);
		}
	}

	private void HideCoinsHud()
	{
		m_CoinsHud.AnimateOut();		
	}

	private void SessionInValidPopupCallback(bool status)
	{
		BackButtonClicked(null);
	}

	/// <summary>
	/// Its OK runs SessionInValidPopupCallback, which leaves the lobby.
	/// </summary>
	private void ShowNoConnectionPopup() {
		m_Popup.Show(Messeges.GENERIC_NETWORK_ERROR_HEADER, "DisconnectedIcon", Messeges.SESSION_INVALID, "OK", string.Empty, SessionInValidPopupCallback);
	}

	// ==============================================================================
	#region Photon Callbacks OnJoinedLobby, OnCreatedRoom OnJoinedRoom OnPhotonRandomJoinFailed

	void OnJuneLobbyJoined()
	{
		// Entry is skipped while the card tutorial is open (its OK starts the game), after a room
		// was already requested, or while a disconnection popup is up. Player properties are set
		// before EnterRoom, and the flag makes later lobby callbacks no-ops.
		Util.Log("[NetworkController] - OnJoinedLobby");
		if(m_CardSelectPopup.activeInHierarchy) return;
		if(m_EnterRoomCalled) return;
		if(m_PlayerGotDisconnected && m_Popup.gameObject.activeInHierarchy) return;
		JuneNetworking.SetMyPlayersCustomProperties();
		JuneNetworking.EnterRoom(m_LobbyState, GameInvite);
		m_EnterRoomCalled = true;
	}
	
	public void OnJuneCreatedRoom() 
	{
		Util.Log("[NetworkController] - OnCreatedRoom ");
		// Handlers may fire after this component is destroyed or outside the Lobby scene; Unity's
		// null comparison catches the destroyed case.
		if (null == this || Application.loadedLevelName != "Lobby") return;
		RefreshPodium();
		
		// After a failed invite the status keeps the error line and only swaps the creating-game
		// text for the invite prompt.
		if(!m_CouldntJoinRoom) {
			m_Status.text = Messeges.WAITING_FOR_PLAYERS_TO_JOIN;
		} else {
			m_Status.text = m_Status.text.Replace(Messeges.CREATING_NEW_GAME, Messeges.INVITE_AND_START);
		}
		m_Status.gameObject.SetActive(true);
		
		EnableSpecialPowers();
		// Game started so read level number from photon room hash table.
		if(null != NetManager.instance)
		{
			m_SelectedLevelNumber = NetManager.instance.GetCurrentLevelNumberFromRoom();

			if(m_SelectedLevelNumber == 0)
			{
				m_SelectedLevelNumber = GameManager.Instance.GetRandomLevelToPlay();	
				NetManager.instance.SetCurrentLevelInRoomProperties(m_SelectedLevelNumber);
			}
		}
		else
		{
			Debug.Log("[NetworkController] NetManager is null");
			BackButtonClicked(null);
			return;
		}
		
		// The rain flag follows the chosen level's weather.
		LevelManager.IsRainSelected = LevelManager.GetLevelInfoByLevelNumber(m_SelectedLevelNumber).WeatherType == WeatherType.Rainy;

		// Friends lobby adjustments.
		if(m_LobbyState == JuneLobbyState.FriendsRace)
		{
			ShowFriendsPanel();
			m_StartGameButton.SetActive(true);
		}

		SetRaceTauntsForMyPlayer();

		// Outside friends races, bots are considered after the device's wait setting, or 10
		// seconds when it is 0 or less.
		if(GameManager.Instance.m_RaceType != "f")
		{
			int delay = NinjumpAPI.DeviceSettings.BotsWaitTime > 0 ? NinjumpAPI.DeviceSettings.BotsWaitTime : 10;
			Invoke("CheckIfNoPlayersConnected", delay);
		}
		
		m_WeatherBackground.SetBackgroundForCurrentWeather(true, m_SelectedLevelNumber);
	}
	
	public void OnJuneJoinedRoom()
	{
		// Mirrors OnJuneCreatedRoom for a joined room: invited players wait for the host, everyone
		// else for more players, and the map name and background come from the room.
		Util.Log("[NetworkController] - OnJoinedRoom");
		if (null == this || Application.loadedLevelName != "Lobby") return;
		RefreshPodium();
		
		if(!m_CouldntJoinRoom)
		{
			if(m_LobbyState == JuneLobbyState.InvitedGame)
			{
				m_Status.text = Messeges.WAITING_FOR_HOST_TO_START;
			}
			else
				m_Status.text = Messeges.WAITING_FOR_PLAYERS_TO_JOIN;
		}

		EnableSpecialPowers();

		if(null != NetManager.instance)
		{
			m_MapName.text = ScriptLocalization.Get(NetManager.instance.GetCurrentMapDisplayName());
		}
	
		SetRaceTauntsForMyPlayer();
		m_WeatherBackground.SetBackgroundForCurrentWeather(true, NetManager.instance.GetCurrentLevelNumberFromRoom());
	} 
	
	/// <summary>
	/// A failed invite falls back to a new friends race. m_CouldntJoinRoom is set before
	/// InitiateFriendsLobby so the error text survives, and m_EnterRoomCalled is cleared so the
	/// next lobby join enters the new room. Other modes show the disconnection popup.
	/// </summary>
	private void OnJuneJoinRoomFailed(string errorMessage) {
		Util.Log("[NetworkController] OnJuneJoinRoomFailed ");
		if (null == this || Application.loadedLevelName != "Lobby") return;
		
		if(m_LobbyState == JuneLobbyState.InvitedGame)
		{
			if(June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
			{
				June.SceneManager.SceneAttributes.Remove("GameInvite");
			}

			IsInvitedGame = false;
			m_EnterRoomCalled = false;
			m_CouldntJoinRoom = true;
			GameInvite = null;
			
			m_LobbyState = JuneLobbyState.FriendsRace;
			HideSpecialPowers();
			m_Status.text = errorMessage + "\n" + Messeges.CREATING_NEW_GAME;
			InitiateFriendsLobby();
			JuneNetworkingManager.StartFriendsRace ();
		}
		else
		{
			m_JoinRoomFailedSection.SetActive(false);
			DisconnectionPopupShown = true;
			ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
		}
	}

	/// <summary>
	/// Leaves the room, then shows the server's message; OK leaves the lobby.
	/// </summary>
	private void OnJuneDisconnected(string message) {
		m_PlayerGotDisconnected = true;
		DisconnectFromRoom();
		ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, message, Messeges.OK, string.Empty, DisconnectedPopupCallback);
	}

	/// <summary>
	/// Photon calls this by name. Before the start, the master shows Go once there are two players,
	/// or always in a friends race. Reaching four players starts the race, or restarts the counter
	/// if a start was already requested; e.g. a third quick-race player shows Go and prompts the
	/// tap.
	/// </summary>
	public void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		Util.Log("[NetworkController] - OnPhotonPlayerConnected");
		RefreshPodium();
		UpdateFriendsStatus();

		if(PhotonNetwork.playerList.Length > 0 && PhotonNetwork.isMasterClient)
		{
			if(!m_GameStartInitiated)
			{
				if(PhotonNetwork.playerList.Length <= 1)
				{
					m_StartGameButton.SetActive(false);
				}
				else
				{
					m_StartGameButton.SetActive(true);
				}

				if(GameManager.Instance.m_RaceType == "f" && PhotonNetwork.isMasterClient)
				{
					m_StartGameButton.SetActive(true);
				}
			}

			if(PhotonNetwork.playerList.Length >= 4)
			{
				if(!m_GameStartInitiated)
				{
					StartGameClicked(null);
				}
				else
				{
					StartGameCounter();
				}
			}
			else if(m_StartGameButton.activeInHierarchy)
			{
				m_Status.text = ScriptLocalization.Get("Press Go to start the race");
			}
		}
	}

	public void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{	
		Util.Log("[NetworkController] - OnPhotonPlayerDisconnected");
		if(GameManager.Instance.m_RaceType == "f")
		{
			// In a friends race, a leaving player whose name is part of the room name is treated
			// as the host, and the room is closed for everyone else.
			if(JuneNetworkingManager.RoomName.Contains(player.name))
			{
				ShowRoomClosed(Messeges.HOST_LEFT_GAME);
			}
		}
		
		// Check if I got disconnected
		if(!m_UserTappedBackbutton && player.ID == PhotonNetwork.player.ID)
		{
			m_PlayerGotDisconnected = true;
			CancelInvoke("GameStarting");
			CancelInvoke("StartGameCounter");
			m_BackButton.SetActive(true);
			
			DisconnectionPopupShown = true;
			ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
		}
		else
		{
			RemovePlayerFromPodium(player);
			UpdateFriendsStatus();
			
			if(PhotonNetwork.playerList.Length <= 1)
			{
				m_Status.text = Messeges.WAITING_FOR_PLAYERS_TO_JOIN;
			}

			if(PhotonNetwork.isMasterClient)
			{
				Util.Log("Call StopGameStartCounter Counter: " + m_GameStartCounter + " m_PlayerInstantiationStarted: " + m_PlayerInstantiationStarted + " FirstPlayerDisconnectedTime: " + FirstPlayerDisconnectedTime);

				// While a countdown runs and instantiation has not begun, a drop stops the
				// countdown unless the first drop was over 30 seconds ago and two players remain.
				// E.g. first drop 40 seconds ago with 3 players left keeps the countdown going.
				if(m_GameStartTime > 0 && !m_PlayerInstantiationStarted)
				{
					bool stopGameCounter = true;

					if(FirstPlayerDisconnectedTime > 30f && PhotonNetwork.playerList.Length >= 2) stopGameCounter = false;

					if(stopGameCounter && null != NetManager.instance)
						NetManager.instance.StopGameStartCounter();
				}

				if(PhotonNetwork.playerList.Length <= 1)
				{
					m_StartGameButton.SetActive(false);
				}
				else
				{
					m_StartGameButton.SetActive(true);
				}

				if(GameManager.Instance.m_RaceType == "f")
				{
					m_StartGameButton.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Photon passes the player at index 0 and the changed properties at index 1; only the changed
	/// set reaches UpdateSpecialPowersFor.
	/// </summary>
	void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		PhotonPlayer player = (PhotonPlayer) playerAndUpdatedProps[0];
		Hashtable customPlayerProps = (Hashtable) playerAndUpdatedProps[1];
		
		UpdateSpecialPowersFor(player, customPlayerProps);
	}
	
	void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
	{
		if(null != m_DisplayMapName && null != NetManager.instance)
		{
			m_DisplayMapName.text = ScriptLocalization.Get(NetManager.instance.GetCurrentMapDisplayName());
			m_DisplayMapName.gameObject.SetActive(true);
		}
		
		// "ba" must hold an int, as OpenRoomForOthers writes; a value of 1 shows the searching
		// pictures on this client.
		int botsAllowed = 0;
		if(null != propertiesThatChanged && propertiesThatChanged.ContainsKey("ba")) 
		{
			botsAllowed = (int)propertiesThatChanged["ba"];
		}

		if(botsAllowed == 1) 
		{
			ShowFBPicSearchAnimation();
		}
	}

	void OnDisconnectedFromPhoton()
	{
		// A drop the user did not cause stops pending countdown calls and shows the popup; OK
		// leaves the lobby.
		Util.Log("[NetworkController] - OnDisconnectedFromPhoton");
		if(!m_UserTappedBackbutton)
		{
			m_PlayerGotDisconnected = true;
			CancelInvoke("GameStarting");
			CancelInvoke("StartGameCounter");
			m_BackButton.SetActive(true);

			ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
		}
	}

	/// <summary>
	/// Runs after the bot wait: with a room and fewer than four players, the room is opened to
	/// others and bots.
	/// </summary>
	void CheckIfNoPlayersConnected()
	{
		CancelInvoke("CheckIfNoPlayersConnected");
		Util.Log("Checking number of players - " + PhotonNetwork.playerList.Length); 
		if(PhotonNetwork.room == null) return;
		if(PhotonNetwork.playerList.Length >= 4) return;
		
		OpenRoomForOthers();
	}

	/// <summary>
	/// A client that becomes master takes over instantiation if the countdown already ended;
	/// otherwise, with others present, it only prompts for Go.
	/// </summary>
	void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		if(newMasterClient == PhotonNetwork.player)
		{
			if(m_GameStartCounter <= 0 && !m_PlayerInstantiationStarted && null != NetManager.instance)
			{
				NetManager.instance.InstantiatePlayers();
			}
			else if(PhotonNetwork.playerList.Length > 1)
			{
				m_Status.gameObject.SetActive(true);
				m_Status.text = ScriptLocalization.Get("Press Go to start the race");
			}
		}
	}

	void OnDisconnectedPopupClick()
	{
		BackButtonClicked(null);
	}
	#endregion
	
	#region Lobby Card Tap

	// Callback to UIToggle OnChange event.
	public void OnSpecialPowerCheckBoxTap()
	{
		// A tap that arrives while another is being handled, before the local slot exists, or
		// without a current toggle is undone by flipping the toggle back, and the guard is
		// released.
		if(m_SelectingSpecialPower || m_MyPlayerWidget == null || UIToggle.current == null)
		{
			if(null != UIToggle.current)
			{
				bool tempvalue = UIToggle.current.value;
				UIToggle.current.value = !tempvalue;
			}

			m_SelectingSpecialPower = false;
			return;//wait for the tween to finish
		}
		
		m_SelectingSpecialPower = true;
		// Cards without info or with a count of 0 or below cannot be equipped, so the toggle is
		// forced off.
		LobbyCardItem lobbyCardItem = UIToggle.current.GetComponent<LobbyCardItem>();

		// safe check
		if(lobbyCardItem == null || lobbyCardItem.m_CardInfo == null || lobbyCardItem.m_CardInfo.Count <= 0)
		{
			m_SelectingSpecialPower = false;
			UIToggle.current.value = false;
			
			return;
		}
		
		if(null == NetManager.instance)
		{
			m_SelectingSpecialPower = false;
			return;
		}

		// Each tap restarts a half-second timer, so several quick taps publish the slots once.
		CancelInvoke("SyncSpecialPowers");
		Invoke("SyncSpecialPowers", 0.5f);

		// The fly-in starts above the tapped card: its grid column times the cell width plus the
		// arrow margin, then one cell to the left. E.g. cell 180 and margin 60 put Trap at 360 +
		// 60 - 180 = 240; the multiplier cards leave it at -180.
		float positionToSet = 0f;
		float offsetByArrow = m_BoostGridLeftArrow.transform.localPosition.x + m_BoostGridLeftArrow.width * 0.5f;

		switch(lobbyCardItem.m_PowerType)
		{
		case PowerUpType.Shuriken:		NetManager.instance.SpecialShuriken = UIToggle.current.value;		positionToSet = offsetByArrow;
										break;
		case PowerUpType.Shield:		NetManager.instance.SpecialShield = UIToggle.current.value;			positionToSet = m_BoostCardGrid.cellWidth + offsetByArrow;
										break;
		case PowerUpType.Trap:			NetManager.instance.SpecialPunchBox = UIToggle.current.value;		positionToSet = (m_BoostCardGrid.cellWidth * 2f) + offsetByArrow;
										break;
		case PowerUpType.SuperRun:		NetManager.instance.SpecialSuperRun = UIToggle.current.value;		positionToSet = (m_BoostCardGrid.cellWidth * 3f) + offsetByArrow;
										break;
		case PowerUpType.PortalGun:		NetManager.instance.SpecialPortal = UIToggle.current.value;			positionToSet = (m_BoostCardGrid.cellWidth * 4f) + offsetByArrow;
										break;
		case PowerUpType.HomingRocket:	NetManager.instance.SpecialRocket = UIToggle.current.value;			positionToSet = (m_BoostCardGrid.cellWidth * 5f) + offsetByArrow;
										break;

		case PowerUpType.Doubler:		NetManager.instance.Doubler = UIToggle.current.value; break;
		case PowerUpType.Tripler:		NetManager.instance.Tripler = UIToggle.current.value; break;
		case PowerUpType.Fourplay:		NetManager.instance.Fourplay = UIToggle.current.value; break;
		}
		
		positionToSet = positionToSet - m_BoostCardGrid.cellWidth;

		// Selection fills the first hidden slot of three, showing the count minus one while
		// equipped. Filling the third disables the other cards, and a fourth attempt turns the
		// toggle back off.
		if(UIToggle.current.value)
		{
			if(!m_MyPlayerWidget.m_Power_01.enabled)	// first here
			{
				Vector3 target = m_MyPlayerWidget.m_Power_01.transform.localPosition;
				TweenPosition tp = m_MyPlayerWidget.m_Power_01.GetComponent<TweenPosition>();
				tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
				tp.to = target;
				tp.duration = 0.5f;
				tp.delay = 0.0f;
				tp.ResetToBeginning();
				tp.PlayForward();

				SetSpriteWithScale(m_MyPlayerWidget.m_Power_01, lobbyCardItem.m_CardInfo.Icon, 0.4f);
				lobbyCardItem.m_CardCount.text = string.Format("{0}", lobbyCardItem.m_CardInfo.Count - 1);
				lobbyCardItem.IsEquipped = true;
			}
			else if(!m_MyPlayerWidget.m_Power_02.enabled)	// second here
			{
				Vector3 target = m_MyPlayerWidget.m_Power_02.transform.localPosition;
				TweenPosition tp = m_MyPlayerWidget.m_Power_02.GetComponent<TweenPosition>();
				tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
				tp.to = target;
				tp.duration = 0.5f;
				tp.delay = 0.0f;
				tp.ResetToBeginning();
				tp.PlayForward();
				
				SetSpriteWithScale(m_MyPlayerWidget.m_Power_02, lobbyCardItem.m_CardInfo.Icon, 0.4f);
				lobbyCardItem.m_CardCount.text = string.Format("{0}", lobbyCardItem.m_CardInfo.Count - 1);
				lobbyCardItem.IsEquipped = true;
			}
			else if(!m_MyPlayerWidget.m_Power_03.enabled)	// third here
			{
				Vector3 target = m_MyPlayerWidget.m_Power_03.transform.localPosition;
				TweenPosition tp = m_MyPlayerWidget.m_Power_03.GetComponent<TweenPosition>();
				tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
				tp.to = target;
				tp.duration = 0.5f;
				tp.delay = 0.0f;
				tp.ResetToBeginning();
				tp.PlayForward();
				
				SetSpriteWithScale(m_MyPlayerWidget.m_Power_03, lobbyCardItem.m_CardInfo.Icon, 0.4f);
				lobbyCardItem.m_CardCount.text = string.Format("{0}", lobbyCardItem.m_CardInfo.Count - 1);
				lobbyCardItem.IsEquipped = true;

				// Available Cards Exhausted - Disable Unused Cards
				DisableUnUsedSpecialPowers();
			}
			else			// Trying to select more than three cards.
			{
				UIToggle.current.value = false;
				DisableUnUsedSpecialPowers();
			}
		}
		else
		{
			lobbyCardItem.m_CardCount.text = string.Format("{0}", lobbyCardItem.m_CardInfo.Count);
			lobbyCardItem.IsEquipped = false;
			
			string iconName = lobbyCardItem.m_CardInfo.Icon;

			if(m_MyPlayerWidget.m_Power_01.enabled && m_MyPlayerWidget.m_Power_01.spriteName == iconName)
			{
				m_MyPlayerWidget.m_Power_01.enabled = false;
			}
			else if(m_MyPlayerWidget.m_Power_02.enabled && m_MyPlayerWidget.m_Power_02.spriteName == iconName)
			{
				m_MyPlayerWidget.m_Power_02.enabled = false;
			}
			else if(m_MyPlayerWidget.m_Power_03.enabled && m_MyPlayerWidget.m_Power_03.spriteName == iconName)
			{
				m_MyPlayerWidget.m_Power_03.enabled = false;
			}
					
			EnableSpecialPowers();
		}

		m_SelectingSpecialPower = false;
	}

	/// <summary>
	/// An empty name hides the sprite, which is how a slot shows "no card". Otherwise the size is
	/// taken from the atlas and scaled; e.g. 100×120 at 0.4 becomes 40×48.
	/// </summary>
	private void SetSpriteWithScale(UISprite sprite, string spriteName, float scale)
	{
		if(string.IsNullOrEmpty(spriteName))
		{
			sprite.enabled = false;
			return;
		}
		
		sprite.enabled = true;
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		sprite.width = (int)(sprite.width * scale);
		sprite.height = (int)(sprite.height * scale);
	}
	
	/// <summary>
	/// Returns None when no card uses the icon.
	/// </summary>
	private PowerUpType GetPowerTypeByIconName(string iconName)
	{
		CardInfo card = CardManager.GetCardByPowerIcon(iconName);
		
		if(card == null)
		{
			return PowerUpType.None;
		}
		
		return card.PowerType;
	}
	
	/// <summary>
	/// Returns an empty string when no card matches, which SetSpriteWithScale turns into a hidden
	/// slot.
	/// </summary>
	private string GetIconNameByPowerType(PowerUpType powerType)
	{
		CardInfo card = CardManager.GetCardByPowerType(powerType);
		
		if(card == null)
		{
			return string.Empty;
		}
		
		return card.Icon;
	}
	
	/// <summary>
	/// Called when three slots are full, so only selected cards stay tappable.
	/// </summary>
	private void DisableUnUsedSpecialPowers()
	{
		// Disable all special cards that are not selected.
		foreach(LobbyCardItem card in m_SpecialPowers)
		{
			UIToggle toggle = card.GetComponent<UIToggle>();
			if(!toggle.value)
			{
				card.Disable();
			}
		}
	}

	/// <summary>
	/// Only owned cards with resolved info are enabled; locked or unowned cards stay off.
	/// </summary>
	private void EnableSpecialPowers()
	{
		foreach(LobbyCardItem card in m_SpecialPowers)
		{
			if(card.m_CardInfo != null && card.m_CardInfo.IsOwned)
			{
				card.Enable();
			}
		}
	}

	/// <summary>
	/// Reads the three local slots as power types, hidden slots as None, and writes them as ints to
	/// "p1".."p3" only if any differ from what is published. The unboxing casts need all three keys
	/// already set; empty properties skip the sync.
	/// </summary>
	private void SyncSpecialPowers()
	{
		CancelInvoke("SyncSpecialPowers");

		PowerUpType power_01 = m_MyPlayerWidget.m_Power_01.enabled ? GetPowerTypeByIconName(m_MyPlayerWidget.m_Power_01.spriteName) : PowerUpType.None;
		PowerUpType power_02 = m_MyPlayerWidget.m_Power_02.enabled ? GetPowerTypeByIconName(m_MyPlayerWidget.m_Power_02.spriteName) : PowerUpType.None;
		PowerUpType power_03 = m_MyPlayerWidget.m_Power_03.enabled ? GetPowerTypeByIconName(m_MyPlayerWidget.m_Power_03.spriteName) : PowerUpType.None;
		
		// Read player properties
		Hashtable customProperties = PhotonNetwork.player.customProperties;

		// safety check.
		if(customProperties == null || customProperties.Count < 1)
			return;
		
		bool syncRequire = false;		
		if((PowerUpType) customProperties["p1"] != power_01 || (PowerUpType) customProperties["p2"] != power_02 || (PowerUpType) customProperties["p3"] != power_03)
		{
			syncRequire = true;
		}
		
		// Check if there is an update.
		if(syncRequire)
		{	
			customProperties["p1"] = (int) power_01;
			customProperties["p2"] = (int) power_02;
			customProperties["p3"] = (int) power_03;
			
			PhotonNetwork.player.SetCustomProperties(customProperties);
		}
	}
	
	/// <summary>
	/// Publishes the local taunts in player properties once a room is entered.
	/// </summary>
	private void SetRaceTauntsForMyPlayer()
	{
		Hashtable customProperties = PhotonNetwork.player.customProperties;
		customProperties["pr"] = PlayerProfile.TauntLobby.Taunt;
		customProperties["tf"] = PlayerProfile.TauntWin.Taunt;
		customProperties["ts"] = PlayerProfile.TauntLoss.Taunt;
		customProperties["tl"] = PlayerProfile.TauntLoss.Taunt;
		
		PhotonNetwork.player.SetCustomProperties(customProperties);
	}
	
	/// <summary>
	/// Finds the same card column as the tap handler, one cell left, then shifts further left by
	/// podium index: none for 1, 1.5 cells for 2, 3.5 for 3, 5 for 4. E.g. cell 180, margin 60,
	/// Shield at index 3 gives 60 - 630 = -570.
	/// </summary>
	private float GetCardXPosition(PowerUpType type, int index)
	{
		float newPosInScreen = 0f;

		float offsetByArrow = m_BoostGridLeftArrow.transform.localPosition.x + m_BoostGridLeftArrow.width * 0.5f;

		switch(type)
		{
		case PowerUpType.Shuriken:		newPosInScreen = offsetByArrow;
										break;
		case PowerUpType.Shield:		newPosInScreen = m_BoostCardGrid.cellWidth + offsetByArrow;
										break;
		case PowerUpType.Trap:			newPosInScreen = (m_BoostCardGrid.cellWidth * 2f) + offsetByArrow;
										break;
		case PowerUpType.SuperRun:		newPosInScreen = (m_BoostCardGrid.cellWidth * 3f) + offsetByArrow;
										break;
		case PowerUpType.PortalGun:		newPosInScreen = (m_BoostCardGrid.cellWidth * 4f) + offsetByArrow;
										break;
		case PowerUpType.HomingRocket:	newPosInScreen = (m_BoostCardGrid.cellWidth * 5f) + offsetByArrow;
										break;
		case PowerUpType.Doubler:		break;
		case PowerUpType.Tripler:		break;
		case PowerUpType.Fourplay:		break;
		}
		
		newPosInScreen = newPosInScreen - m_BoostCardGrid.cellWidth;
		
		switch(index)
		{
		case 1:
			break;
		case 2:		
			newPosInScreen -= m_BoostCardGrid.cellWidth * 1.5f;
			break;
		case 3:		
			newPosInScreen -= m_BoostCardGrid.cellWidth * 3.5f;
			break;
		case 4:		
			newPosInScreen -= m_BoostCardGrid.cellWidth * 5.0f;
			break;
		default:
			break;
		}
		
		return newPosInScreen;
	}

	/// <summary>
	/// Skips unknown slots and the local player. Each of the three slots takes its icon from
	/// "p1".."p3", with absent keys counting as None. A slot flies in from the card's position only
	/// when it was hidden before, holds a real power, and the race is not a friends race this
	/// client hosts before the start.
	/// </summary>
	private void UpdateSpecialPowersFor(PhotonPlayer player, Hashtable customPlayerProperties)
	{
		ConnectedPlayersWidget sourceWidget = GetPlayerWidgetByPhotonPlayer(player);
		if(sourceWidget == null || sourceWidget.sourceObject == null || PhotonNetwork.player == player)
		{
			return;
		}

		PowerUpType currentPowerType = (PowerUpType) (customPlayerProperties["p1"] == null ? 0 : (int)(PowerUpType) customPlayerProperties["p1"]);
		bool alreadyEnabled = sourceWidget.m_Power_01.enabled;
		SetSpriteWithScale(sourceWidget.m_Power_01, GetIconNameByPowerType(currentPowerType), 0.4f);
		
		bool shouldAnimate = true;
		if(GameManager.Instance.m_RaceType == "f" && PhotonNetwork.isMasterClient && !m_GameStartInitiated)
		{
			shouldAnimate = false;
		}
		
		if(shouldAnimate && alreadyEnabled == false && currentPowerType != PowerUpType.None && sourceWidget.m_PlayerName.text != m_MyPlayerWidget.m_PlayerName.text)
		{
			float positionToSet = GetCardXPosition(currentPowerType, sourceWidget.m_Index);

			Vector3 target = sourceWidget.m_Power_01.transform.localPosition;
			TweenPosition tp = sourceWidget.m_Power_01.GetComponent<TweenPosition>();
			tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
			tp.to = target;
			tp.duration = 0.5f;
			tp.delay = 0.0f;
			tp.ResetToBeginning();
			tp.PlayForward();
			
			Util.Log("[CARDS] - cardX: " + positionToSet + " pwx: " + sourceWidget.m_PlayerCharacter.transform.localPosition.x + " cw: " + m_BoostCardGrid.cellWidth);
		}

		currentPowerType = (PowerUpType) (customPlayerProperties["p2"] == null ? 0 : (int)(PowerUpType) customPlayerProperties["p2"]);
		alreadyEnabled = sourceWidget.m_Power_02.enabled;
		SetSpriteWithScale(sourceWidget.m_Power_02, GetIconNameByPowerType(currentPowerType), 0.4f);
		
		if(shouldAnimate && alreadyEnabled == false && currentPowerType != PowerUpType.None && sourceWidget.m_PlayerName.text != m_MyPlayerWidget.m_PlayerName.text)
		{
			float positionToSet = GetCardXPosition(currentPowerType, sourceWidget.m_Index);
			
			Vector3 target = sourceWidget.m_Power_02.transform.localPosition;
			TweenPosition tp = sourceWidget.m_Power_02.GetComponent<TweenPosition>();
			tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
			tp.to = target;
			tp.duration = 0.5f;
			tp.delay = 0.0f;
			tp.ResetToBeginning();
			tp.PlayForward();
		}
		
		currentPowerType = (PowerUpType) (customPlayerProperties["p3"] == null ? 0 : (int)(PowerUpType) customPlayerProperties["p3"]);
		alreadyEnabled = sourceWidget.m_Power_03.enabled;
		SetSpriteWithScale(sourceWidget.m_Power_03, GetIconNameByPowerType(currentPowerType), 0.4f);
		
		if(shouldAnimate && alreadyEnabled == false && currentPowerType != PowerUpType.None && sourceWidget.m_PlayerName.text != m_MyPlayerWidget.m_PlayerName.text)
		{
			float positionToSet = GetCardXPosition(currentPowerType, sourceWidget.m_Index);
			
			Vector3 target = sourceWidget.m_Power_03.transform.localPosition;
			TweenPosition tp = sourceWidget.m_Power_03.GetComponent<TweenPosition>();
			tp.from = new Vector3(positionToSet, m_BackgroundTexture.height - 300, target.z);
			tp.to = target;
			tp.duration = 0.5f;
			tp.delay = 0.0f;
			tp.ResetToBeginning();
			tp.PlayForward();
		}
	}
	
	/// <summary>
	/// Linear search by Photon ID; returns null when no seated slot matches.
	/// </summary>
	private ConnectedPlayersWidget GetPlayerWidgetByPhotonPlayer(PhotonPlayer player)
	{
		ConnectedPlayersWidget sourceWidget = null;
		for(int widgetCounter = 0; widgetCounter < m_ConnectedPlayerNames.Count; widgetCounter++)
		{
			sourceWidget = m_ConnectedPlayerNames[widgetCounter];
			
			if(sourceWidget.sourceObject == null)
			{
				sourceWidget = null;
				continue;
			}
			if(sourceWidget.sourceObject.ID == player.ID)
			{
				break;
			}
			else
			{
				sourceWidget = null;
			}
		}
		return sourceWidget; 
	}
	
	#endregion

	/// <summary>
	/// The button stays hidden during the purchase; the result callback shows it again on failure.
	/// </summary>
	private void BuyCardsButtonClicked(GameObject go) 
	{
		GameEvents.ViaScreen = "Lobby";
		GameEvents.LogEvent("Race-Lobby-3PackTap");
		m_BuyCardsButton.SetActive(false);
		GameEvents.ViaScreen = "Lobby";
		PurchaseItem(Store.PackOf3Cards, "coin", false, PurchaseCardPackSuccessfull);
	}
	
	/// <summary>
	/// Fewer than three card ids counts as failure. Three cards are laid out a third of the width
	/// apart; e.g. width 1260 gives x -420, 0 and 420. The big animation is destroyed at 1.5
	/// seconds, and the grid refreshes at 2 seconds with the small-card tweens.
	/// </summary>
	private void PurchaseCardPackSuccessfull(bool status, string[] cardIds, string id)
	{
		if (!status || cardIds == null || 3 > cardIds.Length)
		{
			m_BuyCardsButton.SetActive(true);
			return;
		}
		
		AppEvents.LogEvent("CardPurchase", id);

		// GameEvents
		GameEvents.LogEvent("Race-Lobby-3PackSuccess");
		
		List<CardInfo> cards = CardManager.GetCardsFromIds(cardIds);
		
		// create animation
		m_LobbyCardsAnimation = Instantiate(m_LobbyCardsAnimationPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		m_LobbyCardsAnimation.transform.parent = m_Panel.transform;
		m_LobbyCardsAnimation.transform.localScale = Vector3.one;
		
		CardsAnimation cardsAnimationScript = m_LobbyCardsAnimation.GetComponent<CardsAnimation>();
		cardsAnimationScript.m_Card1Front.mainTexture = AssetManager.Instance.GetCardByName(cards[0].CardImage);
		cardsAnimationScript.m_Card2Front.mainTexture = AssetManager.Instance.GetCardByName(cards[1].CardImage);
		cardsAnimationScript.m_Card3Front.mainTexture = AssetManager.Instance.GetCardByName(cards[2].CardImage);

		int screenWidth = m_BackgroundTexture.width;
		int containerWidth = screenWidth / 3;
		
		int startLocation = containerWidth * -1;
		int secondLocation = startLocation + containerWidth;
		int thirdLocation = secondLocation + containerWidth;

		Vector3 nextCardPosition = new Vector3(startLocation, 0, 0);
		Vector3 middleCardPosition = new Vector3(secondLocation, 0, 0);
		Vector3 lastCardPosition = new Vector3(thirdLocation, 0, 0);
		
		cardsAnimationScript.m_Card1.transform.localPosition = nextCardPosition;
		cardsAnimationScript.m_Card2.transform.localPosition = middleCardPosition;
		cardsAnimationScript.m_Card3.transform.localPosition = lastCardPosition;
		
		StartCoroutine(AnimateSmallCard(GetCardObjectByName(cards[0].Name), 2.0f));
		StartCoroutine(AnimateSmallCard(GetCardObjectByName(cards[1].Name), 2.0f));
		StartCoroutine(AnimateSmallCard(GetCardObjectByName(cards[2].Name), 2.0f));
		
		Invoke("RePopulateCardsGrid", 2.0f);
		// Hide animation
		Invoke("HideCardsAnimation", 1.5f);
		
		m_CoinsHud.Refresh();
		m_CoinsHud.m_Coins.text = PlayerProfile.Coins.ToString();
		
		GameEvents.LogEvent("CardsPurchaseSuccess");
	}

	/// <summary>
	/// Needs a currency with a price. For coins it computes the shortfall as price minus balance;
	/// e.g. price 300 with 120 coins gives 180. If a jade trade covers it, the trade is offered
	/// first; otherwise the purchase goes straight to the server. A missing currency reports
	/// failure.
	/// </summary>
	private void PurchaseItem(string itemId, string currency, bool isOffer, Action<bool, string[], string> callback)
	{
		GameElement gameElement = GameElementManager.GetGameElementById(itemId);
		
		Util.Log("Purchasing Item Id: " + gameElement.Id + " using " + currency);
		
		if(!string.IsNullOrEmpty(currency))
		{
			GameElementCurrency geCurrency = gameElement.Currency.GetCurrencyByCurrencyType(currency);
			
			if(geCurrency != null)
			{				
				List<Tuple<string /*element id*/, string /*currency*/, bool /*is offer*/>> inGameElements = new List<Tuple<string, string, bool>>();
				inGameElements.Add(new Tuple<string, string, bool>(itemId, currency, isOffer));
				
				if(geCurrency.Type == "coin")
				{
					// Handle insufficicent coins.
					int coinsCount = Convert.ToInt32(geCurrency.Value) - PlayerProfile.Coins;
					
					// Is coins convertible using Google/ Apple purchase flow.
					StoreItem coinInAppStoreItem = CurrencyConvertor.GetCoinConversionUsingInAppItem(coinsCount);
					
					// Is coins convertible using Jade - Coin trade.
					string jadeStoreItemId = CurrencyConvertor.GetCoinConversionUsingJade(coinsCount);
					
					if(!string.IsNullOrEmpty(jadeStoreItemId))
					{
						StoreItem jadeItem = Store.GetStoreItemById(jadeStoreItemId);
						
						// Add this item at 0 index for priority!.
						inGameElements.Insert(0, new Tuple<string, string, bool>(jadeItem.Id, "jade", false));
						// Ask user to buy coins by giving jades
						string strMessage = string.Format(Messeges.TRADE_JADE_FOR_COINS, jadeItem.Quantity);
						
						GameEvents.LogEvent("Insufficient-CoinsPopup-Shown", new Dictionary<string, string> {
							{"Type", gameElement.Id},
							{"Cost", string.Format("{0}Jade", jadeItem._DefaultPrice.ToString())}
						});

						// If the trade is accepted and no in-app coin item is offered, the jade
						// trade and the pack are bought in one server call. Otherwise the player
						// must confirm leaving for the store, and a device without an account is
						// stopped with an alert.
						m_CoinsTradePopup.Show(Messeges.NOT_ENOUGH_JADE, strMessage, jadeItem._DefaultPrice, delegate(bool status)
						{
							if(status == true)
							{
								if(coinInAppStoreItem == null)
								{
									PurchaseItem (inGameElements, callback);
								}
								else
								{
									// Ask for confirmation
									GameEvents.LogEvent("Insufficient-JadePopup-Shown", new Dictionary<string, string> {
										{"Type", gameElement.Id},
										{"Cost", string.Format("{0}Jade", coinInAppStoreItem.Quantity.ToString())}
									});

									strMessage = ScriptLocalization.Get("Do you want to get more from the store? You will be disconnected from the lobby.");
										
										if(!Etcetera.CheckIfAccountPresent ())
										{
										m_BuyCardsButton.SetActive(true);
										HidePurchaseLoading();
										Etcetera.ShowAlert(Messeges.NOT_SIGNED_IN, "Please login to your Google Account to make the purchase", "Ok");
										return;
										}

									ShowNativePopup("Jade", Messeges.NOT_ENOUGH_JADE, strMessage, Messeges.YES, Messeges.NO, delegate(bool nativePopupStatus)
									{
										if(nativePopupStatus == true)
										{
											GameEvents.LogEvent("Insufficient-JadePopup-Ok-Tapped", new Dictionary<string, string> {
												{"Type", gameElement.Id},
												{"Cost", string.Format("{0}Jade", coinInAppStoreItem.Quantity.ToString())}
											});

											if(coinInAppStoreItem == null)
											{
												// Load items....
												PurchaseItem (inGameElements, callback);
											}
											else
											{
												GameManager.StoreType = "Jade";
												GetMoreCoinsOnTap(true);
											}
										}
										else
										{
											GameEvents.LogEvent("Insufficient-JadePopup-Cancel-Tapped", new Dictionary<string, string> {
												{"Type", gameElement.Id},
												{"Cost", string.Format("{0}Jade", coinInAppStoreItem.Quantity.ToString())}
											});

											m_BuyCardsButton.SetActive(true);
											HidePurchaseLoading();
										}
									});
								}
							}
							else
							{
								m_BuyCardsButton.SetActive(true);
								HidePurchaseLoading();
							}
						});
						
						// Marks the trade popup as pending so a negative store answer does not
						// leave the lobby.
						m_BuyCardCoinsAlertShown = true;
					}
					else
					{
						PurchaseItem (inGameElements, callback);
					}
				}
			}
			else
			{
				callback(false, null, "Unknown Id"); 
			}
		}
		else
		{
			callback(false, null, "Unknown Id");
		}
	}
	
	/// <summary>
	/// Sends only in-game elements: the in-app element and product are null, the cost is 0 in
	/// "usd", and the receipt is a fixed string.
	/// </summary>
	private void PurchaseItem(List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
	{
		// Perform no receipt checking...
		string inAppCurrency = "usd";
		float inAppCost = 0.0f;
		string inAppReceipt = "SKIP_INAPP_VERIFICATION_PUHLEESE!!!";

		MakePurchaseFromServer(null, null, inAppCurrency, inAppCost, inAppReceipt, inGameElements, callback);
	}
	
	/// <summary>
	/// Shows the loading overlay until the server answers. Success, error and partial purchase each
	/// hide it, clear the pending trade flag and report to the callback; success also logs an event
	/// when an in-app element was given.
	/// </summary>
	private void MakePurchaseFromServer(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, List<Tuple<string, string, bool>> inGameElements, Action<bool, string[], string> callback)
	{
		// Show verification screen...
		ShowPurchaseLoading();
		
		NinjumpAPI.Purchase(inAppGameElementId, inAppProductId, inAppCurrency, inAppCost, inAppReceipt, false, inGameElements, delegate (string[] ids, string[] cardIds) {
			
			HidePurchaseLoading();
			
			m_BuyCardCoinsAlertShown = false;

			if(callback != null)
			{
				callback(true, cardIds, "Success");
			}
			
			if(!string.IsNullOrEmpty(inAppGameElementId))
			{
				GameElement geInApp = GameElementManager.GetGameElementById(inAppGameElementId);
				if(geInApp != null)
				{
					GameEvents.LogEvent("PurchasesMadeSuccess", new Dictionary<string, string> {
						{"GE", geInApp.Id},
						{"Type", geInApp.Type},
						{"VIA", June.SceneManager.CurrentScene}
					});
				}
			}

		}, delegate(string errorMessage) {
			
			HidePurchaseLoading();
			
			m_BuyCardCoinsAlertShown = false;

			if(callback != null)
			{
				callback(false, null, errorMessage);
			}
		},
		delegate(string[] ids){
			
			HidePurchaseLoading();
			
			m_BuyCardCoinsAlertShown = false;

			if(callback != null)
			{
				callback(false, null, "Partial Purchase");
			}
		});
	}
	
	#region PopupResponse
	/// <summary>
	/// Reorders the arguments for the popup, which takes the title before the icon.
	/// </summary>
	private void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
	{
		m_Popup.Show(title, icon, message, positiveButtonText, negativeButtonText, callback);
	}
	#endregion

	/// <summary>
	/// An expired session leaves the room and shows the disconnection popup, whose OK leaves the
	/// lobby.
	/// </summary>
	private void HandleOnSessionExpired() {
		DisconnectFromRoom();
		ShowNativePopup("DisconnectedIcon", Messeges.DISCONNECTED, Messeges.DISCONECTEDFROMSERVER, Messeges.OK, string.Empty, DisconnectedPopupCallback);
	}

	/// <summary>
	/// Leaves the room, disconnects from the network and shows the server popup.
	/// </summary>
	private void OnServerNotAvailable(string message) {
		DisconnectFromRoom();
		JuneNetworking.Disconnect();
		ShowCustomServerUnavailablePopup();
	}

	/// <summary>
	/// Uses a native alert, so the flag lets the hardware back key run the same OK handling.
	/// </summary>
	private void ShowCustomServerUnavailablePopup() {
		Util.Log("[Lobby] ShowServerNotAvailabelPopup");
		CustomServerUnavailablePopupShown = true;
		Etcetera.ShowAlert("Can't connect", NinjumpAPI.ServerUnavailableMessage, "OK", delegate(string buttonText) {
			CustomServerUnavailablePopupOkPressed();
		});
	}

	/// <summary>
	/// Clears the flag, reports the OK to GameManager and leaves the lobby.
	/// </summary>
	private void CustomServerUnavailablePopupOkPressed() {
		CustomServerUnavailablePopupShown = false;
		GameManager.Instance.OnServerDownOnTap("OK");
		BackButtonClicked(null);
	}

	/// <summary>
	/// Plays only with sound effects on and an audio source found in Start.
	/// </summary>
	void PlaySound (AudioClip clip) {
		if(Settings.IsSoundFxOn && null != m_AudioSource) {
			m_AudioSource.clip = clip;
			m_AudioSource.Play();
		}
	}
}
