using UnityEngine;

/// <summary>
/// What is new in this version of the game.
/// </summary>
public class UpdateNotesScript : MonoBehaviour
{
	public GameObject m_CloseButton;

	void Awake()
	{
		UIEventListener.Get(m_CloseButton).onClick = go => Close();
	}

	public void Close()
	{
		FindObjectOfType<MainMenu>().UpdateNotesPopupShown = false;
		gameObject.SetActive(false);
	}
}
