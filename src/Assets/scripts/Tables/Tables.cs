using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

// A text table: the whole text and its lines (tab-separated columns).
public class Table
{
	public string text;
	public string[] lines;

	public Table(string pText)
	{
		text = pText;
		// CRLF and lone CR both become LF. A trailing newline leaves an empty last line, which
		// readers skip.
		lines = pText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
	}
}

// The text tables shipped with the game (src/Assets/Resources/<name>.txt). Unity's build would read them
// with Resources.Load<TextAsset>(name); here they are the assembly's embedded resources.
public class Tables : MonoBehaviour
{
	public static Tables instance;
	static Dictionary<string, Table> tables = new Dictionary<string, Table>();
	/// <summary>
	/// Manifest name prefix of the shipped tables. A table's name is what lies between this prefix
	/// and ".txt".
	/// </summary>
	const string resourcePrefix = "EdenDays.src.Assets.Resources.";

	void Awake()
	{
		instance = this;
	}

	// Reads every table (again when reload), then the language in use.
	public void LoadTables(bool reload)
	{
		// tables is static, so one load serves every instance unless reload is set.
		if (tables.Count > 0 && !reload)
			return;
		tables.Clear();
		Assembly asm = typeof(Tables).Assembly;
		foreach (string res in asm.GetManifestResourceNames())
		{
			if (!res.StartsWith(resourcePrefix) || !res.EndsWith(".txt"))
				continue;
			// Strip the prefix and the 4 characters of ".txt":
			// "EdenDays.src.Assets.Resources.shop.txt" becomes "shop".
			string name = res.Substring(resourcePrefix.Length, res.Length - resourcePrefix.Length - 4);
			using (StreamReader reader = new StreamReader(asm.GetManifestResourceStream(res)))
				tables[name] = new Table(reader.ReadToEnd());
		}
		// Language reads the "language" table, so it must load after the tables.
		Language.doLoad();
	}

	// A table by file name without ".txt"; an empty one when it is not shipped.
	public static Table GetTable(string name)
	{
		Table t;
		if (tables.TryGetValue(name, out t))
			return t;
		Debug.LogError("Table not found: " + name);
		// Its text is empty, which Language.doLoad checks for. Its lines hold one empty string.
		return new Table(string.Empty);
	}
}
