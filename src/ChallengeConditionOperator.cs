/// <summary>
/// String codes for the comparison operators stored in a condition's "op" field; they key the
/// comparison and percentage tables, and OPERATORS lists all six.
/// </summary>
public class ChallengeConditionOperator
{
    public const string Equal = "eq";
    public const string NotEqual = "ne";
    public const string GreaterThan = "gt";
    public const string GreaterThanEqual = "gte";
    public const string LesserThan = "lt";
    public const string LesserThanEqual = "lte";

    public static readonly string[] OPERATORS = new string[] 
        {
            Equal, NotEqual, GreaterThan, GreaterThanEqual,
            LesserThan, LesserThanEqual
        };
}
