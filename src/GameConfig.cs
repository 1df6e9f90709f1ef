/// <summary>
/// Build settings of the game.
/// </summary>
public static class GameConfig
{
	public const string FlurryId = "YOUR_FLURRY_API_KEY";
	public static readonly bool IsFacebookEnabled = true;
	public static readonly bool IsGooglePlayEnabled = true;
}
