/*
 * Shows a buy-or-cancel prompt and reports the choice through a one-shot callback: Show fills the
 * labels and stores it, a buy tap passes true, a close tap passes false, and both then hide the
 * popup.
 */
using UnityEngine;
using System;

public class CoinsTradePopupScript : MonoBehaviour {

	public GameObject m_CloseButton;
	public GameObject m_BuyButton;

	public UILabel m_HeaderMessage;
	public UILabel m_TradeMessage;
	public UILabel m_CurrencyAmount;

	public Action<bool> m_Callback;

	public GameObject m_Content;
    PopupBounceAnimationTween m_AppearTween;

	public CoinsTradePopupScript ()
	{

	}


	// Use this for initialization
	void Start () {
		UIEventListener.Get(m_CloseButton).onClick += CloseButtonOnTap;
		UIEventListener.Get(m_BuyButton).onClick += BuyButtonOnTap;
	}

	void CloseButtonOnTap(GameObject go){
		if (m_Callback != null) {
			m_Callback(false);
		}
		ClosePopup ();
	}

	void BuyButtonOnTap(GameObject go){
		if (m_Callback != null) {
			m_Callback(true);
		}
		ClosePopup ();
	}

    /// <summary>
    /// Runs after the callback, so a callback that calls Show again has its new callback cleared
    /// and the popup hidden.
    /// </summary>
    public void ClosePopup() {
        m_Callback = null;
        gameObject.SetActive(false);
    }

    public void Show(string headerText, string bodyText, double amount, Action<bool> callback) {
        gameObject.SetActive(true);
        m_HeaderMessage.text = headerText;
        m_TradeMessage.text = bodyText;
        m_CurrencyAmount.text = string.Format("{0}", amount);
        m_Callback = callback;
    }
}
