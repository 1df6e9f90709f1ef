/// <summary>
/// Codes for the "prop_op" field, naming how several properties combine.
/// </summary>
public class ChallengeConditionPropertyOperator
{
    public const string Sum = "sum";
    public const string Difference = "diff";

    public static readonly string[] OPERATORS = { Sum, Difference };
}
