/*
 * Drives a remote player's ghost on this client from Photon stream updates. The owning client
 * packs x, y and a time-freeze bit into one int, then sends run speed and animation state. Each
 * copy that is not owned keeps a newest-first buffer of 20 received states. Update plays back the
 * position m_InterpolationBackTime seconds in the past by lerping between two buffered states.
 * When no buffered state is that new, it steps the controller's ghost movement forward and records
 * the path, so later received positions that were already covered are not replayed backwards. Past
 * a catch-up point near the finish, a separate extrapolation adjusts speed, and ping averaged over
 * ten messages sets the playback delay.
 */
using UnityEngine;
using System;
using Photon;

public class NetworkRigidbody : Photon.MonoBehaviour
{
	/// <summary>
	/// One received snapshot: timestamp is the sender's send time from info.timestamp, and pos is
	/// the decoded position with z fixed at -0.7.
	/// </summary>
	internal struct State
	{
		internal double timestamp;
		internal double receivedTimeStamp;
		internal Vector3 pos;
		internal bool isTimeFreezed;
		internal float runSpeed;
		internal PlayerStates playerState;
		internal bool isPlayed;
	}

	private GameObject 	m_StreamPositions;
	/// <summary>
	/// Prefab that CreatePositionMarker instantiates; while it is null, no markers are made.
	/// </summary>
	private GameObject	m_GhostPositions;
	private GameObject 	m_GhostExtrapolatePosition;
	private double 		m_LastExtraMarkerDrawTime;
	
	// Buffer of interpolation
	public double 		m_InterpolationBackTime = 0.1;
	// Max pause from interpolation before we start extrapolating
    public  double 		m_ExtrapolationLimit = 0.5;

	protected Transform m_ThisTransform;
	
	/// <summary>
	/// Taken from the same object in Awake; it performs every ghost movement step and holds the
	/// speed and jump values changed here.
	/// </summary>
	public  PlayerController        m_MyController;
	
	public  SkeletonAnimationControl m_Skeleton;

	/// <summary>
	/// Found by object name on the first received message after the engine starts; once the newest
	/// buffered x reaches its x, Update hands over to ExtrapolatePlayerNearWinningPoint.
	/// </summary>
	private Transform    m_FinishLineCatchupPoint;
	
	/// <summary>
	/// When true, the finish-line extrapolation does nothing, and Update still returns right after
	/// calling it, so the ghost stops being moved.
	/// </summary>
	public  bool         m_StopFinishLineExtrapolation = false;
	
	/*********************** Ping Values *******************/
	private readonly int averagePingCount = 10;
	/// <summary>
	/// Ten-slot ring of one-way delays: pingSum is kept equal to the sum of pingValues, and
	/// pingValueIndex is the slot overwritten next.
	/// </summary>
	private double		averagePing;
	private double		pingSum;
	private double[]    pingValues;
	private int			pingValueIndex;
	/*********************** Ping Values End****************/
	
	
	/******************Extrapolate Values *****************/
	private readonly int m_ExtrapolationBufferLength = 30;
	/// <summary>
	/// Positions reached while extrapolating, oldest first; an index of -1 means empty, and new
	/// points are kept only if more than 145 units (m_ExtrapolationOffset minus 5) from the last
	/// one.
	/// </summary>
	private Vector3[] 	m_ExtrapolationBuffer;
	private int 		m_ExtrapolationBufferIndex = -1;
	/// <summary>
	/// Also the match radius used by CheckIfReceivedPositionIsExtrapolated.
	/// </summary>
	private int 		m_ExtrapolationOffset = 150;
	/// <summary>
	/// Received messages with an older timestamp are discarded; PlayerGotTeleported sets it.
	/// </summary>
	private double 		lastTeleportedTimeStap;
	private float 		m_ExtrapolationTimeOffset;
	State 				m_PreviousPlayedState;
	/******************Extrapolate Values end *************/
	
	/******************* Position Values ******************/
    // We store twenty states with "playback" information
	private State[] 	m_BufferedState = new State[20];
	
    private float[] 	posValues = new float[30];
    private float 		posSum;
    private int 		posValueIndex;
    private int 		posValueCount = 1;
	private float       m_PosDelta;
	/******************* Position Values ******************/

	private PlayerStates m_CurrentSimulationAnimation = PlayerStates.None;

