using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The items of a JSON array, each built from its document by the item converter. A null array
/// gives an empty collection; entries that are not documents are skipped.
/// </summary>
public class BaseCollection<T> : IEnumerable<T> where T : BaseModel
{
	protected T[] _Items;
	private SimpleJson.JsonArray _Array;

	public BaseCollection(SimpleJson.JsonArray itemArray, Func<IDictionary<string, object>, T> constructor)
	{
		_Array = itemArray ?? new SimpleJson.JsonArray();
		List<T> items = new List<T>();
		foreach (object obj in _Array)
		{
			IDictionary<string, object> doc = obj as IDictionary<string, object>;
			if (doc != null)
			{
				items.Add(constructor(doc));
			}
		}
		_Items = items.ToArray();
	}

	public int Count
	{
		get { return _Items.Length; }
	}

	public T this[int index]
	{
		get { return _Items[index]; }
	}

	/// <summary>
	/// Appends the item, and its document to the array the collection was built from.
	/// </summary>
	public void Add(T item)
	{
		Array.Resize(ref _Items, _Items.Length + 1);
		_Items[_Items.Length - 1] = item;
		_Array.Add(item._Record);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return ((IEnumerable<T>)_Items).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
