// Stand-in for Scaleform (Autodesk's Flash renderer for Unity): an ActionScript value as a member bag; keeps what the game reads back, records what it was told.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Scaleform
{
	public class Value
	{
		internal enum Kind { Undefined, Null, Bool, Number, String, Object, Array }

		// What the movies were told: "path.member = value" and "path.method(args)". The example prints and clears it.
		public static List<string> Journal = new List<string>();
		// Record per-frame position updates (moveTo, x, y) too.
		public static bool RecordMoves = false;
		// Footprint (length, width) of a placeholder clip, in map units; set it to the art's size in cells * Entities.cSize.
		public static double Footprint = 160; // two cells of 80

		// Every Value that was opened or closed: the windows that checkAllWindows/closeAllWindows look at.
		static List<Value> windows = new List<Value>();
		static int made;

		internal Kind kind;
		internal string path;
		internal string top;         // movie class name of the root this value belongs to
		bool placed;                // path names its place; a fresh object takes the name of where it is first put
		bool clip;                  // made by CreateEntity/CreateContainer: keeps screenPt
		double num;
		string str;
		Dictionary<string, Value> members = new Dictionary<string, Value>();
		List<Value> elements = new List<Value>();

		internal Value(Kind kind, string path, string top)
		{
			this.kind = kind;
			this.path = path;
			this.top = top;
			placed = true;
		}

		internal static Value Fresh(string top, string what)
		{
			Value v = new Value(Kind.Object, top + ".new " + what + "#" + (++made), top);
			v.placed = false;
			return v;
		}

		// A C# value as an ActionScript one.
		internal static Value From(object o, string path, string top)
		{
			if (o is Value) return (Value)o;
			if (o == null) return new Value(Kind.Null, path, top);
			if (o is string) return new Value(Kind.String, path, top) { str = (string)o };
			if (o is bool) return new Value(Kind.Bool, path, top) { num = (bool)o ? 1 : 0 };
			if (o is IConvertible) return new Value(Kind.Number, path, top) { num = Convert.ToDouble(o, CultureInfo.InvariantCulture) };
			return new Value(Kind.String, path, top) { str = o.ToString() };
		}

		internal static Value ArrayOf(string[] items, string path, string top)
		{
			Value v = new Value(Kind.Array, path, top);
			for (int i = 0; i < items.Length; i++)
				v.elements.Add(From(items[i], path + "[" + i + "]", top));
			return v;
		}

		Value Place(object o, string at)
		{
			Value v = From(o, at, top);
			if (!v.placed) { v.path = at; v.placed = true; }
			return v;
		}

		public bool IsNull() { return kind == Kind.Null; }
		public bool IsUndefined() { return kind == Kind.Undefined; }
		public bool GetBool() { return (kind == Kind.Bool || kind == Kind.Number) && num != 0; }
		public double GetNumber() { return kind == Kind.Number || kind == Kind.Bool ? num : 0; }
		public int GetInt() { return (int)GetNumber(); }
		public string GetString() { return kind == Kind.String ? str : (kind == Kind.Number || kind == Kind.Bool ? ToString() : null); }

		public static explicit operator int(Value v) { return v.GetInt(); }
		public static explicit operator bool(Value v) { return v.GetBool(); }

		public Value GetMember(string name)
		{
			Value v;
			if (members.TryGetValue(name, out v)) return v;
			v = new Value(kind == Kind.Object || kind == Kind.Array ? Kind.Object : Kind.Undefined, path + "." + name, top);
			if (v.kind == Kind.Object) members[name] = v;   // a window's parts exist
			return v;
		}

		public void SetMember(string name, object val)
		{
			Value v = Place(val, path + "." + name);
			members[name] = v;
			bool move = name == "x" || name == "y";
			if (move && clip) UpdateScreenPt();
			if (!move || RecordMoves) Journal.Add(path + "." + name + " = " + Show(v));
		}

		void SetNumber(string name, double n)
		{
			members[name] = new Value(Kind.Number, path + "." + name, top) { num = n };
		}

		// Arrays
		public int GetArraySize() { return kind == Kind.Array ? elements.Count : 0; }

		public void SetArraySize(uint size)
		{
			kind = Kind.Array;
			while (elements.Count > size) elements.RemoveAt(elements.Count - 1);
			while (elements.Count < size) elements.Add(null);
		}

		public void ClearElements() { elements.Clear(); }

		public Value GetElement(uint i)
		{
			if (kind == Kind.Array && i < elements.Count && elements[(int)i] != null) return elements[(int)i];
			return new Value(Kind.Undefined, path + "[" + i + "]", top);
		}

		public void SetElement(uint i, object val)
		{
			if (kind != Kind.Array) SetArraySize(0);
			if (i >= elements.Count) SetArraySize(i + 1);
			Value v = Place(val, path + "[" + i + "]");
			elements[(int)i] = v;
			if (!(val is Value)) Journal.Add(path + "[" + i + "] = " + Show(v));
		}

		// Calls into ActionScript: only the display-list effects the game reads back are kept.
		public Value Invoke(string method, params object[] args)
		{
			if (args == null) args = new object[0];
			Value result = null;
			switch (method)
			{
				case "open":
				case "close":
					members["isOpen"] = From(method == "open", path + ".isOpen", top);
					if (!windows.Contains(this)) windows.Add(this);
					break;
				case "moveTo":
					SetNumber("x", Arg(args, 0));
					SetNumber("y", Arg(args, 1));
					if (clip) UpdateScreenPt();
					if (!RecordMoves) return new Value(Kind.Undefined, path + ".moveTo()", top);
					break;
				case "CreateEntity":
					result = NewClip(Convert.ToString(args.Length > 0 ? args[0] : "", CultureInfo.InvariantCulture), (int)Arg(args, 1));
					break;
				case "CreateContainer":
					result = NewClip("container", 0);
					break;
				case "DestroyEntity":
					if (args.Length > 0 && args[0] is Value)
					{
						Value c = (Value)args[0];
						c.members.Clear();
						c.elements.Clear();
						windows.Remove(c);
					}
					break;
				case "isoToScreen":
					result = IsoToScreen(Arg(args, 0), Arg(args, 1), path + ".isoToScreen()");
					break;
				case "checkAllWindows":
					result = From(windows.Exists(w => w.top == top && w.GetMember("isOpen").GetBool()), path + ".checkAllWindows()", top);
					break;
				case "closeAllWindows":
					foreach (Value w in windows)
						if (w.top == top) w.members["isOpen"] = From(false, w.path + ".isOpen", top);
					break;
			}
			Journal.Add(path + "." + method + "(" + string.Join(", ", Array.ConvertAll(args, a => Show(From(a, "", top)))) + ")");
			return result ?? new Value(Kind.Undefined, path + "." + method + "()", top);
		}

		static double Arg(object[] args, int i)
		{
			if (i >= args.Length) return 0;
			if (args[i] is Value) return ((Value)args[i]).GetNumber();
			return Convert.ToDouble(args[i], CultureInfo.InvariantCulture);
		}

		// A blank placeholder clip on the map: nothing is drawn, it only has a class, an id, a place and a footprint.
		Value NewClip(string className, int id)
		{
			Value c = new Value(Kind.Object, top + "." + className + "#" + id, top);
			c.clip = true;
			c.members["className"] = From(className, c.path + ".className", top);
			c.SetNumber("objectID", id);
			c.SetNumber("x", 0);
			c.SetNumber("y", 0);
			c.SetNumber("length", Footprint);
			c.SetNumber("width", Footprint);
			c.UpdateScreenPt();
			return c;
		}

		void UpdateScreenPt()
		{
			members["screenPt"] = IsoToScreen(GetMember("x").GetNumber(), GetMember("y").GetNumber(), path + ".screenPt");
		}

		// Plain isometric projection of map units onto the map's screen plane.
		Value IsoToScreen(double x, double y, string at)
		{
			Value p = new Value(Kind.Object, at, top);
			p.SetNumber("x", x - y);
			p.SetNumber("y", (x + y) / 2);
			return p;
		}

		static string Show(Value v)
		{
			switch (v.kind)
			{
				case Kind.String: return "\"" + v.str + "\"";
				case Kind.Object:
				case Kind.Array: return v.path;
				default: return v.ToString();
			}
		}

		public override string ToString()
		{
			switch (kind)
			{
				case Kind.Undefined: return "undefined";
				case Kind.Null: return "null";
				case Kind.Bool: return num != 0 ? "true" : "false";
				case Kind.Number: return num.ToString(CultureInfo.InvariantCulture);
				case Kind.String: return str;
				default: return path;
			}
		}

		// Drops the windows of all movies (a new game in the same process).
		internal static void Reset()
		{
			windows.Clear();
			Journal.Clear();
			made = 0;
		}
	}
}