	/// <summary>
	/// Scratch state reused on every call of ExtrapolatePlayerNearWinningPoint.
	/// </summary>
	private State 		m_ExtrapolatedState = new State();
	
	private int 		m_MaxPositionDifference = 4000;
	private int         m_MinimumXDifferenceForAICatchUp = 500;
    private int         m_MinmumXDifferenceForSpeedUp = 500;
    
	private Vector3	    m_FinishLineExtrapolatedPos = Vector3.zero;
    /// <summary>
    /// Vector3.zero means not yet known; it is copied once from WinningPoint in
    /// OnPhotonSerializeView.
    /// </summary>
    private Vector3     m_FinishLinePos = Vector3.zero;
    private double      m_PositionOffsetForLag = 100;

	private bool 		winningPointCatchup = false;
	private bool        winningPointCatchupPosSet = false;
	
	/// <summary>
	/// Whether the ghost moved since the previous frame; it drives the trail effect.
	/// </summary>
	private bool        m_IsMoving = false;
	private Vector3     m_LastMovedPosition;
	/// <summary>
	/// Once set, Update returns at once on every later frame.
	/// </summary>
	private bool        m_MovedGhostToFinishLine = false;
	
	/// <summary>
	/// Friend races allow up to 1 s of finish-line extrapolation instead of 0.3 s.
	/// </summary>
	private bool        m_IsAFriendRace = false;
	
	// We keep track of our states
	private int m_TimestampCount;

	// Use this for initialization
	void Awake ()
	{
		// Update only runs on copies owned by another client; the local player's own object is not
		// moved by this component.
		enabled = !photonView.isMine;
		m_MyController = GetComponent<PlayerController>();
		m_Skeleton = GetComponent<SkeletonAnimationControl>();
		m_ThisTransform = this.transform;
		m_TimestampCount = 0;
		pingValues = new double[averagePingCount];
		m_ExtrapolationBuffer = new Vector3[m_ExtrapolationBufferLength];
		pingValueIndex = 0;
		pingSum = 0;
		m_LastMovedPosition = Vector3.zero;
		//Initialize Pings
		for(int i=0; i<averagePingCount;i++) {
			pingValues[i] = 0f;
		}
		
		m_IsAFriendRace = (GameManager.Instance.m_RaceType == "f");
	}

