/*
 * Keeps every placed entity of a Unity scene whose visuals live in a Scaleform movie: farm
 * buildings and animals, plants, wild plants, nests, town shops and decor, each in its own list on
 * the singleton instance. Drops from the shop or from a drag arrive in tryEntityBuy and tryBack,
 * which test the spot against takenCells, a shared list of occupied grid cells, then clone a
 * prefab, give it an ID from assignID and file it in the matching list. A clock step runs the
 * timers of these entities. Serialize flattens them, with land, building levels and cut wild
 * cells, into one cached JSON array, and Unserialize rebuilds the whole map from that array and
 * the wilds asset, creating the fixed buildings and containers first. Almost all state is static
 * and reached through instance, so Awake must have run before any static method is called.
 */
using Scaleform;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Scene component whose Awake stores it in instance; the static methods reach the entity lists
/// only through that reference, so they throw until the component has woken.
/// </summary>
public class PlayerEntities : MonoBehaviour
{
    /// <summary>
    /// JSON array text last built by Serialize; Unserialize also parses its saved state from this
    /// field, so it has to hold the save before loading starts.
    /// </summary>
    public string serializedEntities;
    /// <summary>
    /// JSON array of strings, each split on '_' into a prefab tag, a cell x and a cell y; when no
    /// asset is set, Unserialize spawns no wild plants.
    /// </summary>
    public TextAsset wilds;

    /// <summary>
    /// Scaleform display objects set from outside this class; mapRoot creates and destroys every
    /// entity and container here, and farmRoot and cityRoot have automatic ordering turned off
    /// while Unserialize runs.
    /// </summary>
    public static Value mapView;
    public static Value mapRoot;
    public static Value farmRoot;
    public static Value cityRoot;
    public static Value groundRoot;
    public static Value hotelBlock;
    public static Value mapSlots;
    /// <summary>
    /// Kind of entity being dragged; the public checkSpot lets SHOP and DECOR through its cell
    /// test, and reports blocked for NONE when skip is set. Both drop handlers reset it to NONE.
    /// </summary>
    public static EntityTypes dragType;
    public static PlaceType dragSlot;
    public static string dragName;
    public static Vector2 dragSize;
    /// <summary>
    /// Set in Awake; every static method below depends on it.
    /// </summary>
    public static PlayerEntities instance;

    /// <summary>
    /// Factories, garden beds and animals; animals sit here for timers and ID lookup, but Serialize
    /// leaves them out.
    /// </summary>
    public List<Entity> farmEntities = new List<Entity>();
    public List<Plant> plantEntities = new List<Plant>();
    /// <summary>
    /// Wild plants from the wilds asset plus the harbor palms made in Unserialize; getEntityCount
    /// and getAllClip do not include them, and stepUpdate only replays their first tree stage.
    /// </summary>
    public List<Plant> wildEntities = new List<Plant>();
    public List<Petholder> nestEntities = new List<Petholder>();
    public List<TownShop> tradeEntities = new List<TownShop>();
    public List<Decor> decorEntities = new List<Decor>();
    /// <summary>
    /// Three containers created in Unserialize, each filled with a row of palms.
    /// </summary>
    public static List<Value> harborBlocks = new List<Value>();
    /// <summary>
    /// Fixed buildings keyed by their premadeObject value, while their Scaleform ID is the negated
    /// value, so TapHandler negates the tapped ID to find them. An entry holds null when
    /// createPremade found no clip.
    /// </summary>
    public static Dictionary<int, Value> premade = new Dictionary<int, Value>();
    /// <summary>
    /// Cut wild cells: key "x_y", value the number of turnOnDestroy steps to follow when spawning,
    /// or -1 once the chain has run out and nothing is spawned.
    /// </summary>
    public static Dictionary<string, int> wildCuts = new Dictionary<string, int>();
    /// <summary>
    /// Containers that hold wild plants: -1, -2 and -3 are fixed strips, 1 up to the farm block
    /// count minus one follow the farm blocks, and 30 to 33 and 40 to 42 are the rows built in
    /// Unserialize.
    /// </summary>
    public static Dictionary<int, Value> wildBlocks = new Dictionary<int, Value>();
    /// <summary>
    /// Cross markers on town blocks not yet owned, keyed by town index counted with the beach root
    /// skipped.
    /// </summary>
    public static Dictionary<int, Value> townBlocks = new Dictionary<int, Value>();
    /// <summary>
    /// Occupied grid cells, each stored as column * 1000 + row, so cell (3, 4) is 3004. Being a
    /// List it keeps duplicates, and Contains scans it linearly.
    /// </summary>
    public static List<int> takenCells = new List<int>();
    public static List<int> goneNuts = new List<int>();

    /// <summary>
    /// Plain strings kept from the save and written back unchanged by Serialize.
    /// </summary>
    public static List<string> notProduced = new List<string>();
    /// <summary>
    /// Plant IDs waiting to be dropped from plantEntities; drained at the end of each stepUpdate.
    /// </summary>
    public static List<int> killIDs = new List<int>();
    /// <summary>
    /// IDs that open the territory window when tapped.
    /// </summary>
    public static List<int> fenceIDs = new List<int>();

    /// <summary>
    /// Last ID handed out; nothing here resets it, so IDs keep rising for the life of the process.
    /// </summary>
    static int lastID = 0;
    /// <summary>
    /// ID of the entity whose drag timer is running, or -1 for none.
    /// </summary>
    public static int lastGrab = -1;
    /// <summary>
    /// Serialize rebuilds its JSON only while this is set, otherwise it returns the cached string;
    /// it clears the flag after each rebuild.
    /// </summary>
    public static bool needResave = false;
    /// <summary>
    /// When set, Serialize rebuilds Plant.wildCuts from the wildCuts dictionary instead of reusing
    /// the loaded object.
    /// </summary>
    public static bool wildsResave = false;
    /// <summary>
    /// True while Unserialize runs; suppresses per-plant container ordering in register and the
    /// training call in tryEntityBuy.
    /// </summary>
    public static bool loadInProgress = false;


    /// <summary>
    /// Pre-increments, so the first ID is 1 and every read uses one up, even for disabled fence
    /// pieces and signs. Keeping these positive separates them from the negative premade IDs in
    /// TapHandler.
    /// </summary>
    public static int assignID
    {
        get { lastID ++; return lastID; }
    }

    /// <summary>
    /// instance must be set before the clock can fire stepUpdate, which reads the lists through it.
    /// </summary>
    void Awake()
    {
        instance = this;
        Clocks.stepUpdate += stepUpdate;
    }

    /// <summary>
    /// Runs once per clock step: advances timers of farm entities, plants and shops whose timer is
    /// on, updates cars that act as shops, refreshes wild plant animations, and only then removes
    /// queued plants.
    /// </summary>
    private void stepUpdate()
    {
        foreach (Entity ent in farmEntities)
        {
            if (ent.timerOn)
            {
                ent.Update();
            }
        }
        foreach (Plant ent in plantEntities)
        {
            if (ent.timerOn)
            {
                ent.Update();
            }
        }
        foreach (TownShop ent in tradeEntities)
        {
            if (ent.timerOn)
            {
                ent.Update();
            }
        }
        // A car counts as a shop when it is not the delivery car and has cargo room; its shop face
        // is updated every step, not gated by a timer flag.
        foreach (Car ent in CarPark.carIDs.Values)
        {
            if (!ent.delivery && ent.maxCargo > 0)
                ent.asShop.Update();
        }
        // Wild plants have no timed states here; a running timer only replays the first entry of
        // treeStages.
        foreach (Plant ent in wildEntities)
        {
            if (ent.timerOn)
            {
                ent.playAnimation(ent.treeStages[0]);
            }
        }
        // Removal waits until after the loops, because removing from plantEntities inside its
        // foreach would throw.
        if (killIDs.Count > 0)
        {
            killThemAll();
        }
    }

    /// <summary>
    /// Stops the drag timer on the grabbed entity's visual, if that entity can still be found, and
    /// clears lastGrab either way.
    /// </summary>
    public static void unGrab()
    {
        if (lastGrab < 0)
            return;
        EntityBase last = GetByID(lastGrab);
        if(last != null)
            last.Visuals.Invoke("stopDragTimer");

        lastGrab = -1;
    }

