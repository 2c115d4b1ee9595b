/*
 * Models a plant or tree that grows fruit on a timer, plays growth stages as the timer runs, and
 * can be harvested a set number of times and then cut down with a tool. maxDrops sets the mode:
 * zero means a bare tree that shows only its first tree stage, a positive value gives the number
 * of harvests, and a negative value marks a cut plant that Update and OnClick ignore. The JSON
 * init and the serializer store the grid position, harvest count, revert flag and ready time, and
 * cached save data is reused until needResave is set. A cut wild plant either leaves the map or
 * turns into the prefab named by turnOnDestroy, with cuts per grid cell counted in
 * PlayerEntities.wildCuts. tryFindPlant takes the player from one plant to the nearest matching
 * ready or busy plant.
 */
using System.Collections.Generic;
using Scaleform;
using UnityEngine;

[System.Serializable]
public class Plant : EntityBase
{
    /// <summary>
    /// These states are shared by every plant; OnClick rewrites the cut state's icon and name for
    /// each tool before showing it.
    /// </summary>
    public static EntityState harvest, cut;
    /// <summary>
    /// Fruit clips read from the tree clip's dataProvider; fruit growth stages are played on them,
    /// not on the tree clip.
    /// </summary>
    public List<Value> fruit;
    public string fruitName;
    /// <summary>
    /// Tree stage 0 is the normal tree, stage 1 is the tree with no harvests left, and stage 2
    /// plays while the tree is being cut.
    /// </summary>
    public View[] fruitStages, treeStages;
    public int fruitCount;
    public int growTime;

    /// <summary>
    /// Time.time at which a delayed animation replays; -1 when the current animation is not
    /// delayed.
    /// </summary>
    private float delayTimer = 0;
    /// <summary>
    /// currentDrops counts harvests made so far, out of maxDrops.
    /// </summary>
    public int maxDrops, currentDrops;

    /// <summary>
    /// Growth toward the next harvest, from 0 to 100.
    /// </summary>
    public float percent;
    [System.NonSerialized]
    public float nextPerc;
    [System.NonSerialized]
    public int toolID;
    private List<ItemFly> myFly;
    public string wildTag = string.Empty;
    /// <summary>
    /// Clocks.time at which the next fruit is ready; 0 or -1 means no timer.
    /// </summary>
    public long currentTimer = -1;
    public string myTool = "saw";
    public string turnOnDestroy = string.Empty;
    public static JSONObject wildCuts;

    /// <summary>
    /// True for plants that are not cut when a growth timer is set or a delayed animation is due.
    /// </summary>
    public override bool timerOn
    {
        get
        {
            return (maxDrops >= 0 && (currentTimer > 0 || (delayTimer > 0 && delayTimer <= Time.time)));
        }
    }
    public void updatePercent()
    {
        // Plants with no harvests or none left keep their current animation.
        if (maxDrops < 1 || currentDrops >= this.maxDrops)
            return;
        // growTime is in minutes, so for growTime 10 (600 s) with 150 s left, percent = 100 -
        // 150/600*100 = 75.
        float dif = this.currentTimer - Clocks.time;
        if (dif < 0)
            this.percent = 100;
        else
            this.percent = 100 - ((dif/(this.growTime*60))*100);
        // At 100 the last fruit stage is played only once, using lastAnim to avoid replaying it.
        if (this.percent >= 100 && this.lastAnim != fruitStages[fruitStages.Length-1].name)
            this.playAnimation(fruitStages[fruitStages.Length-1]);
        else if (this.percent >= this.nextPerc && this.percent < 100)
        {
            // Finds the stage before the first threshold that is not below percent; with
            // thresholds 0, 50, 100 and percent 75 it stops at i = 1, plays stage 1 and sets
            // nextPerc to 100. The last stage's threshold must be at least any percent below 100,
            // or the scan runs past the array.
            int i = 0;
            while (fruitStages[i+1].percent < percent)
                ++i;
            this.nextPerc = fruitStages[i+1].percent;
            playAnimation(fruitStages[i]);
        }
    }

