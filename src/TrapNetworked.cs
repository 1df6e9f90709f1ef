/*
 * Networked trap behaviour: stops the parent's audio when sound is off, and passes trigger hits to
 * TrapBase by PhotonView ID.
 */
using UnityEngine;

public class TrapNetworked : iBullet {
    TrapBase parent;
    GameObject m_MyGameObject;

    #region CommonFunctions
    public TrapNetworked(TrapBase p) {
        this.parent = p;
    }

    public void Start(GameObject go) {
        m_MyGameObject = go;
        if (!Settings.IsSoundFxOn) {
            AudioSource SfxToStop = parent.transform.parent.GetComponent<AudioSource>();
            SfxToStop.Stop();
        }
    }
    #endregion

    #region Collision
    public void OnTriggerEnter(Collider incoming) {
        if (incoming.CompareTag("Player") || incoming.CompareTag("AIPlayer")) {
            int viewID = incoming.GetComponent<PhotonView>().viewID;
            // Other clients store this ID in m_PlayersCollided, so a Ghost with this ID there gets
            // punched instead of passed through.
            parent.photonView.RPC("PlayerCollided", PhotonTargets.Others, viewID);
            parent.HandleCollisionWith(viewID);
        } else if(incoming.tag == "Ghost") {
            // Ghost hits are handled locally only; no RPC is sent.
            int viewID = incoming.GetComponent<PhotonView>().viewID;
            parent.HandleCollisionWith(viewID);
        }
    }
    #endregion

    public void Update() { }
}
