/*
 * Keeps one persistent, per-client coordinator for a networked race: it hands out spawn indexes,
 * counts readiness and level-load acknowledgements, and schedules the race start at a shared
 * Photon clock time. The master client drives the sequence: InstantiatePlayers sends each player a
 * spawn index; each client then spawns its controller. Update waits for enough NotifyPlayerReady
 * calls, then ClientPlayerReady broadcasts NetworkLoadLevel with an absolute start time. After
 * each client's own NotifyLevelLoadComplete, Update calls StartGame once PhotonNetwork.time
 * reaches that time. The same object also runs the time-freeze power-up, pre- and post-race speech
 * bubbles, disconnect handling and level-number storage in room properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Each client have one instance of NetManager which will have reference the total number of players
// and every player controller they have in the match. It also is used for NetworkControllers to communicate
// with the players in the current match through RPC.

public class PostRaceTauntElements {
    public string m_PlayerName;
    public string m_Taunt;
    /// <summary>
    /// When this is null, ShowPostRaceTaunts drops the entry from the queue instead of showing it.
    /// </summary>
    public GameObject m_SpeechBubble;
}

public class NetManager : Photon.MonoBehaviour {
    #region CONSTANTS
    /// <summary>
    /// Seconds added to the current Photon time to get the race start time that ClientPlayerReady
    /// broadcasts.
    /// </summary>
    public const double TIME_TO_START_RACING = 5.0;
    /// <summary>
    /// Short keys into Photon player and room custom-property hashtables; every client must use the
    /// same strings to read each other's values.
    /// </summary>
    public const string NET_PLAYER_NAME = "pn";
    public const string NET_CHARACTER_ATLAS = "cr";
    public const string NET_CHARACTER_COLOR = "cl";
    public const string NET_SPAWN_POINT = "sp";
    public const string NET_PRE_RACE_TAUNT = "pr";
    public const string NET_POST_RACE_TAUNT_FIRST = "tf";
    public const string NET_POST_RACE_TAUNT_SECOND = "ts";
    public const string NET_POST_RACE_TAUNT_LAST = "tl";
    public const string NET_ROOM_ID = "ri";
    public const string NET_BOTS_ALLOWED = "ba";
    public const string NET_PRIVATE_ROOM_KEY = "O";
    public const string NET_IS_BOT = "ib";
    public const string NET_AVATAR_URL = "av";
    public const string NET_PLAYER_LEVEL = "pl";
    public const string NET_RACES_PLAYED = "rp";
    public const string NET_LEVEL_ID = "LV";
    public const string NET_MATCHMAKING_LEVEL = "ml";

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it points at the live object between those calls.
    /// </summary>
    public static NetManager instance = null;

    #endregion CONSTANTS
    #region PUBLIC MEMBERS

    
    /// <summary>
    /// Incremented by NotifyPlayerReady; the master's Update compares it with the room's player
    /// count and resets it to zero when it fires.
    /// </summary>
    public int m_iPlayerReadyCount = 0;
    /// <summary>
    /// Counts NotifyLevelLoadComplete calls. InstantiatePlayer sets it to zero, and the master's
    /// Update also resets it once it reaches the player count.
    /// </summary>
    public int m_iLevelLoadCount = 0;
    public int m_iPlayersInstantiatedCount = 0;

    //This list will always be sorted in a way that the children with index 0 is the player/bot who came first
    public List<LevelSpawnPoint>    m_SpawnPointList        = new List<LevelSpawnPoint>();
    /// <summary>
    /// Filled by AddNetworkedPlayerControllerToList. Entries can become null when their objects are
    /// destroyed, which is why most loops over it check for null.
    /// </summary>
    public List<PlayerController>   m_PlayerControllerList  = new List<PlayerController>();
    /// <summary>
    /// A queue that ShowPostRaceTaunts and HidePostRaceTaunt work through from the front, one entry
    /// at a time.
    /// </summary>
    public List<PostRaceTauntElements> m_PostRaceTaunts = new List<PostRaceTauntElements>();

    /// <summary>
    /// Set only when the local client's own level-load notice arrives; Update clears it just before
    /// calling StartGame, so StartGame runs once per trigger.
    /// </summary>
    private bool    m_bStartGameTriggered = false;
    /// <summary>
    /// An absolute PhotonNetwork.time value, not a duration. Zero means no start time has been
    /// received, and Update ignores the trigger until it is set.
    /// </summary>
    private double   m_fGameStartTime      = 0;
    
    public bool     m_bIncludeBots=false;
    public int      m_iAIPlayersCount = 0;

    /// <summary>
    /// Set from the room properties in NetworkLoadLevel and used by LoadLevel.
    /// </summary>
    private int     m_iCurrentLevelNumber = 0;

    public bool SpecialSuperRun;
    public bool SpecialPortal;
    public bool SpecialRocket;
    public bool SpecialPunchBox;
    public bool SpecialShield;
    public bool SpecialShuriken;
    public bool Doubler;
    public bool Tripler;
    public bool Fourplay;

    #endregion PUBLIC MEMBERS

    #region PRIVATE MEMBERS
    
    private NetworkController           m_NetworkController = null;

    /// <summary>
    /// -1 means no ID has been received; CheckAndAssignWinningPointID stops retrying in that case.
    /// </summary>
    private int m_WinningPointViewID = -1;
    private bool m_WinningPointViewIDAssigned = false;
    
    //This will let us know what stage in terms of loading the level every client is in.

    MultiplayerGameState            m_iCurrentGameState = MultiplayerGameState.NotStarted;
    private bool                    m_DidChargeForRace=false;

    /// <summary>
    /// Seconds each pre-race bubble stays up and each post-race taunt is shown; it is also the gap
    /// between pre-race bubble calls.
    /// </summary>
    private float                   TAUNT_DISPLAY_DURACTION = 1.5f;
    /// <summary>
    /// Index into m_PlayerControllerList of the next player whose pre-race taunt is checked.
    /// </summary>
    private int                     m_PreRaceTountShownCount = 0;
    /// <summary>
    /// Non-null while a post-race taunt is on screen; ShowPostRaceTaunts refuses to start another
    /// until HidePostRaceTaunt clears it.
    /// </summary>
    private PostRaceTauntElements   m_CurrentlyDisplayingTaunt = null;

    private List<PlayerController> _PlayerSortedByRank;
    public List<PlayerController> PlayerSortedByRank {
        get {
            // A fresh copy is built on every read, so callers can change the result without
            // touching m_PlayerControllerList.
            _PlayerSortedByRank = new List<PlayerController>(m_PlayerControllerList);
            _PlayerSortedByRank.RemoveAll(p => p == null);
            // Ascending by distance to the winning point, so index 0 is the player closest to the
            // finish, i.e. the leader.
            _PlayerSortedByRank.Sort((PlayerController p1,PlayerController p2)=> { return p1.DistanceFromWinningPoint.CompareTo(p2.DistanceFromWinningPoint); });
            return _PlayerSortedByRank;
        }
    }

    public string CurrentRoomName {
        get {
            // Returns an empty string when the client is not in a room or the room has no
            // properties.
            if (PhotonNetwork.room == null || PhotonNetwork.room.customProperties == null) {
                return string.Empty;
            }
            ExitGames.Client.Photon.Hashtable p = PhotonNetwork.room.customProperties;
            string room_name = p[NET_ROOM_ID].ToString();
            return room_name;
        }
    }

    public bool CanStartTheGame { get {
            // False when the local player is alone; NotifyLevelLoadComplete uses this to end the
            // match.
            return PhotonNetwork.inRoom && PhotonNetwork.playerList.Length > 1;
        }
    }
    #endregion PRIVATE MEMBERS

    private string[] _OtherPlayersUsernames;
    public string[] OtherPlayersUsernames {
        get {
            // Built only on the first read and then returned as is, so players who join or leave
            // later do not change it. A slot stays null when that player has no name property, so
            // the array stays aligned with PhotonNetwork.otherPlayers.
            if (_OtherPlayersUsernames == null) {
                _OtherPlayersUsernames = new string[PhotonNetwork.otherPlayers.Length];
                int i = 0;
                foreach (PhotonPlayer player in PhotonNetwork.otherPlayers) {
                    if (player.customProperties != null && player.customProperties.ContainsKey(NET_PLAYER_NAME)) {
                        _OtherPlayersUsernames[i] = (string)player.customProperties[NET_PLAYER_NAME];
                    }
                    i++;
                }
            }
            return _OtherPlayersUsernames;
        }
    }

    private string[] _OtherPlayersCostumes;
    public string[] OtherPlayersCostumes {
        get {
            // Same one-time, index-aligned build as OtherPlayersUsernames, but it reads the
            // character-atlas property.
            if (_OtherPlayersCostumes == null) {
                _OtherPlayersCostumes = new string[PhotonNetwork.otherPlayers.Length];
                int i = 0;
                foreach (PhotonPlayer player in PhotonNetwork.otherPlayers) {
                    if (player.customProperties != null && player.customProperties.ContainsKey(NET_CHARACTER_ATLAS)) {
                        _OtherPlayersCostumes[i] = (string)player.customProperties[NET_CHARACTER_ATLAS];
                    }
                    i++;
                }
            }
            return _OtherPlayersCostumes;
        }
    }
    
    void Awake(){
        // DontDestroyOnLoad keeps this object and its player list alive through the level loads
        // that LoadLevel triggers.
        instance = this;
        DontDestroyOnLoad( gameObject );
        m_iCurrentGameState = MultiplayerGameState.NotStarted;
        m_bStartGameTriggered = false;
        m_bIncludeBots = false;
    }

	// Use this for initialization
	void Start () {
        // Runs after Awake, so the list starts empty even if it was filled in the inspector.
        m_PlayerControllerList.Clear();
	}

    /// <summary>
    /// Replay destroys this object, and this makes the static reference null rather than leaving it
    /// pointing at a destroyed component.
    /// </summary>
    void OnDestroy() {
        instance = null;
    }

   /// <summary>
   /// Two phases are polled each frame. On the master, the ready count reaching the player count
   /// triggers the level-load broadcast. On every client, the shared clock passing m_fGameStartTime
   /// starts the race.
   /// </summary>
   void Update() {
        
        // Resetting things needed for Loading and instantiating players  
        if (PhotonNetwork.isMasterClient) {
            
            // All players and instantiated and are ready to start loading the level
            if (m_iCurrentGameState == MultiplayerGameState.InstantiatingPlayers &&
                m_iPlayerReadyCount >= PhotonNetwork.playerList.Length) {
                // The state is reset before ClientPlayerReady so the next frame does not send
                // NetworkLoadLevel again while the count check still holds.
                m_iCurrentGameState = MultiplayerGameState.NotStarted;
                m_iPlayerReadyCount = 0;
                ClientPlayerReady();
            }

            // All players have loaded the levels
            if (m_iLevelLoadCount >= PhotonNetwork.playerList.Length) {
                // Resets the counter for the next round. This runs even when the counts come from
                // a previous match, which is why InstantiatePlayer also clears it.
                m_iLevelLoadCount = 0;
                m_iCurrentGameState = MultiplayerGameState.NotStarted;
            }
        }

        // The check against m_fGameStartTime != 0 keeps the race from starting immediately on a
        // client whose trigger fired before NetworkLoadLevel supplied a time.
        if (m_bStartGameTriggered && m_fGameStartTime != 0 && PhotonNetwork.time >= m_fGameStartTime) {
            Util.Log("[NetManager] m_fGameStartTime: " + m_fGameStartTime + " Time: " + PhotonNetwork.time);
            m_bStartGameTriggered = false;
            StartGame();
        }
    }

    //Populates the Spawn Points. It sorts them according to thir starting position and associates
    // the Spawn point according to the numeric position the players are in. This will be used 
    //when the game starts to spawn the players in the appropriate spawn points
    void PopulateSpawnPoints() {
        // All LevelSpawnPoint objects in the loaded scene are collected, so this must run after
        // the level finishes loading.
        m_SpawnPointList.Clear();
        // Get all the spawn points from the level and add them to the list. 
        LevelSpawnPoint[] level_spawn_points = FindObjectsOfType( typeof(LevelSpawnPoint) ) as LevelSpawnPoint[];
        foreach ( LevelSpawnPoint level_spawn_point in level_spawn_points )
        {
            m_SpawnPointList.Add( level_spawn_point );
        }

        // Sort the list so the 0th index will always be the 1st players spawn, 1st 
        //index will always be the 2nd players' spawn
        m_SpawnPointList.Sort(delegate(LevelSpawnPoint x, LevelSpawnPoint y)
            {
                return x.m_iStartingPosition.CompareTo( y.m_iStartingPosition );
            }
        );
        for ( int i = 0; i < m_PlayerControllerList.Count; i++ )
        {
            PlayerController current_player_controller = m_PlayerControllerList[i];

            if (current_player_controller == null) {
                continue;
            }
            // Rank is 1-based. Rank 1 takes index 0, the spawn with the lowest
            // m_iStartingPosition, and rank 3 takes index 2. A rank outside 1..spawn count would
            // throw.
            current_player_controller.transform.position = m_SpawnPointList[current_player_controller.m_iPlayerCurrentRank - 1].transform.position;
            current_player_controller.ShowFBPic();
        }
    }

    /// <summary>
    /// Applies the time-freeze power-up that sender fired. Only controllers this client owns are
    /// affected, and only when they are not the sender, so each client freezes its own players. The
    /// duration scales down with how far behind the sender they are.
    /// </summary>
    public void Neutralizer( NeutralizerObject sender )
    {
        if (null == sender.m_Player || null == sender.m_Player.photonView) {
            return;
        }

        if(GameManager.Instance.m_GameMode == GameMode.Multiplayer && m_PlayerControllerList!=null && m_PlayerControllerList.Count > 0)
        {
            string message  = string.Empty;
            float playerPos = sender.m_Player.transform.position.x;
            float distance  = 0.0f;
            float timeFreeze = sender.m_Player.m_PlayerAttributes.m_TimeFreezeTime;
            float percentInverse = 0.0f;
            bool playerHit = false;
            foreach ( PlayerController current_player_controller in m_PlayerControllerList )
            {
                if (null != current_player_controller && null != current_player_controller.photonView && sender.m_Player.photonView.viewID != current_player_controller.photonView.viewID && current_player_controller.photonView.isMine)
                {
                    // Positive when the target is behind the sender on the x axis. A negative
                    // value means the target is ahead; it falls into the <= 250 branch and gets
                    // the full effect.
                    distance = playerPos - current_player_controller.transform.position.x;
                    if(distance <= 250)
                    {
                        percentInverse = 1.0f;
                    } else {
                        // Linear falloff over 5000 units. For example, distance 1000 gives 0.8 and
                        // therefore 80% of the freeze time; distance 4000 gives 0.2, which is
                        // below the 0.3 threshold, so that player is not hit. The cut-off is just
                        // under 3500 units.
                        percentInverse = 1.0f - ((distance)/5000);
                    }
                    if(percentInverse > 0.3)
                    {
                        timeFreeze = sender.m_Player.m_PlayerAttributes.m_TimeFreezeTime * (percentInverse);
                        Debug.Log("Applyign time freeze on " + current_player_controller.m_PlayerInfo.m_sPlayerName + " for " + percentInverse + " timeFreezeDuration: " + timeFreeze);
                        current_player_controller.Neutralize( PowerUpType.TimeFreeze, timeFreeze );
                        playerHit = true;
                        // Assumes a stats entry already exists under this player's user name;
                        // entries are created in InstantiatePlayer and InstantiateAIPlayer.
                        GameManager.Instance.m_GameStats[current_player_controller.m_PlayerInfo.m_sUserName].hit_by_timefreeze += 1;
                   }
                }
            }

            // A sender tagged "Player" is treated as the local human and gets the first-person
            // message; every other sender is named in the opponent message.
            if ( null != sender.m_Player && sender.m_Player.tag == "Player" )
            {
                message = Messeges.YOU_SLOWED_TIME;
            }
            else
            {
                message = string.Format( Messeges.OPPONENT_SLOWED_TIME, sender.m_Player.m_PlayerInfo.m_sUserName );
            }

            // The screen effect shows only if a local player was frozen or the local client fired
            // the power-up. Cancelling first restarts the timer, so a second freeze extends the
            // effect instead of being cut short by the first timer. The delay is the last scaled
            // freeze time, or the base time if nobody was hit.
            if (playerHit || sender.m_Player.photonView.isMine) {
                Messenger.Broadcast<bool>( "TimeSlowEffect", true );
                CancelInvoke("RemoveTimeSlowEffect");
                Invoke( "RemoveTimeSlowEffect", timeFreeze );
            }
            Messenger.Broadcast<string>( "UpdateConsoleWindow", message );
        }
    }

    void RemoveTimeSlowEffect() {
        // Cancelling here also covers direct calls, so a still-pending invoke cannot switch the
        // effect off a second time later.
        CancelInvoke( "RemoveTimeSlowEffect" );
        Messenger.Broadcast<bool>( "TimeSlowEffect", false );
    }

    public void IncludeBots( bool isTrue )
    {
        m_bIncludeBots = isTrue;
        if ( PhotonNetwork.isMasterClient )
        {
            // Only the master forwards the setting, so other clients follow the master's choice.
            photonView.RPC( "SetIncludeAiPlayer", PhotonTargets.Others, new object[] {isTrue} );
        }
    }

    // Register the local NetworkController so we can use RPC to communicate with other clients 
    // NOTE: There is one NetworkController per player, so there should be no conflict with RPC targeting a specific player
    public void RegisterNetworkController( NetworkController netCtrl ) {
        // Called when a new local NetworkController appears. Every counter, the start trigger and
        // the game state are reset, so leftovers from an earlier match cannot satisfy Update's
        // checks.
        m_NetworkController = netCtrl;

        // Resetting things needed for Loading and instantiating players 
        m_iPlayerReadyCount         = 0;
        m_iLevelLoadCount           = 0;
        m_iPlayersInstantiatedCount = 0;

        m_bStartGameTriggered       = false;
        m_fGameStartTime            = 0;

        m_iCurrentGameState         = MultiplayerGameState.NotStarted;

    }

    void LoadLevel()
    {
        // Guards against double entry: a pending invoke is dropped, and a call made while already
        // in LoadingLevels returns without loading twice.
        CancelInvoke( "LoadLevel" );
        if ( m_iCurrentGameState == MultiplayerGameState.LoadingLevels )
        {
            return;
        }
        
        m_iCurrentGameState = MultiplayerGameState.LoadingLevels;
        
        LevelManager.UpdateLastPlayedLevel( m_iCurrentLevelNumber );

        // The game state is switched to GamePlay before the level change is requested.
        GameManager.Instance.ChangeGameState( GameState.GamePlay );
        GameManager.Instance.ChangeLevel( m_iCurrentLevelNumber );
    }

    /*
     * This is the main function which instantiates every player controller in the room.
     * It is only called by the MasterClient in the senario of Multiplayer. After deciding
     * the position for each player and start loading the level.
     */

    public void InstantiatePlayers() {
        // The spawn index follows the order of PhotonNetwork.playerList, so the first listed
        // player gets 0. The local player is handled directly and everyone else by a targeted RPC.
        Util.Log("[NetManager] InstantiatePlayers");
        int spawnIndex = 0;
        foreach ( PhotonPlayer player in PhotonNetwork.playerList ) {
            if ( player == PhotonNetwork.player ) {
                InstantiatePlayer(spawnIndex);
            } else {
                photonView.RPC( "InstantiatePlayer", player, new object[] { spawnIndex } );
            }
            spawnIndex++;
        }
    }

    // The following are the RPC calls to be used by NetManager instance at each client to 
    // perform things we need to do outside the actual player controller of each player.
    // For now those things are related to starting the race and asking the NetManager to
    // instantiate the player controller on behalf of itself.

    [PunRPC] 
    public void ShowGameStartingCountDown( double timeToStartCountDown )
    {
        
        // Turns the shared absolute start time into seconds remaining on this client's clock. For
        // example, a start time of 1000.0 received at Photon time 997.5 gives 2.5.
        m_NetworkController.m_GameStartTime = timeToStartCountDown - PhotonNetwork.time;
        m_NetworkController.GameStarting();

        //Send this to anyone you don't own this message.( i.e if you are not the 
        //master client, clients will ask master client to gameStart the game
        //and the master client will end the message to all so that everyone starts the game
        
        if (PhotonNetwork.isMasterClient) {
            // Only the master relays, so a copy that arrives from the master is not sent on again.
            photonView.RPC( "ShowGameStartingCountDown", PhotonTargets.Others, new object[] { timeToStartCountDown } );
        }
    }

    [PunRPC]
    public void StopGameStartCounter() {
        m_NetworkController.ResetGameStartCounter();
        if ( PhotonNetwork.isMasterClient ) {
            // Relayed by the master in the same way as ShowGameStartingCountDown.
            photonView.RPC( "StopGameStartCounter", PhotonTargets.Others, new object[] {} );
        }
    }

    /// <summary>
    /// Received by every client, the master included. It stores the shared start time and loads the
    /// level number currently kept in the room properties.
    /// </summary>
    [PunRPC]
    public void NetworkLoadLevel(double timeToStartGame)
    {
        m_fGameStartTime = timeToStartGame;
        int levelNumber = GetCurrentLevelNumberFromRoom();
        LevelInfo levelInfo = LevelManager.GetLevelInfoByLevelNumber(levelNumber);
        GameManager.Instance.m_CurrentGamePlayLevelNumber = levelNumber;
        m_iCurrentLevelNumber = levelNumber;
        LoadLevel();
    }

    // Tells every client to load the level, with the race starting after a fixed delay plus the ping (capped at one second)
    void ClientPlayerReady()
    {
        // Worked example: with a 180 ms ping, the start is now + 5 + 0.18 s; with a 1500 ms ping,
        // the added ping is capped to 1 s, giving now + 6 s.
        double startTime = PhotonNetwork.time + TIME_TO_START_RACING;
        float pingSeconds = PhotonNetwork.GetPing() / 1000f;
        startTime += pingSeconds > 1f ? 1f : pingSeconds;
        Util.Log("Start race after :" + (TIME_TO_START_RACING + pingSeconds));
        photonView.RPC( "NetworkLoadLevel", PhotonTargets.All, new object[] { startTime } );
    }

    /// <summary>
    /// Reached from Update at the scheduled time. The GameStarted check makes repeated calls do
    /// nothing.
    /// </summary>
    void StartGame()
    {
        if (m_iCurrentGameState == MultiplayerGameState.GameStarted) {
            return;
        }
        
        m_iCurrentGameState = MultiplayerGameState.GameStarted;
        HUDManager.Instance.StopLoading();
        HUDManager.Instance.StartCountDown( m_fGameStartTime );


        if ( m_PlayerControllerList != null )
        {
            for ( int i = 0; i < m_PlayerControllerList.Count; i++ )
            {
                PlayerController current_player_controller = m_PlayerControllerList[i];

                // Only controllers this client owns get their first power, so each power is
                // assigned on exactly one client. OnMapLoad runs for every controller.
                if (current_player_controller.photonView.isMine) {
                    current_player_controller.gameObject.SendMessage( "AssignFirstPower" );
                }
                current_player_controller.OnMapLoad();
            }
        }
    }

    /// <summary>
    /// Ends the match when the local player is alone. Otherwise it counts one loaded client. When
    /// the ID is this client's own, it relays the notice to others, places players on spawns,
    /// starts the pre-race taunts and arms the start trigger. Copies received from other clients
    /// only increase the count.
    /// </summary>
    [PunRPC]
    public void NotifyLevelLoadComplete( int playerID )
    {
        if ( !CanStartTheGame )
        {
            if ( null != HUDManager.Instance )
            {
                JuneNetworkingManager.LeaveRoom();
                HUDManager.Instance.ShowDisconnectedPopup( Messeges.ALL_OTHER_PLAYERS_DISCONNECTED, "Game Ended" );
            }
            return;
        }
        m_iLevelLoadCount++;
        if ( playerID == PhotonNetwork.player.ID )
        {
            photonView.RPC( "NotifyLevelLoadComplete", PhotonTargets.Others, new object[] { PhotonNetwork.player.ID } );
            
            PopulateSpawnPoints();
            ShowPreRaceTaunts();
            
            m_bStartGameTriggered = true;
        }
    }

    [PunRPC]
    public void NotifyPlayerReady( int playerID )  {
        // Logs the count before the increment.
        Util.Log("[NetManager] NotifyPlayerReady: " + m_iPlayerReadyCount);
        m_iPlayerReadyCount++;
    }

    /* 
     * This is called from the Master client as RPC so that it instantiants the player controller
     * on his own. Each client receives this message and one would identify with it's player.ID and go forth with spawning.
     */
    [PunRPC]
    public void InstantiatePlayer( int spawnPointIndex ) {
        // Every client runs this with the index the master chose. It creates at most one
        // controller owned by the local player, waiting for the NetworkController to register if
        // needed.
        Util.Log("[NetManager] InstantiatePlayer: " + PhotonNetwork.player.ID);
        //If the player has already been instantiated, return or else you will 
        //end up making two players
        if (null == m_NetworkController || m_NetworkController.m_PlayerInstantiationStarted)
        {
            foreach (PlayerController pc in m_PlayerControllerList) {
                if (null != pc && null != pc.photonView && pc.photonView.owner != null && pc.photonView.owner.ID == PhotonNetwork.player.ID) {
                    Util.Log("[NetManager] Player already instantiated");
                    return;
                }
            }
        }

        // A NetworkController is required. When none is registered yet, the call is retried from a
        // coroutine instead of being dropped.
        if (null == m_NetworkController) {
            StartCoroutine(InstantiatePlayerWhenRegistered(spawnPointIndex));
            return;
        }

        int levelNumber = GetCurrentLevelNumberFromRoom();

        // The flag is set before spawning, so a repeated call takes the duplicate check above.
        m_NetworkController.m_PlayerInstantiationStarted=true;

        GameManager.Instance.m_CurrentGamePlayLevelNumber = levelNumber;
        
        m_iLevelLoadCount = 0; // This is definetely a hack. It is being used in Update handler.
        m_iCurrentGameState = MultiplayerGameState.InstantiatingPlayers;

        ExitGames.Client.Photon.Hashtable h = PhotonNetwork.player.customProperties;
        // Publishing the spawn index in this player's properties lets other clients read it from
        // the NET_SPAWN_POINT key.
        h[NET_SPAWN_POINT] = spawnPointIndex;
        PhotonNetwork.player.SetCustomProperties(h);

        if ( GameManager.Instance.PlayAsAI)
        {
            InstantiateAIPlayer( PlayerProfile.Username, PlayerProfile.CurrentCharacter.Name, spawnPointIndex );
        }
        else
        {
            // The prefab is created by name through PhotonNetwork.Instantiate, so every client in
            // the room gets a copy owned by this player.
            GameObject playerGameObject = PhotonNetwork.Instantiate( "GenericNetworkPlayer", Vector3.zero, Quaternion.identity, 0 );
            NetworkedPlayerController tempNetPlayer = playerGameObject.GetComponent<NetworkedPlayerController>();

            tempNetPlayer.SetPlayer( spawnPointIndex );

            if (GameManager.Instance.m_GameStats == null) {
                GameManager.Instance.m_GameStats = new Dictionary<string,GameStats>();
            }

            // Stats are keyed by this player's name property; an existing entry from the same
            // session is kept rather than replaced.
            if (!GameManager.Instance.m_GameStats.ContainsKey(PhotonNetwork.player.customProperties[NET_PLAYER_NAME].ToString() )) {
                LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);
                GameStats stats = new GameStats(CurrentRoomName)
                {
                    start_timestamp = Util.ToUnixTimestamp(DateTime.Now),
                    level_name = level.Name,
                    level_map=level.MapName,
                    player_level = PlayerLevelManager.CurrentPlayerLevel.Level,
                    player_name = PhotonNetwork.player.customProperties[NET_PLAYER_NAME].ToString(),
                    player_avatar = PhotonNetwork.player.customProperties[NET_CHARACTER_ATLAS].ToString(),
                    starting_pos = (spawnPointIndex+1),
                    is_ai = false,
                    is_multiplayer = GameManager.Instance.m_GameMode == GameMode.Multiplayer,
                    is_friends_race = GameManager.Instance.m_RaceType == "f",
                    ai_level = level.AILevelCSV,
                    other_player_names = OtherPlayersUsernames,
                    other_player_avatar = OtherPlayersCostumes,
                };
                GameManager.Instance.m_GameStats.Add(PhotonNetwork.player.customProperties[NET_PLAYER_NAME].ToString(), stats);
            }
        }
    }

    // Waits while this client stays in the room that sent the spawn index.
    private IEnumerator InstantiatePlayerWhenRegistered( int spawnPointIndex ) {
        // Checks once per frame. Leaving the room ends the wait without spawning.
        while (null == m_NetworkController && PhotonNetwork.inRoom) {
            yield return null;
        }
        if (null != m_NetworkController) {
            InstantiatePlayer(spawnPointIndex);
        }
    }

    [PunRPC]
    void InstantiateAIPlayer( string playerName, string characterName, int spawnPointIndex )
    {
        // Spawns a bot owned by this client. PlayAsAI also routes here with the local profile's
        // name and character.
        GameManager.Instance.m_CurrentGamePlayLevelNumber = GetCurrentLevelNumberFromRoom();
        Util.Log("[NetManager] InstantiateAIPlayer");
        Character character = CharacterManager.GetCharacterByName( characterName );
        GameObject playerGameObject = PhotonNetwork.Instantiate( "GenericAINetworkPlayer", Vector3.zero, Quaternion.identity, 0 );
        AINetworkedPlayerController tempNetAIPlayer = playerGameObject.GetComponent<AINetworkedPlayerController>();
       
        // Player info is filled before SetPlayer is called on the bot.
        tempNetAIPlayer.m_PlayerInfo.m_sUserName = playerName;
        tempNetAIPlayer.m_PlayerInfo.m_sCharacterName = characterName;
        tempNetAIPlayer.m_PlayerInfo.m_sCharacterAtlas = character.CharacterAtlas;
        // With PlayAsAI the profile's chosen color is used; otherwise it is the character's
        // default.
        tempNetAIPlayer.m_PlayerInfo.m_sCharacterColor = GameManager.Instance.PlayAsAI ? PlayerProfile.CurrentCharacterColor : character.DefaultCharacterColorValue;
        tempNetAIPlayer.SetPlayer( spawnPointIndex );

        if (GameManager.Instance.m_GameStats == null) {
            GameManager.Instance.m_GameStats = new Dictionary<string, GameStats>();
            }

        // Bot stats are keyed by the given name, so two bots with the same name share one entry.
        if (!GameManager.Instance.m_GameStats.ContainsKey(playerName)) {
            LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);
            GameStats stats = new GameStats(CurrentRoomName)
                {
                    start_timestamp = Util.ToUnixTimestamp(DateTime.Now),
                    level_name = level.Name,
                    level_map=level.MapName,
                    player_level = 1,
                    player_name = playerName,
                    player_avatar = characterName,
                    starting_pos = (spawnPointIndex + 1),
                    is_ai = false,
                    is_multiplayer = GameManager.Instance.m_GameMode == GameMode.Multiplayer,
                    is_friends_race = GameManager.Instance.m_RaceType == "f",
                    ai_level = level.AILevelCSV,
                    other_player_names = OtherPlayersUsernames,
                    other_player_avatar = OtherPlayersCostumes,
                };
            GameManager.Instance.m_GameStats.Add(playerName, stats);
        }
        
    }

  
    
    /// <summary>
    /// Gives the scene's WinningPoint the photon view ID chosen elsewhere, so every client
    /// addresses it by the same ID. If the level is not loaded yet and no WinningPoint exists, it
    /// retries every second.
    /// </summary>
    [PunRPC]
    void AssignViewIDToWinningPoint( int viewID )
    {
        Util.Log("[NetManager]AssignViewIDToWinningPoint " + viewID);
        m_WinningPointViewIDAssigned = true;
        m_WinningPointViewID = viewID;
        WinningPoint winningPoint = FindObjectOfType(typeof(WinningPoint)) as WinningPoint;
        if ( null != winningPoint && null!= winningPoint.photonView)
        {
            winningPoint.photonView.viewID = viewID;
        }
        else
        {
            Invoke("CheckAndAssignWinningPointID", 1f);
        }
    }

    void CheckAndAssignWinningPointID()
    {
        CancelInvoke("CheckAndAssignWinningPointID");
        Util.Log("[NetManager] CheckAndAssignWinningPointID: " + m_WinningPointViewID);
        // Nothing to apply until an ID has been received.
        if(m_WinningPointViewID == -1)
        {
            return;
        }
        WinningPoint winningPoint = FindObjectOfType(typeof(WinningPoint)) as WinningPoint;
        if ( null != winningPoint && null!= winningPoint.photonView)
        {
            winningPoint.photonView.viewID = m_WinningPointViewID;
        }
        else
        {
            // Keeps polling once a second until a WinningPoint with a photon view appears.
            Invoke("CheckAndAssignWinningPointID", 1f);
        }
    }
    
    // Only sent to owning client from MasterClient. 
    [PunRPC]
    public void Replay()
    {
        // Returns to the lobby and decides whether to leave the room. The master of a friends race
        // ("f") stays, so the room can be reused. Any other client that is in, joining or leaving
        // a room leaves it. In other cases the room is left alone and m_WaitForRoomExit is not
        // touched.
        GameManager.Instance.ChangeGameState( GameState.Menu );

        bool leaveRoom = false;
        if ( GameManager.Instance.m_RaceType == "f" && PhotonNetwork.isMasterClient )
        {
            leaveRoom = false;
            Loading.m_WaitForRoomExit = false;
        }
        else if ( PhotonNetwork.inRoom || PhotonNetwork.connectionStateDetailed == ClientState.Joining || PhotonNetwork.connectionStateDetailed == ClientState.Leaving )
        {
            leaveRoom = true;
            Loading.m_WaitForRoomExit = true;
        }
        
        // State needs to be changed first because of how popToScene handles common states
        June.SceneManager.PopSceneTo( "Lobby", leaveRoom );
        // This object persists across scenes, so it is destroyed explicitly; OnDestroy then clears
        // the static instance.
        Destroy( gameObject );
    }

    [PunRPC]
    public void UpdateConsoleWindow(string message) {
        Messenger.Broadcast<string>( "UpdateConsoleWindow", message );
    }

    [PunRPC]
    public void SendTauntForLobby(string taunt, PhotonPlayer player) {
        // The sender relays its own taunt to the others, and receiving clients show the bubble
        // above that player. The sending client does not show a bubble through this method.
        if (player.ID == PhotonNetwork.player.ID) {
            photonView.RPC("SendTauntForLobby", PhotonTargets.Others, new object[] { taunt, player });
        }
        else if (null != m_NetworkController) {
            m_NetworkController.ShowBubbleMessage(player, taunt);
        }
    }
    /*
     * Called from PhotonNetwork, to let us know we have leave the room and due to no internet disconnection
     * from the server
     */
    public void  OnDisconnectedFromPhoton()
    {
        // Only shows a popup, and only when a HUD exists; this method does not leave the room or
        // change any state.
        if (HUDManager.Instance != null)
        {
            HUDManager.Instance.ShowDisconnectedPopup( Messeges.DISCONECTEDFROMSERVER, Messeges.DISCONNECTED );
        }
    }

    /*
     * Called from PhotonNetwork, when a player is disconnected from the room. Need to remove it from the PlayerControllerList.
     */
    void OnPhotonPlayerDisconnected( PhotonPlayer player )
    {
        // Handles a player leaving: it may end the match, drops that player's controller, updates
        // the minimap and message log, and caps the sync counters.
        Util.Log("[NetManager] OnPhotonPlayerDisconnected: " + m_PlayerControllerList.Count);

        if ( PhotonNetwork.playerList.Length <= 1) {
                // The match is ended only while the local human player is still racing; after
                // finishing, the results stay on screen.
                if(null != HUDManager.Instance && null != GameManager.Instance.m_IngameHumanPlayer && !GameManager.Instance.m_IngameHumanPlayer.FinishedRace)
                {
                    JuneNetworkingManager.LeaveRoom();
                    HUDManager.Instance.ShowDisconnectedPopup( Messeges.ALL_OTHER_PLAYERS_DISCONNECTED, "Game Ended" );
                }
            
        }
        bool FinishedRace = false;
        for ( int i = 0; i < m_PlayerControllerList.Count; i++ )
        {
            PlayerController pc = m_PlayerControllerList[i];
            if ( null!= pc && null != pc.photonView && pc.photonView.ownerId == player.ID )
            {
                FinishedRace = pc.FinishedRace;
                Util.Log("[NetManager] OnPhotonPlayerDisconnected  " + pc.m_PlayerInfo.m_sPlayerName + " m_iCurrentGameState:" + m_iCurrentGameState );
                // The body of a player who has already finished is moved under a new empty
                // GameObject, so it stays in the scene after the controller is removed and the
                // player keeps showing as a finisher.
                if(FinishedRace && null != pc.m_Body) {
                    Util.Log("[NetManager] Showing player as disconncted");
                    GameObject temp = new GameObject();
                    pc.m_Body.transform.parent = temp.transform;
                    pc.m_Body = null;
                }
                m_PlayerControllerList.Remove(pc);
                break;
            }
            else if (null == pc) {
                m_PlayerControllerList.Remove(pc);
            }
        }

        
        if (null != Minimap.instance) {
            // Reads the leaving player's name property with no presence check, the same key the
            // minimap uses to identify players.
            Minimap.instance.UnregisterPLayer(player.customProperties[NET_PLAYER_NAME].ToString());
        }

        // FinishedRace stays false when no controller was found, so the leave message is still
        // shown in that case.
        if ( GameManager.Instance.m_GameState == GameState.GamePlay && !FinishedRace )
        {
            string message = string.Format( Messeges.PLAYER_LEFT_THE_GAME, player.customProperties[NET_PLAYER_NAME] );
            Messenger.Broadcast<string>( "UpdateConsoleWindow", message );
        }

        // Keeps both counters no higher than the players still in the room.
        if (m_iPlayerReadyCount > PhotonNetwork.playerList.Length) {
            m_iPlayerReadyCount = PhotonNetwork.playerList.Length;
        }
        if (m_iLevelLoadCount > PhotonNetwork.playerList.Length) {
            m_iLevelLoadCount = PhotonNetwork.playerList.Length;
        }
    }

    /* 
     * This is called from Photon server.
     * Let's the player that if there is more players after it's connected.
     * We close the connection of all players who have extra join attempt.
     */
    public void RoomIsFull( PhotonPlayer player )
    {
        // Drops the given player's connection.
        PhotonNetwork.CloseConnection( player );
    }

    /*
     * If not already present, adds the player controller to playercontrollerlist
     * This is called by the by every NetworkPlayer during instantiation of the player on
     * the RemoteClients, so that all the players should be listed in the NetManager per client.
     */
    public void AddNetworkedPlayerControllerToList( PlayerController player )
    {
        // Duplicate calls for the same controller are ignored, so each controller appears at most
        // once.
        if ( !m_PlayerControllerList.Contains( player ) )
        {
            m_PlayerControllerList.Add( player );
        }
    }

    public void ClearAllPlayers() {
        // Each body is moved under this new empty object before its controller is destroyed, so
        // the visuals survive the network destroy.
        GameObject temp = new GameObject();
        for ( int i = 0; i < m_PlayerControllerList.Count; i++ )
        {
            PlayerController currentPlayerController = m_PlayerControllerList[i];
            if ( currentPlayerController != null )
            {
                
                    currentPlayerController.m_Body.transform.parent = temp.transform;
            
                if ( currentPlayerController.photonView != null )
                {
                    // Only the master or the owner network-destroys a controller and removes its
                    // buffered RPCs. Other clients just drop their references when the list is
                    // cleared.
                    if ( PhotonNetwork.isMasterClient || currentPlayerController.photonView.isMine )
                    {
                        PhotonNetwork.RemoveRPCs( currentPlayerController.photonView );
                        PhotonNetwork.Destroy( currentPlayerController.gameObject );
                    }
                }
            }
        }
        m_PlayerControllerList.Clear();
    }
    /*
     *  This implments the SpeechBubble of the players with their fight phrases before the game starts.
     *  Invokes itself recursively until all players have said their speech
     */
    void ShowPreRaceTaunts()
    {
        // Each call shows at most one bubble, starting from m_PreRaceTountShownCount, then
        // schedules itself again after TAUNT_DISPLAY_DURACTION. Example with players [A without a
        // taunt key, B with taunt "go", C]: the first call skips A, shows B's bubble and leaves
        // the count at 2. The next call, 1.5 s later, checks C.
        CancelInvoke("ShowPreRaceTaunts");
        if (m_PreRaceTountShownCount >= m_PlayerControllerList.Count) {
            return;
        }

        for (int i = m_PreRaceTountShownCount; i < m_PlayerControllerList.Count; i++) {
            PlayerController currentPlayer = m_PlayerControllerList[i];
            if(null != currentPlayer && null != currentPlayer.photonView && null != currentPlayer.photonView.owner && null != currentPlayer.photonView.owner.customProperties)
            { 
                ExitGames.Client.Photon.Hashtable h = currentPlayer.photonView.owner.customProperties;
                if (!h.ContainsKey(NET_PRE_RACE_TAUNT)) {
                    // This continue skips the count update below. If every remaining player lacks
                    // the key, the count moves up by only one per call, and the chain keeps
                    // rescheduling one step at a time.
                    continue;
                }
                string taunt = (h[NET_PRE_RACE_TAUNT] ?? string.Empty).ToString();
                if (!string.IsNullOrEmpty(taunt)) {
                    currentPlayer.ShowSpeechBubble(taunt, this.TAUNT_DISPLAY_DURACTION);
                    m_PreRaceTountShownCount = i;
                    break;
                }
            }
            m_PreRaceTountShownCount = i;
        }
        // Moves past the player just handled, so the next call starts after them.
        m_PreRaceTountShownCount++;

        if (m_PreRaceTountShownCount < m_PlayerControllerList.Count) {
            Invoke("ShowPreRaceTaunts", this.TAUNT_DISPLAY_DURACTION);
        }

    }
    
    public void ShowPostRaceTaunts() {
        CancelInvoke("ShowPostRaceTaunts");
        // Only one taunt shows at a time; a call made while one is on screen returns, and
        // HidePostRaceTaunt starts the next.
        if (m_PostRaceTaunts.Count == 0 || null != m_CurrentlyDisplayingTaunt ) {
            return;
        }

        for (int i = 0; i < m_PostRaceTaunts.Count; i++) {
            m_CurrentlyDisplayingTaunt = m_PostRaceTaunts[i];
            // Entries whose bubble has been destroyed are removed, and i is stepped back so the
            // element that shifted into this index is checked next.
            if (null == m_CurrentlyDisplayingTaunt.m_SpeechBubble) {
                m_PostRaceTaunts.Remove(m_CurrentlyDisplayingTaunt);
                m_CurrentlyDisplayingTaunt = null;
                i--;
            }
            else {
                break;
            }
        }
        if (null == m_CurrentlyDisplayingTaunt || null == m_CurrentlyDisplayingTaunt.m_SpeechBubble) {
            return;
        }

        m_CurrentlyDisplayingTaunt.m_SpeechBubble.active = true;
        m_CurrentlyDisplayingTaunt.m_SpeechBubble.GetComponent<Renderer>().enabled = true;
        // The first child is assumed to have a Renderer; it is enabled along with the bubble's own
        // renderer.
        m_CurrentlyDisplayingTaunt.m_SpeechBubble.transform.GetChild(0).gameObject.GetComponent<Renderer>().enabled = true;
        tk2dTextMesh textMesh = m_CurrentlyDisplayingTaunt.m_SpeechBubble.GetComponentInChildren<tk2dTextMesh>();
        textMesh.text = m_CurrentlyDisplayingTaunt.m_Taunt;
        // The tk2d text mesh does not rebuild after a text change until Commit is called.
        textMesh.Commit();
        
        Invoke("HidePostRaceTaunt", TAUNT_DISPLAY_DURACTION);
    }

    void HidePostRaceTaunt() {
        // Hides and dequeues the current taunt, then starts the next one 0.1 s later. Queued
        // taunts therefore show in order, 1.5 s each with short gaps, until the queue is empty.
        CancelInvoke("HidePostRaceTaunt");
        if (null != m_CurrentlyDisplayingTaunt.m_SpeechBubble) {
            m_CurrentlyDisplayingTaunt.m_SpeechBubble.SetActive(false);
        }
        m_PostRaceTaunts.Remove(m_CurrentlyDisplayingTaunt);
        m_CurrentlyDisplayingTaunt = null;
        Invoke("ShowPostRaceTaunts", 0.1f);
    }
    
    public string GetCurrentMapDisplayName() {
        if ( PhotonNetwork.room == null )
        {
            return string.Empty;
        }
        ExitGames.Client.Photon.Hashtable h = PhotonNetwork.room.customProperties;

        // Convert.ToInt32 returns 0 for a missing key (null). That value, and any negative one,
        // falls back to level 1, so a room without a level still gets a name.
        var level_number = Convert.ToInt32(h[NET_LEVEL_ID]);
        level_number = level_number > 0 ? level_number : 1;
        
        LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(level_number);
        
        return level.Name;
    }
    public void SetCurrentLevelInRoomProperties( int levelNumber )
    {
        if ( PhotonNetwork.room == null )
        {
            return;
        }
        ExitGames.Client.Photon.Hashtable p = PhotonNetwork.room.customProperties;
        // Set through SetCustomProperties, so every client in the room can read the value through
        // GetCurrentLevelNumberFromRoom.
        p[NET_LEVEL_ID] = levelNumber;
        PhotonNetwork.room.SetCustomProperties( p );
    }

    public int GetCurrentLevelNumberFromRoom()
    {
        // Returns 0 when not in a room. A missing NET_LEVEL_ID key also gives 0, since
        // Convert.ToInt32(null) is 0; unlike GetCurrentMapDisplayName, there is no fallback to 1.
        if ( PhotonNetwork.room == null )
        {
            return 0;
        }
        ExitGames.Client.Photon.Hashtable p = PhotonNetwork.room.customProperties;
        var level_id = Convert.ToInt32(p[NET_LEVEL_ID]);
        return level_id;
    }
}