	void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
	{
		// Before the engine starts nothing is written or read, so the buffer stays empty.
		if(m_MyController.m_bStartEngine == false){
			return;
		}
		if((m_FinishLinePos == Vector3.zero) &&
		   (null != WinningPoint.instance) && 
		   (null != WinningPoint.instance.transform)){
			m_FinishLinePos = WinningPoint.instance.transform.position;
		}
		
		if (stream.isWriting) {
			/*** Write x position and y position into one int: x goes to the upper 17 bits and y to bits 1 to 14.
             * The lowest bit is used to determine if player is in time freeze or not.
             */

			Vector3 pos = m_ThisTransform.position;
			// Convert.ToInt32 rounds to nearest. Example: x 1000.4 becomes 1000, shifted to
			// 32768000; y 200.6 becomes 201, shifted to 402; the packed value is 32768402, or
			// 32768403 when frozen. Only x from -65536 to 65535 survives the shift, and y above
			// 16383 is cut by the mask.
			int   intPos = Convert.ToInt32( pos.x );
            // Negative y is stored as 0, the rest is masked to 14 bits
            // first shift x into the upper bits
			intPos = intPos << 15;
            // now we add y pos
			intPos |= pos.y < 0 ? 0 : (Convert.ToInt16( pos.y ) & 16383) << 1;
            
            if( m_MyController.m_bTimeFreezed ) {
                // To set the lowest bit, just or 1
                intPos |= 1;
            }
            
			stream.Serialize( ref  intPos );
			
    		// The receiver reads these three values in the same order, so any new field must be
    		// added on both sides in matching order.
    		float runSpeed = m_MyController.movement.runSpeed;
			stream.Serialize( ref runSpeed );
            
            int playerState = (int)m_Skeleton.m_CurrentlyPlayingAnimation ;
			stream.Serialize( ref playerState );
        } else {
			// A message is dropped if it is older than the newest buffered state or older than the
			// last teleport cutoff; both checks apply only once a state is buffered.
			if (m_TimestampCount > 0 &&
			    (info.timestamp < m_BufferedState[0].timestamp || info.timestamp < lastTeleportedTimeStap)) {
				Util.Log ("Discarded an old message");
				
				return;
			}
			// One-way delay estimate: the shared Photon clock now minus the sender's send time.
			double currentPing = PhotonNetwork.time - info.timestamp;
			
			CalculateAveragePing(currentPing);
			
			Vector3 receivedPos = Vector3.zero;
            bool timeFreezed = false;
            int intPos = 0;
            float runSpeed = 0f;
            int playerState = 0;
           
            stream.Serialize( ref intPos );
			stream.Serialize( ref runSpeed );
            stream.Serialize( ref playerState );
            
			// Reverses the packing. 32768403 gives freeze 1, x 32768403>>15 = 1000, y (403 &
			// 0x7FFE)>>1 = 201.
			timeFreezed = (intPos & 1) == 1;
            receivedPos.x = intPos >> 15;
            receivedPos.y = (intPos & 0x7FFE) >> 1;
            receivedPos.z = -0.7f;
		   		
            // Makes room at slot 0 by moving every state one slot older; the state in slot 19 is
            // lost.
            for (int i = m_BufferedState.Length - 1; i >= 1; i--) {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }
            State receivedState = new State();
            receivedState.timestamp = info.timestamp;
            receivedState.pos = receivedPos;
            receivedState.isTimeFreezed = timeFreezed;
            receivedState.runSpeed = runSpeed;
            receivedState.playerState = (PlayerStates)playerState;
            receivedState.isPlayed = false;
            m_BufferedState[0] = receivedState;
            m_TimestampCount = Mathf.Min (m_TimestampCount + 1, m_BufferedState.Length);
            
            // Drop states that are out of order
            for( int i = 0; i < m_TimestampCount - 1; i++ ) {
                if( m_BufferedState[ i ].timestamp < m_BufferedState[ i + 1 ].timestamp ) {
                    Util.Log( " State inconsistent:: " + m_BufferedState[ i ].timestamp + " Next:: " + m_BufferedState[ i + 1 ].timestamp );
                    for( int j = i; j < m_TimestampCount - 1; j++ ) {
                        m_BufferedState[ j ] = m_BufferedState[ j + 1 ];
                    }
                    i--;
                    m_TimestampCount--;
                }
            }
            
            if( m_MyController.m_bStartEngine && (m_FinishLineCatchupPoint == null)){
            	GameObject go = GameObject.Find("FinishLineCatchupPoint");
            	if(go != null){
			    	m_FinishLineCatchupPoint = go.transform;
                }
            }
            
            // Feeds the connection monitor's last-received time; zero once the remote player has
            // finished.
            if( null != m_MyController && m_MyController.FinishedRace == false ){
                NetworkConnectionStatusScript.m_LastPlayerPositionReceivedTimestamp = info.timestamp;
            }else{
                NetworkConnectionStatusScript.m_LastPlayerPositionReceivedTimestamp = 0;
            }
		}
		
	}

