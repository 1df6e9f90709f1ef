// Stand-in for NGUI's EventDelegate: a callback kept in a list (toggle changes, tween ends).
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback m_Callback;

	public EventDelegate(Callback callback) { m_Callback = callback; }

	public void Execute() { if (m_Callback != null) m_Callback(); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate d in list)
			if (d.m_Callback == callback) return d;
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}
