/*
 * Wraps the JSON currency entries of a game element: each entry reads its currency type from key
 * "c" and its amount from key "v", and the collection finds an entry by type.
 */
using SimpleJson;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameElementCurrencyCollection : BaseCollection<GameElementCurrency>
{
    public GameElementCurrencyCollection(JsonArray array, Func<IDictionary<string, object>, GameElementCurrency> ctor)
        : base(array, ctor) { }

    public GameElementCurrency GetCurrencyByCurrencyType(string currencyType)
    {
        foreach (GameElementCurrency gameElementCurrency in _Items)
        {
            // Exact, case-sensitive match; the first entry wins, and the result is null when none
            // matches.
            if (gameElementCurrency.Type == currencyType)
            {
                return gameElementCurrency;
            }
        }

        return null;
    }
}

public class GameElementCurrency : BaseModel
{
    public GameElementCurrency(IDictionary<string, object> doc)
        : base(doc)
    {
    }
    public string Type { get { return GetString("c"); } }
    public float Value { get { return GetFloat("v"); } }
}
