using System.Collections.Generic;

/// <summary>
/// The power cards of the "Cards" resource (XML), one for each power type a race can equip.
/// </summary>
public class CardManager
{
    private static List<CardInfo> _Cards;
    private static Dictionary<string, CardInfo> _CardIdList;

    public static List<CardInfo> AllCards
    {
        get
        {
            if (_Cards == null)
            {
                _Cards = Util.DeSerializeFromResource<List<CardInfo>>("Cards");
            }
            return _Cards;
        }
    }

    /// <summary>
    /// The cards keyed by Id.
    /// </summary>
    public static Dictionary<string, CardInfo> CardIdList
    {
        get
        {
            if (_CardIdList == null)
            {
                _CardIdList = new Dictionary<string, CardInfo>();
                AllCards.ForEach(c => _CardIdList[c.Id] = c);
            }
            return _CardIdList;
        }
    }

    public static CardInfo GetCardById(string id)
    {
        return AllCards.Find(c => c.Id == id);
    }

    public static CardInfo GetCardByImageName(string imageName)
    {
        return AllCards.Find(c => c.CardImage == imageName);
    }

    public static CardInfo GetCardByPowerIcon(string icon)
    {
        return AllCards.Find(c => c.Icon == icon);
    }

    public static CardInfo GetCardByPowerType(PowerUpType powerType)
    {
        return AllCards.Find(c => c.PowerType == powerType);
    }

    /// <summary>
    /// One entry per id, repeats included; unknown ids are left out.
    /// </summary>
    public static List<CardInfo> GetCardsFromIds(IEnumerable<string> ids)
    {
        List<CardInfo> cards = new List<CardInfo>();
        foreach (string id in ids)
        {
            CardInfo card = GetCardById(id);
            if (card != null)
            {
                cards.Add(card);
            }
        }
        return cards;
    }
}
