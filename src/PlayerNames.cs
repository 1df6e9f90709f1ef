using System;

// Name and ID of each player in lobby room
[Serializable]
public class PlayerNames
{
    public int      m_PlayerId;
	public string   m_sPlayerName;
    public bool     m_bTaken;
    /// <summary>
    /// Filled in with the atlas of the character that the joining player uses.
    /// </summary>
    public UIAtlas  m_AssociatedAtlas; // Every time a new player comes into the room this will be filled with the atlas name that player is using from the characters available
    public bool     m_bPlayerLocked;
}
