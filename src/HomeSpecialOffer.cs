using UnityEngine;

/// <summary>
/// The home screen's offer popup content: a composable offer is laid out by its
/// ComposableOfferScript, any other shows its image (m_OfferImage carries an ImageDownloader).
/// </summary>
public class HomeSpecialOffer : MonoBehaviour
{
	public UILabel m_Title;
	public UITexture m_OfferImage;
	public ComposableOfferScript m_ComposableContent;

	public void Populate(Offer offer)
	{
		m_Title.text = offer.Title;
		m_ComposableContent.gameObject.SetActive(offer.IsComposable);
		m_OfferImage.gameObject.SetActive(!offer.IsComposable);
		if (offer.IsComposable)
		{
			m_ComposableContent.IsHomeOffer = true;
			m_ComposableContent.Compose(offer);
		}
		else
		{
			m_OfferImage.GetComponent<ImageDownloader>().LoadImage(offer.ImageURL, null);
		}
	}
}
