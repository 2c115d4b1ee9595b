/*
 * Manages the town's land layout: block roots (pixel offsets of map blocks), their placement
 * slots, ownership of farm and town blocks, and the placement grid overlay. slotMatch maps a cell
 * position to a (root, slot index) pair. drawGrid uses it to highlight free matching slots in
 * yellow and the hit slot in green, and slotBind then places a visual through TownPlace.takePlace
 * and marks the pair taken. Raising farmOwned or townOwned unlocks blocks and lays ground tiles on
 * slots. Trash is spawned at random block edges or cleared, and getMyTerrain maps a position to a
 * terrain code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Scaleform;

public class Landmark : MonoBehaviour
{
    /// <summary>
    /// Overlay that singleGrid draws on; drawGrid clears and redraws it on every call.
    /// </summary>
    public static Value grid;

    public static Landmark instance;

    public Vector2[] farmLevels;

    public List<FarmPlace> farmBlocks;

    public Vector2[] townLevels;

    public List<RoadSign> roadBlocks;

    /// <summary>
    /// -1 until first set; the setter accepts only larger values.
    /// </summary>
    static int actualFarmOwned = -1;

    /// <summary>
    /// -1 until first set; the setter accepts only larger values, capped at 3.
    /// </summary>
    static int actualTownOwned = -1;

    static int townMinY = 850;

    static int townMinX = -305;

    static int blockStep = 800;

    /// <summary>
    /// Block indices whose ground tiles are already laid; Awake seeds it with the beach root and
    /// block 0, so the townOwned setter never tiles them.
    /// </summary>
    static List<int> slotedBlocks = new List<int>();

    /// <summary>
    /// Index in blockRoots of the beach block, which uses beachSlots and is stepped over when town
    /// blocks are counted.
    /// </summary>
    public int beachRoot = 2;

    public Vector2 halfRoots = new Vector2(4, 7);

    /// <summary>
    /// Pixel origin of each block; slot positions are in cells relative to these.
    /// </summary>
    public Vector2[] blockRoots;

    /// <summary>
    /// (root, slot index) pairs that are already occupied.
    /// </summary>
    public static List<Vector2> takenSlots = new List<Vector2>();

    public List<TownPlace> blockSlots;

    public List<TownPlace> zeroSlots;

    public List<TownPlace> beachSlots;

    public List<TownPlace> halfSlots;

    /// <summary>
    /// Display container for each block, indexed like blockRoots.
    /// </summary>
    public static List<Value> rootNests = new List<Value>();

    /// <summary>
    /// Colors for drawRect, each packed as red times 65536 plus green times 256 plus blue.
    /// </summary>
    public static Dictionary<GridColors, double> colors = new Dictionary<GridColors, double>();

    /// <summary>
    /// Player level needed for each additional trash item; its length caps how many can exist.
    /// </summary>
    public int[] trashLimit;

    /// <summary>
    /// Ground tile visual for each (root, slot index) pair.
    /// </summary>
    public static Dictionary<Vector2, Value> allBricks = new Dictionary<Vector2, Value>();

    /// <summary>
    /// Sets the singleton and fills the static tables. It must run only once, because colors.Add
    /// throws on a key that is already present.
    /// </summary>
    void Awake()
    {
        Landmark.instance = this;
        Trailer.init();
        slotedBlocks.Add(beachRoot);
        slotedBlocks.Add(0);

        colors.Add(GridColors.green, (153 * 256));
        colors.Add(GridColors.red, (187 * 256 * 256));
        colors.Add(GridColors.yellow, (204 * 256 * 256) + (204 * 256) + 102);
    }

    /// <summary>
    /// Lays a hidden ground tile on each block-0 slot. A taken slot of length 1 gets no tile, and a
    /// taken length-2 slot gets none if its decor is ready. The tile name uses the shorter side (a
    /// 2x4 slot uses gr_x2), and the tile is flagged reverse when the slot is wider than tall.
    /// </summary>
    public static void initSlots()
    {
        for (int i = 0; i < Landmark.instance.zeroSlots.Count; i++)
        {
            int shapeLength = Mathf.Min((int)Landmark.instance.zeroSlots[i].place.shape.x, (int)Landmark.instance.zeroSlots[i].place.shape.y);

            Vector2 mySlot = new Vector2(0, i);

            if (shapeLength < 3 && Landmark.takenSlots.Contains(mySlot))
            {
                if (shapeLength == 1)
                    continue;
                Decor dTest = PlayerEntities.getDec(mySlot);
                if (dTest != null && dTest.ready)
                    continue;                
            }

            Value farmVisual = PlayerEntities.mapRoot.Invoke("CreateEntity", new object[] { "gr_x" + shapeLength.ToString(), 0, 0, 0 });
            farmVisual.SetMember("enabled", false);
            PlayerEntities.groundRoot.Invoke("addIsoChild", new object[] { farmVisual });
            farmVisual.Invoke("moveTo", new object[] { (int)(Landmark.instance.blockRoots[0].x + Landmark.instance.zeroSlots[i].place.pos.x * Entities.cSize), (int)(Landmark.instance.blockRoots[0].y + Landmark.instance.zeroSlots[i].place.pos.y * Entities.cSize), 0 });
            if (Landmark.instance.zeroSlots[i].place.shape.x > Landmark.instance.zeroSlots[i].place.shape.y)
                farmVisual.SetMember("reverse", true);
            Landmark.allBricks[mySlot] = farmVisual;
        }
    }

    /// <summary>
    /// Can only increase; a value not above the current one is ignored. Fence state is set for farm
    /// blocks from 1 upward, so block 0 is skipped, and each block up to value loses its wild
    /// overlay.
    /// </summary>
    public static int farmOwned
    {
        get { return Landmark.actualFarmOwned; }
        set
        {
            if (value <= Landmark.actualFarmOwned)
                return;

            Landmark.actualFarmOwned = value;
            PlayerEntities.needResave = true;

            PlayerEntities.disableWilds();
            for (int i = 1; i < Landmark.instance.farmBlocks.Count; i++)
            {
                Landmark.instance.farmBlocks[i].oFence(i, i <= value);
                if (i <= value && PlayerEntities.wildBlocks.ContainsKey(i))
                {
                    PlayerEntities.farmRoot.Invoke("removeIsoChild", new object[] { PlayerEntities.wildBlocks[i] });
                    PlayerEntities.wildBlocks.Remove(i);
                }
            }
            PlayerEntities.mapRoot.Invoke("order", new object[0]);
        }
    }

    /// <summary>
    /// Can only increase, and is capped at 3. Setting it updates the road signs, destroys the
    /// town-block entity at the new index, moves the sale tab to the next nest, and tiles every
    /// block not yet tiled.
    /// </summary>
    public static int townOwned
    {
        get { return Landmark.actualTownOwned; }
        set
        {
            if (value <= Landmark.actualTownOwned)
                return;

            if(value > 3)
                value = 3;

            Landmark.actualTownOwned = value;
            PlayerEntities.needResave = true;

            for (int i = 0; i < Landmark.instance.roadBlocks.Count; i++)
                Landmark.instance.roadBlocks[i].check(value);

            if (PlayerEntities.townBlocks.ContainsKey(value))
            {
                PlayerEntities.mapRoot.Invoke("DestroyEntity", new object[] { PlayerEntities.townBlocks[value] });
                PlayerEntities.townBlocks.Remove(value);
            }

            // Block numbers step over the beach root: with beachRoot 2 and two town blocks owned,
            // newTown is 3, and the loop covers blocks 1 and 3 because 2 is already in
            // slotedBlocks.
            int newTown = Landmark.actualTownOwned;
            if (Landmark.actualTownOwned >= Landmark.instance.beachRoot)
                newTown++;

            // The sale tab goes to the nest just past the last owned block, stepping over the
            // beach: with beachRoot 2, owning 0 puts it at nest 1, and owning 1 puts it at nest 3.
            if (Landmark.actualTownOwned + 1 >= Landmark.instance.beachRoot)
                Landmark.rootNests[Landmark.actualTownOwned + 2].Invoke("addIsoChild", new object[] { PlayerEntities.premade[(int)premadeObject.SaleTab] });
            else
                Landmark.rootNests[Landmark.actualTownOwned + 1].Invoke("addIsoChild", new object[] { PlayerEntities.premade[(int)premadeObject.SaleTab] });

            for (int i = 1; i <= newTown; i++)
            {
                if (slotedBlocks.Contains(i))
                    continue;

                slotedBlocks.Add(i);

                for (int j = 0; j < Landmark.instance.blockSlots.Count; j++)
                {
                    int shapeLength = Mathf.Min((int)Landmark.instance.blockSlots[j].place.shape.x, (int)Landmark.instance.blockSlots[j].place.shape.y);

                    Vector2 mySlot = new Vector2(i, j);

                    // An occupied slot gets no tile if its length is 1, if its length is 2 and its
                    // decor is ready, or if its length is 3 or more and it holds sh_playground.
                    if (Landmark.takenSlots.Contains(mySlot))
                    {
                        if (shapeLength == 1)
                            continue;
                        if (shapeLength < 3)
                        {
                            Decor dTest = PlayerEntities.getDec(mySlot);
                            if (dTest != null && dTest.ready)
                                continue;
                        }
                        else
                        { 
                            TownShop sTest = PlayerEntities.getByActualSlot(mySlot);
                            if(sTest != null && sTest.name == "sh_playground")
                                continue;
                        }
                    }
                    
                    Value grassVisual = PlayerEntities.mapRoot.Invoke("CreateEntity", new object[] { "gr_x" + shapeLength.ToString(), 0});
                    grassVisual.SetMember("enabled", false);
                    PlayerEntities.groundRoot.Invoke("addIsoChild", new object[] { grassVisual });
                    grassVisual.Invoke("moveTo", new object[] { (int)(Landmark.instance.blockRoots[i].x + Landmark.instance.blockSlots[j].place.pos.x * Entities.cSize), (int)(Landmark.instance.blockRoots[i].y + Landmark.instance.blockSlots[j].place.pos.y * Entities.cSize), 0 });
                    if (Landmark.instance.blockSlots[j].place.shape.x > Landmark.instance.blockSlots[j].place.shape.y)
                        grassVisual.SetMember("reverse", true);
                    Landmark.allBricks[mySlot] = grassVisual;
                }
            }
        }
    }

    /// <summary>
    /// Draws one rectangle in pixels on the overlay. With clean set, the overlay is cleared first;
    /// drawGrid passes false so that many rectangles stack.
    /// </summary>
    public static void singleGrid(int x, int y, int length, int width, GridColors color, bool clean = true)
    {
        if (clean)
            Landmark.grid.Invoke("clear", new object[0]);
        Landmark.grid.Invoke("drawRect", new object[] { x, y, length, width, Landmark.colors[color] });
    }

    /// <summary>
    /// Converts a slot shape in cells to pixels by multiplying by Entities.cSize.
    /// </summary>
    public static void singleGrid(slotShape toDraw, GridColors color, bool clean = true)
    {
        Landmark.singleGrid((int)(toDraw.pos.x * Entities.cSize), (int)(toDraw.pos.y * Entities.cSize), (int)(toDraw.shape.x * Entities.cSize), (int)(toDraw.shape.y * Entities.cSize), color, clean);
    }

    /// <summary>
    /// Same as above, then offset by a block root given in pixels.
    /// </summary>
    public static void singleGrid(slotShape toDraw, GridColors color, Vector2 root, bool clean = true)
    {
        Landmark.singleGrid((int)(toDraw.pos.x * Entities.cSize + root.x), (int)(toDraw.pos.y * Entities.cSize + root.y), (int)(toDraw.shape.x * Entities.cSize), (int)(toDraw.shape.y * Entities.cSize), color, clean);
    }

    /// <summary>
    /// Outlines a visual using its x, y, length and width members as pixels.
    /// </summary>
    public static void singleGrid(Value toDraw, GridColors color, bool clean = true)
    {
        Vector2 xy = new Vector2((float)toDraw.GetMember("x").GetNumber(), (float)toDraw.GetMember("y").GetNumber());
        Vector2 size = new Vector2((float)toDraw.GetMember("length").GetNumber(), (float)toDraw.GetMember("width").GetNumber());
        Landmark.singleGrid((int)xy.x, (int)xy.y, (int)size.x, (int)size.y, color, clean);
    }

    /// <summary>
    /// Redraws the overlay for placing an object of this type at pos, given in cells. Returns false
    /// when pos hits a free slot of that type and true otherwise. Beach types and names ending in
    /// _bar consider only beach slots.
    /// </summary>
    public static bool drawGrid(PlaceType type, Vector2 pos, string unName = "")
    {
        Vector2 match = slotMatch(pos.x, pos.y, type, unName);

        bool retVal = true;

        Landmark.grid.Invoke("clear", new object[0]);

        int townFix = 0;

        if (type == PlaceType.beach || unName.EndsWith("_bar"))
        {
            Vector2 bkRoot = Landmark.instance.blockRoots[Landmark.instance.beachRoot];
            for (int l = 0; l < Landmark.instance.beachSlots.Count; l++)
            {
                if (type != Landmark.instance.beachSlots[l].type)
                    continue;

                if (Landmark.takenSlots.Contains(new Vector2(Landmark.instance.beachRoot, l)))
                    continue;

                if ((int)match.x == Landmark.instance.beachRoot && (int)match.y == l)
                    retVal = false;
                else
                    Landmark.singleGrid(Landmark.instance.beachSlots[l].place, GridColors.yellow, Landmark.instance.blockRoots[Landmark.instance.beachRoot], false);

            }
        }
        else
        {
            // Walks the owned blocks. Reaching the beach root sets townFix to 1, which raises the
            // loop bound by one so the last owned block past the beach is still visited; with
            // townOwned 2 and beachRoot 2, blocks 0, 1 and 3 are walked.
            for (int i = 0; i <= Landmark.townOwned + townFix; i++)
            {
                if (i == Landmark.instance.beachRoot)
                {
                    townFix = 1;
                    continue;
                }

                List<TownPlace> currentSlots;
           
                if (i == 0)
                    currentSlots = Landmark.instance.zeroSlots;
                else
                    currentSlots = Landmark.instance.blockSlots;

                for (int j = 0; j < currentSlots.Count; j++)
                {
                    if (currentSlots[j].type != type)
                        continue;

                    if (Landmark.takenSlots.Contains(new Vector2(i, j)))
                        continue;

                    if ((int)match.x == i && (int)match.y == j)
                    {
                        retVal = false;
                        // While a good is being dragged, its reverse flag follows the hit slot's
                        // rotation, and dragSize swaps width and height to match.
                        if (Shop.goodGrab != null)
                        {
                                if (Shop.goodGrab.GetMember("reverse").GetBool() != currentSlots[j].rotated)
                                {
                                    Shop.goodGrab.SetMember("reverse", currentSlots[j].rotated);
                                    PlayerEntities.dragSize = new Vector2(PlayerEntities.dragSize.y, PlayerEntities.dragSize.x);
                                }
                        }
                    }
                    else
                        Landmark.singleGrid(currentSlots[j].place, GridColors.yellow, Landmark.instance.blockRoots[i], false);
                }
            }
        }

        // The green rectangle for the hit slot is drawn after all the yellow ones.
        if (!retVal)
        {
            if ((int)match.x == Landmark.instance.beachRoot)
                Landmark.singleGrid(Landmark.instance.beachSlots[(int)match.y].place, GridColors.green, Landmark.instance.blockRoots[Landmark.instance.beachRoot], false);
            else if ((int)match.x == 0)
                Landmark.singleGrid(Landmark.instance.zeroSlots[(int)match.y].place, GridColors.green, Landmark.instance.blockRoots[0], false);
            else
                Landmark.singleGrid(Landmark.instance.blockSlots[(int)match.y].place, GridColors.green, Landmark.instance.blockRoots[(int)match.x], false);
        }

        return retVal;
    }

    /// <summary>
    /// True when no slot matches, because slotMatch signals failure with an x of -1.
    /// </summary>
    public static bool checkSlotMatch(float x, float y, PlaceType type, string unName = "")
    {
        return (Landmark.slotMatch(x, y, type, unName).x < 0f);
    }

    /// <summary>
    /// Matches on the visual's center in cells: x plus half its length, divided by cSize, and
    /// likewise for y.
    /// </summary>
    public static Vector2 slotMatch(Value Visuals, PlaceType type, string unName)
    {
        return Landmark.slotMatch((float)(Visuals.GetMember("x").GetNumber() + 0.5 * Visuals.GetMember("length").GetNumber()) / Entities.cSize, (float)(Visuals.GetMember("y").GetNumber() + 0.5 * Visuals.GetMember("width").GetNumber()) / Entities.cSize, type, unName);
    }

    /// <summary>
    /// Returns (root, slot index) or (-1, 0). A root matches when the point lies at or past it and,
    /// except for the beach, less than 10 cells beyond it; the first such root in array order wins.
    /// </summary>
    public static Vector2 slotMatch(float x, float y, PlaceType type, string unName = "")
    {
        float fX = x * Entities.cSize;
        float fY = y * Entities.cSize;
        int myRoot = -1;
        for (int r = 0; r < Landmark.instance.blockRoots.Length; r++)
        {
            if (fX - Landmark.instance.blockRoots[r].x < 0.0f || fY - Landmark.instance.blockRoots[r].y < 0.0f)
                continue;
            if (r != Landmark.instance.beachRoot && (fX - Landmark.instance.blockRoots[r].x >= (Entities.cSize * 10.0f) || fY - Landmark.instance.blockRoots[r].y >= (Entities.cSize * 10.0f)))
                continue;
            myRoot = r;
            break;
        }
        // The beach takes no lamps, no decor, and no shops except _bar ones.
        if (myRoot < 0 || (myRoot == Landmark.instance.beachRoot && (type == PlaceType.lamp || type == PlaceType.decor || (type == PlaceType.shop && !unName.Contains("_bar")))))
            return new Vector2(-1f, 0f);

        List<TownPlace> currentSlots;

        if (myRoot == Landmark.instance.beachRoot)
            currentSlots = Landmark.instance.beachSlots;
        else if (myRoot == 0)
            currentSlots = Landmark.instance.zeroSlots;
        else
        {

            // Unowned blocks do not match, and blocks past the beach count one higher; with
            // townOwned 1 and beachRoot 2, block 3 is rejected because 3 > 2.
            if ((myRoot < Landmark.instance.beachRoot && myRoot > Landmark.townOwned) 
                || (myRoot > Landmark.instance.beachRoot && myRoot > Landmark.townOwned + 1))
                return new Vector2(-1f, 0f);
            
            currentSlots = Landmark.instance.blockSlots;
        }

        // Rounds to the nearest cell relative to the root, then checks the cell lies inside the
        // slot; the 0.00001 is a small tolerance on the upper edges.
        int myX = Mathf.RoundToInt((fX - Landmark.instance.blockRoots[myRoot].x) / Entities.cSize);
        int myY = Mathf.RoundToInt((fY - Landmark.instance.blockRoots[myRoot].y) / Entities.cSize);
        for (int s = 0; s < currentSlots.Count; s++)
        {
            slotShape currentShape = currentSlots[s].place;
            if (type == currentSlots[s].type && myX >= currentShape.pos.x && myY >= currentShape.pos.y && myX < currentShape.pos.x + currentShape.shape.x + 0.00001f && myY < currentShape.pos.y + currentShape.shape.y + 0.00001f)
                return new Vector2(myRoot, s);
        }
        return new Vector2(-1f, 0f);
    }

    /// <summary>
    /// Places a visual into a slot returned by slotMatch and marks the slot taken. A negative root
    /// or a slot already taken does nothing.
    /// </summary>
    public static void slotBind(Value Visuals, Vector2 slot)
    {
        if (slot.x >= 0.0f && !Landmark.takenSlots.Contains(slot))
        {
            if ((int)slot.x == Landmark.instance.beachRoot)
                Landmark.instance.beachSlots[(int)slot.y].takePlace(Visuals, Landmark.instance.beachRoot);
            else if ((int)slot.x == 0)
                Landmark.instance.zeroSlots[(int)slot.y].takePlace(Visuals, 0);
            else
                Landmark.instance.blockSlots[(int)slot.y].takePlace(Visuals, (int)slot.x);
            Landmark.takenSlots.Add(slot);
        }
    }

    /// <summary>
    /// More than 6 days removes every tr_trash plant. From 1 to 6 days, one trash item is added
    /// only if the count is below trashLimit's length, the player level meets that entry, and
    /// maxTour returns more than 1. Zero or negative days changes nothing before the tourist
    /// refresh.
    /// </summary>
    public static void spawnGarbage(int days)
    {
        if (days > 6)
        {
            for (int i = 0; i < PlayerEntities.instance.plantEntities.Count; i++)
                if (PlayerEntities.instance.plantEntities[i].name == "tr_trash")
                {
                    PlayerEntities.mapRoot.Invoke("DestroyEntity", new object[] { PlayerEntities.instance.plantEntities[i].Visuals });
                    // i steps back so the element that slid into this index is still checked.
                    PlayerEntities.instance.plantEntities.RemoveAt(i);
                    i--;
                }
        }
        else if (days > 0)
        {
            int trashCount = PlayerEntities.getSingleCount("tr_trash");
            if (trashCount < instance.trashLimit.Length && instance.trashLimit[trashCount] <= Player.instance.level && PlayerEntities.maxTour() > 1)
            {
                Plant newTrash = (Plant)Entities.GetEntityPrefab("tr_trash");
                Plant addTrash = newTrash.GetClone();
                PlayerEntities.instance.plantEntities.Add(addTrash);
                Vector2 getSpot = trashSpot();
                // trashSpot returns pixels and init takes cells, so the spot is divided by cSize.
                addTrash.init(PlayerEntities.assignID, (int)(getSpot.x / Entities.cSize), (int)(getSpot.y / Entities.cSize));
                PlayerEntities.register(addTrash.Visuals);
            }
        }

        PlayerEntities.maxTour();
        GUID.playTourist(true);
    }

    /// <summary>
    /// Counts the leading trashLimit entries that the player's level meets; limits {1, 5, 10} at
    /// level 6 give 2.
    /// </summary>
    public static int getThashLimit()
    {
        int ret = 0;
        for (; ret < instance.trashLimit.Length && instance.trashLimit[ret] <= Player.instance.level; ret++)
        { }
        return ret;
    }

    /// <summary>
    /// Picks random spots until simpleCheck returns false for a 1x1 cell there. A spot lies on a
    /// random owned block's far row (cell 7 in y) or far column (cell 7 in x), at a random cell
    /// from 0 to 7; block 0 always uses the row.
    /// </summary>
    public static Vector2 trashSpot()
    {
        Vector2 pos = Vector2.zero;

        // Forces at least one pick, so the zero start position is never returned.
        bool firstSkip = true;

        while (firstSkip || PlayerEntities.simpleCheck((int)(pos.x / Entities.cSize), (int)(pos.y / Entities.cSize), 1, 1))
        {
            firstSkip = false;
            // Integer Random.Range excludes its upper bound, so this gives 0 to townOwned, shifted
            // past the beach root below.
            int val = UnityEngine.Random.Range(0, Landmark.townOwned + 1);
            if (val >= Landmark.instance.beachRoot)
                val++;
            if (val == 0 || UnityEngine.Random.value > 0.5f)
            {
                pos.y = Landmark.instance.blockRoots[val].y + Entities.cSize * 7;
                pos.x = Landmark.instance.blockRoots[val].x + Entities.cSize * UnityEngine.Random.Range(0, 8);
            }
            else
            {
                pos.y = Landmark.instance.blockRoots[val].y + Entities.cSize * UnityEngine.Random.Range(0, 8);
                pos.x = Landmark.instance.blockRoots[val].x + Entities.cSize * 7;
            }
        }
        return pos;
    }

    /// <summary>
    /// Classifies a position into a terrain code using bands of y (above 4, above -6, above -16,
    /// above -26, otherwise), then x thresholds tried in order, where the first true test wins. For
    /// example, (10, 0) falls in the second band and passes only the test x &gt; 5, so the code is
    /// 0.
    /// </summary>
    public static int getMyTerrain(Vector2 pos)
    {
        if (pos.y > 4.0f)
        {
            if (pos.x > 16.0f)
                return -1;

            else if (pos.x > -5.0f || pos.y < 10.0f)
                return -2;

            return -3;
        }
        else if (pos.y > -6.0f)
        {
            if (pos.x > 35.0f)
                return 40;

            else if (pos.x < -14.0f)
                return 30;

            else if (pos.x > 25.0f)
                return 1;

            else if (pos.x > 5.0f)
                return 0;
            else if (pos.x > -5.0f)
                return 4;

            return 6;
        }
        else if (pos.y > -16.0f)
        {
            if (pos.x > 25.0f)
                return 41;

            else if (pos.x < -6.0f)
                return 31;

            else if (pos.x > 15.0f)
                return 3;

            else if (pos.x > 5.0f)
                return 2;

            return 5;
        }
        else if(pos.y > -26.0f)
        {
            if (pos.x > 15.0f)
                return 42;

            else if (pos.x < 5.0f)
                return 32;

            return 7;
        }

        return 33;
    }
}
