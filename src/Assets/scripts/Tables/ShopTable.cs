using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// One building of the game shop as it stands for the player now (see ShopTable.getTypes).
public class ShopType
{
	public string name;
	public pageIDs page;
	public int price;                   // coin price of the first one
	public int mult;                    // how many the player has: each makes the next one half the price dearer
	public disableType disabled = disableType.ENABLED;
	public string blocker;              // the building still needed, when NEEDENTITY
	public int levelNeeded;             // the level it opens at; when NEEDLEVEL, the level that allows one more
	public int phantomMax;              // the highest count already standing minus one, so "have/max" never reads below "have"
	// name -> (count the player has, y): for the building itself y is the last count at which one more may be built,
	// for a needed building y is the count it must reach
	public Dictionary<string, Vector2> myConditions = new Dictionary<string, Vector2>();
}

// The shop table (shop.txt): a header line naming the columns, then one line per building and level:
//   name  page  level  price  time  max  need
// page: PLANT, PET, CRAFT, SHOP or DECOR; level: the level the line holds from; price: coins; time: seconds to build;
// max: how many may stand from that level (empty: no limit); need: buildings wanted first, "name:count,name:count".
// A building's first line opens it; later lines of the same name raise its limit (or change price, time) at their level.
public static class ShopTable
{
	class ShopLine
	{
		public pageIDs page;
		public int level, price, time, max;
		public ItemStack[] need;
	}

	/// <summary>
	/// Building name maps to its lines, sorted by level after Load. Index 0 is the line that opens
	/// the building.
	/// </summary>
	static Dictionary<string, List<ShopLine>> lines = new Dictionary<string, List<ShopLine>>();

	public static void Load()
	{
		lines.Clear();
		Table table = Tables.GetTable("shop");
		Hashtable cols = null;
		foreach (string line in table.lines)
		{
			if (line.Trim() == string.Empty)
				continue;
			string[] row = line.Split('\t');
			// The first non-blank line is the header. Column names are trimmed and lower-cased, so
			// header case does not matter.
			if (cols == null)
			{
				cols = new Hashtable();
				for (int i = 0; i < row.Length; i++)
					cols[row[i].Trim().ToLower()] = i;
				continue;
			}
			string name = TableBase.GetCell(row, cols["name"]).Trim();
			if (name == string.Empty)
				continue;
			ShopLine sl = new ShopLine();
			sl.level = TableBase.GetInt(row, cols["level"], 1);
			sl.price = TableBase.GetInt(row, cols["price"]);
			sl.time = TableBase.GetInt(row, cols["time"]);
			sl.max = TableBase.GetInt(row, cols["max"]);
			sl.need = TableBase.GetPrice(TableBase.GetCell(row, cols["need"]));
			if (!lines.ContainsKey(name))
			{
				// The page is parsed only from the name's first line in file order. Later lines
				// inherit it. The parse ignores case and throws on a name that is not a pageIDs
				// value.
				sl.page = (pageIDs)Enum.Parse(typeof(pageIDs), TableBase.GetCell(row, cols["page"], "PLANT"), true);
				lines[name] = new List<ShopLine>();
			}
			else
				sl.page = lines[name][0].page;
			lines[name].Add(sl);
		}
		foreach (List<ShopLine> list in lines.Values)
			list.Sort(delegate(ShopLine a, ShopLine b) { return a.level.CompareTo(b.level); });
	}

	// The line in force at that level: null before the building opens.
	static ShopLine current(string name, int level)
	{
		List<ShopLine> list;
		if (!lines.TryGetValue(name, out list))
			return null;
		ShopLine res = null;
		// The last line whose level is at or below the given level.
		foreach (ShopLine sl in list)
			if (sl.level <= level)
				res = sl;
		return res;
	}

	/// <summary>
	/// Before the building opens, this falls back to its first line, so the price and time can
	/// still be shown.
	/// </summary>
	static ShopLine currentOrFirst(string name)
	{
		ShopLine sl = current(name, Player.instance.level);
		if (sl == null && lines.ContainsKey(name))
			sl = lines[name][0];
		return sl;
	}

