/// <summary>
/// What a PlayerInfoWidget shows of a player: name, XP and head icon.
/// </summary>
public class PlayerInfoWidgetData
{
	public string Name;
	public int XP;
	public string HeadIcon;

	public PlayerInfoWidgetData(string name, int xp, string headIcon)
	{
		Name = name;
		XP = xp;
		HeadIcon = headIcon;
	}

	public PlayerInfoWidgetData(Player player)
	{
		Name = player.Name;
		XP = player.PlayerStat.XP;
		Character character = CharacterManager.GetCharacterById(player.PlayerStat.CurrentCharacter);
		if (character != null)
		{
			CharacterColor colour = character.GetCharacterColourById(player.PlayerStat.CurrentCharacterColour);
			HeadIcon = character.GetHeadIconForColorValue(colour != null ? colour.ColorValue : null);
		}
	}
}
