using UnityEngine;

/// <summary>
/// The game help: a controls page, then a powers page. Closing destroys the popup.
/// </summary>
public class HelpTutorialPopupScript : MonoBehaviour
{
	public GameObject m_ControlsPage;
	public GameObject m_PowersPage;
	public GameObject m_NextButton;
	public GameObject m_CloseButton;

	void Awake()
	{
		UIEventListener.Get(m_NextButton).onClick = NextButtonOnTap;
		UIEventListener.Get(m_CloseButton).onClick = CloseButtonOnTap;
		m_ControlsPage.SetActive(true);
		m_PowersPage.SetActive(false);
	}

	void NextButtonOnTap(GameObject go)
	{
		m_ControlsPage.SetActive(false);
		m_PowersPage.SetActive(true);
		m_NextButton.SetActive(false);
	}

	public void CloseButtonOnTap(GameObject go)
	{
		Destroy(gameObject);
	}
}
