/*
 * Multiplayer behaviour for a PortalBase projectile. It moves the projectile until hit, then
 * shrinks and destroys it. On touching a player or AI player it sends HandleCollisionWith by RPC
 * to the other clients and also runs it locally; touching a ghost only makes the ghost blink.
 */
using UnityEngine;

public class PortalNetworked : iBullet
{

    public PortalBase parent;
    GameObject m_MyGameObject;

    public PortalNetworked(PortalBase p)
    {
        parent = p;
    }
    public void Start(GameObject go)
    {
        m_MyGameObject = go;
        if (!Settings.IsSoundFxOn)
        {
            parent.GetComponent<AudioSource>().Stop();
        }
    }

    public void Update()
    {

        if (parent.m_bHit == false)
        {
            parent.m_ThisTransform.Translate(parent.m_vDirection.normalized * parent.m_fMoveSpeed * Time.deltaTime, Space.Self);
        }

        if (parent.m_bHit == true)
        {
            parent.m_ThisTransform.localScale = Vector3.Lerp(parent.m_ThisTransform.localScale, Vector3.zero, 0.4f);
            // Lerping by 0.4 each frame leaves 60 percent of the scale, so starting from 1 the y
            // scale drops below 0.1 after five frames (0.6^5 is about 0.078).
            if (parent.m_ThisTransform.localScale.y < 0.1f)
            {

                parent.DestroyGameObject(m_MyGameObject);
            }
        }
    }

    public void OnTriggerEnter(Collider incoming)
    {
        if (incoming.tag == sPlayerTag.Player || incoming.tag == sPlayerTag.AIPlayer)
        {
            if (!parent.m_bTeleportComplete)
            {
                int incomingViewID = incoming.GetComponent<PhotonView>().viewID;
                bool bCallRPC = true;
                // Only the first three entries are checked and zeros are skipped; arrays shorter
                // than three skip the check. A match suppresses the hit entirely.
                if (parent.m_InvisiblePlayersIds != null)
                {
                    if (parent.m_InvisiblePlayersIds.Length >= 3)
                    {
                        for (int indx = 0; indx < 3; indx++)
                        {
                            if (parent.m_InvisiblePlayersIds[indx] != 0)
                            {
                                if (parent.m_InvisiblePlayersIds[indx] == incomingViewID)
                                {
                                    bCallRPC = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (bCallRPC)
                {
                    // The RPC targets the others, while the direct call below applies the hit on
                    // this client.
                    m_MyGameObject.GetComponent<PhotonView>().RPC("HandleCollisionWith", PhotonTargets.Others, incomingViewID);

                    parent.HandleCollisionWith(incomingViewID);
                }
            }
        }
        else if (incoming.tag == sPlayerTag.Ghost)
        {
            incoming.gameObject.SendMessage("MakePlayerBlink");
        }
    }

}
