using System;
using UnityEngine;

/// <summary>
/// One offer in the store's offer list. An offer with a timer counts down from when it was first
/// seen; at zero the store retires it.
/// </summary>
public class SpecialOfferItemPrefab : MonoBehaviour
{
	public Offer OfferItem;
	public StoreScene m_Target;
	public GameObject ComposableContent;
	public UITexture OfferThumbnail;
	public UILabel OfferTitle;
	public UILabel OfferDiscount;
	public UILabel OfferPrice;
	public UISprite OfferPriceIcon;
	public UISprite OfferIcon1;
	public UISprite OfferIcon2;
	public UISprite m_CharacterIcon;
	public UILabel m_Time;

	bool m_ShowTime;

	public void SetCharacter()
	{
		Character character = OfferItem.OfferCharacter;
		m_CharacterIcon.gameObject.SetActive(character != null);
		if (character != null)
		{
			CharacterColor colour = OfferItem.OfferCharacterColor;
			Util.SetHeadIcon(m_CharacterIcon, character.GetHeadIconForColorValue(colour != null ? colour.ColorValue : null), 1f);
		}
	}

	public void SetTime()
	{
		m_ShowTime = OfferItem.IsShowTimer;
		m_Time.gameObject.SetActive(m_ShowTime);
		if (m_ShowTime)
		{
			OfferItem.SetOfferTimestamp();
		}
	}

	void Update()
	{
		if (!m_ShowTime)
		{
			return;
		}
		TimeSpan left = OfferItem.GetOfferTimestamp().RemainingTime;
		if (left.TotalSeconds > 0)
		{
			m_Time.text = string.Format("{0}m {1}s", (int)left.TotalMinutes, left.Seconds);
			return;
		}
		m_ShowTime = false;
		m_Target.ExpireOffer(OfferItem.Id);
	}
}
