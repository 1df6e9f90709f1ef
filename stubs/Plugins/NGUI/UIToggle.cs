// Stand-in for NGUI's UIToggle: keeps its value and raises onChange, with current set, when the value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool m_Value;

	public bool value
	{
		get { return m_Value; }
		set
		{
			if (m_Value == value) return;
			m_Value = value;
			// A change made inside a handler does not raise onChange again.
			if (current != null) return;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}

	public bool isChecked { get { return value; } set { this.value = value; } }

	void OnClick() { value = !value; }
}
