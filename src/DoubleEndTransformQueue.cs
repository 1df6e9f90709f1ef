using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A table of reused rows under a grid: PopulateParentGrid shows count rows made from m_RowPrefab
/// (a hidden template) and asks OnTableRowUpdate to fill each with its index.
/// </summary>
public class DoubleEndTransformQueue : MonoBehaviour
{
	public Action<int, GameObject> OnTableRowUpdate;
	public UIGrid m_Grid;
	public FriendsPlayItemPrefab m_RowPrefab;

	readonly List<GameObject> m_Rows = new List<GameObject>();

	void Awake()
	{
		m_RowPrefab.gameObject.SetActive(false);
	}

	public void PopulateParentGrid(int count, int startIndex)
	{
		while (m_Rows.Count < count)
		{
			GameObject row = (GameObject)Instantiate(m_RowPrefab.gameObject);
			row.transform.parent = m_Grid.transform;
			row.transform.localScale = Vector3.one;
			m_Rows.Add(row);
		}
		for (int i = 0; i < m_Rows.Count; i++)
		{
			m_Rows[i].SetActive(i < count);
			if (i < count)
			{
				OnTableRowUpdate(startIndex + i, m_Rows[i]);
			}
		}
		m_Grid.Reposition();
	}
}
