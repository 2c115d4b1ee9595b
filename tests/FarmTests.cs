/*
 * Drives farm jobs end to end: each test runs the game as a child process through Play with a
 * typed script, then reads back the save the game wrote. Lines stops the tutorial before the
 * script and ends it with quit, and it is that quit which writes Resort.json for Play.Count and
 * Entity to read. Every test starts from its own new save directory, so the map ids in the class
 * comment are those of a fresh game. The last test edits the saved items between two runs, giving
 * the player 60 rubies before it drives the purchases.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

// Farm jobs on the new game's map: beds 27, 28 (wheat ripe), bakery 30, coop 31 with chickens 32, 33,
// apple tree 34, palm 38, stone 39, stump 40; storage -1.
public class FarmTests
{
	/// <summary>
	/// One bread job: drag bread from the item bar onto the bakery with id 30. The tests repeat it
	/// to fill the bakery's slots and then to overflow them.
	/// </summary>
	const string Craft = "ui DragItem _none_ bread\nui OnMenuDrop 30";

	/// <summary>
	/// Splits on newline so each line becomes one typed command. The one-second wait after
	/// StopTutor comes before the script, and quit comes last.
	/// </summary>
	static string[] Lines(string script)
	{
		return ("ui StopTutor true\nwait 1\n" + script + "\nquit").Split('\n');
	}

	static JsonElement Entity(string dir, string asset)
	{
		// Returns the first saved entity with that asset. If there is none it returns default,
		// whose ValueKind is Undefined, which the tree test checks for the destroyed apple tree.
		foreach (JsonElement e in Play.Part(dir, "entities").EnumerateArray())
			if (e.TryGetProperty("asset", out JsonElement a) && a.GetString() == asset)
				return e;
		return default;
	}

	[Fact]
	public void FactoryQueuesCollectsBuysSlotAndWarnsOfLastSeed()
	{
		string dir = Play.NewSaveDir();
		// Both beds are harvested, two jobs fill the slots, and boosts finish jobs so more can
		// queue. One craft is refused while full, a third slot is added, and the craft using the
		// last wheat brings the warning. Its buy is accepted, and the final tap on the bakery
		// takes finished bread.
		string said = Play.Run(dir, Lines(
			"ui DragItem gb_ empty\nmap DropItem 27\nui DragItem gb_ empty\nmap DropItem 28\n" + // wheat 10, no bed grows it
			Craft + "\n" + Craft + "\nui Boost 30\n" + Craft + "\nui Boost 30\n" + Craft + "\n" +
			Craft + "\n" +                     // slots full: nothing happens
			"ui addSlot 30\n" + Craft + "\n" +  // the last 2 wheat: warning
			"ui BuyLastSeed true\nmap TapObject 30"));
		Assert.Contains("InterfaceMC.LastSeedInstance.open()", said);
		Assert.Contains("InterfaceMC.TaskMenuInstance.numSlots = 3", said);
		// All wheat from the two beds went into jobs, so no wheat is saved at all.
		Assert.Equal(0, Play.Count(dir, "wheat"));
		// 10 below the 25 a new game starts with, spent on boosts, the added slot and the accepted
		// last-seed buy.
		Assert.Equal(15, Play.Count(dir, "ruby"));
		Assert.Equal(2, Play.Count(dir, "bread"));   // one of the two finished moved from the table
		JsonElement fac = Entity(dir, "pro_pech");
		Assert.Equal("3", fac.GetProperty("slot").GetString());
		// Three queued jobs, one for each of the three slots.
		Assert.Equal("bread;bread;bread", fac.GetProperty("jobs").GetString());
		// One finished bread is still waiting on the table, beside the 2 in storage.
		Assert.Equal(1, fac.GetProperty("table").GetArrayLength());
	}

	[Fact]
	public void AnimalsGiveEggsAndFullNestSellsASlot()
	{
		string dir = Play.NewSaveDir();
		// Hungry chickens are fed first and ready eggs collected after waits. When the food runs
		// out, the rebuy is accepted. Placing a third chicken into a full nest sells a slot. The
		// last boost leaves an egg uncollected at quit.
		string said = Play.Run(dir, Lines(
			"ui DragItem an_chicken hungry\nmap DropItem 32\nmap DropItem 33\nwait 3\n" +  // collect the ready eggs
			"ui DragItem an_chicken fed\nmap DropItem 32\nmap DropItem 33\n" +            // the 2 chicken_food
			"ui Boost 32\nui DragItem an_chicken hungry\nmap DropItem 32\nwait 3\n" +
			"ui DragItem an_chicken fed\nmap DropItem 32\nui NABuy true\n" +              // no food: bought for 1 ruby
			"ui ShopDrag an_chicken\nmap DropBuilding 1500 -200\nui NABuy true\n" +   // nest full: slot for 5 rubies
			"ui Boost 32\nwait 1"));                                                     // quit with an egg ready
		// The rebuy window for a full nest offers up to 3 of a maximum of 4.
		Assert.Contains("InterfaceMC.RebuyInstance.dataProvider[0].txtCount = \"Up to 3 (max 4)\"", said);
		Assert.Equal(4, Play.Count(dir, "egg"));
		Assert.Equal(0, Play.Count(dir, "chicken_food"));
		// 19 is 25 less the 1 ruby for food and the 5 for the slot, as named in the script.
		Assert.Equal(19, Play.Count(dir, "ruby"));
		JsonElement nest = Entity(dir, "nst_coop");
		Assert.Equal("3", nest.GetProperty("slot").GetString());
		// Three chickens are saved: the two premade ones and the one bought from the shop.
		Assert.Equal(3, nest.GetProperty("pets").GetArrayLength());
		// A second run on the same directory checks that the reloaded coop still lays: the egg
		// count rises from 4 to 5.
		Play.Run(dir, "ui DragItem an_chicken hungry", "map DropItem 33", "wait 3", "quit");   // reloaded ids are one up
		Assert.Equal(5, Play.Count(dir, "egg"));
	}

	[Fact]
	public void TreesGiveFruitAndAreCutWithTheirTools()
	{
		string dir = Play.NewSaveDir();
		// One apple pick on tree 34. It is repeated three times with a boost between picks, giving
		// the 3 apples asserted below.
		string pick = "ui DragItem tr_ harvest\nmap DropItem 34\n";
		string said = Play.Run(dir, Lines(
			pick + "ui Boost 34\n" + pick + "ui Boost 34\n" + pick +
			"ui DragItem tr_ cut_saw\nmap DropItem 34\n" +
			"ui DragItem tr_ cut_saw\nmap DropItem 38\nui NABuy true\n" +   // the saw is spent: bought for rubies
			"ui DragItem tr_ cut_pick\nmap DropItem 39\nui DragItem tr_ cut_shovel\nmap DropItem 40\nwait 3"));
		// A sawn palm is not removed but turned into a stump.
		Assert.Contains("MainMC.tr_palm#38.className = \"tr_stump\"", said);
		// The apple tree, by contrast, is removed outright once cut.
		Assert.Contains("MainMC.DestroyEntity(MainMC.tr_apple#34)", said);
		Assert.Equal(3, Play.Count(dir, "apple"));
		Assert.Equal(6, Play.Count(dir, "plank"));
		// Only a lower bound on rock is checked.
		Assert.True(Play.Count(dir, "rock") >= 4);
		// Each tool is used up by its cut, including the saw bought for rubies.
		Assert.Equal(0, Play.Count(dir, "saw") + Play.Count(dir, "pick") + Play.Count(dir, "shovel"));
		Assert.Equal(20, Play.Count(dir, "ruby"));
		Assert.Equal(JsonValueKind.Undefined, Entity(dir, "tr_apple").ValueKind);
	}

	[Fact]
	public void StorageOpensAndUpgradesWithParts()
	{
		string dir = Play.NewSaveDir();
		// Opens storage and tries the grade twice. The second try lacks parts, and the accepted
		// rebuy costs more rubies than the player has, so the bank opens instead.
		string said = Play.Run(dir, Lines(
			"map TapObject -1\nui storageGrade true\nui TryRepair true\n" +
			"ui storageGrade true\nui TryRepair true\nui NABuy true"));   // parts missing, 35 rubies > 25: bank
		Assert.Contains("InterfaceMC.StorageInstance.open()", said);
		// The repair list shows 4 of the 3 needed for its first part.
		Assert.Contains("InterfaceMC.RepairInstance.dataProvider[0].txtCount = \"4/3\"", said);
		Assert.Contains("InterfaceMC.StorageInstance.txtCount.text = \"10/100\"", said);
		Assert.Contains("InterfaceMC.RebuyInstance.txtButton.text = \"35\"", said);
		Assert.Contains("InterfaceMC.BankInstance.open()", said);
		// The storage is the last saved entity; its store field holds the grade reached.
		Assert.Equal("1", Play.Part(dir, "entities")[Play.Part(dir, "entities").GetArrayLength() - 1].GetProperty("store").GetString());
		// Still the starting 25: the failed buy sent the player to the bank and spent nothing.
		Assert.Equal(25, Play.Count(dir, "ruby"));
		Assert.Equal(1, Play.Count(dir, "plank"));
	}

	[Fact]
	public void MissingItemsAreBoughtWithRubiesAndTheActionRetried()
	{
		string dir = Play.NewSaveDir();
		// An empty script still stops the tutorial and quits, leaving a save past the tutorial to
		// edit.
		Play.Run(dir, Lines(""));
		string path = Path.Combine(dir, "Resort.json");
		JsonObject root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
		// The items part is a JSON string inside the save, so it is parsed, changed and written
		// back as a string.
		JsonObject items = JsonNode.Parse(root["items"].GetValue<string>()).AsObject();
		items["ruby"] = 60;
		root["items"] = items.ToJsonString();
		File.WriteAllText(path, root.ToJsonString());

		// Plain lines with no Lines wrapper: the save is already past the tutorial, so quit is
		// given by hand.
		string said = Play.Run(dir,
			Craft, Craft, "ui Boost 30", Craft, "ui Boost 30", Craft, "ui NABuy true",   // 2 wheat for 1 ruby, queued
			"ui OnLockDrag apple", "ui NABuy true",                                        // 2 apples for 1 ruby
			"ui storageGrade true", "ui TryRepair true", "ui storageGrade true",
			"ui itemBoost 6", "ui TryRepair true", "ui NABuy true", "quit");               // nail 5, plank + rock 30
		// Storage capacity after the second grade.
		Assert.Contains("/125\"", said);   // grade 2: 75 + 2 * 25
		// The last craft, bought with wheat for rubies, joined the queue: two jobs remain.
		Assert.Equal("bread;bread", Entity(dir, "pro_pech").GetProperty("jobs").GetString());
		Assert.Equal(2, Play.Count(dir, "apple"));
		Assert.Equal(23, Play.Count(dir, "ruby"));
		Assert.Equal(0, Play.Count(dir, "plank") + Play.Count(dir, "rock") + Play.Count(dir, "nail"));
	}
}
