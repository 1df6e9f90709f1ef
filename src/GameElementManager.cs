using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// The game element catalogue, read from the server's copy in the data folder when one was
/// persisted, else from the "InGameElements" resource; its root field holds the array.
/// </summary>
public class GameElementManager
{
    public const string FILE_NAME = "InGameElements";

    private static Dictionary<string, GameElement> _Elements;

    public static void Load()
    {
        IDictionary<string, object> doc = Util.DeSerializeJsonDocFromCacheOrResource(FILE_NAME);
        if (doc != null && doc.ContainsKey(FILE_NAME))
        {
            _Elements = new Dictionary<string, GameElement>();
            foreach (object item in (JsonArray)doc[FILE_NAME])
            {
                GameElement element = new GameElement((IDictionary<string, object>)item);
                _Elements[element.Id] = element;
            }
        }
    }

    /// <summary>
    /// Null for an unknown or null id.
    /// </summary>
    public static GameElement GetGameElementById(string id)
    {
        if (_Elements == null)
        {
            Load();
        }
        GameElement element = null;
        if (id != null && _Elements != null)
        {
            _Elements.TryGetValue(id, out element);
        }
        return element;
    }

    public static int GetCountOfType(List<string> ids, string type)
    {
        return ids == null ? 0 : ids.FindAll(id => { GameElement g = GetGameElementById(id); return g != null && g.Type == type; }).Count;
    }

    /// <summary>
    /// Records an element the player now owns: a card among the unlocked cards, a game feature
    /// among the features, a currency or pack nowhere, anything else in the unlocked content.
    /// </summary>
    public static void AddToUnlockedContent(string id)
    {
        Player player = NinjumpAPI.Player;
        if (player == null || string.IsNullOrEmpty(id))
        {
            return;
        }
        GameElement element = GetGameElementById(id);
        List<string> list = player.UnlockedContent;
        switch (element != null ? element.Type : null)
        {
            case GameElementType.Coin:
            case GameElementType.Jade:
            case GameElementType.CardPacks:
            case GameElementType.CoinMultiplier:
            case GameElementType.Offer:
                return;
            case GameElementType.Card:
                list = player.CardsUnlocked;
                break;
            case GameElementType.GameFeature:
                list = player.GameFeaturesUnlocked;
                break;
        }
        if (!list.Contains(id))
        {
            list.Add(id);
        }
    }

    /// <summary>
    /// A gift of quantity: coins or jade add to the balance, cards to the cards owned, anything
    /// else is unlocked.
    /// </summary>
    public static void AcceptGift(string id, int quantity)
    {
        Player player = NinjumpAPI.Player;
        GameElement element = GetGameElementById(id);
        if (player == null || element == null)
        {
            return;
        }
        switch (element.Type)
        {
            case GameElementType.Coin:
                player.PlayerStat.Coins += quantity;
                break;
            case GameElementType.Jade:
                player.PlayerStat.Jade += quantity;
                break;
            case GameElementType.Card:
                player.Cards.AddCard(id, quantity);
                break;
            default:
                AddToUnlockedContent(id);
                break;
        }
    }
}
