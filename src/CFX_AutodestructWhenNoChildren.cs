/*
 * Destroys its game object in the first Update in which it has no child transforms.
 */
using UnityEngine;

public class CFX_AutodestructWhenNoChildren : MonoBehaviour
{
	private void Update()
	{
		if (transform.GetChildCount() == 0)
			GameObject.Destroy(gameObject);
	}
}
