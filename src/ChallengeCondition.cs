/*
 * Float-valued condition that supplies the comparison, percentage, sum and difference functions
 * ChallengeConditionBase uses. The base uses them to fold statistics into one number, test it
 * against the expected value and score partial progress. The lookup tables are static, shared by
 * every instance and keyed by the operator codes in ChallengeConditionOperator.
 */
using System;
using System.Collections.Generic;

public class ChallengeCondition<T> : ChallengeConditionBase<T, float>
{
    protected static readonly Dictionary<string, Func<float, float, bool>> _CompareFunctionsFloat = 
        new Dictionary<string, Func<float, float, bool>>()
        {
            { ChallengeConditionOperator.Equal, (cal, exp) => cal == exp },
            { ChallengeConditionOperator.NotEqual, (cal, exp) => cal != exp },
            { ChallengeConditionOperator.GreaterThan, (cal, exp) => cal > exp },
            { ChallengeConditionOperator.GreaterThanEqual, (cal, exp) => cal >= exp },
            { ChallengeConditionOperator.LesserThan, (cal, exp) => cal < exp },
            { ChallengeConditionOperator.LesserThanEqual, (cal, exp) => cal <= exp },
        };

    /// <summary>
    /// For eq, ne, gt and gte, progress is calculated/expected, so reaching 4 of a gte 10 target
    /// gives 0.4. For lt and lte the ratio flips to expected/calculated, so a value of 20 against
    /// lte 5 gives 0.25.
    /// </summary>
    protected static readonly Dictionary<string, Func<float, float, float>> _CalculatePercentageFunctions =
        new Dictionary<string, Func<float, float, float>>()
        {
            { ChallengeConditionOperator.Equal, Divide },
            { ChallengeConditionOperator.NotEqual, Divide },
            { ChallengeConditionOperator.GreaterThan, Divide },
            { ChallengeConditionOperator.GreaterThanEqual, Divide },
            { ChallengeConditionOperator.LesserThan, (cal, exp) => Divide(exp, cal) },
            { ChallengeConditionOperator.LesserThanEqual, (cal, exp) => Divide(exp, cal) },
        };

    /// <summary>
    /// Used to fold several properties: sum adds them in order, and diff subtracts each later
    /// property from the running value.
    /// </summary>
    protected static readonly Func<float, float, float> _SumFunction = (f1, f2) => f1 + f2;
    protected static readonly Func<float, float, float> _DiffFunction = (f1, f2) => f1 - f2;

    public ChallengeCondition(T parent, IDictionary<string, object> doc)
        : base(parent, doc) {}

    /// <summary>
    /// A zero denominator yields 0 progress instead of infinity or NaN.
    /// </summary>
    protected static float Divide(float numerator, float denominator)
    {
        float result = 0;
        if(denominator != 0)
        {
            result = numerator / denominator;
        }
        return result;
    }

    public override Dictionary<string, Func<float, float, bool>> CompareFunctions
    {
        get
        {
            return _CompareFunctionsFloat;
        }
    }

    public override Func<float, float, float> PropertySumFunction
    {
        get
        {
            return _SumFunction;
        }
    }

    public override Func<float, float, float> PropertyDiffFunction
    {
        get
        {
            return _DiffFunction;
        }
    }

    public override Dictionary<string, Func<float, float, float>> CalculatePercentageFunctions
    {
        get
        {
            return _CalculatePercentageFunctions;
        }
    }

    /// <summary>
    /// Matches the (doc, parent) factory shape that ChallengeBase expects for building its
    /// conditions.
    /// </summary>
    public static ChallengeCondition<TParent> GetChallengeCondition<TParent>(IDictionary<string, object> doc, TParent parent)
    {
        return new ChallengeCondition<TParent>(parent, doc);
    }

    /// <summary>
    /// Template for a new condition: one empty property name, summed and compared for equality
    /// against 0.
    /// </summary>
    public static IDictionary<string, object> GetEmptyChallengeDoc()
    {
        return new Dictionary<string, object>
        { 
            { "prop", new List<object>{ string.Empty } },
            { "prop_op", ChallengeConditionPropertyOperator.Sum },
            { "op", ChallengeConditionOperator.Equal },
            { "val", (float)0 }
        };
    }
}
