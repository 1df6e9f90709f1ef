using UnityEngine;

// I really wanted to reuse RPC channel that we have for the multiplayer game
// but it turns that the problem is to broadcast a message before the channel change

[RequireComponent(typeof(PhotonView))]
public class NetworkStartTime
     : Photon.MonoBehaviour {
    /// <summary>
    /// The most recently awakened instance, used as the shared match clock.
    /// </summary>
    public static NetworkStartTime instance;
    private float deltaTime;
    public float time;

    private bool isSynchronized;

    void Awake()
    {
        instance = this;
        isSynchronized = false;
    }

    public void SynchronizeTime()
    {
        if (PhotonNetwork.isMasterClient)
        {
            // The master client's Photon time is the reference clock.
            time = (float)PhotonNetwork.time;
        }
        else
        {
            // Other clients ask the master client for its time and store the offset when the reply
            // arrives.
            photonView.RPC("GetServerTime", PhotonTargets.MasterClient);
        }
    }

    void Update()
    {
        if (PhotonNetwork.isMasterClient)
        {
            time = (float)PhotonNetwork.time;
        }
        else
        {
            // time remains the plain Photon time until SetDeltaTime has run.
            time = (float)PhotonNetwork.time + deltaTime;
        }
    }

    [PunRPC]
    void GetServerTime(PhotonMessageInfo info)
    {
        photonView.RPC("SetDeltaTime", info.sender, time);
    }

    [PunRPC]
    void SetDeltaTime(float serverTime, PhotonMessageInfo info)
    {
        // The offset is master time plus reply transit time minus local time. A master time of
        // 50.0, sent 0.1 s ago, against a local time of 49.7 gives +0.4.
        deltaTime = serverTime + (float)(PhotonNetwork.time - info.timestamp) - (float)PhotonNetwork.time;
    }
}
