using System.Collections.Generic;

/// <summary>
/// What the podium offers after a race, from the server: "lt" the player's league type, "rk" the
/// player's rank in it with this race's medals, "mn" the medals still needed to pass the player
/// above (0 when first).
/// </summary>
public class RaceCallToAction : BaseModel
{
	public RaceCallToAction(IDictionary<string, object> doc) : base(doc)
	{
	}

	public string LeagueType { get { return GetString("lt"); } }

	public int Rank { get { return GetInt("rk"); } }

	public int MedalsToNextRank { get { return GetInt("mn"); } }
}
