/// <summary>
/// A runner of a race: who plays it and the character, atlas and colour it wears.
/// </summary>
public class PlayerInfo
{
    public bool isAIPlayer;
    public string m_sUserName;
    public string m_sPlayerName;
    public string m_sCharacterName;
    public string m_sCharacterAtlas;
    public string m_sCharacterColor;
    public string m_AvatarURL;
}
