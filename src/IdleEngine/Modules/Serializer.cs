using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace IdleEngine.Modules {

	/// <summary>
	/// The local save encoding: a [Serializable] object graph as JSON text (Newtonsoft.Json), and back.
	/// An object is written as its instance fields (public or private, down the class chain, not
	/// [NonSerialized]; delegates and engine objects are left out); one without a parameterless
	/// constructor is read back without calling a constructor. Enums are their names, DateTime ISO
	/// text. Where a value's type is not the declared one (the root, a FiniteBoost in a
	/// List&lt;Boost&gt;, a list or dictionary in a Dictionary&lt;string, object&gt;), "$type" names it;
	/// plain numbers in object slots read back as long or double.
	/// </summary>
	public static class Serializer {

		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			TypeNameHandling = TypeNameHandling.Auto,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			// Date-like strings in object slots stay strings
			DateParseHandling = DateParseHandling.None,
			ContractResolver = new FieldResolver (),
			Converters = { new StringEnumConverter () }
		};

		public static string SerializeObject (object obj) {
			return JsonConvert.SerializeObject (obj, typeof(object), settings);
		}

		public static object DeserializeObject (string serializedData) {
			return JsonConvert.DeserializeObject (serializedData, settings);
		}

		private class FieldResolver : DefaultContractResolver {

			protected override List<MemberInfo> GetSerializableMembers (Type type) {
				List<MemberInfo> fields = new List<MemberInfo> ();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo field in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom (field.FieldType) && !typeof(UnityEngine.Object).IsAssignableFrom (field.FieldType)) {
							fields.Add (field);
						}
					}
				}
				return fields;
			}

			protected override JsonProperty CreateProperty (MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty (member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract (Type type) {
				JsonObjectContract contract = base.CreateObjectContract (type);
				if (contract.DefaultCreator == null && !type.IsAbstract) {
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject (type);
				}
				return contract;
			}
		}
	}
}
