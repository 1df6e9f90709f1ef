using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives a new appear particle for a character, kept across scenes. Characters without their own
/// particle get the default one, or a plain particle system.
/// </summary>
public class CharacterAppearParticleManager : MonoBehaviour
{
	static CharacterAppearParticleManager _Instance;

	public List<CharacterAppearParticle> m_CharacterAppearParticles = new List<CharacterAppearParticle>();
	public GameObject m_DefaultParticle;

	public static CharacterAppearParticleManager Instance
	{
		get
		{
			if (null == _Instance)
			{
				GameObject go = new GameObject("CharacterAppearParticleManager");
				DontDestroyOnLoad(go);
				_Instance = go.AddComponent<CharacterAppearParticleManager>();
			}
			return _Instance;
		}
	}

	void Awake()
	{
		_Instance = this;
	}

	public GameObject GetAppearParticleFor(string characterAtlas)
	{
		CharacterAppearParticle particle = m_CharacterAppearParticles.Find(p => p.Name == characterAtlas && null != p.ParticleAnimation);
		GameObject prefab = null != particle ? particle.ParticleAnimation : m_DefaultParticle;
		if (null == prefab)
			return new GameObject(characterAtlas + "Appear", typeof(ParticleSystem));
		return (GameObject)Instantiate(prefab);
	}
}
