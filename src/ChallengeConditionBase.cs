using System;
using System.Collections.Generic;

/// <summary>
/// One condition: reads one or more statistics, combines them, compares the result with "val" and
/// stores progress in "cp".
/// </summary>
public abstract class ChallengeConditionBase<TParent, TValue> : BaseModel
{
    /// <summary>
    /// -1 means no value has been captured yet; completion values stay within 0..1 after clamping.
    /// </summary>
    private float _LastCompletionPercentage = -1;

    public abstract Dictionary<string, Func<TValue, TValue, bool>> CompareFunctions { get; }
    public abstract Dictionary<string, Func<TValue, TValue, float>> CalculatePercentageFunctions { get; }
    public abstract Func<TValue, TValue, TValue> PropertySumFunction { get; }
    public abstract Func<TValue, TValue, TValue> PropertyDiffFunction { get; }

    public ChallengeConditionBase(TParent parent, IDictionary<string, object> doc)
        :base(doc)
    {
        Parent = parent;
    }

    public TParent Parent 
    {
        get;
        protected set;
    }

    public TValue LastCalculatedValue 
    { 
        get;
        protected set;
    }

    /// <summary>
    /// Properties to be extracted from the statistics for the condition
    /// </summary>
    public string[] Properties
    {
        get
        {
            return GetStringList("prop").ToArray();
        }
    }

    /// <summary>
    /// Operator used for the property - sum
    /// </summary>
    public string PropertyOperator
    {
        get{ return GetString("prop_op"); }
    }

    public string Operator
    {
        get{ return GetString("op"); }
    }

    public string ValueExpectedAsStr
    {
        get{ return GetAsString("val"); }
    }

    public virtual TValue ValueExpected
    {
        get{ return (TValue)Convert.ChangeType(ValueExpectedAsStr, typeof(TValue)); }
    }

    public bool IsValid
    {
        get;
        protected set;
    }

    public float LastCompletionPercentage
    {
        get
        { 
            // On first read, falls back to the current stored percentage so a fresh condition
            // reports its loaded progress.
            if(_LastCompletionPercentage == -1) 
            {
                _LastCompletionPercentage = CompletionPercentage;
            } 
            return _LastCompletionPercentage; 
        }
    }

    public float CompletionPercentage
    {
        get{ return GetFloat("cp"); }
        set
        { 
            // Keeps the previous stored value before overwriting, so LastCompletionPercentage
            // shows progress before the latest update.
            _LastCompletionPercentage = GetFloat("cp"); 
            Set("cp", value); 
        }
    }

    /// <summary>
    /// Cast function to transform a SimpleJSON types into a concrete type
    /// </summary>
    public virtual Func<object, TValue> Cast
    {
        get
        {
            // Plain unboxing cast; it throws when the boxed type differs, for example a double
            // boxed where TValue is float.
            return (obj) => (TValue)obj;
        }
    }


    public bool UpdateCondition(GameStats raceStats)
    {
        return UpdateCondition((key) => raceStats.GetFieldValue(key));
    }

    /// <summary>
    /// Evaluates if a precondition is valid based on given statistics
    /// </summary>
    /// <returns><c>true</c>, if condition was updated, <c>false</c> otherwise.</returns>
    /// <param name="stats">Function that gives access to game or other asset attributes</param>
    public bool UpdateCondition(Func<string, object> stats)
    {
        return UpdateCondition((key) => 
            {
                object rawValue = null;
                try
                {
                    // A failed cast is logged and the value falls back to default(TValue) so the
                    // whole update does not abort.
                    rawValue = stats(key);
                    return Cast(rawValue);
                }
                catch(Exception e)
                {
                    // Logs the type of the fetched value, or "null" when the statistic is absent.
                    Util.Log("[ChallengeBase] ERROR, UPDATE-CONDITION, KEY:" + key + ", " + (rawValue == null ? "null" : rawValue.GetType().ToString()) + ", " + e);
                }

                return default(TValue);
            });
    }