    void Update()
    {
		// The monitor's time is zeroed while the ghost is idle so it does not count as a lost
		// connection.
		if(false == m_MyController.m_bStartEngine || null == CameraControl.instance ){
            NetworkConnectionStatusScript.m_LastPlayerPositionReceivedTimestamp = 0;
			return;
		}
		
		if(m_MyController.FinishedRace && m_MyController.m_bMoveToPodium) {
			// If we've finished the race, then we move the ghost also to it's podium
			// once we've finished the respective animation
            NetworkConnectionStatusScript.m_LastPlayerPositionReceivedTimestamp = 0;
			return;
		}
		if( true == m_MovedGhostToFinishLine ){
			return;
		}
		// When the remote player has finished but the ghost is still short of the line, it is
		// placed 150 units before the fourth podium position and the finish trigger is fired by
		// hand, once only.
		if( false == m_MyController.FinishedRace && m_MyController.m_bRemotePlayerFinishedRace && null != WinningPoint.instance ) {
		    if( WinningPoint.instance.IsAheadOfFinishLine( m_ThisTransform.position ) ) {
                Debug.Log( "Moving ghost to finish line: " +  m_MyController.m_PlayerInfo.m_sPlayerName );
                Vector3 finishPoint = WinningPoint.instance.m_PodiumPositions[3].m_PodiumTransform.position;
                finishPoint.x -= 150f;
                m_ThisTransform.position = finishPoint;
                WinningPoint.instance.OnTriggerEnter( GetComponent<Collider>() );
                m_MovedGhostToFinishLine = true;
                return;
            }
		}
			// After the newest received x passes the catch-up point, normal playback is replaced
			// for the rest of the race.
			if(null != m_FinishLineCatchupPoint){
				if( m_BufferedState[ 0 ].pos.x >=m_FinishLineCatchupPoint.position.x ){
					ExtrapolatePlayerNearWinningPoint();
					return;
				}
			}
        // This is the target playback time of the rigid body
        double interpolationTime = PhotonNetwork.time - m_InterpolationBackTime;
        
        // Use interpolation if the target playback time is present in the buffer
        if( m_BufferedState[ 0 ].timestamp > interpolationTime ) {
            // Go through buffer and find correct state to play back
            for( int i = 0; i < m_TimestampCount; i++ ) {
                // Takes the first slot at or older than the target time, or the oldest slot. At
                // slot 0 both ends are the same state, length is 0 and t stays 0. Vector3.Lerp
                // clamps t to 0..1.
                if( m_BufferedState[ i ].timestamp <= interpolationTime || i == m_TimestampCount - 1 ) {
                    // The state one slot newer (<100ms) than the best playback state
                    State rhs = m_BufferedState[ Mathf.Max( i - 1, 0 ) ];
                    // The best playback state (closest to 100 ms old (default time))
                    State lhs = m_BufferedState[ i ];
                    
                    // Use the time between the two slots to determine if interpolation is necessary
                    double length = rhs.timestamp - lhs.timestamp;
                    float t = 0.0F;
                    // As the time difference gets closer to 100 ms t gets closer to 1 in 
                    // which case rhs is only used
                    // Example:
                    // Time is 10.000, so sampleTime is 9.900 
                    // lhs.time is 9.910 rhs.time is 9.980 length is 0.070
                    // t is 9.900 - 9.910 / 0.070 = 0.14. So it uses 14% of rhs, 86% of lhs
                    if( length > 0.0001F )
                        t = (float)( ( interpolationTime - lhs.timestamp ) / length );
                    
                    // If t < 0.5 start approaching rhs else lhs
                    Vector3 pos = Vector3.Lerp( lhs.pos, rhs.pos, t );
					// If the ghost is already ahead of the interpolated point and that point
					// matches a position recorded while extrapolating, the ghost keeps running
					// forward instead of jumping back. The match trims the buffer, so the distance
					// is measured to the most recent remaining point, and beyond 500 units it runs
					// at half speed.
					if( m_ThisTransform.position.x > pos.x && m_ExtrapolationBufferIndex > -1 && 
						CheckIfReceivedPositionIsExtrapolated( pos )){
                        // Skip most of the interpolated position if we have already extrapolated them in this section
                        if( Vector3.Distance(pos, m_ExtrapolationBuffer[m_ExtrapolationBufferIndex]) > 500 ){
                        	MoveGhostWithState( lhs, lhs.runSpeed * 0.5F );
						}else{
						  	MoveGhostWithState( lhs, lhs.runSpeed );
						}
					}else{
						// Otherwise the ghost snaps to the interpolated point; returning here also
						// skips the trail update below.
						UpdateAnimation( lhs.playerState );
						m_ThisTransform.position = pos;
						
					}
                   
                    return;
                }
            }
        }
        // Use extrapolation
        else {
            // Extrapolate the postion if we have older timestamps than target
            State latest = m_BufferedState[ 0 ];
			// Starts running if no received or simulated animation is playing.
			if(m_Skeleton.m_CurrentlyPlayingAnimation == PlayerStates.None && m_CurrentSimulationAnimation == PlayerStates.None) {
				 m_Skeleton.PlayAnimationForState( PlayerStates.Run);
			}
            float extrapolationLength = (float)( interpolationTime - latest.timestamp );

            // Within the limit the newest state's speed is kept. Beyond it, a ghost with no states
            // uses the controller's current speed, and a zero received speed falls back to the
            // initial speed.
            if( extrapolationLength < m_ExtrapolationLimit ) {
						MoveGhostWithState( latest, latest.runSpeed );
			} else{
				if( m_TimestampCount == 0 ){
					m_MyController.jump.lastButtonTime = -10;
					m_MyController.CalculateGhostMovement();
				}else{
					MoveGhostWithState( latest, (latest.runSpeed == 0)? m_MyController.mPlayerMotor.playerInitialSpeed : latest.runSpeed );
				}
            RecordExtrapolatedPosition( m_ThisTransform.position );
			}
        }
       // Only reached through the extrapolation branch, since interpolation returns earlier.
       if(null != m_MyController.m_PlayerTrailEffect) {
			if(m_ThisTransform.position != m_LastMovedPosition) {
				m_IsMoving = true;
				m_LastMovedPosition = m_ThisTransform.position;
			} else {
				m_IsMoving = false;
			}
			m_MyController.EnablePlayerTrail(m_IsMoving);
		}
	}
		
