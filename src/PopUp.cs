using UnityEngine;

/// <summary>
/// A message popup that answers by method name: OK calls m_sOkFunctionName and Cancel calls
/// m_sCancelFunctionName on m_ListenerObject. A MessagePopup has the OK button only.
/// </summary>
public class PopUp : MonoBehaviour
{
	public GameObject m_ListenerObject;
	public string m_sOkFunctionName;
	public string m_sCancelFunctionName;

	public UILabel m_Message;
	public GameObject m_OkButton;
	public UILabel m_OkButtonLabel;
	public GameObject m_CancelButton;
	public UILabel m_CancelButtonLabel;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = OkButtonOnTap;
		UIEventListener.Get(m_CancelButton).onClick = CancelButtonOnTap;
	}

	/// <summary>
	/// Null button texts keep the texts the buttons have.
	/// </summary>
	public void Show(string message, PopUpType type, string okText, string cancelText)
	{
		gameObject.SetActive(true);
		m_Message.text = message;
		m_CancelButton.SetActive(type == PopUpType.StandardPopup);
		if (okText != null)
		{
			m_OkButtonLabel.text = okText;
		}
		if (cancelText != null)
		{
			m_CancelButtonLabel.text = cancelText;
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void OkButtonOnTap(GameObject go)
	{
		m_ListenerObject.SendMessage(m_sOkFunctionName);
	}

	public void CancelButtonOnTap(GameObject go)
	{
		m_ListenerObject.SendMessage(m_sCancelFunctionName);
	}
}
