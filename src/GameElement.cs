using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A priced item of the game's catalogue: "id", "tp" its GameElementType, "v" its value (a
/// pack's count), "p" the parent element's id (a colour's character) and "cur" its prices.
/// </summary>
public class GameElement : BaseModel
{
    public GameElement(IDictionary<string, object> doc) : base(doc)
    {
    }

    public string Type
    {
        get { return GetString("tp"); }
    }

    public int Value
    {
        get { return GetInt("v"); }
    }

    public GameElement Parent
    {
        get { return GameElementManager.GetGameElementById(GetString("p")); }
    }

    private GameElementCurrencyCollection _Currency;
    public GameElementCurrencyCollection Currency
    {
        get
        {
            if (_Currency == null)
            {
                _Currency = new GameElementCurrencyCollection(Get<JsonArray>("cur"), doc => new GameElementCurrency(doc));
            }
            return _Currency;
        }
    }

    /// <summary>
    /// An element that is in no catalogue, such as a server offer, priced in one currency.
    /// </summary>
    public static GameElement GetElementBy(string id, string type, int value, string currency, float cost)
    {
        JsonArray prices = new JsonArray { new Dictionary<string, object> { { "c", currency }, { "v", cost } } };
        return new GameElement(new Dictionary<string, object> { { "id", id }, { "tp", type }, { "v", value }, { "cur", prices } });
    }
}
