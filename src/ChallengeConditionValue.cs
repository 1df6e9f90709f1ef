/*
 * Wraps a condition value that is either a float or a string, so statistics and expected values of
 * either kind can be combined and compared through overloaded operators. The constructor turns
 * null into float 0 and any non-string into a float, so an instance holds exactly one of the two
 * kinds, flagged by IsString. Arithmetic and comparisons treat values as strings only when both
 * sides are strings. Otherwise they fall back to FloatValue, where a string counts as 0. The
 * IConvertible members let Convert calls read the value as a number, returning 0 for strings.
 */
using System;

public class ChallengeConditionValue : IComparable<ChallengeConditionValue>, IConvertible
{
    private object _Value;

    public ChallengeConditionValue(object obj)
    {
        IsString = obj is string;

        if(obj == null)
        {
            IsString = false;
            _Value = (float)0;
        }
        else if(!IsString)
        {
            // Numeric types and booleans convert, a bool becoming 1 or 0; objects that cannot be
            // converted throw, and the exception passes to the caller.
            _Value = Convert.ToSingle(obj);
        }
        else
        {
            _Value = (string)obj;
        }
    }

    public bool IsString { get; private set; }
    public float FloatValue 
    {
        // Reads 0 when the value is a string.
        get { return _Value != null && _Value is float ? (float)_Value : 0; }
    }
    public string StringValue
    {
        get { return (string)_Value; }
    }

    public static ChallengeConditionValue Get(object obj)
    {
        return new ChallengeConditionValue(obj);
    }

    #region Comparison Methods
    /********************************************************
     * Comparison Methods
     *******************************************************/
    public int CompareTo(ChallengeConditionValue other)
    {
        // Returns -1 for a null other and for a string paired with a number in either order, so
        // such pairs never sort as equal.
        if(null != other)
        {
            if(this.IsString && other.IsString)
            {
                return this.StringValue.CompareTo(other.StringValue);
            }
            else if(!this.IsString && !other.IsString)
            {
                return this.FloatValue.CompareTo(other.FloatValue);
            }
        }
         
        return -1;
    }
    #endregion 

    #region Operator Implementations
    /********************************************************
     * Operator Implementation Methods
     *******************************************************/
    public static implicit operator ChallengeConditionValue(float floatValue)
    {
        return ChallengeConditionValue.Get(floatValue);
    }

    public static implicit operator ChallengeConditionValue(string strValue)
    {
        return ChallengeConditionValue.Get(strValue);
    }

    public static implicit operator ChallengeConditionValue(double dValue)
    {
        return ChallengeConditionValue.Get(Convert.ToSingle(dValue));
    }

    public static implicit operator ChallengeConditionValue(int iValue)
    {
        return ChallengeConditionValue.Get(Convert.ToSingle(iValue));
    }

    /// <summary>
    /// Mixed kinds return val1 unchanged, so 3 + "a" is 3; a null operand also returns val1.
    /// </summary>
    public static ChallengeConditionValue operator +(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        if(null != val1 && null != val2)
        {
            if(val1.IsString && val2.IsString)
            {
                return ChallengeConditionValue.Get(val1.StringValue + val2.StringValue);
            }
            else if(!val1.IsString && !val2.IsString)
            {
                return ChallengeConditionValue.Get(val1.FloatValue + val2.FloatValue);
            }
        }

        return val1;
    }

    public static ChallengeConditionValue operator -(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        if(null != val1 && null != val2)
        {
            if(val1.IsString && val2.IsString)
            {
                // String difference removes every occurrence of the right string, so "abcab" -
                // "ab" gives "c".
                return ChallengeConditionValue.Get(val1.StringValue.Replace(val2.StringValue, string.Empty));
            }
            else
            {
                // Mixed kinds subtract as floats with the string counted as 0, so 5 - "x" gives 5
                // and "x" - 5 gives -5.
                return ChallengeConditionValue.Get(val1.FloatValue - val2.FloatValue);
            }
        }

        return val1;
    }

