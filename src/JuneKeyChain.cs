/*
 * Stores and reads strings by key through LocalStorage; the accessibility flag is written there,
 * but its getter returns false whatever was stored.
 */
using UnityEngine;
using System.Text;

public class JuneKeyChain
{
    #region iOS Key Chain

    public static bool IsKeyChainAccessible
    {
        get
        {
            return false;
        }
        set
        {
            LocalStorage.Instance.SetBool(LocalStorageKeys.IS_KEY_CHAIN_ACCESSIBLE, value);
        }
    }

    public static void SetStringInKeyChain(string key, string value)
    {
        LocalStorage.Instance.SetString(key, value);
        // Each write is followed by Save, so callers need no separate save step.
        LocalStorage.Instance.Save();
    }

    public static string GetStringFromKeyChain(string key)
    {
        return LocalStorage.Instance.GetString(key);
    }

    #endregion
}
