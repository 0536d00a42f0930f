// Stand-in for the engine's JsonUtility: JSON of an object's serialized fields (the engine's field rules), written and read with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return string.Empty;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
				{
					WriteObject(w, obj, 0);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			}
			// Malformed text makes System.Text.Json throw a JsonException here, where the engine
			// throws an ArgumentException.
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object)
				{
					throw new ArgumentException("JSON must represent an object type.");
				}
				object result = Activator.CreateInstance(type, true);
				ReadInto(doc.RootElement, ref result, 0);
				return result;
			}
		}

		static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			foreach (FieldInfo f in SerializedFields.Of(obj.GetType()))
			{
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
			}
			w.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
		{
			if (type == typeof(string))
			{
				w.WriteStringValue((string)value ?? string.Empty);
			}
			else if (type == typeof(bool))
			{
				w.WriteBooleanValue((bool)value);
			}
			else if (type.IsEnum)
			{
				w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (type == typeof(float))
			{
				w.WriteNumberValue((float)value);
			}
			else if (type == typeof(double))
			{
				w.WriteNumberValue((double)value);
			}
			else if (type == typeof(ulong))
			{
				w.WriteNumberValue((ulong)value);
			}
			else if (type == typeof(char))
			{
				w.WriteNumberValue((char)value);
			}
			else if (type.IsPrimitive)
			{
				w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else if (typeof(Object).IsAssignableFrom(type))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				// Element types that are themselves arrays or lists are written and read
				// recursively in this stub, while the engine's serializer skips nested
				// collections.
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				w.WriteStartArray();
				if (value is IList list)
				{
					foreach (object item in list)
					{
						WriteValue(w, item, element, depth + 1);
					}
				}
				w.WriteEndArray();
			}
			else if (depth > 10)
			{
				w.WriteStartObject();
				w.WriteEndObject();
			}
			else
			{
				WriteObject(w, value ?? Activator.CreateInstance(type, true), depth);
			}
		}

		static void ReadInto(JsonElement element, ref object target, int depth)
		{
			foreach (FieldInfo f in SerializedFields.Of(target.GetType()))
			{
				if (element.TryGetProperty(f.Name, out JsonElement v))
				{
					f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target), depth + 1));
				}
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		// A value of the wrong JSON kind leaves the field as it was, as the engine does.
		static object ReadValue(JsonElement v, Type type, object current, int depth)
		{
			switch (v.ValueKind)
			{
			case JsonValueKind.String:
				return type == typeof(string) ? v.GetString() : current;
			case JsonValueKind.True:
			case JsonValueKind.False:
				return type == typeof(bool) ? v.GetBoolean() : current;
			case JsonValueKind.Number:
				if (type.IsEnum)
				{
					return Enum.ToObject(type, v.GetInt64());
				}
				if (type.IsPrimitive && type != typeof(bool))
				{
					if (type == typeof(float) || type == typeof(double))
					{
						return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
					}
					return v.TryGetInt64(out long l) ? Convert.ChangeType(l, type, CultureInfo.InvariantCulture) : Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
				}
				return current;
			case JsonValueKind.Array:
				if (type.IsArray)
				{
					Type element = type.GetElementType();
					Array array = Array.CreateInstance(element, v.GetArrayLength());
					int i = 0;
					foreach (JsonElement item in v.EnumerateArray())
					{
						array.SetValue(ReadValue(item, element, Default(element), depth + 1), i++);
					}
					return array;
				}
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				{
					Type element = type.GetGenericArguments()[0];
					IList list = (IList)Activator.CreateInstance(type);
					foreach (JsonElement item in v.EnumerateArray())
					{
						list.Add(ReadValue(item, element, Default(element), depth + 1));
					}
					return list;
				}
				return current;
			case JsonValueKind.Object:
				if (typeof(Object).IsAssignableFrom(type) || type.IsPrimitive || type == typeof(string) || depth > 10)
				{
					return current;
				}
				object obj = current ?? Activator.CreateInstance(type, true);
				ReadInto(v, ref obj, depth);
				return obj;
			default:
				return current;
			}
		}

		static object Default(Type t)
		{
			if (t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return null;
			}
			return t.IsValueType || t.IsArray ? (t.IsArray ? null : Activator.CreateInstance(t)) : Activator.CreateInstance(t, true);
		}
	}
}
