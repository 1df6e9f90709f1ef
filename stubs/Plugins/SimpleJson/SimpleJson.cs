// Stands in for the SimpleJson library (namespace SimpleJson: SimpleJson, JsonObject, JsonArray).
// Parsing and writing are handed on to System.Text.Json: whole numbers come back as long, other
// numbers as double, objects as JsonObject, arrays as JsonArray.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString() { return SimpleJson.SerializeObject(this); }
	}

	public class JsonArray : List<object>
	{
		public override string ToString() { return SimpleJson.SerializeObject(this); }
	}

	public static class SimpleJson
	{
		public static object DeserializeObject(string json)
		{
			try { return Parse(json, () => new JsonObject(), () => new JsonArray()); }
			catch (Exception e) when (e is JsonException || e is ArgumentNullException) { throw new System.Runtime.Serialization.SerializationException("Invalid JSON string", e); }
		}

		public static string SerializeObject(object json) { return Write(json); }

		internal static object Parse(string json, Func<IDictionary<string, object>> newObject, Func<IList<object>> newArray)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return Read(doc.RootElement, newObject, newArray);
		}

		static object Read(JsonElement e, Func<IDictionary<string, object>> newObject, Func<IList<object>> newArray)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					IDictionary<string, object> o = newObject();
					foreach (JsonProperty p in e.EnumerateObject()) o[p.Name] = Read(p.Value, newObject, newArray);
					return o;
				case JsonValueKind.Array:
					IList<object> a = newArray();
					foreach (JsonElement i in e.EnumerateArray()) a.Add(Read(i, newObject, newArray));
					return a;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		internal static string Write(object value)
		{
			var stream = new MemoryStream();
			using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(w, value);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		// A whole double keeps its ".0", so that it is read back as a double and not as a long.
		static void Real(Utf8JsonWriter w, string number) { w.WriteRawValue(number.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? number + ".0" : number); }

		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case null: w.WriteNullValue(); return;
				case string s: w.WriteStringValue(s); return;
				case bool b: w.WriteBooleanValue(b); return;
				case char c: w.WriteStringValue(c.ToString()); return;
				case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
				case double d: Real(w, d.ToString("R", CultureInfo.InvariantCulture)); return;
				case float f: Real(w, f.ToString("R", CultureInfo.InvariantCulture)); return;
				case decimal m: Real(w, m.ToString(CultureInfo.InvariantCulture)); return;
				case ulong u: w.WriteNumberValue(u); return;
				case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.UInt64: w.WriteNumberValue(Convert.ToInt64(n)); return;
				// Written in round-trip form with the value's own kind and offset, unlike
				// SimpleJson, which converts to UTC and writes a Z-suffixed timestamp.
				case DateTime t: w.WriteStringValue(t.ToString("o")); return;
				case Guid g: w.WriteStringValue(g.ToString()); return;
				case IDictionary<string, object> map:
					w.WriteStartObject();
					foreach (var kv in map) { w.WritePropertyName(kv.Key); Write(w, kv.Value); }
					w.WriteEndObject();
					return;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry kv in dict) { w.WritePropertyName(kv.Key.ToString()); Write(w, kv.Value); }
					w.WriteEndObject();
					return;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (object i in list) Write(w, i);
					w.WriteEndArray();
					return;
			}
			w.WriteStartObject();
			foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) { w.WritePropertyName(f.Name); Write(w, f.GetValue(v)); }
			foreach (PropertyInfo p in v.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (p.CanRead && p.GetIndexParameters().Length == 0) { w.WritePropertyName(p.Name); Write(w, p.GetValue(v)); }
			w.WriteEndObject();
		}
	}
}