    public bool UpdateCondition(Func<string, TValue> stats)
    {
        // The order matters: the value is fetched first, then compared, then the percentage is set
        // from the comparison.
        LastCalculatedValue = FetchPropertyValue(stats, Properties, PropertyOperator);
        IsValid = CompareValues(LastCalculatedValue, ValueExpected, Operator);
        // A met condition is pinned to 1; otherwise the ratio comes from the operator's function
        // and is capped at 1.
        CompletionPercentage = IsValid ? 1 : CalculateCompletionPercentage(LastCalculatedValue, ValueExpected, Operator);

        Util.Log("[Challenge] (" + string.Join(",", Properties) + 
                 ") Op:" + Operator + 
                 " Calc:" + LastCalculatedValue + 
                 " Exp:" + ValueExpectedAsStr + 
                 " %:" + CompletionPercentage);
        return IsValid;
    }

    public virtual TValue FetchPropertyValue(Func<string, TValue> getStats, string[] properties, string propOperator)
    {
        TValue calcValue = default(TValue);
        // With several properties they are folded in order starting from the first property; for
        // "diff" with [a, b] the result is a - b.
        if(properties != null && properties.Length > 1)
        {
            calcValue = getStats(properties[0]);
            for(int i = 1; i < properties.Length; i++)
            {
                calcValue = FetchPropertyValue(calcValue, properties[i], propOperator, getStats);
            }
        }
        else if(properties != null && properties.Length > 0)
        {
            // A single property is read directly and the property operator is ignored.
            calcValue = getStats(properties[0]);
        }

        return calcValue;
    }

    /// <summary>
    /// Combines the value of a property with the current calculated value
    /// </summary>
    /// <returns>The property value.</returns>
    /// <param name="currentValue">Current calculated value from previous operations.</param>
    /// <param name="property">Property name to look up</param>
    /// <param name="propOperator">Property operator used</param>
    /// <param name="getStats">Function that gives access to the statistics</param>
    protected virtual TValue FetchPropertyValue(TValue currentValue,
                                                string property,
                                                string propOperator,
                                                Func<string, TValue> getStats)
    {
        TValue propertyValue = getStats(property);

        TValue result = default(TValue);
        // An operator other than "sum" or "diff" yields default(TValue); a null operator throws
        // here.
        switch(propOperator.ToLower())
        {
            case ChallengeConditionPropertyOperator.Sum:
                result = PropertySumFunction(currentValue, propertyValue);
                break;

            case ChallengeConditionPropertyOperator.Difference:
                result = PropertyDiffFunction(currentValue, propertyValue);
                break;
        }

        return result;
    }

    public virtual bool CompareValues(TValue calculated, TValue expected, string compareOperator)
    {
        bool isValid = false;
        // An unknown or missing operator counts as not met and is logged.
        if(CompareFunctions != null && CompareFunctions.ContainsKey(compareOperator))
        {
            isValid = CompareFunctions[compareOperator](calculated, expected);
        }
        else
        {
            Util.Log("[CompareValues] NOT SUPPORTED - " + this.ToString());
        }

        return isValid;
    }

    public virtual float CalculateCompletionPercentage(TValue calculated, TValue expected, string compareOperator)
    {
        float percentage = 0;
        if(CalculatePercentageFunctions != null && CalculatePercentageFunctions.ContainsKey(compareOperator))
        {
            percentage = CalculatePercentageFunctions[compareOperator](calculated, expected);
        }
        else
        {
            Util.Log("[CalculateCompletionPercentage] NOT SUPPORTED - " + this.ToString());
        }

        // Only the top is clamped; a negative ratio passes through unchanged.
        return Math.Min(percentage, 1);
    }

    public override string ToString()
    {
        return string.Format("[ChallengeCondition: Properties={0}, PropertyOperator={1}, Operator={2}, ValueExpected={3}]", 
                             string.Join(",", Properties), PropertyOperator, Operator, ValueExpected);
    }
}
