// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary whose indexer answers null
// for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; TryGetValue(key, out value); return value; }
			set { base[key] = value; }
		}

		/// <summary>Sets each key of props here; a null value removes the key.</summary>
		internal void Merge(Hashtable props)
		{
			if (props == null) return;
			foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(props))
			{
				if (p.Value == null) Remove(p.Key);
				else base[p.Key] = p.Value;
			}
		}
	}
}
