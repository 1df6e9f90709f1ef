/*
 * Serializable set of scene references for one player slot in the lobby: name label, character and
 * particle objects, a PicSetter, power sprites, speech bubble, podium flag and slot index.
 */
using UnityEngine;

[System.Serializable]
public class ConnectedPlayersWidget
{
	public UILabel m_PlayerName;
	
	public GameObject m_PlayerCharacter;
	
	public GameObject m_Particles;
	
	public GameObject m_SpawnParticlesParent;
	
	public PhotonPlayer sourceObject;
	
	public GameObject m_MyIndicator;
	
	public UISprite m_Power_01;
	
	public UISprite m_Power_02;
	
	public UISprite m_Power_03;
	
	public UISprite m_PowerBase;
	
	public bool m_bPodiumOccupied;
	
	public LobbySpeechBubble m_SpeechBubble;
	
	public PicSetter m_fbPic;
	
	public int m_Index;
}
