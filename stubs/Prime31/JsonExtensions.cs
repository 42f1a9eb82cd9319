// Stand-in for Prime31's JSON extension methods: real parsing and writing through MiniJSON (System.Text.Json).
using System.Collections.Generic;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			return MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		}

		public static string toJson(this object obj)
		{
			return MiniJSON.Json.Serialize(obj);
		}
	}
}
