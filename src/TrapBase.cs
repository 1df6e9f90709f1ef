using UnityEngine;
using System;

/// <summary>
/// Either strategy below does its work through this class's photonView, either to send RPCs or to
/// receive PlayerCollided.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class TrapBase : Photon.MonoBehaviour {

    #region MemberVariables
    /// <summary>
    /// Set in Awake by game mode: TrapNormal offline, TrapNetworked otherwise. Trigger and Start
    /// calls are passed to it.
    /// </summary>
    public iBullet instance;

	//The point at which AI will start reacting towards the Trap around this object
	public Vector3 m_vDecisionPoint;

	//Player Fired this power-up
	public string m_PlayerName;

	//Minimum Distance between PowerUp and Player; so that AI decision are perfectly calculated;
	public float m_fDecisionMakingDistance;

	//The Particle to be played when needed;
	public GameObject m_SFX;

	//Hit Audioclip; Will be Played when hit by PunchBox;
	public AudioClip m_Soundfx;

	//This PlayerInfo; Contains who all fired this powerup;
	public PlayerController m_PlayerFiredThisPower;

	//Contains Punch Sprite;
	public Transform m_PunchSprite;

	//Cached transform of this object
	protected Transform m_CachedTransform; 

	//Character Icon
	public tk2dSprite m_ChanracterIcon;

    //For water level 
    public Rigidbody m_Rigidbody; //Rigidbody of the ball or picture held
    public bool m_FiredFromWater = false; // weather gun fired from surface or below surface
    private float m_ForceFactor; // actual force apply for buyoancy force
	[System.NonSerialized]public float m_WaterLevel; //To know weather the ball has fallen into the water. It is the height of the water
	[System.NonSerialized]public float m_WaterHeight; //Height of the box thet represents the level of the water
    [System.NonSerialized]public float m_BounceDamp = 0.002f; //Dampens the bouncing effect of the ball in the water
    public float PunchForce = 300.0f; 
    [System.NonSerialized]
    public bool m_IsInWater; //Is the object in the water volume?
    #endregion


    #region PhotonServer
    //For Networking Purposes
    public int[] m_PlayersCollided;
    #endregion
  
    #region CommonFunctions
    // Initialization
	void Awake() {

		// Cached first because FixedUpdate and the hit handling read it every frame.
		m_CachedTransform = transform;

        if ((int)GameManager.Instance.m_GameMode == (int)GMODE.OFF_LINE) {
            instance = new TrapNormal(this);
        } else {
            //Required For RPC
            PhotonView photonViewAdded = gameObject.AddComponent<PhotonView>();
            photonViewAdded.enabled = true;
            instance = new TrapNetworked(this);
        }
    }

    void Start() {
        // Holds up to three view IDs reported through PlayerCollided. A zero marks an empty slot,
        // and once all three are filled later IDs are not recorded.
        m_PlayersCollided = new int[3];
        instance.Start(this.gameObject);
    }

    void FixedUpdate() {
        //Assign bouyancy force if object is in water
        if (m_IsInWater) {
            // The factor is 1 at the water level and 0 one m_WaterHeight above it, so
            // m_WaterHeight must be nonzero. Example: y = 1, level = 0, height = 2 gives 0.5.
            m_ForceFactor = 1.0f - ((m_CachedTransform.position.y - m_WaterLevel) / m_WaterHeight);

            if (m_ForceFactor > 0.0f) {
                // Upward velocity lowers the lift to damp bobbing. Example: factor 0.5 at 5
                // units/s up gives 0.5 - 5 * 0.002 = 0.49 times gravity.
                Vector3 buoyancyForce = -Physics.gravity * (m_ForceFactor - m_Rigidbody.velocity.y * m_BounceDamp);
                m_Rigidbody.AddForceAtPosition(buoyancyForce, m_CachedTransform.position);
            }
        }
    }

	/// <summary>
	/// Looks up "&lt;characterName&gt;_icon". An empty name or a missing sprite (id -1) leaves the
	/// current icon unchanged.
	/// </summary>
	public void SetSpriteForCurrentCharacter(string characterName)
	{
		if(string.IsNullOrEmpty(characterName)) {
			return;
		}

		int spriteId = m_ChanracterIcon.GetSpriteIdByName(String.Format("{0}_icon", characterName));

		if(spriteId != -1) {
			m_ChanracterIcon.SetSprite(spriteId);	
		}
	}

	void OnTriggerEnter(Collider incoming) {
		instance.OnTriggerEnter(incoming);	
	}

    /// <summary>
    /// Needs a parent with a Collider, since the collider of whatever fired the trap is also
    /// ignored.
    /// </summary>
    public void IgnorePlayerCollision(PlayerController controller)
    {
		//To ignore the encounter between slider and launched sphere
        Physics.IgnoreCollision(gameObject.GetComponent<Collider>(), controller.GetComponent<Collider>());

		//To ignore the collider attached to whomever fired it, either fat-vomit or laser-toaster
		Physics.IgnoreCollision( transform.parent.GetComponent<Collider>() , controller.GetComponent<Collider>() );
    }

    #endregion

    #region WonderPunchAnimation
    //Show the punch sprite and play the punch animation;
	public void Animation()
	{	
		m_PunchSprite.gameObject.SetActive(true);
		m_PunchSprite.GetComponent<tk2dSpriteAnimator>().Play("Punch");
		// Assigned rather than added, so repeated punches keep a single completion handler.
		m_PunchSprite.GetComponent<tk2dSpriteAnimator>().AnimationCompleted = AnimationCompleteDelegate;
	}

	//Called when the punch animation completes; hides the punch sprite. This is a tk2d dependency method.
	void AnimationCompleteDelegate(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		m_PunchSprite.gameObject.SetActive(false);
	}
    #endregion 

    #region PhotonMP
    /// <summary>
    /// Invoked on other clients so they accept this player's ghost in HandleCollisionWith. The ID
    /// goes into the first empty slot.
    /// </summary>
    [PunRPC]
    public void PlayerCollided(int playersViewId) {
        for (int i = 0; i < m_PlayersCollided.Length; i++) {
            if (m_PlayersCollided[i] == 0) {
                m_PlayersCollided[i] = playersViewId;
                break;
            }
        }
    }
    #endregion

    #region CollisionHandling
    public void HandleCollisionWith(int incomingViewID) {
        //While changing characters masterclient loses PhotonView ID; requires a check
        PhotonView photonView = PhotonView.Find(incomingViewID);
        // A view ID may no longer resolve, for example after a character change, so the hit is
        // dropped.
        if (null == photonView || null == photonView.gameObject) {
            return;
        }

        GameObject incoming = photonView.gameObject;

        PlayerController collidingCharacter = incoming.GetComponent<PlayerController>();

        //Don't collide with Normal character who are not on water surface
        if (collidingCharacter.movement.isInWater && !collidingCharacter.m_IsOnWaterSurface) {
            return;
        } else if (incoming.CompareTag("Ghost")) {
            //Check if this is a new character
            bool isNewCharacter = true;
            for (int i = 0; i < m_PlayersCollided.Length; i++) {
                if (incomingViewID == m_PlayersCollided[i]) {
                    isNewCharacter = false;
                    break;
                }
            }

            // A ghost whose ID was never sent through PlayerCollided only has its collision
            // ignored, so it passes through without a punch.
            if (isNewCharacter) {
                IgnorePlayerCollision(collidingCharacter);
                return;
            }
            //End of Ghost testing
        }

        //Punch Animation
        Animation();

        //Punch Direction
        m_PunchSprite.rotation = Quaternion.FromToRotation(m_PunchSprite.right, Vector3.right);

        //If the player has already finsihed or not in finish state; but entered pass through triggers;
        //Ex: When 2nd player crosses 3rd checkpoint; but did not reach end-trigger;
        //1. When this player is hit by a powerup; that powerup should not be increased by counter;
        //2. Player should be punched own distance along left-axis and play appropriate dialogue
        if (collidingCharacter.FinishedRace) {
            return;
        }

        //Adding Counter for number of times totem pole hit player
        if (null != m_PlayerFiredThisPower) {
            m_PlayerFiredThisPower.BroadcastMessage("PowerHit", PowerUpType.Trap, SendMessageOptions.DontRequireReceiver);
        }

        //For all cases; ignore collision;
        IgnorePlayerCollision(collidingCharacter);

        //If Shield is activated; the shield absorbs the punch;
        if (collidingCharacter.ShieldActive) {
            collidingCharacter.ShieldDeactivated(true);
            if (incoming.CompareTag("Player")) {
                string shieldType = (collidingCharacter._ShieldHits > 0) ? Messeges.GOLDEN_SHIELD : Messeges.MY_SHIELD;
                collidingCharacter.ShowSpeechBubble(String.Format(Messeges.HA_HA_SAVED_BY_SHIELD, shieldType, m_PlayerName));
                GameManager.Instance.m_HumanStats.shield_deflections++;
            }
            // A blocked punch skips the sound, dialogue, taunts, stats and knockback below.
            return;
        }

        if (Settings.IsSoundFxOn) {
            collidingCharacter._AudioSourceControl.PlayOneShot(collidingCharacter.m_PunchBoxHit);
        }

        //Apply Taunting and Sentences
        string sDialogueToBeDisplayed = string.Empty;

        if (collidingCharacter.CompareTag("Player")) {
            sDialogueToBeDisplayed = String.Format(Messeges.OPPONENT_PUNCHED_YOU_AWAY, m_PlayerName);
        } else if (null != m_PlayerFiredThisPower && m_PlayerFiredThisPower.CompareTag("Player")) {
            sDialogueToBeDisplayed = String.Format(Messeges.YOU_PUNCHED_OPPONENT_AWAY, collidingCharacter.m_PlayerInfo.m_sUserName);
        } else {
            sDialogueToBeDisplayed = String.Format(Messeges.PLAYER1_PUNCHED_2_AWAY, m_PlayerName, collidingCharacter.m_PlayerInfo.m_sUserName);
        }

        Messenger.Broadcast<string>("UpdateConsoleWindow", sDialogueToBeDisplayed);

        //Taunt Methods
        if (null != m_PlayerFiredThisPower && m_PlayerFiredThisPower.CompareTag("Player")) {
            TauntInfo tauntInfo = PlayerProfile.TauntPowerHit;
            if (null != tauntInfo) {
                m_PlayerFiredThisPower.ShowSpeechBubble(tauntInfo.GetCustomTaunt(collidingCharacter.m_PlayerInfo.m_sPlayerName));
            }
        }

        if(incoming.CompareTag("Player")) {
            TauntInfo tauntInfo = PlayerProfile.TauntGettingHit;
            if (null != tauntInfo && null != m_PlayerFiredThisPower) {
                collidingCharacter.ShowSpeechBubble(tauntInfo.GetCustomTaunt(m_PlayerFiredThisPower.m_PlayerInfo.m_sPlayerName));
            }

            GameManager.Instance.m_HumanStats.hit_by_punchbox++;
        }

        //Apply Punching Reaction on Human or AI players
        if (incoming.CompareTag("Player") || incoming.CompareTag("AIPlayer")) {
            // Knockback always goes toward world left, with its strength taken from GetPunchForce.
            collidingCharacter.ApplyReaction(collidingCharacter.GetPunchForce(PunchForce), Vector3.left);
        }

        //Stats Update
        if(m_IsInWater && null != m_PlayerFiredThisPower && m_PlayerFiredThisPower.CompareTag("Player") ) {
            GameManager.Instance.m_HumanStats.floating_punchbox_hit++;
        }

    }
    #endregion
}