	static int owned(Dictionary<string, int> counts, string name)
	{
		int n;
		return counts.TryGetValue(name, out n) ? n : 0;
	}

	public static int getMinLevel(string name)
	{
		return lines.ContainsKey(name) ? lines[name][0].level : 0;
	}

	// Coins for the next one: half the price dearer for each one standing.
	public static int getPrice(string name)
	{
		ShopLine sl = currentOrFirst(name);
		if (sl == null)
			return 0;
		// Example: price 100 with 3 owned gives 100 * 2.5 = 250. Price 15 with 1 owned gives 22.5,
		// which rounds to 22.
		return Mathf.RoundToInt(sl.price * (1 + 0.5f * owned(PlayerEntities.getEntityCount(), name)));
	}

	// Seconds the next one takes to build (0: at once).
	public static int getTime(string name)
	{
		ShopLine sl = currentOrFirst(name);
		return sl == null ? 0 : sl.time;
	}

	// What a level opens: a new building -> 0, a raised limit -> how many more may stand.
	public static Dictionary<string, int> nowAvail(int level)
	{
		Dictionary<string, int> res = new Dictionary<string, int>();
		foreach (KeyValuePair<string, List<ShopLine>> kvp in lines)
		{
			for (int i = 0; i < kvp.Value.Count; i++)
			{
				if (kvp.Value[i].level != level)
					continue;
				if (i == 0)
					res[kvp.Key] = 0;
				else if (kvp.Value[i].max > kvp.Value[i - 1].max && kvp.Value[i - 1].max > 0)
					res[kvp.Key] = kvp.Value[i].max - kvp.Value[i - 1].max;
			}
		}
		return res;
	}

	// Every building of the shop as it stands with these counts (name -> count) at the player's level.
	public static Dictionary<string, ShopType> getTypes(Dictionary<string, int> counts)
	{
		int level = Player.instance.level;
		Dictionary<string, ShopType> res = new Dictionary<string, ShopType>();
		foreach (KeyValuePair<string, List<ShopLine>> kvp in lines)
		{
			ShopType t = new ShopType();
			t.name = kvp.Key;
			t.page = kvp.Value[0].page;
			t.levelNeeded = kvp.Value[0].level;
			int have = owned(counts, t.name);
			t.mult = have;
			// Example: having 3 gives 2.
			t.phantomMax = Mathf.Max(0, have - 1);
			res[t.name] = t;

			ShopLine sl = current(t.name, level);
			// Not open yet. levelNeeded already holds the opening level from the first line.
			if (sl == null)
			{
				t.price = kvp.Value[0].price;
				t.disabled = disableType.NEEDLEVEL;
				continue;
			}
			t.price = sl.price;

			// Every need is recorded, but only the first unmet one becomes the blocker.
			foreach (ItemStack need in sl.need)
			{
				int got = owned(counts, need.typeName);
				t.myConditions[need.typeName] = new Vector2(got, need.count);
				// A blocker found earlier wins, so one reason is shown at a time.
				if (got < need.count && t.disabled == disableType.ENABLED)
				{
					t.disabled = disableType.NEEDENTITY;
					t.blocker = need.typeName;
				}
			}

			if (sl.max > 0)
			{
				t.myConditions[t.name] = new Vector2(have, sl.max - 1);
				if (have >= sl.max && t.disabled == disableType.ENABLED)
				{
					t.disabled = disableType.MAXCOUNT;
					// At the limit, look for a later level that allows more, or has no limit.
					// Example: max 2 from level 1 and max 4 from level 5, with 2 owned at level 3,
					// gives NEEDLEVEL with level 5. Otherwise it stays MAXCOUNT.
					foreach (ShopLine next in kvp.Value)
					{
						if (next.level > level && (next.max > have || next.max == 0))
						{
							t.disabled = disableType.NEEDLEVEL;
							t.levelNeeded = next.level;
							break;
						}
					}
				}
			}
		}
		return res;
	}
}
