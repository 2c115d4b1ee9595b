/*
 * Manages quests: up to three active ones, taken from level-sorted quests in questList whose
 * parent quests are done and filled with random timed quests from generate when fewer are
 * available. Game events reach the on* handlers (builds, farm states, town states, item gains and
 * spends), which raise request progress, and typeList lets a handler return early when no active
 * quest asks for its kind. stepUpdate, hooked to Clocks.stepUpdate, expires generated quests,
 * while tryCollect pays out and refills the list through checkActive. Serialize and Unserialize
 * keep done quest names and active story quest progress as a JSON array, and genTypes is the pool
 * of generator kinds not in use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Scaleform;

public class StoryList : MonoBehaviour
{   // Main class for quests
    /// <summary>
    /// Loops that update, show or save quests look only at the first three entries.
    /// </summary>
    public static List<StoryQuest> activeQuests = new List<StoryQuest>();  // Going to show
    /// <summary>
    /// Indexed by (int)QuestType; a true entry means some active quest may have a request of that
    /// type.
    /// </summary>
    public static bool[] typeList = new bool[6];  // Active quest types
    /// <summary>
    /// Last JSON produced by Serialize, or the loaded save that Unserialize reads.
    /// </summary>
    public static string lastSave = string.Empty;
    public static bool needResave = false;
    public static Value Visuals = null;
    /// <summary>
    /// Quest currently open in the quest menu; tryBoost and tryCollect act on it.
    /// </summary>
    public static StoryQuest lastSeen = null;
    /// <summary>
    /// Each value is an offset that StoryItem.getIcon adds to GUID.gbKey for garden requests.
    /// </summary>
    public static Dictionary<string, int> gardenIcons = new Dictionary<string, int>(); // [GARDEN] Garden name-to-icon cheat sheet
    /// <summary>
    /// Generator kinds that are available. A kind leaves the pool while a quest of that kind is
    /// active and returns when the quest expires or is collected, so it is normally not picked
    /// twice at once.
    /// </summary>
    public static List<qGenType> genTypes = new List<qGenType>();


    /// <summary>
    /// Story quests set up in the inspector; Awake sorts them by level, so checkActive offers
    /// lower-level quests first.
    /// </summary>
    public List<StoryQuest> questList;

    public static StoryList instance;

    void Awake()
    {
        instance = this;

        // ========= [GARDEN] Garden name-to-icon cheat sheet ================================
        gardenIcons["gb_wheat"] = 0;
        gardenIcons["gb_corn"] = 10;
        gardenIcons["gb_beet"] = 8;
        gardenIcons["gb_cabbage"] = 9;
        gardenIcons["gb_carrot"] = 3;
        gardenIcons["gb_potato"] = 7;
        gardenIcons["gb_pumpkin"] = 5;
        gardenIcons["gb_cane"] = 6;
        gardenIcons["gb_tomato"] = 4;
        gardenIcons["gb_flax"] = 1;
        gardenIcons["gb_cotton"] = 2;

        questList.Sort(StoryQuest.compByLvl);

        // The initial pool holds each generator kind once; story is not in it, and neither
        // stepUpdate nor tryCollect adds it back.
        genTypes.Add(qGenType.goNuts);
        genTypes.Add(qGenType.plantTree);
        genTypes.Add(qGenType.plantSeeds);
        genTypes.Add(qGenType.craftFast);
        genTypes.Add(qGenType.craftLong);
        genTypes.Add(qGenType.massSell);
        genTypes.Add(qGenType.shopSell);

        // Ties stepUpdate to the clock tick.
        Clocks.stepUpdate += stepUpdate;
    }

    public static void stepUpdate()
    {   // Update active quests & their timer
        // Nothing runs before the GUI is ready or while training is active.
        if (!GUID.ready || Traning.isActive) return;

        bool redraw = false, recheck = false;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Update timers & special
            // Story quests have no timer, and completed quests wait to be collected, so neither
            // kind expires here.
            if (activeQuests[i].madeBy == qGenType.story || activeQuests[i].checkDone()) continue;
            if (activeQuests[i].timer < Clocks.time)
            {   // Remove and update list
                recheck = true;
                if (GUID.questMenu.GetMember("isOpen").GetBool() && lastSeen == activeQuests[i])
                {   // Force close menu
                    GUID.questMenu.Invoke("close");
                }
                // The expired quest's kind goes back into the generator pool.
                genTypes.Add(activeQuests[i].madeBy);
                // The i-- together with the recomputed Mathf.Min bound lets the next quest slide
                // into this index without being skipped.
                activeQuests.RemoveAt(i--);  // By timer
            }
            else
            {   // Update
                activeQuests[i].redraw();
                redraw = true;
                if (GUID.questMenu.GetMember("isOpen").GetBool() && lastSeen == activeQuests[i])
                {   
                    GUID.questMenu.GetMember("txtTimer").SetMember("text", Clocks.secToStr(activeQuests[i].timer - Clocks.time));
                }
            }
        }
        // An expiry refills the list through checkActive, which refreshes the buttons itself;
        // otherwise only a redraw needs the button update.
        if (recheck) checkActive();
        else if (redraw) GUID.questButs.Invoke("update");
    }

    /// <summary>
    /// Builds a quest of one generator kind. Exp grows with the square of the player level and the
    /// reward is twice the exp. Example: level 10 gives exp 2 + 100 / 20 = 7 and reward 14; level
    /// 15 gives 2 + 11 = 13 and 26.
    /// </summary>
    public static StoryQuest generate()
    {   // Generate random
        StoryQuest temp = new StoryQuest();
        temp.exp = 2 + Player.instance.level * Player.instance.level / 20;
        temp.reward = temp.exp * 2;
        temp.request = new List<StoryItem>();

        List<string> tradableEntities = Entities.tradeFilter();
        Dictionary<string, float> trees = Entities.getTreeFill();
        // plantTree is taken out of the pool for this pick when the player is below level 6 or
        // trees fill more than 3.5. Because of the &&, Remove runs only under that condition, and
        // noTrees is true only if plantTree was actually in the pool, so it is put back
        // afterwards.
        bool noTrees = (Player.instance.level < 6 || trees["total"] > 3.5f) && genTypes.Remove(qGenType.plantTree);  // out of this pick only
        // Collect what we have to spare
        Dictionary<string, int> toSpare = new Dictionary<string, int>();
        // toSpare maps each tradable non-shop good to the held count, and minAmount tracks the
        // smallest of those counts.
        int minAmount = int.MaxValue;
        for (int i = 0; i < Mobs.instance.nonShopGoods.Count; i++)
        {   // [WARNING] Shields away on coconut quests
            if (!tradableEntities.Contains(Mobs.instance.nonShopGoods[i])) continue;
            toSpare[Mobs.instance.nonShopGoods[i]] = PlayerItems.itemCount(Mobs.instance.nonShopGoods[i]);
            if (toSpare[Mobs.instance.nonShopGoods[i]] < minAmount) minAmount = toSpare[Mobs.instance.nonShopGoods[i]];
        }

        // Prepare to generate
        if (PlayerItems.totalCount / (float)PlayerItems.capacity > 0.85f && UnityEngine.Random.value < 0.2f && (genTypes.Contains(qGenType.goNuts) || genTypes.Contains(qGenType.craftFast)))
        {   // Free storage
            // goNuts wins on a 25% roll or when craftFast is not in the pool.
            if ((UnityEngine.Random.value > 0.75f && genTypes.Contains(qGenType.goNuts))
                || !genTypes.Contains(qGenType.craftFast)) temp.madeBy = qGenType.goNuts;
            else temp.madeBy = qGenType.craftFast;
        }
        else if (PlayerItems.totalCount / (float)PlayerItems.capacity < 0.25f && UnityEngine.Random.value < 0.2f && (genTypes.Contains(qGenType.craftLong) || genTypes.Contains(qGenType.plantSeeds)))
        {   // clear Spare initems
            // craftLong wins on a 50% roll or when plantSeeds is not in the pool.
            if ((UnityEngine.Random.value > 0.5f && genTypes.Contains(qGenType.craftLong))
                || !genTypes.Contains(qGenType.plantSeeds)) temp.madeBy = qGenType.craftLong;
            else temp.madeBy = qGenType.plantSeeds;
        }
        else if (trees.Count > 1 && (trees["total"] < 0.75f || trees.ContainsValue(0.0f)) && UnityEngine.Random.value < 0.2f && genTypes.Contains(qGenType.plantTree))
        {   // Grow TREE
            temp.madeBy = qGenType.plantTree;
        }
        else if (Entities.getGbFill() > 0.75f && UnityEngine.Random.value < 0.2f && genTypes.Contains(qGenType.plantSeeds))
        {   // buy seeds
            temp.madeBy = qGenType.plantSeeds;
        }
        else if (minAmount < 2 && UnityEngine.Random.value < 0.2f && genTypes.Contains(qGenType.massSell))
        {   // Mass-sell single store item
            temp.madeBy = qGenType.massSell;
        }
        else if (Entities.shopsEmpty() && UnityEngine.Random.value < 0.2f && genTypes.Contains(qGenType.shopSell))
        {   // Ship and sell
            temp.madeBy = qGenType.shopSell;
        }
        else
        {   // Remains
            temp.madeBy = genTypes[UnityEngine.Random.Range(0, genTypes.Count)];
        }
        // The chosen kind stays out of the pool until its quest expires or is collected.
        genTypes.Remove(temp.madeBy);
        if (noTrees) genTypes.Add(qGenType.plantTree);

        List<string> tmpList;
        StoryItem toAdd;
        int needed = 0;
        switch (temp.madeBy)
        {   // Will expire most likely
            // Asks the player to gain 5 + level / 8 coconuts (level 16 gives 7) and to spend 2.
            case qGenType.goNuts:
                toAdd = new StoryItem();
                toAdd.name = "coconut";
                toAdd.count = 5 + Player.instance.level / 8;
                toAdd.type = QuestType.GetItem;
                temp.request.Add(toAdd);

                toAdd = new StoryItem();
                toAdd.name = "coconut";
                toAdd.count = 2;
                toAdd.type = QuestType.SpendItem;
                temp.request.Add(toAdd);
                break;
            // Once "total" is removed, only per-tree fills remain. Every tree tied at the smallest
            // fill is collected and one is picked at random; for example, fills 0.2, 0 and 0 keep
            // the two zero-fill trees.
            case qGenType.plantTree:
                float minFill = float.MaxValue;
                tmpList = new List<string>();
                trees.Remove("total");
                foreach (KeyValuePair<string, float> tr in trees)
                {
                    if (tr.Value < minFill)
                    {   // One of the least needed spaces
                        tmpList.Clear();
                        minFill = tr.Value;
                    }
                    if (tr.Value == minFill)
                    {   // One of the least needed spaces
                        tmpList.Add(tr.Key);
                    }
                }
                toAdd = new StoryItem();
                toAdd.name = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                toAdd.count = 4;
                toAdd.type = QuestType.Entity;
                temp.request.Add(toAdd);
                break;
            case qGenType.plantSeeds:
                tmpList = new List<string>();
                foreach (var tp in Items.instance.types)
                {
                    if (tp.plantable && tradableEntities.Contains(tp.name)) tmpList.Add(tp.name);
                }
                // Two distinct seeds are requested, or three when more than four candidates exist
                // and a 50% roll passes. Each pick is removed from tmpList so names don't repeat;
                // the later cases use the same pattern.
                needed = 2;
                if (tmpList.Count > 4 && UnityEngine.Random.value > 0.5f) needed = 3;
                while (needed > 0 && tmpList.Count > 0)
                {
                    needed--;
                    toAdd = new StoryItem();
                    toAdd.name = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                    tmpList.Remove(toAdd.name);
                    toAdd.target = "gb_empty";
                    // Progress rises when onFarmState reports entity "gb_empty" entering a state
                    // named after the seed.
                    toAdd.count = 2 + Player.instance.level / 8;
                    toAdd.type = QuestType.FarmState;
                    temp.request.Add(toAdd);
                }
                break;
            case qGenType.craftFast:
                tmpList = new List<string>();
                foreach (string itp in toSpare.Keys)
                {   // Should be a short list
                    tmpList.Add(itp);
                }
                tmpList.Remove("coconut");  // For obvious reasons
                needed = 2;
                if (tmpList.Count > 4 && UnityEngine.Random.value > 0.5f) needed = 3;
                while (needed > 0 && tmpList.Count > 0)
                {
                    needed--;
                    toAdd = new StoryItem();
                    toAdd.name = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                    tmpList.Remove(toAdd.name);
                    // Items that are not products get a flat count of 4.
                    if (Items.GetItemType(toAdd.name).category != ItemCategory.PRODUCT)
                    {   // Item not an entity product. Can not craft, gather, or buy
                        toAdd.count = 4;
                    }
                    else
                    {   // Find entity
                        Entity craft = Entities.howToCraft(toAdd.name);
                        toAdd.target = craft.name;
                        // The 5 s default applies when no state of the crafting entity has this
                        // item as its first drop.
                        float craftTime = 5f;
                        foreach (EntityState en in craft.states)
                        {
                            if (en.stateDrop.dropItems.Count > 0 && en.stateDrop.dropItems.Count > 0 && en.stateDrop.dropItems[0].itemType == toAdd.name)
                            {
                                craftTime = en.timer;
                                break;
                            }
                        }
                        // Count is min(5, (int)(5 / (craftTime - 2.5))) and at least 1, so faster
                        // crafts ask for more. Example: 3.5 s gives 5, 5 s gives 2, and 10 s gives
                        // 0, which is raised to 1.
                        toAdd.count = Mathf.Min(5, (int)(5f / (craftTime - 2.5f)));
                        if (toAdd.count <= 0) toAdd.count = 1;
                    }
                    toAdd.type = QuestType.GetItem;
                    temp.request.Add(toAdd);
                }
                break;
            case qGenType.craftLong:
                tmpList = new List<string>();
                foreach (var tp in Items.instance.types)
                {
                    // Candidates are tradable products outside nonShopGoods whose name does not
                    // end in "_food".
                    if (tp.category == ItemCategory.PRODUCT && tradableEntities.Contains(tp.name) && !Mobs.instance.nonShopGoods.Contains(tp.name) && !tp.name.EndsWith("_food")) tmpList.Add(tp.name);
                }
                needed = 2;
                if (tmpList.Count > 6 && UnityEngine.Random.value > 0.5f) needed = 3;
                while (needed > 0 && tmpList.Count > 0)
                {
                    needed--;
                    toAdd = new StoryItem();
                    string itName = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                    tmpList.Remove(itName);
                    Entity craft = Entities.howToCraft(itName);
                    // The request targets the crafting entity and names the state whose first drop
                    // is the item, so its progress comes from onFarmState for that entity and
                    // state.
                    toAdd.target = craft.name;
                    foreach (EntityState en in craft.states)
                    {
                        if (en.stateDrop.dropItems.Count > 0 && en.stateDrop.dropItems.Count > 0 && en.stateDrop.dropItems[0].itemType == itName)
                        {   // I'm sure there will be only one
                            toAdd.name = en.name;
                            break;
                        }
                    }
                    toAdd.count = 1;
                    toAdd.type = QuestType.FarmState;
                    temp.request.Add(toAdd);
                }
                break;
            case qGenType.massSell:
                tmpList = new List<string>();
                foreach (string itp in toSpare.Keys)
                {   // There is around 10 items total. Won't be a large nested switch-case
                    tmpList.Add(itp);
                }

                needed = 2;
                if (tmpList.Count > 3 && UnityEngine.Random.value > 0.5f) needed = 3;
                while (needed > 0 && tmpList.Count > 0)
                {
                    needed--;
                    toAdd = new StoryItem();
                    toAdd.name = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                    tmpList.Remove(toAdd.name);
                    // Each massSell pick asks the player to spend one unit of a good they have to
                    // spare.
                    toAdd.count = 1;
                    toAdd.type = QuestType.SpendItem;
                    temp.request.Add(toAdd);
                }
            break;
            case qGenType.shopSell:
                tmpList = new List<string>();
                foreach (TownShop enUse in PlayerEntities.instance.tradeEntities)
                {   // Add towns
                    tmpList.Add(enUse.name);
                }
                // Add cars
                foreach (Car car in CarPark.carIDs.Values)
                {
                    // Cars qualify when they have cargo room, are not delivery cars and are
                    // unlocked at the player's level; they are named with an "sh_" prefix. Each
                    // pick needs one TownState event with that name.
                    if (car.maxCargo > 0 && !car.delivery && car.levelNeeded <= Player.instance.level) tmpList.Add("sh_" + car.name);
                }

                needed = 2;
                if (tmpList.Count > 6 && UnityEngine.Random.value > 0.5f) needed = 3;
                while (needed > 0 && tmpList.Count > 0)
                {
                    needed--;
                    toAdd = new StoryItem();
                    toAdd.name = tmpList[UnityEngine.Random.Range(0, tmpList.Count)];
                    tmpList.Remove(toAdd.name);
                    toAdd.target = string.Empty;
                    toAdd.count = 1;
                    toAdd.type = QuestType.TownState;
                    temp.request.Add(toAdd);
                }
                break;
        }
        // The recursive call runs while this kind is still out of the pool, so it cannot be picked
        // again; the kind is returned only afterwards.
        if (temp.request.Count == 0)
        {   // Nothing of that kind to ask for (no shop yet): another kind, this one stays available
            StoryQuest other = generate();
            genTypes.Add(temp.madeBy);
            return other;
        }
        // Generated quests expire 300 seconds of Clocks.time after creation; stepUpdate removes
        // them once the clock passes the timer.
        temp.timer = Clocks.time + 300L;
        // The name is the enum text, such as "goNuts". getQuestID cannot find such names in
        // questList, so Unserialize does not restore generated quests.
        temp.name = temp.madeBy.ToString();
        return temp;
    }

    /// <summary>
    /// Linear search by name over questList; returns -1 when no quest has that name.
    /// </summary>
    public static int getQuestID(string qName)
    {   // Search through
        for (int i = 0; i < instance.questList.Count; i++)
        {
            if (instance.questList[i].name == qName) return i;
        }
        return -1;
    }

    // [UI] Click events
    public static void tryOpenQuest(string qName)
    {   // Open menu with quest qName, call menu functions
        // Only the first three active quests can be opened, and an unknown name does nothing.
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {
            if (activeQuests[i].name == qName)
            {
                lastSeen = activeQuests[i];
                GUID.toQuestWindow(lastSeen);
                GUID.questMenu.Invoke("open");
                if(!lastSeen.seen)
                {
                    lastSeen.seen = true;
                    needResave = true;
                }
                // Flash quest
                lastSeen.update = false;
                // update was just cleared, so this redraw drops the updated mark.
                lastSeen.redraw();
                GUID.questButs.Invoke("update");
                // needResave is set on every open, not only when seen changes.
                needResave = true;
                return;
            }
        }
    }

    /// <summary>
    /// Finishes request link of the open quest for rubies. Buildings other than gardens ("gb_") and
    /// trees ("tr_") cost 5 per missing unit, and everything else costs 1. Example: count 4 with
    /// progress 1 on a building costs 15 rubies. If RemoveItem refuses, the method returns without
    /// refreshing.
    /// </summary>
    public static void tryBoost(int link)
    {   // Boost quest progress
        if (lastSeen == null) return;

        if (lastSeen.request[link].progress < lastSeen.request[link].count)
        {   // If something left
            if (lastSeen.request[link].type == QuestType.Entity && !lastSeen.request[link].name.StartsWith("gb_") && !lastSeen.request[link].name.StartsWith("tr_"))
            {
                if (!PlayerItems.RemoveItem("ruby", (lastSeen.request[link].count - lastSeen.request[link].progress) * 5, null, "Quest boost")) return;
            } else
            {
                if (!PlayerItems.RemoveItem("ruby", (lastSeen.request[link].count - lastSeen.request[link].progress), null, "Quest boost")) return;
            }
            
            lastSeen.request[link].progress = lastSeen.request[link].count;
            lastSeen.redraw();
            needResave = true;
        }
        // The window and buttons refresh even when the request was already complete.
        GUID.toQuestWindow(lastSeen);
        GUID.questMenu.Invoke("update");
        GUID.questButs.Invoke("update");
    }

    public static void tryCollect()
    {   // Let character claim a reward
        // Only a complete quest that is still in activeQuests pays out; otherwise lastSeen is just
        // cleared.
        if (lastSeen == null || !lastSeen.checkDone() || !activeQuests.Contains(lastSeen))
        {
            lastSeen = null;
            return;
        }

        Value targetButt = GUID.questMenu.GetMember("okButton");
        ItemFly fly = PlayerItems.AddItem("exp", lastSeen.exp, targetButt);
        fly.fromMap = false;
        fly.goFly();
        // Pick currency. If special
        if (lastSeen.madeBy == qGenType.story) fly = PlayerItems.AddItem("ruby", lastSeen.reward, targetButt);
        else
        {
            // Generated quests pay coins and put their kind back in the pool if it is missing;
            // story quests pay rubies instead.
            fly = PlayerItems.AddItem("coin", lastSeen.reward, targetButt);
            if (!genTypes.Contains(lastSeen.madeBy)) genTypes.Add(lastSeen.madeBy);
        }
        fly.fromMap = false;
        fly.goFly();

        // Remove and update everything
        lastSeen.done = true;
        // The quest is removed before checkType runs, so the type flags reflect only the remaining
        // quests.
        activeQuests.Remove(lastSeen);

        for (int i = 0; i < lastSeen.request.Count; i++)
        {   // [WARNING] Shields away after that
            checkType(lastSeen.request[i].type);
        }

        lastSeen = null;
        needResave = true;
        // Fills the freed slot with a newly unlocked or generated quest.
        checkActive();
    }

    // [ SAVE ]
    public static void Unserialize()
    {
        // Reads the JSON array in lastSave. String entries mark story quests as done; object
        // entries restore an active quest by name, with its seen flag and per-request progress
        // strings. Unknown names are skipped.
        JSONObject parsedLastSave = new JSONObject(lastSave);
        Dictionary<string, int> cachedBuildings = null;

        foreach (JSONObject q in parsedLastSave.list)
        {   // Determine save type ( done - string, active - object )
            int index = -1;
            if (q.type == JSONObject.Type.STRING)
            {   // Completed
                index = getQuestID(q.str);
                if (index >= 0) instance.questList[index].done = true;
            }
            else
            {   // Active
                if (q.type != JSONObject.Type.OBJECT || q.keys.Count == 0) continue;
                if (q.HasField("name")) index = getQuestID(q.GetField("name").str);
                if (index < 0) continue;

                instance.questList[index].seen = q.HasField("seen");
                if (q.HasField("pro"))
                {   // Spare sorting without lags
                    JSONObject pro = q.GetField("pro");
                    int cycId = 0;
                    foreach (JSONObject quin in pro.list)
                    {
                        if (cycId >= instance.questList[index].request.Count) break;
                        // Progress values pair with requests by position, and extra entries are
                        // ignored.
                        instance.questList[index].request[cycId].progress = int.Parse(quin.str);
                        cycId++;
                    }
                    // Don't track objectives type without progress
                }

                // Special case: buildings made 
                for (int i = 0; i < instance.questList[index].request.Count; i++)
                {
                    if (instance.questList[index].request[i].type == QuestType.Entity)
                    {   // Get builing progess
                        // Building counts are fetched once and passed on to checkActive. Saved
                        // Entity progress is raised to the current building count when that is
                        // higher, which is why Serialize does not need to store Entity-only
                        // progress.
                        if (cachedBuildings == null) cachedBuildings = PlayerEntities.getEntityCount();
                        if (cachedBuildings.ContainsKey(instance.questList[index].request[i].name) && instance.questList[index].request[i].progress < cachedBuildings[instance.questList[index].request[i].name])
                            instance.questList[index].request[i].progress = cachedBuildings[instance.questList[index].request[i].name];
                    }
                    typeList[(int)instance.questList[index].request[i].type] = true;
                }
                // Restored quests go in first. With fewer than three, checkActive adds more;
                // otherwise needResave is set so the next save rewrites the list.
                activeQuests.Add(instance.questList[index]);
            }
        }
        // Queue
        if (activeQuests.Count < 3) checkActive(cachedBuildings);
        else needResave = true;  // If requied to remove done quests
    }

    public static string Serialize()
    {   // Save all to JSON
        // Returns the cached string until needResave is set. The output holds done names as
        // strings, then up to three objects with "name", an empty "seen" field whose presence is
        // the flag, and an optional "pro" array of progress strings.
        if (!needResave) return lastSave;
        JSONObject save = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < instance.questList.Count; i++)
        {   // Completed (history)
            if (instance.questList[i].done)
            {   // Can do it other way
                JSONObject qComp = new JSONObject(JSONObject.Type.STRING);
                qComp.str = instance.questList[i].name;
                save.Add(qComp);
            }
        }

        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++) //Count is limited by quests, not by list
        {   // Active ones
            JSONObject qActive = new JSONObject(JSONObject.Type.OBJECT);
            qActive.AddField("name", activeQuests[i].name);
            if (activeQuests[i].seen)
            {   // Since each seen will have added cached values
                qActive.AddField("seen", string.Empty);
            }
            // "pro" is written only when checkTry finds progress on a non-Entity request, because
            // Entity progress is rebuilt from building counts at load.
            if (activeQuests[i].checkTry())
            {
                JSONObject pro = new JSONObject(JSONObject.Type.ARRAY);
                for (int j = 0; j < activeQuests[i].request.Count; j++)
                {
                    JSONObject qProgress = new JSONObject(JSONObject.Type.STRING);
                    qProgress.str = activeQuests[i].request[j].progress.ToString();
                    pro.Add(qProgress);
                }
                qActive.AddField("pro", pro);
            }
            save.Add(qActive);
        }
        lastSave = save.print();
        needResave = false;
        return lastSave;
    }

    /// <summary>
    /// Returns whether any quest was added. Walks the level-sorted questList, skipping done,
    /// too-high-level and already-active quests, and adds those whose parents are all done until
    /// three are active. Generated quests then fill any remaining places.
    /// </summary>
    public static bool checkActive(Dictionary<string, int> builds=null)
    {   // Check if any new quests unavailable. Call on game startup and on quest complete
        if (!GUID.ready || Traning.isActive) return false;

        bool collecting = false;
        for (int i = 0; i < instance.questList.Count; i++)
            {
                if (instance.questList[i].done || instance.questList[i].level > Player.instance.level || activeQuests.Contains(instance.questList[i])) continue; // Current quest unavailable
                bool check = true;
                for (int j = 0; j < instance.questList[i].parents.Length; j++)
                {   // Check if parent exists
                    int parentID = getQuestID(instance.questList[i].parents[j]);
                    // A parent name missing from questList is logged but does not block the child
                    // quest.
                    if (parentID < 0) Debug.LogError("Quest parent " + instance.questList[i].parents[j] + " not found for " + instance.questList[i].name);
                    else if (!instance.questList[parentID].done)
                    {   // Not ready
                        check = false;
                        break;
                    }
                }

                if (check)
                {   // Only display a limited amount of active quests, but every available one still has to be processed
                    // A newly added quest starts unseen, so redraw shows the new mark until it is
                    // opened.
                    instance.questList[i].seen = false;
                    activeQuests.Add(instance.questList[i]);
                    // Always check for cached count - because game loads to early to update before launching here
                    for (int j = 0; j < instance.questList[i].request.Count; j++)
                    {
                        typeList[(int)instance.questList[i].request[j].type] = true;
                        if (instance.questList[i].request[j].type == QuestType.Entity)
                        { 
                            if(builds == null) builds = PlayerEntities.getEntityCount();
                            // Entity progress starts at the current building count when that is
                            // higher.
                            if (builds.ContainsKey(instance.questList[i].request[j].name) && instance.questList[i].request[j].progress < builds[instance.questList[i].request[j].name]) instance.questList[i].request[j].progress = builds[instance.questList[i].request[j].name];
                        }
                    }
                    collecting = true;
                    if (activeQuests.Count >= 3) break;
                }
            }
        // This loop ends only because generate always returns a quest with at least one request.
        while (activeQuests.Count < 3)
        {   // Generate quest instead
            StoryQuest gen = generate();
            for (int j = 0; j < gen.request.Count; j++)
            {   // Same fix as above
                typeList[(int)gen.request[j].type] = true;
                if (gen.request[j].type == QuestType.Entity)
                {
                    if (builds == null) builds = PlayerEntities.getEntityCount();
                    if (builds.ContainsKey(gen.request[j].name) && gen.request[j].progress < builds[gen.request[j].name]) gen.request[j].progress = builds[gen.request[j].name];
                }
            }
            activeQuests.Add(gen);
            collecting = true;
        }
        // Fetching building counts also triggers a save, because Entity progress may have changed.
        if (collecting || builds != null) needResave = true;
        // Without a bound UI list, quests are collected but nothing is drawn.
        if (Visuals == null) return collecting;

        Visuals.SetArraySize((uint)Mathf.Min(3, activeQuests.Count));
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {
            // Existing elements are reused; only undefined slots get new objects.
            if (Visuals.GetElement((uint)i).IsUndefined())
            {   // Prepare quests movieclip space
                Visuals.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            activeQuests[i].Visuals = Visuals.GetElement((uint)i);

            activeQuests[i].Visuals.SetMember("txtQuest", activeQuests[i].name);  // [WARNING] qName ~ visualName
            activeQuests[i].redraw();
        }
        GUID.questButs.Invoke("update");
        return collecting;
    }

    /// <summary>
    /// Sets the flag first and clears it only when none of the first three active quests has a
    /// request of that type.
    /// </summary>
    public static void checkType(QuestType toCheck)
    {   // If any of activeQuests contains type - return, else false
        typeList[(int)toCheck] = true;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // [WARNING] Shields away
            if (activeQuests[i].hasType(toCheck)) return;
        }
        typeList[(int)toCheck] = false;
    }

    /* *** CHECKS *** */
    public static void onBuild(string eName)
    {   // Check every request. Require EXACT matching entity name
        // Sets progress to the absolute count from PlayerEntities.getSingleCount instead of adding
        // to it. The count is fetched once per call and shared by every matching request.
        if (!typeList[(int)QuestType.Entity]) return;
        bool presence = false;
        int final = -1;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Who cares about concurrency
            if (!activeQuests[i].hasType(QuestType.Entity)) continue;
            for (int j = 0; j < activeQuests[i].request.Count; j++)
            {
                if (activeQuests[i].request[j].type == QuestType.Entity && activeQuests[i].request[j].name == eName)
                {
                    if (final == -1)
                    {   // Cache count to not topple sequential calculations
                        // It really is a bad thing indeed
                        final = PlayerEntities.getSingleCount(eName);
                    }
                    activeQuests[i].request[j].progress = final;
                    activeQuests[i].update = true;  // Need it to recalculate requirements
                    activeQuests[i].redraw();
                    presence = true;
                }
            }
        }
        if (presence)
        {
            needResave = true;
            GUID.questButs.Invoke("update");
        }
    }
    /// <summary>
    /// Adds one per event to requests whose target equals the entity name and whose name equals the
    /// state name.
    /// </summary>
    public static void onFarmState(string eName, string stateName)
    {   // Be careful with switch to glass
        if (!typeList[(int)QuestType.FarmState]) return;
        
        bool presence = false;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Yep, expensive
            if (!activeQuests[i].hasType(QuestType.FarmState)) continue;
            for (int j = 0; j < activeQuests[i].request.Count; j++)
            {
                if (activeQuests[i].request[j].type == QuestType.FarmState && activeQuests[i].request[j].target == eName && activeQuests[i].request[j].name == stateName)
                {
                    activeQuests[i].request[j].progress ++;
                    activeQuests[i].update = true;  // Need it to recalculate requirements
                    activeQuests[i].redraw();
                    presence = true;
                }
            }
        }
        if (presence)
        {
            needResave = true;
            GUID.questButs.Invoke("update");
        }
    }
    /// <summary>
    /// Adds one per event to TownState requests named eName; target is not compared.
    /// </summary>
    public static void onTownState(string eName)
    {   // HEAVY FUNCTION
        if (!typeList[(int)QuestType.TownState]) return;

        bool presence = false;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Quests is small; may have traversed anyway
            if (!activeQuests[i].hasType(QuestType.TownState)) continue;
            for (int j = 0; j < activeQuests[i].request.Count; j++)
            {
                if (activeQuests[i].request[j].type == QuestType.TownState && activeQuests[i].request[j].name == eName)
                {   // Complete request
                    activeQuests[i].request[j].progress += 1;
                    activeQuests[i].update = true;  // Need it to recalculate requirements
                    activeQuests[i].redraw();
                    presence = true;
                }
            }
        }
        if (presence)
        {
            needResave = true;
            GUID.questButs.Invoke("update");
        }
    }

    /// <summary>
    /// Called by PlayerItems.OnItemsUpdate for positive gains; adds count to matching GetItem
    /// requests. Progress may pass count, since checkDone only needs progress to be at least count.
    /// </summary>
    public static void onItemGet(string typeName, int count=1)
    {   // Use 'PlayerItems.ItemWasCached' in update function
        if (!typeList[(int)QuestType.GetItem]) return;

        bool presence = false;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Own category
            if (!activeQuests[i].hasType(QuestType.GetItem)) continue;
            for (int j = 0; j < activeQuests[i].request.Count; j++)
            {
                if (activeQuests[i].request[j].type == QuestType.GetItem && activeQuests[i].request[j].name == typeName)
                {
                    activeQuests[i].request[j].progress += count;
                    activeQuests[i].update = true;  // Need it to recalculate requirements
                    activeQuests[i].redraw();
                    presence = true;
                }
            }
        }
        if (presence)
        {
            needResave = true;
            GUID.questButs.Invoke("update");
        }
    }

    /// <summary>
    /// Adds count to matching SpendItem requests in the same way that onItemGet does for gains.
    /// </summary>
    public static void onItemSpend(string typeName, int count = 1)
    {   // Use 'PlayerItems.ItemWasCached' in update function
        if (!typeList[(int)QuestType.SpendItem]) return;

        bool presence = false;
        for (int i = 0; i < Mathf.Min(3, activeQuests.Count); i++)
        {   // Own category
            if (!activeQuests[i].hasType(QuestType.SpendItem)) continue;
            for (int j = 0; j < activeQuests[i].request.Count; j++)
            {
                if (activeQuests[i].request[j].type == QuestType.SpendItem && activeQuests[i].request[j].name == typeName)
                {
                    activeQuests[i].request[j].progress += count;
                    activeQuests[i].update = true;  // Need it to recalculate requirements
                    activeQuests[i].redraw();
                    presence = true;
                }
            }
        }
        if (presence)
        {
            needResave = true;
            GUID.questButs.Invoke("update");
        }
    }
}
