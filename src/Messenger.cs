using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named broadcasts to listeners with no or one typed argument. On each scene load (through
/// MessengerHelper) a listener is removed unless its event was marked permanent or its object is
/// still alive, so the listeners of the scene that was left go while those that the new scene's
/// objects added as they woke stay.
/// </summary>
public static class Messenger
{
	private static readonly Dictionary<string, Delegate> _EventTable = new Dictionary<string, Delegate>();
	private static readonly List<string> _PermanentMessages = new List<string>();

	public static void AssignMessengerHelper(GameObject helper)
	{
	}

	public static void MarkAsPermanent(string eventType)
	{
		_PermanentMessages.Add(eventType);
	}

	public static void Cleanup()
	{
		foreach (string eventType in new List<string>(_EventTable.Keys))
		{
			if (_PermanentMessages.Contains(eventType))
			{
				continue;
			}
			Delegate kept = null;
			foreach (Delegate listener in _EventTable[eventType].GetInvocationList())
			{
				UnityEngine.Object owner = listener.Target as UnityEngine.Object;
				if (owner != null)
				{
					kept = Delegate.Combine(kept, listener);
				}
			}
			SetListeners(eventType, kept);
		}
	}

	public static void AddListener(string eventType, Action handler) { Add(eventType, handler); }
	public static void AddListener<T>(string eventType, Action<T> handler) { Add(eventType, handler); }

	public static void RemoveListener(string eventType, Action handler) { Remove(eventType, handler); }

	public static void Broadcast(string eventType)
	{
		Action handler = Listeners(eventType) as Action;
		if (handler != null) handler();
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Action<T> handler = Listeners(eventType) as Action<T>;
		if (handler != null) handler(arg1);
	}

	private static void Add(string eventType, Delegate handler)
	{
		Delegate current = Listeners(eventType);
		if (current != null && current.GetType() != handler.GetType())
		{
			throw new ArgumentException(string.Format("[Messenger] {0} has listeners of type {1}, not {2}", eventType, current.GetType().Name, handler.GetType().Name));
		}
		_EventTable[eventType] = Delegate.Combine(current, handler);
	}

	private static void Remove(string eventType, Delegate handler)
	{
		SetListeners(eventType, Delegate.Remove(Listeners(eventType), handler));
	}

	private static Delegate Listeners(string eventType)
	{
		Delegate listeners;
		_EventTable.TryGetValue(eventType, out listeners);
		return listeners;
	}

	private static void SetListeners(string eventType, Delegate listeners)
	{
		if (listeners == null)
		{
			_EventTable.Remove(eventType);
		}
		else
		{
			_EventTable[eventType] = listeners;
		}
	}
}
