using UnityEngine;

/// <summary>
/// The player's coins and jade at the top of a screen.
/// </summary>
public class HudBarScript : MonoBehaviour
{
	public UILabel m_Coins;
	public UILabel m_Jades;

	public void Refresh()
	{
		m_Coins.text = PlayerProfile.Coins.ToString();
		m_Jades.text = PlayerProfile.Jades.ToString();
	}
}
