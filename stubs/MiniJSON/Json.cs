// Stand-in for the MiniJSON parser: reads and writes JSON through System.Text.Json, in MiniJSON's shapes.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return FromElement(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object FromElement(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						dict[p.Name] = FromElement(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(FromElement(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
						return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null) { w.WriteNullValue(); return; }
			if (obj is string s) { w.WriteStringValue(s); return; }
			if (obj is bool b) { w.WriteBooleanValue(b); return; }
			if (obj is char c) { w.WriteStringValue(c.ToString()); return; }
			if (obj is float f) { w.WriteNumberValue(f); return; }
			if (obj is double d) { w.WriteNumberValue(d); return; }
			if (obj is decimal m) { w.WriteNumberValue(m); return; }
			if (obj is ulong ul) { w.WriteNumberValue(ul); return; }
			if (obj is System.IConvertible && obj.GetType().IsPrimitive) { w.WriteNumberValue(System.Convert.ToInt64(obj)); return; }
			if (obj is IDictionary dict)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in dict)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
				return;
			}
			if (obj is IEnumerable items)
			{
				w.WriteStartArray();
				foreach (object item in items)
					Write(w, item);
				w.WriteEndArray();
				return;
			}
			w.WriteStringValue(obj.ToString());
		}
	}
}
