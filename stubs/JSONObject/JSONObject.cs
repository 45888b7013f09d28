// Stand-in for the JSONObject library: a JSON tree parsed with System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public class JSONObject
{
	readonly JsonElement element;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();

	public JSONObject(string text) : this(Parse(text)) { }

	JSONObject(JsonElement element)
	{
		this.element = element;
		if (IsArray) list = element.EnumerateArray().Select(e => new JSONObject(e)).ToList();
		if (IsObject)
			foreach (JsonProperty p in element.EnumerateObject())
			{
				keys.Add(p.Name);
				list.Add(new JSONObject(p.Value));
			}
	}

	static JsonElement Parse(string text)
	{
		try { using (JsonDocument doc = JsonDocument.Parse(text)) return doc.RootElement.Clone(); }
		catch (JsonException) { return default; }
	}

	public bool IsArray { get { return element.ValueKind == JsonValueKind.Array; } }
	public bool IsObject { get { return element.ValueKind == JsonValueKind.Object; } }
	public int Count { get { return list.Count; } }

	/// <summary>The member with that key, or null when there is none.</summary>
	public JSONObject this[string key] { get { int i = keys.IndexOf(key); return i < 0 ? null : list[i]; } }
	public JSONObject this[int index] { get { return list[index]; } }

	/// <summary>The text of a string value; null for any other kind.</summary>
	public string str { get { return element.ValueKind == JsonValueKind.String ? element.GetString() : null; } }
	public long i { get { return element.ValueKind == JsonValueKind.Number ? (long)element.GetDouble() : 0; } }
	public bool b { get { return element.ValueKind == JsonValueKind.True; } }

	public static implicit operator bool(JSONObject o) { return !ReferenceEquals(o, null); }
}
