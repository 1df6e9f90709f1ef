/*
 * Runs the gem-pack store screen. Start wires the back and success buttons, sends the shared
 * popup's cancel to OnPopupCancel, schedules PopulateScreen after 0.05 s and requests product
 * data. PopulateScreen sizes the clip area from the background and fills the drag panel with
 * Store.Items, with each tap going to OnInAppItemSelected. That handler stores the tapped row in
 * m_SelectedInAppItem and opens a confirm popup whose OK calls OnPurchaseConfirm by name.
 * OnPurchaseConfirm and OnInAppPurchaseDone both read that selection, so it must be set before
 * either runs, and each clears it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using June;

public class StoreInAppItemsScene : MonoBehaviour 
{
	public HudBarScript m_Hud = null;
	public PopUp m_Popup = null;
	
	public UIGrid		m_ItemsGrid = null;
	public GameObject 	m_InAppItemPrefab = null;
	
	public UIPanel 				m_ClippedPanel = null;
	public JuneDragablePanel 	m_ItemsDragablePanel = null;
	public GameObject			m_BackButton = null;

	public GameObject			m_BackgroundTexture = null;

	List<GameObject> m_ItemDetailsList = null;
	Vector3 m_ScreenSize;
	
	/// <summary>
	/// Set on item tap and dereferenced without a null check by OnPurchaseConfirm and
	/// OnInAppPurchaseDone, so it must be non-null whenever either runs.
	/// </summary>
	private StoreUIInAppItemDetails m_SelectedInAppItem = null;
	public AudioClip m_InAppSound = null;
	
	public GameObject 	m_PurchaseSuccessPopup = null;

	public UILabel 		m_SuccessMessageLabel = null;
	public UISprite 	m_PurchasedItemIcon = null;	
	public GameObject 	m_SuccessPopupButton;

	void Start () 
	{
		UIEventListener.Get(m_BackButton).onClick += BackButtonOnTap;

		UIEventListener.Get(m_SuccessPopupButton).onClick += ConfirmationButtonOnTap;



		m_Popup.m_ListenerObject = this.gameObject;
		m_Popup.m_sCancelFunctionName = "OnPopupCancel";   

		// Runs PopulateScreen once after 0.05 s. The CancelInvoke at its start drops any other
		// pending call to it.
		Invoke("PopulateScreen", 0.05f);
		m_Hud.Refresh();

		PurchaseManager.Instance.RequestProductData();
		GameEvents.LogEvent("Store-Jade", new Dictionary<string, string>() { { "VIA", June.SceneManager.SceneAttributes["viaScene"].ToString() } }, false);
	}

	void PopulateScreen()
	{
		CancelInvoke("PopulateScreen");
		// The clip size comes from the background's local scale. For example, a scale of 960×640
		// gives a clip rect centred at the origin of 960×512, because the height is cut to 80 %.
		m_ScreenSize = new Vector3(m_BackgroundTexture.transform.localScale.x, m_BackgroundTexture.transform.localScale.y, 1.0f);
		// Resize clipped pannel
		m_ClippedPanel.clipRange = new Vector4(0.0f, 0.0f, m_ScreenSize.x, m_ScreenSize.y * 0.8f);

		m_ItemDetailsList = new List<GameObject>();

		// Populate the Dragable Panel
		m_ItemsDragablePanel.Populate<StoreItem>(m_InAppItemPrefab, OnInAppItemSelected, Store.Items, JuneDragablePanel.PopulateInAppItemDetails, m_ItemDetailsList);
	}
	
	void BackButtonOnTap(GameObject go)
	{
		June.SceneManager.PopScene(false);
	}
	
	void OnInAppItemSelected(GameObject go)
	{
		m_SelectedInAppItem = go.GetComponent<StoreUIInAppItemDetails>();		
		// For example, Quantity 500 and price string "$4.99" read "Purchase 500 Gems for $4.99".
		string message = "Purchase " + m_SelectedInAppItem.m_StoreItem.Quantity + " Gems for " + m_SelectedInAppItem.m_StoreItem.CurrentPriceStr;
		// The popup calls handlers by method name on its listener object, which is this one, so OK
		// lands in OnPurchaseConfirm. The failure branch below sets OK back to OnPopupCancel.
		m_Popup.m_sOkFunctionName = "OnPurchaseConfirm";  
		m_Popup.Show(message, PopUpType.StandardPopup, null, null);
	}
	
	void OnPurchaseConfirm()
	{
		m_Hud.Refresh();
		if (Settings.IsSoundFxOn) {
			GetComponent<AudioSource> ().PlayOneShot (m_InAppSound);
		}
		// Closes the confirm popup before the success panel is filled and shown.
		OnPopupCancel();

		m_SuccessMessageLabel.text = String.Format(ScriptLocalization.Get("Congratulations! You successfully purchased {0} gems!"), m_SelectedInAppItem.m_StoreItem.Quantity);
		m_PurchasedItemIcon.spriteName = m_SelectedInAppItem.m_StoreItem.Image;
		m_PurchasedItemIcon.MakePixelPerfect();
		
		m_PurchaseSuccessPopup.SetActive(true); 
		m_SelectedInAppItem = null;
	}
	
	void OnPopupCancel()
	{
		m_Popup.Close();
	}

	//OnTap of Store Popup success confirmation button
	void ConfirmationButtonOnTap(GameObject go)
	{
		m_PurchaseSuccessPopup.SetActive(false);
	}

	//Callback Method
	void OnInAppPurchaseDone(PurchaseStatus status) 
	{
		// Only Success refreshes the HUD, shows the success panel and logs an event. Failure and
		// Cancelled both increment GemsPurchaseCancelCount, and only Failure shows a message
		// popup.
		if (status == PurchaseStatus.Success) 
		{
			m_Hud.Refresh();
			
			if (Settings.IsSoundFxOn) {
				GetComponent<AudioSource> ().PlayOneShot (m_InAppSound);
			}

			m_SuccessMessageLabel.text = String.Format(ScriptLocalization.Get("Congratulations! You successfully purchased {0} gems!"), m_SelectedInAppItem.m_StoreItem.Quantity);
			m_PurchasedItemIcon.spriteName = m_SelectedInAppItem.m_StoreItem.Image;
			m_PurchasedItemIcon.MakePixelPerfect();

			m_PurchaseSuccessPopup.SetActive(true); 
			GameEvents.LogEvent("Store-Jade{0}-Success", m_SelectedInAppItem.m_StoreItem.Name, new Dictionary<string, string>() { { "VIA", June.SceneManager.SceneAttributes["viaScene"].ToString() } }, false);
		}
		else if (status == PurchaseStatus.Failure) 
		{
			Store.GemsPurchaseCancelCount++;
			m_Popup.m_sOkFunctionName = "OnPopupCancel";  
			m_Popup.Show("We cannot connect to the Store at the moment.\nPlease try again in a bit.", PopUpType.MessagePopup, null, null);
		}
		else if (status == PurchaseStatus.Cancelled) 
		{
			Store.GemsPurchaseCancelCount++;
		}

		// The selection is dropped for every status, so another tap is needed before the next
		// purchase.
		m_SelectedInAppItem = null;
	}
	
	void handleTimeOut(){
		// Cancels any pending call to itself and hides the progress dialog.
		CancelInvoke("handleTimeOut");
		Etcetera.HideProgressDialog();
	}
}
