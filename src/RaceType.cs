/// <summary>
/// Defines short race-type codes and maps each to a readable label for analytics events. Matching
/// is exact string equality, so any other code, including null or a different case, maps to "-";
/// for example "fr" gives "FreeRace".
/// </summary>
public class RaceType
{
    public const string NotRacing = "n";
    public const string Tutorial = "t";
    public const string PracticeRace = "p";
    public const string QuickRace = "q";
    public const string FriendsRace = "f";
    public const string FreeRace = "fr";

    public static string RaceTypeFullStringWithType(string t)
    {
        if (t == RaceType.NotRacing)
        {
            return "NotRacing";
        }
        else if (t == RaceType.Tutorial)
        {
            return "Tutorial";
        }
        else if (t == RaceType.PracticeRace)
        {
            return "Practice";
        }
        else if (t == RaceType.QuickRace)
        {
            return "QuickRace";
        }
        else if (t == RaceType.FriendsRace)
        {
            return "WithFriends";
        }
        else if (t == RaceType.FreeRace)
        {
            return "FreeRace";
        }

        return "-";
    }
}