    public static bool operator ==(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        // If both are null, or both are same instance, return true.
        if (System.Object.ReferenceEquals(val1, val2))
        {
            return true;
        }
        
        // If one is null, but not both, return false.
        if (((object)val1 == null) || ((object)val2 == null))
        {
            return false;
        }

        // Return true if the fields match:
        if(val1.IsString && val2.IsString)
        {
            return val1.StringValue == val2.StringValue;
        }

        // Mixed kinds reach this float comparison with the string read as 0, so "a" == 0 is true.
        return val1.FloatValue == val2.FloatValue;
    }

    public static bool operator !=(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        return !(val1 == val2);
    }

    public static bool operator >(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        // Two strings are never greater or smaller than each other; mixed kinds compare
        // FloatValue.
        if(val1.IsString && val2.IsString)
        {
            return false;
        }

        return val1.FloatValue > val2.FloatValue;
    }

    public static bool operator <(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        if(val1.IsString && val2.IsString)
        {
            return false;
        }

        return val1.FloatValue < val2.FloatValue;
    }

    public static bool operator >=(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        // For two strings, >= and <= reduce to equality, so "b" >= "a" is false.
        if(val1.IsString && val2.IsString)
        {
            return val1.StringValue == val2.StringValue;
        }

        return val1.FloatValue >= val2.FloatValue;
    }

    public static bool operator <=(ChallengeConditionValue val1, ChallengeConditionValue val2)
    {
        if(val1.IsString && val2.IsString)
        {
            return val1.StringValue == val2.StringValue;
        }

        return val1.FloatValue <= val2.FloatValue;
    }
    #endregion

    #region IConvertable Implementation
    /********************************************************
     * IConverble Implementation
     *******************************************************/
    public TypeCode GetTypeCode()
    {
        return TypeCode.Object;
    }

    public bool ToBoolean(IFormatProvider provider)
    {
        // A string must be a boolean word such as "true", or bool.Parse throws FormatException; a
        // float counts as true only above 0, so -1 is false.
        return IsString ? bool.Parse(StringValue) : FloatValue > 0;
    }

    public byte ToByte(IFormatProvider provider)
    {
        return 0;
    }

    public char ToChar(IFormatProvider provider)
    {
        return '\0';
    }

    public DateTime ToDateTime(IFormatProvider provider)
    {
        return DateTime.MinValue;
    }

    public decimal ToDecimal(IFormatProvider provider)
    {
        return IsString ? 0 : Convert.ToDecimal(FloatValue);
    }

    public double ToDouble(IFormatProvider provider)
    {
        return IsString ? 0 : Convert.ToDouble(FloatValue);
    }

    public short ToInt16(IFormatProvider provider)
    {
        return IsString ? (short)0 : Convert.ToInt16(FloatValue);
    }

    /// <summary>
    /// Convert.ToInt32 on a float rounds to the nearest integer with ties going to even, so 2.5
    /// gives 2; values out of range throw OverflowException.
    /// </summary>
    public int ToInt32(IFormatProvider provider)
    {
        return IsString ? 0 : Convert.ToInt32(FloatValue);
    }

    public long ToInt64(IFormatProvider provider)
    {
        return IsString ? 0 : Convert.ToInt64(FloatValue);
    }

    public sbyte ToSByte(IFormatProvider provider)
    {
        return 0;
    }

    public float ToSingle(IFormatProvider provider)
    {
        return IsString ? 0 : FloatValue;
    }

    public string ToString(IFormatProvider provider)
    {
        return IsString ? StringValue : string.Empty;
    }

    public object ToType(Type conversionType, IFormatProvider provider)
    {
        // Returns the wrapped float or string as is, whatever type was asked for.
        return _Value; 
    }

    public ushort ToUInt16(IFormatProvider provider)
    {
        // Negative or too-large floats throw OverflowException in the unsigned conversions.
        return IsString ? (ushort)0 : Convert.ToUInt16(FloatValue);
    }

    public uint ToUInt32(IFormatProvider provider)
    {
        return IsString ? (uint)0 : Convert.ToUInt32(FloatValue);
    }

    public ulong ToUInt64(IFormatProvider provider)
    {
        return IsString ? (ulong)0 : Convert.ToUInt64(FloatValue);
    }
    #endregion

    /// <summary>
    /// Gives the raw string or the float's default text; ToString(provider), by contrast, returns
    /// an empty string for numbers.
    /// </summary>
    public override string ToString()
    {
        return IsString ? StringValue : FloatValue.ToString();
    }
}
