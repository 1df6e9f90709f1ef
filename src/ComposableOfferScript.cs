/*
 * Fills one special-offer card from an Offer and keeps its countdown current every frame. Compose
 * stores the offer, writes the price line and shows or hides each of the three item slots by its
 * IsVisible flag. Update then reads that stored offer to choose between a live countdown, a fixed
 * time string or a hidden timer panel. When a countdown runs out and a store is attached, the card
 * stops ticking and raises one alert. Once the alert is dismissed, the card hides itself and asks
 * the store to expire the offer by Id.
 */
using UnityEngine;

public class ComposableOfferScript : MonoBehaviour {

	public UILabel m_SpecialOfferTime;
	public GameObject m_SpecialOfferTimePanel;
	public UILabel m_SpecialOfferDiscount;
	public GameObject m_SpecialOfferItem1;
	public GameObject m_SpecialOfferItem2;
	public GameObject m_SpecialOfferItem3;

	public UISprite m_SpecialOfferItem1Icon;
	public UISprite m_SpecialOfferItem2Icon;
	public UISprite m_SpecialOfferItem3Icon;
	public UILabel m_SpecialOfferItem3IconText;
	public UILabel m_SpecialOfferItem1Text;
	public UILabel m_SpecialOfferItem2Text;
	public UILabel m_SpecialOfferItem3Text;
	public UILabel m_SpecialOfferItem1Price;
	public UILabel m_SpecialOfferItem2Price;
	public UILabel m_SpecialOfferItem3Price;
	public UISprite m_SpecialOfferItem1PriceIcon;
	public UISprite m_SpecialOfferItem2PriceIcon;
	public UISprite m_SpecialOfferItem3PriceIcon;

	public UILabel m_SpecialOfferItemPriceBefore;
	public UILabel m_SpecialOfferItemPriceAfter;
	public UISprite m_SpecialOfferItemPriceIcon;

	public Offer m_OfferItem;

	public bool IsHomeOffer;

	/// <summary>
	/// Start sets this to true, and it is cleared once an expiry alert is raised so later frames do
	/// not raise the alert again.
	/// </summary>
	public bool UpdateTimer;

	public StoreScene m_TargetStore;

	// Use this for initialization
	void Start () {
		UpdateTimer = true;
	}

	// Update is called once per frame
	void Update () {
		// The timer panel stays hidden until Compose has stored an offer, and it is also hidden
		// once expiry has stopped updates.
		if(m_OfferItem != null && UpdateTimer)
		{
		if(m_OfferItem.IsShowTimer)
		{
			m_SpecialOfferTimePanel.SetActive(true);
			var offerTimeStamp = m_OfferItem.GetOfferTimestamp();
			if (offerTimeStamp.RemainingTime.TotalSeconds <= 0) {
				m_SpecialOfferTime.text = "Time Over";
				// Without a store the text stays "Time Over" and this branch repeats every frame;
				// with a store, the alert is raised once.
				if(null != m_TargetStore)
				{
				UpdateTimer = false;
				Etcetera.ShowAlert("Special Offer","Offer - '" + m_OfferItem.Title + "' has expired!","Ok",(string status) => 
				         {
					gameObject.SetActive(false);
					m_TargetStore.ExpireOffer(m_OfferItem.Id);
				});
				}
			} else {
				if (offerTimeStamp.RemainingTime.TotalMinutes > 0) {
					// Example: 125 seconds left shows "2m 5s". Minutes and Seconds are TimeSpan
					// components, so any whole hours do not appear in the text.
					m_SpecialOfferTime.text = string.Format ("{0}m {1}s", offerTimeStamp.RemainingTime.Minutes, offerTimeStamp.RemainingTime.Seconds);
				}
				if(offerTimeStamp.RemainingTime.TotalMinutes < 0) {
					if(offerTimeStamp.RemainingTime.TotalSeconds > 0)
						m_SpecialOfferTime.text = string.Format ("{0}s", offerTimeStamp.RemainingTime.Seconds);
				}
			}
		}
		else
		{
			// Offers without a live countdown can still show a static time label taken from
			// TimeString.
			if(m_OfferItem.IsTimeLimited)
			{
				m_SpecialOfferTimePanel.SetActive(true);
				m_SpecialOfferTime.text = m_OfferItem.TimeString;
			}
			else 
			m_SpecialOfferTimePanel.SetActive(false);
		}
		}
		else
		m_SpecialOfferTimePanel.SetActive(false);
	}

