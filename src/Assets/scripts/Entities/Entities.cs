using System.Collections.Generic;
using UnityEngine;

// The scene's store of entity prefabs: everything the map can hold is cloned from here by name.
public class Entities : MonoBehaviour
{
    public static Entities instance;

    public static float cSize = 80f;    // map cell size: a cell position times cSize is a point of the map
    public static int freeTime = 60;    // seconds: a timer this close to the end is boosted for free

    public Entity[] EntityPrefabs = new Entity[0];      // garden beds, factories, animals
    public Plant[] PlantPrefabs = new Plant[0];         // fruit trees, wild trees and stumps, trash
    public Petholder[] NestPrefabs = new Petholder[0];
    public TownShop[] ShopPrefabs = new TownShop[0];    // town shops, and the shops of the cars ("sh_" + car name)
    public Decor[] DecorPrefabs = new Decor[0];

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Arrays are searched in a fixed order and the first name match wins. It returns the prefab
    /// itself, not a copy, or null for an unknown name.
    /// </summary>
    public static EntityBase GetEntityPrefab(string name)
    {
        foreach (Entity e in instance.EntityPrefabs)
            if (e.name == name) return e;
        foreach (Plant p in instance.PlantPrefabs)
            if (p.name == name) return p;
        foreach (Petholder n in instance.NestPrefabs)
            if (n.name == name) return n;
        foreach (TownShop s in instance.ShopPrefabs)
            if (s.name == name) return s;
        foreach (Decor d in instance.DecorPrefabs)
            if (d.name == name) return d;
        return null;
    }

    // the wild trees, by the tag the wild layout names them with (and by name, which turnOnDestroy gives)
    public static Dictionary<string, Plant> getTagged()
    {
        // Tags go in first, then names only where no tag already holds that key, so a name never
        // replaces a tag. Of two equal tags, the later prefab wins.
        Dictionary<string, Plant> res = new Dictionary<string, Plant>();
        foreach (Plant p in instance.PlantPrefabs)
            if (p.wildTag != string.Empty)
                res[p.wildTag] = p;
        foreach (Plant p in instance.PlantPrefabs)
            if (p.wildTag != string.Empty && !res.ContainsKey(p.name))
                res[p.name] = p;
        return res;
    }

    static bool opened(string name)
    {
        // An entity or tree counts as open when its shop minimum level is at most the player's
        // level.
        return ShopTable.getMinLevel(name) <= Player.instance.level;
    }

    // the goods the player can get at this level: what the open entities make and the open trees bear
    public static List<string> tradeFilter()
    {
        List<string> res = new List<string>();
        foreach (Entity e in instance.EntityPrefabs)
        {
            if (!opened(e.name))
                continue;
            foreach (ItemType it in e.getProduction())
                if (!res.Contains(it.name))
                    res.Add(it.name);
        }
        foreach (Plant p in instance.PlantPrefabs)
            if (!string.IsNullOrEmpty(p.fruitName) && opened(p.name) && !res.Contains(p.fruitName))
                res.Add(p.fruitName);
        return res;
    }

    // the entity whose recipe makes this item
    public static Entity howToCraft(string item)
    {
        foreach (Entity e in instance.EntityPrefabs)
            foreach (EntityState es in e.states)
                if (es.stateDrop.dropItems.Count > 0 && es.stateDrop.dropItems[0].itemType == item)
                    return e;
        return null;
    }

    // the goods whose recipes open at this level
    public static List<ItemType> canMake(int level)
    {
        List<ItemType> res = new List<ItemType>();
        foreach (Entity e in instance.EntityPrefabs)
            foreach (ItemType it in e.getProduction(level))
                if (!res.Contains(it))
                    res.Add(it);
        return res;
    }

    // mark the jobs opened at the player's level as never produced (the "new" mark of the seed menu)
    public static void markNew()
    {
        int level = Player.instance.level;
        foreach (Entity e in instance.EntityPrefabs)
            foreach (EntityState es in e.states)
            {
                if (es.type != StateType.BUSY || es.PlayerLevel != level)
                    continue;
                string mark = es.name;
                // An animal's job is marked by its first required item. setJob clears the mark by
                // the fed state's first item, so the two must stay alike.
                if (e.WhoAmI == EntityTypes.ANIMAL)
                {
                    if (es.requiredItems.Length == 0)
                        continue;
                    mark = es.requiredItems[0].typeName;
                }
                if (!PlayerEntities.notProduced.Contains(mark))
                    PlayerEntities.notProduced.Add(mark);
            }
    }

    // once the items know their icons: give each state without an icon the icon of its product
    public static void initIcons()
    {
        foreach (Entity e in instance.EntityPrefabs)
            foreach (EntityState es in e.states)
                es.initIcon();
    }

    // fruit trees open at this level -> how many of them bear fruit; "total" -> the mean over the kinds
    public static Dictionary<string, float> getTreeFill()
    {
        Dictionary<string, float> res = new Dictionary<string, float>();
        float sum = 0;
        int kinds = 0;
        foreach (Plant p in instance.PlantPrefabs)
        {
            // Coconut trees, wild trees, trees without drops and trees not yet open are left out
            // of both the counts and the mean.
            if (string.IsNullOrEmpty(p.fruitName) || p.fruitName == "coconut" || p.wildTag != string.Empty || p.maxDrops <= 0 || !opened(p.name))
                continue;
            res[p.name] = PlayerEntities.getSingleCount(p.name);
            sum += res[p.name];
            kinds++;
        }
        // For example, 4 apple trees and 2 pear trees give a total of 3. With no kinds the total
        // is 0.
        res["total"] = kinds > 0 ? sum / kinds : 0f;
        return res;
    }

    // share of the garden beds that hold a crop
    public static float getGbFill()
    {
        int beds = 0, busy = 0;
        foreach (Entity e in PlayerEntities.instance.farmEntities)
        {
            if (e.WhoAmI != EntityTypes.GARDENBED)
                continue;
            beds++;
            if (e.currentState != null && e.currentState.type != StateType.NONE)
                busy++;
        }
        // For example, 3 busy beds of 4 give 0.75. With no beds the result is 0.
        return beds > 0 ? busy / (float)beds : 0f;
    }

    // is a town shop standing idle, with no trade running or waiting to be collected
    public static bool shopsEmpty()
    {
        foreach (TownShop ts in PlayerEntities.instance.tradeEntities)
            if (ts.currentJob == null || ts.currentJob.timer == 0)
                return true;
        return false;
    }
}
