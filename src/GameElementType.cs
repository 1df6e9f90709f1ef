/*
 * String constants naming the kinds of game element and the currency type names.
 */
using SimpleJson;

public class GameElementType
{
    public const string Jade = "jade";
    public const string Coin = "coin";
    public const string Character = "character";
    public const string Color = "color";
    public const string Taunt = "taunt";
    public const string Card = "card";
    public const string CardPacks = "cardpacks";
    public const string GameFeature = "gamefeature";
    public const string CoinMultiplier = "coinmultiplier";
    public const string Offer = "offer";
}

public class GameElementCurrencyType
{
    public const string USD = "usd";
    /// <summary>
    /// Character.CurrencyType parses case-insensitively, so "jade" and "coin" map to its Jade and
    /// Coin members.
    /// </summary>
    public const string Jade = "jade";
    public const string Coin = "coin";
    public const string CUSTOM = "custom";
}