	/// <summary>
	/// Zeroes only the position slots up to the current index, and empties the extrapolation path
	/// so positions from before a teleport are never matched.
	/// </summary>
	private void ClearPositionHistory()
    {
        for( int i = 0; i <= posValueIndex; i++ ) {
            posValues[ i ] = 0;
        }
        posSum = 0;
        posValueIndex = 0;
        m_ExtrapolationBufferIndex = - 1;
	}

	/// <summary>
	/// Makes one controller movement step with the given speed. The speed is reassigned only when
	/// it changed, and the new position is offered to the extrapolation path.
	/// </summary>
	private void MoveGhostWithState( State ghostState, float runSpeed )
    {
		if(m_MyController.controller.isGrounded) {
				UpdateAnimation(PlayerStates.Run);
        } else {
			UpdateAnimation( ghostState.playerState );
        }
		if(runSpeed != m_MyController.movement.runSpeed) {
		  m_MyController.AssignGameSpeed( runSpeed );
		}
        m_MyController.jump.lastButtonTime = -10;
        m_MyController.CalculateGhostMovement();
        RecordExtrapolatedPosition( m_ThisTransform.position );
        
	}
	
	
	/// <summary>
	/// When the path is full (index 29), the oldest 30/3 = 10 points are dropped, so entries 10..29
	/// become 0..19. A point is then appended only if the path is empty or the point is more than
	/// 145 units from the last one; the clamp keeps the index at or below 29.
	/// </summary>
	private void RecordExtrapolatedPosition( Vector3 pos )
    {
		if( m_ExtrapolationBufferIndex >= m_ExtrapolationBufferLength - 1 ) {
			Debug.Log( "EX Buffer is full m_ExtrapolationBufferIndex: " + m_ExtrapolationBufferIndex );
            int shiftIndex = m_ExtrapolationBufferLength / 3;
            ShiftExtrapolationBufferTill(shiftIndex);
		}
		if( m_ExtrapolationBufferIndex == -1 || Vector3.Distance( pos, m_ExtrapolationBuffer[m_ExtrapolationBufferIndex] ) > m_ExtrapolationOffset - 5 ) {
			m_ExtrapolationBufferIndex++;
			m_ExtrapolationBuffer[m_ExtrapolationBufferIndex] = pos;
			m_ExtrapolationBufferIndex = ( m_ExtrapolationBufferIndex >= m_ExtrapolationBufferLength )? m_ExtrapolationBufferIndex - 1 : m_ExtrapolationBufferIndex;
		}
	}
    
    private void PrintExBuffer()
    {
        // Includes all 30 slots, even stale ones past the index.
        string str = string.Join(", ", Array.ConvertAll(m_ExtrapolationBuffer, m => m.ToString()));
        Debug.Log( m_ExtrapolationBufferIndex + " " + str );
    }
    
    /// <summary>
    /// Drops every point before shiftIndex. Example: shiftIndex 3 and index 7 move points 3..7 to
    /// 0..4, leaving index 4; a shiftIndex past the index leaves -1, meaning empty.
    /// </summary>
    private void ShiftExtrapolationBufferTill( int shiftIndex )
    {
        // shift array to first third
        int i = 0;
        for( int j = shiftIndex ; j <= m_ExtrapolationBufferIndex; j++ ) {
            m_ExtrapolationBuffer[i] = m_ExtrapolationBuffer[j];
            ++i;
        }
        m_ExtrapolationBufferIndex = i - 1;
    }
	
