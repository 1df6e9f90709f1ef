using UnityEngine;

/// <summary>
/// One racer on the results screen: name, time, the cards used and the add-friend button.
/// </summary>
public class PlayerResultItem : MonoBehaviour
{
	public UILabel m_PlayerName;
	public UILabel m_PlayerTime;
	public UITexture m_FacebookPicture;
	public GameObject m_BG;
	public GameObject m_CardPanel;
	public UISprite m_CardUsed_01;
	public UISprite m_CardUsed_02;
	public UISprite m_CardUsed_03;
	public GameObject m_AddFriendButton;
	public UISprite m_AddFriendsButtonIcon;
	public string m_Username;
	public string m_AvatarURL;
	public bool m_FriendRequestSent;

	/// <summary>
	/// Keeps the avatar URL; a human racer's picture is shown once downloaded.
	/// </summary>
	public void ShowFacebookPicture(string url, bool isPlayer)
	{
		m_AvatarURL = url;
		m_FacebookPicture.enabled = false;
		if (isPlayer && !string.IsNullOrEmpty(url))
		{
			FacebookPictureDownloader.DownloadPictureFromURL(url, this.VerifyCallback<Texture2D>(texture => {
				m_FacebookPicture.mainTexture = texture;
				m_FacebookPicture.enabled = texture != null;
			}));
		}
	}
}
