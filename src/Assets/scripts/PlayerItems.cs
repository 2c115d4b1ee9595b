/*
 * Keeps the player's item counts in a static name-to-counter dictionary and mirrors them into a
 * Scaleform storage panel and into coin and ruby labels. AddItem and RemoveItem change counts, may
 * start an ItemFly animation, and then call OnItemsUpdate. OnItemsUpdate refreshes labels or
 * recounts the storage load, passes gains to StoryList.onItemGet and marks the data for resave.
 * storageInit has to run first, because OnItemsUpdate does nothing until it sets ready. Serialize
 * and Unserialize convert the dictionary to and from a JSON object kept in serializedItems, and
 * the canAccommodate overloads check pending additions against a capacity that grows with
 * gradeLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// single tool drop
/// </summary>
[Serializable]
public class toolDrop
{
	public string name		= null;
	/// <summary>
	/// Relative chance of this tool in getToolDrop; a larger weight gets a larger share of the
	/// random range.
	/// </summary>
	public int weight;
	/// <summary>
	/// Player level at which this tool can first drop; getToolDrop skips it while this is above
	/// Player.instance.level.
	/// </summary>
	public int level;
	/// <summary>
	/// Scratch value that each getToolDrop call overwrites with the running weight total up to and
	/// including this entry.
	/// </summary>
	[NonSerialized]
	public int tmpWeight;
}

/// <summary>
/// items fly class
/// </summary>
public class ItemFly
{
	public string itemName;
	public int count;
	/// <summary>
	/// Start point: map coordinates when fromMap is true, interface coordinates otherwise.
	/// </summary>
	public Scaleform.Value actualFrom;
	/// <summary>
	/// Target in map coordinates, read only when toFace is false; goFly replaces it with the
	/// converted screen point.
	/// </summary>
	public Scaleform.Value to;
	/// <summary>
	/// When true, goFly converts actualFrom through MainMC.getScreenCoords before starting the
	/// drop.
	/// </summary>
	public bool fromMap;
	/// <summary>
	/// When true, the item flies to its interface counter (storage icon, money labels or exp bar)
	/// and 'to' is ignored.
	/// </summary>
	public bool toFace;

	/// <summary>
	/// fly to face coordinates
	/// </summary>
	public ItemFly(string inItems, int inCount, Scaleform.Value inFrom, bool mapFace = true)
	{
		itemName = inItems;
		count = inCount;
		actualFrom = inFrom;
		fromMap = mapFace;
		toFace = true;
	}

	/// <summary>
	/// fly from 'inFrom' to 'inTo'
	/// </summary>
	public ItemFly(string inItems, int inCount, Scaleform.Value inFrom, Scaleform.Value inTo)
	{
		itemName = inItems;
		count = inCount;
		actualFrom = inFrom;
		to = inTo;
		fromMap = true;
		toFace = false;
	}

	/// <summary>
	/// Builds the start point, then calls the UI "drop" function with a target chosen by item name:
	/// the coin or ruby label, exp bar icons, or the storage icon for ordinary items. For coin,
	/// ruby, exp and tourist the negative numbers sit in the place where other items pass
	/// iType.iconID. ID is passed through to the UI unchanged.
	/// </summary>
	public void goFly(int ID = 0)
	{
		Scaleform.Value from;
		if (fromMap)
		{
			// convert coordinates, because of another camera viewport
			Vector2 fc = MainMC.getScreenCoords(actualFrom);
			// A fresh Scaleform object carries the converted point, so actualFrom itself is not
			// modified.
			from = InterfaceMC.instance.CreateObject("Object");
			from.SetMember("x", (double) fc.x);
			from.SetMember("y", (double) fc.y);
		}
		else 
		{
			from = actualFrom;
		}

		if (itemName == PlayerItems.coinName)
		{
			GUID.UIroot.Invoke("drop", from, PlayerItems.coinVisuals, -2, count, ID);
			SoundControl.PlaySound("coin");
		}
		else if (itemName == PlayerItems.rubyName)
		{
			GUID.UIroot.Invoke("drop", from, PlayerItems.rubyVisuals, -1, count, ID);
			SoundControl.PlaySound("ruby");
		}
		else if (itemName == PlayerItems.expName)
		{
			GUID.UIroot.Invoke("drop", from, GUID.expBar.GetMember("imgStar"), -3, count, ID);
			SoundControl.PlaySound("exp");
		}
		else if (itemName == PlayerItems.tourName)
		{
			GUID.UIroot.Invoke("drop", from, GUID.expBar.GetMember("imgMagic"), -5, count, ID);
		}
		else
		{
			ItemType iType = Items.GetItemType(itemName);
			if (iType == null)
			{
				Debug.LogError("Dropping unknown item! (" + itemName + ")");
				return;
			}
			else if (count >= 0 && toFace)
			{
				// Non-negative counts flying to the face land on the storage bar icon.
				GUID.UIroot.Invoke("drop", from, GUID.storBar.GetMember("imgStore"), iType.iconID, count, ID);
			}
			else
			{
				// Removals that fly to the face end 150 units below the start point; flights with
				// an explicit target use that target in screen coordinates. Example: a start at
				// (200, 40) with count -3 ends at (200, 190).
				Vector2 tc;
				if (toFace)
				{
					tc = new Vector2((float) from.GetMember("x").GetNumber(), (float) from.GetMember("y").GetNumber() + 150);
				}
				else 
				{
					tc = MainMC.getScreenCoords(to);
				}
				// 'to' is reassigned to the screen-space object that the UI call receives.
				to = InterfaceMC.instance.CreateObject("Object");
				to.SetMember("x", (double) tc.x);
				to.SetMember("y", (double) tc.y);
				GUID.UIroot.Invoke("drop", from, to, iType.iconID, count, ID);
			}
		}
	}
}

/// <summary>
/// player items singleton class
/// </summary>
public class PlayerItems : MonoBehaviour 
{
	/// <summary>
	/// Reserved item names that goFly and AddItem route to special targets; AddItem sends "exp" to
	/// Player.AddExperience and never stores it in items.
	/// </summary>
	public const string expName		= "exp";
	public const string rubyName	= "ruby";
	public const string coinName	= "coin";
	public const string tourName	= "tourist";

	/// <summary>
	/// Storage panel root set by storageInit; every method that touches it needs storageInit to
	/// have run.
	/// </summary>
	public static Scaleform.Value visuals;
	public static Scaleform.Value coinVisuals;
	public static Scaleform.Value rubyVisuals;
	public static Scaleform.Value dataVisuals;
	/// <summary>
	/// Counters keyed by item type name; storageInit adds a zero counter for every known type.
	/// </summary>
	public static Dictionary<string, counter> items		= new Dictionary<string, counter>();
	/// <summary>
	/// False while the filtered view from filterStorage is shown; resetStorage re-enables items
	/// only when this is false.
	/// </summary>
	public static bool tabsOn 							= true;
	/// <summary>
	/// Set by storageInit; OnItemsUpdate returns at once while it is false.
	/// </summary>
	private static bool ready 							= false;
	/// <summary>
	/// Set by every OnItemsUpdate that runs past the ready check; Serialize rebuilds the JSON only
	/// when this is set or no JSON exists yet.
	/// </summary>
	public static bool needResave 						= false;

	public string serializedItems;
	public static PlayerItems instance;
	/// <summary>
	/// Storage load last computed by recount, in which expensive products count double.
	/// </summary>
	public static int totalCount;

	public static int gradeLevel;
	/// <summary>
	/// Example: gradeLevel 2 gives 75 + 50 = 125 slots.
	/// </summary>
	public static int capacity { get { return 75 + gradeLevel * 25; } }
	public static int storageIco = 18;

	/// <summary>
	/// Amounts added together with a flight animation. OnItemsUpdate subtracts coinHid and rubyHid
	/// from the shown coin and ruby text, so these amounts are kept off the labels.
	/// </summary>
	public static int coinHid = 0;
	public static int rubyHid = 0;
	public static int expHid = 0;
	public static int tourHid = 0;

	public toolDrop[] tools;

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Cost of the next storage upgrade, growing with gradeLevel; the float products are truncated.
	/// Example: gradeLevel 2 needs 3 + 4 = 7 planks, 2 + 3 = 5 rocks and 1 + 2 = 3 nails.
	/// </summary>
	public static List<ItemStack> toGrade()
	{
		List<ItemStack> res = new List<ItemStack>();
		res.Add(new ItemStack("plank", 3 + (int) (2.45f * gradeLevel)));
		res.Add(new ItemStack("rock",  2 + (int) (1.95f * gradeLevel)));
		res.Add(new ItemStack("nail",  1 + (int) (1.45f * gradeLevel)));
		return res;
	}

	/// <summary>
	/// Stores a cumulative weight in tmpWeight for each tool unlocked at the player's level, draws
	/// rnd in [0, total) and walks to the first tool whose running total is not below rnd. Example:
	/// weights 5, 3 and 2 give totals 5, 8 and 10; rnd 6 passes the first (5 &lt; 6) and stops at
	/// the second (8).
	/// </summary>
	public static string getToolDrop()
	{
		// weighted randomization
		int total = 0;
		List<toolDrop> pop = new List<toolDrop>();
		// get current sum
		for (int i = 0; i < instance.tools.Length; i++)
		{
			// item not open yet
			if (instance.tools[i].level > Player.instance.level) continue;
			total += instance.tools[i].weight;
			instance.tools[i].tmpWeight = total;
			pop.Add(instance.tools[i]);
		}

		// The int overload of Random.Range excludes the upper bound.
		int rnd = UnityEngine.Random.Range(0, total);
		int j = 0;
		while (pop[j].tmpWeight < rnd && j < pop.Count) j++;
		return pop[j].name;
	}

	public static event PlayerItemsHandler ItemsUpdatedEvent;

	#region INIT
	/// <summary>
	/// init storage visuals
	/// </summary>
	public static void storageInit(Scaleform.Value storageRoot, Scaleform.Value moneyGroup)
	{
		// Links the storage panel and money labels, then builds one dataProvider element per
		// non-hidden item type in Items order. After that it marks the storage ready and pushes a
		// first update.
		visuals = storageRoot;
		visuals.SetMember("dropClass", "storage");
		
		// initial bild
		visuals.GetMember("txtName").SetMember("text", Language.GetValue("pre_storage"));
		visuals.GetMember("txtGrade").SetMember("text", Language.GetValue("fc_upgrade"));

		coinVisuals = moneyGroup.GetMember("countMoney");
		rubyVisuals = moneyGroup.GetMember("countRuby");
		// get array length
		dataVisuals = visuals.GetMember("dataProvider");
		// The array is sized by Items.notHidden() and filled by slot, which advances only for
		// non-hidden types, so the two counts have to agree.
		dataVisuals.SetArraySize((uint) Items.notHidden());

		uint slot = 0;
		for(int i = 0; i < Items.instance.types.Length; i++)
		{
			// Every type, hidden ones included, gets a counter, so itemCount and AddItem find it
			// even at zero.
			if (!items.ContainsKey(Items.instance.types[i].name))
			{
				items[Items.instance.types[i].name] = new counter(0);
			}

			// item present in shop db but absent in player items => skip it
			if (Items.instance.types[i].category == ItemCategory.HIDDEN) 
			{
				continue;
			}

			items[Items.instance.types[i].name].visuals = InterfaceMC.instance.CreateObject("Object");
			items[Items.instance.types[i].name].visuals.SetMember("pageID", (int) Items.instance.types[i].category);
			items[Items.instance.types[i].name].visuals.SetMember("imgIcon", Items.instance.types[i].iconID);
			items[Items.instance.types[i].name].visuals.SetMember("enabled", items[Items.instance.types[i].name].count > 0);
			items[Items.instance.types[i].name].visuals.SetMember("stateName", Items.instance.types[i].name);
			items[Items.instance.types[i].name].count = items[Items.instance.types[i].name].count;
			dataVisuals.SetElement(slot, items[Items.instance.types[i].name].visuals);
			slot++;
		}

		tabsOn = true;
		// ready must be true before OnItemsUpdate runs, or that call returns without doing
		// anything.
		ready = true;
		coinVisuals.SetMember("text", itemCount(coinName));
		rubyVisuals.SetMember("text", itemCount(rubyName));

		OnItemsUpdate();
	}

	public static void filterStorage(List<string> wanted, Dictionary<string, int> shopMask = null)
	{
		// Shows the storage with only the items that are both in wanted and in
		// Entities.tradeFilter enabled, and hides the tabs. Each item's shopMask takes the
		// matching mask value, or 0 when the mask lacks the item or is null.
		List<string> tFilter = Entities.tradeFilter();
		
		// Set all items as disabled at the first
		tabsOn = false;
		visuals.Invoke("showTabs", false);
		foreach (KeyValuePair<string, counter> kvp in items) 
		{
			if (shopMask != null && shopMask.ContainsKey(kvp.Key))
			{
				kvp.Value.shopMask = shopMask[kvp.Key];
			}
			else
			{
				kvp.Value.shopMask = 0;
			}

			if (kvp.Value.visuals != null) 
			{
				kvp.Value.visuals.SetMember("enabled", wanted.Contains(kvp.Key) && tFilter.Contains(kvp.Key));
			}
		}

		// Show interface
		if (visuals.GetMember("isOpen").GetBool())
		{
			visuals.Invoke("update");
		}
		else 
		{
			visuals.Invoke("open");
		}
		// Both filterStorage and resetStorage open the panel if it is closed and otherwise update
		// it, and both set GUID.storageOn.
		GUID.storageOn = true;
	}

	public static void resetStorage()
	{
		// Set all items enabled
		if (!tabsOn)
		{
			// Reached only after filterStorage: items are re-enabled by stock, so an item with a
			// zero count stays disabled, and every shop mask is cleared.
			tabsOn = true;
			visuals.Invoke("showTabs", tabsOn);
			foreach (KeyValuePair<string, counter> kvp in items) 
			{
				kvp.Value.shopMask = 0;
				if (kvp.Value.visuals != null) 
				{
					kvp.Value.visuals.SetMember("enabled", kvp.Value.count > 0);
				}
			}
		}

		// The titles are reset on every call, whether or not the filter was active.
		visuals.GetMember("txtName").SetMember("text", Language.GetValue("pre_storage"));
		visuals.GetMember("txtGrade").SetMember("text", Language.GetValue("fc_upgrade"));

		// Show interface
		if (visuals.GetMember("isOpen").GetBool())
		{
			visuals.Invoke("update");
		}
		else 
		{
			visuals.Invoke("open");
		}
		GUID.storageOn = true;
	}

	#endregion

	#region UPDATES
	/// <summary>
	/// Refreshes the display after a count change in one of two ways: coin and ruby changes only
	/// rewrite their own label, and any other name recounts the storage, updates the load text and
	/// fill bars, and tells the quests about gains.
	/// </summary>
	public static void OnItemsUpdate(string pName = "", int pCount = 0)
	{
		// Before storageInit the counts still change in AddItem and RemoveItem, but the display is
		// not refreshed and needResave is not set.
		if (!ready) return;

		if (pName == coinName)
		{
			coinVisuals.SetMember("text", (itemCount(coinName) - coinHid).ToString());
		}
		else if (pName == rubyName)
		{
			rubyVisuals.SetMember("text", (itemCount(rubyName) - rubyHid).ToString());
		}
		else
		{
			recount();

			// Only gains reach the quests, because RemoveItem passes a negative count.
			if (pCount > 0)
			{
				StoryList.onItemGet(pName, pCount);
			}

			visuals.GetMember("txtCount").SetMember("text", totalCount + "/" + capacity);
			// The fill percent is capped at 100; for example 90 items in 75 slots gives 120, which
			// is shown as 100.
			visuals.SetMember("fltCount", Mathf.Min(100, 100.0f * totalCount / capacity));

			GUID.storBar.SetMember("fltStore", Mathf.Min(100, 100.0f * totalCount / capacity));

			visuals.Invoke("update");
		}

		needResave = true;
	}
	#endregion
	
	/// <summary>
	/// Grants a bank purchase. The good's main item and any bonuses fly in from the hotel object;
	/// then the sale is logged, the price is rounded and added to Player.totalPayment, the order ID
	/// is recorded and the profile is saved at once.
	/// </summary>
	public static void purchase(string sku, string orderID)
	{
		virtualGood good = BankAssets.getGood(sku);
		if (good == null) {
			Debug.LogError("not found good for " + sku);
			return;
		}
		List<ItemStack> toAdd = new List<ItemStack>();
		toAdd.Add(new ItemStack(good.item, good.count));
		if (good.bonuses != null && good.bonuses.Length > 0)
		{
			foreach(virtualBonus bonus in good.bonuses)
			{
				toAdd.Add(new ItemStack(bonus.name, bonus.count));
			}
		}
		instance.AddSmoothStack(toAdd, PlayerEntities.premade[(int)premadeObject.Hotel]);
		Onliner.stat(true, good.item + ":" + good.price.ToString() + "/" + good.tag);
		Player.totalPayment += Mathf.RoundToInt(good.price);
		Profile.addOrder(orderID);
		Profile.instance.SaveNow(true, false);
		NerdFlurry.log("Purchase", NerdFlurry.userLevel() + NerdFlurry.str("Tag", good.tag) + NerdFlurry.gNum("Total payment", Player.totalPayment));
	}

	#region MANAGEMENT
	// add stack of items from single source
	public int AddSmoothStack(List<ItemStack> items, Scaleform.Value from)
	{
		// AddItem changes the counts immediately; now is false, so only the animations wait for
		// delayer.
		List<ItemFly> items2Fly = new List<ItemFly>();
		for (int i = 0; i < items.Count; i++)
		{
			items2Fly.Add(AddItem(items[i].typeName, items[i].count, from, false));
		}

		StartCoroutine(delayer(items2Fly));
		// This overload always returns 0.
		return 0;
	}

	// add stack of items from coordinates to coordinates
	public int AddSmoothStack(Dictionary<string, int> items, Scaleform.Value from, Scaleform.Value to)
	{
		// This overload only queues animations and changes no counts.
		List<ItemFly> items2Fly = new List<ItemFly>();
		foreach (KeyValuePair<string, int> kvp in items) 
		{
			items2Fly.Add(new ItemFly(kvp.Key, kvp.Value, from, to));
		}

		
		// PlayerEntities.assignID supplies the ID that goes to the last flight and is returned to
		// the caller.
		int holder = PlayerEntities.assignID;
		StartCoroutine(delayer(items2Fly, holder));

		return holder;
	}

	/// <summary>
	/// Starts flights 0.8 s apart. Every flight but the last gets holder (1 when an ID was given,
	/// else 0), and the last one gets ID itself. Example: three flights with ID 7 start at 0, 0.8
	/// and 1.6 s with IDs 1, 1 and 7.
	/// </summary>
	public IEnumerator delayer(List<ItemFly> toFly, int ID = 0)
	{
		int holder = (ID > 0)? 1 : 0;
		for (int i = 0; i < toFly.Count - 1; i++)
		{
			toFly[i].goFly(holder);
			yield return new WaitForSeconds(0.8f);
		}
		if (toFly.Count > 0)
		{
			toFly[toFly.Count - 1].goFly(ID);
		}
	}

	/// <summary>
	/// Adds count of pName at once and returns the flight it created, or null when the name is null
	/// or empty or no start point is given. A flight is created only when from is a non-null
	/// Scaleform value, and it starts only if now is true. Names that are not in items change no
	/// count, but OnItemsUpdate still runs for them.
	/// </summary>
	public static ItemFly AddItem(string pName, int count, Scaleform.Value from = null, bool now = true)
	{
		if (pName == null || pName == string.Empty) return null;
		ItemFly fly = null;

		if (from != null && !from.IsNull())
		{
			if (pName == coinName)
			{
				// The hidden counters keep the flying amount off the money labels.
				coinHid += count;
				fly = new ItemFly(coinName, count, from);
			}
			else if (pName == rubyName)
			{
				rubyHid += count;
				fly = new ItemFly(rubyName, count, from);
			}
			else if (pName == expName)
			{
				expHid += count;
				fly = new ItemFly(expName, count, from);
			}
			else if (pName == tourName)
			{
				tourHid += count;
				// Tourist arrivals also call PlayerEntities.maxTour.
				PlayerEntities.maxTour();
				fly = new ItemFly(tourName, count, from);
			}
			else 
			{
				fly = new ItemFly(pName, count, from);
			}

			if (now) fly.goFly();
		}

		if (pName == expName)
		{
			Player.AddExperience(count);
		}
		else if (items.ContainsKey(pName))
		{
			items[pName].Add(count);
		}

		OnItemsUpdate(pName, count);

		return fly;
	}

	/// <summary>
	/// price > 0
	/// </summary>
	public static bool RemoveItem(string pName, int rate, Scaleform.Value vis = null, string statTag = "")
	{
		// Removes rate units only when at least rate are held, and returns whether it did.
		// Example: with 10 coins, rate 12 returns false and changes nothing; rate 4 leaves 6 and
		// returns true.
		if (pName == null || pName == string.Empty) return false;

		if (items.ContainsKey(pName))
		{
			int k = items[pName].count;
			if (k >= rate)
			{
				items[pName].count = k - rate;
				// Items of the HIDDEN category are removed without a flight.
				if (vis != null && Items.GetItemType(pName).category != ItemCategory.HIDDEN)
				{
					ItemFly fly = new ItemFly(pName, -rate, vis);
					fly.goFly();
				}

				// The negative count stops this from being reported to the quests as a gain.
				OnItemsUpdate(pName, -rate);

				if (pName == rubyName || pName == coinName)
				{
					// Ruby and coin spending is logged unless statTag is "silent" or rate is zero;
					// an empty tag is logged as an error instead.
					if (statTag != "silent" && rate > 0)
					{
						if (statTag == string.Empty)
						{
							Debug.LogError("Payment with no tag!");
						}
						else 
						{
							NerdFlurry.log("Spent " + pName, NerdFlurry.str("Spend type", statTag) + NerdFlurry.gNum("count", rate));
						}
					}
				}

				return true;
			}

			// A ruby shortfall opens the bank through GUID.toBank.
			if (pName == rubyName)
			{
				GUID.toBank(false);
			}
		}

		return false;
	}
	#endregion

	#region SERIALIZE
	public static void Unserialize()
	{
		// Replaces every counter with those parsed from serializedItems. The new counters have no
		// visuals; storageInit attaches visuals to counters that already exist.
		items.Clear();
		JSONObject data = new JSONObject(instance.serializedItems);
		foreach(string key in data.keys)
		{
			// JSON numbers become ints by truncation.
			items[key] = new counter((int) data.GetField(key).n);
		}
		OnItemsUpdate();
	}

	public static string Serialize()
	{
		// The cached string is reused until a change sets needResave.
		if (needResave || instance.serializedItems == string.Empty)
		{
			JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
			foreach (KeyValuePair<string, counter> kvp in items) 
			{
				// Zero counts are left out, so they load back as missing keys and not as zeros.
				if (kvp.Value.count > 0)
				{
					data.AddField(kvp.Key, kvp.Value.count);
	            }
			}
			instance.serializedItems = data.print();
			needResave = false;
		}

		return instance.serializedItems;
	}

	public string[] itemsKeys()
	{
		string[] tmp = new string[items.Count];
		int i = 0;
		foreach (KeyValuePair<string, counter> kvp in items) 
		{
			tmp[i++] = kvp.Key;
		}
		return tmp;
	}
	#endregion

	#region COUNT
	/// <summary>
	/// Null, empty and unknown names all count as 0.
	/// </summary>
	public static int itemCount(string pName) 
	{
		if (pName == null || pName == string.Empty) return 0;
		return items.ContainsKey(pName) ? items[pName].count : 0;
	}

	#region PAYMENT
	/// <summary>
	/// all totally count items
	/// </summary>
	public static bool Enought(ItemStack[] items)
	{
		// Returns true for an empty array and false at the first stack the player holds too few
		// of.
		foreach (ItemStack stack in items)
		{
			if (itemCount(stack.typeName) < stack.count) return false;
		}
		return true;
	}
	
	
	public static bool Enought(Dictionary<string, int> items)
	{
		foreach (KeyValuePair<string, int> kvp in items) 
		{
			if (itemCount(kvp.Key) < kvp.Value) return false;
		}
		return true;
	}
	
	/// <summary>
	/// Ignores each RemoveItem result, so an item the player is short of is skipped while the
	/// others are still taken. Because the tag is empty, coin and ruby payments log "Payment with
	/// no tag!".
	/// </summary>
	public static void pay(ItemStack[] items, Scaleform.Value vis)
	{
		foreach (ItemStack stack in items)
		{
			RemoveItem(stack.typeName, stack.count, vis, string.Empty);
		}
	}

	public static void pay(Dictionary<string, int> items, Scaleform.Value vis)
	{
		foreach (KeyValuePair<string, int> kvp in items) 
		{
			RemoveItem(kvp.Key, kvp.Value, vis, string.Empty);
		}
	}
	#endregion
	#endregion

	//! collect exact actual count
	//! expensive products are counted twice
	private static int recount()
	{
		// Hidden items, tools and snacks add nothing to the load; item names with no type are only
		// logged.
		totalCount = 0;
		ItemType iType = null;
		foreach (var item in PlayerItems.items)
		{
			iType = Items.GetItemType(item.Key); 
			if (iType != null && iType.category != ItemCategory.HIDDEN
				&& iType.category != ItemCategory.TOOL && !iType.snack)
			{
				// Example: 3 units of a product priced 12 or more add 6; 3 units priced 11 add 3.
				if (iType.category == ItemCategory.PRODUCT && iType.price >= 12)
				{
					totalCount += (2 * item.Value.count);
				}
				else 
				{
					totalCount += item.Value.count;
				}
	        }
			else if (iType == null)
			{
				Debug.Log("" + item.Key + " have no category!");
			}
		}

		return totalCount;
	}

	#region CAPACITY
	/// <summary>
	/// Sums maxCount, the largest amount each non-hidden, non-tool drop can give, and checks that
	/// the sum fits the free capacity. When it does not fit, the repair menu opens as a side
	/// effect.
	/// </summary>
	public static bool canAccommodate(List<EntityDropItem> items)
	{
		int toThat = 0;
		foreach(EntityDropItem item in items)
		{
			ItemType iType = Items.GetItemType(item.itemType);
			if (iType.category != ItemCategory.HIDDEN && iType.category != ItemCategory.TOOL)
			{
				toThat += item.maxCount;
			}
		}
		// Example: capacity 100, totalCount 95 and toThat 6 give 101 > 100, so the result is
		// false.
		bool res = (PlayerItems.capacity >= PlayerItems.totalCount + toThat);
		if (!res) GUID.toRepairMenu();
		return res;
	}

	// check is this stack could be added
	public static bool canAccommodate(DropStack drop)
	{
		return canAccommodate(drop.items);
	}

	// check is this stack could be added
	public static bool canAccommodate(string name, int count)
	{
		// Hidden and tool items always fit; other items open the repair menu when count exceeds
		// the free space.
		ItemType iType = Items.GetItemType(name);
		bool res =  (iType.category == ItemCategory.HIDDEN) || (iType.category == ItemCategory.TOOL) || (PlayerItems.capacity >= PlayerItems.totalCount + count);
		if (!res) GUID.toRepairMenu();
		return res;
	}

	public static bool canAccommodate(ItemStack stack)
	{
		ItemType iType = Items.GetItemType(stack.typeName);
		bool res =  (iType.category == ItemCategory.HIDDEN) || (iType.category == ItemCategory.TOOL) || (PlayerItems.capacity >= PlayerItems.totalCount + stack.count);
		if (!res) GUID.toRepairMenu();
		return res;
	}

	public static bool canAccommodate(List<ItemStack> stacks)
	{
		int toThat = 0;
		for (int i = 0; i < stacks.Count; i++)
		{
			ItemType tmpT = Items.GetItemType(stacks[i].typeName);
			if (tmpT.category != ItemCategory.HIDDEN && tmpT.category != ItemCategory.TOOL)
			{
				toThat += stacks[i].count;
			}
		}
		bool res = (PlayerItems.capacity >= PlayerItems.totalCount + toThat);
		if (!res) GUID.toRepairMenu();
		return res;
	}

	public static bool canAccommodate(Dictionary<string, int> items)
	{
		int toThat = 0;
		
		foreach(KeyValuePair<string, int> kvp in items)
		{
			ItemType iType = Items.GetItemType(kvp.Key);
			if (iType.category != ItemCategory.HIDDEN && iType.category != ItemCategory.TOOL)
				toThat += kvp.Value;
		}
		bool res = (PlayerItems.capacity >= PlayerItems.totalCount + toThat);
		if (!res) GUID.toRepairMenu();
		return res;
	}

	#endregion
}
