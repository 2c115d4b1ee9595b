/*
 * Drives the game with typed command lines against a save folder, then checks both the printed
 * text and the saved JSON. After cuts the printed text down to what followed one typed command.
 * SavedGame makes a save past the tutorial and edits its items, and optionally its level, before a
 * test plays on it. Bed and Beds read the saved entities to find or count beds by asset and cell.
 * Each test starts from its own new save folder, so tests share no save state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

public class BuildTests
{
	// What the game printed in answer to one typed line.
	static string After(string said, string line)
	{
		// The typed line is looked for as "> " plus the line plus a newline; the assert fails the
		// test at once if the command was never echoed.
		int i = said.IndexOf("> " + line + "\n");
		Assert.True(i >= 0, "no line " + line);
		// Skips the two prompt characters and the newline: for said "> a\nx\n> b\n" and line "a",
		// i is 0 and rest starts at 0 + 1 + 3 = 4, giving "x\n> b\n".
		string rest = said.Substring(i + line.Length + 3);
		int j = rest.IndexOf("\n> ");
		// The answer ends at the next prompt, so the example gives "x"; for the last command,
		// everything to the end is returned.
		return j < 0 ? rest : rest.Substring(0, j);
	}

	// A saved game past the tutorial, with its items changed (and its level, if given).
	static string SavedGame(Action<JsonObject> items, int level = 0)
	{
		string dir = Play.NewSaveDir();
		// Stopping the tutorial, waiting and quitting writes Resort.json, which the lines below
		// rewrite.
		Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		// The items are stored as a JSON string inside the save, so they are parsed a second time
		// here and written back as a string.
		JsonObject it = JsonNode.Parse((string)save["items"]).AsObject();
		items(it);
		save["items"] = it.ToJsonString();
		// The default level 0 leaves the player part as saved.
		if (level > 0)
		{
			JsonObject pl = JsonNode.Parse((string)save["player"]).AsObject();
			pl["lvl"] = level;
			save["player"] = pl.ToJsonString();
		}
		File.WriteAllText(file, save.ToJsonString());
		return dir;
	}

	static JsonElement Bed(string dir, int x, int y)
	{
		// Positions are saved as strings, so the cell is compared as text; First throws when no
		// bed stands at that cell.
		return Play.Part(dir, "entities").EnumerateArray().First(e => e.TryGetProperty("asset", out var a) &&
			a.GetString() == "gb_empty" && e.GetProperty("posX").GetString() == x.ToString() && e.GetProperty("posY").GetString() == y.ToString());
	}

	static int Beds(string dir)
	{
		// Counts every bed by asset, whatever it is growing.
		return Play.Part(dir, "entities").EnumerateArray().Count(e => e.TryGetProperty("asset", out var a) && a.GetString() == "gb_empty");
	}

	[Fact]
	public void BuildBedFromShop()
	{
		string dir = Play.NewSaveDir();
		string said = Play.Run(dir, "ui StopTutor true", "wait 1", "ui ShopDrag gb_empty", "map DragMove 480 80", "map DropBuilding 480 80", "quit");
		Assert.Contains("ShopInstance.close()", After(said, "ui ShopDrag gb_empty"));
		// the 4th bed: 10 coins, half dearer for each of the 3 standing
		Assert.Equal(275, Play.Count(dir, "coin"));
		Assert.Equal("empty", Bed(dir, 6, 1).GetProperty("state").GetString());

		// level 4 with no bakery, four apple trees (the most allowed), the first with its last fruit left
		dir = SavedGame(i => { }, 4);
		// The entities part is also a JSON string and is edited the same way as the items in
		// SavedGame.
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		JsonArray ents = JsonNode.Parse((string)save["entities"]).AsArray();
		ents.Remove(ents.First(e => (string)e["asset"] == "pro_pech"));
		ents.First(e => (string)e["asset"] == "tr_apple")["drop"] = "2";
		foreach (int x in new[] { 22, 24, 26 }) ents.Add(JsonNode.Parse("{\"asset\":\"tr_apple\",\"posX\":\"" + x + "\",\"posY\":\"2\"}"));
		save["entities"] = ents.ToJsonString();
		File.WriteAllText(file, save.ToJsonString());
		// Harvesting the tree and switching language away and back makes the shop list print its
		// names again.
		said = Play.Run(dir, "ui DragItem tr_ harvest", "map DropItem 30", "ui changeLang 2", "ui changeLang 1", "quit");
		Assert.Contains("ShopInstance.dataProvider[2].txtName = \"Bakery shop\"", said);	// locked, sorted by the level of the bakery it needs
		Assert.Matches("ShopInstance\\.dataProvider\\[\\d\\]\\.txtName = \"Яблоня\"", said);	// picked bare: one more may be planted, the shop shows it again
	}

	[Fact]
	public void BadSpotPutsBackAndTooFewCoinsBuysWithRubies()
	{
		// Five coins are too few for a fourth bed, which brings up the rebuy window on the last
		// drop.
		string dir = SavedGame(i => i["coin"] = 5);
		string said = Play.Run(dir, "ui ShopDrag gb_empty", "map DropBuilding 640 -160",
			"ui ShopDrag gb_empty", "map DropBuilding 2400 0",
			"ui ShopDrag gb_empty", "map DropBuilding 480 80", "ui NABuy true", "quit");
		foreach (string drop in new[] { "map DropBuilding 640 -160", "map DropBuilding 2400 0" })
		{
			string back = After(said, drop);
			Assert.Contains("DestroyEntity(MainMC.gb_empty#-50)", back);
			Assert.Contains("ShopInstance.open()", back);
			Assert.DoesNotContain("Rebuy", back);
		}
		string na = After(said, "map DropBuilding 480 80");
		Assert.Contains("RebuyInstance.txtButton.text = \"3\"", na); // (25 - 5) / 8 rubies
		Assert.Contains("RebuyInstance.open()", na);
		Assert.Equal(22, Play.Count(dir, "ruby"));
		Assert.Equal(0, Play.Count(dir, "coin"));
		// Only the drop at 480 80 placed a bed, at cell (6, 1).
		Assert.Equal(4, Beds(dir));
		Bed(dir, 6, 1);
	}

	[Fact]
	public void MoveBedToFreeCellsOnly()
	{
		string dir = Play.NewSaveDir();
		// Bed 27 moves first to the cells at 480 -320; 28 is then dropped on the same spot.
		Play.Run(dir, "ui StopTutor true", "wait 1", "map MoveStart 27", "map DropMoved 27 480 -320",
			"map MoveStart 28", "map DropMoved 28 480 -320", "quit");
		Assert.Equal("wheat", Bed(dir, 6, -4).GetProperty("state").GetString()); // 27 moved from (8,-2)
		Bed(dir, 10, -2); // 28: the cells were taken by 27, so it went back
		Assert.Equal(3, Beds(dir));
	}

	[Fact]
	public void PlantGrowHarvestWheat()
	{
		string dir = Play.NewSaveDir();
		string said = Play.Run(dir, "ui StopTutor true", "wait 1", "ui DragItem gb_ wheat", "map DropItem 29",
			"wait 62", "ui DragItem gb_ empty", "map DropItem 29", "wait 3", "quit");
		// Planting keeps the clip's name but changes its class to the wheat bed.
		Assert.Contains("gb_empty#29.className = \"gb_wheat\"", After(said, "map DropItem 29"));
		Assert.Contains("gb_empty#29.playAnim(\"ready\"", After(said, "wait 62"));
		Assert.Contains("ExpBarInstance.imgStar, -3, 2", After(said, "wait 3")); // 1 exp per wheat
		Assert.Equal(7, Play.Count(dir, "wheat")); // 6 - 1 + 2
		Assert.Equal("empty", Bed(dir, 12, -2).GetProperty("state").GetString());
	}

	[Fact]
	public void NoSeedOrFullStorageStopsTheBed()
	{
		// No wheat seed for the first bed; 75 eggs stand for full storage when harvesting the
		// second.
		string dir = SavedGame(i => { i.Remove("wheat"); i["egg"] = 75; });
		string said = Play.Run(dir, "ui DragItem gb_ wheat", "map DropItem 29", "ui DragItem gb_ empty", "map DropItem 27", "quit");
		Assert.Contains("RebuyInstance.open()", After(said, "map DropItem 29"));
		Assert.Contains("RepairInstance.open()", After(said, "map DropItem 27"));
		Assert.Equal("empty", Bed(dir, 12, -2).GetProperty("state").GetString());
		Assert.Equal("wheat", Bed(dir, 8, -2).GetProperty("state").GetString());
		Assert.Equal(75, Play.Count(dir, "egg"));
	}

	[Fact]
	public void BoostFreePaidAndNoRubies()
	{
		string dir = SavedGame(i => i["ruby"] = 1, 2); // corn grows from level 2, for 2 minutes
		string said = Play.Run(dir, "ui DragItem gb_ empty", "map DropItem 27", "map DropItem 28", "wait 3",
			"ui DragItem gb_ wheat", "map DropItem 29", "ui Boost 29",
			"ui DragItem gb_ corn", "map DropItem 27", "wait 4", "ui Boost 27", // saved growing, then boosted
			"map DropItem 28", "ui Boost 28", "quit");
		Assert.Contains("gb_empty#29.playAnim(\"ready\"", After(said, "ui Boost 29")); // 1 minute: free
		Assert.Contains("countRuby.text = \"0\"", After(said, "ui Boost 27"));
		Assert.Contains("gb_empty#27.playAnim(\"ready\"", After(said, "ui Boost 27"));
		Assert.Contains("BankInstance.open()", After(said, "ui Boost 28"));
		// The boost of 28 failed with no rubies left, so its timer still runs.
		Assert.Equal("wheat", Bed(dir, 12, -2).GetProperty("state").GetString());
		Assert.Equal("-1", Bed(dir, 8, -2).GetProperty("timer").GetString());
		Assert.NotEqual("-1", Bed(dir, 10, -2).GetProperty("timer").GetString()); // still growing
		Assert.Equal(0, Play.Count(dir, "ruby"));
	}
}
