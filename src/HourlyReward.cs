using System.Collections.Generic;

/// <summary>
/// The hourly reward the server offers: the currency, its amount and the server's time stamp.
/// </summary>
public class HourlyReward : BaseModel
{
	public HourlyReward(IDictionary<string, object> doc) : base(doc)
	{
	}
}
