/*
 * Single-player behaviour for a PortalBase projectile. Update moves it along its direction until
 * m_bHit, then shrinks it each frame and destroys it once its y scale is below 0.1. OnTriggerEnter
 * applies the hit directly, following PortalBase.HandleCollisionWith but without view ids, stats
 * updates or shield messages. It plays the hit sound through the hit player's audio source.
 */
using UnityEngine;

public class PortalNormal : iBullet
{
    public PortalBase parent;
    GameObject m_MyGameObject;

    public PortalNormal(PortalBase p)
    {
        parent = p;
    }

    public void Start(GameObject go)
    {
        m_MyGameObject = go;
        // With sound effects off, the projectile's own audio is stopped at start.
        if (!Settings.IsSoundFxOn)
        {
            parent.GetComponent<AudioSource>().Stop();
        }
    }

    public void Update()
    {

        if (parent.m_bHit == false)
        {
            // Moves m_fMoveSpeed units per second along the normalized direction in local space.
            parent.m_ThisTransform.Translate(parent.m_vDirection.normalized * parent.m_fMoveSpeed * Time.deltaTime, Space.Self);
        }

        if (parent.m_bHit == true)
        {
            // Each frame keeps 60 percent of the scale, so from 1 the projectile is destroyed on
            // the fifth frame after the hit.
            parent.m_ThisTransform.localScale = Vector3.Lerp(parent.m_ThisTransform.localScale, Vector3.zero, 0.4f);
            if (parent.m_ThisTransform.localScale.y < 0.1f)
            {

                parent.DestroyGameObject(m_MyGameObject);
            }
        }
    }

    public void OnTriggerEnter(Collider incoming)
    {
        if (incoming.tag == sPlayerTag.Player || incoming.tag == sPlayerTag.Ghost && !parent.m_bTeleportComplete)
        {
            // Players who have finished are ignored before any effect or message.
            PlayerController player = incoming.GetComponent<PlayerController>();
            if (player.FinishedRace)
                return;

            // Send message to the source Player which fired this power that the power has cause power hit
            parent.m_PlayerFiredThisPower.BroadcastMessage("PowerHit", parent.m_PowerType, SendMessageOptions.DontRequireReceiver);

            // A shield absorbs the hit and destroys the projectile at once, skipping the shrink.
            if (player.ShieldActive)
            {
                player.ShieldDeactivated();
                parent.DestroyGameObject(m_MyGameObject);
                return;
            }

            player.AssignGameSpeed(50);
            player.GetToGivenSpeed(1);
            player.ResetPlayerState();

            Vector3 playerPos = parent.m_PlayerPosition;
            // The destination is 50 units above m_PlayerPosition. The reported distance below is
            // the gap divided by 100, so a gap of 3000 units shows 30.
            parent.m_DestiantionPortalPosition = new Vector3(playerPos.x, playerPos.y + 50, playerPos.z);
            parent.m_vTeleportedPosition = parent.m_DestiantionPortalPosition;

            float distance = Vector3.Distance(incoming.transform.position, parent.m_DestiantionPortalPosition);
            distance /= 100;

            incoming.transform.position = parent.m_DestiantionPortalPosition;

            // Show a display to the local player as well which player has send him back on portal and by how much distance
            string message = string.Empty;
            // The message is worded for the victim if local, else for the shooter if local, else
            // as a third-person line.
            if (player.tag == sPlayerTag.Player)
            {
                message = string.Format(Messeges.OPPONENT_SENT_YOU_DISTANCE_BACK_PORTAL, parent.PlayerName, distance);
            }
            else if (parent.m_PlayerFiredThisPower != null && parent.m_PlayerFiredThisPower.tag == sPlayerTag.Player)
            {
                message = string.Format(Messeges.YOU_SENT_OPPONENT_DISTANCE_BACK_PORTAL, player.m_PlayerInfo.m_sUserName, distance);
            }
            else
            {
                message = string.Format(Messeges.PLAYER1_SENT_2_DISTANCE_BACK_PORTAL, parent.PlayerName, player.m_PlayerInfo.m_sUserName, distance);
            }

            player.m_sPlayerState = sPlayerState.Portalized;
            Messenger.Broadcast<string>("UpdateConsoleWindow", message);


            // The shooter's taunt appears only when the shooter is the local player, and the
            // victim's only when the victim is; each needs its profile taunt to exist.
            if (parent.m_PlayerFiredThisPower.tag == sPlayerTag.Player)
            {
                TauntInfo powerHitTaunt = PlayerProfile.TauntPowerHit;
                if (powerHitTaunt != null)
                    parent.m_PlayerFiredThisPower.ShowSpeechBubble(powerHitTaunt.GetCustomTaunt(player.m_PlayerInfo.m_sPlayerName));
            }
            if (incoming.tag == sPlayerTag.Player)
            {
                TauntInfo gettingHitTaunt = PlayerProfile.TauntGettingHit;
                if (gettingHitTaunt != null)
                    player.ShowSpeechBubble(gettingHitTaunt.GetCustomTaunt(parent.m_PlayerFiredThisPower.m_PlayerInfo.m_sPlayerName));
            }

            // Destroy the power on effect collider hit
            parent.m_bHit = true;

            // Play audio on camera
            if (Settings.IsSoundFxOn)
                player._AudioSourceControl.PlayOneShot(parent.m_Soundfx);

            // Marks the portal as used, alongside m_bHit, which starts the shrink in Update.
            parent.m_bTeleportComplete = true;
        }
    }
}
