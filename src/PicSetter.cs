using UnityEngine;

/// <summary>
/// A lobby seat's picture: a search animation while the seat waits for a racer, then the racer's
/// picture downloaded from its URL.
/// </summary>
public class PicSetter : MonoBehaviour
{
	public UITexture m_Picture;
	public GameObject m_SearchAnimation;

	string m_Url;

	public void StartSearch()
	{
		Reset();
		m_SearchAnimation.SetActive(true);
	}

	public void DisplayImage(string url)
	{
		Reset();
		m_Url = url;
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		FacebookPictureDownloader.DownloadPictureFromURL(url, this.VerifyCallback<Texture2D>(texture => {
			if (m_Url == url && texture != null)
			{
				m_Picture.mainTexture = texture;
				m_Picture.enabled = true;
			}
		}));
	}

	public void Reset()
	{
		m_Url = null;
		m_SearchAnimation.SetActive(false);
		m_Picture.mainTexture = null;
		m_Picture.enabled = false;
	}
}
