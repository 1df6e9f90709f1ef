/*
 * Polls the attached particle system every half second and, once neither it nor its child systems
 * are alive, deactivates the game object when OnlyDeactivate is set or otherwise destroys it.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	private void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
	}

	private IEnumerator CheckIfAlive()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			if (!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if (OnlyDeactivate)
				{
					this.gameObject.SetActive(false);
				}
				else
				{
					GameObject.Destroy(this.gameObject);
				}
				break;
			}
		}
	}
}
