// Stand-in for 2D Toolkit's tk2dSpriteCollectionData and tk2dSpriteDefinition: a collection of named sprites whose ids
// are their indices; an unknown name is added, so every id names a sprite.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : Object
{
	public List<string> spriteNames = new List<string>();

	public int GetSpriteIdByName(string name)
	{
		int id = spriteNames.IndexOf(name);
		if (id >= 0) return id;
		spriteNames.Add(name);
		return spriteNames.Count - 1;
	}
}

public class tk2dSpriteDefinition
{
	public string name;
}
