using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A singleton list of items read from a JSON resource (or its copy in the data folder) whose
/// RootKey field holds the array of item documents.
/// </summary>
public abstract class BaseConfig<TSelf, TItem> where TSelf : BaseConfig<TSelf, TItem>, new()
{
	private static TSelf _Instance;

	protected IDictionary<string, object> _Doc;
	protected List<TItem> _Items = new List<TItem>();

	public static TSelf Instance
	{
		get
		{
			if (_Instance == null)
			{
				_Instance = new TSelf();
				_Instance.Refresh();
			}
			return _Instance;
		}
	}

	public abstract string ResourceName { get; }
	public abstract string RootKey { get; }
	public abstract Func<IDictionary<string, object>, TItem> ItemConverter { get; }

	public List<TItem> Items
	{
		get { return _Items; }
	}

	/// <summary>
	/// Drops the items and loads them again.
	/// </summary>
	public void Refresh()
	{
		_Items = new List<TItem>();
		PreLoad();
		Load();
	}

	protected virtual void PreLoad()
	{
	}

	protected virtual void Load()
	{
		_Doc = Util.DeSerializeJsonDocFromCacheOrResource(ResourceName);
		LoadItems();
	}

	protected virtual void LoadItems()
	{
		_Items = new List<TItem>();
		foreach (object obj in RootArray)
		{
			IDictionary<string, object> doc = obj as IDictionary<string, object>;
			if (doc != null)
			{
				_Items.Add(ItemConverter(doc));
			}
		}
	}

	/// <summary>
	/// Writes the document, with the items' changes, to the data folder copy.
	/// </summary>
	public virtual void Save()
	{
		Util.SerializeJsonDocToFile(Path.Combine(Application.persistentDataPath, ResourceName), _Doc);
	}

	public void Add(IDictionary<string, object> doc)
	{
		RootArray.Add(doc);
		_Items.Add(ItemConverter(doc));
	}

	private IList<object> RootArray
	{
		get
		{
			if (_Doc == null)
			{
				_Doc = new Dictionary<string, object>();
			}
			if (!(_Doc.ContainsKey(RootKey) && _Doc[RootKey] is IList<object>))
			{
				_Doc[RootKey] = new SimpleJson.JsonArray();
			}
			return (IList<object>)_Doc[RootKey];
		}
	}
}
