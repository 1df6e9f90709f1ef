/*
 * Condition whose values are ChallengeConditionValue instances, so statistics and expected values
 * may be floats or strings; Challenge builds its conditions with this type. It plugs the wrapper's
 * overloaded operators into the comparison table and computes percentages only for numeric pairs.
 * It also gives ChallengeConditionBase its own sum, difference, cast and expected-value reading,
 * and the base drives fetching, comparing and scoring.
 */
using System;
using System.Collections.Generic;

public class GenericChallengeCondition<TChallenge> : ChallengeConditionBase<TChallenge, ChallengeConditionValue>
{
    /// <summary>
    /// Each entry defers to ChallengeConditionValue's operators, so string and mixed-kind pairs
    /// follow that type's rules.
    /// </summary>
    private static Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, bool>> _CompareFunctions =
        new Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, bool>>()
        {
            { ChallengeConditionOperator.Equal, (cal, exp) => cal == exp },
            { ChallengeConditionOperator.NotEqual, (cal, exp) => cal != exp },
            { ChallengeConditionOperator.GreaterThan, (cal, exp) => cal > exp },
            { ChallengeConditionOperator.GreaterThanEqual, (cal, exp) => cal >= exp },
            { ChallengeConditionOperator.LesserThan, (cal, exp) => cal < exp },
            { ChallengeConditionOperator.LesserThanEqual, (cal, exp) => cal <= exp },
        };

    /// <summary>
    /// As in the float condition, lt and lte invert the ratio, so a value of 20 against lt 5 scores
    /// 0.25.
    /// </summary>
    private static Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, float>> _Percentage = 
        new Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, float>>()
        {
            { ChallengeConditionOperator.Equal, Divide },
            { ChallengeConditionOperator.NotEqual, Divide },
            { ChallengeConditionOperator.GreaterThan, Divide },
            { ChallengeConditionOperator.GreaterThanEqual, Divide },
            { ChallengeConditionOperator.LesserThan, (cal, exp) => Divide(exp, cal) },
            { ChallengeConditionOperator.LesserThanEqual, (cal, exp) => Divide(exp, cal) },
        };

    public GenericChallengeCondition(TChallenge parent, IDictionary<string, object> doc)
        : base(parent, doc) {}

    protected static float Divide(ChallengeConditionValue numerator, ChallengeConditionValue denominator)
    {
        float result = 0;
        // Any null, any string or a zero denominator yields 0, so conditions on strings show no
        // partial progress until they pass.
        if(null != numerator && null != denominator && !numerator.IsString && !denominator.IsString && denominator.FloatValue != 0)
        {
            result = numerator.FloatValue / denominator.FloatValue;
        }
        return result;
    }

    public override Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, bool>> CompareFunctions
    {
        get { return _CompareFunctions; }
    }

    public override Dictionary<string, Func<ChallengeConditionValue, ChallengeConditionValue, float>> CalculatePercentageFunctions
    {
        get { return _Percentage; }
    }

    public override Func<ChallengeConditionValue, ChallengeConditionValue, ChallengeConditionValue> PropertySumFunction
    {
        get { return SUM; }
    }

    public static ChallengeConditionValue SUM(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        // A null side is replaced by the empty value of the other side's kind, so null + 4 gives 4
        // and null + "a" gives "a".
        if(null == val1 && null != val2)
        {
            val1 = val2.IsString ? new ChallengeConditionValue(string.Empty) : new ChallengeConditionValue((float)0);
        }

        if(null == val2 && null != val1)
        {
            val2 = val1.IsString ? new ChallengeConditionValue(string.Empty) : new ChallengeConditionValue((float)0);
        }

        if(!val1.IsString && !val2.IsString)
        {
            return ChallengeConditionValue.Get(val1.FloatValue + val2.FloatValue);
        }
        else if(val1.IsString && val2.IsString)
        {
            return ChallengeConditionValue.Get(val1.StringValue + val2.StringValue);
        }

        // A string and a number combine to float 0.
        return new ChallengeConditionValue(0f);
    }

    public override Func<ChallengeConditionValue, ChallengeConditionValue, ChallengeConditionValue> PropertyDiffFunction
    {
        get
        {
            // Unlike the subtraction operator, a pair with any string returns the left value
            // unchanged, rather than stripping text or subtracting as floats.
            return (cv1, cv2) =>
            {
                if(!cv1.IsString && !cv2.IsString)
                {
                    return ChallengeConditionValue.Get(cv1.FloatValue - cv2.FloatValue);
                }

                return cv1;
            };
        }
    }

    public override Func<object, ChallengeConditionValue> Cast
    {
        get
        {
            // Wraps each raw statistic; the base catches a conversion failure, logs it and uses
            // null instead.
            return ChallengeConditionValue.Get;
        }
    }

    public override ChallengeConditionValue ValueExpected
    {
        get
        {
            // Reads the raw "val" object, so a JSON string stays a string and a number becomes a
            // float; a missing "val" gives 0.
            if(_Record != null && _Record.ContainsKey("val"))
            {
                return ChallengeConditionValue.Get(_Record["val"]);
            }

            return ChallengeConditionValue.Get(0f);
        }
    }

        /// <summary>
        /// Matches the (doc, parent) factory shape passed by Challenge's constructor.
        /// </summary>
        public static GenericChallengeCondition<T> GetChallengeCondition<T>(IDictionary<string, object> doc, T parent)
        {
            return new GenericChallengeCondition<T>(parent, doc);
        }

        public static IDictionary<string, object> GetEmptyChallengeDoc()
        {
            // Same template as the float condition's: one empty summed property, equality,
            // expected value 0.
            return new Dictionary<string, object>
            { 
                { "prop", new List<object>{ string.Empty } },
                { "prop_op", ChallengeConditionPropertyOperator.Sum },
                { "op", ChallengeConditionOperator.Equal },
                { "val", 0f }
            };
        }
    }
