/*
 * Runs timed trade jobs for a shop or a car. storeRecount builds or trims the TraderLot to what
 * the player holds. startTrade takes the required items and sets the timer. Update flips an
 * elapsed timer to -1, and collect pays out and starts a new job. The JSON init restores saved
 * fields and then calls the Scaleform init to create the visuals. serialize rebuilds lastSave only
 * when needResave is set. Timer values mean 0 idle, positive running and -1 ready.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TownShop : EntityBase
{
    public List<string> myGoods;
    [System.NonSerialized]
    public int timeNum;
    public bool isCar;
    public List<Vector2> tables;
    public TraderLot currentJob;
    [System.NonSerialized]
    public string workerID = string.Empty;
    [System.NonSerialized]
    public List<int> freeTables;
    /// <summary>
    /// collect indexes this table by currentJob.totalGoods, so a job with 3 goods gives a 7% chance
    /// of a tool drop. There are ten entries, so totalGoods must stay within 0..9.
    /// </summary>
    public static float[] specDrop = new float[] {0f,0.02f,0.04f,0.07f,0.1f,0.12f,0.15f,0.18f,0.21f,0.25f};
    public View looks;
    /// <summary>
    /// Stays (-1,0) until the JSON init parses a "slot" field written as "block_index".
    /// </summary>
    [System.NonSerialized]
    public Vector2 mySlot = new Vector2(-1,0);
    public Vector2 moveBubble;
    private bool bubbleInit;

    /// <summary>
    /// False for idle (0) and ready (-1) jobs, so it is true only while a positive timer is set.
    /// </summary>
    public override bool timerOn { get{ return currentJob != null && currentJob.timer > 0; } }

    public bool canEnter(string mobName)
    {
        // The playground admits only mobs found among the values of Mobs.bounds, and then with a
        // 70% chance. Any other shop admits any mob with a 30% chance.
        if (name == "sh_playground")
        {
            if (Mobs.bounds.ContainsValue(mobName) && Random.value > 0.3f) return true;
            return false;
        }

        if (Random.value > 0.7f) return true;
        return false;
    }

    public override void Update()
    {
        if (currentJob != null && currentJob.timer > 0)
        {
            if (currentJob.timer > Clocks.time)
            {
                // Bubble 4 matches boostPrice, which returns 0 inside this same freeTime window.
                if (currentJob.timer - Clocks.time <= Entities.freeTime) bubble = 4;

                // The open timer menu is refreshed only when it shows this entity's ID.
                if (GUID.timerMenuOn && (int)GUID.timerMenu.GetMember("objectID") == ID )
                {
                    GUID.timerMenu.SetMember("blMode",currentJob.timer - Clocks.time <= Entities.freeTime);
                    GUID.timerMenu.GetMember("txtRuby").SetMember("text", boostText() );
                    GUID.timerMenu.GetMember("txtTimer").SetMember("text", timeToReady() );
                    GUID.timerMenu.SetMember("fltTimer", percent() );
                }
            }
            else
            {
                // A car still on the run keeps no bubble; otherwise bubble 1 shows the job is
                // ready. Setting the timer to -1 makes OnClick call collect.
                if (isCar && CarPark.carIDs[ID].onTheRun)  bubble = -1;
                else                                       bubble = 1; 
                currentJob.timer = -1; // timeout!

                if (GUID.timerMenuOn && (int)GUID.timerMenu.GetMember("objectID") == ID )
                    GUID.timerMenu.Invoke("close");

                needResave = true;
            }
        }
    }

    public void addWorker(Friend friend)
    {
        // Each shop holds at most one worker. A friend's first assignment is free, and later ones
        // cost 15 rubies. If the rubies can't be removed, no hire happens.
        if (workerID != string.Empty) return; // No needs for it!

        if (friend.works > 0)  if(!PlayerItems.RemoveItem("ruby",15,null,"Seller hire")) return; // Hiring price!

        NerdFlurry.log ("Friend assignment", NerdFlurry.str("Entity", name) + NerdFlurry.num("Jobs count", friend.works + 1) );

        workerID = friend.FBid;
        friend.works ++;

        needResave = true;
    }

    public void storeRecount()  // we need new store list and need to recount time
    {
        // Capacity comes from the car itself, or from the shared delivery van for town shops.
        int cap;
        if (isCar)  cap = CarPark.carIDs[ID].maxCargo;
        else        cap = CarPark.instance.delivery.maxCargo;

        // Reset here because the method can recurse, and each pass recounts from zero.
        timeNum = 0;
        
        if (currentJob == null)     currentJob = new TraderLot(myGoods);

        foreach(var pair in currentJob.requiredItems)
        {
            int count = PlayerItems.itemCount(pair.Key);

            if (count < pair.Value) // lack of resourses
            {
                // The shortfall is passed as a negative amount; for example, needing 5 while
                // holding 2 passes -3.
                currentJob.moveGoods(pair.Key,count-pair.Value,cap);
                // When the player holds none of an item, the count restarts in a fresh call and
                // this pass ends at once.
                if (count <= 0) { storeRecount(); return; }
            }

            // Read after moveGoods, so timeNum sums the adjusted amounts rather than the original
            // ones.
            timeNum += currentJob.requiredItems[pair.Key]; // as cut to the goods in storage
        }
    }

    public void startTrade()
    {
        // Needs a job with items, all of which the player holds.
        if (currentJob == null || currentJob.requiredItems.Count < 1 || !PlayerItems.Enought(currentJob.requiredItems) ) return; // No trade, why start?

        // A town shop needs the van; while the van is out, the camera shows it instead.
        if (!isCar && CarPark.instance.delivery.onTheRun) { CameraMovie.centerOn( CarPark.instance.delivery.Visuals ); return; } // van is busy!

        // A town shop without a worker opens the friend picker. The shop menu is bound first so
        // the chosen friend reaches this shop.
        if (workerID == string.Empty && !isCar)   // Town shop & no worker + need to open friend menu
        {
            GUID.toShopMenu(this,null);
            GUID.toFriendMenu(true);
            PlayerItems.visuals.Invoke("close");
            GUID.friendMenu.Invoke("open");
            return;
        }




        // Each good adds 300 to the duration, so timeNum 4 finishes 1200 after now.
        currentJob.timer = Clocks.time + timeNum*300;
        currentJob.workRoll = true;

        if (isCar)  CarPark.carIDs[ID].goTrade(true);
        else  CarPark.instance.delivery.goThere(mySlot);

        // The items are taken only once the vehicle has been dispatched.
        foreach(var pair in currentJob.requiredItems) PlayerItems.RemoveItem(pair.Key,pair.Value);

        StoryList.onTownState(name);

        NerdFlurry.log ("Start trade", NerdFlurry.str("Entity", name) + NerdFlurry.num("Item count", timeNum));

        bubble = -1;
        needResave = true;
        Traning.call(false);
    }

    public TownShop GetClone()
    {
        // MemberwiseClone is shallow, so lists such as myGoods and tables stay shared with the
        // source. The job is cleared so the copy builds its own.
        TownShop cp = (TownShop)MemberwiseClone();
        cp.currentJob = null;
        return cp;
    }

    public void init(int newID, Scaleform.Value val = null)
    {
        ID = newID;

        if (val != null)
        {
            Visuals = val;
            Visuals.SetMember("objectID",ID);
        }
        else Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", name, ID);

        // The visuals are bound to the slot before x, y and "reverse" are read back from them.
        Landmark.slotBind(Visuals,mySlot);

        bubbleCalibrate();

        // Rebind store & delete vert ground
        if (Landmark.allBricks.ContainsKey(mySlot))
        {
            // The playground removes the ground brick under its slot. Other shops re-tag the
            // existing brick with their own ID and enable it.
            if (name == "sh_playground")
            {
                PlayerEntities.mapRoot.Invoke("DestroyEntity",Landmark.allBricks[mySlot]);
                Landmark.allBricks.Remove(mySlot);
            }
            else
            {
                Landmark.allBricks[mySlot].SetMember("objectID",ID);
                Landmark.allBricks[mySlot].SetMember("enabled",true);
            }
        }

        pos = new Vector2((float)Visuals.GetMember("x").GetNumber(),(float)Visuals.GetMember("y").GetNumber());

        revert = (bool)Visuals.GetMember("reverse");

        freeTables = new List<int>();

        int start = 0;
        // The playground leaves its first two tables out of the free list.
        if (name == "sh_playground") start = 2;
        for(int i = start; i < tables.Count; i++) freeTables.Add(i);

        if (currentJob == null)  currentJob = new TraderLot(myGoods);




        playAnimation(looks);

        // Bubble codes are 4 for nearly done (free boost), 1 for ready to collect, 2 for idle and
        // -1 for running.
        if (currentJob != null && currentJob.timer > 0 &&  currentJob.timer - Clocks.time <= Entities.freeTime)  bubble = 4;
        else if (currentJob != null && currentJob.timer == -1) bubble = 1;
        else if (currentJob == null || currentJob.timer == 0)  bubble = 2;
        else  bubble = -1;

        needResave = true;

        Visuals.SetMember("orderType","coords");
        Visuals.SetMember("autoOrder",true);
    }
    public void init(int newID, JSONObject data)
    {
        if (data == null) return;

        lastSave = data;

        if (lastSave.HasField("slot"))
        {
            string[] arr = lastSave.GetField("slot").str.Split('_');
            mySlot = new Vector2(int.Parse(arr[0]),int.Parse(arr[1]));
        }
        
        if (lastSave.HasField("job"))
        {
            currentJob = new TraderLot(lastSave.GetField("job"), myGoods);
            // timeNum isn't saved, so the job's goods give it back.
            timeNum = currentJob.totalGoods; // timeNum isn't saved: the job's goods give it back
        }


        if (lastSave.HasField("worker"))
        {
            workerID = lastSave.GetField("worker").str;

            // A worker is kept only if that friend still exists. Re-counting their works keeps
            // hire pricing in addFriend consistent after load.
            if (Friends.instance.friends.ContainsKey(workerID)) Friends.instance.friends[workerID].works++;
            else workerID = string.Empty;
        }

        init(newID);
    }

    public JSONObject serialize()
    {
        if (needResave || lastSave == null)
        {
            lastSave = new JSONObject (JSONObject.Type.OBJECT);

            lastSave.AddField("asset",name);
            lastSave.AddField("slot",mySlot.x + "_" + mySlot.y );

            // A job with no items is not saved, so a load starts a fresh TraderLot.
            if (currentJob != null && currentJob.requiredItems.Count > 0)  lastSave.AddField("job",currentJob.serialize());

            if (workerID != string.Empty)  lastSave.AddField("worker",workerID);
            
            needResave = false;
        }
        
        return lastSave;
    }

    public override void OnClick()
    {
        SingleMob mob = Mobs.getMob(this);

        // A ready job collects on any tap.
        if (currentJob.timer == -1)   collect();
        else
        {
            // While the item panel is closed or its tabs are on, a tap on a shop with a mob at it
            // goes to the mob.
            if (!PlayerItems.visuals.GetMember("isOpen").GetBool() || PlayerItems.tabsOn)
            {
                if(mob != null)
                {
                    MainMC.lastTap = mob.ID;
                    Mobs.openWithFilter();
                    return;
                }
            }
            
            if(!Traning.isActive) CameraMovie.centerOn(Visuals);
            
            if (currentJob == null || currentJob.timer == 0)
            {
                storeRecount();
                GUID.toShopMenu(this);
            }
            else if (currentJob.timer > Clocks.time)
            {
                GUID.toTimerMenu(this);
                GUID.timerMenu.Invoke("open");
            }
        }
    }
    public string timeToReady()
    {
        float wait = currentJob.timer - Clocks.time;
        if (wait < 0) return "ready";
        
        return Clocks.secToStr(wait);
    }
    public int boostPrice()
    {
        // Costs one ruby per started 300 of remaining time, so 1000 left costs 4. Inside freeTime
        // the boost is free.
        if (currentJob.timer - Clocks.time <= Entities.freeTime) return 0;
        else return Mathf.CeilToInt ((currentJob.timer - Clocks.time)/300f);
    }
    public string boostText()
    {
        int price = boostPrice();
        if (price > 0) return price.ToString();
        else return "Free!";
    }
    public 
    float percent()
    {
        float wait = currentJob.timer - Clocks.time;
        if (wait < 0)  return 100;
        
        // Gives the share of the full duration already passed. With timeNum 4 (1200 in total) and
        // 300 left, this returns 75.
        return (100f*(1-(wait/(timeNum*300))));
    }
    public override void boost()
    {
        int price = boostPrice();

        if( !PlayerItems.RemoveItem("ruby",price,Visuals,"Time boost") ) return;

        NerdFlurry.log ("Speed-up", NerdFlurry.str("Entity", name) + NerdFlurry.str("Task", "trade") + NerdFlurry.num("Cost", price) + NerdFlurry.gTime("Timeskip", currentJob.timer - Clocks.time) );

        // The timer is set just behind the clock so the following Update treats the job as elapsed
        // and marks it ready.
        currentJob.timer = Clocks.time - 1;
        needResave = true;


        Update();
    }

    public void bubbleCalibrate()
    {
        if (Visuals == null || Visuals.IsNull()) return;
        // Runs once per instance, because the offset is added to the current contact point and
        // would stack on repeat calls.
        if (bubbleInit) return;
        bubbleInit = true;

        // Move contact point
        if (revert)   Visuals.GetMember("displaySprite").GetMember("contactPoint").SetMember("x", -(int)moveBubble.x);
        else          Visuals.GetMember("displaySprite").GetMember("contactPoint").SetMember("x",  (int)moveBubble.x);
        
        float pY =  (float)Visuals.GetMember("displaySprite").GetMember("contactPoint").GetMember("y").GetNumber();
        Visuals.GetMember("displaySprite").GetMember("contactPoint").SetMember("y",  (int)(pY+ moveBubble.y));
    }

    public void collect()
    {
        PlayerItems.AddItem("coin",currentJob.reward,Visuals); // Ok, charge it
        if (Random.value <= specDrop[currentJob.totalGoods])  PlayerItems.AddItem(PlayerItems.getToolDrop (),1,Visuals); // Spec item drop time!

        currentJob = null;
        // A new job is built right away from myGoods.
        storeRecount();   // new job creation

        if (isCar)  bubble = -1;
        else        bubble = 2;

        needResave = true;
    }

}
