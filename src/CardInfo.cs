using System;

/// <summary>
/// A power card of the "Cards" resource (XML). Ownership and unlocking come from the player.
/// </summary>
public class CardInfo
{
    public string Id;
    public string Name;
    public string ShortName;
    public string Description;
    public string CardImage;
    public string Icon;
    public PowerUpType PowerType;

    /// <summary>
    /// The level whose unlocks hold this card, 0 when none does.
    /// </summary>
    public int UnlockLevel
    {
        get { return PlayerLevelManager.GetUnlockLevelForCard(Id); }
    }

    public bool IsUnlocked
    {
        get { return Array.IndexOf(PlayerProfile.CardsUnlocked, Id) >= 0; }
    }

    /// <summary>
    /// How many of this card the player holds; 0 offline.
    /// </summary>
    public int Count
    {
        get
        {
            PlayerCardItemCollection cards = PlayerProfile.CardsOwned;
            PlayerCardItem item = cards != null ? cards.GetCardById(Id) : null;
            return item != null ? item.Quantity : 0;
        }
    }

    public bool IsOwned
    {
        get { return Count > 0; }
    }
}
