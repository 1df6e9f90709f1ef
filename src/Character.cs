/*
 * Describes a playable character loaded by XmlSerializer, along with its colour variants and
 * tuning attributes. Price and currency come first from the game element with the same Id, and
 * otherwise from the XML fields. The purchase checks compare them against the player's coin or
 * jade balance. Ownership is read from the online player's unlocked content when that exists, and
 * from local storage otherwise. Colours are looked up by value or id, and SetCharacterColor tints
 * only the Spine skeleton slots named in the colourable list.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Spine;

public class Character
{
    public enum CharacterCurrencyType
    {
        Coin,
        Jade
    }

    public int Sequence;
    public string Id;
    public string Name;
    public string ShortName;
    public string CharacterAtlas;
    public int DefaultLevel;        //Default Tournament Level
    public const string DefaultRedColor = "D60A0A";

    /// <summary>
    /// Raw XML currency name, used only when no game element supplies one; read through
    /// CurrencyTypeStr.
    /// </summary>
    [XmlElement("CurrencyType")]
    public string _CurrencyType;

    [XmlElement("CurrencyValue")]
    public int _CurrencyValue;

    [XmlElement("ColorableAttachments")]
    public string ColorableAttachmentsCSV;

    [XmlArray("AdditionalColors")] 
    public List<CharacterColor> Colors;

    public string StoreBGColor;
    public string Trail;

    public int HeightOffset;

    [XmlElement("CharacterAttribute")]
    public CharacterAttribute CharacterAttributes;

    public string ColourAttachmentsCSV;
    public bool IsNew;
    public float NewTagPos;
    public string NewTagScrollCords;
    public string Quote;
    public String Message;

    /// <summary>
    /// Reads the first currency entry of the matching game element on every access, so a changed
    /// game element price is used without reloading the XML; otherwise falls back to the XML field.
    /// </summary>
    public string CurrencyTypeStr
    {
        get
        {
            GameElement g = GameElementManager.GetGameElementById(Id);
            if (g != null && g.Currency != null && g.Currency.Count > 0 && g.Currency[0] != null)
            {
                return g.Currency[0].Type;
            }
            else
            {
                return _CurrencyType;
            }
        }
    }

    public int CurrencyValue
    {
        get
        {
            GameElement g = GameElementManager.GetGameElementById(Id);
            if (g != null && g.Currency != null && g.Currency.Count > 0 && g.Currency[0] != null)
            {
                // Convert.ToInt32 rounds a float to the nearest integer with halves going to the
                // even one, so 99.5 becomes 100 and 2.5 becomes 2.
                return Convert.ToInt32(g.Currency[0].Value);
            }
            else
            {
                return _CurrencyValue;
            }
        }
    }

    [XmlIgnore]
    public CharacterCurrencyType CurrencyType
    {
        get { 
            // Case-insensitive parse, so "coin" or "JADE" both work; Enum.Parse throws when the
            // string is null or names neither member.
            return (CharacterCurrencyType)Enum.Parse(typeof(CharacterCurrencyType), CurrencyTypeStr, true);
        }
    }

    private List<string> _ColorableAttachments;

    [XmlIgnore]
    public List<string> ColorableAttachments
    {
        get {
            // Split once and cached; while the CSV is empty the property stays null and
            // SetCharacterColor does nothing. Entries are not trimmed and are compared with
            // lower-cased names, so they must be lowercase with no spaces around the commas.
            if (_ColorableAttachments == null && !string.IsNullOrEmpty(ColorableAttachmentsCSV))
            {
                _ColorableAttachments = new List<string>(ColorableAttachmentsCSV.Split(','));
            }
            return _ColorableAttachments;
        }
    }

    public CharacterColor DefaultCharacterColor
    {
        get {
            return Util.FirstOrDefault(Colors,c=>c.IsDefault);
        }
    }

    public string RandomCharacterColorValue
    {
        get
        {
            if (Colors == null || Colors.Count==0)
            {
                return string.Empty;
            }

            // The integer overload of Random.Range excludes its upper bound, so with four colours
            // the index is 0 to 3.
            int randomColorIndex = UnityEngine.Random.Range(0, Colors.Count);
            return Colors[randomColorIndex].ColorValue;
        }
    }

    public string DefaultCharacterColorValue
    {
        get
        {
            if(DefaultCharacterColor != null)
            {
                return DefaultCharacterColor.ColorValue;
            }
            return string.Empty;
        }
    }

    private List<string> _AvailableColors;

    [XmlIgnore]
    public List<string> AvailableColors
    {
        get
        {
            // Built once on first read; later changes to Colors are not reflected in the cached
            // list.
            if (_AvailableColors == null)
            {
                _AvailableColors = Util.Select(Colors, c => c.ColorValue);
            }
            return _AvailableColors;
        }
    }

    [XmlIgnore]
    public bool HasColors
    {
        get
        {
            return (Colors != null && 0 < Colors.Count);
        }
    }

    [XmlIgnore]
    public bool IsPurchased
    {
        get
        {
            // The online player's unlocked list wins whenever it exists, even if local storage
            // disagrees; the local flag "purchased_<Id>" is consulted only without it.
            if(NinjumpAPI.Player != null && NinjumpAPI.Player.UnlockedContent != null)
                return NinjumpAPI.Player.UnlockedContent.Contains(Id);
            else
            {
                return LocalStorage.Instance.GetBoolOrDefault(String.Format("purchased_{0}", Id));
            }
        }
    }

    public string LastSelectedCharacterColorId
    {
        get {
            return LocalStorage.Instance.GetStringOrDefault(String.Format("last_colour_{0}", Id));
        }
    }

    public string LastSelectedColorValue
    {
        get
        {
            // The stored colour id is matched against Colors by Id; an unknown or missing id falls
            // back to the default colour, and to an empty string when no colour is marked default.
            CharacterColor selectedColor = Util.FirstOrDefault(Colors, c => c.Id == LastSelectedCharacterColorId);
            if (selectedColor != null)
            {
                return selectedColor.ColorValue;
            }
            else
            {
                return DefaultCharacterColorValue;
            }
        }
    }

    [XmlIgnore]
    public bool IsUpgradeable
    {
        get { return IsPurchased; }
    }

    [XmlIgnore]
    public bool CanPurchase
    {
        get
        {
            bool canPurchase = false;
            // CurrencyType holds one value, so at most one of the two checks can pass; for Coin
            // with a price of 500 and 499 coins the result is false. Each check re-reads
            // CurrencyType and CurrencyValue from the game element.
            if (CharacterCurrencyType.Coin == CurrencyType && PlayerProfile.Coins >= CurrencyValue)
            {
                canPurchase = true;
            }

            if (CharacterCurrencyType.Jade == CurrencyType && PlayerProfile.Jades >= CurrencyValue)
            {
                canPurchase = true;
            }
            return canPurchase;
        }
    }

    public bool IsTrialAvailable
    {
        get { return CharacterTrial.IsTrialAvailable(Id); }
    }

    public CharacterColor GetCharacterColorByValue(string colorValue)
    {
        return Util.FirstOrDefault(Colors, c => c.ColorValue == colorValue);
    }

    public string GetHeadIconForColorValue(string colorValue)
    {
        // A null or empty value, like an unmatched one below, falls back to the first colour's
        // head icon, or to CharacterAtlas when the character has no colours.
        if (string.IsNullOrEmpty(colorValue))
        {
            return ((Colors != null && Colors.Count > 0) ?
                   Colors[0].HeadIcon : CharacterAtlas);
        }
        CharacterColor characterColor = Util.FirstOrDefault(Colors, c => c.ColorValue == colorValue);
        if (characterColor == null)
        {
            return ((Colors != null && Colors.Count > 0) ?
                   Colors[0].HeadIcon : CharacterAtlas);
        }
        return characterColor.HeadIcon;
    }

    public void SetCharacterColor(Skeleton skeleton, Color color)
    {
        if (ColorableAttachments == null)
        {
            return;
        }
        foreach (var itemSlot in skeleton.slots)
        {
            if (IsSkeletonSlotColorable(itemSlot))
            {
                // Only matching slots get their full RGBA replaced, alpha included; other slots
                // keep their current colour.
                itemSlot.R = color.r;
                itemSlot.B = color.b;
                itemSlot.G = color.g;
                itemSlot.A = color.a;
            }
        }
    }

    /// <summary>
    /// Relies on ColorableAttachments being non-null, which SetCharacterColor checks first. A slot
    /// qualifies when the list holds "all", the slot's lower-cased string form, or the lower-cased
    /// string form of its current attachment.
    /// </summary>
    private bool IsSkeletonSlotColorable(Slot slot)
    {
        bool isColorable = false;

        if (ColorableAttachments.Contains("all") ||
            ColorableAttachments.Contains(slot.ToString().ToLower()))
        {
            isColorable = true;
        }

        if (slot.Attachment != null &&
            ColorableAttachments.Contains(slot.Attachment.ToString().ToLower()))
        {
            isColorable = true;
        }

        return isColorable;
    }

    public CharacterColor GetCharacterColourById(string colourId)
    {
        return Util.FirstOrDefault(Colors, c => c.Id == colourId);
    }
}

/// <summary>
/// One colour variant of a character, with its own price and ownership; its purchase check depends
/// on the owning Character held in Parent.
/// </summary>
public class CharacterColor
{
    public enum CharacterColorCurrencyType
    {
        Coin,
        Jade
    }

    public static Dictionary<string, string> CharacterColorConstants = new Dictionary<string, string>
                                                                            {   
                                                                                {"D60A0A","Def"},
                                                                                {"EBE917","Y"},
                                                                                {"4BBC13","G"},
                                                                                {"2F82F4","B"}
                                                                            };

    public string Id;
    public string ColorValue;
    [XmlElement("CurrencyType")]
    public string CurrencyTypeStr;
    [XmlElement("HeadIcon")]
    public string HeadIcon;
    public int CurrencyValue;
    public bool IsDefault;
    public Character Parent;

    [XmlIgnore]
    public CharacterColorCurrencyType CurrencyType
    {
        get
        {
            return (CharacterColorCurrencyType)Enum.Parse(typeof(CharacterColorCurrencyType), CurrencyTypeStr, true);
        }
    }

    [XmlIgnore]
    public bool IsPurchased
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.UnlockedContent != null)
                return NinjumpAPI.Player.UnlockedContent.Contains(Id);
            else
            {
                // The "purchased_color_" prefix keeps a colour id and a character id with the same
                // text from sharing a local flag.
                return LocalStorage.Instance.GetBoolOrDefault(String.Format("purchased_color_{0}", Id));
            }
        }
    }

    [XmlIgnore]
    public bool IsSelected
    {
        // Selection is by colour value, not id, so two variants with the same ColorValue would
        // both report selected.
        get { return ColorValue == PlayerProfile.CurrentCharacterColor; }
    }

    [XmlIgnore]
    public bool CanPurchase
    {
        get
        {
            // Parent must be set; a colour of an unowned character cannot be bought whatever the
            // balance.
            if (!Parent.IsPurchased)
            {
                Util.Log("Parent not purchased");
                return false;
            }
            bool canPurchase = false;
            if (CharacterColorCurrencyType.Coin == CurrencyType && PlayerProfile.Coins >= CurrencyValue)
            {
                canPurchase = true;
            }

            if (CharacterColorCurrencyType.Jade == CurrencyType && PlayerProfile.Jades >= CurrencyValue)
            {
                canPurchase = true;
            }
            return canPurchase;
        }
    }
}

/// <summary>
/// Plain per-character movement and effect tuning values; nothing here validates or converts them.
/// </summary>
public class CharacterAttribute
{
    public float RunSpeed;
    public float SwimSpeed;
    public float SuperRunSpeedFactor;
    public float JumpHeight;
    public float UpwardSlopeSpeedFactor;
    public float DownwardSlopeSpeedFactor;
    public float SwimSpeedTapFactor;
    public float ShurikenTravelSpeed;
    public float PortalTravelSpeed;
    public float SuperRunDuration;
    public float PunchBoxPower;
    public float PunchBoxResistanceFactor;

    public float ShieldEffectDuration;
    public float FreezeTimeEffectDuration;
    public float FreezeTimeSpeedReductionFactor;
    public float ShurikenHitEffectDuration;
    public float RocketHitEffectDuration;
    public float HitEffectSpeedReductionFactor;
    public CharacterAttributeSummary Summary;
}

public class CharacterAttributeSummary
{
    public int Speed;
    public int Power;
    public int Resilience;
    public string CharacterTip;
    public string CharacterCon;
}
