using System.Collections.Generic;

/// <summary>
/// The heroes of the "Characters" resource (XML), in Sequence order, each colour pointing back to
/// its hero.
/// </summary>
public class CharacterManager
{
    private static List<Character> _Characters;

    private static List<Character> Loaded
    {
        get
        {
            if (_Characters == null)
            {
                _Characters = Util.DeSerializeFromResource<List<Character>>("Characters");
                _Characters.Sort((c1, c2) => c1.Sequence.CompareTo(c2.Sequence));
                foreach (Character character in _Characters)
                {
                    if (character.Colors != null)
                    {
                        character.Colors.ForEach(c => c.Parent = character);
                    }
                }
            }
            return _Characters;
        }
    }

    /// <summary>
    /// A new list on each read, so callers may change it.
    /// </summary>
    public static List<Character> AllCharacters
    {
        get { return new List<Character>(Loaded); }
    }

    public static List<Character> PurchasedCharacters
    {
        get { return Loaded.FindAll(c => c.IsPurchased); }
    }

    /// <summary>
    /// Keyed by Name.
    /// </summary>
    public static Dictionary<string, Character> Characters
    {
        get
        {
            Dictionary<string, Character> characters = new Dictionary<string, Character>();
            Loaded.ForEach(c => characters[c.Name] = c);
            return characters;
        }
    }

    public static Character GetCharacterById(string id)
    {
        return Loaded.Find(c => c.Id == id);
    }

    public static Character GetCharacterByName(string name)
    {
        return Loaded.Find(c => c.Name == name);
    }

    public static Character GetCharacterByAtlas(string atlas)
    {
        return Loaded.Find(c => c.CharacterAtlas == atlas);
    }
}
