using System;

/// <summary>
/// When an offer was first shown on this device and how long it runs from then.
/// </summary>
public class OfferSeenTimestamp
{
    private TimeSpan _Duration;

    public OfferSeenTimestamp(DateTime shownTimestamp, TimeSpan duration)
    {
        ShownTimestamp = shownTimestamp;
        _Duration = duration;
    }

    public DateTime ShownTimestamp { get; private set; }

    /// <summary>
    /// Negative once the offer has run out.
    /// </summary>
    public TimeSpan RemainingTime
    {
        get { return ShownTimestamp + _Duration - DateTime.Now; }
    }
}
