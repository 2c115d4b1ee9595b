using System;
using System.Collections.Generic;
using UnityEngine;
using Scaleform;

// One possible product of a state.
[Serializable]
public class EntityDropItem
{
    public string itemType;
    public int minCount = 1;
    public int maxCount = 1;
    public int chance = 100;        // percent
}

// What a state gives when it is done.
[Serializable]
public class StateDrop
{
    public List<EntityDropItem> dropItems = new List<EntityDropItem>();

    // roll the drop; null when nothing falls out
    public DropStack getDrop()
    {
        DropStack ds = new DropStack();
        foreach (EntityDropItem di in dropItems)
        {
            // Random.Range(0, 100) gives 0 to 99, so chance 100 always drops, 0 never, and 30
            // drops 30% of the time.
            if (UnityEngine.Random.Range(0, 100) >= di.chance)
                continue;
            // The +1 makes maxCount inclusive, so 2 to 4 gives 2, 3 or 4. A maxCount below
            // minCount gives exactly minCount.
            int count = UnityEngine.Random.Range(di.minCount, Mathf.Max(di.minCount, di.maxCount) + 1);
            // A count of zero, possible with minCount 0, adds nothing.
            if (count > 0)
                ds.items.Add(new ItemStack(di.itemType, count));
        }
        // Returns null rather than an empty stack when nothing drops.
        if (ds.items.Count == 0)
            return null;
        return ds;
    }
}

// A rolled drop: items waiting on a factory's table, or given to the player at once.
public class DropStack
{
    public List<ItemStack> items = new List<ItemStack>();

    public DropStack() { }

    public DropStack(JSONObject data)
    {
        foreach (JSONObject s in data.list)
            items.Add(new ItemStack(s));
    }

    public JSONObject serialize()
    {
        JSONObject ret = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ItemStack s in items)
            ret.Add(s.serialize());
        return ret;
    }

    // give the items and their experience to the player; the flies start now or when the caller sends them
    public List<ItemFly> dropIt(string entityName, Value from, bool now = true)
    {
        List<ItemFly> flies = new List<ItemFly>();
        int exp = 0;
        string log = NerdFlurry.str("Entity", entityName);
        foreach (ItemStack s in items)
        {
            ItemFly fly = PlayerItems.AddItem(s.typeName, s.count, from, now);
            if (fly != null)
                flies.Add(fly);
            ItemType it = Items.GetItemType(s.typeName);
            if (it != null && it.category != ItemCategory.HIDDEN)
            {
                exp += it.exp * s.count;
                log += NerdFlurry.num(s.typeName, s.count);
            }
        }
        if (exp > 0)
        {
            ItemFly fly = PlayerItems.AddItem(PlayerItems.expName, exp, from, now);
            if (fly != null)
                flies.Add(fly);
        }
        NerdFlurry.log("Production end", log); // analytics
        return flies;
    }
}
