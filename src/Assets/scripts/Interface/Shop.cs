/*
 * Builds the shop list shown in a Scaleform movie. Shop.init loads ShopTable and wraps each
 * ShopType in a ShopItem whose visuals object is made in the interface movie. It then calls
 * resetShop, which redraws every item and turns the entity-blocked marker into a level. resetShop
 * keeps the items that should be shown, marks those for the next level, sorts them with compByLvl
 * and writes them into the dataProvider before calling update. ShopItem.redraw fills the name,
 * lock, count, price, mark and decor bonus fields from one ShopType.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShopItem
{
    public Scaleform.Value visuals;
    public string itemName;
    public int needLevel;

    public bool isOn = true;
    public bool display = true;

    public ShopItem(ShopType type)
    {
        // An empty movie Object whose members are the fields the interface reads.
        this.visuals = InterfaceMC.instance.CreateObject("Object", new object[0]);
        this.itemName = type.name;

        this.visuals.SetMember("entityName", this.itemName);
        this.visuals.SetMember("pageID", (int)type.page);
        this.visuals.SetMember("imgIcon", Entities.GetEntityPrefab(type.name).iconID);
        this.visuals.SetMember("enabled", true);

        this.redraw(type);
    }

    public void redraw(ShopType type)
    {
        // A type with a different name is logged and leaves the item unchanged.
        if (type.name != this.itemName) { Debug.LogError("Sending wrong goods to the shop!"); return; }
        // The level is looked up only while it is 0; values set later in redraw or resetShop are
        // kept.
        if (this.needLevel == 0) { this.needLevel = ShopTable.getMinLevel(this.itemName); }

        visuals.SetMember("txtName", Language.GetValue(this.itemName));

        isOn = (type.disabled == disableType.ENABLED);
        display = true;
        visuals.SetMember("lock", !isOn);

        if (isOn)
        {
            if (type.myConditions.ContainsKey(itemName))
            {
                // Shows owned/max, with max being the larger of the condition's y and phantomMax,
                // plus 1. For example, y = 2 and phantomMax = 4 gives "n/5".
                int max = Mathf.Max((int)type.myConditions[itemName].y, type.phantomMax) + 1;
                visuals.SetMember("txtCount", PlayerEntities.getSingleCount(this.itemName).ToString() + '/' + max.ToString());
            }
            else
            {
                visuals.SetMember("txtCount", string.Empty);
            }
            visuals.SetMember("txtText", Language.GetValue("shop_avail"));

            if (Shop.newNames.Contains(this.itemName))
            {
                this.visuals.SetMember("imgMark", 1);
            }
            else
            {
                this.visuals.SetMember("imgMark", 0);
            }

            if (type.price > 0)
            {
                visuals.SetMember("imgPrice", 2);
            }
            else
            {
                visuals.SetMember("imgPrice", 1);
            }
            // The displayed price is the absolute value of price × (1 + 0.5·mult), rounded. For
            // example, price 100 with mult 2 shows "200", and price -40 with mult 0 shows "40".
            visuals.SetMember("txtPrice", Mathf.Abs(Mathf.RoundToInt(type.price * (1 + 0.5f * type.mult))).ToString());
        }
        else
        {
            if (type.disabled == disableType.MAXCOUNT)
            {
                display = false;
                // Returns early, so the hidden item keeps its earlier count, price and decor bonus
                // fields.
                return;
            }

            visuals.SetMember("txtCount", string.Empty);

            visuals.SetMember("txtPrice", string.Empty);
            visuals.SetMember("imgPrice", 0);
            visuals.SetMember("imgMark", 9);
            if (type.disabled == disableType.NEEDENTITY)
            {
                visuals.SetMember("txtText", Language.GetValue("shop_need", Language.GetValue(type.blocker).ToLower()));
                // -32 marks an entity-blocked item; resetShop replaces it with the blocker's
                // levelNeeded.
                this.needLevel = -32;
            }
            else if (type.disabled == disableType.NEEDLEVEL)
            {
                visuals.SetMember("txtText", Language.GetValue("shop_level", type.levelNeeded.ToString()));
                this.needLevel = type.levelNeeded;
            }
        }

        bool clearMagic = true;
        if (this.itemName.StartsWith("dec_"))
        {
            // Decor with a positive tourist bonus shows icon 5 and the bonus; every other item
            // clears both fields.
            int tourBonus = ((Decor)Entities.GetEntityPrefab(this.itemName)).tourBonus;
            if (tourBonus > 0)
            {
                visuals.SetMember("imgMagic", 5);
                visuals.SetMember("txtMagic", ((Decor)Entities.GetEntityPrefab(this.itemName)).tourBonus.ToString());
                clearMagic = false;
            }
        }
        
        if (clearMagic)
        {
            visuals.SetMember("imgMagic", 0);
            visuals.SetMember("txtMagic", string.Empty);
        }
  
    }
}

public class Shop
{

    private static Scaleform.Value data;
    public static Scaleform.Value visuals;
    public static Scaleform.Value goodGrab;

    public static Dictionary<string, ShopItem> Items;

    private static bool ready = false;
    
    public static List<string> newNames = new List<string>();

    public static void init(Scaleform.Value shopRoot)
    {
        // Items is rebuilt on each init. resetShop indexes Items by every key that getTypes
        // returns, so each of those keys must already be here.
        Items = new Dictionary<string, ShopItem>();
        ShopTable.Load();

        visuals = shopRoot;

        Dictionary<string, ShopType> types = ShopTable.getTypes(PlayerEntities.getEntityCount());

        data = visuals.GetMember("dataProvider");
        foreach (string key in types.Keys)
        {
            Items[key] = new ShopItem(types[key]);
        }

        ready = true;
        resetShop(types);
    }

    public static void resetShop(Dictionary<string, ShopType> types = null)
    {
        // Does nothing until init has finished.
        if (!ready) { return; }

        visuals.GetMember("txtName").SetMember("text", Language.GetValue("fc_gameshop"));

        if (types == null) { types = ShopTable.getTypes(PlayerEntities.getEntityCount()); }

        List<ShopItem> tmpShopItems = new List<ShopItem>();

        foreach (string key in types.Keys)
        {
            ShopItem tmpItem = Items[key];

            tmpItem.redraw(types[key]);

            if (tmpItem.needLevel == -32)
            {
                // The blocker's name must be a key in types.
                tmpItem.needLevel = types[types[key].blocker].levelNeeded;
            }

            if (tmpItem.display)
            {
                tmpShopItems.Add(tmpItem);
            }

            if (tmpItem.needLevel == (Player.instance.level + 1))
            {
                // Replaces whatever mark redraw set, so items that unlock at the next level always
                // show mark 5.
                tmpItem.visuals.SetMember("imgMark", 5);
            }
        }

        tmpShopItems.Sort(compByLvl);

        // The movie array is resized to the visible count before being filled in sorted order.
        data.SetArraySize((uint)tmpShopItems.Count);
        for (int i = 0; i < tmpShopItems.Count; i++)
        {
            data.SetElement((uint)i, tmpShopItems[i].visuals);
        }
        visuals.Invoke("update");
    }

    /// <summary>
    /// Sorts by needLevel, lowest first. When levels are equal, names without "an_" come before
    /// "an_" names, then unlocked items come before locked ones, and finally items are ordered by
    /// String.Compare on the name. Example: at level 3, "dec_a" comes before "an_b".
    /// </summary>
    public static int compByLvl(ShopItem x, ShopItem y)
    {
        if (x.needLevel > y.needLevel ||
            (x.needLevel == y.needLevel && x.itemName.StartsWith("an_") && !y.itemName.StartsWith("an_")) ||
            (x.needLevel == y.needLevel && x.itemName.StartsWith("an_") == y.itemName.StartsWith("an_") && !x.isOn && y.isOn))
            return 1;

        if (x.needLevel < y.needLevel ||
             (x.needLevel == y.needLevel && y.itemName.StartsWith("an_") && !x.itemName.StartsWith("an_")) ||
             (x.needLevel == y.needLevel && x.itemName.StartsWith("an_") == y.itemName.StartsWith("an_") && x.isOn && !y.isOn))
            return -1;

        return String.Compare(x.itemName, y.itemName);
    }
}
