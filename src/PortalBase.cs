/*
 * Portal-gun projectile that teleports the player it hits to a stored position and reports the
 * hit. Awake picks a behaviour object by game mode, PortalNormal for single player or
 * PortalNetworked otherwise, and Start, Update and OnTriggerEnter forward to it.
 * HandleCollisionWith holds the networked hit logic: it is a Photon RPC that PortalNetworked also
 * calls locally. It checks shield and finish state, moves the player, posts a console message and
 * updates human stats. It then sets m_bHit and m_bTeleportComplete, which the behaviour objects
 * read.
 */
using UnityEngine;

public class PortalBase : BulletBase
{

    public iBullet instance;

    /// <summary>
    /// Base for the teleport destination, which lies 50 units above it.
    /// </summary>
    public Vector3 m_PlayerPosition;
    public Vector3 m_DestiantionPortalPosition;
    public Vector3 m_vTeleportedPosition;
    /// <summary>
    /// Once true, PortalNetworked ignores further player triggers.
    /// </summary>
    public bool m_bTeleportComplete = false;
    public GameObject m_PortalSprite;
    /// <summary>
    /// When true, the behaviour's Update stops moving the projectile and shrinks it until it is
    /// destroyed.
    /// </summary>
    public bool m_bHit;
    public float m_CurrentScale = 1.0f;


    void Awake()
    {
        tag = "Power";
        m_PowerType = PowerUpType.PortalGun;

        // In single player any existing PhotonView is disabled; otherwise a new PhotonView is
        // added so RPCs can be sent from this object.
        if (GameManager.Instance.m_GameMode == GameMode.SinglePlayer)
        {
            if (photonView != null)
            {
                photonView.enabled = false;
            }
            instance = new PortalNormal(this);
        }
        else
        {
            PhotonView pv = gameObject.AddComponent<PhotonView>();
            pv.enabled = true;
            instance = new PortalNetworked(this);
        }
    }

    void Start()
    {
        // Has to destroyed also from here because when the shield class get the rpc for the power hit it will destroy the gameObject cause the shield is on
        Object.Destroy(gameObject, m_fDestroyTime);

        // These fields feed the behaviour objects, so instance.Start must come after them.
        m_vDirection = Vector3.right;
        m_ThisTransform = transform;
        m_AudioSource = gameObject.GetComponent<AudioSource>();

        instance.Start(gameObject);
    }

    void Update()
    {
        instance.Update();
    }

    void OnTriggerEnter(Collider incoming)
    {
        instance.OnTriggerEnter(incoming);
    }

