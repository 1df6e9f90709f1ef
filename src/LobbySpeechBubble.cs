using UnityEngine;

/// <summary>
/// A racer's speech bubble: it shows a taunt for a few seconds. The taunt button that sent it
/// takes no taps until the bubble hides.
/// </summary>
public class LobbySpeechBubble : MonoBehaviour
{
	const float DISPLAY_DURATION = 2f;

	public UILabel m_Message;

	Collider m_TauntButton;

	public void ShowSpeechBubble(string message, GameObject tauntButton)
	{
		HideSpeechBubble();
		m_Message.text = message;
		gameObject.SetActive(true);
		m_TauntButton = tauntButton != null ? tauntButton.GetComponent<Collider>() : null;
		if (m_TauntButton != null)
		{
			m_TauntButton.enabled = false;
		}
		Invoke("HideSpeechBubble", DISPLAY_DURATION);
	}

	void HideSpeechBubble()
	{
		CancelInvoke("HideSpeechBubble");
		if (m_TauntButton != null)
		{
			m_TauntButton.enabled = true;
			m_TauntButton = null;
		}
		gameObject.SetActive(false);
	}
}
