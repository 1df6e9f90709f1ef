using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One kind of card the player holds and how many.
/// </summary>
public class PlayerCardItem
{
    public string Id;
    public int Quantity;

    public CardInfo CardInfo
    {
        get { return CardManager.GetCardById(Id); }
    }
}

/// <summary>
/// The cards the player holds, from the player record's list of { "id", "qt" }.
/// </summary>
public class PlayerCardItemCollection : IEnumerable<PlayerCardItem>
{
    private List<PlayerCardItem> _Items = new List<PlayerCardItem>();

    public PlayerCardItemCollection(IEnumerable<object> cards)
    {
        if (cards != null)
        {
            foreach (IDictionary<string, object> card in cards)
            {
                AddCard(card["id"].ToString(), System.Convert.ToInt32(card["qt"]));
            }
        }
    }

    public int Count
    {
        get { return _Items.Count; }
    }

    public int TotalCardCount
    {
        get
        {
            int total = 0;
            _Items.ForEach(c => total += c.Quantity);
            return total;
        }
    }

    public PlayerCardItem GetCardById(string id)
    {
        return _Items.Find(c => c.Id == id);
    }

    public void AddCard(string id, int quantity)
    {
        PlayerCardItem item = GetCardById(id);
        if (item == null)
        {
            _Items.Add(item = new PlayerCardItem { Id = id });
        }
        item.Quantity += quantity;
    }

    /// <summary>
    /// One card of each id is used up; a kind used up entirely is dropped.
    /// </summary>
    public void ConsumeCards(string[] ids)
    {
        foreach (string id in ids)
        {
            PlayerCardItem item = GetCardById(id);
            if (item != null && --item.Quantity <= 0)
            {
                _Items.Remove(item);
            }
        }
    }

    /// <summary>
    /// The card's name and the count held, null when none of that card is held.
    /// </summary>
    public Tuple<string, int> GetCardNameAndQuantityByName(string name)
    {
        PlayerCardItem item = _Items.Find(c => c.CardInfo != null && c.CardInfo.Name == name);
        return item != null ? new Tuple<string, int>(name, item.Quantity) : null;
    }

    public IEnumerator<PlayerCardItem> GetEnumerator()
    {
        return _Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
