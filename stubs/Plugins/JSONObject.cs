// Stand-in for the JSONObject plug-in: a JSON tree parsed with System.Text.Json (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	// The text of a STRING (or BAKED) node; null for every other type.
	public string str;
	public bool b;
	double num;
	string numText;

	public JSONObject() {}

	public JSONObject(Type t) { type = t; }

	// Text that is not JSON gives a NULL node, which tests false.
	public JSONObject(string json)
	{
		if (string.IsNullOrWhiteSpace(json)) return;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
				Read(doc.RootElement);
		}
		catch (JsonException) { type = Type.NULL; list.Clear(); keys.Clear(); }
	}

	void Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (JsonProperty p in e.EnumerateObject()) { JSONObject c = new JSONObject(); c.Read(p.Value); keys.Add(p.Name); list.Add(c); }
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (JsonElement v in e.EnumerateArray()) { JSONObject c = new JSONObject(); c.Read(v); list.Add(c); }
				break;
			// str holds the decoded text (a \n escape becomes a line break) and Quote escapes it
			// again on output; the plug-in keeps string text as written and prints it unchanged.
			case JsonValueKind.String: type = Type.STRING; str = e.GetString(); break;
			// The raw number text is kept and written back by ToString, so 1.50 prints as 1.50;
			// the plug-in prints numbers from its float value instead.
			case JsonValueKind.Number: type = Type.NUMBER; numText = e.GetRawText(); num = e.GetDouble(); break;
			case JsonValueKind.True: case JsonValueKind.False: type = Type.BOOL; b = e.GetBoolean(); break;
			default: type = Type.NULL; break;
		}
	}

	static JSONObject Number(double value, string text) { return new JSONObject(Type.NUMBER) { num = value, numText = text }; }
	static JSONObject StringNode(string s) { return s == null ? new JSONObject() : new JSONObject(Type.STRING) { str = s }; }

	public static implicit operator bool(JSONObject o) { return o != null && o.type != Type.NULL; }

	public float n { get { return (float)num; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool isContainer { get { return type == Type.OBJECT || type == Type.ARRAY; } }
	public int Count { get { return list.Count; } }

	/// <summary>
	/// An index past the end throws here; the plug-in's indexer returns null for it.
	/// </summary>
	public JSONObject this[int index] { get { return list[index]; } }
	public JSONObject this[string key] { get { return GetField(key); } }

	public JSONObject GetField(string key)
	{
		if (type != Type.OBJECT) return null;
		int i = keys.IndexOf(key);
		return i < 0 ? null : list[i];
	}

	public bool HasField(string key) { return type == Type.OBJECT && keys.Contains(key); }

	// Sets field (and returns true) only when key holds a number.
	public bool GetField(ref int field, string key)
	{
		JSONObject f = GetField(key);
		if (f == null || f.type != Type.NUMBER) return false;
		field = (int)f.num;
		return true;
	}

	// Typed getters: a missing key, or a value that does not read as the type, gives the default.
	public int GetInt(string key, int defaultValue = 0)
	{
		double d;
		return ReadNumber(GetField(key), out d) ? (int)d : defaultValue;
	}

	public float GetFloat(string key, float defaultValue = 0f)
	{
		double d;
		return ReadNumber(GetField(key), out d) ? (float)d : defaultValue;
	}

	static bool ReadNumber(JSONObject f, out double d)
	{
		d = 0;
		if (f == null) return false;
		if (f.type == Type.NUMBER) { d = f.num; return true; }
		return f.type == Type.STRING && double.TryParse(f.str, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
	}

	public string GetString(string key, string defaultValue = "")
	{
		JSONObject f = GetField(key);
		if (f == null) return defaultValue;
		switch (f.type)
		{
			case Type.STRING: return f.str;
			case Type.NUMBER: case Type.BOOL: return f.ToString();
			default: return defaultValue;
		}
	}

	public bool GetBool(string key, bool defaultValue = false)
	{
		JSONObject f = GetField(key);
		bool v;
		if (f == null) return defaultValue;
		if (f.type == Type.BOOL) return f.b;
		return f.type == Type.STRING && bool.TryParse(f.str, out v) ? v : defaultValue;
	}

	public T GetEnum<T>(string key, T defaultValue) where T : struct, Enum
	{
		JSONObject f = GetField(key);
		T v;
		if (f == null) return defaultValue;
		if (f.type == Type.STRING && Enum.TryParse(f.str, true, out v)) return v;
		if (f.type == Type.NUMBER) return (T)Enum.ToObject(typeof(T), (long)f.num);
		return defaultValue;
	}

	// Adding to a node that is not yet an array or object makes it an array.
	public void Add(JSONObject value)
	{
		// Only a C# null is skipped, and on an OBJECT the node stays an object with the index as
		// its key (a third entry gets key "2"); the plug-in skips any node that tests false and
		// turns an object into an array.
		if (value == null) return;
		if (!isContainer) { type = Type.ARRAY; str = null; list.Clear(); keys.Clear(); }
		list.Add(value);
		if (type == Type.OBJECT) keys.Add((list.Count - 1).ToString(CultureInfo.InvariantCulture));
	}

	public void Add(string value) { Add(StringNode(value)); }

	// Adding a field to a node that is not an object makes it an object.
	public void AddField(string key, JSONObject value)
	{
		if (type != Type.OBJECT) { type = Type.OBJECT; str = null; list.Clear(); keys.Clear(); }
		keys.Add(key);
		list.Add(value ?? new JSONObject());
	}

	public void AddField(string key, string value) { AddField(key, StringNode(value)); }
	public void AddField(string key, int value) { AddField(key, Number(value, value.ToString(CultureInfo.InvariantCulture))); }
	public void AddField(string key, bool value) { AddField(key, new JSONObject(Type.BOOL) { b = value }); }

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Write(sb);
		return sb.ToString();
	}

	void Write(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: Quote(sb, str); break;
			case Type.NUMBER: sb.Append(numText ?? num.ToString("R", CultureInfo.InvariantCulture)); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.BAKED: sb.Append(str); break;
			case Type.OBJECT:
				sb.Append('{');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					Quote(sb, keys[i]);
					sb.Append(':');
					list[i].Write(sb);
				}
				sb.Append('}');
				break;
			case Type.ARRAY:
				sb.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					list[i].Write(sb);
				}
				sb.Append(']');
				break;
			default: sb.Append("null"); break;
		}
	}

	static void Quote(StringBuilder sb, string s)
	{
		sb.Append('"');
		foreach (char c in s ?? string.Empty)
		{
			switch (c)
			{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
					else sb.Append(c);
					break;
			}
		}
		sb.Append('"');
	}
}
