// Stand-in for MiniJSON (Json.Deserialize/Serialize), handing on to System.Text.Json.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string,object>, arrays List<object>, integers long, other
		// numbers double; null for null or invalid input.
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { using (var doc = JsonDocument.Parse(json)) return Read(doc.RootElement); }
			catch (Exception) { return null; }
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var d = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject()) d[p.Name] = Read(p.Value);
					return d;
				case JsonValueKind.Array:
					var l = new List<object>();
					foreach (var x in e.EnumerateArray()) l.Add(Read(x));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long n) ? n : (object)e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		static readonly JsonWriterOptions Opts = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static string Serialize(object obj)
		{
			var buf = new ArrayBufferWriter<byte>();
			using (var w = new Utf8JsonWriter(buf, Opts)) Write(w, obj);
			return Encoding.UTF8.GetString(buf.WrittenSpan);
		}

		// Enums are written as their number; unknown objects as their ToString().
		static void Write(Utf8JsonWriter w, object v)
		{
			switch (v == null ? TypeCode.Empty : Convert.GetTypeCode(v))
			{
				case TypeCode.Empty: case TypeCode.DBNull: w.WriteNullValue(); return;
				case TypeCode.Boolean: w.WriteBooleanValue((bool)v); return;
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64:
					w.WriteNumberValue(Convert.ToInt64(v)); return;
				case TypeCode.UInt64: w.WriteNumberValue(Convert.ToUInt64(v)); return;
				case TypeCode.Single:
					float f = (float)v;
					if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue();
					return;
				case TypeCode.Double:
					double g = (double)v;
					if (double.IsFinite(g)) w.WriteNumberValue(g); else w.WriteNullValue();
					return;
				case TypeCode.Decimal: w.WriteNumberValue((decimal)v); return;
				case TypeCode.Char: case TypeCode.String: w.WriteStringValue(v.ToString()); return;
			}
			if (v is IDictionary d)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry p in d)
				{
					w.WritePropertyName(Convert.ToString(p.Key, CultureInfo.InvariantCulture));
					Write(w, p.Value);
				}
				w.WriteEndObject();
			}
			else if (v is IEnumerable l)
			{
				w.WriteStartArray();
				foreach (var x in l) Write(w, x);
				w.WriteEndArray();
			}
			else w.WriteStringValue(Convert.ToString(v, CultureInfo.InvariantCulture));
		}
	}
}
