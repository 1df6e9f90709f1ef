using UnityEngine;

/// <summary>
/// Base of the powers that fly from the racer who fired them (the portal): it holds the shooter,
/// the flight and the hit that every client applies.
/// </summary>
public class BulletBase : Photon.MonoBehaviour
{
	public PowerUpType m_PowerType;
	[HideInInspector]
	public PlayerController m_PlayerFiredThisPower;
	public string m_PlayerName;
	public float m_fMoveSpeed = 1500f;
	public float m_fDestroyTime = 5f;
	public AudioClip m_Soundfx;
	/// <summary>
	/// View ids of racers that this shot passes through without a hit.
	/// </summary>
	public int[] m_InvisiblePlayersIds;

	[HideInInspector]
	public Vector3 m_vDirection;
	[HideInInspector]
	public Transform m_ThisTransform;
	[HideInInspector]
	public AudioSource m_AudioSource;

	public string PlayerName
	{
		get { return m_PlayerName; }
	}

	public void DestroyGameObject(GameObject go)
	{
		Destroy(go);
	}

	[PunRPC]
	public virtual void HandleCollisionWith(int incomingViewID)
	{
	}
}
