/*
 * Destroys its GameObject on low-end devices when m_DestroyOnLoad is set.
 */
using UnityEngine;

public class DestroyOnLowEndDevice : MonoBehaviour 
{
	public bool 	m_DestroyOnLoad = false;
	
	void Awake()
	{
		if( m_DestroyOnLoad && Settings.IsLowEndDevice )
			Destroy( this.gameObject );
	}
}
