using System.Collections.Generic;

[System.Serializable]
public class TraderLot
{
    public Dictionary<string, int> requiredItems = new Dictionary<string, int>();  //all the required items for trader and count
    public int reward;
    public BuyerType asBuyer; //to use same rules as Shop


    public bool isDone;
    public long timer;
    public bool workRoll = true;
	
    /// <summary>
    /// Starts an empty order of these goods. The name "shop" turns on the total-count cap in
    /// moveGoods. The order holds at most 5 different goods.
    /// </summary>
    public TraderLot(List<string> goods)
    {   // Generate a random order for a limited set of goods
        asBuyer = new BuyerType();
        asBuyer.myGoods = goods;
        asBuyer.name = "shop";
        asBuyer.maxGoods = 5;
    }

    public TraderLot(JSONObject data, List<string> goods) : this(goods)
    {   // Load order of limited goods from JSON
        requiredItems.Clear();
        reward = 0;

        Dictionary<string, string> parsedLot = data.ToDictionary();
        // The saved "time" is always 0 or more. It loads as workRoll = time > 0, so a saved 0
        // comes back with workRoll false. No "time" means a gift, held as timer -1.
        if (parsedLot.ContainsKey("time"))
        {   // Save timer only if required
            timer = long.Parse(parsedLot["time"]);
            parsedLot.Remove("time");
            workRoll = timer > 0;
            if (!workRoll) timer = -timer;
        }
        else
        {   // Deliver gift
            timer = -1;
        }

        // Unknown item names are dropped. Example: 3 bread at price 10 adds 30 to the reward.
        foreach (KeyValuePair<string, string> lotItem in parsedLot)
        {
            ItemType itemAccess = Items.GetItemType(lotItem.Key);
            if(itemAccess == null)
            {
                continue;
            }

            // int.Parse throws on a count that isn't a whole number.
            int count = int.Parse(lotItem.Value);
            requiredItems.Add(lotItem.Key, count);
            reward += itemAccess.price * count;
        }
    }

    public bool moveGoods(string goodName, int goodCount, int maxCount)
    {   //returns true if operation done
        ItemType needItem = Items.GetItemType(goodName);
        // Refused when: the item is unknown or not among the goods; the count is 0; the count is
        // negative for a good not in the order; the order already holds maxGoods kinds and this
        // good is new; or a "shop" lot would go over maxCount in total.
        if (needItem == null || !asBuyer.myGoods.Contains(goodName) || goodCount == 0 ||
            ((goodCount < 0 || requiredItems.Count >= asBuyer.maxGoods) && !requiredItems.ContainsKey(goodName)) ||
            (asBuyer.name == "shop" && totalGoods + goodCount > maxCount))
            return false;

        int resource = 0;
        if (goodCount > 0) resource = goodCount;
        else resource = -UnityEngine.Mathf.Min(requiredItems[goodName], -goodCount);

        if (requiredItems.ContainsKey(goodName))
        {
            //modifying existance order for goodName
            requiredItems[goodName] += resource;
            // Removing an emptied entry frees one of the maxGoods kinds.
            if (requiredItems[goodName] <= 0) //if you give all nedded items to trader, remove goodName from order
                requiredItems.Remove(goodName);

        }
        else
            //adding new good in the order
            requiredItems.Add(goodName, resource);

        reward += resource * needItem.price; //add money for all of done goods

        // Moves the tutorial on after its first trade step.
        if (Traning.currentState == TranStates.SHOPTRADE_1)
            Traning.call();

        return true;
    }

    public JSONObject serialize()
    {
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);

        // A lot with workRoll false is written as a positive time. A negative timer writes
        // nothing, so it loads back as a gift.
        if (timer > 0)
        {   // Only store > 0. Set to negative if lot in the waiting list.
            if (workRoll) data.AddField("time", timer.ToString());
            else data.AddField("time", (-timer).ToString());
        }
        else if (timer == 0) data.AddField("time", "0"); // still being filled: not a gift to collect

        if (requiredItems.Count > 0)
        {   // Add items and the amount of them 
            foreach (KeyValuePair<string, int> lotItem in requiredItems)
                data.AddField(lotItem.Key, lotItem.Value.ToString());
        }
		return data;
	}

    /// <summary>
    /// Sum of all counts in the order. Example: 2 bread and 3 eggs gives 5.
    /// </summary>
    public int totalGoods
    {
        get
        {
            var total = 0;
            foreach (var I in requiredItems.Values)
                total += I;
            return total;
        }
    }
}

[System.Serializable]
public class BuyerType
{
    public string name;
    public List<string> myGoods = new List<string>();
    public int maxGoods = int.MaxValue;
}
