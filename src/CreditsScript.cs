/*
 * Runs the credits panel. Opening slides it in, restores the scroll to its first-seen position
 * and, after two seconds, starts an automatic upward scroll that stops at height 380 or when the
 * user drags. Closing plays the slide backwards, then hides the panel 0.7 seconds later and
 * cancels any pending timed calls.
 */
using UnityEngine;

public class CreditsScript : MonoBehaviour {

	public UIScrollView m_CreditsScroll;
	public GameObject m_CloseButton;
	public MainMenu m_Target;

	/// <summary>
	/// Zero means not yet captured, so the first ShowCreditsScreen records the scroll's starting
	/// position and clip offset here.
	/// </summary>
	Vector3 m_InitialScrollPosition = Vector3.zero;
	Vector3 m_InitialScrollOffset = Vector2.zero;

	// Use this for initialization
	void Start () {
		UIEventListener.Get(m_CloseButton).onClick += CloseButtonOnTap;
	}

	void Update() {
		// cancel invoke when user is dragging the screen
		if(gameObject.activeInHierarchy && m_CreditsScroll.isDragging) {
			CancelInvoke("ScrollCredits");
		}
	}

	public void Close() {
		CloseButtonOnTap(null);
	}

	private void CloseButtonOnTap(GameObject go)
	{
		//animation on close
		TweenPosition p = gameObject.GetComponentInChildren<TweenPosition>();
		p.PlayReverse();

		Invoke("HideCreditsScreen", 0.7f);
	}

	void HideCreditsScreen()
	{
		CancelInvoke("ShowCreditsScreen");
		CancelInvoke("AnimateCharacter");
		CancelInvoke("ScrollCredits");
		
		m_Target.CreditsPopupShown = false;
		gameObject.SetActive(false);
	}

	//to show credit screen
	public void ShowCreditsScreen() {
        IronSource.Agent.validateIntegration();
		m_Target.m_SettingsGroup.SetActive(false);
		gameObject.SetActive(true);
		//animation on open
		TweenPosition p = gameObject.GetComponentInChildren<TweenPosition>();
		p.PlayForward();
		Invoke("AnimateCharacter", 2f);
		if(m_InitialScrollPosition == Vector3.zero) {
			m_InitialScrollPosition = m_CreditsScroll.transform.localPosition;
			m_InitialScrollOffset = m_CreditsScroll.GetComponent<UIPanel>().clipOffset;
		}
		// reset credits screen to its initial state
		m_CreditsScroll.transform.localPosition = m_InitialScrollPosition;
		m_CreditsScroll.GetComponent<UIPanel>().clipOffset = m_InitialScrollOffset;
	}

	// scroll the screen upwards
	void AnimateCharacter(){
		// After a 0.1 second delay, this repeats every 0.01 seconds and moves one unit on each
		// call.
		InvokeRepeating("ScrollCredits", 0.1f, 0.01f);
	}

	// actual code to scroll
	void ScrollCredits() {
		// The check runs before the move, so the call that finds y at 380 still moves one more
		// unit.
		if(m_CreditsScroll.transform.localPosition.y >= 380f) {
			CancelInvoke("ScrollCredits");
		}
		m_CreditsScroll.MoveRelative(new Vector3(0, 1f, 0));
	}
}
