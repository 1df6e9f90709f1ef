using UnityEngine;

/// <summary>
/// The messages of the tutorial map: the step after a power was collected, and the popup at the end
/// of the tutorial race that leads back to the main menu.
/// </summary>
public class InGameTutorialMessageHandler : MonoBehaviour
{
	public static InGameTutorialMessageHandler Instance;

	public UILabel m_Message;
	public GameObject m_TutorialEndPopup;
	public GameObject m_TutorialEndOkButton;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		UIEventListener.Get(m_TutorialEndOkButton).onClick += TutorialEndOkButtonOnTap;
	}

	public void PowerCollectionComplete()
	{
		m_Message.text = ScriptLocalization.Get("Tap the power button to use your power!");
	}

	public void ShowTutorialEndPopup()
	{
		m_TutorialEndPopup.SetActive(true);
	}

	void TutorialEndOkButtonOnTap(GameObject go)
	{
		m_TutorialEndPopup.SetActive(false);
		GameManager.Instance.m_CurrentGamePlayLevelNumber = 0;
		June.SceneManager.PopSceneTo("MainMenu", false);
	}
}
