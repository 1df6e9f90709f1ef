using UnityEngine;
using System;

public class TrapNormal : iBullet {
    TrapBase parent;
    GameObject m_MyGameObject;
    #region CommonFunctions
    public TrapNormal(TrapBase p) {
        this.parent = p;
    }

    public void Start(GameObject go) {
        m_MyGameObject = go;
        // The AI decision point lies m_fDecisionMakingDistance to the left of the trap. Example: a
        // trap at x = 50 with distance 10 gives x = 40. It is registered only offline.
        parent.m_vDecisionPoint = m_MyGameObject.transform.position + (Vector3.left * parent.m_fDecisionMakingDistance);
        Messenger.Broadcast<DecisionMakingPoint>("AddDecisionPoint", new DecisionMakingPoint(parent.m_vDecisionPoint, m_MyGameObject.transform, ObjectType.Obstacle));

        if (!Settings.IsSoundFxOn) {
            AudioSource SfxToStop = parent.transform.parent.GetComponent<AudioSource>();
            SfxToStop.Stop();
        }
    }
    #endregion

    #region Collision
    public void OnTriggerEnter(Collider incoming) {
        // AIPlayer-tagged contacts are not handled here offline.
        if (incoming.tag == "Player" || incoming.tag == "Ghost") {
            PlayerController collidingCharacter = incoming.GetComponent<PlayerController>();

            // The hit sound plays before the underwater check, so a submerged player hears it
            // without being punched.
            if (Settings.IsSoundFxOn) {
                collidingCharacter._AudioSourceControl.PlayOneShot(collidingCharacter.m_PunchBoxHit);
            }

            //Don't collide with Normal character who are not on water surface
            if (collidingCharacter.movement.isInWater && !collidingCharacter.m_IsOnWaterSurface) {
                return;
            }

            //Punch Direction
            parent.m_PunchSprite.rotation = Quaternion.FromToRotation(parent.m_PunchSprite.right, Vector3.right);
            parent.Animation();

            //If the player has already finsihed or not in finish state; but entered pass through triggers;
            //Ex: When 2nd player crosses 3rd checkpoint; but did not reach end-trigger;
            //1. When this player is hit by a powerup; that powerup should not be increased by counter;
            //2. Player should be punched own distance along left-axis and play appropriate dialogue
            if (collidingCharacter.FinishedRace) {
                return;
            }

            //Adding Counter for number of times totem pole hit player
            parent.m_PlayerFiredThisPower.BroadcastMessage("PowerHit", PowerUpType.Trap, SendMessageOptions.DontRequireReceiver);

            //For all cases; ignore collision;
            parent.IgnorePlayerCollision(collidingCharacter);

            //If Shield is activated; the shield absorbs the punch;
            if (collidingCharacter.ShieldActive) {
                collidingCharacter.ShieldDeactivated(true);
                parent.IgnorePlayerCollision(collidingCharacter);
                return;
            }

            // APPLY TAUNTING / SENTENCES
            string sDialogueToBeDisplayed = string.Empty;

            if (collidingCharacter.tag == "Player") {
                sDialogueToBeDisplayed = String.Format(Messeges.OPPONENT_PUNCHED_YOU_AWAY, parent.m_PlayerName);
            } else if (null != parent.m_PlayerFiredThisPower && parent.m_PlayerFiredThisPower.tag == "Player") {
                sDialogueToBeDisplayed = String.Format(Messeges.YOU_PUNCHED_OPPONENT_AWAY, collidingCharacter.m_PlayerInfo.m_sUserName);
            } else {
                sDialogueToBeDisplayed = String.Format(Messeges.PLAYER1_PUNCHED_2_AWAY, parent.m_PlayerName, collidingCharacter.m_PlayerInfo.m_sUserName);
            }

            Messenger.Broadcast<string>("UpdateConsoleWindow", sDialogueToBeDisplayed);

            Util.Log("[punchbox] - " + collidingCharacter.m_PlayerInfo.m_sUserName);
            // Needs an m_GameStats entry keyed by the player's user name.
            GameManager.Instance.m_GameStats[collidingCharacter.m_PlayerInfo.m_sUserName].hit_by_punchbox++;

            //Taunt Methods
            if (parent.m_PlayerFiredThisPower.tag == "Player") {
                TauntInfo tauntInfo = PlayerProfile.TauntPowerHit;
                if (null != tauntInfo) {
                    parent.m_PlayerFiredThisPower.ShowSpeechBubble(tauntInfo.GetCustomTaunt(collidingCharacter.m_PlayerInfo.m_sPlayerName));
                }
            }

            if (incoming.tag == "Player") {
                TauntInfo tauntInfo = PlayerProfile.TauntGettingHit;
                if (null != tauntInfo) {
                    collidingCharacter.ShowSpeechBubble(tauntInfo.GetCustomTaunt(parent.m_PlayerFiredThisPower.m_PlayerInfo.m_sPlayerName));
                }
            }

            // Knockback toward world left, scaled by the character's GetPunchForce.
            collidingCharacter.ApplyReaction(collidingCharacter.GetPunchForce(parent.PunchForce), Vector3.left);

            parent.IgnorePlayerCollision(collidingCharacter);
        }
    }
    #endregion

    public void Update() { }
}
