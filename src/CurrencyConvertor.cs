/*
 * Picks store items that cover a coin shortfall. GetCoinConversionUsingJade finds a jade-priced
 * coin pack that is large enough. The other methods turn that pack's jade price into a consumable
 * in-app purchase, either for the whole price or only for the jade the player lacks. Every search
 * takes the first item in store list order whose Quantity reaches the target. An empty id or null
 * means there was no match or the amount was not positive.
 */
using System;
using System.Collections.Generic;

public class CurrencyConvertor
{
    public static bool CanPurchaseWithCoinConversionUsingJade(int requiredCoins)
    {
        string inAppId = GetCoinConversionUsingJade(requiredCoins);
        StoreItem item = Store.GetStoreItemById(inAppId);
        if (item == null)
        {
            return false;
        }

        // A coin pack's _DefaultPrice is its jade cost, so the player needs at least that many
        // jade.
        return (PlayerProfile.Jades >= item._DefaultPrice);
    }

    public static string GetCoinConversionUsingJade(int requiredCoins)
    {
        List<StoreItem> jadeInAppItems = Store.LocalItems;
        string jadeInAppItemId = string.Empty;
        if (requiredCoins > 0)
        {
            foreach (StoreItem item in jadeInAppItems)
            {
                // First match in list order, not necessarily the smallest; with packs of 100, 500
                // and 1000 in that order, 300 coins picks the 500 pack.
                if (item.Quantity >= requiredCoins)
                {
                    jadeInAppItemId = item.Id;
                    break;
                }
            }
        }

        return jadeInAppItemId;
    }

    public static StoreItem GetCoinConversionUsingInAppItem(int requiredCoins)
    {
        string id = GetCoinConversionUsingInApp(requiredCoins);

        if(!string.IsNullOrEmpty(id))
        {
            return Store.GetStoreItemById(id);
        }

        return null;
    }

    public static string GetCoinConversionUsingInApp(int requiredCoins)
    {
        string inAppId = string.Empty;
        if (requiredCoins > 0)
        {
            //Determine how much the user needs to spend on Jade coins to purchase the coins
            string jadeInAppItemId = GetCoinConversionUsingJade(requiredCoins);
            StoreItem jadeInAppItem = Store.GetStoreItemById(jadeInAppItemId);

            // Only a shortfall leads to a purchase: with a price of 60 jade and 25 owned, 35 jade
            // is sought; with 60 or more owned the result is an empty id.
            if (jadeInAppItem != null && jadeInAppItem._DefaultPrice > PlayerProfile.Jades)
            {
                //user needs to buy jades for these coins
                int requiredJadeCoins = Convert.ToInt32(jadeInAppItem._DefaultPrice) - PlayerProfile.Jades;
                //Find a Jade coin in app which is more than the required jade and is Lowest
                StoreItem jadeInAppItem2 = GetJadeConversionUsingInAppItem(requiredJadeCoins);
                if (jadeInAppItem2 != null)
                {
                    inAppId = jadeInAppItem2.Id;
                }
            }
        }

        return inAppId;
    }

    public static StoreItem GetCoinValueForInApp(int requiredCoins)
    {
        string inAppId = string.Empty;
        if (requiredCoins > 0)
        {
            //Determine how much the user needs to spend on Jade coins to purchase the coins
            string jadeInAppItemId = GetCoinConversionUsingJade(requiredCoins);
            StoreItem jadeInAppItem = Store.GetStoreItemById(jadeInAppItemId);

            if (jadeInAppItem != null)
            {
                // Unlike GetCoinConversionUsingInApp, this uses the full jade price and ignores
                // the jade the player already holds.
                double jadeInappValue = jadeInAppItem._DefaultPrice;
                //Find a inapp which matches this value
                StoreItem jadeInAppItem2 = GetJadeConversionUsingInAppItem(Convert.ToInt32(jadeInappValue));
                if (jadeInAppItem2 != null)
                {
                    inAppId = jadeInAppItem2.Id;
                }
            }
        }

        if(!string.IsNullOrEmpty(inAppId))
        {
            return Store.GetStoreItemById(inAppId);
        }
        return null;
    }
    
    public static StoreItem GetJadeConversionUsingInAppItem(int requiredJade)
    {
        string inAppId = string.Empty;
        if (requiredJade > 0)
        {
            List<StoreItem> inAppItems = Store.ConsumableInAppItems;
            foreach (StoreItem item in inAppItems)
            {
                // Same first-match rule over consumable in-app items; the item is fetched again by
                // id before it is returned.
                if (item.Quantity >= requiredJade)
                {
                    inAppId = item.Id;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(inAppId))
            {
                return Store.GetStoreItemById(inAppId);
            }
        }
        return null;
    }
}
