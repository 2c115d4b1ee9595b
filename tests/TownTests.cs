/*
 * Drives the resort game as a child process through text commands in xUnit facts about town shops,
 * repaired cars, tourists and trash, then checks the save files left behind. Saved(int, ...)
 * prepares a save folder by running the game once and rewriting the player, items and entities
 * JSON strings inside Resort.json. Game starts the process on that folder and feeds commands; ids
 * read from its output with Id are typed back into later commands. Save checks through Play.Count,
 * Assets or Saved(dir, asset) come after the using block, once Dispose has sent quit and waited
 * for exit. Most facts open a second Game on the same folder to see what survives a restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class TownTests
{
	// A started game fed one line at a time, so that ids it prints can be typed back.
	class Game : IDisposable
	{
		/// <summary>
		/// The game process: stdout is read line by line by Until, while stderr is drained by an
		/// empty async handler so a full error pipe cannot stall the game.
		/// </summary>
		Process p;
		/// <summary>
		/// Output printed before the "ready" line at start-up, where tests find ids of entities
		/// created on load.
		/// </summary>
		public string Said;

		public Game(string dir)
		{
			p = Play.Start(dir);
			p.ErrorDataReceived += (s, e) => { };
			p.BeginErrorReadLine();
			Said = Until("ready");
		}

		/// <summary>
		/// Gathers stdout lines up to, but not including, the first line equal to mark; if the
		/// stream ends first, it returns what was read.
		/// </summary>
		string Until(string mark)
		{
			StringBuilder b = new StringBuilder();
			string l;
			while ((l = p.StandardOutput.ReadLine()) != null && l != mark) b.AppendLine(l);
			return b.ToString();
		}

		/// <summary>
		/// Every line is followed by "wait 0", and reading stops at its echo "&gt; wait 0", so each
		/// command's output is collected before the next is sent; the result joins the output of
		/// all lines in order.
		/// </summary>
		public string Do(params string[] lines)
		{
			StringBuilder b = new StringBuilder();
			foreach (string l in lines)
			{
				p.StandardInput.WriteLine(l);
				p.StandardInput.WriteLine("wait 0");
				b.Append(Until("> wait 0"));
			}
			return b.ToString();
		}

		// Runs 2-second waits until the pattern shows; its first group, or null after the limit.
		public string WaitFor(string pattern, int seconds)
		{
			// The limit is rounded up to whole waits, so 60 seconds gives 30 waits (t = 0, 2, ...
			// 58) and 5 seconds gives 3; each wait's output is matched on its own, not added up.
			for (int t = 0; t < seconds; t += 2)
			{
				Match m = Regex.Match(Do("wait 2"), pattern);
				if (m.Success) return m.Groups[1].Value;
			}
			return null;
		}

		/// <summary>
		/// Sends quit, closes input and reads stdout to its end so the process cannot block on a
		/// full pipe, then waits up to 60 seconds.
		/// </summary>
		public void Dispose()
		{
			p.StandardInput.WriteLine("quit");
			p.StandardInput.Close();
			p.StandardOutput.ReadToEnd();
			p.WaitForExit(60000);
			p.Dispose();
		}
	}

	// The first group of the pattern's last match.
	static string Id(string said, string pattern)
	{
		// Fails with the pattern as message when nothing matches; the last match is taken so the
		// newest id wins when output names several.
		MatchCollection m = Regex.Matches(said, pattern);
		Assert.True(m.Count > 0, pattern);
		return m[m.Count - 1].Groups[1].Value;
	}

	// The goods flying to a car: the last drop carries the id of the trip waiting for them.
	const string Trip = @"InterfaceMC\.drop\(.*, (\d+)\)";

	// A game past the tutorial saved at that level, with goods to trade; lastLog that many days ago, town blocks owned.
	static string Saved(int level, int daysAgo = 0, int town = 0)
	{
		string dir = Play.NewSaveDir();
		// A first run stops the tutorial and quits, leaving a Resort.json to edit.
		Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		// Player, items and entities are JSON strings nested in the outer object, so each is
		// parsed, edited and written back as a string.
		JsonObject player = JsonNode.Parse((string)save["player"]).AsObject();
		player["lvl"] = level;
		player["exp"] = 0;
		// Date only, e.g. daysAgo 2 gives the date two days before today.
		player["lastLog"] = DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd");
		save["player"] = player.ToJsonString();
		JsonObject items = JsonNode.Parse((string)save["items"]).AsObject();
		items["coin"] = 2000;
		items["apple"] = 5;
		items["egg"] = 5;
		items["bread"] = 5;
		items["coconut"] = 3;
		save["items"] = items.ToJsonString();
		JsonArray ents = JsonNode.Parse((string)save["entities"]).AsArray();
		// Only objects with a farm property get a town, stored as a string; town 0 leaves every
		// entity as it was.
		foreach (JsonNode e in ents)
			if (e is JsonObject && e["farm"] != null && town > 0) e["town"] = town.ToString();
		save["entities"] = ents.ToJsonString();
		File.WriteAllText(file, save.ToJsonString());
		return dir;
	}

	/// <summary>
	/// Counts entity objects in the saved entities part whose asset equals the given name; other
	/// array items are skipped.
	/// </summary>
	static int Assets(string dir, string asset)
	{
		int n = 0;
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
		{
			JsonElement a;
			if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("asset", out a) && a.GetString() == asset) n++;
		}
		return n;
	}

	/// <summary>
	/// JSON text of the first saved entity with that asset, or null when none has it.
	/// </summary>
	static string Saved(string dir, string asset)
	{
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
		{
			JsonElement a;
			if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("asset", out a) && a.GetString() == asset) return e.ToString();
		}
		return null;
	}

	[Fact]
	public void TownShopFillsHiresTradesAndCollects()
	{
		// Level 4, last login today, farm entities put in town 1.
		string dir = Saved(4, 0, 1);
		using (Game g = new Game(dir))
		{
			string a = Id(g.Do("ui ShopDrag sh_playground", "map DropBuilding 400 400"), @"sh_playground#-50\.objectID = (\d+)");
			string b = Id(g.Do("ui ShopDrag sh_bakery", "map DropBuilding -400 400"), @"sh_bakery#-50\.objectID = (\d+)");
			string said = g.Do("map TapObject " + a, "ui DragItem storage apple", "ui OnMenuDrop " + a, "ui DragItem storage apple",
				"ui OnMenuDrop " + a, "ui DragItem storage egg", "ui OnMenuDrop " + a, "ui DragItem storage egg", "ui OnMenuDrop " + a);
			// Two apples and two eggs dropped so far.
			Assert.Contains("CityShopInstance.txtCar.text = \"4/5\"", said);
			said = g.Do("ui ShopRemove egg");
			Assert.Contains("CityShopInstance.txtCar.text = \"3/5\"", said);
			Assert.Contains("CityShopInstance.txtTime.text = \"15 мин\"", said);
			Assert.Contains("FriendsInstance.open()", g.Do("ui ShopClose " + a));	// no seller yet: the friends list
			g.Do("ui callFriend false James");
			// James runs the bakery too: his second job costs rubies
			g.Do("map TapObject " + b, "ui DragItem storage bread", "ui OnMenuDrop " + b, "ui ShopClose " + b, "ui callFriend false James");
			// Reopening and closing the shop sends the goods; Trip takes the trip id from the last
			// drop for DropReached.
			said = g.Do("map TapObject " + a, "ui ShopClose " + a, "wait 1");
			Assert.Contains("car_delivery1#", g.Do("ui DropReached 2 1 " + Id(said, Trip)));	// the van drives
		}
		using (Game g = new Game(dir))	// the trade runs on after a restart, its timer part done
		{
			string a = Id(g.Said, @"CreateEntity\(""sh_playground"", (\d+)\)");
			Assert.Matches(@"TimerInstance\.fltTimer = \d", g.Do("map TapObject " + a));
			Assert.Contains("bubble(1, 1)", g.Do("ui Boost " + a));
			Assert.Contains("countMoney, -2, 13, 0)", g.Do("map TapObject " + a));
		}
		// The 2000 coins from Saved, less 150 and 200, plus the 13 shown by countMoney.
		Assert.Equal(2000 - 150 - 200 + 13, Play.Count(dir, "coin"));
		Assert.Equal(25 - 15 - 3, Play.Count(dir, "ruby"));
		// Apples 5 - 2; eggs 5 - 2 + 1 taken back by ShopRemove.
		Assert.Equal(3, Play.Count(dir, "apple"));
		Assert.Equal(4, Play.Count(dir, "egg"));
		Assert.Contains("\"worker\":\"James\"", Saved(dir, "sh_playground"));
		Assert.Contains("\"worker\":\"James\"", Saved(dir, "sh_bakery"));
	}

	[Fact]
	public void ShopOrderKeepsToItsGoodsAndTheVan()
	{
		// Level 3, with no town set on farm entities.
		string dir = Saved(3);
		using (Game g = new Game(dir))
		{
			string a = Id(g.Do("ui ShopDrag sh_playground", "map DropBuilding 400 400"), @"sh_playground#-50\.objectID = (\d+)");
			Assert.DoesNotContain("FriendsInstance.open()", g.Do("ui ShopClose " + a));	// empty order: no trade
			string said = g.Do("map TapObject " + a, "ui DragItem storage bread", "ui OnMenuDrop " + a);
			Assert.Contains("RepairInstance.open()", said);	// not its good: the van's upgrade instead
			said = g.Do("map TapObject " + a);
			// Only the output of the fifth egg is kept, which shows the van full at 5/5.
			for (int i = 0; i < 5; i++) said = g.Do("ui DragItem storage egg", "ui OnMenuDrop " + a);
			Assert.Contains("txtCar.text = \"5/5\"", said);
			said = g.Do("ui DragItem storage apple", "ui OnMenuDrop " + a);
			Assert.Contains("RepairInstance.txtName.text = \"Фургон\"", said);	// van full
		}
		using (Game g = new Game(dir))	// the order not yet traded comes back as it was, nothing to collect, and can still be changed
		{
			Assert.Contains("txtCar.text = \"5/5\"", g.Do("map TapObject " + Id(g.Said, @"CreateEntity\(""sh_playground"", (\d+)\)")));
			Assert.Contains("txtCar.text = \"4/5\"", g.Do("ui ShopRemove egg"));
		}
		Assert.Contains("\"egg\":\"4\"", Saved(dir, "sh_playground"));	// the changed order is saved
		// Only 150 coins spent, and with no trade the eggs in storage are back at 5.
		Assert.Equal(2000 - 150, Play.Count(dir, "coin"));
		Assert.Equal(5, Play.Count(dir, "egg"));
	}

	[Fact]
	public void CarIsRepairedThenTrades()
	{
		Assert.Contains("Нужен уровень 3", Play.Run(Play.NewSaveDir(), "ui StopTutor true", "wait 1", "map TapObject 24", "quit"));	// the fruit car, at level 1
		string dir = Saved(3);
		using (Game g = new Game(dir))
		{
			string fruit = Id(g.Said, @"CreateEntity\(""car_fruit0"", (\d+)\)");
			Assert.Contains("RepairInstance.open()", g.Do("map TapObject " + fruit));
			Assert.Contains("className = \"car_fruit1\"", g.Do("ui TryRepair true"));
			Assert.Contains("txtCar.text = \"0/3\"", g.Do("map TapObject " + fruit));
			string said = g.Do("ui DragItem storage apple", "ui OnMenuDrop " + fruit, "ui ShopClose " + fruit);
			g.Do("ui DropReached 2 1 " + Id(said, Trip), "ui Boost " + fruit);
			// Up to 30 waits; the group is the literal 1, so a non-null result only means the
			// bubble showed.
			Assert.NotNull(g.WaitFor(@"car_fruit0#\d+\.bubble\((1), 1\)", 60));	// back, waits to be collected
			Assert.Contains("countMoney, -2, 4, 0)", g.Do("map TapObject " + fruit));
		}
		Assert.Equal(3, Play.Count(dir, "plank"));
		Assert.Equal(1, Play.Count(dir, "nail"));
		Assert.Equal(4, Play.Count(dir, "apple"));
		// 2000 plus the 4 collected.
		Assert.Equal(2004, Play.Count(dir, "coin"));
		Assert.Equal(24, Play.Count(dir, "ruby"));
		Assert.Contains("\"fru\":{\"lev\":\"1\"}", Play.Part(dir, "entities").ToString());
	}

	[Fact]
	public void TouristPaysForTheGoodAsked()
	{
		string dir = Saved(1);	// at level 1 tourists ask coconuts only
		using (Game g = new Game(dir))
		{
			// Up to 120 seconds, 60 waits, for a mob playing "hungry"; its id is the first group.
			string mob = g.WaitFor(@"mob_\w+#(\d+)\.playAnim\(""hungry""", 120);
			Assert.NotNull(mob);
			// An apple is not the good asked, so no coin sound.
			Assert.DoesNotContain("Sound coin", g.Do("ui DragItem storage apple", "map DropItem " + mob));
			string said = g.Do("ui DragItem storage coconut", "map DropItem " + mob, "wait 2");
			Assert.Contains("#" + mob + ".bubble(1, 1)", said);	// thanks, and leaves
			Assert.Contains("#" + mob + ".playAnim(\"moveLeft\", true)", said);
		}
		// 2000 + 3 paid, one coconut of 3 given, apples untouched.
		Assert.Equal(2003, Play.Count(dir, "coin"));
		Assert.Equal(2, Play.Count(dir, "coconut"));
		Assert.Equal(5, Play.Count(dir, "apple"));
	}

	[Fact]
	public void MissedDaysLeaveTrashTheRakeClears()
	{
		// Level 1, last login two days ago.
		string dir = Saved(1, 2);
		using (Game g = new Game(dir))
		{
			string trash = Id(g.Said, @"CreateEntity\(""tr_trash"", (\d+)\)");
			Assert.Contains("txtMagic.text = \"2(-1)\"", g.Said);	// one tourist less
			string before = g.Do("map GetViewPortOffset");
			g.Do("ui TrashFocus true", "wait 1");
			// TrashFocus moved the viewport.
			Assert.NotEqual(before, g.Do("map GetViewPortOffset"));
			g.Do("map TapObject " + trash, "ui DragItem tr_ cut_saw", "map DropItem " + trash);	// wrong tool
			// The wrong tool leaves one saw in the save.
			Assert.Equal(1, Play.Count(dir, "saw"));
			string said = g.Do("ui DragItem tr_ cut_rake", "map DropItem " + trash, "wait 3");
			Assert.Contains("DestroyEntity(MainMC.tr_trash#" + trash + ")", said);
			Assert.Contains("txtMagic.text = \"3\"", said);
		}
		Assert.Equal(0, Play.Count(dir, "rake"));
		Assert.Equal(0, Assets(dir, "tr_trash"));
	}

	[Fact]
	public void TrashKeepsToTheLevelLimitAndAWeekAwayClearsIt()
	{
		string dir = Saved(1, 2);
		// A plain start and quit at two days away leaves one trash entity.
		Play.Run(dir, "quit");
		Assert.Equal(1, Assets(dir, "tr_trash"));
		// Each pass sets the last login that many days back and restarts: 2 days keeps the single
		// trash, 8 days clears it.
		foreach (int days in new int[] { 2, 8 })
		{
			string file = Path.Combine(dir, "Resort.json");
			JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
			JsonObject player = JsonNode.Parse((string)save["player"]).AsObject();
			player["lastLog"] = DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd");
			save["player"] = player.ToJsonString();
			File.WriteAllText(file, save.ToJsonString());
			Play.Run(dir, "quit");
			Assert.Equal(days == 2 ? 1 : 0, Assets(dir, "tr_trash"));	// level 1 allows one
		}
	}
}
