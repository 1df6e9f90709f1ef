/*
 * Shows a friend request as a sliding notification with accept and decline buttons. PopulateItem
 * fills the name and portrait the same way as the list row. It then slides the panel in with
 * m_MovementTween and schedules Hide after 15 seconds. When shown again, it snaps the panel in and
 * hides it after whatever remains of those 15 seconds, counted from request.DisplayedTime. Either
 * button cancels the pending Hide and broadcasts "RequestAnswered". Accept waits for the server
 * result before sliding out, while decline slides out at once.
 */
using UnityEngine;

public class FriendRequestPrefab : MonoBehaviour 
{
	public UISprite CharacterIconSprite;
	public UITexture m_FacebookTexture;
	public UILabel m_PlayerName;
	public GameObject m_AcceptButton;
	public GameObject m_DeclineButton;
	public Request RequestObject;
	public GameObject ProcessingMessage;
	public TweenPosition m_MovementTween;
	Texture2D m_DownloadedTexture;

	void Start()
	{
		UIEventListener.Get(m_AcceptButton).onClick += AcceptButtonOnTap;
		UIEventListener.Get(m_DeclineButton).onClick += DeclineButtonOnTap;
	}

	void OnDestroy()
	{
		if (RequestObject != null) {
		}
	}

	public void PopulateItem(Request request, bool animatedIn = true)
	{
		RequestObject = request;

		if (null != m_DownloadedTexture)
		{
			OnImageLoaded(m_DownloadedTexture);
		}
		else
		{		
			m_FacebookTexture.enabled = false;
			CharacterIconSprite.enabled = true;

			Character character = CharacterManager.GetCharacterById(request.SenderCurrentCharacter);
			if (character == null)
			{
				character = CharacterManager.GetCharacterById("IGR-001");
			}

			Util.SetHeadIcon(CharacterIconSprite, character.GetHeadIconForColorValue(PlayerProfile.CurrentCharacterColor), 0.8f);
			m_PlayerName.text = !string.IsNullOrEmpty(request.SenderName)? request.SenderName : request.SenderUsername;
			
			if(request != null && !string.IsNullOrEmpty(request.SenderAvatarURL))
			{
				FacebookPictureDownloader.DownloadPictureFromURL(request.SenderAvatarURL, OnImageLoaded);
			}
		}	

		if (animatedIn)
		{
			m_MovementTween.PlayForward();
			Invoke("Hide", 15f);
		}
		else 
		{
			// Example: DisplayedTime 100 and Time.time 106 give timeLeft 9, so the panel snaps in
			// with zero delay and duration and hides 9 s later. At time 120, timeLeft is -5, so no
			// tween plays and no Hide is scheduled.
			float timeLeft = 15f - (Time.time - request.DisplayedTime);
			if (timeLeft > 0)
			{
				m_MovementTween.delay = 0.0f; m_MovementTween.duration = 0.0f; m_MovementTween.PlayForward();
				Invoke("Hide", timeLeft);
			}
		}
	}

	void Hide()
	{
		// The duration is restored to 0.5 s because the snap-in path set it to zero.
		m_MovementTween.duration = 0.5f;
		m_MovementTween.PlayReverse();
	}
	
	void AcceptButtonOnTap(GameObject go)
	{
		// Cancelled so the timer cannot slide the panel out while the response is in flight.
		CancelInvoke("Hide");
		ProcessingMessage.GetComponent<UILabel>().text=ScriptLocalization.Get("Processing...");
		ProcessingMessage.SetActive(true);
		m_AcceptButton.SetActive(false);
		m_DeclineButton.SetActive(false);
		
		// On success the label changes to the accepted text, and the object is destroyed only from
		// the tween's finish callback after sliding out.
		RequestObject.RespondToFriendRequest(true, delegate(bool status) {
			if (status) {

				ProcessingMessage.GetComponent<UILabel>().text=ScriptLocalization.Get("Accepted!");
				if (null != m_MovementTween)
				{
					m_MovementTween.PlayReverse();
					m_MovementTween.AddOnFinished( () => {
						Destroy(this.gameObject);
					});
				}
			}
			else
			{
				ProcessingMessage.SetActive(false);
				m_AcceptButton.SetActive(true);
				m_DeclineButton.SetActive(true);
			}
			
			// Broadcast after both a successful and a failed accept.
			Messenger.Broadcast("RequestAnswered");
		});
	}
	
	void DeclineButtonOnTap(GameObject go)
	{
		CancelInvoke("Hide");
		// No callback is passed, so the panel leaves without waiting for the decline result.
		RequestObject.RespondToFriendRequest(false, null);
		
		m_MovementTween.PlayReverse();
		m_MovementTween.AddOnFinished( () => {
			Destroy(this.gameObject);
		});
		
		Messenger.Broadcast("RequestAnswered");
	}

	void OnImageLoaded(Texture2D texture)
	{
		m_DownloadedTexture = texture;

		if (null == texture)
		{
			m_FacebookTexture.enabled = false;
			CharacterIconSprite.enabled = true;
		}
		else
		{
			m_FacebookTexture.enabled = true;
			m_FacebookTexture.mainTexture = texture;
			CharacterIconSprite.enabled = false;
		}
	}
}
