/*
 * A MonoBehaviour singleton that survives scene loads and hands out character skeleton data, card
 * textures and level backgrounds. Some lookups load from Resources by a name built from the atlas
 * name, and others search the lists filled in the inspector. Card and background lookups first
 * resolve an id through CardManager or LevelManager and then match on the returned name. Instance
 * is set only in Awake, so callers depend on that having run.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AssetManager : MonoBehaviour
{
    public static AssetManager Instance;

    public List<SkeletonDataAsset> m_CharacterSkeletons;
    public List<SkeletonDataAsset> m_FrontCharacterSkeletons;
    public List<BackgroundImage> m_BackgroundImages;
    public List<Texture> m_Cards;

    /// <summary>
    /// Each Awake overwrites Instance with the newest copy, and DontDestroyOnLoad keeps the object
    /// across scene loads.
    /// </summary>
    void Awake()
    {
        AssetManager.Instance = this;
        Object.DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Atlas Hero loads CharacterSkeletonData/HeroSkeletonData from Resources; Resources.Load
    /// returns null when no asset exists at that path.
    /// </summary>
    public SkeletonDataAsset GetSkeletonDataForCharacter(string characterAtlasName)
    {
        string skeletonDataAssetName = string.Format("{0}SkeletonData", characterAtlasName);
        SkeletonDataAsset aSkeleton = Resources.Load<SkeletonDataAsset>(string.Format("CharacterSkeletonData/{0}", skeletonDataAssetName));
        
        return aSkeleton;
    }

    /// <summary>
    /// Case-insensitive linear search of m_FrontCharacterSkeletons for the name
    /// &lt;atlas&gt;FrontSkeletonData; returns null if nothing matches.
    /// </summary>
    public SkeletonDataAsset GetSkeletonDataForFrontCharacter(string characterAtlasName)
    {
        SkeletonDataAsset aSkeleton = null;
        string skeletonDataAssetName = string.Format("{0}FrontSkeletonData", characterAtlasName);

        for (int i = 0; i < m_FrontCharacterSkeletons.Count; i++)
        {
            aSkeleton = m_FrontCharacterSkeletons[i];
            if (aSkeleton.name.ToLower() == skeletonDataAssetName.ToLower())
                return aSkeleton;
        }

        return null;
    }

    /// <summary>
    /// Builds the same asset name as the list search but loads it from the Resources path shown,
    /// printing the path first.
    /// </summary>
    public SkeletonDataAsset GetSkeletonDataForFrontCharacterFromResources(string characterAtlasName)
    {
        string skeletonDataAssetName = string.Format("{0}FrontSkeletonData", characterAtlasName);
        string strRes = string.Format("CharacterFrontSkeletonDada/{0}", skeletonDataAssetName);
        print("Getting Resource: " + strRes);

        SkeletonDataAsset aSkeleton = Resources.Load<SkeletonDataAsset>(strRes);
        return aSkeleton;
    }

    public Texture GetCardByName(string name)
    {
        return m_Cards.FirstOrDefault(x => x.name == name);
    }

    /// <summary>
    /// Takes the card's CardImage name and returns the first texture in m_Cards with exactly that
    /// name, or null.
    /// </summary>
    public Texture GetCardById(string cardId)
    {
        CardInfo aCardInfo = CardManager.GetCardById(cardId);
        Texture cardAssest = GetCardByName(aCardInfo.CardImage);
        return cardAssest;
    }

    /// <summary>
    /// Compares the text of each entry's MapName enum with the level's MapName string. When nothing
    /// matches, it falls back to the Default entry, which is also null if the list has none.
    /// </summary>
    public BackgroundImage GetBackgroundForLevel(int levelID)
    {
        LevelInfo aLevelInfo = LevelManager.GetLevelInfoByLevelNumber(levelID);
        BackgroundImage result = m_BackgroundImages.FirstOrDefault(i => i.MapName.ToString() == aLevelInfo.MapName);

        if (result == null)
        {
            result = m_BackgroundImages.FirstOrDefault(i => i.MapName == BackgroundNames.Default);
        }

        return result;
    }

    public BackgroundImage GetDefaultBackground()
    {
        BackgroundImage result = m_BackgroundImages.FirstOrDefault(i => i.MapName == BackgroundNames.Default);
        return result;
    }
}

/// <summary>
/// Inspector-serialized pairing of a texture with the BackgroundNames value used to look it up.
/// </summary>
[System.Serializable]
public class BackgroundImage
{
    public string name;
    public Texture BackgroundTexture;
    public BackgroundNames MapName;
}
