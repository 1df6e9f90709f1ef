/*
 * Lets code without its own MonoBehaviour run a coroutine by creating a GameObject named
 * Coroutiner to host it. CoroutinerInstance runs the given iterator, waits for it to finish, and
 * then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;

//Call Coroutines without a monobehaviour

public class Coroutiner
{
	public static CoroutinerInstance StartCoroutine(IEnumerator iterationResult)
	{
		var coroutinerGameObject = new GameObject("Coroutiner");
		var instance = coroutinerGameObject.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
		instance.ProcessWork(iterationResult);
		return instance;
	}
}

public class CoroutinerInstance : MonoBehaviour
{
	public Coroutine ProcessWork(IEnumerator iterationResult)
	{
		return StartCoroutine(DestroyWhenComplete(iterationResult));
	}

	/// <summary>
	/// Yielding the nested coroutine delays Destroy until the work finishes; destroying earlier
	/// would stop the work.
	/// </summary>
	public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
	{
		yield return StartCoroutine(iterationResult);

		Destroy (gameObject);
	}
}
