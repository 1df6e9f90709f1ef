/*
 * Fills a scroll list. Each item becomes a row cloned from the prefab, filled by the caller's
 * populateRow, given the tap handler and added to the caller's rows list. PopulateInAppItemDetails
 * is one such filler, for store in-app items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scroll list that makes one row per item from a row prefab, under the grid below it.
/// </summary>
public class JuneDragablePanel : MonoBehaviour
{
	public void Populate<T>(GameObject rowPrefab, UIEventListener.VoidDelegate onSelect, IEnumerable<T> items, Action<T, GameObject> populateRow, List<GameObject> rows)
	{
		UIGrid grid = GetComponentInChildren<UIGrid>();
		// Without a grid among the children, rows go straight under this object and are not
		// repositioned.
		Transform parent = grid != null ? grid.transform : transform;
		foreach (T item in items)
		{
			GameObject row = (GameObject)Instantiate(rowPrefab);
			row.transform.parent = parent;
			row.transform.localScale = Vector3.one;
			populateRow(item, row);
			UIEventListener.Get(row).onClick += onSelect;
			rows.Add(row);
		}
		if (grid != null)
		{
			grid.Reposition();
		}
	}

	public static void PopulateInAppItemDetails(StoreItem item, GameObject row)
	{
		StoreUIInAppItemDetails details = row.GetComponent<StoreUIInAppItemDetails>();
		details.m_StoreItem = item;
		details.m_HeaderLabel.text = item.Name;
		details.m_ItemIconSprite.spriteName = item.Image;
		details.m_QuantityLabel.text = item.Quantity.ToString();
		details.m_PriceLabel.text = item.CurrentPriceStr;
	}
}
