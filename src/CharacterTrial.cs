/*
 * Decides whether a character's trial can be offered by comparing server timestamps against the
 * static SERVER_TIME_STAMP, and keeps per-character purchase-offer ids. The Update methods parse
 * server responses into three static maps and set SERVER_TIME_STAMP, so they must run before
 * IsTrialAvailable and GetPurchaseOfferId give meaningful answers. When a stored trial time leaves
 * too little remaining, IsTrialAvailable defers to the offer windows through
 * IsTrialOfferAvailable. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using Schema = NinjumpDash.APISchemas;

public class CharacterTrial
{
	/// <summary>
	/// Example with a hypothetical DefaulyCharacterTrialTime of 900: a stored 1000 against server
	/// time 400 leaves 600, below 900, so the offer window decides; a character with no entry, or
	/// one with enough time left, is available.
	/// </summary>
	public static bool IsTrialAvailable(string characterId)
	{
		// A null map is recreated empty and counts as available.
		if (CHARACTER_TRIAL_TIME == null)
		{
			CHARACTER_TRIAL_TIME = new Dictionary<string, int>();
			return true;
		}
		else
		{
			if (CHARACTER_TRIAL_TIME.ContainsKey(characterId))
			{
				int trialTS = CHARACTER_TRIAL_TIME[characterId];
				int remainedTimeInSeconds = trialTS - SERVER_TIME_STAMP;
				if (remainedTimeInSeconds < NinjumpAPI.DeviceSettings.DefaulyCharacterTrialTime)
				{
					return IsTrialOfferAvailable(characterId);
				}
			}
			return true;
		}
	}

	private static bool IsTrialOfferAvailable(string characterId)
	{
		// A recreated map here means no offer window, so the answer is false.
		if (CHARACTER_OFFER_TRIAL_TIME == null)
		{
			CHARACTER_OFFER_TRIAL_TIME = new Dictionary<string, Tuple<int, int>>();
			return false;
		}
		else
		{
			if (CHARACTER_OFFER_TRIAL_TIME.ContainsKey(characterId))
			{
				int start = CHARACTER_OFFER_TRIAL_TIME [characterId].First;
				int end = CHARACTER_OFFER_TRIAL_TIME [characterId].Second;

				// The window is inclusive at both ends: with start 100 and end 200, server times
				// 100 and 200 both qualify.
				if (SERVER_TIME_STAMP >= start && SERVER_TIME_STAMP <= end)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Returns null for a null or empty id, a null map, or a character without an offer.
	/// </summary>
	public static string GetPurchaseOfferId(string characterId)
	{
		string purchaseOfferId = null;
		if (!string.IsNullOrEmpty(characterId) && CHARACTER_PURCHASE_OFFER != null && CHARACTER_PURCHASE_OFFER.ContainsKey(characterId))
		{
			purchaseOfferId = CHARACTER_PURCHASE_OFFER[characterId];
		}
		return purchaseOfferId;
	}

	/// <summary>
	/// SERVER_TIME_STAMP is replaced even when the dictionary is null; entries are upserted, never
	/// removed, so characters missing from this response keep earlier values.
	/// </summary>
	public static bool UpdateCharacterTrialTimes(int serverTimeStamp, IDictionary<string, object> characterTrialTimes)
	{
		SERVER_TIME_STAMP = serverTimeStamp;
		if (characterTrialTimes != null)
		{
			foreach (KeyValuePair<string, object> kvp in characterTrialTimes)
			{
				if (!CHARACTER_TRIAL_TIME.ContainsKey(kvp.Key))
				{
					CHARACTER_TRIAL_TIME.Add(kvp.Key, 0);
				}

				int value = CHARACTER_TRIAL_TIME[kvp.Key];
				object valueContainer = characterTrialTimes [kvp.Key];
				if (valueContainer != null)
				{
					// An unparsable value leaves the entry at its previous value, or 0 if it was
					// just added.
					if (int.TryParse(valueContainer.ToString(), out value))
					{
						CHARACTER_TRIAL_TIME[kvp.Key] = value;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns false unless the response has both the timestamp and character fields and the
	/// timestamp parses; a character field that is not a dictionary arrives as null and only the
	/// timestamp is updated.
	/// </summary>
	public static bool UpdateCharacterTrialTimes(IDictionary<string,object> characterTrialTimeResult)
	{
		bool isSuccessful = false;
		if (characterTrialTimeResult != null && characterTrialTimeResult.ContainsKey(Schema.APIResponse.ResultFields.ServerTimeStamp) && characterTrialTimeResult.ContainsKey(Schema.APIResponse.ResultFields.Character))
		{
			UnityEngine.Debug.Log("[TRIALS] " + SimpleJson.SimpleJson.SerializeObject (characterTrialTimeResult));
			int serverTimeStamp = Util.CurrentUTCTimestamp;
			object serverTimeStampContainer = characterTrialTimeResult [Schema.APIResponse.ResultFields.ServerTimeStamp];
			if (serverTimeStampContainer != null)
			{
				if (int.TryParse (serverTimeStampContainer.ToString (), out serverTimeStamp))
				{
					IDictionary<string, object> document = characterTrialTimeResult [Schema.APIResponse.ResultFields.Character] as IDictionary<string, object>;
					isSuccessful = UpdateCharacterTrialTimes(serverTimeStamp, document);
				}
			}
		}
		return isSuccessful;
	}

	public static bool UpdateCharacterTrialOffers(IDictionary<string,object> characterOfferTrialTimes)
	{
		// GetInt yields 0 for a missing field, so a response without a timestamp resets
		// SERVER_TIME_STAMP to 0.
		SERVER_TIME_STAMP = GetInt(characterOfferTrialTimes, Schema.APIResponse.ResultFields.ServerTimeStamp);
		if (characterOfferTrialTimes != null && characterOfferTrialTimes.ContainsKey(Schema.APIResponse.ResultFields.CharacterTrialOffers))
		{
			SimpleJson.JsonArray offers = characterOfferTrialTimes [Schema.APIResponse.ResultFields.CharacterTrialOffers] as SimpleJson.JsonArray;
			if ((null != offers) && (offers.Count > 0))
			{
				foreach (object o in offers)
				{
					IDictionary<string,object> offer = (o as IDictionary<string,object>);
					if (null != offer)
					{
						string character = GetString(offer, Schema.APIResponse.ResultFields.Character);
						if (!CHARACTER_OFFER_TRIAL_TIME.ContainsKey(character))
						{
							CHARACTER_OFFER_TRIAL_TIME.Add(character, new Tuple<int,int>(0, 0));
						}

						int start = GetInt(offer, Schema.APIResponse.ResultFields.StartTime);
						int end = GetInt(offer, Schema.APIResponse.ResultFields.EndTime);
						// Existing windows are overwritten with the new bounds; a missing bound
						// becomes 0.
						CHARACTER_OFFER_TRIAL_TIME[character].First = start;
						CHARACTER_OFFER_TRIAL_TIME[character].Second = end;
					}
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Each offer id is read from the CharacterTrialOffers field; elements lacking either id are
	/// skipped, later duplicates overwrite earlier ones, and the result is always true.
	/// </summary>
	public static bool UpdateCharacterPurchaseOffers(SimpleJson.JsonArray characterPurchaseOffersResult)
	{
		if (characterPurchaseOffersResult != null && characterPurchaseOffersResult.Count > 0)
		{
			foreach (object o in characterPurchaseOffersResult)
			{
				IDictionary<string,object> characterOfferTrial = (o as IDictionary<string,object>);
				if (null != characterOfferTrial)
				{
					string characterId = GetString(characterOfferTrial, Schema.APIResponse.ResultFields.Character);
					string purchaseOfferId = GetString(characterOfferTrial, Schema.APIResponse.ResultFields.CharacterTrialOffers);

					if (!string.IsNullOrEmpty(characterId) && !string.IsNullOrEmpty(purchaseOfferId))
					{
						if (!CHARACTER_PURCHASE_OFFER.ContainsKey(characterId))
						{
							CHARACTER_PURCHASE_OFFER.Add(characterId, purchaseOfferId);
						}
						else
						{
							CHARACTER_PURCHASE_OFFER[characterId] = purchaseOfferId;
						}
					}					
				}
			}
		}

		return true;
	}

	private static string GetString(IDictionary<string, object> doc, string key)
	{
		if (doc != null && doc.ContainsKey(key))
		{
			return doc[key].ToString();
		}
		return null;
	}

	/// <summary>
	/// Returns 0 when the document or key is missing or the text does not parse.
	/// </summary>
	private static int GetInt(IDictionary<string, object> doc, string key)
	{
		int intValue = 0;
		if (doc != null && doc.ContainsKey(key))
		{
			string value = doc [key].ToString ();
			int.TryParse (value, out intValue);
		}
		return intValue;
	}

	public static Dictionary<string, int> CHARACTER_TRIAL_TIME = new Dictionary<string, int>();
	/// <summary>
	/// Maps character id to an inclusive start/end window compared against SERVER_TIME_STAMP.
	/// </summary>
	public static Dictionary<string, Tuple<int,int>> CHARACTER_OFFER_TRIAL_TIME = new Dictionary<string, Tuple<int,int>>();
	public static Dictionary<string, string> CHARACTER_PURCHASE_OFFER = new Dictionary<string, string> ();
	public static int SERVER_TIME_STAMP = 0;
}
