using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace IdleEngine.Modules {

	/// <summary>
	/// The local save encoding: a [Serializable] object graph as JSON text, and back.
	/// An object is written as its instance fields (public or private, down the class chain, not
	/// [NonSerialized]; delegates and engine objects are left out), lists, sets and arrays as JSON
	/// arrays, dictionaries with string keys as JSON objects and other dictionaries as arrays of
	/// [key, value] pairs. Numbers, bools and strings are plain values, enums their names, DateTime
	/// the round-trip ("o") text. Where a value's type is not the declared one (the root, a
	/// FiniteBoost in a List&lt;Boost&gt;, an int or a list in a Dictionary&lt;string, object&gt;), it is
	/// written as {"$t": type name, "v": value}, so it reads back as the same type; strings, bools
	/// and doubles in object slots stay plain. Dictionary keys that start with '$' get one more '$'
	/// in front.
	/// </summary>
	public static class Serializer {

		private const string TYPE_KEY = "$t";
		private const string VALUE_KEY = "v";

		private static Dictionary<Type, List<KeyValuePair<string, FieldInfo>>> fieldCache = new Dictionary<Type, List<KeyValuePair<string, FieldInfo>>> ();

		public static string SerializeObject (object obj) {
			using (MemoryStream stream = new MemoryStream ()) {
				JsonWriterOptions options = new JsonWriterOptions ();
				options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
				using (Utf8JsonWriter writer = new Utf8JsonWriter (stream, options)) {
					WriteValue (writer, obj, typeof(object), new HashSet<object> (ReferenceEqualityComparer.Instance));
				}
				return Encoding.UTF8.GetString (stream.ToArray ());
			}
		}

		public static object DeserializeObject (string serializedData) {
			JsonDocumentOptions options = new JsonDocumentOptions ();
			options.MaxDepth = 256;
			using (JsonDocument doc = JsonDocument.Parse (serializedData, options)) {
				return ReadValue (doc.RootElement, typeof(object));
			}
		}

		#region Writing

		private static void WriteValue (Utf8JsonWriter writer, object value, Type declaredType, HashSet<object> path) {
			if (value == null) {
				writer.WriteNullValue ();
				return;
			}

			Type type = value.GetType ();
			Type expected = Nullable.GetUnderlyingType (declaredType) ?? declaredType;
			// Strings, bools and doubles read back as themselves from plain JSON in an object slot
			bool plainInObject = expected == typeof(object) && (type == typeof(string) || type == typeof(bool) || type == typeof(double));
			if (type == expected || plainInObject) {
				WriteBody (writer, value, type, path);
				return;
			}

			writer.WriteStartObject ();
			writer.WriteString (TYPE_KEY, TypeName (type));
			writer.WritePropertyName (VALUE_KEY);
			WriteBody (writer, value, type, path);
			writer.WriteEndObject ();
		}

		private static void WriteBody (Utf8JsonWriter writer, object value, Type type, HashSet<object> path) {
			if (type == typeof(string)) {
				writer.WriteStringValue ((string)value);
			} else if (type == typeof(bool)) {
				writer.WriteBooleanValue ((bool)value);
			} else if (type.IsEnum) {
				writer.WriteStringValue (value.ToString ());
			} else if (type == typeof(double) || type == typeof(float)) {
				double number = Convert.ToDouble (value, CultureInfo.InvariantCulture);
				if (double.IsNaN (number) || double.IsInfinity (number)) {
					// JSON has no NaN or infinity, so these go as text
					writer.WriteStringValue (number.ToString (CultureInfo.InvariantCulture));
				} else if (type == typeof(float)) {
					writer.WriteNumberValue ((float)value);
				} else {
					writer.WriteNumberValue (number);
				}
			} else if (type.IsPrimitive) {
				writer.WriteNumberValue (Convert.ToInt64 (value, CultureInfo.InvariantCulture));
			} else if (type == typeof(DateTime)) {
				writer.WriteStringValue (((DateTime)value).ToString ("o", CultureInfo.InvariantCulture));
			} else {
				// A graph that loops back on itself cannot be written as a tree
				if (!type.IsValueType && !path.Add (value)) {
					throw new InvalidOperationException ("Serializer: the object graph loops back to a " + type.FullName);
				}

				Type keyType, valueType, elementType;
				if (GetDictionaryTypes (type, out keyType, out valueType)) {
					WriteDictionary (writer, (IEnumerable)value, keyType, valueType, path);
				} else if (GetElementType (type, out elementType)) {
					writer.WriteStartArray ();
					foreach (object element in (IEnumerable)value) {
						WriteValue (writer, element, elementType, path);
					}
					writer.WriteEndArray ();
				} else {
					writer.WriteStartObject ();
					List<KeyValuePair<string, FieldInfo>> fields = SerializableFields (type);
					for (int i = 0; i < fields.Count; i++) {
						writer.WritePropertyName (fields[i].Key);
						WriteValue (writer, fields[i].Value.GetValue (value), fields[i].Value.FieldType, path);
					}
					writer.WriteEndObject ();
				}

				if (!type.IsValueType) {
					path.Remove (value);
				}
			}
		}

		private static void WriteDictionary (Utf8JsonWriter writer, IEnumerable dict, Type keyType, Type valueType, HashSet<object> path) {
			PropertyInfo keyProp = null;
			PropertyInfo valueProp = null;
			if (keyType == typeof(string)) {
				writer.WriteStartObject ();
			} else {
				writer.WriteStartArray ();
			}

			foreach (object entry in dict) {
				object key, val;
				if (entry is DictionaryEntry) {
					key = ((DictionaryEntry)entry).Key;
					val = ((DictionaryEntry)entry).Value;
				} else {
					if (keyProp == null) {
						keyProp = entry.GetType ().GetProperty ("Key");
						valueProp = entry.GetType ().GetProperty ("Value");
					}
					key = keyProp.GetValue (entry);
					val = valueProp.GetValue (entry);
				}

				if (keyType == typeof(string)) {
					string name = (string)key;
					if (name.StartsWith ("$")) {
						name = "$" + name;
					}
					writer.WritePropertyName (name);
					WriteValue (writer, val, valueType, path);
				} else {
					writer.WriteStartArray ();
					WriteValue (writer, key, keyType, path);
					WriteValue (writer, val, valueType, path);
					writer.WriteEndArray ();
				}
			}

			if (keyType == typeof(string)) {
				writer.WriteEndObject ();
			} else {
				writer.WriteEndArray ();
			}
		}

		#endregion

		#region Reading

		private static object ReadValue (JsonElement element, Type declaredType) {
			if (element.ValueKind == JsonValueKind.Null) {
				if (declaredType.IsValueType && Nullable.GetUnderlyingType (declaredType) == null) {
					return Activator.CreateInstance (declaredType);
				}
				return null;
			}

			JsonElement typeElement;
			if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty (TYPE_KEY, out typeElement)) {
				return ReadBody (element.GetProperty (VALUE_KEY), ResolveType (typeElement.GetString ()));
			}

			Type type = Nullable.GetUnderlyingType (declaredType) ?? declaredType;
			if (type == typeof(object)) {
				// Untagged value in an object slot: take the plain JSON type
				switch (element.ValueKind) {
				case JsonValueKind.String:
					return element.GetString ();
				case JsonValueKind.Number:
					return element.GetDouble ();
				case JsonValueKind.True:
				case JsonValueKind.False:
					return element.GetBoolean ();
				case JsonValueKind.Array:
					type = typeof(List<object>);
					break;
				default:
					type = typeof(Dictionary<string, object>);
					break;
				}
			}
			return ReadBody (element, type);
		}

		private static object ReadBody (JsonElement element, Type type) {
			if (type == typeof(string)) {
				return element.GetString ();
			} else if (type == typeof(bool)) {
				return element.GetBoolean ();
			} else if (type.IsEnum) {
				return Enum.Parse (type, element.GetString ());
			} else if (type == typeof(double) || type == typeof(float)) {
				double number = element.ValueKind == JsonValueKind.String ? double.Parse (element.GetString (), CultureInfo.InvariantCulture) : element.GetDouble ();
				if (type == typeof(float)) {
					return (float)number;
				}
				return number;
			} else if (type.IsPrimitive) {
				return Convert.ChangeType (element.GetInt64 (), type, CultureInfo.InvariantCulture);
			} else if (type == typeof(DateTime)) {
				return DateTime.Parse (element.GetString (), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			} else if (type.IsArray) {
				Type elementType = type.GetElementType ();
				Array array = Array.CreateInstance (elementType, element.GetArrayLength ());
				int i = 0;
				foreach (JsonElement item in element.EnumerateArray ()) {
					array.SetValue (ReadValue (item, elementType), i++);
				}
				return array;
			}

			Type keyType, valueType, collectionType;
			if (GetDictionaryTypes (type, out keyType, out valueType)) {
				object dict = Activator.CreateInstance (type, true);
				IDictionary plainDict = dict as IDictionary;
				MethodInfo add = plainDict == null ? typeof(IDictionary<,>).MakeGenericType (keyType, valueType).GetMethod ("Add") : null;
				if (element.ValueKind == JsonValueKind.Object) {
					foreach (JsonProperty prop in element.EnumerateObject ()) {
						string key = prop.Name.StartsWith ("$$") ? prop.Name.Substring (1) : prop.Name;
						AddEntry (dict, plainDict, add, key, ReadValue (prop.Value, valueType));
					}
				} else {
					foreach (JsonElement pair in element.EnumerateArray ()) {
						AddEntry (dict, plainDict, add, ReadValue (pair[0], keyType), ReadValue (pair[1], valueType));
					}
				}
				return dict;
			}

			if (GetElementType (type, out collectionType)) {
				object collection = Activator.CreateInstance (type, true);
				IList plainList = collection as IList;
				MethodInfo add = plainList == null ? typeof(ICollection<>).MakeGenericType (collectionType).GetMethod ("Add") : null;
				foreach (JsonElement item in element.EnumerateArray ()) {
					object value = ReadValue (item, collectionType);
					if (plainList != null) {
						plainList.Add (value);
					} else {
						add.Invoke (collection, new object[] { value });
					}
				}
				return collection;
			}

			// A plain object: made by its parameterless constructor when it has one (so field
			// initializers run for fields an older save lacks), then filled field by field
			object obj;
			if (type.IsValueType || type.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
				obj = Activator.CreateInstance (type, true);
			} else {
				obj = RuntimeHelpers.GetUninitializedObject (type);
			}
			List<KeyValuePair<string, FieldInfo>> fields = SerializableFields (type);
			for (int i = 0; i < fields.Count; i++) {
				JsonElement fieldElement;
				if (element.TryGetProperty (fields[i].Key, out fieldElement)) {
					fields[i].Value.SetValue (obj, ReadValue (fieldElement, fields[i].Value.FieldType));
				}
			}
			return obj;
		}

		private static void AddEntry (object dict, IDictionary plainDict, MethodInfo add, object key, object value) {
			if (plainDict != null) {
				plainDict[key] = value;
			} else {
				add.Invoke (dict, new object[] { key, value });
			}
		}

		#endregion

		#region Types

		/// <summary>
		/// Key and value types of a generic dictionary (IDictionary&lt;K, V&gt;), or object / object for
		/// a plain IDictionary.
		/// </summary>
		private static bool GetDictionaryTypes (Type type, out Type keyType, out Type valueType) {
			Type dictInterface = FindGenericInterface (type, typeof(IDictionary<,>));
			if (dictInterface != null) {
				Type[] args = dictInterface.GetGenericArguments ();
				keyType = args[0];
				valueType = args[1];
				return true;
			}
			keyType = valueType = typeof(object);
			return typeof(IDictionary).IsAssignableFrom (type);
		}

		/// <summary>
		/// Element type of a generic collection (ICollection&lt;T&gt;), or object for a plain IList.
		/// </summary>
		private static bool GetElementType (Type type, out Type elementType) {
			Type collectionInterface = FindGenericInterface (type, typeof(ICollection<>));
			if (collectionInterface != null) {
				elementType = collectionInterface.GetGenericArguments ()[0];
				return true;
			}
			elementType = typeof(object);
			return typeof(IList).IsAssignableFrom (type);
		}

		private static Type FindGenericInterface (Type type, Type genericDefinition) {
			if (type.IsInterface && type.IsGenericType && type.GetGenericTypeDefinition () == genericDefinition) {
				return type;
			}
			Type[] interfaces = type.GetInterfaces ();
			for (int i = 0; i < interfaces.Length; i++) {
				if (interfaces[i].IsGenericType && interfaces[i].GetGenericTypeDefinition () == genericDefinition) {
					return interfaces[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The fields written for an object, most derived class first. A private field hidden by a
		/// same-named field further down is keyed "DeclaringType.name".
		/// </summary>
		private static List<KeyValuePair<string, FieldInfo>> SerializableFields (Type type) {
			List<KeyValuePair<string, FieldInfo>> fields;
			lock (fieldCache) {
				if (fieldCache.TryGetValue (type, out fields)) {
					return fields;
				}
			}

			fields = new List<KeyValuePair<string, FieldInfo>> ();
			HashSet<string> names = new HashSet<string> ();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
				FieldInfo[] declared = t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				for (int i = 0; i < declared.Length; i++) {
					FieldInfo field = declared[i];
					if (field.IsDefined (typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom (field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom (field.FieldType)) {
						continue;
					}
					string name = field.Name;
					if (!names.Add (name)) {
						name = t.Name + "." + field.Name;
						names.Add (name);
					}
					fields.Add (new KeyValuePair<string, FieldInfo> (name, field));
				}
			}

			lock (fieldCache) {
				fieldCache[type] = fields;
			}
			return fields;
		}

		/// <summary>
		/// Full name and assembly name without version, so a save still reads after an update:
		/// "FiniteBoost, Game", "System.Double",
		/// "System.Collections.Generic.List`1[[System.Object]]".
		/// </summary>
		private static string TypeName (Type type) {
			if (type.IsArray) {
				return type.AssemblyQualifiedName;
			}
			string name;
			if (type.IsGenericType) {
				Type[] args = type.GetGenericArguments ();
				StringBuilder builder = new StringBuilder (type.GetGenericTypeDefinition ().FullName);
				builder.Append ("[");
				for (int i = 0; i < args.Length; i++) {
					builder.Append (i > 0 ? ",[" : "[").Append (TypeName (args[i])).Append ("]");
				}
				builder.Append ("]");
				name = builder.ToString ();
			} else {
				name = type.FullName;
			}
			if (type.Assembly != typeof(object).Assembly) {
				name += ", " + type.Assembly.GetName ().Name;
			}
			return name;
		}

		private static Type ResolveType (string name) {
			return Type.GetType (name, FindAssembly, null, true);
		}

		private static Assembly FindAssembly (AssemblyName assemblyName) {
			Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies ();
			for (int i = 0; i < loaded.Length; i++) {
				if (loaded[i].GetName ().Name == assemblyName.Name) {
					return loaded[i];
				}
			}
			return Assembly.Load (new AssemblyName (assemblyName.Name));
		}

		#endregion
	}
}
