/*
 * A single scene-persistent Photon MonoBehaviour that sets up the game's services and coordinates
 * them. Awake sets the static Instance and subscribes to API, chat and request events, and each of
 * those handlers later shows an in-game prefab or a native alert, or reloads the game. Pause and
 * resume callbacks tear down and rebuild network, chat, polling and session state, and a long
 * absence forces a full reload through SplashScene. During a race it tracks spawned players and
 * platforms, hands out power-ups, applies time-freeze hits and turns podium results into the
 * race-end API call. Many other classes reach this state through GameManager.Instance and the
 * static fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Schema = NinjumpDash.APISchemas;

public class GameManager : Photon.MonoBehaviour
{

    /// <summary>
    /// Static so the weather stays readable across scenes. ChangeLevel overwrites it from the
    /// chosen level's info before the Loading scene is loaded.
    /// </summary>
    public static WeatherType m_CurrentWeatherType = WeatherType.Rainy;

    /// <summary>
    /// Assigned in Awake before LoadGameDetails runs, so handlers and static helpers that reach
    /// GameManager.Instance during setup already find this object.
    /// </summary>
    public static GameManager Instance;

    #region Game defined Variables
    public string playerLevel;
    public static float m_LevelLoadStartTime = 0;
    /// <summary>
    /// Backed by LocalStorage rather than a field, so the choice survives restarts.
    /// UpdatePlayerStats skips GameStats.HandleGameOver when it is set, and RegisterGhost then
    /// treats a ghost carrying the local player's name as the human player.
    /// </summary>
    public bool PlayAsAI
    {
        get
        {
            return LocalStorage.Instance.GetBool("PlayAsAI");
        }
        set
        {
            LocalStorage.Instance.SetBool("PlayAsAI", value);
        }
    }

    public float m_fRetainSpeedInvokeInterval;
    public float m_fRetainSpeedFactor;
    public float m_fDistanceOnPlatform;
    public float m_fRespawnTime;
    public bool m_TimeFreezeEffectActive;
    public GameState m_GameState;
    public GameMode m_GameMode;
    public string m_RaceType;
    public List<LevelStats> m_LevelStatsList = new List<LevelStats>();
    public bool m_StartingFriendRaceAlone = false;
    public int m_AloneFriendRaceAttemptCount = 0;
    public bool m_bDeleteSaveData;
    public List<PodiumData> m_TimeChart = new List<PodiumData>();
    /// <summary>
    /// Magnitude of downward gravity. LoadGameDetails applies it as (0, -m_fGravity, 0), so a value
    /// of 30 gives Physics.gravity (0, -30, 0).
    /// </summary>
    public float m_fGravity;

    #endregion

    #region Game hidden Variables
    [HideInInspector]
    public int m_CurrentGamePlayLevelNumber;
    /// <summary>
    /// Captured from Time.timeScale in LoadGameDetails. ReloadGame and OnNewVersionAvailable
    /// restore it when the game was left frozen at a time scale of 0.
    /// </summary>
    [HideInInspector]
    public static float m_fDefaultTimeScale;

    public float m_fGameFinishTimeThreshold;
    public List<PlayerController> m_InGamePlayers = new List<PlayerController>();
    public List<Transform> m_CurrentLevelPlatformTransformList = new List<Transform>();
    public List<Platform> m_CurrentLevelPlatforms = new List<Platform>();
    public List<Material> m_PlayerTrailMaterials = new List<Material>();
    /// <summary>
    /// Set to false here. No shown code reads or writes it again.
    /// </summary>
    bool m_PlatformListPopulated = false;
    /// <summary>
    /// When true, AssignNewPowerToPlayer returns early for a player who already holds a power, so
    /// the held power is not replaced.
    /// </summary>
    public bool m_bRetainPower;
    /// <summary>
    /// Chooses between the rank-weighted power tables in m_PowerCollectionControlList and a uniform
    /// random power type in AssignNewPowerToPlayer.
    /// </summary>
    public bool m_bPowerCollectionProbability;

    /// <summary>
    /// Per-participant race statistics. m_HumanStats picks the first entry whose is_ai is false,
    /// and UpdatePlayerStats passes all values to GameStats.HandleGameOver.
    /// </summary>
    public Dictionary<string, GameStats> m_GameStats;

    /// <summary>
    /// These three fields hold the state of the single open native popup between ShowNativePopup
    /// and NativeAlertPopupCallback. A second ShowNativePopup before the first answers overwrites
    /// them.
    /// </summary>
    private string _PositiveButtonText = string.Empty;
    private string _NegativeButtonText = string.Empty;
    private Action<bool> _AlertPopupCallback = null;


    private List<PowerStruct> _m_PowerCollectionControlList = new List<PowerStruct>();
    public List<PowerStruct> m_PowerCollectionControlList
    {
        get { return _m_PowerCollectionControlList; }
        // Every assignment, including the resource load in LoadGameDetails and ChangeLevel's
        // per-level list, also passes each entry's power list to GenericAiInterface, so the AI
        // sees the same distribution the players draw from.
        set
        {
            _m_PowerCollectionControlList = value;
            foreach (PowerStruct powerStruct in _m_PowerCollectionControlList)
            {
                GenericAiInterface.PowerUpCollectionList(powerStruct.m_PowerList);
            }
        }
    }

    public GameStats m_HumanStats
    {
        // Returns null when m_GameStats is null or holds no non-AI entry. FirstOrDefault on the
        // dictionary then yields a default pair whose Value is null, so callers such as
        // CallRaceEndAPI must allow for a null result.
        get
        {
            GameStats _humanStats = null;
            if (m_GameStats != null)
            {
                _humanStats = m_GameStats.FirstOrDefault(kv => kv.Value.is_ai == false).Value;
            }

            return _humanStats;
        }
    }
    public PlayerController m_IngameHumanPlayer;
    public PurchaseManager InAppPurchase;
    public bool m_IsDoingInAppPurchase;
    public bool m_IsResultsMismatchedInLastRace;
    public bool m_bIsMenuMusicPlaying = false;
    /// <summary>
    /// Static, so it outlives scene loads. Start seeds its coin total from PlayerProfile.Coins.
    /// </summary>
    public static PlayerStats m_PlayerStats = new PlayerStats();
    private List<PlayerController> _PlayerSortedByRank = null;
    /// <summary>
    /// Gets all players sorted by distance from finish line.
    /// </summary>
    public List<PlayerController> PlayerSortedByRank
    {
        // The list is copied from m_InGamePlayers only on first access after OnLevelWasLoaded sets
        // it to null. Players added after that access are absent until the next level load, but
        // every access re-sorts by ascending DistanceFromWinningPoint, so index 0 is the leader.
        get
        {
            if (_PlayerSortedByRank == null)
            {
                _PlayerSortedByRank = new List<PlayerController>(m_InGamePlayers);
            }
            _PlayerSortedByRank.Sort((p1, p2) => p1.DistanceFromWinningPoint.CompareTo(p2.DistanceFromWinningPoint));
            return _PlayerSortedByRank;
        }
    }
    public List<PlayerInfo> m_LobbyPlayers = new List<PlayerInfo>();
    /// <summary>
    /// The request manager instance.
    /// </summary>
    public RequestManager RequestManagerInstance;
    /// <summary>
    /// The game invite prefab.
    /// </summary>
    public GameObject m_GameInvitePrefab = null;
    public GameObject m_InRaceGameInvitePrefab = null;
    /// <summary>
    /// Friend request prefab.
    /// </summary>
    public GameObject m_FriendRequestPrefab = null;
    /// <summary>
    /// Public counter that no code shown here reads or writes.
    /// </summary>
    public int CreateLeagueTries = 0;
    public string m_LastPlayerRoomName = string.Empty;
    public GameObject m_FriendOnlineNotificationPrefab = null;
    /// <summary>
    /// Usernames that already received an online notification, or that were marked as handled
    /// because they are the lobby host or an invite sender. OnFriendsStatusUpdated removes a name
    /// when that friend goes offline, so a later return online notifies again.
    /// </summary>
    private List<string> m_OnlineNotificationShownUsers = new List<string>();
    /// <summary>
    /// Cleared by CallRaceEndAPI, which only calls the race-end endpoint while it is true, so each
    /// time it is set at most one race-end request follows.
    /// </summary>
    public bool m_RaceStartAPICalled = false;
    /// <summary>
    /// Reset by CallRaceEndAPI before the request and set by RaceEndAPICallBack, so other code can
    /// poll whether race-end rewards have arrived.
    /// </summary>
    public bool m_RaceEndRewardsReceived = false;
    public bool m_RaceEndResultSucceeded = false;
    public List<string> m_RaceEndUnlockedItems;
    public List<KeyValuePair<string, int>> m_RaceEndGifts;
    #endregion

    public static bool IsIPhoneX
    {
        // Always returns false.
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Handler for the Android back key (Escape in Update). Screens install their own through
    /// SetBackButtonPressedCallback, and when none is set outside gameplay Update pops the scene
    /// instead.
    /// </summary>
    public static Action BackButtonPressed { get; private set; }
    public static void SetBackButtonPressedCallback(Action callback)
    {
        BackButtonPressed = callback;
    }
    public bool PodiumLeagueVisited = false;
    public RaceCallToAction m_RaceCallToAction;
    public bool IsFacebookProcessed = false;

    /// <summary>
    /// Set when the app returns to the foreground. ON_BACKGROUND_TIMESTAMP is set when it leaves,
    /// and their difference decides whether the game reloads and how far the race timer advances.
    /// </summary>
    public static DateTime LAST_ON_FOCUS_TIMESTAMP = DateTime.Now;
    public static DateTime ON_BACKGROUND_TIMESTAMP = DateTime.Now;

    public static string StoreType = string.Empty;
    public static bool DailyMissionsShow = false;
    public bool m_IsPlayingTutorialMap
    {
        // True only while the scene named Ninjump_DoubleTutorial is loaded. AssignNewPowerToPlayer
        // uses it to force tutorial power-ups.
        get { if (Application.loadedLevelName == "Ninjump_DoubleTutorial") { return true; }return false; }
    }
    public static bool IsRuntimeLogEnabled = false;

    /// <summary>
    /// Set by ReloadGame so that chat-disconnect handling and CheckAppUpdateAndChatStatus stop
    /// reconnecting while the game is being torn down.
    /// </summary>
    private bool m_IsReloading = false;

    /// <summary>
    /// Counts automatic chat reconnects. HandlePhotonChatOnDisconnected allows 3, and a successful
    /// connect or a return to the foreground resets it to 0.
    /// </summary>
    private int m_PhotonChatReconnectTryCount = 0;
    /// <summary>
    /// The pending StartSession request. RetryApiInit skips new attempts while it is running, and
    /// background, player-not-found and the session callback kill and clear it.
    /// </summary>
    private Job _StartSessionJob = null;
    void Awake()
    {
        Util.Log("[Game Manager] - Awake : " + System.DateTime.Now.ToString("HH:mm:ss"));
        Instance = this;

        // LoadGameDetails runs before DontDestroyOnLoad, but both happen in the same Awake, so the
        // object and its event subscriptions persist through every later scene load.
        LoadGameDetails();
        Util.Log("[Game Manager] - After LoadGameDetails");
        DontDestroyOnLoad(gameObject);
    }


    void LoadGameDetails()
    {
        Util.Log("[Game Manager] - LoadGameDetails");
        // The schema migration runs first so that later steps, including PlayerProfile reads, find
        // the database at the latest schema.
        Database.MigrateSchemaToLatest();
        PodiumLeagueVisited = false;
        IsFacebookProcessed = false;
        DailyMissionsShow = false;
        if (PlayerProfile.IsRegistered)
        {
            PushNotificationManager.Register();
        }

        // The request manager is built around NinjumpAPI.GetPendingRequests, and its friend and
        // race-invite events feed the prefab-spawning handlers below. OnDestroy removes each of
        // these subscriptions.
        RequestManagerInstance = new RequestManager(NinjumpAPI.GetPendingRequests);
        RequestManagerInstance.OnNewFriendRequest += OnNewFriendRequest;
        RequestManagerInstance.OnNewRaceInviteRequest += OnNewRaceInviteRequest;
        NinjumpAPI.OnFriendsStatusUpdated += OnFriendsStatusUpdated;
        NinjumpAPI.OnSessionExpired += RetryApiInit;
        NinjumpAPI.OnSessionConflict += HandleOnSessionConflict;
        NinjumpAPI.OnNewVersionAvailable += OnNewVersionAvailable;
        NinjumpAPI.OnPlayerNotFound += HandleOnPlayerNotFound;
        NinjumpAPI.OnServerUnavailable += OnServerNotAvailable;
        PhotonChatManager.OnClientDisconnected += HandlePhotonChatOnDisconnected;
        PhotonChatManager.OnClientConnected += HandlePhotonChatOnConnected;

        // Polls pending requests every 15 seconds after a 2 second delay. The method is named by
        // string, so renaming RefreshRequests silently breaks this call and the
        // CancelInvoke/InvokeRepeating pairs in the background and foreground handlers.
        InvokeRepeating("RefreshRequests", 2f, 15f);
        InAppPurchase = PurchaseManager.Instance;
        // Covers a version flag that was already set before this handler was subscribed, since the
        // event alone would miss it.
        if (NinjumpAPI.IsNewVersionAvailable)
        {
            OnNewVersionAvailable();
        }

        m_fDefaultTimeScale = Time.timeScale;
        GameEvents.Initialize();

        Util.Log("[Game Manager] - Loading Power Distribution List");
        // Assigning through the property also pushes the default distribution to the AI interface.
        m_PowerCollectionControlList = Util.DeSerializeFromResource<List<PowerStruct>>("PowerDistributionAll");

        // A MessengerHelper is created only when none exists in the scene, so Messenger is never
        // bound to a second helper.
        if (FindObjectOfType(typeof(MessengerHelper)) == null)
        {
            var messengerHelperGameObject = new GameObject("MessengerHelper");
            messengerHelperGameObject.AddComponent<MessengerHelper>();
            Messenger.AssignMessengerHelper(messengerHelperGameObject);
        }

        Application.targetFrameRate = 60;

        AttachEventListeners();
        Physics.gravity = new Vector3(0, -m_fGravity, 0);

    }

    void Start() {

        // Handle any unhandled exceptions
        Application.RegisterLogCallback(new Application.LogCallback(HandleException));

        // Registers HandleException so that an unhandled exception still persists local storage,
        // then copies the saved coin total into the static stats.
        m_PlayerStats.m_iTotalCoins = PlayerProfile.Coins;
        if (PlayerProfile.IsRegistered)
        {
            PhotonChatManager.Connect();
        }
        // An invalid session at startup starts a StartSession attempt, whose callback keeps
        // retrying every 10 seconds until a session id arrives.
        if (!NinjumpAPI.IsSessionValid)
        {
            Util.Log("[GameManager] Start retry APIInit ");
            RetryApiInit();
        }
    }

  
    void OnDestroy()
    {
        // Unsubscribes exactly the handlers LoadGameDetails attached, because NinjumpAPI and
        // PhotonChatManager are static and would otherwise keep calling into a destroyed object.
        PhotonChatManager.Disconnect();
        if (RequestManagerInstance != null)
        {
            RequestManagerInstance.OnNewFriendRequest -= OnNewFriendRequest;
            RequestManagerInstance.OnNewRaceInviteRequest -= OnNewRaceInviteRequest;
        }

        NinjumpAPI.OnFriendsStatusUpdated -= OnFriendsStatusUpdated;
        NinjumpAPI.OnSessionExpired -= RetryApiInit;
        NinjumpAPI.OnSessionConflict -= HandleOnSessionConflict;
        NinjumpAPI.OnNewVersionAvailable -= OnNewVersionAvailable;
        NinjumpAPI.OnPlayerNotFound -= HandleOnPlayerNotFound;
        NinjumpAPI.OnServerUnavailable -= OnServerNotAvailable;

        PhotonChatManager.OnClientDisconnected -= HandlePhotonChatOnDisconnected;
        PhotonChatManager.OnClientConnected -= HandlePhotonChatOnConnected;
    }

    private void HandleOnSessionConflict()
    {
        // Conflicts raised on the splash scene are ignored, since no session has been shown to the
        // player there.
        if (Application.loadedLevelName == "SplashScene")
        {
            return;
        }

        Util.LogError("[GameManager] HandleOnSessionConflict");
        // The flag is raised before the alert so the background handler and Update's Escape
        // handling treat the game as showing a popup. The network connection is dropped because
        // the account is in use elsewhere.
        Etcetera.m_IsShowingNativePopup = true;
        JuneNetworking.Disconnect();
        Etcetera.ShowAlert(Messeges.DISCONNECTED, Messeges.Your_account_has_been_used_on_another_device__Login_again_to_start_playing_, Messeges.Connect, OnSessionConflictPopupCallback);
    }
    void OnSessionConflictPopupCallback(string buttonPressed)
    {
        // Whichever button is pressed, the popup flag is cleared and the whole game reloads from
        // SplashScene.
        Etcetera.m_IsShowingNativePopup = false;
        ReloadGame();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The Escape key is Android's back button. A pending update prompt is re-shown first,
            // then the back action runs, either the screen's callback or a scene pop.
            if (NinjumpAPI.IsNewVersionAvailable)
            {
                OnNewVersionAvailable();
            }
            if (m_GameState == GameState.GamePlay || m_GameState == GameState.Pause)
            {
                BackButtonPressed.Invoke();
            }
            else if (BackButtonPressed != null)
            {
                BackButtonPressed.Invoke();
            } 
            else
            {
                June.SceneManager.PopScene(false);
            }

            // When a native popup is open, back counts as the negative button.
            // NativeAlertPopupCallback then reports false unless the negative and positive button
            // texts are equal.
            if (Etcetera.m_IsShowingNativePopup)
            {
                Util.Log("[GameManager] Update Etcetera.m_IsShowingNativePopup == true");
                NativeAlertPopupCallback(_NegativeButtonText ?? string.Empty);
            }
        }
        // Services the chat client once per frame.
        PhotonChatManager.UpdateService();
    }
    public void ShowInvitesIfAny()
    {
        // Re-shows the most recent race invite through the normal handler, so the usual duplicate
        // and already-joined checks still apply.
        if (RequestManagerInstance.LatestRaceInviteRequest != null)
        {
            OnNewRaceInviteRequest(RequestManagerInstance.LatestRaceInviteRequest);
        }
    }



    void OnFriendsStatusUpdated(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            return;
        }
        // No notifications are shown on the Loading scene or during an in-app purchase.
        if (Application.loadedLevelName == "Loading" || m_IsDoingInAppPurchase)
        {
            return;
        }
        // Being the master client of a friend race in the Lobby, or already holding that user's
        // game invite, counts as notified, so the name is recorded without showing anything.
        if (Application.loadedLevelName == "Lobby" && Instance.m_RaceType == "f" && PhotonNetwork.isMasterClient)
        {
            m_OnlineNotificationShownUsers.Add(userName);
            return;
        }
        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            var request = ((Request)(June.SceneManager.SceneAttributes["GameInvite"]));
            if (request != null && string.Compare(request.SenderUsername, userName, true) == 0)
            {
                m_OnlineNotificationShownUsers.Add(userName);
                return;
            }
        }

        var friend = NinjumpAPI.Friends.GetFriendByUsername(userName);
        if (friend == null)
        {
            return;
        }

        // An offline update clears the user from the shown set so the next online update notifies
        // again.
        if (!friend.IsOnline)
        {
            m_OnlineNotificationShownUsers.Remove(userName);
            return;
        }

        if (m_OnlineNotificationShownUsers.Contains(userName))
        {
            return;
        }

        // Destroys any existing online notification so that only one is on screen at a time.
        var onlineNotificationPrefabs = UnityEngine.Object.FindObjectsOfType(typeof(FriendOnlineNotificationPrefab)) as FriendOnlineNotificationPrefab[];
        foreach (var obj in onlineNotificationPrefabs)
        {
            if (null != obj)
            {
                Destroy(obj.gameObject);
            }
        }
        var friendOnlineNotificationInstance = (GameObject)Instantiate(m_FriendOnlineNotificationPrefab, Vector3.zero, Quaternion.identity);

        // Attach this to root panel  
        var allPanels = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        // The new object is parented to a UIPanel with depth 0. When several panels have depth 0,
        // the last one FindObjectsOfType returns is used.
        UIPanel rootPanel = null;
        foreach (var panel in allPanels)
        {
            if (panel.depth == 0)
                rootPanel = panel;
        }
        friendOnlineNotificationInstance.transform.parent = rootPanel.transform;
        friendOnlineNotificationInstance.transform.localScale = Vector3.one;
        FriendOnlineNotificationPrefab instanceScript = friendOnlineNotificationInstance.GetComponent<FriendOnlineNotificationPrefab>();
        instanceScript.PopulateNotification(friend);
        m_OnlineNotificationShownUsers.Add(userName);
    }

    private void OnNewFriendRequest(Request request)
    {
        // Friend requests are not shown during a race, a ghost race or pause. OnLevelWasLoaded can
        // show the latest one again after the scene changes.
        if (m_GameState == GameState.GamePlay || m_GameState == GameState.GhostPlay || m_GameState == GameState.Pause)
        {
            return;
        }
        bool isSinglePrefab = true;

        // Skips the request when a MainPrefab-tagged FriendRequestPrefab already shows a request
        // from the same sender.
        var prefabs = UnityEngine.Object.FindObjectsOfType(typeof(FriendRequestPrefab)) as FriendRequestPrefab[];
        bool shouldShowRequest = true;
        foreach (var obj in prefabs)
        {
            if (null != obj && obj.tag == "MainPrefab" && obj.RequestObject.SenderUsername == request.SenderUsername)
            {
                shouldShowRequest = false;
            }
        }

        if (!shouldShowRequest)
        {
            return;
        }

        Util.Log("Friend Request Callback");
        var gameObject = (GameObject)Instantiate(m_FriendRequestPrefab, Vector3.zero, Quaternion.identity);

        // Attach this to root panel  
        var allPanels = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        UIPanel rootPanel = null;
        foreach (var panel in allPanels)
        {
            if (panel.depth == 0)
                rootPanel = panel;
        }
        gameObject.transform.parent = rootPanel.transform;
        gameObject.transform.localScale = Vector3.one;

        FriendRequestPrefab fpScript = gameObject.GetComponent<FriendRequestPrefab>();
        fpScript.PopulateItem(request, isSinglePrefab);
        // The display time lets OnLevelWasLoaded decide whether to show this request again after a
        // scene change.
        request.DisplayedTime = Time.time;
    }

    void OnNewRaceInviteRequest(Request request)
    {
        if (request == null) return;

        if (m_GameState == GameState.Pause)
        {
            return;
        }

        // Among MainPrefab-tagged invites, one for the same room (case-insensitive) suppresses the
        // new request. Invites for other rooms are deactivated and their GameInvitePrefab
        // component destroyed, so the newest invite replaces older ones.
        var prefabs = UnityEngine.Object.FindObjectsOfType(typeof(GameInvitePrefab)) as GameInvitePrefab[];
        bool shouldShowRequest = true;
        foreach (var obj in prefabs)
        {
            if (null != obj && obj.tag == "MainPrefab")
            {
                if (string.Compare(obj.RequestObject.RoomName, request.RoomName, true) == 0)
                {
                    shouldShowRequest = false;
                }
                else
                {
                    obj.gameObject.SetActive(false);
                    Destroy(obj);
                }
            }
        }

        // An invite for the room already stored in the Lobby's scene attributes is marked
        // dismissed rather than shown again.
        if (shouldShowRequest && June.SceneManager.SceneAttributes.ContainsKey("GameInvite") && June.SceneManager.CurrentScene == "Lobby")
        {
            var existingInvite = ((Request)(June.SceneManager.SceneAttributes["GameInvite"]));
            if (existingInvite != null && string.Compare(existingInvite.RoomName, request.RoomName, true) == 0)
            {
                shouldShowRequest = false;
                request.IsDismissed = true;
                Debug.Log("Expiring GameInvite because its already there in Scene attrobites and user is in Lobby");
            }
        }

        // An invite for the room the player is already in is marked dismissed.
        if (shouldShowRequest && NetManager.instance != null && !string.IsNullOrEmpty(NetManager.instance.CurrentRoomName) && string.Compare(NetManager.instance.CurrentRoomName, request.RoomName, true) == 0)
        {
            shouldShowRequest = false;
            request.IsDismissed = true;
            Debug.Log("Expiring GameInvite because user has already joined this room");
        }

        if (!shouldShowRequest)
        {
            return;
        }
        if (Application.loadedLevelName == "Loading")
        {
            return;
        }
        GameObject gameObject = null;
        // During a race the in-race invite prefab is used, otherwise the full invite prefab.
        if(m_GameState == GameState.GamePlay)
        {
            gameObject = (GameObject)Instantiate(m_InRaceGameInvitePrefab, Vector3.zero, Quaternion.identity);
        }
        else
        {
            gameObject = (GameObject)Instantiate(m_GameInvitePrefab, Vector3.zero, Quaternion.identity);
        }
        // Attach this to root panel  
        var allPanels = UnityEngine.Object.FindObjectsOfType<UIPanel>();
        UIPanel rootPanel = null;
        foreach (var panel in allPanels)
        {
            if (panel.depth == 0)
                rootPanel = panel;
        }
        gameObject.transform.parent = rootPanel.transform;
        gameObject.transform.localScale = Vector3.one;

        var giScript = gameObject.GetComponent<GameInvitePrefab>();
        giScript.PopulateItem(request, null);
    }

    private void RefreshRequests()
    {
        Util.Log("[GameManager] RefreshRequests GameState: " + m_GameState.ToString());
        // Polling is skipped during races and ghost races and for unregistered players. The timer
        // keeps firing, so refreshes resume once the state changes.
        if (m_GameState != GameState.GamePlay &&
            m_GameState != GameState.GhostPlay &&
            null != GameManager.Instance &&
            GameManager.Instance.RequestManagerInstance != null &&
            PlayerProfile.IsRegistered)
        {
            GameManager.Instance.RequestManagerInstance.Refresh();
        }
    }
    #region Public Methods

    void OnLevelWasLoaded(int levelNo)
    {
        // Each scene load clears the player list and the sorted cache, because the previous
        // scene's PlayerControllers are destroyed with it. Platforms are then collected from the
        // new scene.
        m_InGamePlayers.Clear();
        _PlayerSortedByRank = null;
        PopulatePlatforms();

        if (m_GameState != GameState.GamePlay && 
            RequestManagerInstance != null && 
            RequestManagerInstance.LatestFriendRequest != null &&
            !RequestManagerInstance.LatestFriendRequest.IsDismissed)
        {
            float displayedTime = RequestManagerInstance.LatestFriendRequest.DisplayedTime;
            // A friend request is shown again only if it was displayed less than 15 seconds ago. A
            // DisplayedTime of 0 means it was never shown. For example, shown at Time.time 100 and
            // level loaded at 110 gives 10, so it reappears, while a load at 120 gives 20 and it
            // does not.
            if (displayedTime != 0 && 
                Time.time - displayedTime < 15f)
            {
                Debug.Log("Show an existing friend request");
                OnNewFriendRequest(RequestManagerInstance.LatestFriendRequest);
            }
        }
    }

    void PopulatePlatforms()
    {
        // The transform list and the platform list are filled in the same order, so index i refers
        // to the same platform in both.
        m_CurrentLevelPlatformTransformList.Clear();
        m_CurrentLevelPlatforms.Clear();
        var platforms = UnityEngine.Object.FindObjectsOfType(typeof(Platform)) as Platform[];
        if (platforms.Length > 0)
        {
            for (int i = 0; i < platforms.Length; i++)
            {
                m_CurrentLevelPlatformTransformList.Add(platforms[i].transform);
                m_CurrentLevelPlatforms.Add(platforms[i]);
            }
        }
    }

    #endregion

    public void DeleteAllLocalData()
    {
        // Runs only when the inspector flag is set and then clears it, so one setting triggers a
        // single wipe.
        if (m_bDeleteSaveData)
        {
            GameManager.RestoreToFactoryDefaults();
            PlayerProfile.Save();

            m_bDeleteSaveData = false;
        }
    }

    void AttachEventListeners()
    {
        Messenger.AddListener<List<PodiumData>>("UpdatePlayerStats", UpdatePlayerStats);
        Messenger.AddListener<UnityEngine.GameObject>("StartRace", StartEngine);

        // LevelComplete is marked permanent in Messenger even though no listener for it is added
        // here.
        Messenger.MarkAsPermanent("StartRace");
        Messenger.MarkAsPermanent("LevelComplete");
        Messenger.MarkAsPermanent("UpdatePlayerStats");
    }

    void StartEngine(GameObject go)
    {
        if (m_GameMode == GameMode.Single)
        {

        }
    }

    /// <summary>
    /// Each spawned player is added to the race list and becomes the human player, so when several
    /// register this way the last one is kept.
    /// </summary>
    public void PlayerSpawnComplete(GameObject go)
    {
        PlayerController newPlayer = go.GetComponent<PlayerController>();
        m_InGamePlayers.Add(newPlayer);
        m_IngameHumanPlayer = newPlayer;
    }

    public void RegisterGhost(GameObject go)
    {
        PlayerController newPlayer = go.GetComponent<PlayerController>();
        m_InGamePlayers.Add(newPlayer);
        // A ghost counts as the human player only in PlayAsAI mode and when its name matches the
        // profile's player name.
        if (GameManager.Instance.PlayAsAI && newPlayer.m_PlayerInfo.m_sPlayerName == PlayerProfile.PlayerName)
        {
            m_IngameHumanPlayer = newPlayer;
        }
    }
    void UpdatePlayerStats(List<PodiumData> list)
    {
        // m_TimeChart holds a copy of the podium list, so later changes to the caller's list do
        // not affect it.
        m_TimeChart.Clear();
        for (int i = 0; i < list.Count; ++i)
        {
            m_TimeChart.Add(list[i]);
        }

        if (m_GameStats != null)
        {
            foreach (PodiumData podiumData in list)
            {
                // Entries without a player or a username are skipped. Positions 1 to 4 store that
                // finisher's time in the human stats as a reference time per place, and positions
                // outside 1 to 4 are ignored.
                if (podiumData == null || podiumData.m_PlayerInfo == null || string.IsNullOrEmpty(podiumData.m_PlayerInfo.m_sUserName))
                {
                    continue;
                }
                switch (podiumData.m_iFinishedPosition)
                {
                    case 1:
                        m_HumanStats.time_p1 = podiumData.m_fFinishedTime;
                        break;
                    case 2:
                        m_HumanStats.time_p2 = podiumData.m_fFinishedTime;
                        break;
                    case 3:
                        m_HumanStats.time_p3 = podiumData.m_fFinishedTime;
                        break;
                    case 4:
                        m_HumanStats.time_p4 = podiumData.m_fFinishedTime;
                        break;
                    default:
                        break;
                }
                // The local player's own entry, matched by username ignoring case, sets the
                // human's final position and time.
                if (String.Compare(podiumData.m_PlayerInfo.m_sUserName, PlayerProfile.Username, true) == 0)
                {
                    m_HumanStats.ending_pos = podiumData.m_iFinishedPosition;
                    m_HumanStats.player_time = podiumData.m_fFinishedTime;
                }
            }

            List<GameStats> gameStats = new List<GameStats>();

            foreach (var stats in m_GameStats)
            {
                gameStats.Add(stats.Value);
            }
            if (!GameManager.Instance.PlayAsAI)
            {
                GameStats.HandleGameOver(gameStats);
            }

            // The race-end API is called only after the tutorial is complete, and only when
            // m_GameStats is not null.
            if (Tutorial.IsComplete)
            {
                CallRaceEndAPI();
            }
        }
    }

    public void CallRaceEndAPI()
    {
        // Reward state is cleared before any request so that pollers do not read the previous
        // race's results.
        m_RaceEndRewardsReceived = false;
        m_RaceEndGifts = null;
        m_RaceEndUnlockedItems = null;
        // Clearing the flag before the request ensures a second call for the same race does not
        // send another race-end request.
        if (m_RaceStartAPICalled)
        {
            m_RaceStartAPICalled = false;
            Util.Log("[GameManager] Calling RaceEndWithRetry with room name: " + Instance.m_LastPlayerRoomName);
            // Medals come from the current player level based on the finishing position. The
            // call-to-action request runs alongside the race-end request and stores its result in
            // m_RaceCallToAction whenever it arrives.
            var medalsEarned = PlayerLevelManager.CurrentPlayerLevel.Medals(m_HumanStats.ending_pos);
            NinjumpAPI.RaceGetCallToAction(m_HumanStats.xp_earned_in_race, medalsEarned,
                (cta) =>
                {
                    m_RaceCallToAction = cta;

                });
            NinjumpAPI.RaceEndWithRetry(
                Instance.m_LastPlayerRoomName, m_HumanStats.ending_pos, m_HumanStats.xp_earned_in_race,
                m_HumanStats.player_time, m_HumanStats.num_of_deaths, m_HumanStats.total_hits,
                string.Empty, RaceEndAPICallBack);
        }

        if (m_HumanStats != null)
        {
            GameEvents.LogRaceFinishEvent(m_RaceType, m_HumanStats.ending_pos);
        }
    }

    void RaceEndAPICallBack(bool status, List<string> unlockedContent, List<KeyValuePair<string, int>> gifts)
    {
        Util.Log("[GameManager] RaceEndAPICallBack : " + status + " Gifts: " + (gifts == null ? 0 : gifts.Count) + " UnlockedItems: " + (unlockedContent == null ? 0 : unlockedContent.Count));
        // Stores the unlocks and gifts, marks the rewards as received with the success flag, then
        // broadcasts RACE_END_RESULTS_RECEIVED so listening screens can update.
        m_RaceEndUnlockedItems = unlockedContent;
        m_RaceEndGifts = gifts;
        m_RaceEndRewardsReceived = true;
        m_RaceEndResultSucceeded = status;

        Messenger.Broadcast<bool>("RACE_END_RESULTS_RECEIVED", status);
    }

    /// <summary>
    /// Entering MainMenu starts the menu music and entering GamePlay stops it. Other states leave
    /// the music as it is.
    /// </summary>
    public void ChangeGameState(GameState gameState)
    {
        m_GameState = gameState;
        // Turn off menu music if gameState is gameplay.
        if (gameState == GameState.MainMenu && !m_bIsMenuMusicPlaying)
        {
            StartMenuMusic ();
        }
        if (gameState == GameState.GamePlay && m_bIsMenuMusicPlaying)
        {
            StopMenuMusic ();
        }
    }

    public void ChangeLevel(int levelNumber)
    {
        // Sets the level number, weather and power distribution before loading the Loading scene,
        // which can read them from this object.
        m_CurrentGamePlayLevelNumber = levelNumber;
        var info = LevelManager.GetLevelInfoByLevelNumber(levelNumber);
        m_CurrentWeatherType = info.WeatherType;
        m_PowerCollectionControlList = info.PowerDistribution;
        Application.LoadLevel("Loading");
    }

    public void ChangeScene(string sceneName)
    {
        Application.LoadLevel("Loading");
    }

    public int GetRandomLevelToPlay()
    {
        // Returns the level LevelManager gives as next after the last played level stored in
        // LocalStorage.
        int iLastPlayedLevel = LocalStorage.Instance.GetInt("Last_Played_Level");

        var levelConfig = LevelManager.GetNextLevelFrom(iLastPlayedLevel);

        return levelConfig.LevelNumber;
    }

    public void PauseGame()
    {
        m_GameState = GameState.Pause;
    }

    /// <summary>
    /// Sets GameState to GamePlay. This method should be called only when game was paused earlier.
    /// </summary>
    public void ResumeGame()
    {
        m_GameState = GameState.GamePlay;
    }

    public LevelStats GetLevelStats(int levelNumber)
    {
        return m_LevelStatsList.FirstOrDefault(ls => ls.m_iLevelNumber == levelNumber);
    }

    public void StartMenuMusic()
    {
        // Plays only when background music is enabled and not already playing, at half volume,
        // from the AudioSource on this object.
        if (Settings.IsBackgroundMusicOn && !m_bIsMenuMusicPlaying)
        {
            AudioSource menuMusicAudioSource = GetComponent<AudioSource>();
            menuMusicAudioSource.volume = 0.5f;
            menuMusicAudioSource.Play();
            m_bIsMenuMusicPlaying = true;
        }
    }

    public void StopMenuMusic()
    {
        GetComponent<AudioSource>().Stop();
        m_bIsMenuMusicPlaying = false;
    }

    void OnApplicationQuit()
    {
        Util.Log("OnApplicationQuit");
        // Local storage is saved with its hash on quit. HandleException and the background handler
        // save the same way.
        LocalStorage.Instance.SaveWithHash();
    }

    /// <summary>
    /// To Handle Unhandled Exceptions from the game.
    /// </summary>
    /// <param condition="condition"></param>
    /// <param condition="stackTrace"></param>
    /// <param condition="type"></param>
    protected void HandleException(string condition, string stackTrace, LogType type)
    {
        // Only messages of type Exception trigger a save. Errors and warnings pass through.
        if (type == LogType.Exception)
        {
            Util.Log("[GameManager] Unhandled exception occured");
            LocalStorage.Instance.SaveWithHash();
        }
    }

    void OnApplicationPause(bool pause)
    {
        Util.Log("*** OnApplicationPause - " + pause);
        // The pause flag is forwarded to the IronSource agent before the game's own background or
        // foreground handling.
        IronSource.Agent.onApplicationPause(pause);
        if (pause)
        {
            NinjumpRaceApplicationToBackground();
        }
        else
        {
            NinjumpRaceApplicationToForeground();
        }
    }

    void NinjumpRaceApplicationToBackground()
    {
        // Local notifications are scheduled before the early return, so they are set up even
        // during a popup, a purchase or before registration.
        LocalNotificationManager.SetupBasicNotifications();

        // In these three states nothing is torn down, so the foreground handler also skips its
        // rebuild.
        if (Etcetera.m_IsShowingNativePopup || m_IsDoingInAppPurchase || !PlayerProfile.IsRegistered)
        {
            return;
        }

        PhotonChatManager.UpdateStatus(false);

        Util.Log("*** NinjumpRaceApplicationToBackground () ");

        // A StartSession still in flight is killed so that its callback does not arrive while the
        // app is in the background.
        if (_StartSessionJob != null && _StartSessionJob.IsRunning)
        {
            _StartSessionJob.Kill();
            _StartSessionJob = null;
        }

        // The network connection is kept only during a multiplayer race that has actually started.
        // The foreground handler then decides whether it survived.
        if (m_GameState != GameState.GamePlay ||
            null == CameraControl.instance ||
            !CameraControl.instance.m_RaceStarted)
        {
            JuneNetworking.Disconnect();
        }

        // Polling stops while the app is in the background. The background time is stored for the
        // foreground check, then storage is saved and the analytics session ended.
        CancelInvoke("RefreshRequests");
        ON_BACKGROUND_TIMESTAMP = DateTime.Now;
        LocalStorage.Instance.SaveWithHash();
        GameEvents.SessionEnded();
    }

    private void CheckForLaunchNotification()
    {
        // Triggered once through Invoke one second after the app returns. If the app was opened
        // from a push notification, the scene manager loads the scene that notification calls for.
        CancelInvoke("CheckForLaunchNotification");
        if (PushNotificationManager.LaunchNotification != null)
        {
            June.SceneManager.CheckLaunchOptionsAndLoadScene();
        }
    }

    void NinjumpRaceApplicationToForeground()
    {
        Etcetera.EnableImmersiveMode();
        // These states mirror the background handler's early return: nothing was torn down, so
        // nothing is rebuilt, apart from re-showing a pending update prompt.
        if (Etcetera.m_IsShowingNativePopup || m_IsDoingInAppPurchase || !PlayerProfile.IsRegistered)
        {
            if (NinjumpAPI.IsNewVersionAvailable)
            {
                OnNewVersionAvailable();
            }
            return;
        }
        Util.Log("*** NinjumpRaceApplicationToForeground () ");
        LAST_ON_FOCUS_TIMESTAMP = System.DateTime.Now;
        PushNotificationManager.CheckIfLaunchedViaNotification();
        TimeSpan span = DateTime.Now - ON_BACKGROUND_TIMESTAMP;

        // More than 180 seconds in the background forces a full reload. For example, 200 seconds
        // reloads, while 90 seconds goes on to restore the session, chat, polling and networking
        // below.
        if (span.TotalSeconds > 180)
        {
            ReloadGame();
            return;
        }

        Invoke("CheckForLaunchNotification", 1f);

        if (!NinjumpAPI.IsSessionValid)
        {
            RetryApiInit();
        }
        // Chat is re-initialised and friend statuses reset. If the splash scene already called
        // Connect, that flag is consumed instead of connecting a second time.
        PhotonChatManager.Init();
        if(NinjumpAPI.Friends != null)
        {
            NinjumpAPI.Friends.ResetStatus();
        }
        m_PhotonChatReconnectTryCount = 0;
        if (!PhotonChatManager.ConnectCalledFromSplash)
        {
            if (PhotonChatManager.IsConnected)
            {
                PhotonChatManager.UpdateStatus(true);
            }
            else
            {
                PhotonChatManager.Connect();
            }
        }
        else
        {
            PhotonChatManager.ConnectCalledFromSplash = false;
        }
        InvokeRepeating("RefreshRequests", 2f, 15f);
        JuneNetworking.ConnectToPhotonsBestRegion();
        // Local storage that fails its validation is wiped to factory defaults.
        if (!LocalStorage.Instance.ValidateStorage())
        {
            GameManager.RestoreToFactoryDefaults();
        }

        PurchaseManager.Instance.RequestProductData();

        NinjumpAPI.VersionCheck();
        GameEvents.SessionStarted();

        // During a started multiplayer race the race timer is advanced by the time spent away. An
        // absence of 10 seconds or more also disconnects, so a player returning after, say, 12
        // seconds loses the room.
        if (m_GameMode == GameMode.Multiplayer && m_GameState == GameState.GamePlay
            && CameraControl.instance != null && CameraControl.instance.m_RaceStarted)
        {
            if (null != GameTimer.instance)
            {
                GameTimer.instance.AddToRaceTime(span.TotalSeconds);
            }
            if (span.TotalSeconds >= 10)
            {
                JuneNetworking.Disconnect();
            }
        }

    }

    private void SetRegistrationLocalNotifications()
    {
        // Only players who have not finished the tutorial or are not registered get the reminder.
        // It replaces all scheduled local notifications with one due a day later.
        if (Tutorial.IsComplete && PlayerProfile.IsRegistered)
        {
            return;
        }
        string message = "Ninja, Join Us for some Epic Multiplayer Action";
        LocalNotificationManager.CancelAllNotification();
        LocalNotificationManager.ScheduleNotification(message, DateTime.Now.AddDays(1));
    }




    private void HandlePhotonChatOnDisconnected()
    {
        Util.Log("HandlePhotonChatOnDisconnected m_PhotonChatReconnectTryCount: " + m_PhotonChatReconnectTryCount);
        // Reconnects at most 3 times in a row, and only when the game is not reloading, the
        // network is reachable and the session is valid. HandlePhotonChatOnConnected resets the
        // count.
        if (!m_IsReloading && 
            m_PhotonChatReconnectTryCount < 3 &&
            Application.internetReachability != NetworkReachability.NotReachable && 
            NinjumpAPI.IsSessionValid)
        {
            m_PhotonChatReconnectTryCount++;
            PhotonChatManager.Connect();
        }
    }

    private void HandlePhotonChatOnConnected()
    {
        m_PhotonChatReconnectTryCount = 0;
        // Once chat connects, the player's online status is published for the current state.
        ChangeOnlineStatus(Application.loadedLevelName);
    }

    private void ReloadGame()
    {
        // The flag suppresses chat reconnects during teardown. CancelInvoke with no argument stops
        // every pending Invoke on this component, including request polling and session retries.
        m_IsReloading = true;
        NinjumpAPI.ClearSession();
        CancelInvoke();
        // A game left paused at time scale 0 would keep the splash scene frozen, so the default
        // scale is restored first.
        if (Time.timeScale == 0f)
        {
            Time.timeScale = m_fDefaultTimeScale;
        }
        // The persistent NetManager object is destroyed and any stored game invite removed, so
        // neither carries into the fresh start.
        GameObject netObj = GameObject.Find("NetManager");
        if (null != netObj)
        {
            Destroy(netObj);
        }
        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }
        // The scene stack is unwound to MainMenu before SplashScene loads, so navigation restarts
        // from a known base.
        June.SceneManager.PopScenesTill("MainMenu");
        Application.LoadLevel("SplashScene");
    }


    public void RetryApiInit()
    {
        if (PlayerProfile.IsRegistered)
        {
            // While a StartSession job is running, new attempts only log, so repeated expiry
            // events do not start parallel sessions. Kill(15f) gives each job a 15 second limit.
            if (_StartSessionJob != null && _StartSessionJob.IsRunning)
            {
                Util.Log("[GameManager] not calling retry APIInit because waiting for StartSession callback");
            }
            else
            {
                Util.Log("[GameManager] Calling StartSession from  RetryApiInit");
                _StartSessionJob = NinjumpAPI.StartSession(NinjumpApiInitCallback);
                _StartSessionJob.Kill(15f);
            }
        }
        else
        {
            Util.Log("[GameManager] not calling retry APIInit because player is not registered");
        }
    }
    private void NinjumpApiInitCallback(string sessionId, Player player)
    {
        Util.Log("[GameManager] NinjumpApiInitCallback sessionId: " + sessionId);
        // A running job is stopped and cleared before the result is handled.
        if (_StartSessionJob != null && _StartSessionJob.IsRunning)
        {
            _StartSessionJob.Kill();
            _StartSessionJob = null;
        }
        // An empty session id schedules another attempt in 10 seconds. A valid one loads friends
        // and cancels any retry still pending.
        if (string.IsNullOrEmpty(sessionId))
        {
            _StartSessionJob = null;
            Invoke("RetryApiInit", 10f);
        }
        else
        {
            NinjumpAPI.GetPlayerFriends(null);
            CancelInvoke("RetryApiInit");
        }
    }
    public void Neutralizer(NeutralizerObject sender)
    {
        // Time freeze is resolved here only for non-multiplayer modes.
        if (m_GameMode == GameMode.Multiplayer)
        {
            return;
        }

        string timeFreezeMessage = string.Empty;
        float senderPositionX = sender.m_Player.transform.position.x;
        float distance = 0;
        float timeFreezeTimeForTarget = sender.m_Player.m_PlayerAttributes.m_TimeFreezeTime;
        float reduction = 0;
        bool timeFreezeApplied = false;
        foreach (PlayerController player in m_InGamePlayers)
        {
            if (sender.m_Player.m_iPlayerID != player.m_iPlayerID)
            {
                // distance is positive when the target is behind the sender. Targets up to 250
                // behind, or anywhere ahead, get the full freeze time. Beyond 250 the factor falls
                // by distance/5000, and the target is frozen only while the factor exceeds 0.3,
                // that is, up to 3500 behind. For example, 1000 behind gives 0.8 of the sender's
                // freeze time.
                distance = senderPositionX - player.transform.position.x;
                if (distance <= 250)
                {
                    reduction = 1;
                }
                else
                {
                    reduction = 1 - distance / 5000; //Max distance for reduction = 5000
                }
                if (reduction > 0.3f)
                {
                    timeFreezeTimeForTarget = sender.m_Player.m_PlayerAttributes.m_TimeFreezeTime * reduction;
                    player.Neutralize(PowerUpType.TimeFreeze, timeFreezeTimeForTarget);
                    timeFreezeApplied = true;
                }
            }
        }

        // The sender receives a PowerHit message for the time freeze. No receiver is required.
        sender.m_Player.BroadcastMessage("PowerHit", PowerUpType.TimeFreeze, SendMessageOptions.DontRequireReceiver);

        // The slow-motion screen effect starts when any target was frozen or the sender is the
        // local player. Its duration is the last computed target time, or the sender's full freeze
        // time if no other player was processed. Restarting the Invoke extends rather than stacks
        // the effect.
        if (timeFreezeApplied || sender.m_Player.CompareTag("Player")) //if player only apply effect based on time aked on sender
        {
            Messenger.Broadcast<bool>("TimeSlowEffect", true);
            CancelInvoke("RemoveTimeSlowEffect");
            Invoke("RemoveTimeSlowEffect", timeFreezeTimeForTarget);
        }

        // The console shows a message for the local player or names the opponent who slowed time.
        if (null != sender.m_Player && sender.m_Player.tag == "Player")
        {
            timeFreezeMessage = Messeges.YOU_SLOWED_TIME;
        }
        else
        {
            timeFreezeMessage = string.Format(Messeges.OPPONENT_SLOWED_TIME, sender.m_Player.m_PlayerInfo.m_sUserName);
        }
        Messenger.Broadcast<string>("UpdateConsoleWindow", timeFreezeMessage);
    }

    void RemoveTimeSlowEffect()
    {
        CancelInvoke("RemoveTimeSlowEffect");
        Messenger.Broadcast<bool>("TimeSlowEffect", false);
    }

    public GameObject GetGenericPlayerPrefabByMode(GameMode gameMode, bool isPlayerAI)
    {
        // Single mode loads the local player prefabs and other modes load the network variants,
        // with the AI or human version chosen by isPlayerAI.
        if (gameMode == GameMode.Single)
        {
            return isPlayerAI ? (GameObject)Resources.Load("Characters/GenericAIPlayer") : (GameObject)Resources.Load("Characters/GenericPlayer");
        }
        else
        {
            return isPlayerAI ? (GameObject)Resources.Load("Characters/GenericAINetworkPlayer") : (GameObject)Resources.Load("Characters/GenericNetworkPlayer");
        }
    }

    public SkeletonDataAsset GetSkeletonDataByName(string characterName)
    {
        var skeletonDataAsset = AssetManager.Instance.GetSkeletonDataForCharacter(characterName);
        return skeletonDataAsset;
    }

    public GameObject GetPlayerPrefab(PlayerInfo playerInfo, GameMode gameMode, bool isPlayerAI)
    {
        // Returns the generic prefab for the mode. The PlayerController lookup has no effect on
        // the result.
        GameObject playerPrefab = GetGenericPlayerPrefabByMode(gameMode, isPlayerAI);
        PlayerController playerController = playerPrefab.GetComponent<PlayerController>();
        return playerPrefab;
    }

    public void SetPlayerInstance(PlayerInfo playerInfo, GameObject playerInstance)
    {
        // Applies playerInfo to a spawned player: skeleton data from the atlas name, an indicator
        // raised by the character's height offset, colour, a slowed idle animation and an optional
        // trail.
        var player = playerInstance.GetComponent<PlayerController>();
        player.m_PlayerInfo = playerInfo;
        var sde = GetSkeletonDataByName(playerInfo.m_sCharacterAtlas);
        var skeletonAnimation = player.m_Body.GetComponent<SkeletonAnimation>();
        skeletonAnimation.skeletonDataAsset = sde;
        skeletonAnimation.Reset();
        var character = CharacterManager.GetCharacterByName(player.m_PlayerInfo.m_sCharacterName);

        if (null != player.m_PlayerIndicator)
        {
            // The offset is added to the indicator's current position, so calling this twice on
            // one instance raises the indicator twice.
            var lp = player.m_PlayerIndicator.transform.localPosition;
            lp.y += character.HeightOffset;
            player.m_PlayerIndicator.transform.localPosition = lp;
        }
        // An empty colour code falls back to the character's default colour.
        if (!string.IsNullOrEmpty(playerInfo.m_sCharacterColor))
        {
            character.SetCharacterColor(skeletonAnimation.skeleton, Util.GetColorByCode(playerInfo.m_sCharacterColor));
        }
        else
        {
            character.SetCharacterColor(skeletonAnimation.skeleton, Util.GetColorByCode(character.DefaultCharacterColorValue));
        }
        // The idle animation loops on track 0 at 0.3 speed.
        skeletonAnimation.state.SetAnimation(0, "Idle", true);
        skeletonAnimation.state.TimeScale = 0.3f;


        if (!string.IsNullOrEmpty(character.Trail))
        {
            // If the trail prefab has a ParticleSystem on its root, the root becomes the trail
            // effect. Otherwise the first child particle system's object does, while the whole
            // instance is still parented to the player at local zero.
            var playerTrailPrefab = (GameObject)Resources.Load(string.Format("Prefabs/{0}", character.Trail));

            var playerTrailInstance = (GameObject)GameObject.Instantiate(playerTrailPrefab);
            var trailParticleSystem = playerTrailInstance.GetComponent<ParticleSystem>();
            if (null != trailParticleSystem)
            {
                player.m_PlayerTrailEffect = playerTrailInstance;
                player.m_PlayerTrailEffect.transform.parent = player.transform;
                player.m_PlayerTrailEffect.transform.localPosition = Vector3.zero;
            }
            else
            {
                trailParticleSystem = playerTrailInstance.GetComponentInChildren<ParticleSystem>();
                player.m_PlayerTrailEffect = trailParticleSystem.gameObject;
                playerTrailInstance.transform.parent = player.transform;
                playerTrailInstance.transform.localPosition = Vector3.zero;
            }
            // On low-end devices the trail's particle limit is divided by 8 without changing
            // emission. The water bubbles below are also divided by 8, including their emission
            // rate.
            SetParticleCountForCurrentDevice(playerTrailInstance, false, 8);
            player.EnablePlayerTrail(false);
        }

        if (null != player.m_WaterBubbles)
        {
            SetParticleCountForCurrentDevice(player.m_WaterBubbles, true, 8);
        }
    }

    public Material GetPlayerTrailMaterialByName(string characterName)
    {
        // Looks for a material named exactly characterName + "Trail", for example NinjaTrail for
        // Ninja, and returns null if none matches.
        string trailMaterialName = characterName + "Trail";
        foreach (var mat in m_PlayerTrailMaterials)
        {
            if (mat.name == trailMaterialName)
            {
                return mat;
            }
        }
        return null;
    }
   
    #region BigHouse
    public static void RestoreToFactoryDefaults()
    {
        // Wipes LocalStorage and the database, recreates the schema, re-initialises the profile
        // and turns music and sound effects back on. This ordering leaves a usable empty profile.
        Debug.LogWarning("[!!! WARNING !!!] Restoring to Factory Defaults");
        Util.Log("[Game Manager] - In RestoreToFactoryDefaults");
        LocalStorage.Instance.DeleteAll();
        Database.Delete();
        Database.MigrateSchemaToLatest();
        PlayerProfile.Initialize();
        Settings.IsBackgroundMusicOn = true;
        Settings.IsSoundFxOn = true;
    }
    #endregion

    public void AssignNewPowerToPlayer(PlayerController player, bool IsInitialPower)
    {
        Power power = new Power();
        if (m_IsPlayingTutorialMap)
        {
            // On the tutorial map the local player always gets HomingRocket. AI players get one of
            // the table values at index 1 to 3 (2, 4 or 7, cast to PowerUpType), because the
            // integer Random.Range excludes its upper bound.
            if (player.tag == "Player")
            {
                power.m_PowerType = PowerUpType.HomingRocket;
            }
            else
            {
                int[] ProbabilityRates = { 1, 2, 4, 7 };
                //Reduce probabilty of getting homing missile for the Ai players
                int index = UnityEngine.Random.Range(1, ProbabilityRates.Length);
                power.m_PowerType = (PowerUpType)ProbabilityRates[index];
                player.AssignNewPower(power);
            }
            player.AssignNewPower(power);
            return;
        }

        int number = 0;

        // With m_bRetainPower set, a player who already holds a power keeps it.
        if (player.m_CurrentPower.m_PowerType != PowerUpType.None)
        {
            if (Instance.m_bRetainPower)
            {
                return;
            }
        }

        if (IsInitialPower)
        {
            // The initial power is drawn from index 1 to 4 of this array, because the integer
            // Random.Range excludes its upper bound.
            PowerUpType[] ProbabilityRates = { PowerUpType.Shield, PowerUpType.HomingRocket
                , PowerUpType.PortalGun, PowerUpType.SuperRun, PowerUpType.Shuriken 
            };
            int index = UnityEngine.Random.Range(1, ProbabilityRates.Length);
            power.m_PowerType = ProbabilityRates[index];
            player.AssignNewPower(power);
            return;
        }


        if (m_bPowerCollectionProbability)
        {
            // Chooses the distribution row by rank. Last place always uses row 3, and other ranks
            // use rank minus 1. With 4 players, rank 1 gives row 0, rank 2 row 1 and rank 4 row 3,
            // so at least 4 rows must be loaded.
            int player_Count = m_GameMode == GameMode.Multiplayer ? PhotonNetwork.playerList.Length : Instance.m_LobbyPlayers.Count;
            //Check if player is at the end
            int index = player_Count == player.m_iPlayerCurrentRank ? 3 : player.m_iPlayerCurrentRank - 1;
            var PowerControlList = m_PowerCollectionControlList[index].m_PowerList;
            // Draws a number from 1 to the last entry's m_fMax plus one and picks the first entry
            // whose range (m_fMin, m_fMax] contains it. For example, with ranges (0,10] and
            // (10,30], a draw of 15 selects the second entry.
            number = UnityEngine.Random.Range(1, PowerControlList[PowerControlList.Count - 1].m_fMax + 1);
            foreach (Power pwr in PowerControlList)
            {
                if (number > pwr.m_fMin && number <= pwr.m_fMax)
                {

                    power.m_PowerType = pwr.m_PowerType;
                    if (m_IsPlayingTutorialMap)
                    {
                        power.m_PowerType = PowerUpType.HomingRocket;
                    }
                    player.AssignNewPower(power);
                    break;
                }
            }
        }
        else
        {
            // Without the probability table, the power type is a uniform value from 1 to 6.
            power.m_PowerType = (PowerUpType)UnityEngine.Random.Range(1, 7);
            player.AssignNewPower(power);
        }
    }

    public void ShowNativePopup(string icon, string title, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
    {
        // Stores the callback and both button texts so NativeAlertPopupCallback can tell which
        // button was pressed, and raises the popup flag that Update and the pause handlers read.
        _AlertPopupCallback = callback;
        _PositiveButtonText = positiveButtonText;
        _NegativeButtonText = negativeButtonText;
        Etcetera.m_IsShowingNativePopup = true;

        // Shows two buttons when both texts are set, otherwise a single button with whichever text
        // is set, or OK when neither is.
        if (!string.IsNullOrEmpty(positiveButtonText) &&
            !string.IsNullOrEmpty(_NegativeButtonText))
        {
            Etcetera.ShowAlert(title, message, positiveButtonText, negativeButtonText, NativeAlertPopupCallback);
        }
        else if (!string.IsNullOrEmpty(positiveButtonText))
        {
            Etcetera.ShowAlert(title, message, positiveButtonText, NativeAlertPopupCallback);
        }
        else if (!string.IsNullOrEmpty(negativeButtonText))
        {
            Etcetera.ShowAlert(title, message, negativeButtonText, NativeAlertPopupCallback);
        }
        else
        {
            Etcetera.ShowAlert(title, message, Messeges.OK, NativeAlertPopupCallback);
        }
    }

    private void NativeAlertPopupCallback(string pressedButton)
    {
        Util.Log("[GameManager] NativeAlertPopupCallback: " + pressedButton);
        Etcetera.m_IsShowingNativePopup = false;

        Util.Log("LAERT POSITIVE BUTTON " + _PositiveButtonText +
            " NEGATIVE BUTTON TEXT " + _NegativeButtonText + " PRESSED " + pressedButton + " CALL BACK " + _AlertPopupCallback);
        if (_AlertPopupCallback != null)
        {
            // Positive means the pressed text equals the stored positive text. Any other text,
            // including the Escape path's negative text, counts as negative.
            bool isPositivePressed = (pressedButton == _PositiveButtonText) ? true : false;
            _AlertPopupCallback(isPositivePressed);
        }

        //Reset the class members
        _PositiveButtonText = string.Empty;
        // The stored texts and callback are cleared, so a second answer to the same popup reaches
        // no callback.
        _NegativeButtonText = string.Empty;
        _AlertPopupCallback = null;
    }

    public bool CheckAppUpdateAndChatStatus()
    {
        // Returns false and shows the update prompt when a new version is required. Otherwise it
        // starts a chat connect if one is possible and returns true.
        if (NinjumpAPI.IsNewVersionAvailable)
        {
            Util.Log("[GameManager] CheckStatusOfAllServices- New version available");
            OnNewVersionAvailable();
            return false;
        }
        else
        {
            if (!PhotonChatManager.IsConnected &&
                !m_IsReloading &&
                Application.internetReachability != NetworkReachability.NotReachable && 
                NinjumpAPI.IsSessionValid)
            {
                Util.Log("[GameManager] CheckStatusOfAllServices- PhotonChat not connected. Calling PhotonChat.Connect");
                PhotonChatManager.Connect();
            }
        }
        return true;
    }

    public void ChangeOnlineStatus(string currentSceneName)
    {

        // Publishes Racing during GamePlay and Online otherwise. Nothing is sent while chat is
        // disconnected.
        if (PhotonChatManager.IsConnected)
        {
            if (m_GameState == GameState.GamePlay)
            {
                PhotonChatManager.UpdateStatus(Schema.PlayerFriendStatus.Racing);
            }
            else
            {
                PhotonChatManager.UpdateStatus(Schema.PlayerFriendStatus.Online);
            }
        }
    }

    public void OnNewVersionAvailable()
    {
        Util.Log("[GameManager] OnNewVersionAvailableCallback");
        // The update prompt is deferred during a race. Otherwise it clears the session, unfreezes
        // time, destroys NetManager, drops any stored invite and disconnects before showing the
        // prompt.
        if (m_GameState == GameState.GamePlay)
        {
            return;
        }
        NinjumpAPI.ClearSession();

        if (Time.timeScale == 0f)
        {
            Time.timeScale = m_fDefaultTimeScale;
        }
        GameObject netObj = GameObject.Find("NetManager");
        if (null != netObj)
        {
            Destroy(netObj);
        }
        if (June.SceneManager.SceneAttributes.ContainsKey("GameInvite"))
        {
            June.SceneManager.SceneAttributes.Remove("GameInvite");
        }
        JuneNetworking.Disconnect();
        Etcetera.ShowAlert(Messeges.NEW_VERSION_TITLE, Messeges.NEW_VERSION_MESSAGE, Messeges.Update, OnUpdateAppTap);
    }
    public void OnUpdateAppTap(string actionButton)
    {
        // Opens the store page, then shows the update prompt again, so the game stays blocked
        // until the app is updated.
        Application.OpenURL("http://play.google.com/store/apps/details?id=com.velvevan.njdash");
        OnNewVersionAvailable();
    }

    private void OnServerNotAvailable(string message)
    {
        Util.Log("[GameManager] OnServerNotAvailable");
        // The player leaves the current room, and an empty message is replaced with a default
        // text. Tapping the alert's button reloads the game.
        JuneNetworkingManager.LeaveRoom(null);
        message = string.IsNullOrEmpty(message) ? "Server is not reachable. Please check your internet." : message;
        Etcetera.ShowAlert(Messeges.Can_t_connect, message, Messeges.OK, OnServerDownOnTap);
    }

    private void HandleOnPlayerNotFound()
    {
        // A player-not-found response stops the session job, request polling and pending retries
        // before reloading, so none of them fires during the reload.
        if (_StartSessionJob != null && _StartSessionJob.IsRunning)
        {
            _StartSessionJob.Kill();
            _StartSessionJob = null;
        }
        CancelInvoke("RefreshRequests");
        CancelInvoke("RetryApiInit");
        ReloadGame();
    }

    public void OnServerDownOnTap(string actionButton)
    {
        ReloadGame();
    }

    /// <summary>
    /// Set max number of particles based on device's RAM and graphics configuration.
    /// </summary>
    /// <param name="particleGo"></param>
    /// <param name="changeEmmision">if set to <c>true</c> emmission value is also divided by factor.</param>
    public static void SetParticleCountForCurrentDevice(GameObject particleGo, bool changeEmmision = false, int factorOnLowEnddevice = 1)
    {
        // Does nothing unless Settings marks the device as low-end.
        if (!Settings.IsLowEndDevice)
        {
            return;
        }

        // The object is activated temporarily because GetComponentsInChildren, as called here,
        // skips inactive children. Its previous active state is restored at the end.
        bool isActive = particleGo.activeInHierarchy;
        particleGo.SetActive(true);

        int factor = factorOnLowEnddevice;

        // A factor of 1 means no explicit factor was given, so the factor becomes 6 on devices
        // with 256 MB of memory or less and 4 on other low-end devices.
        if (factorOnLowEnddevice == 1)
        {
            if (SystemInfo.systemMemorySize <= 256)
            {
                factor = 6;
            }
            else if (Settings.IsLowEndDevice)
            {
                factor = 4;
            }
        }

        ParticleSystem[] particleSystems = particleGo.GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            if (null != ps)
            {
                // maxParticles uses integer division and emissionRate float division. For example,
                // factor 8 turns 100 max particles into 12 and an emission rate of 20 into 2.5,
                // and an emission rate of 0 is left unchanged.
                ps.maxParticles = ps.maxParticles / factor;
                if (changeEmmision && ps.emissionRate > 0)
                {
                    ps.emissionRate = ps.emissionRate / factor;
                }
            }
        }
        particleGo.SetActive(isActive);
    }
}
