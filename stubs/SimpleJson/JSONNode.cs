// Stand-in for SimpleJson: the JSONNode members CheckUpdate calls (Parse, the string indexer, AsInt, Value), parsing handed on to System.Text.Json.
using System.Text.Json;

namespace SimpleJson
{
	public class JSONNode
	{
		JsonElement element;

		JSONNode(JsonElement element)
		{
			this.element = element;
		}

		public static JSONNode Parse(string json)
		{
			return new JSONNode(JsonDocument.Parse(json).RootElement);
		}

		/// <summary>
		/// A missing key gives an empty node, whose AsInt is 0.
		/// </summary>
		public JSONNode this[string key] => new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement v) ? v : default);

		public int AsInt => int.TryParse(Value, out int i) ? i : 0;

		/// <summary>
		/// A string's text without quotes; any other value as it is written.
		/// </summary>
		public string Value => element.ValueKind == JsonValueKind.String ? element.GetString() : ToString();

		/// <summary>
		/// The node as JSON, a string in its quotes.
		/// </summary>
		public override string ToString()
		{
			return element.ValueKind == JsonValueKind.Undefined ? string.Empty : element.GetRawText();
		}
	}
}
