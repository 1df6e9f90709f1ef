/*
 * Plain serializable record of three strings, with no logic.
 */
using UnityEngine;

[System.Serializable]
public class CharacterSheet {
	
	public string m_sCharacterFamily;
    public string m_CollectionName;
	public string m_SpriteAnimationName;
}
