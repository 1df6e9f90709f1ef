using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static settings: most properties read and write named keys in LocalStorage, so their values
/// persist between sessions, while the rest derive from device, network or player state.
/// </summary>
public class Settings
{
	public static int MAX_FRIENDS_LIMIT
	{
		get { return 200; }
	}

	public static bool IsMatchmakingEnabled
	{
		get
		{
			// Starts from the device setting; network quality can only switch matchmaking off,
			// never on.
			bool DefaultStatus = NinjumpAPI.DeviceSettings.MatchMakingEnabled;

			// Example: connected with a ping of 1200 ms returns false even when the device setting
			// is true; while not connected the device setting is returned unchanged.
			if (PhotonNetwork.connected == true && PhotonNetwork.GetPing() >= 1000)
				DefaultStatus = false;

			return DefaultStatus;
		}
	}
		
	public static bool IsBackgroundMusicOn
	{
		get
		{
			return LocalStorage.Instance.GetBoolOrDefault("IS_BG_MUSIC_ON");
		}
		set
		{
            LocalStorage.Instance.SetBool("IS_BG_MUSIC_ON",value);
		}
	}

	public static bool IsSoundFxOn
	{
		get
		{
			return LocalStorage.Instance.GetBoolOrDefault("IS_SOUND_FX_ON");
		}
		set
		{
			LocalStorage.Instance.SetBool("IS_SOUND_FX_ON",value);
		}
	}

	public static bool IsDetailedStatsEnabled
	{
		get
		{
			return LocalStorage.Instance.GetBoolOrDefault("detailed_stats");
		}
		set
		{
			LocalStorage.Instance.SetBool("detailed_stats",value);
		}
	}

	public static bool IsAdDisabled
	{
		get
		{
			// With a player loaded, the unlocked feature list decides the answer, and it is cached
			// so the getter still gives the same result before a player is available again.
			if (NinjumpAPI.Player != null)
			{
				bool disabled = NinjumpAPI.Player.GameFeaturesUnlocked.Contains("GFA-001");
				// Reading this property therefore also writes storage whenever a player is
				// present.
				LocalStorage.Instance.SetBool("ads_disabled", disabled);
				
				return disabled;
			}
			
			return LocalStorage.Instance.GetBoolOrDefault("ads_disabled");
		}
		set
		{
			LocalStorage.Instance.SetBool("ads_disabled",value);
		}
	}
	
	public static string AdProvider
	{
		get
		{
            return LocalStorage.Instance.GetStringOrDefault("ad_provider");
		}
		set
		{
			LocalStorage.Instance.SetString("ad_provider",value);
		}
	}
	
	public static int AdFrequency
	{
		get
		{
			return LocalStorage.Instance.GetIntOrDefault("ad_frequency");
		}
		set
		{
			LocalStorage.Instance.SetInt("ad_frequency",value);
		}
	}
	
	public static int AdId
	{
		get
		{
			// A missing key yields 0.
			return LocalStorage.Instance.HasKey("last_ad_id") ? LocalStorage.Instance.GetIntOrDefault("last_ad_id") : 0;
		}
		set
		{
			LocalStorage.Instance.SetInt("last_ad_id",value);
		}
	}

	public static bool IsRated
	{
		get
		{
			return LocalStorage.Instance.GetBoolOrDefault("is_rated");
		}
		set
		{
			LocalStorage.Instance.SetBool("is_rated",value);
		}
	}
	
	public static int RateUsFrequency
	{
		get
		{
			return LocalStorage.Instance.GetIntOrDefault("rate_us_frequency");
		}
		set
		{
			LocalStorage.Instance.SetInt("rate_us_frequency",value);
		}
	}

	public static int ServerTimestamp
	{
		// -1 marks that no server time has been stored yet.
		get
		{			return LocalStorage.Instance.HasKey("server_utc_time") ? LocalStorage.Instance.GetInt("server_utc_time") : -1;
		}
	}

	public static DateTime ServerDateTime
	{
		get
		{
			// The -1 case maps to DateTime.MinValue, so callers can compare against that instead
			// of checking the raw timestamp.
			return ServerTimestamp != -1 ? Util.FromUnixTimestamp(ServerTimestamp) : DateTime.MinValue;
		}
	}

	public static bool m_DisableGoogleAnalytics = false;
	private static string _InAppIdentifier = string.Empty;
	public static string InAppIdentifier
	{
		get { return "evvotia"; }
	}

	public static bool IsLowEndDevice
	{
        get
        {
            // Unity reports systemMemorySize in megabytes, so 512 MB or less counts as low end.
            if (SystemInfo.systemMemorySize <= 512)
                return true;
            return false;
        }
	}

	public static string DeviceFullName = string.Empty;
	
	public static string PrivacyPolicyURL
	{
		get
		{
			return "http://www.evvotia.com/privacy.html";
		}
	}
	
	public static void ShowFirstTimeInAppPurchasesPopup()
	{
		string message = "Ninja Fun Race is a free game, but some optional items can be purchased and will charge your account.";
		
		Etcetera.ShowAlert(Messeges.In_App_Purchases,message,Messeges.OK);
	}
	
	public static bool IsCurrentDeviceSupported()
	{
		bool status = true;
		
		return status;
	}

	public static float iOSVersion
	{
		get
		{
			float currentVersion = -1;
			
			string version = SystemInfo.operatingSystem.Replace("iPhone OS ",string.Empty);
			
			// Only the first character is parsed: "iPhone OS 9.3" becomes "9.3", then "9", giving
			// 9. If that character is not a digit, TryParse sets the result to 0, so -1 is not
			// returned.
			float.TryParse(version.Substring(0,1),out currentVersion);
			
			return currentVersion;
		}
	}
}
