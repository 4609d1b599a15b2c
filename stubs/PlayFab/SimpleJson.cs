// Stand-in for PlayFab SDK's SimpleJson: writes objects, dictionaries, lists and plain classes (public fields and properties) as JSON,
// and reads JSON back into JsonObject / JsonArray / string / long (whole numbers) / double / bool / null, using System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PlayFab
{
	/// <summary>
	/// SerializeObject walks the value recursively through Write; DeserializeObject maps each
	/// JsonDocument element through Read.
	/// </summary>
	public static class SimpleJson
	{
		public static string SerializeObject(object json)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, json);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// Bad JSON throws JsonException here; PlayFab's SimpleJson throws SerializationException.
		/// </summary>
		public static object DeserializeObject(string json)
		{
			using (var doc = JsonDocument.Parse(json))
			{
				return Read(doc.RootElement);
			}
		}

		public static bool TryDeserializeObject(string json, out object obj)
		{
			obj = null;
			if (json == null)
				return false;
			try
			{
				obj = DeserializeObject(json);
				return true;
			}
			catch (JsonException)
			{
				return false;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var obj = new JsonObject();
					foreach (var p in e.EnumerateObject())
						obj[p.Name] = Read(p.Value);
					return obj;
				case JsonValueKind.Array:
					var arr = new JsonArray();
					foreach (var item in e.EnumerateArray())
						arr.Add(Read(item));
					return arr;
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

		static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null) { w.WriteNullValue(); return; }

			switch (value)
			{
				case string s: w.WriteStringValue(s); return;
				case char c: w.WriteStringValue(c.ToString()); return;
				case bool b: w.WriteBooleanValue(b); return;
				case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
				case float f: w.WriteNumberValue(f); return;
				case double d: w.WriteNumberValue(d); return;
				case decimal m: w.WriteNumberValue(m); return;
				case ulong ul: w.WriteNumberValue(ul); return;
				case sbyte: case byte: case short: case ushort: case int: case uint: case long:
					w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return;
				case DateTime dt: w.WriteStringValue(dt.ToString("o", CultureInfo.InvariantCulture)); return;
				case Guid: case TimeSpan: case DateTimeOffset: w.WriteStringValue(value.ToString()); return;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
						Write(w, entry.Value);
					}
					w.WriteEndObject();
					return;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (var item in list)
						Write(w, item);
					w.WriteEndArray();
					return;
			}

			// A plain class or an anonymous type: its public properties and fields.
			w.WriteStartObject();
			var type = value.GetType();
			foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!p.CanRead || p.GetIndexParameters().Length > 0)
					continue;
				w.WritePropertyName(p.Name);
				Write(w, p.GetValue(value));
			}
			foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				w.WritePropertyName(f.Name);
				Write(w, f.GetValue(value));
			}
			w.WriteEndObject();
		}
	}
}
