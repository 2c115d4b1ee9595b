// Stand-in for UnityEngine (Unity engine): JsonUtility.FromJsonOverwrite, used to apply the scene's serialized data to components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		// Sets the public instance fields named in the JSON, recursively; other fields keep their values.
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				Fill(doc.RootElement, objectToOverwrite);
		}

		static void Fill(JsonElement obj, object target)
		{
			if (obj.ValueKind != JsonValueKind.Object) return;
			foreach (JsonProperty p in obj.EnumerateObject())
			{
				FieldInfo f = FindField(target.GetType(), p.Name);
				if (f == null || Skipped(f.FieldType)) continue;
				f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target)));
			}
		}

		static FieldInfo FindField(Type t, string name)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
			{
				// Only public fields are found here, so a private field marked SerializeField
				// keeps its value in this stub, whereas Unity's JsonUtility also writes such
				// fields from the JSON.
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) return (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) ? null : f;
			}
			return null;
		}

		// Object references and things Unity does not serialize are left alone.
		static bool Skipped(Type t)
		{
			if (t.IsArray) return Skipped(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() != typeof(List<>) || Skipped(t.GetGenericArguments()[0]);
			return typeof(MonoBehaviour).IsAssignableFrom(t) || t == typeof(GameObject) || t == typeof(TextAsset)
				|| t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.Namespace == "Scaleform";
		}

		static object Read(JsonElement e, Type t, object current)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? current : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
			if (t.IsEnum)
			{
				if (e.ValueKind == JsonValueKind.String) return Enum.Parse(t, e.GetString(), true);
				return Enum.ToObject(t, e.GetInt64());
			}
			if (t.IsPrimitive)
			{
				if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(e.GetString(), t, CultureInfo.InvariantCulture);
				long l;
				if (e.TryGetInt64(out l)) return Convert.ChangeType(l, t, CultureInfo.InvariantCulture);
				return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, e.GetArrayLength());
				int i = 0;
				foreach (JsonElement el in e.EnumerateArray()) a.SetValue(Read(el, et, null), i++);
				return a;
			}
			if (t.IsGenericType)
			{
				Type et = t.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement el in e.EnumerateArray()) list.Add(Read(el, et, null));
				return list;
			}
			object o = current;
			if (o == null)
			{
				// Unity's serializer makes objects without a constructor call and writes "" in unset strings.
				o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
					if (f.FieldType == typeof(string) && f.GetValue(o) == null && !f.IsInitOnly) f.SetValue(o, string.Empty);
			}
			Fill(e, o);
			return o;
		}
	}
}
