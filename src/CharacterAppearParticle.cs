using System;
using UnityEngine;

/// <summary>
/// The particle animation shown when a character (by atlas name) appears.
/// </summary>
[Serializable]
public class CharacterAppearParticle
{
	public string Name;
	public GameObject ParticleAnimation;
}
