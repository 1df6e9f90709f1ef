using System.Xml.Serialization;

/// <summary>
/// A line a player can say, in a pack of the "Taunts" resource; "&lt;ninja&gt;" in it stands for the
/// other player's name. Its price is the game element of the same Id.
/// </summary>
public class TauntInfo
{
    public string Id;
    public string Taunt;

    [XmlIgnore]
    public TauntPackInfo PackInfo;

    private GameElementCurrency Price
    {
        get { return GameElementManager.GetGameElementById(Id).Currency[0]; }
    }

    public string CurrencyType
    {
        get { return Price.Type; }
    }

    public int CurrencyValue
    {
        get { return System.Convert.ToInt32(Price.Value); }
    }

    public bool IsPurchased
    {
        get { return PlayerProfile.IsPurchased(Id); }
    }

    public string GetCustomTaunt(string playerName)
    {
        return Taunt.Replace("<ninja>", playerName);
    }
}
