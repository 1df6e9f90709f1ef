using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A record over a JSON document. Getters convert the values SimpleJson gives (long, double,
/// string, bool); a missing key or an unconvertible value reads as null, 0 or false.
/// </summary>
public class BaseModel
{
	protected internal IDictionary<string, object> _Record;

	public BaseModel(IDictionary<string, object> doc)
	{
		_Record = doc ?? new Dictionary<string, object>();
	}

	public virtual string Id
	{
		get { return GetString("id"); }
	}

	public object this[string key]
	{
		get { return Get<object>(key); }
	}

	public T Get<T>(string key)
	{
		object value;
		return _Record.TryGetValue(key, out value) && value is T ? (T)value : default(T);
	}

	public void Set(string key, object value)
	{
		_Record[key] = value;
	}

	/// <summary>
	/// The value when it is a string, else null.
	/// </summary>
	public string GetString(string key)
	{
		return Get<string>(key);
	}

	/// <summary>
	/// Any value as text (numbers in invariant culture), or null when missing.
	/// </summary>
	public string GetAsString(string key)
	{
		object value = Get<object>(key);
		return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public int GetInt(string key)
	{
		return (int)GetDouble(key);
	}

	public long GetLong(string key)
	{
		return (long)GetDouble(key);
	}

	public float GetFloat(string key)
	{
		return (float)GetDouble(key);
	}

	private double GetDouble(string key)
	{
		object value = Get<object>(key);
		double result;
		if (value is string)
		{
			double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			return result;
		}
		try { return value == null ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture); }
		catch (Exception) { return 0; }
	}

	/// <summary>
	/// True for true, a non-zero number, or the text "true"/"1".
	/// </summary>
	public bool GetBool(string key)
	{
		object value = Get<object>(key);
		if (value is bool)
		{
			return (bool)value;
		}
		if (value is string)
		{
			return string.Compare((string)value, "true", true) == 0 || (string)value == "1";
		}
		return GetDouble(key) != 0;
	}

	/// <summary>
	/// The items of a list value as text, or null when the key holds no list.
	/// </summary>
	public List<string> GetStringList(string key)
	{
		IEnumerable<object> items = Get<IEnumerable<object>>(key);
		if (items == null)
		{
			return null;
		}
		List<string> list = new List<string>();
		foreach (object item in items)
		{
			list.Add(item == null ? null : Convert.ToString(item, CultureInfo.InvariantCulture));
		}
		return list;
	}
}
