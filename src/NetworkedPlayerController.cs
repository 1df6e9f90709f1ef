/// <summary>
/// A racer in a multiplayer race. The owning client sets it up with SetPlayer; the other clients
/// get a Ghost copy in OnPhotonInstantiate. Both live on into the map scene.
/// </summary>
public class NetworkedPlayerController : PlayerController
{
	/// <summary>
	/// Sets up the local racer on the given spawn point and tells the master client it is ready.
	/// An AI racer comes with its PlayerInfo filled in.
	/// </summary>
	public void SetPlayer(int spawnPointIndex)
	{
		if (CompareTag(sPlayerTag.Player))
		{
			m_PlayerInfo = new PlayerInfo
			{
				m_sUserName = PlayerProfile.Username,
				m_sPlayerName = PlayerProfile.PlayerName,
				m_sCharacterName = PlayerProfile.CurrentCharacterName,
				m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas,
				m_sCharacterColor = PlayerProfile.CurrentCharacterColor,
				m_AvatarURL = PlayerProfile.AvatarPictureURL
			};
		}
		m_PlayerInfo.isAIPlayer = this is AINetworkedPlayerController;
		m_iPlayerCurrentRank = spawnPointIndex + 1;
		Join();
		NetManager.instance.photonView.RPC("NotifyPlayerReady", PhotonTargets.MasterClient, PhotonNetwork.player.ID);
	}

	void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		if (photonView.isMine)
			return;
		tag = sPlayerTag.Ghost;
		ExitGames.Client.Photon.Hashtable h = photonView.owner.customProperties;
		string atlas = (string)h[NetManager.NET_CHARACTER_ATLAS];
		m_PlayerInfo = new PlayerInfo
		{
			m_sUserName = photonView.owner.name,
			m_sPlayerName = (string)h[NetManager.NET_PLAYER_NAME],
			m_sCharacterName = CharacterManager.GetCharacterByAtlas(atlas).Name,
			m_sCharacterAtlas = atlas,
			m_sCharacterColor = (string)h[NetManager.NET_CHARACTER_COLOR],
			m_AvatarURL = (string)h[NetManager.NET_AVATAR_URL]
		};
		m_iPlayerCurrentRank = (int)h[NetManager.NET_SPAWN_POINT] + 1;
		Join();
	}

	void Join()
	{
		DontDestroyOnLoad(gameObject);
		GameManager.Instance.SetPlayerInstance(m_PlayerInfo, gameObject);
		NetManager.instance.AddNetworkedPlayerControllerToList(this);
	}
}