	/// <summary>
	/// Scans oldest first and matches the first point within 150 units at slot 1 or later, trimming
	/// so that point becomes slot 0. A match at slot 0 alone never counts.
	/// </summary>
	private bool CheckIfReceivedPositionIsExtrapolated( Vector3 receivedPos )
    {
		for( int i = 0; i <= m_ExtrapolationBufferIndex; i++ ) {
			float dist = Vector3.Distance( m_ExtrapolationBuffer[i], receivedPos );
            if( dist < m_ExtrapolationOffset && i > 0) {
				ShiftExtrapolationBufferTill(i);
                return true;
            }
		}
		return false;
	}
	
	/// <summary>
	/// A ghost behind the newest received x is snapped to it. Otherwise the newest position is
	/// pushed forward by run speed times the elapsed time, capped at 0.3 s, or 1 s in friend races.
	/// Example: speed 800 and 0.5 s elapsed give an offset of 0.3 × 800 = 240. The lerp factor is
	/// (0.5 − 0.1) / 0.5 = 0.8, so the target is 192 units ahead.
	/// </summary>
	private void ExtrapolatePlayerNearWinningPoint()
    {
				if(m_StopFinishLineExtrapolation){
					return;
				}
				State latest = m_BufferedState[ 0 ];
				
				if(m_ThisTransform.position.x < latest.pos.x) {
					m_ThisTransform.position = latest.pos;
					return;
				}
				double extrapolationLength = PhotonNetwork.time - latest.timestamp;
				if( false == m_IsAFriendRace )
				{
			    	extrapolationLength = Mathf.Min( (float)extrapolationLength, 0.3F );
				}else {
					extrapolationLength = Mathf.Min( (float)extrapolationLength, 1F );
				} 
                // Hit reactions keep their received animation even on the ground.
                if( m_MyController.controller.isGrounded &&
                    latest.playerState != PlayerStates.RocketHit && latest.playerState != PlayerStates.ShurikenHit ) {
                    UpdateAnimation( PlayerStates.Run );
                }else{
                    UpdateAnimation( latest.playerState );
                }
					
				m_PositionOffsetForLag = latest.runSpeed * extrapolationLength ;
				m_FinishLineExtrapolatedPos.x = latest.pos.x + (float)m_PositionOffsetForLag;
				m_FinishLineExtrapolatedPos.y = latest.pos.y;
				m_FinishLineExtrapolatedPos.z = latest.pos.z;
				
				m_ExtrapolatedState.pos = m_FinishLineExtrapolatedPos;
				m_ExtrapolatedState.timestamp = PhotonNetwork.time;
				double timeLength = m_ExtrapolatedState.timestamp - latest.timestamp;
				// We use the same time values as the received ones so double calculate won't occur called 
				m_ExtrapolationTimeOffset = 0;
				double interpolationTime = PhotonNetwork.time - Mathf.Min( (float)extrapolationLength, 0.1f);
				if( timeLength > 0.0001F ) {
					m_ExtrapolationTimeOffset = (float)( ( interpolationTime - latest.timestamp ) / timeLength );
				}
				// If t < 0.5 start approaching rhs else lhs
				Vector3 extrapolatedPos = Vector3.Lerp( latest.pos, m_ExtrapolatedState.pos, m_ExtrapolationTimeOffset );
				// Before the finish x, a gap beyond 500 units, or a ghost more than 200 ahead,
				// snaps to the target. A ghost up to 200 ahead slows to freeze speed, one more
				// than 300 behind runs at three times initial speed, and otherwise it uses the
				// received speed.
				float distanceToStartEX = extrapolatedPos.x - m_ThisTransform.position.x;
				bool isInLastLap = ( extrapolatedPos.x > m_FinishLinePos.x );
				if( false == isInLastLap  ) {
	                        if( Mathf.Abs( distanceToStartEX ) > 500 ) {
	                            m_ThisTransform.position = extrapolatedPos;
	                            return;
	                        }else{
	                            if( distanceToStartEX < 0 ){
	                                if( distanceToStartEX < - 200 ){
	                                    m_ThisTransform.position = extrapolatedPos;
	                                    return;
	                                }else{
	                                    m_MyController.AssignGameSpeed( m_MyController.mPlayerMotor.playerFreezeSpeed );
	                                }
	                            }else if( distanceToStartEX > 300 ){
	                                m_MyController.AssignGameSpeed( m_MyController.mPlayerMotor.playerInitialSpeed * 3F );
	                            }else{
									m_MyController.AssignGameSpeed( latest.runSpeed );
								}
	                        }
                }else{
                    m_MyController.AssignGameSpeed( ( latest.runSpeed > 0 )? latest.runSpeed : m_MyController.mPlayerMotor.playerInitialSpeed );
                }
				// Forces rightward motion with control on before the single movement step,
				// whatever the controller held.
				m_MyController.movement.direction = Vector3.right;
                m_MyController.jump.lastButtonTime = -10;
                m_MyController.canControl = true;
                m_MyController.CalculateGhostMovement();
	}
	