    public Plant GetClone()
    {
        Plant ret = (Plant)this.MemberwiseClone();
        ret.pos = new Vector2(0f, 0f);
        // MemberwiseClone is shallow, so the fruit list and clip are reset to keep the clone from
        // sharing them with the prefab.
        ret.fruit = new List<Value>();
        ret.Visuals = null;
        return ret;
    }
    public override void playAnimation(View view)
    {
        if (view == null)
            return;
        // Delayed views replay after a random wait between delayMin and delayMin+delayDelta
        // seconds; for wild plants (non-empty wildTag) the wait is multiplied by 5.
        if (view.loop == loopType.DELAYED) {
            if (wildTag == string.Empty)
                this.delayTimer = UnityEngine.Time.time + UnityEngine.Random.Range(view.delayMin, view.delayMin+view.delayDelta);
            else //wild trees are slowed
                this.delayTimer = UnityEngine.Time.time + (UnityEngine.Random.Range(view.delayMin, view.delayMin+view.delayDelta)*5);
        }else
            this.delayTimer = -1;

        // Views with a percent of 0 or more are fruit stages and go to each fruit clip. A delayed
        // replay of the same tree animation goes into the clock's animation queue; any other view
        // plays on the tree clip and loops only when its loop type is PERMANENT.
        if (view.percent >= 0) {
            for (int i = 0; i < this.fruit.Count; ++i)
                this.fruit[i].Invoke("playAnim", view.name, false);
        } else if (view.loop == loopType.DELAYED && view.delayMin > 0 && this.lastAnim == view.name)
            Clocks.animQueue.Add(new ForAnim(this, view.name, UnityEngine.Random.value));
        else
            Visuals.Invoke("playAnim", view.name, view.loop == loopType.PERMANENT);
        this.lastAnim = view.name;
    }
    //------------------------
    private void initFruit()
    {
        // A bare tree has no fruit clips and no timer; it only shows tree stage 0.
        if (this.maxDrops == 0)
        {
            this.playAnimation(this.treeStages[0]);
            return;
        }
        // With every harvest taken, the timer is dropped and the empty tree stage is shown; no
        // fruit clips are read.
        if (this.currentDrops >= this.maxDrops)
        {
            this.currentTimer = -1;
            this.playAnimation(this.treeStages[1]);
            return;
        }
        this.playAnimation(this.treeStages[0]);
        // Fruit clips are taken from the tree clip's dataProvider array and tagged with this
        // plant's ID.
        Value fruitList = Visuals.GetMember("dataProvider");
        long maxFruits = fruitList.GetArraySize();
        for (uint i = 0; i < maxFruits; ++i)
        {
            this.fruit.Add(fruitList.GetElement(i));
            this.fruit[this.fruit.Count-1].SetMember("objectID", this.ID);
        }
        this.updatePercent();
    }
    //-----------------------------------------------
    public void init(int newID, Value val)
    {
        this.ID = newID;
        if(val != null){
            this.Visuals = val;
            this.Visuals.SetMember("objectID", newID);
            int xx = Mathf.RoundToInt((float)this.Visuals.GetMember("x").GetNumber()/Entities.cSize);
            int yy = Mathf.RoundToInt((float)this.Visuals.GetMember("y").GetNumber()/Entities.cSize);
            pos = new Vector2(xx*Entities.cSize, yy*Entities.cSize);
            this.Visuals.Invoke("moveTo", (int)pos.x, (int)pos.y, 0);
        }
        // A newly placed fruiting plant starts a full growth cycle of growTime minutes.
        if (this.maxDrops > 0)
            this.currentTimer = Clocks.time + this.growTime*60;
        this.initFruit();
        this.needResave = true;
    }
    //-------------------------
    public void init(int newID, float x, float y)
    {
        // x and y are grid cells; the JSON init and the clip init convert to cells before calling
        // this.
        pos.x = x * Entities.cSize;
        pos.y = y * Entities.cSize;
        this.ID = newID;
        if (Visuals == null)
        {
            Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", name, ID);
            if (Visuals != null && Visuals.IsNull() == false)
                Visuals.Invoke("moveTo", (int)this.pos.x, (int)this.pos.y, 0);
            else
                UnityEngine.Debug.LogError("Clip for " + this.name + " not found!");
        }
        this.Visuals.SetMember("reverse", this.actualRevert);
        this.initFruit();
        this.needResave = true;
    }
    public void init(int newID, JSONObject data)
    {
        // The trash tree ignores its saved position and uses Landmark's trash spot, divided by
        // cSize so the call below can scale it back.
        if (this.name == "tr_trash") {
            this.pos = Landmark.trashSpot()/Entities.cSize;
        } else {
            if (data.HasField("posX"))
                pos.x = int.Parse(data.GetField("posX").str);
            if (data.HasField("posY"))
                pos.y = int.Parse(data.GetField("posY").str);
        }
        this.actualRevert = data.HasField("r");
        if (data.HasField("drop"))
            this.currentDrops = int.Parse(data.GetField("drop").str);
        // An empty time string leaves currentTimer at its default, so a saved plant with no timer
        // keeps none.
        if (data.HasField("time") && data.GetField("time").str != string.Empty)
            currentTimer = long.Parse(data.GetField("time").str);
        this.init(newID, this.pos.x, this.pos.y);
    }

