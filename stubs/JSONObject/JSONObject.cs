// Stand-in for JSONObject (the Unity asset-store JSON library): parses with System.Text.Json, prints compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public float n;
	public bool b;

	public JSONObject(Type t)
	{
		type = t;
	}

	// An empty or broken text gives a NULL object with no fields.
	public JSONObject(string text)
	{
		if (string.IsNullOrEmpty(text)) return;
		try
		{
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
			using (JsonDocument doc = JsonDocument.Parse(text, options))
				Read(doc.RootElement);
		}
		catch (JsonException)
		{
			type = Type.NULL;
			list.Clear();
			keys.Clear();
		}
	}

	JSONObject(JsonElement e)
	{
		Read(e);
	}

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
		case JsonValueKind.Object:
			type = Type.OBJECT;
			foreach (JsonProperty p in e.EnumerateObject())
			{
				keys.Add(p.Name);
				list.Add(new JSONObject(p.Value));
			}
			break;
		case JsonValueKind.Array:
			type = Type.ARRAY;
			foreach (JsonElement item in e.EnumerateArray())
				list.Add(new JSONObject(item));
			break;
		case JsonValueKind.String:
			type = Type.STRING;
			str = e.GetString();
			break;
		case JsonValueKind.Number:
			type = Type.NUMBER;
			n = (float)e.GetDouble();
			break;
		case JsonValueKind.True:
		case JsonValueKind.False:
			type = Type.BOOL;
			b = e.GetBoolean();
			break;
		default:
			type = Type.NULL;
			break;
		}
	}

	/// <summary>
	/// Unlike the JSONObject library, which turns a non-ARRAY object into an ARRAY before adding,
	/// this stub leaves the type as it is, so items added to a NULL object still print as "null".
	/// </summary>
	public void Add(JSONObject obj)
	{
		if (obj != null) list.Add(obj);
	}

	/// <summary>
	/// Unlike the library, which first makes a non-OBJECT receiver an OBJECT (numbering an ARRAY's
	/// items as keys), this stub keeps the type, so fields added to a NULL or ARRAY object do not
	/// print as an object.
	/// </summary>
	public void AddField(string name, JSONObject obj)
	{
		if (obj == null) return;
		keys.Add(name);
		list.Add(obj);
	}

	public void AddField(string name, string val)
	{
		JSONObject obj = new JSONObject(Type.STRING);
		obj.str = val;
		AddField(name, obj);
	}

	public void AddField(string name, int val)
	{
		JSONObject obj = new JSONObject(Type.NUMBER);
		obj.n = val;
		AddField(name, obj);
	}

	public bool HasField(string name)
	{
		return keys.Contains(name);
	}

	public JSONObject GetField(string name)
	{
		int i = keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	// Plain values of an object's fields as text; nested objects and arrays are left out.
	public Dictionary<string, string> ToDictionary()
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int i = 0; i < keys.Count; i++)
		{
			JSONObject val = list[i];
			if (val.type == Type.STRING) result[keys[i]] = val.str;
			else if (val.type == Type.NUMBER) result[keys[i]] = val.n.ToString(CultureInfo.InvariantCulture);
			else if (val.type == Type.BOOL) result[keys[i]] = val.b.ToString();
		}
		return result;
	}

	public string print()
	{
		StringBuilder sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
		case Type.STRING:
			PrintString(sb, str);
			break;
		case Type.NUMBER:
			if (float.IsNaN(n) || float.IsInfinity(n)) sb.Append("null");
			else sb.Append(n.ToString(CultureInfo.InvariantCulture));
			break;
		case Type.BOOL:
			sb.Append(b ? "true" : "false");
			break;
		case Type.OBJECT:
			sb.Append('{');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				PrintString(sb, keys[i]);
				sb.Append(':');
				list[i].Print(sb);
			}
			sb.Append('}');
			break;
		case Type.ARRAY:
			sb.Append('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) sb.Append(',');
				list[i].Print(sb);
			}
			sb.Append(']');
			break;
		default:
			sb.Append("null");
			break;
		}
	}

	static void PrintString(StringBuilder sb, string s)
	{
		sb.Append('"').Append(JsonEncodedText.Encode(s ?? string.Empty, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()).Append('"');
	}
}
