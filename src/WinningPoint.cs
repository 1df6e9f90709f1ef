/*
 * Runs the race finish line. When a player, ghost or AI collider enters the trigger, the racer is
 * parked on a podium slot and a PodiumData entry goes into m_FinishedPlayerList, which is kept
 * sorted by finish time with positions renumbered, and fireworks start. In single player the race
 * ends when every registered player has finished, or after a countdown. In multiplayer the owning
 * client sends its finish through the UpdatePlayerPodiumData RPC, and the master client schedules
 * CallLevelCompleteAt for everyone. Update completes the race once m_iRaceCompletedCount reaches
 * the Photon player count, which ForceLevelComplete can force after 20 s. LevelComplete runs once,
 * broadcasts the results and loads the winning screen 5 seconds later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// One podium slot. m_bIsOccupied is set when a finisher is assigned to the slot.
/// </summary>
[Serializable]
public class FinishPodiumTransform
{
    public string name;
    public bool m_bIsOccupied;
	public Transform m_PodiumTransform;
}

public class WinningPoint : Photon.MonoBehaviour 
{
	/// <summary>
	/// Set in Awake. If more than one instance awakes, the last one is kept.
	/// </summary>
	public static WinningPoint instance = null;
	
	public Transform m_Player = null;
	public List<GameObject> m_EffectsList = null;
	/// <summary>
	/// Filled by the PlayerSpawnComplete and RegisterGhost messages. In single player its count is
	/// compared with the finished list to detect that everyone is done.
	/// </summary>
	public List<PlayerController> m_PlayersList = new List<PlayerController>();
	public float m_PositionUpdateInterval = 1.0f;
	public int m_PlayerRank = 0;
	
	bool m_bFirstPositionUpdate = false;
	/// <summary>
	/// Sorted ascending by m_fFinishedTime, and m_iFinishedPosition holds each entry's 1-based
	/// place in that order.
	/// </summary>
	List<PodiumData> m_FinishedPlayerList = new List<PodiumData>();
	
	public List<FinishPodiumTransform> m_PodiumPositions = null;
    public Transform m_CameraFollowPoint = null;
    public tk2dSpriteAnimator m_RibbonSprite = null;
	
	public Transform m_ForcedPlayerShiftPoint = null;

    bool m_bPodiumFinished = false;
    bool m_FirstPlayerReached = false;
    /// <summary>
    /// Incremented for every entry accepted by AddPlayerToSortedFinishList, including too-short
    /// times that are not listed. The value -1 marks completion as handled, so Update's first
    /// branch and ForceLevelComplete no longer fire.
    /// </summary>
    int m_iRaceCompletedCount = 0;
	
	/// <summary>
	/// Seconds left on the on-screen end countdown. Each RaceEndingCounter call decrements it.
	/// </summary>
	int m_RaceEndCounting = 5;
    bool m_bCallGameOver = true;
    bool m_bRaceFinished = false;
	bool m_bLevelCompleted = false;
	PodiumData m_MyPlayersPodiumData = null;
	/// <summary>
	/// PhotonNetwork.time at which a client that has not finished must start its countdown; 0 means
	/// no deadline.
	/// </summary>
	double	m_TimeToCallLevelComplete;
	
	/// <summary>
	/// An x coordinate 200 units before the fourth podium slot, used by IsAheadOfFinishLine.
	/// </summary>
	float	m_LastPositionClaimPoint = 0;
	
	bool	m_FireworksPlaying = false;
	public AudioSource m_AudioSource = null;
	public List<AudioClip> m_FireworkExplodSoundList = null;
	public List<AudioClip> m_FireworkShootSoundList = null;
	/// <summary>
	/// Particle count seen on the previous frame. A drop against it plays an explosion sound.
	/// </summary>
	int m_FireworkParticleCount = 0;
    /// <summary>
    /// The local rank at the moment of crossing. It is compared later with the sorted position to
    /// flag mismatched results.
    /// </summary>
    int m_MyPositionWhenCrossingTheFinishLine = 0;   
	
	void Awake()
	{
		// Setting the instance and subscribing to spawn and ghost messages both happen here; those
		// messages are what fill m_PlayersList.
		WinningPoint.instance = this;
		Messenger.AddListener<GameObject>( "PlayerSpawnComplete" , PlayerSpawnComplete );
		Messenger.AddListener<GameObject>( "RegisterGhost" , RegisterGhost );		
		
		// Destroy the photon view as it is only needed in multiplayer
		if ( null != GameManager.Instance && GameManager.Instance.m_GameMode == GameMode.SinglePlayer )
		{
			PhotonView pView = gameObject.GetComponent< PhotonView >();
			if ( null != pView )
				GameObject.Destroy( pView );
		}
	}
    void Start() {
        //Hides effect while starting, to trigger when we hit the trigger
        foreach (GameObject particleEffect in m_EffectsList) {
            if (Settings.IsLowEndDevice)
                GameManager.SetParticleCountForCurrentDevice(particleEffect, false, 1);
            // Active effects are switched off here so that ParticleEffect can turn them on again
            // at the finish.
            if (particleEffect.activeInHierarchy) {
                particleEffect.GetComponent<ParticleSystem>().enableEmission = false;
                particleEffect.SetActive(false);
            }
        }

        Messenger.Broadcast<GameObject>("RegisterWinningPoint", this.gameObject);

        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer)
			Destroy(GetComponent(typeof(PhotonView)));

		m_TimeToCallLevelComplete = 0;
		// The camera stop point is 200 units before the trigger along x.
		CameraControl.instance.m_FinishLineCameraStopPoint = transform.position;
		CameraControl.instance.m_FinishLineCameraStopPoint.x -= 200.0f;
		// Indexing entry 3 requires m_PodiumPositions to hold at least four slots.
		m_LastPositionClaimPoint = m_PodiumPositions[3].m_PodiumTransform.position.x - 200.0f;
    }


    //Main function to register when player reaches the finish line
    public void OnTriggerEnter(Collider incoming) {

        // Only Player, Ghost and AIPlayer tags are handled. Any other collider is ignored.
        if (incoming.CompareTag("Player") || incoming.CompareTag("Ghost") || incoming.CompareTag("AIPlayer")) {

            if (incoming.tag == "Player") // its me!!!
            {
                HUDManager.Instance.StopGameTimer();

                CameraControl.instance.FadeOutMusic();
            }

            // In the tutorial, the local player crossing starts the end countdown after 5 s.
            if (GameManager.Instance.m_IsPlayingTutorialMap && incoming.CompareTag("Player"))
            {
                Invoke("RaceEndingCounter", 5.0f);                
            }
                

            PlayerController player = incoming.GetComponent<PlayerController>();
			// A forced finisher gets a podium slot, fireworks if it is the local player, and
			// stopped extrapolation. It then returns before any finish data is recorded or any
			// end-of-race logic runs.
			if( player.ForcedFinishRace )
			{
                FinishPodiumTransform podiumPos = GetUnoccupiedPodium();
                podiumPos.m_bIsOccupied = true;
                player.SetPodiumPosition(podiumPos.m_PodiumTransform.position.x,
                                        podiumPos.m_PodiumTransform.position.y,
                                        podiumPos.m_PodiumTransform.position.z);
				
				if(incoming.CompareTag("Player"))
				{
					ParticleEffect();
				}
				
				if( null != player.m_NetworkRigidBody )
					player.m_NetworkRigidBody.m_StopFinishLineExtrapolation = true;
				
				return;
			}

            // Racers that have already finished are ignored, so repeated trigger entries are not
            // counted twice.
            if (player.FinishedRace) {
                return;
            }
			
			// Single player records the current race time. No network ids are set, so
			// AddPlayerToSortedFinishList's duplicate check does not apply.
			if( GameManager.Instance.m_GameMode == GameMode.SinglePlayer ) {
                FinishPodiumTransform podiumPos = GetUnoccupiedPodium();
                podiumPos.m_bIsOccupied = true;
                player.SetPodiumPosition( podiumPos.m_PodiumTransform.position.x,
                                          podiumPos.m_PodiumTransform.position.y,
                                          podiumPos.m_PodiumTransform.position.z );

                PodiumData playerData = new PodiumData
				{
					m_PlayerInfo = player.m_PlayerInfo,
					m_fFinishedTime	 = GameTimer.instance.GetCurrentRaceTime(),
					m_sPlayerTag = player.tag,
				};
				
				AddPlayerToSortedFinishList( playerData );
            } else if ( GameManager.Instance.m_GameMode == GameMode.Multiplayer ) {
                FinishPodiumTransform podiumPos = GetUnoccupiedPodium();
                podiumPos.m_bIsOccupied = true;
                player.SetPodiumPosition(podiumPos.m_PodiumTransform.position.x,
                                          podiumPos.m_PodiumTransform.position.y,
                                          podiumPos.m_PodiumTransform.position.z);

                // Only the owning client builds the full record. The special powers come from the
                // Photon custom properties "p1" to "p3" and default to 0 when a property is
                // missing.
                if (player.photonView.isMine) {
					var photonCustomProperties = PhotonNetwork.player.customProperties;
                    PodiumData playerData = new PodiumData {
                        m_PlayerInfo            = player.m_PlayerInfo,
                        m_PlayerNetworkViewID   = player.photonView.viewID,
                        m_fFinishedTime         = GameTimer.instance.GetPlayerTime(),
                        m_sPlayerTag            = player.tag,
                        m_iPhotonActorID        = PhotonNetwork.player.ID,
                        m_iFinishedPosition     = player.m_iPlayerCurrentRank,
                        m_PlayerController      = player,
						m_SpecialPower_01		= (PowerUpType)(photonCustomProperties[ "p1" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p1" ]),
						m_SpecialPower_02		= (PowerUpType)(photonCustomProperties[ "p2" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p2" ]),
						m_SpecialPower_03		= (PowerUpType)(photonCustomProperties[ "p3" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p3" ])
                    };

                    AddPlayerToSortedFinishList(playerData);
                    // The local human, or the AI when PlayAsAI is set, becomes "my" podium data.
                    // Its rank at crossing is stored and the end countdown is cancelled.
                    if (player.CompareTag("Player") || (GameManager.Instance.PlayAsAI && player.CompareTag("AIPlayer"))) {
                        m_MyPlayersPodiumData = playerData;
                        m_MyPositionWhenCrossingTheFinishLine = playerData.m_iFinishedPosition;

                        HUDManager.Instance.m_RaceEndingCounter.enabled = false;
                        CancelInvoke("RaceEndingCounter");
                    }
					// Other clients receive the view id, actor id and time, and add or adjust the
					// entry through UpdatePlayerPodiumData.
					photonView.RPC("UpdatePlayerPodiumData", PhotonTargets.Others, playerData.m_PlayerNetworkViewID, playerData.m_iPhotonActorID, playerData.m_fFinishedTime);

                    if (player.tag == "Player")
						Minimap.instance.m_bStopRankUpdate = true;
					
					HUDManager.Instance.UpdatePlayerRank( GetMyRankFromPodiumData() );

                } else {
                    // A remote racer crossing locally: if no RPC has recorded it yet, it is added
                    // using the local race time. Otherwise the stored time is overwritten with the
                    // local time.
                    PodiumData foundPodiumData = null;
                    PhotonView photonView = player.photonView;
                    foreach( PodiumData podiumData in m_FinishedPlayerList ) {
                        if( podiumData.m_PlayerNetworkViewID == photonView.viewID ) {
                            foundPodiumData = podiumData;
                            break;
                        }
                    }

                    if( foundPodiumData == null ) {
                        UpdatePlayerPodiumData( photonView.viewID, photonView.owner.ID, GameTimer.instance.GetCurrentRaceTime() );
                    } else {
                        foundPodiumData.m_fFinishedTime = GameTimer.instance.GetCurrentRaceTime();
                    }
				}
			}
	
			if( incoming.CompareTag("Player") || incoming.CompareTag("AIPlayer") )
			{
                //Setting the velocity of the player to 0, to stop him
                player.PlayerStop(true);
				ParticleEffect();
			}
			
			// Only the first crossing seen here starts the end of the race. In single player that
			// is the countdown after m_fGameFinishTimeThreshold + 5 s, except in the tutorial.
			if( false == m_FirstPlayerReached )
			{
				if( GameManager.Instance.m_GameMode == GameMode.SinglePlayer )
				{
                    if( incoming.CompareTag("Player") || incoming.CompareTag("AIPlayer") || incoming.CompareTag("Ghost") )
                    {
                        if (!GameManager.Instance.m_IsPlayingTutorialMap) {
                            Invoke("RaceEndingCounter", GameManager.Instance.m_fGameFinishTimeThreshold + 5.0f);
                            m_FirstPlayerReached = true;
                        }
                    }
                }
				else if( GameManager.Instance.m_GameMode == GameMode.Multiplayer )
				{
					if( PhotonNetwork.isMasterClient )
					{
						m_FirstPlayerReached = true;
						// set the end of the race for the rest of the players
						//  the delay allows the other player positions to be synched
						photonView.RPC("CallLevelCompleteAt", PhotonTargets.All, PhotonNetwork.time + GameManager.Instance.m_fGameFinishTimeThreshold);
					}
				}
			}

			// When every registered player is listed, the flag makes the next Update call
			// LevelComplete.
			if ( GameManager.Instance.m_GameMode == GameMode.SinglePlayer && m_FinishedPlayerList.Count == m_PlayersList.Count) 
			{
                m_bPodiumFinished = true;
                CancelInvoke("RaceEndingCounter");
			}
		}
	}

    /// <summary>
    /// Either shows the tutorial end popup or marks the interactive tutorial complete and returns
    /// to MainMenu. In both cases it clears lobby and timing state and destroys the in-game players
    /// after 0.5 s.
    /// </summary>
    void ShowTutorialEndPopup() {
        CancelInvoke("ShowTutorialEndPopup");
        if (Tutorial.IsComplete) {
            GameEvents.LogEvent("Tutorial-Completed",
                new Dictionary<string, string> { { "Pos", m_MyPositionWhenCrossingTheFinishLine.ToString() } }, false);
            InGameTutorialMessageHandler.Instance.ShowTutorialEndPopup();
        } else {
            Tutorial.State = TutorialState.InteractiveComplete;
            GameManager.Instance.m_CurrentGamePlayLevelNumber = 0;
            June.SceneManager.PopSceneTo("MainMenu", false);
        }

		GameManager.Instance.m_LobbyPlayers.Clear();
		GameManager.Instance.m_TimeChart.Clear();
		GameManager.Instance.m_IngameHumanPlayer = null;
		foreach (PlayerController controller in GameManager.Instance.m_InGamePlayers) {
			Destroy(controller.gameObject, 0.5f);
		}
    }
	
	/// <summary>
	/// Called both as an RPC and locally. A new view id adds an entry and marks the remote
	/// controller as finished.
	/// </summary>
	[PunRPC]
	void UpdatePlayerPodiumData( int viewId , int actorID , float time )
	{
		PodiumData foundPodiumData = null;
		
		foreach( PodiumData podiumData in m_FinishedPlayerList )
		{
			if( podiumData.m_PlayerNetworkViewID == viewId )
			{
				foundPodiumData = podiumData;
				break;
			}
		}
		
		// The view is looked up only after the list search, so an unknown view leaves the list
		// unchanged.
		PhotonView view = PhotonView.Find( viewId );
		if( view == null || null == view.gameObject )
			return;
		
		GameObject remote = view.gameObject;
		var photonCustomProperties = view.owner.customProperties;
		
		if( foundPodiumData == null )
		{
			PlayerController remotePlayerController = remote.GetComponent< PlayerController >();
			remotePlayerController.m_bRemotePlayerFinishedRace = true;
			
			foundPodiumData = new PodiumData{
				m_PlayerInfo = remotePlayerController.m_PlayerInfo,
				m_PlayerNetworkViewID = viewId,
				m_fFinishedTime = time,
				m_sPlayerTag = remotePlayerController.tag,
				m_iPhotonActorID = actorID,
				m_PlayerController = remotePlayerController,
				m_SpecialPower_01	= (PowerUpType)(photonCustomProperties[ "p1" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p1" ]),
				m_SpecialPower_02	= (PowerUpType)(photonCustomProperties[ "p2" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p2" ]),
				m_SpecialPower_03	= (PowerUpType)(photonCustomProperties[ "p3" ] == null ? 0 : (int)(PowerUpType)photonCustomProperties[ "p3" ]),
			};
			
			AddPlayerToSortedFinishList( foundPodiumData );
		}
		else
		{
			// An existing entry accepts the new time only if it keeps the entry between its
			// neighbours. Example: above 30.0 and below 32.0, then 31.5 is taken, while 32.5 keeps
			// the old time. The list is not re-sorted here.
			PodiumData aboveData = GetAdjacentPlayer( viewId , true );
			PodiumData belowData = GetAdjacentPlayer( viewId , false );

			if( null != aboveData && null != belowData )
				foundPodiumData.m_fFinishedTime	 = (time > aboveData.m_fFinishedTime && time < belowData.m_fFinishedTime) ? time : foundPodiumData.m_fFinishedTime;
			else if( null != aboveData )
				foundPodiumData.m_fFinishedTime	 = (time > aboveData.m_fFinishedTime) ? time : foundPodiumData.m_fFinishedTime;
			else if( null != belowData )
				foundPodiumData.m_fFinishedTime	 = (time < belowData.m_fFinishedTime) ? time : foundPodiumData.m_fFinishedTime;
			else
				foundPodiumData.m_fFinishedTime	 = time;
		}

        // Refreshes the HUD rank once the local player has finished. The mismatch flag is set when
        // the rank at crossing differs from the current sorted position.
        if (m_MyPlayersPodiumData != null) {
			HUDManager.Instance.UpdatePlayerRank( GetMyRankFromPodiumData() );
            GameManager.Instance.m_IsResultsMismatchedInLastRace = !(m_MyPositionWhenCrossingTheFinishLine == m_MyPlayersPodiumData.m_iFinishedPosition);
        }

        // The master client also starts the shared end timer if the first finish it learns about
        // arrives by RPC.
        if ( false == m_FirstPlayerReached )
		{
			if( PhotonNetwork.isMasterClient )
			{
				m_FirstPlayerReached = true;
				// set the end of the race for the rest of the players
				//  the delay allows the other player positions to be synched
				photonView.RPC("CallLevelCompleteAt", PhotonTargets.All, PhotonNetwork.time + GameManager.Instance.m_fGameFinishTimeThreshold);
			}
		}
	}
	
	/// <summary>
	/// Re-sorts by time, then marks the podium finished and completion handled with -1. It clears
	/// the deadline and applies the speed floor from AdjustPlayerSpeeds.
	/// </summary>
	[PunRPC]
	void UpdateAllPlayerPodiumData( string data )
	{	
		m_FinishedPlayerList.Sort(delegate(PodiumData p1, PodiumData p2) { return p1.m_fFinishedTime.CompareTo(p2.m_fFinishedTime); } );
        m_bPodiumFinished = true;
        m_iRaceCompletedCount = -1;

		m_TimeToCallLevelComplete = 0;
		
		AdjustPlayerSpeeds();
	}
	
	/// <summary>
	/// Sets the flag that makes Update call LevelComplete on the next frame.
	/// </summary>
	void Delay()
	{
		CancelInvoke( "Delay" );
		m_bPodiumFinished = true;
	}
	
	/*
	** This method is called if a multiplayer networked remote player has crossed the finish line
	** and the local player is waiting for the others to cross, this just forces the player
	** over the finish line just for convenience
	*/
	[PunRPC]
	void FinishRaceForPlayer( int viewID , int actorID , float time )
	{
		// The single-player branch builds the local player's entry from PlayerProfile with the
		// given time. It shifts the human to the forced point and schedules LevelComplete after 5
		// s.
		if( GameManager.Instance.m_GameMode == GameMode.SinglePlayer )
		{
			PlayerInfo localPlayerInfo = new PlayerInfo();
			localPlayerInfo.m_sPlayerName 		= PlayerProfile.PlayerName;
			localPlayerInfo.m_sUserName 		= PlayerProfile.Username;
			localPlayerInfo.m_sCharacterName	= PlayerProfile.CurrentCharacterName;
			localPlayerInfo.m_sCharacterAtlas	= PlayerProfile.CurrentCharacterAtlas;
			localPlayerInfo.m_sCharacterColor	= PlayerProfile.CurrentCharacterColor;

			var playerData = new PodiumData
			{
				m_PlayerInfo = localPlayerInfo,
				m_fFinishedTime	 = time,
				m_sPlayerTag = "Player",
			};
			
			AddPlayerToSortedFinishList( playerData );
			
			if( null != GameManager.Instance.m_IngameHumanPlayer )
				GameManager.Instance.m_IngameHumanPlayer.MovePlayerToFinishLine( m_ForcedPlayerShiftPoint.position );
			
			Invoke("LevelComplete", 5.0f);
		}
		else
		{
			GameObject remote = PhotonView.Find( viewID ).gameObject;
			
			PlayerController remotePlayerController = remote.GetComponent< PlayerController >();
			remotePlayerController.MovePlayerToFinishLine( m_ForcedPlayerShiftPoint.position );
			
			UpdatePlayerPodiumData( viewID , actorID , time );
		}
	}
	
	[PunRPC]
	void CallLevelCompleteAt( double time )
	{
		// Clients that have already finished ignore the deadline. Every call restarts a 20 s
		// ForceLevelComplete backstop.
		if( null == m_MyPlayersPodiumData )
			m_TimeToCallLevelComplete = time;
		
		CancelInvoke( "ForceLevelComplete");
		Invoke( "ForceLevelComplete" , 20.0f );
	}
	
	void Update()
	{
        // Branches run in priority order. When the completed count reaches the Photon player
        // count, this resets the state and sets m_bPodiumFinished, so the next frame takes the
        // LevelComplete branch.
        if (GameManager.Instance.m_GameMode == GameMode.Multiplayer && m_iRaceCompletedCount >= PhotonNetwork.playerList.Length) {
            m_TimeToCallLevelComplete = 0;
            m_iRaceCompletedCount = -1;
			AdjustPlayerSpeeds();
            m_bPodiumFinished = true;

        } else if (m_bPodiumFinished) {
            m_bPodiumFinished = false;
			m_TimeToCallLevelComplete = 0;
            LevelComplete();

        } else if (GameManager.Instance.m_GameMode == GameMode.Multiplayer && m_TimeToCallLevelComplete > 0 && PhotonNetwork.time >= m_TimeToCallLevelComplete) {
			// When the network deadline passes and the local player has no podium data, the
			// forced-finish countdown starts.
			m_TimeToCallLevelComplete = 0;
			m_bPodiumFinished = false;
			if( null == m_MyPlayersPodiumData )
			{
				RaceEndingCounter();
			}
		}
		
		// Fireworks sounds are keyed to particles. Whenever an active effect's particle count
		// falls below the previous frame's count, a random explosion clip plays.
		if( m_FireworksPlaying && Settings.IsSoundFxOn )
		{
			foreach( GameObject effect in m_EffectsList )
			{
				if( effect.activeInHierarchy )
				{
					int count = effect.GetComponent<ParticleSystem>().particleCount;
					if( count < m_FireworkParticleCount )
					{
						m_AudioSource.PlayOneShot( m_FireworkExplodSoundList[ UnityEngine.Random.Range( 0 , m_FireworkExplodSoundList.Count ) ] );
					}
					m_FireworkParticleCount = count;
					
					effect.SetActive( true );
					effect.GetComponent<ParticleSystem>().enableEmission = true;
				}
			}
		}
	}
	
	void ParticleEffect()
	{
        // Turns on every inactive effect and enables its emission. m_FireworksPlaying then
        // switches on the per-frame sound check in Update.
        foreach (GameObject effect in m_EffectsList) {
            if (!effect.activeInHierarchy) {
                effect.SetActive(true);
                effect.GetComponent<ParticleSystem>().enableEmission = true;
            }
        }

        m_FireworksPlaying = true;
    }

    void RaceEndingCounter() {
        // In single player, if the human has already finished, the countdown stops and the level
        // completes at once.
        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer && null != GameManager.Instance.m_IngameHumanPlayer && GameManager.Instance.m_IngameHumanPlayer.FinishedRace) {
            CancelInvoke("RaceEndingCounter");
            LevelComplete();
            return;
        }

        // When the count reaches zero, the timer stops and the local player is forced over the
        // line.
        if (m_RaceEndCounting <= 0) {
            CancelInvoke("RaceEndingCounter");
            HUDManager.Instance.m_RaceEndingCounter.enabled = false;
            HUDManager.Instance.StopGameTimer();
			
			// In multiplayer without local podium data, the forced finish goes to all clients as
			// an RPC with the local human's view id. Otherwise FinishRaceForPlayer is called
			// locally with ids 0.
			if( GameManager.Instance.m_GameMode == GameMode.Multiplayer && null == m_MyPlayersPodiumData )
			{
				photonView.RPC( "FinishRaceForPlayer" , PhotonTargets.All , GameManager.Instance.m_IngameHumanPlayer.photonView.viewID , PhotonNetwork.player.ID , GameTimer.instance.GetPlayerTime() );
			}
			else
			{
				FinishRaceForPlayer( 0 , 0 , GameTimer.instance.GetCurrentRaceTime() );
			}
        } else {
            // Reschedules itself every second. With m_RaceEndCounting at 5, the HUD shows 5 down
            // to 1 before the forced finish.
            Invoke("RaceEndingCounter", 1.0f);
            HUDManager.Instance.ShowRaceEndingCount(m_RaceEndCounting);
            m_RaceEndCounting--;
        }
    }
	
	void LevelComplete()
	{		
        // The guard makes LevelComplete run only once. The CancelInvoke with no arguments drops
        // every pending Invoke on this behaviour.
        if (m_bLevelCompleted)
            return;

        CancelInvoke();

        m_bLevelCompleted = true;

        CancelInvoke("RaceEndingCounter");
        HUDManager.Instance.m_RaceEndingCounter.enabled = false;
		
		if ( GameManager.Instance.m_GameMode == GameMode.SinglePlayer )
		{		
			// Unfinished racers are added with the current race time. Example: with 2 listed, they
			// start at number 3, but AddPlayerToSortedFinishList renumbers everyone by time.
			int playerNumber = m_FinishedPlayerList.Count + 1;
			// Add the players who didnt finish
			foreach( PlayerController localPlayerController in m_PlayersList )
			{
				if( null != localPlayerController && false == localPlayerController.FinishedRace )
				{
					PodiumData data = new PodiumData( localPlayerController.m_PlayerInfo , playerNumber , GameTimer.instance.GetCurrentRaceTime() , localPlayerController.transform.tag );

					AddPlayerToSortedFinishList( data );
					++playerNumber;
				}
			}
		}
        Messenger.Broadcast<List<PodiumData>>("UpdatePlayerStats", m_FinishedPlayerList);
        HUDManager.Instance.CheckAndShowMissions();
        CancelInvoke( "ForceLevelComplete");
        Invoke("LoadGameOverScene", 5.0f);
	}

    /// <summary>
    /// Clears networked players in multiplayer, switches the game state to Menu and changes to the
    /// WinningScreen scene.
    /// </summary>
    void LoadGameOverScene() {
        CancelInvoke("LoadGameOverScene");
        if (GameManager.Instance.m_GameMode == GameMode.Multiplayer && NetManager.instance != null)
            NetManager.instance.ClearAllPlayers();

        GameManager.Instance.m_GameState = GameState.Menu;
        June.SceneManager.ChangeScene("WinningScreen", true);
    }
	
	void ForceLevelComplete()
	{
		CancelInvoke( "ForceLevelComplete");
		
		// Only the master client forces completion, by setting the count to the player count so
		// that Update's first branch fires. Nothing happens once the podium is finished or the
		// count is -1.
		if( PhotonNetwork.isMasterClient && false == m_bPodiumFinished && -1 != m_iRaceCompletedCount )
		{
			m_iRaceCompletedCount = PhotonNetwork.playerList.Length;
		}
	}

    /// <summary>
    /// The most recently spawned player becomes m_Player, and its controller is added to the racer
    /// list.
    /// </summary>
    void PlayerSpawnComplete(GameObject player) {
        m_Player = player.transform;
        PlayerController playerController = player.GetComponent<PlayerController>();
        m_PlayersList.Add(playerController);
    }

    void RegisterGhost(GameObject ghost) {
        m_PlayersList.Add(ghost.GetComponent<PlayerController>());
    }

    public void AddPlayerToSortedFinishList(PodiumData playerData) {
        lock (m_FinishedPlayerList) {
            if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
                //if the player already crossed finished line, then don't count the 
                //pos and time again
            {
                // A duplicate view id or a case-insensitive username match returns without
                // counting.
                foreach (PodiumData tmpPData in m_FinishedPlayerList)
                    if (tmpPData.m_PlayerNetworkViewID == playerData.m_PlayerNetworkViewID
                        || String.Compare(tmpPData.m_PlayerInfo.m_sUserName, playerData.m_PlayerInfo.m_sUserName, true) == 0)
                        return;
            }

            // Times under 20 seconds still count toward completion but never enter the list.
            if (playerData.m_fFinishedTime < 20.0f) {
                m_iRaceCompletedCount++;
                return;
            }
            m_FinishedPlayerList.Add(playerData);
            m_FinishedPlayerList.Sort(delegate(PodiumData p1, PodiumData p2) { return p1.m_fFinishedTime.CompareTo(p2.m_fFinishedTime); });

            // Example: with listed times 41.0 and 45.2, adding 43.0 gives the order 41.0, 43.0,
            // 45.2 with positions 1, 2 and 3.
            int position = 1;
            foreach (PodiumData tmpPData in m_FinishedPlayerList)
                tmpPData.m_iFinishedPosition = position++;

            m_iRaceCompletedCount++;
        }
	}
	
	/// <summary>
	/// Returns the neighbour one place faster (isAbove) or slower in the sorted list. It returns
	/// null at either end or when the view id is not listed.
	/// </summary>
	PodiumData GetAdjacentPlayer( int playerViewID , bool isAbove )
	{
		int index = 0;
		foreach( PodiumData data in m_FinishedPlayerList )
		{
			if( data.m_PlayerNetworkViewID == playerViewID )
			{
				if( isAbove )
					return ( index > 0 ) ? m_FinishedPlayerList[ index - 1 ] : null;
				else
					return ( (index + 1) < m_FinishedPlayerList.Count ) ? m_FinishedPlayerList[ index + 1 ] : null;
			}
			++index;
		}
		
		return null;
	}

    /// <summary>
    /// The master client subtracts each listed entry of the leaving actor, keeping the count
    /// comparable to the shrunken player list.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player) {
        if (PhotonNetwork.isMasterClient) {
            if (m_iRaceCompletedCount > 0) {
                for (int i = 0; i < m_FinishedPlayerList.Count; i++) {
                    PodiumData data = m_FinishedPlayerList[i];
                    if (data.m_iPhotonActorID == player.ID)
                        m_iRaceCompletedCount--;
                }
            }
        }
    }
	/// <summary>
	/// Returns 0 until the local player has podium data.
	/// </summary>
	int GetMyRankFromPodiumData()
	{
		if( null == m_MyPlayersPodiumData )
			return 0;
		
		return m_MyPlayersPodiumData.m_iFinishedPosition;
	}
	
	/// <summary>
	/// True once pos.x passes the claim point 200 units before the fourth podium slot.
	/// </summary>
	public bool IsAheadOfFinishLine( Vector3 pos )
	{
		if( null != m_PodiumPositions && pos.x > m_LastPositionClaimPoint )
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the first free slot in list order. The caller marks it as occupied.
	/// </summary>
	FinishPodiumTransform GetUnoccupiedPodium()
	{
		foreach( FinishPodiumTransform pt in m_PodiumPositions )
		{
			if( false == pt.m_bIsOccupied )
			{
				return pt;
			}
		}
		
		// If all the positions are occupied
		return m_PodiumPositions[3];
	}
	
	void AdjustPlayerSpeeds()
	{
		for( int i = 0; i < m_FinishedPlayerList.Count; ++i )
		{
			PodiumData data = m_FinishedPlayerList[i];
			
			if( null != data.m_PlayerController && data.m_PlayerController.canControl )
			{
				// The floor multiplier is 1.5 + 1/(i+1): 2.5 for the first finisher, 2.0 for the
				// second and 1.75 for the fourth. A run speed below freeze speed times this value
				// is raised to that product.
				float slowDownDivisor = 1.5f + (1.0f / (i+1));
				if( data.m_PlayerController.movement.runSpeed < data.m_PlayerController.mPlayerMotor.playerFreezeSpeed*slowDownDivisor )
					data.m_PlayerController.AssignGameSpeed( data.m_PlayerController.mPlayerMotor.playerFreezeSpeed*slowDownDivisor );
			}
		}
	}
 }
