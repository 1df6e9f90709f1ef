using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The game's helpers: logging, JSON and XML resources, time stamps, list helpers and the device.
/// </summary>
public static class Util
{
	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private static int _RequestNumber = 0;

	#region Logging
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
	#endregion

	#region Resources
	/// <summary>
	/// The JSON document of a text resource, or null when it is missing or not an object.
	/// </summary>
	public static IDictionary<string, object> DeSerializeJsonDocFromResource(string resourceName)
	{
		TextAsset asset = Resources.Load(resourceName, typeof(TextAsset)) as TextAsset;
		return asset == null ? null : SimpleJson.SimpleJson.DeserializeObject(asset.text) as IDictionary<string, object>;
	}

	/// <summary>
	/// The copy saved in the data folder under the same name when there is one, else the resource.
	/// </summary>
	public static IDictionary<string, object> DeSerializeJsonDocFromCacheOrResource(string name)
	{
		string path = Path.Combine(Application.persistentDataPath, name);
		if (File.Exists(path))
		{
			try
			{
				IDictionary<string, object> doc = SimpleJson.SimpleJson.DeserializeObject(File.ReadAllText(path)) as IDictionary<string, object>;
				if (doc != null)
				{
					return doc;
				}
			}
			catch (Exception e)
			{
				LogError("[Util] Cannot read " + path + ": " + e.Message);
			}
		}
		return DeSerializeJsonDocFromResource(name);
	}

	public static bool SerializeJsonDocToFile(string path, IDictionary<string, object> doc)
	{
		try
		{
			File.WriteAllText(path, SimpleJson.SimpleJson.SerializeObject(doc));
			return true;
		}
		catch (Exception e)
		{
			LogError("[Util] Cannot write " + path + ": " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Reads an XML text resource with XmlSerializer; default(T) when the resource is missing.
	/// </summary>
	public static T DeSerializeFromResource<T>(string resourceName)
	{
		TextAsset asset = Resources.Load(resourceName, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			LogError("[Util] Resource not found: " + resourceName);
			return default(T);
		}
		using (StringReader reader = new StringReader(asset.text))
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
		}
	}
	#endregion

	#region Time
	public static int CurrentUTCTimestamp
	{
		get { return (int)ToUnixTimestamp(DateTime.UtcNow); }
	}

	public static long ToUnixTimestamp(this DateTime time)
	{
		return (long)(time.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
	}

	public static DateTime FromUnixTimestamp(long timestamp)
	{
		return UNIX_EPOCH.AddSeconds(timestamp);
	}

	/// <summary>
	/// The device's offset from UTC in hours, e.g. 5.5.
	/// </summary>
	public static object GetTimeZone()
	{
		return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
	}
	#endregion

	#region Lists
	public static bool Any<T>(IEnumerable<T> items, Func<T, bool> predicate)
	{
		return FilterList(items, predicate).Count > 0;
	}

	public static T FirstOrDefault<T>(IEnumerable<T> items, Func<T, bool> predicate)
	{
		if (items != null)
		{
			foreach (T item in items)
			{
				if (predicate(item))
				{
					return item;
				}
			}
		}
		return default(T);
	}

	/// <summary>
	/// The items that match, in order; empty for a null list.
	/// </summary>
	public static List<T> FilterList<T>(this IEnumerable<T> items, Func<T, bool> predicate)
	{
		List<T> result = new List<T>();
		if (items != null)
		{
			foreach (T item in items)
			{
				if (predicate(item))
				{
					result.Add(item);
				}
			}
		}
		return result;
	}

	public static List<TResult> Select<T, TResult>(IEnumerable<T> items, Func<T, TResult> selector)
	{
		List<TResult> result = new List<TResult>();
		if (items != null)
		{
			foreach (T item in items)
			{
				result.Add(selector(item));
			}
		}
		return result;
	}

	public static bool Contains<T>(T[] items, T value)
	{
		return items != null && Array.IndexOf(items, value) >= 0;
	}

	/// <summary>
	/// A shuffled copy; the list itself keeps its order.
	/// </summary>
	public static List<T> Shuffle<T>(IList<T> items)
	{
		List<T> result = items == null ? new List<T>() : new List<T>(items);
		for (int i = result.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = result[i];
			result[i] = result[j];
			result[j] = swap;
		}
		return result;
	}

	/// <summary>
	/// The middle value; for an even count the mean of the two middle ones.
	/// </summary>
	public static int Median(int[] values)
	{
		int[] sorted = (int[])values.Clone();
		Array.Sort(sorted);
		int middle = sorted.Length / 2;
		return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
	}

	public static void AddElementToArray<T>(ref T[] array, T element)
	{
		if (array == null)
		{
			array = new T[0];
		}
		Array.Resize(ref array, array.Length + 1);
		array[array.Length - 1] = element;
	}

	public static Comparison<T> GetComparisonAscending<T, TKey>(Func<T, TKey> key) where TKey : IComparable<TKey>
	{
		return (a, b) => key(a).CompareTo(key(b));
	}
	#endregion

	#region Device and network
	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	public static string DeviceModel
	{
		get { return SystemInfo.deviceModel; }
	}

	/// <summary>
	/// Set by the API when a session request answers or fails.
	/// </summary>
	public static bool IsInternetReachable { get; set; }

	/// <summary>
	/// A number that grows with each call, to tell the latest request apart.
	/// </summary>
	public static int GetRequestNumber()
	{
		return ++_RequestNumber;
	}

	/// <summary>
	/// ROT47 as the API expects it: each character from '!' to '~' moves 47 places round that range.
	/// </summary>
	public static string ROT47Str(string value)
	{
		char[] chars = value.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			if (chars[i] >= '!' && chars[i] <= '~')
			{
				chars[i] = (char)('!' + (chars[i] - '!' + 47) % 94);
			}
		}
		return new string(chars);
	}
	#endregion

	#region UI
	/// <summary>
	/// The colour of a hex code "RRGGBB"; white when it does not parse.
	/// </summary>
	public static Color GetColorByCode(string code)
	{
		uint value;
		if (code == null || code.Length != 6 || !uint.TryParse(code, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return Color.white;
		}
		return new Color((value >> 16) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}

	/// <summary>
	/// Shows the head icon sprite at its own size times the scale.
	/// </summary>
	public static void SetHeadIcon(UISprite sprite, string spriteName, float scale)
	{
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		sprite.width = (int)(sprite.width * scale);
		sprite.height = (int)(sprite.height * scale);
	}
	#endregion
}
