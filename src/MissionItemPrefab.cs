/*
 * Holds the widget references for one daily-mission row and lets callers switch its claim button
 * on or off.
 */
using UnityEngine;

public class MissionItemPrefab : MonoBehaviour 
{
	public UILabel m_MissionName;
	public UILabel m_Description;
	public GameObject m_Progress;
	public UILabel m_ProgressLabel;
	public UISprite m_ProgressBar;
	public UISprite m_ProgressBarBase;
	public GameObject m_Claimed;
	public GameObject m_ClaimButton;
	public UIButtonColor m_ClaimButtonColor;
	public UISprite m_ClaimButtonBG;
	public GameObject m_RewardButton;
	public GameObject m_Loader;
	[HideInInspector] public DailyMission m_Object = null;

	/// <summary>
	/// Toggling the BoxCollider is what accepts or blocks clicks. The background is tinted with the
	/// button's own default or disabled color so its look matches.
	/// </summary>
	public void EnableClaimButton(bool enable)
	{
		m_ClaimButton.GetComponent<BoxCollider>().enabled = enable;
		m_ClaimButtonBG.color = enable ? m_ClaimButtonColor.defaultColor : m_ClaimButtonColor.disabledColor;
	}
}
