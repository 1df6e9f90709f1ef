using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs calls queued from other threads on the main thread, in its Update.
/// </summary>
public class Dispatcher : MonoBehaviour
{
	private static readonly Queue<Action> _Calls = new Queue<Action>();
	private static Dispatcher _Instance;

	/// <summary>
	/// Puts a dispatcher in the scene, kept across scene loads, unless one is there.
	/// </summary>
	public static void Initialize()
	{
		if (_Instance == null)
		{
			_Instance = FindObjectOfType(typeof(Dispatcher)) as Dispatcher;
			if (_Instance == null)
			{
				_Instance = new GameObject("Dispatcher").AddComponent<Dispatcher>();
			}
			DontDestroyOnLoad(_Instance.gameObject);
		}
	}

	public static void InvokeOnMainThread(Action call)
	{
		lock (_Calls)
		{
			_Calls.Enqueue(call);
		}
	}

	void Update()
	{
		while (true)
		{
			Action call;
			lock (_Calls)
			{
				if (_Calls.Count == 0)
				{
					return;
				}
				call = _Calls.Dequeue();
			}
			call();
		}
	}
}
