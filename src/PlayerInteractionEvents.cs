/// <summary>
/// Counters of what the player did, kept in local storage for the analytics events.
/// </summary>
public class PlayerInteractionEvents
{
    /// <summary>
    /// Reads one counter by key; a key never written yields the storage's default instead of
    /// failing, so each counter starts from that value.
    /// </summary>
    private static int Get(string key)
    {
        return LocalStorage.Instance.GetIntOrDefault(key);
    }

    /// <summary>
    /// Read-modify-write of one key: the stored value grows by amount, so a negative amount lowers
    /// it, and the int sum wraps past int.MaxValue in the default unchecked context.
    /// </summary>
    private static void Add(string key, int amount)
    {
        LocalStorage.Instance.SetInt(key, Get(key) + amount);
    }

    public static int CoinsSpent { get { return Get("pie_coins_spent"); } }
    public static int JadeSpent { get { return Get("pie_jade_spent"); } }
    public static int TotalDollarPurchasesCount { get { return Get("pie_dollar_purchases"); } }
    public static float TotalDollarsSpent { get { return LocalStorage.Instance.GetFloatOrDefault("pie_dollars_spent"); } }
    public static int TutorialPausedCount { get { return Get("pie_tutorial_paused"); } }
    public static int TutorialResumedCount { get { return Get("pie_tutorial_resumed"); } }
    public static int TutorialQuitCount { get { return Get("pie_tutorial_quit"); } }

    /// <summary>
    /// Coins and jade grow by the given amount while the count methods below add exactly one;
    /// spending 30 coins twice leaves 60.
    /// </summary>
    public static void IncrementCoinsSpent(int coins) { Add("pie_coins_spent", coins); }
    public static void IncrementJadeSpent(int jade) { Add("pie_jade_spent", jade); }
    public static void IncrementTotalDollarPurchasesCount() { Add("pie_dollar_purchases", 1); }
    public static void IncrementTutorialInitCount() { Add("pie_tutorial_init", 1); }
    public static void IncrementTutorialPausedCount() { Add("pie_tutorial_paused", 1); }
    public static void IncrementTutorialResumedCount() { Add("pie_tutorial_resumed", 1); }
    public static void IncrementTutorialQuitCount() { Add("pie_tutorial_quit", 1); }
    public static void IncrementTutorialQuickrace1FinishedCount() { Add("pie_tutorial_quickrace1_finished", 1); }

    /// <summary>
    /// Dollars are kept as a float under their own key, so Add is bypassed; 0.99 then 4.99 leaves
    /// about 5.98.
    /// </summary>
    public static void IncrementTotalDollarsSpent(float dollars)
    {
        LocalStorage.Instance.SetFloat("pie_dollars_spent", TotalDollarsSpent + dollars);
    }
}
