// Stand-in for 2D Toolkit's tk2dSprite: keeps its collection and sprite id; bounds come from the transform.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public int spriteId;

	tk2dSpriteCollectionData m_Collection;

	public tk2dSpriteCollectionData Collection
	{
		get { if (m_Collection == null) m_Collection = new tk2dSpriteCollectionData { name = name }; return m_Collection; }
	}

	public tk2dSpriteDefinition CurrentSprite { get { return GetCurrentSpriteDef(); } }

	public tk2dSpriteDefinition GetCurrentSpriteDef()
	{
		bool known = spriteId >= 0 && spriteId < Collection.spriteNames.Count;
		return new tk2dSpriteDefinition { name = known ? Collection.spriteNames[spriteId] : "" };
	}

	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	public void SetSprite(int id) { spriteId = id; }

	public void SetSprite(tk2dSpriteCollectionData collection, int id)
	{
		m_Collection = collection;
		spriteId = id;
	}

	// A unit square scaled by the transform, around the local origin.
	public Bounds GetBounds() { return new Bounds(Vector3.zero, transform.localScale); }
}
