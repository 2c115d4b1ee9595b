/*
 * Checks starting a game: a new game with its tutorial and starting goods, a quit that saves, and
 * a later start that restores the save. A further check covers timers that ran out while the game
 * was closed. Each test uses its own new save directory; the timer test edits the saved entities
 * between two runs.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

// Start a new game and a saved one; save and resume.
public class StartTests
{
	[Fact]
	public void NewGameStartsInTheTutorialWithTheStartingGoods()
	{
		string dir = Play.NewSaveDir();
		string said = Play.Run(dir, "quit");
		Assert.Contains("no save, new game", said);
		Assert.Contains("MainMC.CreateEntity(\"House\", 0)", said);
		Assert.Contains("MainMC.CreateEntity(\"tr_palm\"", said);
		Assert.Contains("ready", said);
		// Starting coins 300 and rubies 25, the base the other test classes count from.
		Assert.Equal(300, Play.Part(dir, "items").GetProperty("coin").GetInt32());
		Assert.Equal(25, Play.Part(dir, "items").GetProperty("ruby").GetInt32());
		Assert.Equal(1, Play.Part(dir, "player").GetProperty("tutstep").GetInt32());
	}

	[Fact]
	public void QuitSavesAndTheNextStartRestoresTheGame()
	{
		string dir = Play.NewSaveDir();
		// The first save is taken right after the tutorial ends.
		Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		string first = File.ReadAllText(Path.Combine(dir, "Resort.json"));
		string said = Play.Run(dir, "quit");
		Assert.Contains("Profile Resort loaded", said);
		JsonElement before = JsonDocument.Parse(first).RootElement;
		Assert.False(Play.Part(dir, "player").TryGetProperty("tutstep", out _));
		foreach (string part in new[] { "items", "entities", "story" })
			Assert.Equal(before.GetProperty(part).GetString(), Play.Save(dir).GetProperty(part).GetString());
		Assert.Equal(3, Play.Part(dir, "story").GetArrayLength());
	}

	[Fact]
	public void ATimerThatRanOutWhileClosedIsDoneOnTheNextStart()
	{
		string dir = Play.NewSaveDir();
		Play.Run(dir, "quit");
		JsonObject save = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "Resort.json"))).AsObject();
		JsonArray ents = JsonNode.Parse((string)save["entities"]).AsArray();
		// Whole seconds from the DateTime epoch, the same unit the timers below are set in.
		long now = System.DateTime.Now.Ticks / 10000000;
		foreach (JsonNode e in ents)
			if ((string)e["asset"] == "pro_pech") e["timer"] = "100";
			else if ((string)e["posX"] == "10") e["timer"] = (now + 86400).ToString(); // bed 28: a day ahead, wheat takes a minute
		save["entities"] = ents.ToJsonString();
		File.WriteAllText(Path.Combine(dir, "Resort.json"), save.ToJsonString());
		Play.Run(dir, "wait 1", "quit");
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
			if (e.TryGetProperty("asset", out JsonElement a) && a.GetString() == "pro_pech")
			{
				Assert.Equal("idle", e.GetProperty("state").GetString());
				Assert.Equal("bread", e.GetProperty("table")[0][0].GetProperty("name").GetString());
			}
			else if (e.TryGetProperty("posX", out JsonElement x) && x.GetString() == "10")
				Assert.InRange(long.Parse(e.GetProperty("timer").GetString()), now + 1, now + 600); // still growing, for a minute, not a day
	}
}
