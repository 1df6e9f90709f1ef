/*
 * Shows one incoming friend request as a list row with accept and reject buttons and a sender
 * portrait. PopulateItem fills the name and a character head sprite, then starts an avatar
 * download whose result arrives in OnImageLoaded, which swaps between the downloaded texture and
 * the sprite and caches the texture. Either button hides both buttons behind a processing message
 * until the request's response callback reports. On success the owning panel repopulates and the
 * row is destroyed; on failure the buttons come back.
 */
using UnityEngine;

public class FriendRequestItemPrefab : FriendsTableItem 
{
	public UISprite CharacterIconSprite;
	public UITexture m_FacebookTexture;
	public UILabel Name;
	public GameObject m_AcceptButton;
	public GameObject m_RejectButton;
	public Request RequestObject;
	public GameObject ProcessingMessage;
	public FriendsEditPopupScript m_FriendsPanel;

	Texture2D m_DownloadedTexture;

	void Start()
	{
		UIEventListener.Get(m_AcceptButton).onClick += AcceptButtonOnTap;
		UIEventListener.Get(m_RejectButton).onClick += RejectButtonOnTap;
	}

	void OnDestroy()
	{
		if (RequestObject != null) {
		}
	}

	public void PopulateItem(Request request, FriendsEditPopupScript target)
	{
		RequestObject = request;
		m_FriendsPanel = target;

		// A texture cached from an earlier download is shown directly, and no new download is
		// started.
		if (null != m_DownloadedTexture)
		{
			OnImageLoaded(m_DownloadedTexture);
		}
		else
		{		
			m_FacebookTexture.enabled = false;
			CharacterIconSprite.enabled = true;

			// An unknown sender character id falls back to the fixed id, so the head icon still
			// has a character to draw from.
			Character character = CharacterManager.GetCharacterById(request.SenderCurrentCharacter);
			if (character == null)
			{
				character = CharacterManager.GetCharacterById("IGR-001");
			}

			Util.SetHeadIcon(CharacterIconSprite, character.GetHeadIconForColorValue(PlayerProfile.CurrentCharacterColor), 0.8f);
			// The username is shown when SenderName is null or empty.
			Name.text = !string.IsNullOrEmpty(request.SenderName)? request.SenderName : request.SenderUsername;
			
			if(request != null && !string.IsNullOrEmpty(request.SenderAvatarURL))
			{
				FacebookPictureDownloader.DownloadPictureFromURL(request.SenderAvatarURL, OnImageLoaded);
			}
		}	
	}

	void AcceptButtonOnTap(GameObject go)
	{
		// Both buttons are hidden while the response is pending, so a second tap cannot send
		// another response.
		ProcessingMessage.SetActive(true);
		m_AcceptButton.SetActive(false);
		m_RejectButton.SetActive(false);
		RequestObject.RespondToFriendRequest(true, delegate(bool status) {
			if (status) 
			{
				if (null != m_FriendsPanel)
				{
					m_FriendsPanel.PopulateFriends();
				}

				// Low-end devices destroy the row at once. Other devices wait for the TweenScale
				// finish callback, which needs a TweenScale on this same object.
				if (Settings.IsLowEndDevice){
					Debug.Log("RAM: " + SystemInfo.systemMemorySize);
					Destroy(this.gameObject);
				}
				else {
					TweenScale TS = this.gameObject.GetComponent<TweenScale>();
					TS.PlayForward();
					TS.AddOnFinished( () => {
						Destroy(this.gameObject);
					});
				}
				
			}
			else
			{
				// A failed response puts the row back in its tappable state.
				ProcessingMessage.SetActive(false);
				m_AcceptButton.SetActive(true);
				m_RejectButton.SetActive(true);
			}
		});
	}
	
	void RejectButtonOnTap(GameObject go)
	{
		ProcessingMessage.SetActive(true);
		m_AcceptButton.SetActive(false);
		m_RejectButton.SetActive(false);
		RequestObject.RespondToFriendRequest(false, delegate(bool status) {
			if (status) 
			{						
				if (null != m_FriendsPanel)
				{
					m_FriendsPanel.PopulateFriends();
				}

				TweenScale TS = this.gameObject.GetComponent<TweenScale>();
				TS.PlayForward();
				TS.AddOnFinished( () => {
					Destroy(this.gameObject);
				});
			}
			else
			{
				ProcessingMessage.SetActive(false);
				m_AcceptButton.SetActive(true);
				m_RejectButton.SetActive(true);
			}
		});
	}

	void OnImageLoaded(Texture2D texture)
	{
		// A null texture is stored too, so a failed download clears the cache and the next
		// PopulateItem takes the download path again.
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
