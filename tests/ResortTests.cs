using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

// Resort jobs: harbor, hotel, decor, land. Premade: hotel -2, port -4, sale sign -7.
public class ResortTests
{
	// A game the game saved after the tutorial (first lines run in it), then edited as a later day's save would be.
	static string Saved(out string said, Action<JsonObject, JsonObject, JsonObject> edit, params string[] first)
	{
		string dir = Play.NewSaveDir();
		// The array holds the two tutorial lines, then the given lines, then quit: first.Length +
		// 3 in all.
		string[] lines = new string[first.Length + 3];
		lines[0] = "ui StopTutor true";
		lines[1] = "wait 1";
		first.CopyTo(lines, 2);
		lines[lines.Length - 1] = "quit";
		said = Play.Run(dir, lines);
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		JsonObject player = JsonNode.Parse((string)save["player"]).AsObject();
		JsonObject items = JsonNode.Parse((string)save["items"]).AsObject();
		JsonArray ents = JsonNode.Parse((string)save["entities"]).AsArray();
		JsonObject land = null;
		// The land entity is the one carrying "farm". When none exists, land stays null and an
		// edit that touches it throws.
		foreach (JsonNode e in ents)
			if (e is JsonObject && e["farm"] != null) land = e.AsObject();
		edit(player, items, land);
		// The edited parts go back as JSON strings, since the save nests each part that way.
		save["player"] = player.ToJsonString();
		save["items"] = items.ToJsonString();
		save["entities"] = ents.ToJsonString();
		File.WriteAllText(file, save.ToJsonString());
		return dir;
	}

	// Like Play.Run, but a line "tap REGEX" waits for REGEX in what the game prints and taps the id it captured.
	static string Drive(string dir, params string[] lines)
	{
		StringBuilder output = new StringBuilder();
		using (Process p = Play.Start(dir))
		{
			var err = p.StandardError.ReadToEndAsync();
			foreach (string l in lines)
			{
				if (!l.StartsWith("tap "))
				{
					p.StandardInput.WriteLine(l);
					continue;
				}
				Regex rx = new Regex(l.Substring(4));
				string id = null;
				while (id == null)
				{
					// Output is read one line at a time while the game keeps running, so the id
					// can be tapped in the same process that printed it.
					var next = p.StandardOutput.ReadLineAsync();
					// A line that never appears, or output that ends, leaves id null. The tap is
					// then written with an empty id, and the run goes on without failing here.
					if (!next.Wait(60000) || next.Result == null) break; // never printed: the tap goes nowhere
					string s = next.Result;
					// Lines read while waiting are kept, so the returned text still holds
					// everything the game printed.
					output.AppendLine(s);
					Match m = rx.Match(s);
					if (m.Success) id = m.Groups[1].Value;
				}
				p.StandardInput.WriteLine("map TapObject " + id);
			}
			p.StandardInput.Close();
			output.Append(p.StandardOutput.ReadToEnd());
			p.WaitForExit(120000);
			return output + err.Result;
		}
	}

	static JsonElement Land(string dir)
	{
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
			if (e.TryGetProperty("farm", out _)) return e;
		return default;
	}

	[Fact]
	public void ShipWhoseTimerRanOutComesOnATapAndItsTouristsPayTheHotelRate()
	{
		// Hotel level 1: 10 coins and 1 exp a tourist; the ship's timer ran out while the game was closed.
		string dir = Saved(out _, (player, items, land) => {
			// Ticks / 10000000 is whole seconds, the scale the save's "ship" value uses.
			// Subtracting 10 puts the deadline 10 seconds in the past.
			player["ship"] = (DateTime.Now.Ticks / 10000000 - 10).ToString();
			land["hotel"] = "1";
		});
		int coins = Play.Count(dir, "coin"), exp = Play.Part(dir, "player").GetProperty("exp").GetInt32();
		string s = Play.Run(dir, "map TapObject -4", "map TapObject -4", "wait 4", "map TapObject -4", "quit");
		Assert.Contains("MainMC.Port#-4.bubble(-1, 1)", s);            // sent
		Assert.Contains("To be continued", s);                          // tapped again on its way: nothing
		Assert.Contains("MainMC.Ship#-5.playAnim(\"p_stay\", false)", s); // docked, tourists walk off
		// The countdown must read 1:40 to 1:59, which leaves slack for the seconds the run took.
		Assert.Matches("PortInstance.txtComment.text = \"1:[45]\\d\"", s); // countdown to its leaving
		Assert.Contains("InterfaceMC.PortInstance.open()", s);
		// Three walkers at the level 1 rate of 10 coins each gives 30.
		Assert.Equal(coins + 3 * 10, Play.Count(dir, "coin"));             // 3 walkers
		Assert.Equal(exp + 3, Play.Part(dir, "player").GetProperty("exp").GetInt32());
		// Once docked, the ship's time is pushed more than 100 seconds past now.
		Assert.True(long.Parse(Play.Part(dir, "player").GetProperty("ship").GetString()) > DateTime.Now.Ticks / 10000000 + 100);
	}

	[Fact]
	public void WhenTheTimerRunsOutInPlayTheTouristsBoardUnpaidAndTheShipLeaves()
	{
		string dir = Saved(out _, (player, items, land) => {
			// Two seconds ahead, so the timer runs out during the "wait 60" below rather than
			// while the game is closed.
			player["ship"] = (DateTime.Now.Ticks / 10000000 + 2).ToString();
		});
		int coins = Play.Count(dir, "coin");
		string s = Play.Run(dir, "wait 60", "map TapObject -4", "quit");
		Assert.Matches("MainMC.DestroyEntity\\(MainMC.mob_\\w+#-5\\)", s);   // boarded
		Assert.Contains("MainMC.Ship#-5.playAnim(\"p_move\", true)", s);
		int away = s.IndexOf("MainMC.Port#-4.bubble(3, 1)");               // gone: the port offers the next ship
		// bubble(3, 1) marks the ship gone. The later tap must then send the next ship, after that
		// mark.
		Assert.True(away > 0 && s.IndexOf("MainMC.Port#-4.bubble(-1, 1)", away) > away);
		Assert.Equal(coins, Play.Count(dir, "coin"));
	}

