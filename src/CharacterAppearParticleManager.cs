using UnityEngine;

/// <summary>
/// Gives a new appear particle for a character: a particle system named after its atlas.
/// </summary>
public class CharacterAppearParticleManager
{
	public static readonly CharacterAppearParticleManager Instance = new CharacterAppearParticleManager();

	public GameObject GetAppearParticleFor(string characterAtlas)
	{
		return new GameObject(characterAtlas + "Appear", typeof(ParticleSystem));
	}
}
