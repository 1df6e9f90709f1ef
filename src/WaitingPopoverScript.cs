using UnityEngine;

/// <summary>
/// A message shown over the screen while the game waits for something.
/// </summary>
public class WaitingPopoverScript : MonoBehaviour
{
	public UILabel m_Message;

	public void Show(string message)
	{
		m_Message.text = message;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