	[Fact]
	public void HotelUpgradesFromLevel3WithItsPartsAndRaisesTheRoomRate()
	{
		// At level 1 the window says the level it needs and the upgrade does nothing.
		string dir = Saved(out string said, (player, items, land) => { player["lvl"] = 3; player["exp"] = 0; items["nail"] = 0; },
			"map TapObject -2", "ui TryRepair true");
		Assert.Contains("HotelInstance.txtText.text = \"Улучшение с уровня 3\"", said);
		Assert.Contains("HotelInstance.txtCoin.text = \"5\"", said);
		Assert.False(Land(dir).TryGetProperty("hotel", out _));
		// Level 3 without the nail: the missing part is offered for rubies, then the upgrade goes on.
		string s = Play.Run(dir, "map TapObject -2", "ui TryRepair true", "ui NABuy true", "map TapObject -2", "ui TryRepair true", "quit");
		Assert.Contains("HotelInstance.txtButton.text = \"Улучшить\"", s);
		Assert.Contains("InterfaceMC.RebuyInstance.open()", s);
		Assert.Contains("MainMC.Hotel#-2.playAnim(\"stage1\")", s);
		Assert.Contains("MainMC.CreateEntity(\"fw_", s);
		Assert.Contains("HotelInstance.txtCoin.text = \"10\"", s);
		Assert.Contains("HotelInstance.txtText.text = \"Улучшение с уровня 5\"", s);
		// Level 1 means the second TryRepair went through. The last one asked for level 5 and
		// changed nothing.
		Assert.Equal("1", Land(dir).GetProperty("hotel").GetString());   // the last TryRepair (level 5 needed) did nothing
		Assert.Equal(2, Play.Count(dir, "plank"));
		Assert.Equal(0, Play.Count(dir, "nail"));
	}

	[Fact]
	public void DecorStandsAsASignOnItsSlotUntilBuiltAndAddsATourist()
	{
		string dir = Saved(out _, (player, items, land) => { player["lvl"] = 3; player["exp"] = 0; });
		int coins = Play.Count(dir, "coin");
		string s = Drive(dir, "ui ShopDrag dec_flowerbed", "map DropBuilding 2000 2000", // off its slot: back to the shop
			"ui ShopDrag dec_flowerbed", "map DropBuilding 440 840",                     // zero block's decor slot
			"tap dec_flowerbed#-50.objectID = (\\d+)", "ui TryRepair true",
			"ui DropReached -5 1 0", "quit");                                             // the movie: the ticket landed
		Assert.Contains("MainMC.DestroyEntity(MainMC.dec_flowerbed#-50)", s);
		Assert.Contains("MainMC.dec_flowerbed#-50.className = \"dec_sign\"", s);
		Assert.Contains("RepairInstance.txtText.text = \"Построить украшение\"", s);
		Assert.Contains("MainMC.dec_flowerbed#-50.className = \"dec_flowerbed\"", s);
		Assert.Contains("ExpBarInstance.txtMagic.text = \"4\"", s);   // 3 walkers + 1
		// Only the 20 coins for building are taken. Dropping it off its slot first costs nothing.
		Assert.Equal(coins - 20, Play.Count(dir, "coin"));
		Assert.Equal(3, Play.Count(dir, "plank"));
		Assert.Equal(2, Play.Count(dir, "rock"));
		bool found = false;
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
			if (e.TryGetProperty("asset", out JsonElement a) && a.GetString() == "dec_flowerbed")
			{
				found = true;
				Assert.Equal("0_1", e.GetProperty("slot").GetString());
				Assert.False(e.TryGetProperty("nob", out _));
			}
		Assert.True(found);
	}

	[Fact]
	public void LandIsBoughtForCoinsFromItsLevelAndTooFewCoinsOpenTheBank()
	{
		string dir = Saved(out string said, (player, items, land) => { player["lvl"] = 2; player["exp"] = 0; items["coin"] = 300; },
			"map TapObject -7", "ui BuyGround true");
		Assert.Contains("TerrainInstance.txtText.text = \"Нужен уровень 2\"", said);
		Assert.Equal("0", Land(dir).GetProperty("farm").GetString());
		Assert.False(Land(dir).TryGetProperty("town", out _));
		// Level 2, 300 coins: the farm block (200) through its fence sign, then the town block (300) is too dear.
		string s = Drive(dir, "tap CreateEntity\\(\"fn_x10s_\\w+\", (\\d+)\\)", "ui BuyGround false",
			"map TapObject -7", "ui BuyGround true", "quit");
		Assert.Contains("TerrainInstance.txtCoin.text = \"200\"", s);
		Assert.Contains("TerrainInstance.txtCoin.text = \"300\"", s);
		Assert.Contains("InterfaceMC.BankInstance.open()", s);
		Assert.Equal("1", Land(dir).GetProperty("farm").GetString());
		Assert.False(Land(dir).TryGetProperty("town", out _));
		// 300 less 200 for the farm block leaves 100, which is short of the town block's 300.
		Assert.Equal(100, Play.Count(dir, "coin"));
	}
}
