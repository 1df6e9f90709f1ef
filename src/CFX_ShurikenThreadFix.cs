/*
 * Turns off emission on the particle systems found in this object and its children during Awake,
 * then one frame later turns emission back on and plays each one.
 */
using System.Collections;
using UnityEngine;

public class CFX_ShurikenThreadFix : MonoBehaviour
{
	private ParticleSystem[] systems;

	private void Awake()
	{
		systems = GetComponentsInChildren<ParticleSystem>();
		foreach (var sys in systems)
			sys.enableEmission = false;

		StartCoroutine("WaitFrame");
	}

	private IEnumerator WaitFrame()
	{
		yield return null;
		foreach (var sys in systems)
		{			
			sys.enableEmission = true;
			sys.Play();
		}
	}
}