    /// <summary>
    /// Load figure for running jobs: each factory with its timer on counts 1 and each garden bed
    /// 0.25. The optional check adds one more of that kind, for testing a new job; with 2 busy
    /// factories, 3 busy beds and check GARDENBED the result is 2 + 0.75 + 0.25 = 3.
    /// </summary>
    public static float jobsActive(EntityTypes check = EntityTypes.NONE)
    {
        float jobs = 0;
        foreach (Entity ent in instance.farmEntities)
        {
            if (ent.timerOn)
            {
                if (ent.WhoAmI == EntityTypes.FACTORY)
                    jobs ++;
                else if (ent.WhoAmI == EntityTypes.GARDENBED)
                    jobs += .25f;
            }
        }
        if (check == EntityTypes.FACTORY)
            jobs ++;
        else if (check == EntityTypes.GARDENBED)
            jobs += .25f;
        return jobs;
    }

    /// <summary>
    /// Finds an entity by ID. Non-delivery cars are checked first, then lists in a fixed order:
    /// farm, nests, shops, decor, mobs, plants, wilds. With a type given, only that type's list is
    /// searched and a miss returns null at once; a type outside these cases searches nothing.
    /// </summary>
    public static EntityBase GetByID(int askID, EntityTypes type = EntityTypes.NONE)
    {
        // Cars win over every list, so a car ID always yields its shop face, whatever type was
        // asked for.
        if (CarPark.carIDs.ContainsKey(askID) && !CarPark.carIDs[askID].delivery)
        {
            return CarPark.carIDs[askID].asShop;
        }
        // FACTORY, GARDENBED and ANIMAL all share farmEntities.
        if (type == EntityTypes.NONE || type == EntityTypes.FACTORY || type == EntityTypes.GARDENBED || type == EntityTypes.ANIMAL)
        {
            foreach (Entity ent in instance.farmEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            // A typed search stops here on a miss instead of falling through to later lists.
            if (type != EntityTypes.NONE)
                return null;
        }

        if (type == EntityTypes.NONE || type == EntityTypes.NEST)
        {
            foreach (Petholder ent in instance.nestEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            if (type != EntityTypes.NONE)
                return null;
        }

        if (type == EntityTypes.NONE || type == EntityTypes.SHOP)
        {
            foreach (TownShop ent in instance.tradeEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            if (type != EntityTypes.NONE)
                return null;
        }

        if (type == EntityTypes.NONE || type == EntityTypes.DECOR)
        {
            foreach (Decor ent in instance.decorEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            if (type != EntityTypes.NONE)
                return null;
        }
        // Mobs come from Mobs.instance, not from this class's lists.
        if (type == EntityTypes.NONE || type == EntityTypes.MOB)
        {
            foreach (SingleMob ent in Mobs.instance.mobList)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            if (type != EntityTypes.NONE)
                return null;
        }

        // PLANT covers both placed and wild plants; wild ones are only reached when no placed
        // plant has the ID.
        if (type == EntityTypes.NONE || type == EntityTypes.PLANT)
        {
            foreach (Plant ent in instance.plantEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
            foreach (Plant ent in instance.wildEntities)
            {
                if (ent.ID == askID)
                {
                    return ent;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Drops every plant whose ID is queued in killIDs from plantEntities, then empties the queue;
    /// plants not in that list are unaffected.
    /// </summary>
    public static void killThemAll()
    {
        needResave = true; // a save made since plantKill still holds them
        for (int i = 0; i < instance.plantEntities.Count; i ++)
        {
            if (killIDs.Contains (instance.plantEntities[i].ID))
            {
                // Stepping i back keeps the index on the element that shifted down; with IDs [5,
                // 7, 9] and 7 queued, i goes 1, back to 0, then forward to 1, where 9 is checked.
                instance.plantEntities.RemoveAt(i--);
            }
        }

        killIDs.Clear();
    }

    /// <summary>
    /// Finds the shop that belongs to a clicked slot: normally the shop one row below it in the
    /// same column. In the beach column only slot row 0 matches, and in column 0 only slot row 2,
    /// each then matching any shop in that column.
    /// </summary>
    public static TownShop getBySlot(Vector2 slot)
    {
        foreach (TownShop ent in instance.tradeEntities)
        {
            // Example: slot (2, 3) outside both special columns matches a shop whose mySlot is (2,
            // 2).
            if (ent.mySlot.x == slot.x && 
                ((ent.mySlot.y == slot.y-1 && slot.x != Landmark.instance.beachRoot && slot.x != 0) || 
                (slot.x == Landmark.instance.beachRoot && slot.y == 0) || (slot.x == 0 && slot.y == 2)))
                return ent;
        }
        return null;
    }

    /// <summary>
    /// Exact slot match, used to refuse a second shop on a slot.
    /// </summary>
    public static TownShop getByActualSlot(Vector2 slot)
    {
        foreach (TownShop ent in instance.tradeEntities)
        {
            if (ent.mySlot ==slot)
                return ent;
        }
        return null;
    }

    /// <summary>
    /// First decor whose slot equals the given one, or null.
    /// </summary>
    public static Decor getDec(Vector2 slot)
    {
        foreach (Decor ent in instance.decorEntities)
        {
            if (ent.mySlot == slot)
                return ent;
        }
        return null;
    }

    /// <summary>
    /// Creates a fixed building's clip at the given map position and returns it, or null with an
    /// error log when the clip does not exist.
    /// </summary>
    public static Value createPremade(premadeObject eName, float posx, float posy)
    {
        // The Scaleform ID is the negated enum value, keeping fixed buildings out of the positive
        // range that assignID hands to entities.
        Value enti = mapRoot.Invoke("CreateEntity", new object[]{eName.ToString(), -(int)eName});
        if (enti != null && !enti.IsNull())
        {
            enti.Invoke("moveTo", new object[]{(int)posx, (int)posy, 0});
        }
        else
        {
            Debug.LogError("Clip for " + eName.ToString() + " not found!");
            enti = null;
        }

        return enti;
    }

    /// <summary>
    /// Highlights every nest that takes this pet and still has room: green for the nest under the
    /// drop point, yellow for the rest. Returns true when no nest lies under the point.
    /// </summary>
    public static bool lightNest(string petName, float petx, float pety)
    {
        Petholder dest = checkPetMatch(petName, petx, pety);

        Landmark.grid.Invoke ("clear");
        foreach (Petholder ent in instance.nestEntities)
        {
            if (ent.myPetName == petName &&
                ent.petsInside.Count < ent.StackSlotMax)
            {
                if (dest == null || dest.ID != ent.ID)
                {
                    ent.gridMe(false, GridColors.yellow);
                }
                else
                {
                    ent.gridMe(false, GridColors.green);
                }
            }
        }

        return dest == null;
    }

    /// <summary>
    /// Returns the first nest in list order that takes this pet, has fewer pets than StackSlotMax
    /// and contains the point. The area is inclusive and runs from pos to pos + dropspot * cSize on
    /// both axes, so with dropspot 2 a point exactly at pos.x + 2 * cSize still matches.
    /// </summary>
    public static Petholder checkPetMatch(string petName, float petx, float pety)
    {
        foreach (Petholder ent in instance.nestEntities)
        {
            if (ent.myPetName == petName &&
                ent.petsInside.Count < ent.StackSlotMax && 
                petx >= ent.pos.x && petx <= ent.pos.x + ent.dropspot * Entities.cSize && 
                pety >= ent.pos.y && pety <= ent.pos.y + ent.dropspot * Entities.cSize)
            {
                return ent;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the visual's x and y and truncates them to whole numbers before the area test.
    /// </summary>
    private static Petholder checkPetMatch(string petName, Value petVis)
    {
        int px = (int)petVis.GetMember("x").GetNumber();
        int py = (int)petVis.GetMember("y").GetNumber();

        return checkPetMatch(petName, px, py);
    }

    /// <summary>
    /// Handles a shop item dropped on the map. It first checks where it may go, by kind, then the
    /// coin price, then charges, clones the prefab, files it in the right list and plays the
    /// purchase effects. Every rejection destroys the dropped visual, so the caller gets nothing
    /// back on failure.
    /// </summary>
    public static void tryEntityBuy(string eName, Value visuals)
    {
        // The drag is over whatever happens next, so grab and drag state are reset first.
        Shop.goodGrab = null;
        dragType = EntityTypes.NONE;
        EntityBase proto = Entities.GetEntityPrefab(eName);
        Petholder destNest = null;
        Vector2 destSlot = new Vector2(-1, 0);
        PlaceType whatSlot = PlaceType.shop;
        Landmark.grid.Invoke("clear");

        // Shops and decor go into named slots rather than free cells; decor brings its own slot
        // kind through bindTo, shops keep PlaceType.shop.
        if (proto.WhoAmI == EntityTypes.SHOP || proto.WhoAmI == EntityTypes.DECOR)
        {
            if(proto.WhoAmI == EntityTypes.DECOR)
                whatSlot = ((Decor)proto).bindTo;
            destSlot = Landmark.slotMatch(visuals, whatSlot, eName);
            // A negative slot x means no slot fits the drop; a shop is also refused when another
            // shop already owns that exact slot.
            if (destSlot.x < 0 || (proto.WhoAmI == EntityTypes.SHOP && getByActualSlot(destSlot) != null))
            {
                mapRoot.Invoke("DestroyEntity", new object[]{visuals});
                Shop.visuals.Invoke("open");
                return;
            }

            // A decor already in the slot blocks both shops and decor.
            for (int i = 0; i < instance.decorEntities.Count; i ++)
            {
                if (instance.decorEntities[i].mySlot == destSlot)
                {
                    mapRoot.Invoke("DestroyEntity", new object[]{visuals});
                    Shop.visuals.Invoke("open");
                    return;
                }
            }
        }
        else if (proto.WhoAmI == EntityTypes.ANIMAL)
        {
            // An animal must land inside a matching nest that is below StackSlotMax.
            destNest = checkPetMatch(eName, visuals);
            if (destNest == null || destNest.petsInside.Count >= destNest.StackSlotMax)
            {
                mapRoot.Invoke("DestroyEntity", new object[]{visuals});
                Shop.visuals.Invoke("open");
                return;
            }
            else if (destNest.petsInside.Count >= destNest.stackSlotAvail)
            {
                mapRoot.Invoke("DestroyEntity", new object[]{visuals});
                GUID.toNAWindow(destNest, proto.iconID);
                return;
            }
        }
        else if (checkSpot(visuals))
        {
            mapRoot.Invoke("DestroyEntity", new object[]{visuals});
            Shop.visuals.Invoke("open");
            return;
        }

        // The price is checked only after placement has passed, so an item dropped on a bad spot
        // never reaches the coin check.
        int price = ShopTable.getPrice(eName);
        if (PlayerItems.itemCount("coin") < price)
        {
            // The window is opened at the drop coordinates before the visual those coordinates
            // came from is destroyed.
            GUID.toNAWindow(proto, (int)visuals.GetMember("x").GetNumber(), (int)visuals.GetMember("y").GetNumber());
            mapRoot.Invoke("DestroyEntity", new object[]{visuals});
            return;
        }

        // Coins are taken before the entity is built.
        PlayerItems.RemoveItem("coin", price, null, "Entity purchase");

        int timeTake = ShopTable.getTime(eName);
        // With a build time, the clone's "build" state gets that timer and init starts in that
        // state; with zero it starts in its default state.
        if (proto.WhoAmI == EntityTypes.GARDENBED || proto.WhoAmI == EntityTypes.FACTORY)
        {
            Entity created = ((Entity)proto).GetClone();
            if (timeTake > 0)
            {
                created.GetStateByName("build").timer = timeTake;
                created.init(assignID, visuals, "build");
            }
            else
                created.init(assignID, visuals);
            instance.farmEntities.Add(created);
            register(created);
            // Re-sorts the map after the new cells are registered.
            mapRoot.Invoke("order");
        }
        else if (proto.WhoAmI == EntityTypes.PLANT)
        {
            Plant created = ((Plant)proto).GetClone();
            created.init(assignID, visuals);
            instance.plantEntities.Add(created);
            register(created);
            mapRoot.Invoke("order");
        }
        else if (proto.WhoAmI == EntityTypes.NEST)
        {
            Petholder created = ((Petholder)proto).GetClone();
            created.init(assignID, visuals);
            instance.nestEntities.Add(created);
            register(created);
            mapRoot.Invoke("order");
        }
        else if (proto.WhoAmI == EntityTypes.ANIMAL)
        {
            // Animals go into farmEntities and into their nest but never into takenCells; the
            // nest's cells already stand for them.
            Entity created = ((Entity)proto).GetClone();
            created.init(assignID, visuals);
            instance.farmEntities.Add(created);
            destNest.addPet(created);
        }
        else if (proto.WhoAmI == EntityTypes.SHOP)
        {
            // Shops are not registered in takenCells; their slot keeps them apart. Fireworks play
            // at the shop position shifted by its column's block root.
            TownShop created = ((TownShop)proto).GetClone();
            created.mySlot = destSlot;
            created.init(assignID, visuals);
            instance.tradeEntities.Add(created);
            Fireworks.instance.onEntity(created.pos + Landmark.instance.blockRoots[(int)created.mySlot.x]);
        }
        else if (proto.WhoAmI == EntityTypes.DECOR)
        {
            // Decor is likewise kept apart by its slot, not by cells.
            Decor created = ((Decor)proto).GetClone();
            created.mySlot = destSlot;
            created.init(assignID, visuals);
            instance.decorEntities.Add(created);
        }


        SoundControl.PlaySound("sold");
        StoryList.onBuild(eName);

        Shop.resetShop();

        // During training the tutorial takes over; otherwise decor, animals, beds and plants
        // reopen the shop if that item is still on.
        if (Traning.isActive && !loadInProgress)
        {
            Traning.call(true, eName);
        }
        else if (proto.WhoAmI == EntityTypes.DECOR || proto.WhoAmI == EntityTypes.ANIMAL || proto.WhoAmI == EntityTypes.GARDENBED || proto.WhoAmI == EntityTypes.PLANT)
        {
            if (Shop.Items[eName].isOn)
                Shop.visuals.Invoke("open");
        }
        proto.needResave = true;
    }

    /// <summary>
    /// Finishes a drag of an existing entity. If the new spot is free, the entity's position snaps
    /// to the grid and a resave is flagged; otherwise the visual returns to its old position. Cells
    /// are registered again either way, and in training a real move advances the tutorial.
    /// </summary>
    public static void tryBack(Value visuals)
    {
        Landmark.grid.Invoke("clear");
        dragType= EntityTypes.NONE;
        // The dropped visual carries the entity ID in objectID; an unknown ID only logs and leaves
        // the visual where it was.
        EntityBase proto = GetByID(visuals.GetMember("objectID").GetInt());
        if (proto == null)
        {
            Debug.LogError("Somethig bad just happened!!!");
            return;
        }

        bool move = false;
        if (!checkSpot(visuals))
        {
            // Snaps to the nearest cell: with x at 2.6 * cSize, 2.6 rounds to 3 and pos.x becomes
            // 3 * cSize.
            proto.pos.x = Mathf.RoundToInt((float)proto.Visuals.GetMember("x").GetNumber() / Entities.cSize) * Entities.cSize;
            proto.pos.y = Mathf.RoundToInt((float)proto.Visuals.GetMember("y").GetNumber() / Entities.cSize) * Entities.cSize;
            proto.needResave = true;
            move = true;
        }
        // When the spot was blocked, pos still holds the old position, so this sends the visual
        // back.
        visuals.Invoke("moveTo", new object[]{(int)proto.pos.x, (int)proto.pos.y, 0});
        // Register runs on both paths, so the entity's cells, old or new, are occupied again.
        register(proto);
        mapRoot.Invoke("order");
        if (Traning.isActive)
        {
            if (move)
            {
                Traning.call(true, proto.name);
                return;
            }
            else
                Traning.currentState = Traning.currentState;
        }
    }

    /// <summary>
    /// Registers the entity's cells and stores the territory of its top-left cell. Wild-area plants
    /// other than "tr_trash" whose fruit is empty or coconut, standing where a wild container
    /// exists, are moved into that container.
    /// </summary>
    static void register(EntityBase ent)
    {
        ent.terrID = register(ent.Visuals);
        if (ent.WhoAmI == EntityTypes.PLANT && ent.name != "tr_trash")
        {
            // Territories beyond townOwned or below zero count as wild area.
            if (ent.terrID > Landmark.townOwned || ent.terrID < 0)
            {
                if (wildBlocks.ContainsKey(ent.terrID))
                {
                    if (((Plant)ent).fruitName == string.Empty || ((Plant)ent).fruitName == "coconut")
                    {
                        wildBlocks[ent.terrID].Invoke("addIsoChild", new object[]{ent.Visuals});
                        // Children use coordinates relative to the container: a plant at (700,
                        // 300) in a block at (680, 200) is moved to (20, 100).
                        ent.Visuals.Invoke ("moveTo", new object[]{(int)(ent.pos.x - wildBlocks [ent.terrID].GetMember ("x").GetNumber ()), (int)(ent.pos.y - wildBlocks [ent.terrID].GetMember ("y").GetNumber ()), 0});
                        // During loading each block is ordered once at the end of Unserialize
                        // instead of once per plant.
                        if(!loadInProgress)
                            wildBlocks[ent.terrID].Invoke("order");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds every cell the visual covers to takenCells and returns the territory of its top-left
    /// cell. With x = 2 * cSize, y = 3 * cSize, length 2 * cSize and width cSize it adds 2003 and
    /// 3003.
    /// </summary>
    public static int register(Value Visuals)
    {
        int px = Mathf.RoundToInt((float)Visuals.GetMember("x").GetNumber() / Entities.cSize);
        int py = Mathf.RoundToInt((float)Visuals.GetMember("y").GetNumber() / Entities.cSize);
        // Length runs along columns and width along rows; both are truncated, so a length of 1.9 *
        // cSize covers one cell.
        int plength = (int)(Visuals.GetMember("length").GetNumber() / Entities.cSize);
        int pwidth = (int)(Visuals.GetMember("width").GetNumber() / Entities.cSize);

        for (int i = px; i < px + plength; i ++)
        {
            for (int j = py; j < py + pwidth; j ++)
            {
                takenCells.Add(i * 1000 + j);
            }
        }
        return Landmark.getMyTerrain(new Vector2(px, py));
    }

    /// <summary>
    /// Converts the visual to cells like register and tests without the skip shortcut, so a drop
    /// with no drag type is still cell-checked.
    /// </summary>
    private static bool checkSpot(Value Visuals)
    {
        int px = Mathf.RoundToInt((float)Visuals.GetMember("x").GetNumber() / Entities.cSize);
        int py = Mathf.RoundToInt((float)Visuals.GetMember("y").GetNumber() / Entities.cSize);
        int plength = (int)(Visuals.GetMember("length").GetNumber() / Entities.cSize);
        int pwidth = (int)(Visuals.GetMember("width").GetNumber() / Entities.cSize);

        return checkSpot(px,py, plength, pwidth, false);
    }

    /// <summary>
    /// Returns true when the area may not be used. Training overrides everything, then drag type
    /// shortcuts apply, then both corners must lie in owned farm territory, and only then are the
    /// cells tested.
    /// </summary>
    public static bool checkSpot(int posx, int posy, int wx, int wy, bool skip = true)
    {
        if(Traning.isActive)
            return !Traning.checkBuild(posx, posy);
        if (dragType == EntityTypes.NONE && skip)
            return true;
        if (dragType == EntityTypes.SHOP || dragType == EntityTypes.DECOR)
            return true;

        // Only the top-left and bottom-right cells are looked up, so an area is judged by its two
        // corners' territories.
        int t1 = Landmark.getMyTerrain(new Vector2(posx, posy));
        int t2 = Landmark.getMyTerrain(new Vector2(posx + wx - 1, posy + wy - 1));

        // Territory 0 up to farmOwned counts as owned; anything outside, including negatives,
        // blocks.
        if (t1 > Landmark.farmOwned || t1 < 0 || t2 > Landmark.farmOwned || t2 < 0)
            return true;

        return simpleCheck(posx, posy, wx, wy);
    }

    /// <summary>
    /// True when any cell of the area is already in takenCells; a 2 by 3 area makes six Contains
    /// scans.
    /// </summary>
    public static bool simpleCheck(int posx, int posy, int wx, int wy)
    {
        for (int i = posx; i < posx + wx; i ++)
        {
            for (int j = posy; j < posy + wy; j ++)
            {
                if (takenCells.Contains (i * 1000 + j))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes the cells the visual covers at its current position, so it must run before the
    /// visual moves. List.Remove drops one copy each, so a cell registered twice stays taken once.
    /// </summary>
    static public void unRegister(EntityBase ent)
    {
        int px = Mathf.RoundToInt((float)ent.Visuals.GetMember("x").GetNumber() / Entities.cSize);
        int py = Mathf.RoundToInt((float)ent.Visuals.GetMember("y").GetNumber() / Entities.cSize);
        int plength = (int)(ent.Visuals.GetMember("length").GetNumber() / Entities.cSize);
        int pwidth = (int)(ent.Visuals.GetMember("width").GetNumber() / Entities.cSize);

        for (int i = px; i < px + plength; i ++)
        {
            for (int j = py; j < py + pwidth; j ++)
            {
                takenCells.Remove(i * 1000 + j);
            }
        }
    }


    /// <summary>
    /// Routes a tap by ID sign: positive IDs are cars, entities or fences, negative ones are fixed
    /// buildings found through premade. Any other tap closes all windows.
    /// </summary>
    public static void TapHandler(int tappedID)
    {
        if (tappedID > 0)
        {
            if (CarPark.carIDs.ContainsKey(tappedID))
            {
                CarPark.carIDs[tappedID].OnClick();
                return;
            }
            EntityBase clicked = GetByID(tappedID);
            if (clicked != null)
            {
                // When training locks clicks, the tap is swallowed before the entity reacts.
                if (Traning.lockClick())
                    return;

                clicked.OnClick();
                Traning.call(true);
            }
            else if (fenceIDs.Contains(tappedID))
            {
                GUID.toTerr(false);
            }
            else
            {
                GUID.UIroot.Invoke("closeAllWindows");
            }
        }
        else if (premade.ContainsKey(-tappedID))
        {
            if(!Traning.isActive)
                CameraMovie.centerOn(premade[-tappedID]);
            if (tappedID == -(int)premadeObject.Storage)
            {
                PlayerItems.resetStorage();
            }
            else if (tappedID == -(int)premadeObject.Hotel)
            {
                GUID.toHotel();
            }
            else if (tappedID == -(int)premadeObject.Ship || tappedID == -(int)premadeObject.Port)
            {
                // A ship goes out only when none is scheduled and the harbor is in phase 3, or in
                // training; phase 4 just logs, anything else opens the port window.
                if (Harbor.nextShip < 0 && (Harbor.phase  == 3 || Traning.isActive))
                {
                    Harbor.instance.sendShip();
                }
                else if (Harbor.phase == 4)
                    Debug.Log("To be continued");
                else
                    GUID.toPort();
            }
            else if (tappedID == -(int)premadeObject.SaleTab)
            {
                GUID.toTerr(true);
            }
            else if (tappedID == -(int)premadeObject.Mailbox || tappedID == -(int)premadeObject.Casino)
            {
                GUID.toAlert(2);
            }
            // Every fixed-building tap reports to training, even one that matched no branch.
            Traning.call(true);
        }
        else if (tappedID == -(int)premadeObject.RoadSign)
        {
            GUID.toTerr(true);
        }
        else
        {
            GUID.UIroot.Invoke("closeAllWindows");
        }
    }

    /// <summary>
    /// Returns the save as JSON, rebuilding only when needResave is set. Array order: non-animal
    /// farm entities, plants, nests, shops, decor, notProduced strings, the wild cut object, then
    /// one object with land, levels and cars; Unserialize tells these apart by content, not by
    /// position.
    /// </summary>
    public static string Serialize()
    {
        if (needResave)
        {
            JSONObject farm = new JSONObject(JSONObject.Type.ARRAY);
            for (int i = 0; i < instance.farmEntities.Count; i++)
            {
                // Animals are skipped here.
                if (instance.farmEntities[i].WhoAmI != EntityTypes.ANIMAL)
                    farm.Add(instance.farmEntities[i].serialize());
            }
            for (int i = 0; i < instance.plantEntities.Count; i++)
            {
                farm.Add(instance.plantEntities[i].serialize());
            }
            for (int i = 0; i < instance.nestEntities.Count; i++)
            {
                farm.Add(instance.nestEntities[i].serialize());
            }
            for (int i = 0; i < instance.tradeEntities.Count; i++)
            {
                farm.Add(instance.tradeEntities[i].serialize());
            }
            for (int i = 0; i < instance.decorEntities.Count; i++)
            {
                farm.Add(instance.decorEntities[i].serialize());
            }

            for (int i = 0; i < notProduced.Count; i ++)
            {
                JSONObject item = new JSONObject(JSONObject.Type.STRING);
                item.str = notProduced[i];
                farm.Add(item);
            }

            // Without wildsResave, the Plant.wildCuts object kept from loading is written back
            // unchanged.
            if (wildsResave)
            {
                Plant.wildCuts = new JSONObject(JSONObject.Type.OBJECT);
                JSONObject cuts = new JSONObject(JSONObject.Type.ARRAY);
                foreach (var item in wildCuts)
                {
                    JSONObject cell = new JSONObject(JSONObject.Type.STRING);
                    // Each cut is written as key, underscore, count: cell "3_4" cut twice becomes
                    // "3_4_2", which Unserialize splits back into three parts.
                    cell.str = item.Key + "_" + item.Value.ToString();
                    cuts.Add(cell);
                }
                Plant.wildCuts.AddField("wildcut", cuts);
            }

            farm.Add(Plant.wildCuts);

            // Numbers are stored as strings; town, store and hotel are left out at zero, and
            // Unserialize sets them to 0 when absent.
            JSONObject townFarm = new JSONObject(JSONObject.Type.OBJECT);
            townFarm.AddField("farm", Landmark.farmOwned.ToString());
            if (Landmark.townOwned > 0)
                townFarm.AddField("town", Landmark.townOwned.ToString());
            if (PlayerItems.gradeLevel > 0)
                townFarm.AddField("store", PlayerItems.gradeLevel.ToString());
            if (Hotel.level > 0)
                townFarm.AddField("hotel", Hotel.level.ToString());
            townFarm.AddField("allcars", CarPark.serialize());
            farm.Add(townFarm);

            instance.serializedEntities = farm.print();
            needResave = false;
        }
        return instance.serializedEntities;
    }

    /// <summary>
    /// Builds the map in order: fixed buildings and blocked cells, wild, town, hotel and harbor
    /// containers, cars, then saved entities, then wild plants, then ownership-dependent markers.
    /// Ordering is held back until the end, when loadInProgress is cleared and every container is
    /// ordered once.
    /// </summary>
    public static void Unserialize()
    {
        loadInProgress = true;
        cityRoot.SetMember("autoOrder", false);
        farmRoot.SetMember("autoOrder", false);
        // Shared plant states are rebuilt on each load; harvest uses the basket item's icon.
        Plant.harvest = new EntityState();
        Plant.harvest.name = "harvest";
        Plant.harvest.iconID = Items.GetItemType("basket").iconID;
        Plant.cut = new EntityState();

        // Positions are whole or fractional cell counts times cSize; the ship instead uses the
        // harbor's stay point.
        premade[(int)premadeObject.House] = createPremade(premadeObject.House, 15 * Entities.cSize, - 3 * Entities.cSize);
        premade[(int)premadeObject.Storage] = createPremade(premadeObject.Storage, 12 * Entities.cSize, 2 * Entities.cSize);
        premade[(int)premadeObject.Port] = createPremade(premadeObject.Port, 34.25f * Entities.cSize, 10.2f * Entities.cSize);
        premade[(int)premadeObject.Ship] = createPremade(premadeObject.Ship, Harbor.instance.shipStay.x, Harbor.instance.shipStay.y);
        premade[(int)premadeObject.Casino] = createPremade(premadeObject.Casino, -29 * Entities.cSize, 4 * Entities.cSize);

        premade[(int)premadeObject.Mailbox] = createPremade(premadeObject.Mailbox, 14.5f * Entities.cSize, 7.5f * Entities.cSize);
        premade[(int)premadeObject.SaleTab] = createPremade(premadeObject.SaleTab, 6.65f * Entities.cSize, 3.1f * Entities.cSize);

        // The ship sits under cityRoot, and the harbor's ship takes this clip with the fixed ID
        // -5.
        cityRoot.Invoke("addIsoChild", new object[]{premade[(int)premadeObject.Ship]});
        Harbor.instance.ship.Visuals = premade[(int)premadeObject.Ship];
        Harbor.instance.ship.ID = -5;

        // House and storage occupy cells like entities; the house is then disabled.
        register(premade[(int)premadeObject.House]);
        premade[(int)premadeObject.House].SetMember("enabled", false);
        register(premade[(int)premadeObject.Storage]);

        // Fixed cell keys in the column * 1000 + row form, marked taken so simpleCheck refuses
        // them.
        takenCells.Add(15998);
        takenCells.Add(15999);
        takenCells.Add(16000);
        takenCells.Add(16001);
        takenCells.Add(16002);
        takenCells.Add(16003);
        takenCells.Add(16004);
        takenCells.Add(14998);
        takenCells.Add(14999);
        takenCells.Add(15000);
        takenCells.Add(15001);
        takenCells.Add(15002);
        takenCells.Add(15003);
        takenCells.Add(15004);

        // Each wild container is created, sized and placed before its fence pieces are added as
        // disabled children.
        wildBlocks[-1] = mapRoot.Invoke("CreateContainer", new object[]{false});
        wildBlocks[-1].SetMember("width", (int)Entities.cSize * 3);
        wildBlocks[-1].SetMember("length", (int)Entities.cSize * 22);
        wildBlocks[-1].Invoke("moveTo", new object[]{(int)Entities.cSize * 17, (int)Entities.cSize * 5, 0});

        Value target = mapRoot.Invoke("CreateEntity", new object[]{"fn_x9", assignID});
        wildBlocks[-1].Invoke("addIsoChild", new object[]{target});
        target.SetMember("enabled", false);
        target.Invoke("moveTo", new object[]{16, 0, 0});

        target = mapRoot.Invoke("CreateEntity", new object[]{"fn_front", assignID});
        wildBlocks[-1].Invoke("addIsoChild", new object[]{target});
        target.SetMember("enabled", false);

        wildBlocks[-2] = mapRoot.Invoke("CreateContainer", new object[]{false});
        wildBlocks[-2].SetMember("width", (int)Entities.cSize * 3);
        wildBlocks[-2].SetMember("length", (int)Entities.cSize * 29);
        wildBlocks[-2].Invoke("moveTo", new object[]{(int)Entities.cSize * -14, (int)Entities.cSize * 5, 0});

        target = mapRoot.Invoke("CreateEntity", new object[]{"fn_x9", assignID});
        wildBlocks[-2].Invoke("addIsoChild", new object[]{target});
        target.SetMember("enabled", false);
        target.Invoke("moveTo", new object[]{(int)Entities.cSize * 20, 0, 0});
        target = mapRoot.Invoke("CreateEntity", new object[]{"fn_back", assignID});
        wildBlocks[-2].Invoke("addIsoChild", new object[]{target});
        target.SetMember("enabled", false);
        target.Invoke("moveTo", new object[]{(int)Entities.cSize * 29, 0, 0});

        wildBlocks[-3] = mapRoot.Invoke("CreateContainer", new object[]{false});
        wildBlocks[-3].SetMember("length", (int)Entities.cSize * 10);
        wildBlocks[-3].SetMember("width", (int)Entities.cSize * 40);
        wildBlocks[-3].Invoke("moveTo", new object[]{-(int)Entities.cSize * 24, 920, 0});

        // Starts at 1, so farm block 0 gets no wild container.
        for (int i = 1; i < Landmark.instance.farmBlocks.Count; i++)
        {
            wildBlocks[i] = mapRoot.Invoke("CreateContainer", new object[]{false});
            wildBlocks[i].SetMember("length", (int)Entities.cSize * 10);
            wildBlocks[i].SetMember("width", (int)Entities.cSize * 10);
            wildBlocks[i].Invoke("moveTo", new object[]{(int)(Entities.cSize * Landmark.instance.farmBlocks[i].root.x), (int)(Entities.cSize * Landmark.instance.farmBlocks[i].root.y), 0});
        }
        // Container 30 + i is 10 * (i + 1) cells long at x = -24 cells; 40 + i has the same length
        // mirrored at x = 36 - 10i. For i = 2, block 32 is 30 cells long at y = -25 cells, and
        // block 42 sits at x = 16 cells.
        for (int i = 0; i < 4; i ++)
        {
            wildBlocks[30 + i] = mapRoot.Invoke("CreateContainer", new object[]{false});
            wildBlocks[30 + i].SetMember("length", (int)Entities.cSize * 10 * (i + 1));
            wildBlocks[30 + i].SetMember("width", (int)Entities.cSize * 10);
            wildBlocks[30 + i].Invoke("moveTo", new object[]{- (int)Entities.cSize * 24, -(int)Entities.cSize * (i * 10 + 5), 0});
            
            // The loop stops before 43, so the east side has three rows against four on the west.
            if (i == 3)
                break;
            wildBlocks[40 + i] = mapRoot.Invoke("CreateContainer", new object[]{false});
            wildBlocks[40 + i].SetMember("length", (int)Entities.cSize * 10 * (i + 1));
            wildBlocks[40 + i].SetMember("width", (int)Entities.cSize * 10);
            wildBlocks[40 + i].Invoke("moveTo", new object[]{(int)Entities.cSize * (36 - 10 * i), -(int)Entities.cSize * (i * 10 + 5), 0});
            
        }

        // One 7 by 7 cell container per block root; the first is then shortened to length 5.
        for (int i = 0; i < Landmark.instance.blockRoots.Length; i ++)
        {
            Landmark.rootNests.Add(mapRoot.Invoke("CreateContainer", new object[]{true}));
            Landmark.rootNests[i].SetMember("width", (int)Entities.cSize * 7);
            Landmark.rootNests[i].SetMember("length", (int)Entities.cSize * 7);
            Landmark.rootNests[i].Invoke("moveTo", new object[]{(int)Landmark.instance.blockRoots[i].x, (int)Landmark.instance.blockRoots[i].y, 0});
            Landmark.rootNests[i].SetMember("enabled", true);
        }
        Landmark.rootNests[0].SetMember("length", (int)Entities.cSize * 5);

        // The hotel container sits 5.5 cells right of the first block root and holds the hotel
        // clip 2.5 cells in.
        hotelBlock = mapRoot.Invoke("CreateContainer", new object[]{true});
        hotelBlock.SetMember("width", (int)Entities.cSize * 2.75f);
        hotelBlock.SetMember("length", (int)Entities.cSize * 8);
        hotelBlock.Invoke("moveTo", new object[]{(int)Landmark.instance.blockRoots[0].x + (int)Entities.cSize * 5.5f, (int)Landmark.instance.blockRoots[0].y, 0});
        premade[(int)premadeObject.Hotel] = createPremade(premadeObject.Hotel, 2.5f * Entities.cSize, 0);
        hotelBlock.Invoke("addIsoChild", new object[]{premade[(int)premadeObject.Hotel]});
        hotelBlock.SetMember("enabled", true);

        premade[(int)premadeObject.Hoteldec] = createPremade(premadeObject.Hoteldec, (int)Landmark.instance.blockRoots[0].x + (int)Entities.cSize * 6, (int)Landmark.instance.blockRoots[0].y + (int)Entities.cSize * 3.5f);
        premade[(int)premadeObject.Hoteldec].SetMember("enabled", false);

        // Harbor containers 0 and 2 run along y and container 1 along x; each is filled with palm
        // clones from the "plmnc" prefab.
        for (int i = 0; i < 3; i ++)
        {
            harborBlocks.Add(mapRoot.Invoke("CreateContainer", new object[]{true}));
        }

        harborBlocks[0].SetMember("width", (int)Entities.cSize * 2.75f);
        harborBlocks[0].SetMember("length", (int)Entities.cSize * 8);
        harborBlocks[0].Invoke("moveTo", new object[]{(int)Landmark.instance.blockRoots[0].x + (int)Entities.cSize * 17.25f,(int)Landmark.instance.blockRoots[0].y + (int)Entities.cSize * 3.75f, 0});
        harborBlocks[1].SetMember("length", (int)Entities.cSize * 8);
        harborBlocks[1].SetMember("width", (int)Entities.cSize);
        harborBlocks[1].Invoke("moveTo", new object[]{(int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].x + Entities.cSize * 8.25f), (int)Landmark.instance.blockRoots[Landmark.instance.beachRoot].y, 0});
        harborBlocks[2].SetMember("length", (int)Entities.cSize);
        harborBlocks[2].SetMember("width", (int)Entities.cSize * 12);
        harborBlocks[2].Invoke("moveTo", new object[]{(int)Landmark.instance.blockRoots[Landmark.instance.beachRoot].x, (int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].y + Entities.cSize * 8.25f), 0});

        Plant nuts = (Plant)Entities.GetEntityPrefab("plmnc");
        for (int i = 0; i < harborBlocks.Count; i ++)
        {
            // Five palms per container and six in the third.
            int cc = 5;
            if (i == 2)
                cc ++;
            for (int j = 0; j < cc; j ++)
            {
                Plant nut = nuts.GetClone ();
                // Container 1 spaces palms along x and mirrors them; the others space along y,
                // 1.25 apart.
                if (i == 1)
                {
                    nut.init (assignID, 1.25f * j, 0);
                    nut.Visuals.SetMember ("reverse", true);
                }
                else
                    nut.init (assignID, 0, 1.25f * j);
                harborBlocks [i].Invoke ("addIsoChild", new object[]{nut.Visuals});
                nut.Visuals.SetMember ("enabled", false);
                // Territory -1 and a disabled visual, so only disableWilds can show them, and then
                // only through the coconut case.
                nut.terrID = -1;
                instance.wildEntities.Add (nut);
            }
        }
        for (int i = 0; i < harborBlocks.Count; i ++)
        {
            harborBlocks [i].Invoke ("order");
        }
        target = mapRoot.Invoke("CreateEntity", new object[]{"soon_sign", assignID});
        target.Invoke("moveTo", new object[]{(int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].x + 19 * Entities.cSize), (int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].y), 0});
        target.SetMember("enabled", false);

        target = mapRoot.Invoke("CreateEntity", new object[]{"soon_sign", assignID});
        target.Invoke("moveTo", new object[]{(int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].x - 3 * Entities.cSize), (int)(Landmark.instance.blockRoots[Landmark.instance.beachRoot].y+ 23 * Entities.cSize), 0});
        target.SetMember("enabled", false);

        // Cars are set up before the saved data, so the "allcars" field below is loaded into an
        // initialized car park.
        CarPark.instance.init();

        EntityBase proto;
        JSONObject ob = new JSONObject(instance.serializedEntities);
        if (ob.list.Count != 0)
        {
			foreach (JSONObject o in ob.list)
			{
                // Strings are the notProduced entries written by Serialize.
                if (o.type == JSONObject.Type.STRING)
                {
                    notProduced.Add(o.str);
                    continue;
                }
                // Objects without "asset" are the wild-cut object or the land object; anything
                // else without an asset is ignored.
                if (!o.HasField("asset"))
                {
                    if(o.HasField("wildcut"))
                    {
                        Plant.wildCuts = o;
                        JSONObject cuts = Plant.wildCuts.GetField("wildcut");
                        foreach (JSONObject item in cuts.list)
                        {
                            // "3_4_2" splits into "3", "4", "2" and becomes wildCuts["3_4"] = 2.
                            string[] cell = item.str.Split(new char[]{'_'});
                            wildCuts[cell[0] + "_" + cell[1]] = int.Parse(cell[2]);
                        }
                    }
                    else if (o.HasField("farm"))
                    {
                        Landmark.farmOwned =  int.Parse(o.GetField("farm").str);
                        if (o.HasField("town"))
                            Landmark.townOwned =  int.Parse(o.GetField("town").str);
                        else
                            Landmark.townOwned = 0;

                        if (o.HasField("store"))
                            PlayerItems.gradeLevel = int.Parse(o.GetField("store").str);
                        else
                            PlayerItems.gradeLevel = 0;

                        if (o.HasField("hotel"))
                            Hotel.level = int.Parse(o.GetField("hotel").str);
                        else
                            Hotel.level = 0;

                        // The delivery car level never drops below its current value.
                        if (o.HasField("car"))
                            CarPark.instance.delivery.level = Mathf.Max(CarPark.instance.delivery.level, int.Parse(o.GetField("car").str));

                        if (o.HasField("allcars"))
                            CarPark.load(o.GetField("allcars"));
                    }
                    continue;
                }
                // An asset without a known prefab is skipped silently.
                proto = Entities.GetEntityPrefab(o.GetField("asset").str);
                if (proto == null)
                {
                    continue;
                }
                // Each kind goes to its list, is initialized from its JSON and is registered in
                // takenCells, except shops and decor, which use slots.
                if (proto.WhoAmI == EntityTypes.GARDENBED || proto.WhoAmI == EntityTypes.FACTORY)
                {
                    Entity created = ((Entity)proto).GetClone();
                    instance.farmEntities.Add(created);
                    created.init(assignID, o);
                    register(created);
                }
                else if (proto.WhoAmI == EntityTypes.PLANT)
                {
                    Plant created = ((Plant)proto).GetClone();
                    instance.plantEntities.Add(created);
                    created.init(assignID, o);
                    register(created);
                }
                else if (proto.WhoAmI == EntityTypes.NEST)
                {
                    Petholder created = ((Petholder)proto).GetClone();
                    instance.nestEntities.Add(created);
                    created.init(assignID, o);
                    register(created);
                    // Nests loaded with pets are re-sorted so the pets draw in order.
                    if (created.petsInside.Count > 0)
                    {
                        created.Visuals.Invoke("order");
                    }
                }
                else if (proto.WhoAmI == EntityTypes.SHOP)
                {
                    TownShop created = ((TownShop)proto).GetClone();
                    instance.tradeEntities.Add(created);
                    created.init(assignID, o);
                }
                else if (proto.WhoAmI == EntityTypes.DECOR)
                {
                    Decor created = ((Decor)proto).GetClone();
                    instance.decorEntities.Add(created);
                    created.init(assignID, o);
                }
			}

        }

        if (instance.wilds != null)
        {
            Dictionary<string, Plant> wildProtos = Entities.getTagged();
            ob = new JSONObject(instance.wilds.text);
            bool revert = true;
            foreach (JSONObject o in ob.list)
            {
                // Starts true and toggles before use, so entries alternate false, true by position
                // in the file, including skipped ones.
                revert = !revert;
                string[] cont = o.str.Split(new char[]{'_'});
                if (!wildProtos.ContainsKey(cont[0]))
                {
                    continue;
                }
                // Cell key in the same "x_y" form as wildCuts.
                string cell = cont[1] + "_" + cont[2];
                if (wildCuts.ContainsKey(cell))
                {
                    if (wildCuts[cell] < 0)
                        continue;
                    // Follows the destroy chain once per cut: with count 2 and tag a turning into
                    // b and b into c, c is spawned. A count of 0 spawns the original.
                    for (int i = wildCuts[cell]; i > 0 && cont[0] != string.Empty; i --)
                    {
                        cont[0] = wildProtos[cont[0]].turnOnDestroy;
                    }
                    if (cont [0] == string.Empty)
                    {
                        // The chain ran out, so the cell is marked -1 and later loads skip it
                        // without walking the chain.
                        wildCuts [cell] = -1;
                        continue;
                    }
                }
                Plant created = wildProtos[cont[0]].GetClone();
                instance.wildEntities.Add(created);
                created.init(assignID, int.Parse (cont [1]), int.Parse (cont [2]));
                created.revert = revert;
                register (created);
            }
        }

        // Any value below 1 becomes 0.
        if (Landmark.farmOwned < 1)
            Landmark.farmOwned = 0;

        if (Landmark.townOwned < 1)
            Landmark.townOwned = 0;

        // The sale sign goes to root nest 1 when no town block is owned, otherwise to root nest
        // townOwned + 2.
        if (Landmark.townOwned == 0)
            Landmark.rootNests[1].Invoke("addIsoChild", new object[]{premade[(int)premadeObject.SaleTab]});
        else
            Landmark.rootNests[Landmark.townOwned + 2].Invoke("addIsoChild", new object[]{premade[(int)premadeObject.SaleTab]});

        disableWilds();

        // Puts a disabled cross on every town block not owned, with indices after the beach root
        // shifted down by one. If beachRoot were 2 and townOwned 1, block 1 is skipped as owned,
        // block 2 is the beach, and block 3 gets a cross stored as townBlocks[2].
        int shifted = 0;
        for (int i = 1; i < Landmark.instance.blockRoots.Length; i ++)
        {
            if (i == Landmark.instance.beachRoot)
            {
                shifted = 1;
                continue;
            }
            if (i - shifted <= Landmark.townOwned)
                continue;
            Value cross = mapRoot.Invoke("CreateEntity", new object[]{"tr_derbi", assignID});
            cross.SetMember("enabled", false);
            Landmark.rootNests[i].Invoke("addIsoChild", new object[]{cross});
            Landmark.rootNests[i].Invoke("order");
            // Mirroring uses the raw block index, not the shifted one.
            if (i == 3 || i == 4 || i == 7)
                cross.SetMember("reverse", true);
            townBlocks[i - shifted] = cross;
        }

        // Slots are set up only after ownership and crosses are known; then ordering is turned
        // back on and run once for every container and the map.
        Landmark.initSlots();
        loadInProgress = false;
        cityRoot.SetMember("orderType", "coords");
        foreach (KeyValuePair<int, Value> item in wildBlocks)
        {
            item.Value.Invoke("order");
        }
        mapRoot.Invoke("order");
        CameraMovie.quickCenter(premade[(int)premadeObject.Port]);
        maxTour();
    }

    /// <summary>
    /// Destroys the visuals of farm entities only and empties that list; other lists and takenCells
    /// stay as they are.
    /// </summary>
    public static void destroyNow()
    {
        foreach (Entity ent in instance.farmEntities)
        {
            mapRoot.Invoke("DestroyEntity", new object[]{ent.Visuals});
        }
        instance.farmEntities.Clear();
    }

    /// <summary>
    /// Counts entities by name across farm, plant, nest, shop and decor lists. Plants count only
    /// while 0 &lt;= currentDrops &lt; maxDrops; wild plants are not counted.
    /// </summary>
    public static Dictionary<string, int> getEntityCount()
    {
        Dictionary<string, int> ans = new Dictionary<string, int>();
        for (int i = 0; i < instance.farmEntities.Count; i ++)
        {
            if (ans.ContainsKey(instance.farmEntities[i].name))
            {
                ans[instance.farmEntities[i].name] ++;
            }
            else
                ans[instance.farmEntities[i].name] = 1;
        }
        for (int i = 0; i < instance.plantEntities.Count; i ++)
        {
            if (instance.plantEntities[i].currentDrops < instance.plantEntities[i].maxDrops && instance.plantEntities[i].currentDrops >= 0)
            {
                if (ans.ContainsKey(instance.plantEntities[i].name))
                {
                    ans[instance.plantEntities[i].name] ++;
                }
                else
                    ans[instance.plantEntities[i].name] = 1;
            }
        }
        for (int i = 0; i < instance.nestEntities.Count; i ++)
        {
            if (ans.ContainsKey(instance.nestEntities[i].name))
            {
                ans[instance.nestEntities[i].name] ++;
            }
            else
                ans[instance.nestEntities[i].name] = 1;
        }
        for (int i = 0; i < instance.tradeEntities.Count; i ++)
        {
            if (ans.ContainsKey(instance.tradeEntities[i].name))
            {
                ans[instance.tradeEntities[i].name] ++;
            }
            else
                ans[instance.tradeEntities[i].name] = 1;
        }
        for (int i = 0; i < instance.decorEntities.Count; i ++)
        {
            if (ans.ContainsKey(instance.decorEntities[i].name))
            {
                ans[instance.decorEntities[i].name] ++;
            }
            else
                ans[instance.decorEntities[i].name] = 1;
        }
        return ans;
    }

    /// <summary>
    /// Counts entities with this name in the list the prefab's kind points to; an unknown name
    /// gives 0.
    /// </summary>
    public static int getSingleCount(string itemName)
    {
        EntityBase prot = Entities.GetEntityPrefab(itemName);
        if (prot == null)
            return 0;
        int counter = 0;
        switch (prot.WhoAmI)
        {
        case EntityTypes.NEST:
            for (int i = 0; i < instance.nestEntities.Count; i ++)
            {
                if (instance.nestEntities[i].name == itemName)
                {
                    counter ++;
                }
            }
            break;
        case EntityTypes.PLANT:
            for (int i = 0; i < instance.plantEntities.Count; i ++)
            {
                if (instance.plantEntities[i].name == itemName)
                {
                    // A plant counts while its drops are below the maximum, or when its tool is
                    // "rake" and maxDrops is not negative.
                    if (instance.plantEntities[i].currentDrops < instance.plantEntities[i].maxDrops || (instance.plantEntities[i].myTool == "rake" && instance.plantEntities[i].maxDrops >= 0))
                        counter ++;
                }
            }
            break;
        case EntityTypes.SHOP:
            for (int i = 0; i < instance.tradeEntities.Count; i ++)
            {
                if (instance.tradeEntities[i].name == itemName)
                {
                    counter ++;
                }
            }
            break;
        case EntityTypes.DECOR:
            for (int i = 0; i < instance.decorEntities.Count; i ++)
            {
                if (instance.decorEntities[i].name == itemName)
                {
                    counter ++;
                }
            }
            break;
        // Factories, garden beds, animals and any other kind all fall back to farmEntities.
        default:
            for (int i = 0; i < instance.farmEntities.Count; i ++)
            {
                if (instance.farmEntities[i].name == itemName)
                {
                    counter ++;
                }
            }
            break;
        }
        return counter;
    }

    /// <summary>
    /// Returns the visual of the first entity with this name. A terr of -1 or more keeps only
    /// entities in that territory, and the default -2 accepts any; shops and decor ignore terr.
    /// </summary>
    public static Value getSingleClip(string itemName, int terr = -2)
    {
        EntityBase prot = Entities.GetEntityPrefab(itemName);
        if (prot == null)
            return null;
        switch (prot.WhoAmI)
        {
        case EntityTypes.NEST:
            for (int i = 0; i < instance.nestEntities.Count; i ++)
            {
                if (instance.nestEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.nestEntities[i].terrID)
                        return instance.nestEntities[i].Visuals;
                }
            }
            break;
        case EntityTypes.PLANT:
            for (int i = 0; i < instance.plantEntities.Count; i ++)
            {
                if (instance.plantEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.plantEntities[i].terrID)
                        return instance.plantEntities[i].Visuals;
                }
            }
            // Placed plants are searched before wild ones.
            for (int i = 0; i < instance.wildEntities.Count; i ++)
            {
                if (instance.wildEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.wildEntities[i].terrID)
                        return instance.wildEntities[i].Visuals;
                }
            }
            break;
        case EntityTypes.SHOP:
            for (int i = 0; i < instance.tradeEntities.Count; i ++)
            {
                if (instance.tradeEntities[i].name == itemName)
                {
                    return instance.tradeEntities[i].Visuals;
                }
            }
            break;
        case EntityTypes.DECOR:
            for (int i = 0; i < instance.decorEntities.Count; i ++)
            {
                if (instance.decorEntities[i].name == itemName)
                {
                    return instance.decorEntities[i].Visuals;
                }
            }
            break;
        default:
            for (int i = 0; i < instance.farmEntities.Count; i ++)
            {
                if (instance.farmEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.farmEntities[i].terrID)
                        return instance.farmEntities[i].Visuals;
                }
            }
            break;
        }
        return null;
    }

    /// <summary>
    /// Like getSingleClip but returns every match, and an empty list for an unknown name; wild
    /// plants are not included here.
    /// </summary>
    public static List<Value> getAllClip(string itemName, int terr = -2)
    {
        List<Value> ret = new List<Value>();
        EntityBase prot = Entities.GetEntityPrefab(itemName);
        if (prot == null)
            return ret;
        switch (prot.WhoAmI)
        {
        case EntityTypes.NEST:
            for (int i = 0; i < instance.nestEntities.Count; i ++)
            {
                if (instance.nestEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.nestEntities[i].terrID)
                        ret.Add(instance.nestEntities[i].Visuals);
                }
            }
            break;
        case EntityTypes.PLANT:
            for (int i = 0; i < instance.plantEntities.Count; i ++)
            {
                if (instance.plantEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.plantEntities[i].terrID)
                        ret.Add(instance.plantEntities[i].Visuals);
                }
            }
            break;
        case EntityTypes.SHOP:
            for (int i = 0; i < instance.tradeEntities.Count; i ++)
            {
                if (instance.tradeEntities[i].name == itemName)
                {
                    ret.Add(instance.tradeEntities[i].Visuals);
                }
            }
            break;
        case EntityTypes.DECOR:
            for (int i = 0; i < instance.decorEntities.Count; i ++)
            {
                if (instance.decorEntities[i].name == itemName)
                {
                    ret.Add(instance.decorEntities[i].Visuals);
                }
            }
            break;
        default:
            for (int i = 0; i < instance.farmEntities.Count; i ++)
            {
                if (instance.farmEntities[i].name == itemName)
                {
                    if (terr < -1 || terr == instance.farmEntities[i].terrID)
                        ret.Add(instance.farmEntities[i].Visuals);
                }
            }
            break;
        }
        return ret;
    }

    /// <summary>
    /// Walker count: the default plus the tour bonus of each ready decor, minus the "tr_trash"
    /// plants counted under getSingleCount's rule. With default 5, bonuses 2 and 1 and three trash
    /// plants, it is 5 + 3 - 3 = 5. The result is also written to Mobs.instance.walkers.
    /// </summary>
    public static int maxTour()
    {
        int ans = Mobs.instance.walkersDefault;
        for (int i = 0; i < instance.decorEntities.Count; i ++)
        {
            if (instance.decorEntities[i].ready)
                ans += instance.decorEntities[i].tourBonus;
        }
        ans -= getSingleCount("tr_trash");
        Mobs.instance.walkers = ans;
        return ans;
    }

    /// <summary>
    /// Wild plants in owned farm territory 1 up to farmOwned that have a wild container are moved
    /// back under farmRoot at their absolute position, undoing register's relative placement. Each
    /// wild plant is then shown or hidden by ownership.
    /// </summary>
    public static void disableWilds()
    {
        for (int i = 0; i < instance.wildEntities.Count; i ++)
        {
            if (instance.wildEntities[i].terrID >0 && instance.wildEntities[i].terrID <= Landmark.farmOwned && wildBlocks.ContainsKey(instance.wildEntities[i].terrID))
            {
                farmRoot.Invoke("addIsoChild", new object[]{instance.wildEntities[i].Visuals});
                instance.wildEntities[i].Visuals.Invoke("moveTo", new object[]{(int)instance.wildEntities[i].pos.x, (int)instance.wildEntities[i].pos.y, 0});
            }
            // && binds tighter than ||, so a plant shows when its terrID is in 0..farmOwned, or
            // whenever its fruit is coconut.
            instance.wildEntities[i].Visuals.SetMember("enabled", instance.wildEntities[i].terrID <= Landmark.farmOwned && instance.wildEntities[i].terrID >= 0 || instance.wildEntities[i].fruitName == "coconut");
        }
    }

    /// <summary>
    /// Runs the kill after a delay through a coroutine on this component, so it only fires while
    /// the component stays active.
    /// </summary>
    public void plantKill(Plant plant, float delay)
    {
        StartCoroutine(killRout(plant, delay));
    }

    public IEnumerator killRout(Plant plant, float delay)
    {
        yield return new WaitForSeconds(delay);
        plant.plantKill();
    }

    /// <summary>
    /// Lists the first drop item of every busy garden bed not on harvest; two beds with the same
    /// seed add it twice.
    /// </summary>
    public static List<string> getActiveSeeds()
    {
        List<string> ret = new List<string>();
        for (int i = 0; i < instance.farmEntities.Count; i++)
        {
            if (instance.farmEntities[i].WhoAmI == EntityTypes.GARDENBED &&
                !instance.farmEntities[i].onHarvest &&
                instance.farmEntities[i].currentState != null &&
                instance.farmEntities[i].currentState.type == StateType.BUSY &&
                instance.farmEntities[i].currentState.stateDrop.dropItems.Count > 0)
            {
                ret.Add(instance.farmEntities[i].currentState.stateDrop.dropItems[0].itemType);
            }
        }
        return ret;
    }
}
