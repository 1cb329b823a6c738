// Stand-in for the JSONSerializer/JsonFormatter pair used by HTTP.cs and WebRequestSample.cs, handing on to System.Text.Json.
using System.Text.Encodings.Web;
using System.Text.Json;

public static class JSONSerializer
{
	internal static readonly JsonSerializerOptions Opts = new JsonSerializerOptions
	{
		IncludeFields = true,
		Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
	};

	// Maps a JSON object onto T's public fields (and properties).
	public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Opts);

	public static string Serialize(object obj) => JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), Opts);
}

public class JsonFormatter
{
	static readonly JsonSerializerOptions Indented = new JsonSerializerOptions(JSONSerializer.Opts) { WriteIndented = true };

	// Re-indents a JSON string.
	public string PrettyPrint(string json)
	{
		using (var doc = JsonDocument.Parse(json)) return JsonSerializer.Serialize(doc.RootElement, Indented);
	}
}