	/// <summary>
	/// Shrinks a sprite uniformly so its longer side fits within bounds, and never enlarges it.
	/// Example: a 90×60 sprite with bounds 45 gets scale 45/90 = 0.5, while a 30×40 sprite already
	/// fits and keeps scale 1. The result replaces localScale rather than multiplying it.
	/// </summary>
	void ResizeIcon(UISprite sprite, float bounds) {
		float globalScale = 1f;
		if(sprite.width > bounds || sprite.height > bounds) {
			if(sprite.width > sprite.height) {
				globalScale = bounds / sprite.width;
			}
			else {
				globalScale = bounds / sprite.height;
			}
		}
		sprite.transform.localScale = Vector3.one * globalScale;
	}

	public void Compose(Offer offer)
	{
		m_OfferItem = offer;
		m_SpecialOfferDiscount.text = offer.TemplateDetail.PriceDetails.Discount;
		m_SpecialOfferItemPriceBefore.text = offer.TemplateDetail.PriceDetails.PriceInDollar + " = ";
		m_SpecialOfferItemPriceAfter.text = offer.TemplateDetail.PriceDetails.InGameValue;
		m_SpecialOfferItemPriceIcon.spriteName = offer.TemplateDetail.PriceDetails.InGameCurrency;
        // Snapping to the sprite's native size first gives ResizeIcon a real width and height to
        // measure.
        m_SpecialOfferItemPriceIcon.MakePixelPerfect();
		ResizeIcon(m_SpecialOfferItemPriceIcon,45);
		if(offer.TemplateDetail.CharacterItem.IsVisible)
		{
			m_SpecialOfferItem1.SetActive(true);
			m_SpecialOfferItem1Icon.spriteName = GetSprite(offer.TemplateDetail.CharacterItem.Icon);
            m_SpecialOfferItem1Icon.MakePixelPerfect();
            // Item icons are set to 1.4 times their pixel-perfect size, while price icons are only
            // capped at 45.
            m_SpecialOfferItem1Icon.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
            m_SpecialOfferItem1Text.text = offer.TemplateDetail.CharacterItem.Label;
			m_SpecialOfferItem1PriceIcon.spriteName = GetSprite(offer.TemplateDetail.CharacterItem.Currency);
            m_SpecialOfferItem1PriceIcon.MakePixelPerfect();
			ResizeIcon(m_SpecialOfferItem1PriceIcon,45);
			m_SpecialOfferItem1Price.text = offer.TemplateDetail.CharacterItem.Value;
		}
		else 
			m_SpecialOfferItem1.SetActive(false);
		if(offer.TemplateDetail.CardItem.IsVisible)
		{
			m_SpecialOfferItem2.SetActive(true);
			m_SpecialOfferItem2Icon.spriteName = GetSprite(offer.TemplateDetail.CardItem.Icon);
            m_SpecialOfferItem2Icon.MakePixelPerfect();
            m_SpecialOfferItem2Icon.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
            m_SpecialOfferItem2Text.text = offer.TemplateDetail.CardItem.Label;
			m_SpecialOfferItem2PriceIcon.spriteName = GetSprite(offer.TemplateDetail.CardItem.Currency);
            m_SpecialOfferItem2PriceIcon.MakePixelPerfect();
			ResizeIcon(m_SpecialOfferItem2PriceIcon,45);
			m_SpecialOfferItem2Price.text = offer.TemplateDetail.CardItem.Value;
		}
		else
			m_SpecialOfferItem2.SetActive(false);
		if(offer.TemplateDetail.TauntItem.IsVisible)
		{

			m_SpecialOfferItem3.SetActive(true);
			m_SpecialOfferItem3Icon.spriteName = GetSprite(offer.TemplateDetail.TauntItem.Icon);
			// The label is written only when IconText has content; otherwise it keeps whatever
			// text it already had.
			if(!string.IsNullOrEmpty(offer.TemplateDetail.TauntItem.IconText))
			{
				m_SpecialOfferItem3IconText.text = offer.TemplateDetail.TauntItem.IconText;
			}
			m_SpecialOfferItem3Text.text = offer.TemplateDetail.TauntItem.Label;
			m_SpecialOfferItem3PriceIcon.spriteName = GetSprite(offer.TemplateDetail.TauntItem.Currency);
			m_SpecialOfferItem3PriceIcon.MakePixelPerfect();
			ResizeIcon(m_SpecialOfferItem3PriceIcon,45);
			m_SpecialOfferItem3Price.text = offer.TemplateDetail.TauntItem.Value;
		}
		else
			m_SpecialOfferItem3.SetActive(false);
	}

	/// <summary>
	/// Every case returns its input unchanged, so "coin", "jade" and any other name, including
	/// null, pass straight through as the sprite name.
	/// </summary>
	private string GetSprite(string type)
	{
		switch(type){
		case "coin":
			return "coin";
		case "jade":
			return "jade";
		default:
			return type;
		}
	}
}