    public JSONObject serialize()
    {
        // Cached save data is returned until something sets needResave.
        if (this.lastSave != null && !this.needResave)
            return this.lastSave;

        JSONObject retData = new JSONObject(JSONObject.Type.OBJECT);
        retData.AddField("asset", this.name);
        if(this.name != "trash"){
            retData.AddField("posX", ((int)(pos.x/Entities.cSize)).ToString());
            retData.AddField("posY", ((int)(pos.y/Entities.cSize)).ToString());
        }
        if (revert)
            retData.AddField("r", string.Empty);
        // Zero harvests and no timer are left out, and the loader's defaults cover them.
        if (this.currentDrops > 0)
            retData.AddField("drop", this.currentDrops.ToString());
        if (this.currentTimer > 0)
            retData.AddField("time", this.currentTimer.ToString());

        this.lastSave = retData;
        this.needResave = false;
        return retData;
    }

    /// <summary>
    /// Only acts on plants already cut (maxDrops below 0); it is reached after the cut action in
    /// action().
    /// </summary>
    public void plantKill()
    {
        if (this.maxDrops >= 0)
            return;
        // Items given by the cut are sent flying to the inventory before the plant is removed.
        if (myFly != null) {
            for (int i = 0; i < myFly.Count; ++i)
                myFly[i].goFly(0);
        }

        // Wild plants with no fruit, or with coconut, track cuts per grid cell under the key
        // "x_y", e.g. cell (4, 7) gives "4_7".
        if (this.fruitName == string.Empty || fruitName == "coconut") {
            string zemlya = ((int)(pos.x/Entities.cSize)).ToString() + "_" + ((int)(pos.y/Entities.cSize)).ToString();
            if (turnOnDestroy == string.Empty) {
                // -1 in wildCuts marks the cell as cleared, and the plant is unregistered and its
                // clip destroyed.
                PlayerEntities.wildCuts[zemlya] = -1;
                PlayerEntities.killIDs.Add(this.ID);
                PlayerEntities.unRegister(this);
                PlayerEntities.mapRoot.Invoke("DestroyEntity", Visuals);
            } else {
                // The cell's cut count goes up by one, and the plant changes in place into the
                // turnOnDestroy prefab, becoming a bare tree again (maxDrops 0) with that prefab's
                // own next form.
                if (PlayerEntities.wildCuts.ContainsKey(zemlya))
                    PlayerEntities.wildCuts[zemlya]++;
                else
                    PlayerEntities.wildCuts[zemlya] = 1;
                Plant newpl = (Plant)Entities.GetEntityPrefab(this.turnOnDestroy);
                this.name = newpl.name;
                this.turnOnDestroy = newpl.turnOnDestroy;
                Visuals.SetMember("className", this.name);
                playAnimation(this.treeStages[0]);
                maxDrops = 0;
            }
            // Removes this plant from the step update and flags the wild data and the player
            // entities for resave.
            Clocks.stepUpdate -= Update;
            PlayerEntities.wildsResave = true;
            PlayerEntities.needResave = true;
        } else {
            // Fruit trees are simply removed.
            PlayerEntities.unRegister(this);
            PlayerEntities.killIDs.Add(this.ID);
            PlayerEntities.mapRoot.Invoke("DestroyEntity", Visuals);
            this.needResave = true;
        }
    }
    public override void Update()
    {
        // Cut plants no longer update.
        if (this.maxDrops < 0)
            return;

        this.updatePercent();
        // Once the delay runs out, a bare tree replays stage 0 and a ripe plant replays its last
        // fruit stage; playAnimation then sets the next delay.
        if (this.delayTimer > 0 && delayTimer <= Time.time) {
            if (this.maxDrops == 0)
                this.playAnimation(this.treeStages[0]);
            else if (this.percent >= 100)
                this.playAnimation(this.fruitStages[fruitStages.Length-1]);
        }
        if (this.currentTimer > 0) {
            // When the timer expires the bubble is cleared. An open timer menu for this plant is
            // closed only if tryFindPlant finds no other busy plant to show.
            if (this.currentTimer <= Clocks.time) {
                this.currentTimer = -1;
                this.bubble = -1;
                if (GUID.timerMenuOn && (int)GUID.timerMenu.GetMember("objectID") == this.ID && !this.tryFindPlant(StateType.BUSY)) {
                    GUID.timerMenu.Invoke("close");
                }
            } else {
                // An open timer menu for this plant gets live boost price, time left and percent
                // on each step.
                if (GUID.timerMenuOn && (int)GUID.timerMenu.GetMember("objectID") == this.ID) {
                    GUID.timerMenu.SetMember("blMode", ((this.currentTimer-Clocks.time) <= Entities.freeTime));
                    GUID.timerMenu.GetMember("txtRuby").SetMember("text", this.boostText());
                    GUID.timerMenu.GetMember("txtTimer").SetMember("text", this.timeToReady());
                    GUID.timerMenu.SetMember("fltTimer", (double)this.percent);
                }
                // Within freeTime of ready, the plant shows bubble 4.
                if (this.currentTimer <= Clocks.time + Entities.freeTime) {
                    this.bubble = 4;
                }
            }
        }
    }
    public override void boost()
    {
        int price = this.boostPrice();
        // No change is made if the rubies cannot be removed.
        if (!PlayerItems.RemoveItem("ruby", price, this.Visuals, "Time boost")) {
            return;
        }
        NerdFlurry.log("Speed-up", 
            NerdFlurry.str("Entity", this.name) + 
            NerdFlurry.str("Task", this.fruitName) + 
            NerdFlurry.num("Cost", price) + 
            NerdFlurry.gTime("Timeskip", this.currentTimer - Clocks.time), false);
        // The timer is set one second in the past so the Update call below takes the expiry branch
        // right away.
        this.currentTimer = Clocks.time - 1;
        this.needResave = true;
        this.Update();
    }
    /// <summary>
    /// Free within freeTime; otherwise one ruby per started 720 seconds left, e.g. 1500 s gives
    /// 1500/720 = 2.08, rounded up to 3.
    /// </summary>
    public int boostPrice()
    {
        if ((this.currentTimer - Clocks.time) <= Entities.freeTime)
            return 0;
        return Mathf.CeilToInt((this.currentTimer - Clocks.time) / 720f);
    }
    public string boostText()
    {
        int price = this.boostPrice();
        if (price > 0)
            return price.ToString();
        else
            return "Free!";
    }
    public string timeToReady()
    {
        // Negative time left shows "ready"; zero or more is formatted by Clocks.secToStr.
        float dif = this.currentTimer - Clocks.time;
        if (dif < 0)
            return "ready";
        else
            return Clocks.secToStr (dif);
    }
    //---------------------------------------
    public void action(string actName)
    {
        // While a different entity holds the tap focus, actions on this plant are ignored.
        if (Entity.tapID > 0 && Entity.tapID != this.ID)
            return;

        // A harvest needs a fruiting non-coconut plant whose timer has ended, a harvest left, and
        // inventory room for one fruit.
        if (actName == "harvest" && this.fruitName != string.Empty && fruitName != "coconut" && 
            this.currentTimer <= 0 && this.currentDrops < this.maxDrops && 
            PlayerItems.canAccommodate(this.fruitName, 1)) {

            PlayerItems.AddItem(this.fruitName, 1, Visuals, true);    
            PlayerItems.AddItem("exp", Items.GetItemType(this.fruitName).exp, Visuals, true);                    
            ++this.currentDrops;
            // If harvests remain, a new growth cycle starts and nextPerc is reset so the first
            // fruit stage plays again; the last harvest clears the fruit clips and shows the empty
            // tree.
            if (this.currentDrops < this.maxDrops) {
                this.currentTimer = Clocks.time + this.growTime*60;
                this.nextPerc = 0;
            } else {
                this.currentTimer = -1;
                this.fruit.Clear();
                playAnimation(this.treeStages[1]);
            }
            this.needResave = true;
            if (Entity.tapID > 0) {
                Entity.tapID = -1;
                Landmark.grid.Invoke("clear");
            }
        } else if (actName == "cut_" + myTool && this.currentDrops >= this.maxDrops && terrID <= Landmark.farmOwned) {
            GUID.UIroot.Invoke("notDrag");
            PlayerEntities.mapRoot.Invoke("stopItemDrag");

            // Without the tool, the not-available window opens and the plant stays as it is.
            if (!PlayerItems.RemoveItem(myTool, 1, Visuals, string.Empty)) {
                GUID.toNAWindow(this);
                return;
            }

            // maxDrops -1 marks the plant as cut, so Update and OnClick ignore it from here on;
            // the 3 second delay lets the cut animation play.
            this.maxDrops = -1;
            playAnimation(this.treeStages[2]);
            delayTimer = Time.time + 3;
            this.currentTimer = 0;
            SoundControl.PlaySound("use_"+myTool, true);
            
            myFly = new List<ItemFly>();
            PlayerItems.AddItem("exp", 2, Visuals, true);
            // Rewards depend on the tool: saw gives a plank, pick a rock, shovel a rock with 10%
            // chance, and rake starts a tourist visit with a 20% chance of a screw.
            if (myTool == "saw") {
                myFly.Add(PlayerItems.AddItem("plank", 1, this.Visuals, false));
            } else if (myTool == "pick") {
                 myFly.Add(PlayerItems.AddItem("rock", 1, this.Visuals, false));
            } else if (myTool == "shovel" && UnityEngine.Random.value <= 0.1f) {
                 myFly.Add(PlayerItems.AddItem("rock", 1, this.Visuals, false));
            } else if (myTool == "rake") {
                PlayerEntities.maxTour();
                GUID.playTourist(true);
                if (UnityEngine.Random.value <= 0.2f) {
                    myFly.Add(PlayerItems.AddItem("screw", 1, this.Visuals, false));
                }
            }
            Traning.call(false, string.Empty);
            PlayerEntities.instance.plantKill(this, 1.5f);
            this.needResave = true;

            if (Entity.tapID > 0) {
                Entity.tapID = -1;
                Landmark.grid.Invoke("clear");
            }
        }
    }
    public override void OnClick()
    {
        // Cut plants do not respond.
        if (this.maxDrops < 0)
            return;
        // Plants outside the owned farm, or with no territory unless they use the rake, only offer
        // the coconut reward.
        if (terrID > Landmark.farmOwned || (terrID < 0 && myTool != "rake")) {        
            tryCoconut();
            return;
        }
        
        if (Traning.isActive == false)
            CameraMovie.centerOn(this.Visuals);
        // A growing plant opens the timer menu; otherwise the menu offers harvest while harvests
        // remain, or else the cut option for this plant's tool.
        if (this.currentTimer > Clocks.time) {
            GUID.toTimerMenu(this);
            GUID.timerMenu.Invoke("open");
        } else {
            List<EntityState> editedList = new List<EntityState>();
            if (this.currentDrops < this.maxDrops) {
                editedList.Add(harvest);
            } else {
                cut.iconID = this.toolID;
                cut.name = "cut_" + myTool;
                editedList.Add(cut);
            }
            GUID.toSeedMenu(editedList, this);
            Entity.tapID = this.ID;
        }
    }
    private void tryCoconut()
    {
        // The list of recently picked coconut trees keeps at most five entries before this tap's
        // ID is added.
        while (PlayerEntities.goneNuts.Count > 5)
            PlayerEntities.goneNuts.RemoveAt(0);
        // Only coconut trees give coconuts, and a tree in the recent list gives none again unless
        // training is active.
        if ((PlayerEntities.goneNuts.Contains(this.ID) && Traning.isActive == false) || fruitName != "coconut")
            return;
        if (Traning.isActive) {
            // During training a coconut is given only in the COCONUT_2 step; otherwise the chance
            // is 50%.
            if (Traning.currentState == TranStates.COCONUT_2) {
                PlayerItems.AddItem("coconut", 1, Visuals, true);
            }
        } else if (Random.value > 0.5f) {
            PlayerItems.AddItem("coconut", 1, Visuals, true);
            PlayerEntities.goneNuts.Add(this.ID);
        }
    }

