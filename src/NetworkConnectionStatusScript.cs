using UnityEngine;

/// <summary>
/// Shows the weak connection sign in a multiplayer race while no position of a racer has arrived for
/// a while. A time stamp of 0 means no position is expected.
/// </summary>
public class NetworkConnectionStatusScript : MonoBehaviour
{
	public static double m_LastPlayerPositionReceivedTimestamp;

	public GameObject m_WeakConnectionSign;
	public float m_fMaxDelay = 2f;

	void Update()
	{
		m_WeakConnectionSign.SetActive(m_LastPlayerPositionReceivedTimestamp > 0 && PhotonNetwork.time - m_LastPlayerPositionReceivedTimestamp > m_fMaxDelay);
	}
}
