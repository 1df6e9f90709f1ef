// Stands in for Facebook.MiniJSON (Json.Deserialize): handed on to System.Text.Json
// through the SimpleJson stand-in. Objects come back as Dictionary<string,object>, arrays as
// List<object>, whole numbers as long, others as double; input that is not JSON gives null.
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { return SimpleJson.SimpleJson.Parse(json, () => new Dictionary<string, object>(), () => new List<object>()); }
			catch (JsonException) { return null; }
		}
	}
}
