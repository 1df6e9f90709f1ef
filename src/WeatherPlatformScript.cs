/*
 * Builds a water platform as an m_Width by m_Height grid of copies of its tk2dSprite children and
 * resizes its child BoxCollider to cover the grid. Start calls Refresh, and ExecuteInEditMode
 * makes this happen in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WeatherPlatformScript : MonoBehaviour
{
	public GameObject m_JumpPoint;
	public int m_Width = 1;
	public int m_Height = 1;

	private readonly Vector2 m_CachedSpriteDimension = new Vector2(234f, 206f);
	// Use this for initialization
	void Start ()
	{
		Refresh();
	}

	public void Refresh()
	{
		BoxCollider boxCollider = GetComponentInChildren<BoxCollider>();
		Vector3 size = boxCollider.size;
		// Each extra column adds 234-58 = 176 to the width and each extra row adds 206-27 = 179 to
		// the height. For example, a width of 3 gives 234+352 = 586.
		size.x = m_CachedSpriteDimension.x + (m_CachedSpriteDimension.x-58) * (m_Width - 1);
		size.y = m_CachedSpriteDimension.y + (m_CachedSpriteDimension.y-27) * (m_Height - 1);
		boxCollider.size = size;
		
		Vector3 pos = boxCollider.center;
		// The collider center shifts 86 per extra column and 92 per extra row, keeping the box
		// over the grown grid.
		pos.x = 86 * (m_Width-1);
		pos.y = 92 * (m_Height-1);
		boxCollider.center = pos;

		// The collider is already resized at this point. The sprites are rebuilt only when both
		// dimensions are at least 1.
		if(m_Width < 1 || m_Height < 1)
		{
			return;
		}

		tk2dSprite[] spriteRendererRef = GetComponentsInChildren<tk2dSprite>();

		// Surplus sprites beyond Width*Height are destroyed immediately so the change also shows
		// in edit mode. The list is then fetched again.
		int deleteIndex = m_Width * ( m_Height );
		for (int i = deleteIndex; i < spriteRendererRef.Length; i++)
		{
			DestroyImmediate(spriteRendererRef[i].gameObject);
		}
		spriteRendererRef = GetComponentsInChildren<tk2dSprite>();
		
		float x = 0;
		float y = 0;
		float z = -0.1f;
		int count = 0;
		for (int i = 0; i < m_Width; ++i)
		{
			float t_z = z;
			for (int j = 0; j < m_Height; ++j)
			{
				GameObject prefab = null;
				if (count < spriteRendererRef.Length)
				{
					prefab = spriteRendererRef[count++].gameObject;
				}
				else //create
				{
					// New cells clone the first remaining sprite, so at least one tk2dSprite child
					// must exist.
					prefab = GameObject.Instantiate(spriteRendererRef[0].gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					prefab.transform.parent = gameObject.transform;
				}
				// set position
				Vector3 dimension = prefab.transform.localPosition;
				
				dimension.x = x;
				dimension.y = y;
				dimension.z = t_z;
				prefab.transform.localPosition = dimension;
				// set name
				prefab.name = string.Format("WaterBlock_{0}{1}", i, j);
				
				// Rows step 185 up and columns step 175 across, so neighbouring sprites overlap.
				// For example, cell (1,2) sits at x 175, y 370. Depth falls 0.001 per row and
				// rises 0.01 per column, which sets the layering order.
				y += m_CachedSpriteDimension.y - 21;
				t_z -= 0.001f;
			}
			
			x += m_CachedSpriteDimension.x - 59;
			y = 0;
			z += 0.01f;
		}
	}
}
