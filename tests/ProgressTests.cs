/*
 * Checks player progress: the daily bonus, the tutorial, levelling, quests and their boosts.
 * Started makes a save past the tutorial. Edit rewrites fields of one part, which the save holds
 * as a JSON string; Get reads an integer field; Day formats a past local date the way lastLog is
 * compared. Most tests run the game more than once on one directory, so each run starts from the
 * save the previous run left, with Edit applied between runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

public class ProgressTests
{
	// A saved game past the tutorial.
	static string Started()
	{
		string dir = Play.NewSaveDir();
		// Stopping the tutorial and quitting writes the save the tests then edit.
		Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		return dir;
	}

	// Changes fields of one saved part ("player", "items") in the save the game wrote.
	static void Edit(string dir, string part, params object[] fields)
	{
		// Fields come as name, value pairs, so an odd count fails on fields[i + 1]. Each part is
		// parsed from its string and written back as a string.
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		JsonObject p = JsonNode.Parse((string)save[part]).AsObject();
		for (int i = 0; i < fields.Length; i += 2) p[(string)fields[i]] = JsonValue.Create(fields[i + 1]);
		save[part] = p.ToJsonString();
		File.WriteAllText(file, save.ToJsonString());
	}

	static int Get(string dir, string part, string field)
	{
		JsonElement v;
		// A missing field reads as 0, so a saved game without dayNum counts as day 0.
		return Play.Part(dir, part).TryGetProperty(field, out v) ? v.GetInt32() : 0;
	}

	static string Day(int ago)
	{
		// Local time is used, the same clock the lastLog assertion below compares against.
		return DateTime.Now.AddDays(-ago).ToString("yyyy-MM-dd");
	}

	[Fact]
	public void DailyBonusGivesTheDaysRewardAndAMissedDayStartsTheRowAgain()
	{
		string dir = Play.NewSaveDir();
		string said = Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		Assert.DoesNotContain("BonusInstance.open()", said);	// a new game counts as logged in today

		// A last login yesterday keeps the row going: this start is day 2, paying 100 coins on top
		// of the 300.
		Edit(dir, "player", "lastLog", Day(1));
		said = Play.Run(dir, "ui BonusClose true", "ui BonusClose true", "ui DropReached -2 100 0", "quit");
		Assert.Contains("BonusInstance.txtCoin.text = 100", said);	// day 2 of the row
		Assert.Contains("BonusInstance.open()", said);
		Assert.Contains("countMoney, -2, 100, 0)", said);	// the coins fly to the counter
		Assert.Contains("countMoney.text = \"400\"", said);
		// The bonus is credited once even though it was closed twice: 300 + 100 = 400.
		Assert.Equal(400, Get(dir, "items", "coin"));	// once, though closed twice
		// dayNum is counted from 0, so 1 stands for day 2.
		Assert.Equal(1, Get(dir, "player", "dayNum"));
		Assert.Equal(Day(0), Play.Part(dir, "player").GetProperty("lastLog").GetString());

		// Three days ago breaks the row: day 1 again, 50 coins, 400 + 50 = 450.
		Edit(dir, "player", "lastLog", Day(3));
		said = Play.Run(dir, "ui BonusClose true", "quit");
		Assert.Contains("BonusInstance.txtCoin.text = 50", said);	// day 1 again
		Assert.Equal(450, Get(dir, "items", "coin"));
		Assert.Equal(0, Get(dir, "player", "dayNum"));
	}

	[Fact]
	public void TutorialAdvancesOnItsActionsIsResumedAndStopped()
	{
		string dir = Play.NewSaveDir();
		// The wait 20 lets the greeting appear before any input. The TutorEvent lines step the
		// tutorial on, and the taps, drags and drops are the actions it asks for.
		string said = Play.Run(dir, "wait 20", "ui TutorEvent false", "wait 1", "ui TutorEvent false", "wait 1",
			"map TapObject 27", "wait 1", "ui DragItem gb_ empty", "ui TutorEvent true", "map DropItem 27", "map DropItem 28",
			"wait 1", "ui TutorEvent false", "wait 1", "quit");
		Assert.Contains("Добро пожаловать на остров", said.Substring(0, said.IndexOf("> ui TutorEvent")));	// when the ship's host arrived
		Assert.Contains("Нажмите на грядку.", said);
		Assert.Contains("MainMC.GetArrow().point(MainMC.gb_empty#27", said);
		Assert.Contains("Собрать урожай» на грядки", said);
		int harvest3 = said.IndexOf("Урожай собран");
		// The harvest message comes only after the second bed is dropped on, not at the TutorEvent
		// sent while harvesting.
		Assert.True(harvest3 > said.IndexOf("> map DropItem 28"));	// not on the TutorEvent during the harvest
		Assert.Contains("Перетащите грядку на отмеченное место", said);
		Assert.Equal(7, Get(dir, "player", "tutstep"));	// BUILDMOVE_1
		Assert.Equal(10, Get(dir, "items", "wheat"));

		// The second run resumes at the saved step; StopTutor then closes the tutorial and removes
		// tutstep from the save.
		said = Play.Run(dir, "ui StopTutor true", "wait 1", "quit");
		string start = said.Substring(0, said.IndexOf("\nready"));
		Assert.Contains("TutorialInstance.open()", start);
		Assert.Contains("Перетащите грядку на отмеченное место", start);
		Assert.Contains("TutorialInstance.close()", said);
		Assert.False(Play.Part(dir, "player").TryGetProperty("tutstep", out _));
		// 4 exp for the harvest plus 20 for the tutorial's end.
		Assert.Equal(4 + 20, Get(dir, "player", "exp"));	// harvest plus the tutorial's end
	}

	[Fact]
	public void LevelUpGivesBonusAndCoinsAndShowsWhatIsNew()
	{
		string dir = Started();
		// 48 exp, so the one bed harvest below carries the player into level 2.
		Edit(dir, "player", "exp", 48);
		string said = Play.Run(dir, "map TapObject 27", "ui DragItem gb_ empty", "map DropItem 27", "wait 2",
			"ui DropReached -3 2 0", "ui LevelUpClose true", "quit");
		Assert.Contains("LevelUpInstance.open()", said);
		Assert.Contains("LevelUpInstance.txtCoin.text = \"20\"", said);
		Assert.Contains("LevelUpInstance.dataProvider1[0].imgIcon", said);	// new buildings
		Assert.Contains("LevelUpInstance.dataProvider2[0].imgIcon", said);	// new crafts
		Assert.Contains("ShopInstance.dataProvider[1].lock = false", said);	// the coop opens in the shop
		Assert.DoesNotContain("StarsInstance.open()", said);	// offline, level 2: no rating asked
		Assert.Equal(2, Get(dir, "player", "lvl"));
		Assert.Equal(0, Get(dir, "player", "exp"));
		// The starting 300 coins plus the level's 20.
		Assert.Equal(320, Get(dir, "items", "coin"));
		// One ruby above the starting 25, from the level-up.
		Assert.Equal(26, Get(dir, "items", "ruby"));
	}

	[Fact]
	public void LevelFiveOnlineAsksForARating()
	{
		string url;
		// A local server answering 200 makes the game count as online, which the rating prompt
		// needs.
		using (HttpListener server = Play.Serve(out url, 200, "ok"))
		{
			string dir = Started();
			// Level 4 with 99 exp: the same harvest reaches level 5.
			Edit(dir, "player", "exp", 99, "lvl", 4);
			string said = Play.RunAt(dir, url, null, "map TapObject 27", "ui DragItem gb_ empty", "map DropItem 27", "wait 2",
				"ui DropReached -3 2 0", "ui LevelUpClose true", "quit");
			Assert.Contains("LevelUpInstance.txtCoin.text = \"50\"", said);
			Assert.Contains("StarsInstance.open()", said);
			Assert.Equal(5, Get(dir, "player", "lvl"));
			// The level 5 bonus gives picks.
			Assert.Equal(2, Get(dir, "items", "pick"));	// level 5 bonus
			Assert.Equal(27, Get(dir, "items", "ruby"));
		}
	}

	[Fact]
	public void QuestProgressesIsBoostedCollectedAndReplaced()
	{
		string dir = Started();
		// The script taps bed 29, plants wheat and opens the wheat quest. It closes it, reopens
		// it, boosts its first task and closes again.
		string said = Play.Run(dir, "map TapObject 29", "ui DragItem gb_ wheat", "map DropItem 29",
			"ui OpenQuest q_wheat", "ui CloseQuest true", "ui OpenQuest q_wheat", "ui BoostQuest 0", "ui CloseQuest true", "quit");
		Assert.Contains("QuestInstance.dataProvider[0].txtCount = \"1/3\"", said);	// planting wheat counted
		Assert.Contains("QuestInstance.dataProvider[0].txtCount = \"3/3\"", said);
		// 21 is the length of the echoed "> ui CloseQuest true\n", so early starts right after the
		// first close.
		string early = said.Substring(said.IndexOf("> ui CloseQuest true\n") + 21);
		Assert.DoesNotContain("Quest", early.Substring(0, early.IndexOf("> ui OpenQuest")));	// not done yet: nothing
		// 25 - 2 + 1: the boost costs 2 rubies and the reward gives 1.
		Assert.Equal(25 - 2 + 1, Get(dir, "items", "ruby"));	// 2 for the boost, 1 reward
		Assert.Equal(20 + 10, Get(dir, "player", "exp"));
		JsonElement story = Play.Part(dir, "story");
		Assert.Equal("q_wheat", story[0].GetString());
		// The story holds the finished name, followed by the active quests as objects.
		Assert.Equal(4, story.GetArrayLength());	// done one, and three active
		Assert.Equal("q_beds", story[1].GetProperty("name").GetString());
		Assert.Contains("txtTime = \"5:00\"", said);	// a generated quest with its timer came in
	}

	[Fact]
	public void GeneratedQuestsAlwaysAskForSomething()
	{
		string dir = Started();
		string file = Path.Combine(dir, "Resort.json");
		JsonObject save = JsonNode.Parse(File.ReadAllText(file)).AsObject();
		// Marks the level 1 story as done, so each start has only generated quests to give.
		save["story"] = "[\"q_wheat\",\"q_beds\",\"q_bread\"]";	// level 1 story done: three generated quests at each start
		File.WriteAllText(file, save.ToJsonString());
		// Two starts in a row, each adding three generated quests and keeping them: 3 done + 3
		// active = 6.
		for (int run = 0; run < 2; run++)
		{	// kinds with nothing to ask for yet (no shop) are not given
			string said = Play.Run(dir, "quit");
			Assert.DoesNotContain("ArgumentOutOfRangeException", said);
			for (int i = 0; i < 3; i++)
				Assert.Contains("QuestMenuInstance.dataProvider[" + i + "].imgIcon", said);
			Assert.Equal(6, Play.Part(dir, "story").GetArrayLength());
		}
		// 149 exp at level 5, so the harvest in the script below reaches level 6.
		Edit(dir, "player", "lvl", 5, "exp", 149);	// level 6 reached in play: tree quests join the kinds given
		// Enough rubies for every boost the loop types.
		Edit(dir, "items", "ruby", 5000);
		string lines = "map TapObject 27\nui DragItem gb_ empty\nmap DropItem 27\nwait 2\nui DropReached -3 2 0\n";
		// Ten rounds over these names, each opening the quest and boosting its first three tasks.
		// Quests keep being finished and replaced until a plantTree quest has been given.
		for (int i = 0; i < 10; i++)
			foreach (string q in new[] { "q_eggs", "q_bakery", "goNuts", "plantSeeds", "craftFast", "craftLong", "massSell", "shopSell", "plantTree" })
				lines += "ui OpenQuest " + q + "\nui BoostQuest 0\nui BoostQuest 1\nui BoostQuest 2\nui CloseQuest true\n";
		Assert.Contains("txtQuest = \"plantTree\"", Play.Run(dir, lines + "quit"));
	}

	[Fact]
	public void QuestBoostNeedsRubies()
	{
		string dir = Started();
		// One ruby, fewer than the 2 a quest boost costs.
		Edit(dir, "items", "ruby", 1);
		string said = Play.Run(dir, "ui OpenQuest q_wheat", "ui BoostQuest 0", "ui CloseQuest true", "quit");
		Assert.Contains("BankInstance.open()", said);
		Assert.Equal(1, Get(dir, "items", "ruby"));
		// The wheat quest is still the first active one: the boost neither completed nor replaced
		// it.
		Assert.Equal("q_wheat", Play.Part(dir, "story")[0].GetProperty("name").GetString());
	}
}
