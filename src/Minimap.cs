using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the racers of the race in order of their distance to the finish: it gives each its current
/// rank and shows the local player's on the HUD, until the local player has finished.
/// </summary>
public class Minimap : MonoBehaviour
{
	public static Minimap instance;

	public bool m_bStopRankUpdate;

	List<PlayerController> m_Players = new List<PlayerController>();

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Multiplayer: the racers are those the NetManager holds once the race starts.
	/// </summary>
	public void PopulateMinimap(GameObject hud)
	{
		m_Players = new List<PlayerController>(NetManager.instance.m_PlayerControllerList);
	}

	public void UnregisterPLayer(string userName)
	{
		m_Players.RemoveAll(p => null == p || p.m_PlayerInfo.m_sUserName == userName);
	}

	void Update()
	{
		if (m_bStopRankUpdate || null == CameraControl.instance || !CameraControl.instance.m_RaceStarted)
			return;
		List<PlayerController> players = new List<PlayerController>(GameManager.Instance.m_GameMode == GameMode.Multiplayer ? m_Players : GameManager.Instance.m_InGamePlayers);
		players.RemoveAll(p => null == p);
		players.Sort((p1, p2) => p1.DistanceFromWinningPoint.CompareTo(p2.DistanceFromWinningPoint));
		for (int i = 0; i < players.Count; i++)
			players[i].m_iPlayerCurrentRank = i + 1;
		PlayerController human = GameManager.Instance.m_IngameHumanPlayer;
		if (null != human)
			HUDManager.Instance.UpdatePlayerRank(human.m_iPlayerCurrentRank);
	}
}
