using System;
using UnityEngine;

/// <summary>
/// The game's own alert: a title, an icon, a message and one or two buttons. The callback gets
/// true for the positive button and false for the negative one, after the popup has closed.
/// </summary>
public class AlertPopupScript : MonoBehaviour
{
	public UILabel m_Title;
	public UISprite m_Icon;
	public UILabel m_Message;
	public GameObject m_PositiveButton;
	public UILabel m_PositiveButtonLabel;
	public GameObject m_NegativeButton;
	public UILabel m_NegativeButtonLabel;

	Action<bool> m_Callback;

	void Awake()
	{
		UIEventListener.Get(m_PositiveButton).onClick = OnPositiveButtonTap;
		UIEventListener.Get(m_NegativeButton).onClick = OnNegativeButtonTap;
	}

	/// <summary>
	/// An empty negative text shows the positive button alone; an empty icon hides the icon.
	/// </summary>
	public void Show(string title, string icon, string message, string positiveButtonText, string negativeButtonText, Action<bool> callback)
	{
		gameObject.SetActive(true);
		m_Title.text = title;
		m_Message.text = message;
		m_Icon.gameObject.SetActive(!string.IsNullOrEmpty(icon));
		m_Icon.spriteName = icon;
		m_PositiveButtonLabel.text = positiveButtonText;
		m_NegativeButtonLabel.text = negativeButtonText;
		m_NegativeButton.SetActive(!string.IsNullOrEmpty(negativeButtonText));
		m_Callback = callback;
	}

	public void OnPositiveButtonTap(GameObject go)
	{
		Answer(true);
	}

	public void OnNegativeButtonTap(GameObject go)
	{
		Answer(false);
	}

	void Answer(bool status)
	{
		Action<bool> callback = m_Callback;
		ClosePopup();
		if (callback != null)
		{
			callback(status);
		}
	}

	/// <summary>
	/// Closes without answering; a pending callback is dropped.
	/// </summary>
	public void ClosePopup()
	{
		m_Callback = null;
		gameObject.SetActive(false);
	}
}
