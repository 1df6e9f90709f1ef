/*
 * Holds achievement identifiers as compile-time string constants, so callers pass a named constant
 * wherever a hub's achievement method takes an identifier string.
 */
namespace GameHub
{
    public class Achievements
    {
        //Android
        public const string Rookie_Unlock                       = "<ROOKIE_ACHIEVEMENT_ID>";
        /// <summary>
        /// Its suffix marks it for incremental progress, which GooglePlayGame.UpdateAchievement
        /// sends as a whole-number step.
        /// </summary>
        public const string Win30Races_Incremental              = "<WIN30RACES_ACHIEVEMENT_ID>";
        public const string SilverLeague_Unlock                 = "<SILVER_LEAGUE_ACHIEVEMENT_ID>";
        public const string GoldLeague_Unlock                   = "<GOLD_LEAGUE_ACHIEVEMENT_ID>";
        public const string PlatinumLeague_Unlock               = "<PLATINUM_LEAGUE_ACHIEVEMENT_ID>";
        public const string SocialNinja_Reveal                  = "<SOCIAL_NINJA_ACHIEVEMENT_ID>";
    }
}
