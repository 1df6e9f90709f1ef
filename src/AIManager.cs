/*
 * Sets up a single-player race. Awake publishes this object as the static instance, turns the
 * inspector decision lists into shared MinMax bands and stops the player, ghost and AI layers from
 * colliding. Start gathers the scene's spawn points in starting-position order and fills the lobby
 * with the local player plus AI entries up to four when needed. It then instantiates one racer per
 * free spawn point and registers each with GameManager. Last, every TinyAI in the scene is sent
 * ManagerInitialized, which must come after spawning so new racers are included.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


//	Attached to the main AI Manager object
public class AIManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake; a later AIManager's Awake replaces it.
	/// </summary>
	public static AIManager instance;

	//	Jump lists
	public List<DecisionStruct> m_GapDecision = new List<DecisionStruct>();
	public List<DecisionStruct> m_ObstacleDecision = new List<DecisionStruct>();
	public List<DecisionStruct> m_PowerUpsDecision = new List<DecisionStruct>();
	public List<DecisionStruct> m_JumperDecision = new List<DecisionStruct>();
	public List<Transform> m_TrapJunction = new List<Transform> ();

	//	MinMax lists
	public List<MinMax> m_JumpGlobalMinMaxList;
	public List<MinMax> m_ObstacleGlobalMinMaxList;
	public List<MinMax> m_PowerUpGlobalMinMaxList;
	public List<MinMax> m_JumperGlobalMinMaxList;


	public List<DecisionMakingPoint> m_ListofDecisionMakingPoints = new List<DecisionMakingPoint>();


	//	Decision Making
	bool m_DecisionMakingPoints;

	//	New Additions for Index Issue
	public bool message;
	public TinyAI[] m_GhostList;
	public bool populated;
	public List<LevelSpawnPoint> m_SpawnPointsList = new List<LevelSpawnPoint>();
	public int[] m_Spawned;
	public int m_iPlayerSpawnPosition = 0;
	
	//	New Awake
	void Awake(){

		instance = this;
		
		//	Probability function calculations
		m_JumpGlobalMinMaxList = GenericAiInterface.ProbabilityFunction (m_GapDecision);
		// These bands are computed once, so edits to the decision lists after Awake are not
		// reflected.
		m_ObstacleGlobalMinMaxList = GenericAiInterface.ProbabilityFunction (m_ObstacleDecision);
		m_PowerUpGlobalMinMaxList = GenericAiInterface.ProbabilityFunction (m_PowerUpsDecision);
		m_JumperGlobalMinMaxList = GenericAiInterface.ProbabilityFunction (m_JumperDecision);

		//	Don't collide with yourself
		Physics.IgnoreLayerCollision (LayerMask.NameToLayer ("Ghost"), LayerMask.NameToLayer ("Player"));
		Physics.IgnoreLayerCollision (LayerMask.NameToLayer ("Ghost"), LayerMask.NameToLayer ("Ghost"));
		Physics.IgnoreLayerCollision (LayerMask.NameToLayer ("Player"), LayerMask.NameToLayer ("Player"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("AIPlayer"), LayerMask.NameToLayer("AIPlayer"));

        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("AIPlayer"), LayerMask.NameToLayer("Player"));
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("AIPlayer"), LayerMask.NameToLayer("Ghost"));

	}




	void Start(){

        // Without a current character, Start stops before spawn points are collected, so nothing
        // is spawned and no TinyAI is notified.
        if (string.IsNullOrEmpty(PlayerProfile.CurrentCharacterId))
             return;


		PopulateSpawnPoints ();


		//if a normal level  
		  if( GameManager.Instance.m_GameMode == GameMode.SinglePlayer ){
			
			if( ( GameManager.Instance.m_CurrentGamePlayLevelNumber > 0 ) ){

				// The lobby is rebuilt when the tutorial is complete and the level number is not
				// 9, or whenever the lobby is empty. Otherwise the existing lobby is kept.
				if((Tutorial.IsComplete && GameManager.Instance.m_CurrentGamePlayLevelNumber != 9) || GameManager.Instance.m_LobbyPlayers.Count <= 0) {

					GameManager.Instance.m_LobbyPlayers.Clear();

					LevelInfo currentLevel = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);

                    // The local player goes first, so SpawnAi puts it on the free spawn point with
                    // the lowest starting position.
                    GameManager.Instance.m_LobbyPlayers.Add(new PlayerInfo
                    {
                        isAIPlayer = GameManager.Instance.PlayAsAI,
                        m_sCharacterName = PlayerProfile.CurrentCharacterName,
                        m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas,
                        m_sCharacterColor = PlayerProfile.CurrentCharacterColor,
                        m_sUserName = PlayerProfile.Username,
                        m_sPlayerName = PlayerProfile.PlayerName,
                        m_AvatarURL = PlayerProfile.AvatarPictureURL
                    });


					while( GameManager.Instance.m_LobbyPlayers.Count  < 4 ) {

						// Each AI entry is chosen against the current lobby, so taken characters,
						// the local player's included, are skipped until none remain.
						PlayerInfo aiPlayerInfo = AILevelManager.GetAIForMap(currentLevel.MapName, GameManager.Instance.m_LobbyPlayers);
						GameManager.Instance.m_LobbyPlayers.Add(aiPlayerInfo);



					}


				}

			}			

		}

		
		if( GameManager.Instance.m_GameMode == GameMode.SinglePlayer ){
            // Spawning runs whenever the lobby holds players, whether it was rebuilt above or kept
            // from before.
            if (GameManager.Instance.m_LobbyPlayers.Count > 0)
            {
                SpawnAi();
                Initiated();
            }
		}


	}//	Start
	
	
	
	
	//	Let's the ais know that the manager has finished creating everything, they will now spawn
	void Initiated(){
		
		// Finds active TinyAI components, including those on racers just instantiated by SpawnAi.
		m_GhostList = FindObjectsOfType (typeof(TinyAI)) as TinyAI[];
		
		if( m_GhostList.Length > 0 ){

			foreach( TinyAI ai in m_GhostList ){
				
				ai.SendMessage( "ManagerInitialized", gameObject );
				
			}//	For
			
		}//	If ghost list > 0
		
	}//	Initiated
	
	
	
	
	
	
	
	//	populate level spawn points
	void PopulateSpawnPoints() {
		LevelSpawnPoint[] levelSpawnPoints = FindObjectsOfType(typeof(LevelSpawnPoint)) as LevelSpawnPoint[];
		
		foreach (LevelSpawnPoint levelSpawnPoint in levelSpawnPoints) {
			m_SpawnPointsList.Add(levelSpawnPoint);
		}

		// Ascending m_iStartingPosition decides placement: the n-th free point in this order
		// receives lobby player n.
		m_SpawnPointsList.Sort((sp1, sp2) => sp1.m_iStartingPosition.CompareTo(sp2.m_iStartingPosition));
	}
	
	
	
	
	
	
	
	
	
	
	private void SpawnAi(){

					
		// count indexes the lobby and advances only on free points, so the lobby must hold at
		// least as many entries as there are unoccupied spawn points.
		int count = 0;

	//	Spawn a player based on if the spawn point has been registered as occupied

		foreach (LevelSpawnPoint spawn in m_SpawnPointsList) {
			if (!spawn.m_bIsOccupied) {
				PlayerInfo playerInfo = GameManager.Instance.m_LobbyPlayers [count];
				
				GameObject go = null;
				
				if (playerInfo.isAIPlayer) {
					go = Instantiate(GetAiPlayerPrefabFor(playerInfo), spawn.transform.position, Quaternion.identity) as GameObject;
					GameManager.Instance.RegisterGhost(go);
				} else {
					// The local player's lobby index, for example 0 when it was added first.
					m_iPlayerSpawnPosition = count;
					go = Instantiate(PlayerProfile.SinglePlayerPrefab, spawn.transform.position, Quaternion.identity) as GameObject;
					GameManager.Instance.PlayerSpawnComplete(go);
				}		
				
				if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer) {
					GameManager.Instance.SetPlayerInstance(playerInfo, go);
				}
				
				// A new GUID per spawned racer goes into that racer's new GameStats, so entries
				// created in one pass carry different room names.
				GameManager.Instance.m_LastPlayerRoomName = Guid.NewGuid().ToString();

				if( GameManager.Instance.m_GameStats == null ){
				
					//	reset all values
			 		GameManager.Instance.m_GameStats = new Dictionary<string , GameStats>();

				}

                LevelInfo info = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);

				// Stats are keyed by user name, so a name that already has an entry keeps the
				// earlier one.
				if (!GameManager.Instance.m_GameStats.ContainsKey(playerInfo.m_sUserName)) {
					GameManager.Instance.m_GameStats.Add( playerInfo.m_sUserName, 
                                                         new GameStats(GameManager.Instance.m_LastPlayerRoomName)
                                                             {
					                                     start_timestamp = Util.ToUnixTimestamp(DateTime.Now),
					                                     level_name = info.Name,
					                                     level_map = info.MapName,
					                                     player_level = PlayerLevelManager.CurrentPlayerLevel.Level,
					                                     player_name = playerInfo.m_sUserName.Replace(" ", String.Empty),
					                                     player_avatar = playerInfo.m_sCharacterName,
					                                     starting_pos = spawn.m_iStartingPosition,
					                                     is_ai = playerInfo.isAIPlayer,
					                                     is_multiplayer = (GameManager.Instance.m_GameMode == GameMode.Multiplayer),
					                                     is_friends_race = (GameManager.Instance.m_RaceType == "f"),
					                                     ai_level = info.AILevelCSV
                                                        });
				}
				
				
				PlayerController playerController = go.GetComponent<PlayerController> ();
				playerController.m_iPlayerCurrentRank = spawn.m_iStartingPosition;
				
				// assign power only if not playing tutorial
				
				if (!GameManager.Instance.m_IsPlayingTutorialMap) 

				GameManager.Instance.AssignNewPowerToPlayer(playerController, true);				

				// Marking the point occupied stops a later pass from placing a second racer on it.
				spawn.m_bIsOccupied = true;
				count++;

			}//	if spawn point is not occupied

		}//	foreach spawn point whether it is ai or player

	}//	SpawnAi

	
	// return appropriate data
	private GameObject GetAiPlayerPrefabFor(PlayerInfo playerInfo) {
		return GameManager.Instance.GetPlayerPrefab(playerInfo, GameMode.SinglePlayer, true);
	}

}
