/*
 * Holds the inspector-assigned widget references for one achievement row, so other code can fill
 * its title, stars, progress bar, two reward slots and claim state without searching the
 * hierarchy.
 */
using UnityEngine;

public class AchievementItemPrefab : MonoBehaviour 
{
	public UILabel m_Title;
	public UILabel m_Description;
	public GameObject m_Progress;
	public UILabel m_ProgressLabel;
	public UISprite m_ProgressBar;
	public UISprite m_ProgressBarBase;
	public UISprite m_Icon;
	public UISprite m_Star1;
	public UISprite m_Star2;
	public UISprite m_Star3;
	public GameObject m_Rewards;
	public GameObject m_Reward1;
	public UILabel m_Reward1Value;
	public UISprite m_Reward1Icon;
	public GameObject m_Reward1Glow;
	public GameObject m_Reward2;
	public UILabel m_Reward2Value;
	public UISprite m_Reward2Icon;
	public GameObject m_Reward2Glow;
	public GameObject m_ClaimButton;
	public GameObject m_Claimed;
	
	public GameObject m_AchievementLoading;
	/// <summary>
	/// Hidden from the inspector; this is the achievement group the row currently shows, and it
	/// stays null until some caller assigns it.
	/// </summary>
	[HideInInspector] public AchievementGroup m_Object = null;
}
