using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's key-value storage over PlayerPrefs (bools are kept as 0/1 ints). SaveWithHash
/// records a hash of the values written since start; ValidateStorage then tells whether they
/// were changed behind the game's back, until the next write.
/// </summary>
public class LocalStorage
{
	private const string HASH_KEY = "storage_hash";

	private static LocalStorage _Instance;

	private readonly Dictionary<string, char> m_Types = new Dictionary<string, char>();
	private bool m_IsHashed;

	public static LocalStorage Instance
	{
		get { return _Instance ?? (_Instance = new LocalStorage()); }
	}

	public bool HasKey(string key) { return PlayerPrefs.HasKey(key); }

	public int GetInt(string key) { return PlayerPrefs.GetInt(key); }
	public float GetFloat(string key) { return PlayerPrefs.GetFloat(key); }
	public string GetString(string key) { return PlayerPrefs.GetString(key); }
	public bool GetBool(string key) { return PlayerPrefs.GetInt(key) != 0; }

	public int GetIntOrDefault(string key) { return HasKey(key) ? GetInt(key) : 0; }
	public float GetFloatOrDefault(string key) { return HasKey(key) ? GetFloat(key) : 0f; }
	public string GetStringOrDefault(string key) { return HasKey(key) ? GetString(key) : null; }
	public bool GetBoolOrDefault(string key) { return HasKey(key) && GetBool(key); }

	public void SetInt(string key, int value) { Written(key, 'i'); PlayerPrefs.SetInt(key, value); }
	public void SetFloat(string key, float value) { Written(key, 'f'); PlayerPrefs.SetFloat(key, value); }
	public void SetString(string key, string value) { Written(key, 's'); PlayerPrefs.SetString(key, value); }
	public void SetBool(string key, bool value) { SetInt(key, value ? 1 : 0); }

	public void Increment(string key) { SetInt(key, GetIntOrDefault(key) + 1); }

	public void Save() { PlayerPrefs.Save(); }

	public void DeleteAll()
	{
		m_Types.Clear();
		m_IsHashed = false;
		PlayerPrefs.DeleteAll();
	}

	public void SaveWithHash()
	{
		PlayerPrefs.SetString(HASH_KEY, Hash());
		m_IsHashed = true;
		Save();
	}

	/// <summary>
	/// False when a value written by the game no longer matches the hash of the last SaveWithHash.
	/// </summary>
	public bool ValidateStorage()
	{
		return !m_IsHashed || PlayerPrefs.GetString(HASH_KEY) == Hash();
	}

	private void Written(string key, char type)
	{
		m_Types[key] = type;
		m_IsHashed = false;
	}

	private string Hash()
	{
		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, char> item in m_Types.OrderBy(t => t.Key, System.StringComparer.Ordinal))
		{
			string value = item.Value == 'i' ? GetInt(item.Key).ToString() : item.Value == 'f' ? GetFloat(item.Key).ToString("R", CultureInfo.InvariantCulture) : GetString(item.Key);
			text.Append(item.Key).Append('=').Append(item.Value).Append(value).Append('\n');
		}
		return System.Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(text.ToString())));
	}
}

public static class LocalStorageKeys
{
	public const string DATA_VERSION = "data_version";
	public const string DATA_VERSION_GAME_ELEMENT = "data_version_game_element";
	public const string DATA_VERSION_PLAYER_LEVEL = "data_version_player_level";
	public const string GOOGLE_PLAY_ID = "google_play_id";
	public const string IS_KEY_CHAIN_ACCESSIBLE = "is_key_chain_accessible";
	/// <summary>
	/// A level's stat key, formatted with the level number; the field name follows.
	/// </summary>
	public const string LEVEL_FORMAT = "level_{0}_";
}