    //---------- try to find after harvest
    public bool tryFindPlant(StateType ofType, bool selfCall = false)
    {
        // Wild and coconut plants never take part in the search.
        if (fruitName == string.Empty || fruitName == "coconut")
            return false;
        List<Plant> correctEntities = new List<Plant>();
        bool siblingHere = false;
        int minPrice = int.MaxValue;
        for (int i = 0; i < PlayerEntities.instance.plantEntities.Count; ++i)
        {
            // Plants with no harvests left are skipped, and busy or ready plants are kept
            // according to ofType. This plant itself can match.
            if (PlayerEntities.instance.plantEntities[i].maxDrops <= PlayerEntities.instance.plantEntities[i].currentDrops)
                continue;
            bool isBusy = PlayerEntities.instance.plantEntities[i].currentTimer-Clocks.time > 0;
            if ((isBusy && ofType == StateType.READY) || (!isBusy && ofType == StateType.BUSY))
                continue;
            correctEntities.Add(PlayerEntities.instance.plantEntities[i]);
            if (this.name == PlayerEntities.instance.plantEntities[i].name)
                siblingHere = true;
            // For the busy search, the lowest boost price among the matches is tracked.
            if (ofType == StateType.BUSY) {
                int price = PlayerEntities.instance.plantEntities[i].boostPrice();
                if (price < minPrice)
                    minPrice = price;
            }
        }
        if (correctEntities.Count == 0) {
            // No match: a fallback search stops here, and so does a busy search from a plant with
            // no harvests left.
            if (selfCall || (ofType == StateType.BUSY && this.maxDrops <= this.currentDrops))
                return false;
            // A failed ready search tries busy plants before falling back to this plant.
            if (ofType == StateType.READY && this.tryFindPlant(StateType.BUSY, true))
                return true;
            // As a last resort this plant is highlighted and its own menu opened, and the call
            // returns false.
            Landmark.grid.Invoke("clear");
            this.gridMe(false, GridColors.yellow);
            CameraMovie.centerOn(this.Visuals);
            this.OnClick();
            return false;
        }
        // Only the cheapest-to-boost plants are kept; siblingHere is recomputed because plants
        // removed here may have been the only ones with the same name.
        if (ofType == StateType.BUSY) {
            siblingHere = false;
            for (int i = 0; i < correctEntities.Count; ++i)
                if (correctEntities[i].boostPrice() > minPrice) {
                    correctEntities.RemoveAt(i);
                    --i;
                } else if (correctEntities[i].name == this.name)
                    siblingHere = true;
        }
        // Plants of the same kind as this one are preferred whenever any are left.
        if (siblingHere) {
            for (int i = 0; i < correctEntities.Count; ++i)
                if (correctEntities[i].name != this.name) {
                    correctEntities.RemoveAt(i);
                    --i;
                }
        }
        // The nearest remaining plant wins; with equal distances the earlier one in the list is
        // kept.
        float distance = Vector2.Distance(this.pos, correctEntities[0].pos);
        int optionIndex = 0;
        for (int i = 1; i < correctEntities.Count; ++i)
        {
            float tmp = Vector2.Distance(this.pos, correctEntities[i].pos);
            if (tmp < distance) {
                distance = tmp;
                optionIndex = i;
            }
        }
        Landmark.grid.Invoke("clear");
        CameraMovie.centerOn(correctEntities[optionIndex].Visuals);
        correctEntities[optionIndex].gridMe(false, GridColors.yellow);
        // The chosen plant is centred, highlighted and clicked, which opens its timer or harvest
        // menu.
        correctEntities[optionIndex].OnClick();
        return true;
    }
}