    [PunRPC]
    public override void HandleCollisionWith(int incomingViewID)
    {
        PhotonView incomingView = PhotonView.Find(incomingViewID);
        // Returns when the id does not resolve to a live object.
        if (null == incomingView || null == incomingView.gameObject)
            return;
        GameObject incoming = incomingView.gameObject;

        PlayerController hitPlayer = incoming.GetComponent<PlayerController>();
        if (hitPlayer.FinishedRace || hitPlayer.m_bRemotePlayerFinishedRace)
            return;

        // Send the power used information by the source player which wont be null all time
        if (m_PlayerFiredThisPower != null)
        {
            m_PlayerFiredThisPower.BroadcastMessage("PowerHit", m_PowerType, SendMessageOptions.DontRequireReceiver);
        }

        // A shield absorbs the hit: it is removed and the projectile destroyed, and only a speech
        // bubble is shown. The shooter being the local player is checked first, then the victim.
        if (hitPlayer.ShieldActive)
        {
            hitPlayer.ShieldDeactivated();
            Object.Destroy(gameObject);

            if (m_PlayerFiredThisPower != null && m_PlayerFiredThisPower.CompareTag(sPlayerTag.Player))
                m_PlayerFiredThisPower.ShowSpeechBubble(string.Format(Messeges.SHIELD_PROTECTED_YOU,
                    (hitPlayer._ShieldHits > 0) ? Messeges.GOLDEN_SHIELD : Messeges.YOUR_SHIELD, hitPlayer.m_PlayerInfo.m_sUserName));
            else if (incoming.CompareTag(sPlayerTag.Player))
            {
                hitPlayer.ShowSpeechBubble(string.Format(Messeges.HA_HA_SAVED_BY_SHIELD,
                    (hitPlayer._ShieldHits > 0) ? Messeges.GOLDEN_SHIELD : Messeges.MY_SHIELD, m_PlayerName));

                GameManager.Instance.m_HumanStats.shield_deflections++;
            }

            return;
        }

        // Slows and resets the hit player before moving it.
        hitPlayer.AssignGameSpeed(50);
        hitPlayer.GetToGivenSpeed(1);
        hitPlayer.ResetPlayerState();

        Vector3 playerPos = m_PlayerPosition;
        m_DestiantionPortalPosition = new Vector3(playerPos.x, playerPos.y + 50, playerPos.z);

        // NetworkRigidbody is told before the position changes and receives the old position.
        NetworkRigidbody nr = incoming.GetComponent<NetworkRigidbody>();
        if (nr)
        {
            Util.Log("Calling PlayerGotTeleported");
            nr.PlayerGotTeleported(incoming.transform.position);
        }

        m_vTeleportedPosition = m_DestiantionPortalPosition;
        float distance = Vector3.Distance(incoming.transform.position, m_DestiantionPortalPosition);
        // The reported distance is the world distance divided by 100, so a player 2500 units from
        // the destination reads 25.
        distance /= 100;

        incoming.transform.position = m_DestiantionPortalPosition;

        string message = string.Empty;
        // The message is worded for the victim if local, else for the shooter if local, else as a
        // third-person line.
        if (hitPlayer.tag == "Player")
        {
            message = string.Format(Messeges.OPPONENT_SENT_YOU_DISTANCE_BACK_PORTAL, m_PlayerName, distance);
        }
        else if (m_PlayerFiredThisPower != null && m_PlayerFiredThisPower.tag == "Player")
        {
            message = string.Format(Messeges.YOU_SENT_OPPONENT_DISTANCE_BACK_PORTAL, hitPlayer.m_PlayerInfo.m_sUserName, distance);
        }
        else
        {
            message = string.Format(Messeges.PLAYER1_SENT_2_DISTANCE_BACK_PORTAL, m_PlayerName, hitPlayer.m_PlayerInfo.m_sUserName, distance);
        }

        hitPlayer.m_sPlayerState = sPlayerState.Portalized;
        Messenger.Broadcast<string>("UpdateConsoleWindow", message);

        if(m_PlayerFiredThisPower != null && m_PlayerFiredThisPower.CompareTag(sPlayerTag.Player))
        {
            TauntInfo powerHitTaunt = PlayerProfile.TauntPowerHit;
            if(powerHitTaunt != null)
                m_PlayerFiredThisPower.ShowSpeechBubble(powerHitTaunt.GetCustomTaunt(hitPlayer.m_PlayerInfo.m_sPlayerName));

            GameManager.Instance.m_HumanStats.portal_hit++;
            GameManager.Instance.m_HumanStats.portal_total_distance += distance;
            // Min and max keep running extremes across hits, starting from whatever the stats
            // object already holds.
            GameManager.Instance.m_HumanStats.portal_min_distance = Mathf.Min(GameManager.Instance.m_HumanStats.portal_min_distance, distance);
            GameManager.Instance.m_HumanStats.portal_max_distance = Mathf.Max(GameManager.Instance.m_HumanStats.portal_max_distance, distance);
        }
        if(incoming.CompareTag(sPlayerTag.Player))
        {
            TauntInfo gettingHitTaunt = PlayerProfile.TauntGettingHit;
            if(gettingHitTaunt != null && m_PlayerFiredThisPower != null)
                hitPlayer.ShowSpeechBubble(gettingHitTaunt.GetCustomTaunt(m_PlayerFiredThisPower.m_PlayerInfo.m_sPlayerName));

            GameManager.Instance.m_HumanStats.hit_by_portal++;
        }

        // Destroy the power on effect collider hit
        m_bHit = true;

        // Play audio on camera
        if (Settings.IsSoundFxOn)
            CameraControl.instance.PlaySoundEffect(m_Soundfx);

        // m_bHit starts the shrink in the behaviour's Update, and this flag blocks further hits in
        // PortalNetworked.
        m_bTeleportComplete = true;
    }

    void OnPhotonInstantiate(PhotonMessageInfo info)
    {
    }
}
