using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// JSON to and from the game's shapes: objects are Hashtables, arrays ArrayLists, numbers as the caller asks.
public static class ZMiniJSON
{
	public enum EJSONNumberDecoding
	{
		eDecodeAsDouble,
		eDecodeAsInt,
		eDecodeAsString,
	}

	// null when the text is not JSON
	public static object Decode(string sJson, EJSONNumberDecoding eNumbers = EJSONNumberDecoding.eDecodeAsDouble)
	{
		if (string.IsNullOrEmpty(sJson))
		{
			return null;
		}

		try
		{
			using (JsonDocument oDoc = JsonDocument.Parse(sJson))
			{
				return FromElement(oDoc.RootElement, eNumbers);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string Encode(object oData, bool bPretty = false)
	{
		using (MemoryStream oStream = new MemoryStream())
		{
			JsonWriterOptions oOptions = new JsonWriterOptions { Indented = bPretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (Utf8JsonWriter oWriter = new Utf8JsonWriter(oStream, oOptions))
			{
				Write(oWriter, oData);
			}
			return Encoding.UTF8.GetString(oStream.ToArray());
		}
	}

	static object FromElement(JsonElement e, EJSONNumberDecoding eNumbers)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable oTable = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					oTable[p.Name] = FromElement(p.Value, eNumbers);
				}
				return oTable;
			case JsonValueKind.Array:
				ArrayList oList = new ArrayList();
				foreach (JsonElement oItem in e.EnumerateArray())
				{
					oList.Add(FromElement(oItem, eNumbers));
				}
				return oList;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				int n;
				if (eNumbers == EJSONNumberDecoding.eDecodeAsString)
				{
					return e.GetRawText();
				}
				if (eNumbers == EJSONNumberDecoding.eDecodeAsInt && e.TryGetInt32(out n))
				{
					return n;
				}
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	static void Write(Utf8JsonWriter w, object o)
	{
		if (o == null)
		{
			w.WriteNullValue();
		}
		else if (o is string || o is char || o is Enum)
		{
			w.WriteStringValue(o.ToString());
		}
		else if (o is bool)
		{
			w.WriteBooleanValue((bool)o);
		}
		else if (o is float)
		{
			w.WriteNumberValue((float)o);
		}
		else if (o is double || o is decimal)
		{
			w.WriteNumberValue(Convert.ToDouble(o));
		}
		else if (o is IConvertible && o.GetType().IsPrimitive)
		{
			w.WriteNumberValue(Convert.ToInt64(o));
		}
		else if (o is IDictionary)
		{
			w.WriteStartObject();
			foreach (DictionaryEntry oEntry in (IDictionary)o)
			{
				w.WritePropertyName(oEntry.Key.ToString());
				Write(w, oEntry.Value);
			}
			w.WriteEndObject();
		}
		else if (o is IEnumerable)
		{
			w.WriteStartArray();
			foreach (object oItem in (IEnumerable)o)
			{
				Write(w, oItem);
			}
			w.WriteEndArray();
		}
		else
		{
			w.WriteStringValue(o.ToString());
		}
	}
}
