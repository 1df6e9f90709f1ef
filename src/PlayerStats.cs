/// <summary>
/// What the player earned in the last race, shown on the results screen.
/// </summary>
public class PlayerStats
{
	public int m_iXPEarned;
	public int m_iCoinsEarned;
	public int m_iMedalsEarned;
	public int m_iTrophiesEarned;
	public int m_iTotalCoins;
}