    /// <summary>
    /// Reschedules itself every 0.1 s and cancels any pending call first, so only one is queued. It
    /// stops for good when there is no prefab and only waits while the buffer is empty.
    /// </summary>
    private void CreatePositionMarker()
    {
        CancelInvoke( "CreatePositionMarker" );
        
        if( null == m_GhostPositions ) {
            return;
        }
        
        if( m_TimestampCount == 0 ) {
            Invoke( "CreatePositionMarker", 0.1F );
            return;
        }
        GameObject go = (GameObject)Instantiate( m_GhostPositions, m_ThisTransform.position, Quaternion.identity );
        go.name = string.Format( "PositionMarker_{0}", m_MyController.m_PlayerInfo.m_sUserName );
        
        Invoke( "CreatePositionMarker", 0.1F );
    }
	
	private void CreateExtrapolateMarker()
    {
	}
	
	
	/// <summary>
	/// Uses the renderer's isVisible flag on the controller's body.
	/// </summary>
	private bool IsPlayerInVisibleRange()
    {
		if(m_MyController.m_Body.GetComponent<Renderer>().isVisible == true)
			return true;
		return false;
	}
	
	/// <summary>
	/// Updates the ring sum in constant time. The average always divides by 10, so one 0.2 s sample
	/// in an empty ring gives 0.02. Every tenth sample calls UpdateValues.
	/// </summary>
	void CalculateAveragePing(double ping)
	{
		pingSum -= pingValues[pingValueIndex];
		
		pingSum += ping;
		
		pingValues[pingValueIndex] = ping;
		
		averagePing = pingSum/averagePingCount;
		
		pingValueIndex++;
		if(pingValueIndex >= averagePingCount)
		{
			pingValueIndex = 0;
			UpdateValues();
			
		}
	}

	/// <summary>
	/// Rounds the average up to the next fixed delay step, then keeps a margin over the ping.
	/// Example: ping 0.05 gives 0.08; its margin 0.03 is under 0.1, so 0.1 + 0.03 is added, making
	/// 0.21 and a limit of 0.71. Above 1.1 the delay is ping plus 0.2, so nothing is added.
	/// </summary>
	void UpdateValues()
	{
		//instead of increasing networkInterval we will increase m_InterpolationBackTime as it is more generic
		
		if(averagePing < 0.04)
		{
			m_InterpolationBackTime = 0.040;
		}
		else if(averagePing < 0.08)
		{
			m_InterpolationBackTime = 0.080;
		}
		else if(averagePing < 0.12)
		{
			m_InterpolationBackTime = 0.120;
		}
		else if(averagePing < 0.17)
		{
			m_InterpolationBackTime = 0.170;
		}
		else if(averagePing < 0.25)
		{
			m_InterpolationBackTime = 0.250;
		}
		else if(averagePing < 0.4)
		{
			m_InterpolationBackTime = 0.400;
		}
		else if(averagePing < 0.6)
		{
			m_InterpolationBackTime = 0.600;
		}
		else if(averagePing < 0.8)
		{
			m_InterpolationBackTime = 0.800;
		}
		else if(averagePing < 0.9)
		{
			m_InterpolationBackTime = 0.900;
		}
		else if(averagePing < 1.1)
		{
			m_InterpolationBackTime = 1.100;
		}
		else {
			m_InterpolationBackTime = averagePing + 0.200F;
		}
		
		double netInter = m_InterpolationBackTime - averagePing;
		if(netInter < 0.1)
		{
			m_InterpolationBackTime += 0.1 + netInter; //add a net interval of atleast 100ms so as to send multiple updates and to be consistent
		}
		m_ExtrapolationLimit = m_InterpolationBackTime + 0.5;
	}

	/// <summary>
	/// Narrows the double average to float.
	/// </summary>
	public float GetAveragePing()
    {
		return(Convert.ToSingle(averagePing));
	}

	/// <summary>
	/// Sets the cutoff that later drops older messages. It walks from the oldest slot to the newest
	/// and removes states older than the cutoff or with x beyond fromPos.x, filling the last slot
	/// with an empty state. Empty slots are removed too, but the count drops only for slots inside
	/// it.
	/// </summary>
	public void PlayerGotTeleported( Vector3 fromPos )
    {
		lastTeleportedTimeStap = PhotonNetwork.time - m_InterpolationBackTime;
		for( int i = m_BufferedState.Length - 1; i >= 0; i-- ) {
			State k = m_BufferedState[i];
			if( ( k.timestamp < lastTeleportedTimeStap ) || k.pos.x > fromPos.x) {
				for( int j = i; j < m_BufferedState.Length - 1; j++ ) {
					m_BufferedState[ j ] = m_BufferedState[ j + 1 ];
				}
				m_BufferedState[ m_BufferedState.Length - 1 ] = new State();
				if( i < m_TimestampCount ) {
					m_TimestampCount--;
				}
			}
		}
		ClearPositionHistory();
	}
	
	/// <summary>
	/// A positive received speed gets the average speed from that slot to the newest added to it,
	/// when time passed and the distance exceeds posBehind. Example: 600 plus 200 units over 0.25 s
	/// gives 1400; a zero speed returns the controller's speed.
	/// </summary>
	private float GetRunSpeed( int stateIndex )
    {
		State k = m_BufferedState[stateIndex];
		if(k.runSpeed > 0f) {
			float smoothSpeed = k.runSpeed;
			State fc = m_BufferedState[0];
			float diffM = fc.pos.x - k.pos.x;
			float diffT = (float)(fc.timestamp - k.timestamp);
			float posBehind = 0f;
			if(m_PreviousPlayedState.pos.x > 0f) {
				posBehind = k.pos.x - m_PreviousPlayedState.pos.x;
			}
			if(diffT > 0 && diffM > posBehind) {
					
				float stableSpeed = diffM/diffT;
				smoothSpeed += stableSpeed;
			}
			return(smoothSpeed);
		} else {
			return(m_MyController.movement.runSpeed);
		}
	}
	
	
	// Animation Data will be also received
	private void UpdateAnimation( PlayerStates playerState )
    {
        // A simulated animation overrides received states until ResetSimulation, and also skips
        // the freeze-effect update below.
        if( m_CurrentSimulationAnimation != PlayerStates.None ) {
            if( m_Skeleton.m_CurrentlyPlayingAnimation != m_CurrentSimulationAnimation ) {
                m_Skeleton.PlayAnimationForState(m_CurrentSimulationAnimation);
            }
            return;
        }
        
        if( m_Skeleton.m_CurrentlyPlayingAnimation != playerState ) {
            m_Skeleton.PlayAnimationForState( playerState );
        }
        
        // The freeze effect follows the newest buffered flag while racing and is switched off
        // after finishing.
        State fc = m_BufferedState[ 0 ];
		if( false == m_MyController.FinishedRace ) {
    		if( fc.isTimeFreezed && false == m_MyController.m_TimeFreezeEffect.activeInHierarchy ) {
    		    m_MyController.m_TimeFreezeEffect.SetActive( true );
    		} else if( false == fc.isTimeFreezed && true == m_MyController.m_TimeFreezeEffect.activeInHierarchy ) {
    		    m_MyController.m_TimeFreezeEffect.SetActive( false );
    		}
		} else if( m_MyController.m_TimeFreezeEffect.activeInHierarchy ) {
		    m_MyController.m_TimeFreezeEffect.SetActive( false );
        }
	}

    /**
     * Simulate animation for given timeout
     * Can be used if we hit a collision before the other Player gets the message
     */
    public void SimulateAnimation( PlayerStates playerState, float timeout )
    {
        m_CurrentSimulationAnimation = playerState;

        if( playerState != PlayerStates.None ) {
            UpdateAnimation( playerState );
        }

        // Restarts the timer so the most recent call's timeout decides when the simulation ends.
        CancelInvoke( "ResetSimulation" );
        Invoke( "ResetSimulation", timeout );
    }

    private void ResetSimulation()
    {
        CancelInvoke( "ResetSimulation" );
        m_CurrentSimulationAnimation = PlayerStates.None;
    }
}
