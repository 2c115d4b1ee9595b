/*
 * Holds a group of pets inside one placed entity, giving each pet one of twelve fixed slots and
 * keeping the holder's Scaleform clip in step with them. The JSON init and the serializer use the
 * same fields, so a holder and its pets can be saved and rebuilt, with each pet cloned from the
 * prefab named by myPetName. myIDs maps a pet's ID to its slot index and is the shared record that
 * addPet and goWalk both read to find free slots. OnClick sorts the pets by feeding state to
 * choose which menu to open.
 */
using System.Collections.Generic;
using Scaleform;
using UnityEngine;

[System.Serializable]
public class Petholder : EntityBase
{
    public string myPetName;
    /// <summary>
    /// Pets placed here by addPet; their order matters because OnClick and the serializer read
    /// index 0 and walk the list in order.
    /// </summary>
    public List<Entity> petsInside;
    [System.NonSerialized]
    public Dictionary<int, int> myIDs;
    public int stackSlotBase;
    public int StackSlotMax;
    [System.NonSerialized]
    public int stackSlotAvail;
    /// <summary>
    /// Scale applied to each slot point: slot 7 (50, 50) times 3 gives the local position (150,
    /// 150).
    /// </summary>
    public int dropspot = 3;

    /// <summary>
    /// Twelve slot positions in unscaled local coordinates; a slot index in myIDs is an index into
    /// this array.
    /// </summary>
    public static Vector2[] points = {
        new Vector2(10f, 50f), new Vector2(10f, 70f),
        new Vector2(30f, 30f), new Vector2(30f, 50f), new Vector2(30f, 70f),
        new Vector2(50f, 10f), new Vector2(50f, 30f), new Vector2(50f, 50f), new Vector2(50f, 70f),
        new Vector2(70f, 10f), new Vector2(70f, 30f), new Vector2(70f, 50f)
    };
    /// <summary>
    /// ID of the holder whose menu was opened last, set at the end of OnClick; -1 until any holder
    /// is tapped.
    /// </summary>
    public static int lastNest = -1;
    public void addPet(Entity newPet)
    {
        this.petsInside.Add(newPet);
        newPet.nestID = this.ID;
        // Setting -1 first frees any slot this pet held before, so its old index counts as free in
        // the scan below.
        myIDs[newPet.ID] = -1;
        // Gathers every slot index not held by another pet; at least one must be free, because the
        // pick below indexes this list.
        List<int> freeSpots = new List<int> { };
        for (int i = 0; i < points.Length ; ++i)
            if (!myIDs.ContainsValue(i))
                freeSpots.Add(i);
        myIDs[newPet.ID] = freeSpots[Random.Range(0, freeSpots.Count)];
        // The slot point is scaled by dropspot, e.g. slot 3 (30, 50) with dropspot 3 gives pos
        // (90, 150).
        newPet.pos = new Vector2(points[myIDs[newPet.ID]].x*this.dropspot,points[myIDs[newPet.ID]].y*this.dropspot);

        // The clip calls run only when both clips exist, so pets added before this holder has
        // visuals get attached later by the private init.
        if (this.Visuals != null && this.Visuals.IsNull() == false && newPet.Visuals != null && newPet.Visuals.IsNull() == false)
        {
            this.Visuals.Invoke("addEntity", newPet.Visuals);
            newPet.Visuals.Invoke("moveTo", (int)newPet.pos.x, (int)newPet.pos.y, 0);
            this.Visuals.Invoke("order");
        }
        this.needResave = true;
    }

    /// <summary>
    /// The serializer uses this to reuse its cached save: true only when no pet inside has
    /// needResave set.
    /// </summary>
    private bool petsUnchanged()
    {
        for (int i = 0; i < this.petsInside.Count; ++i)
            if (this.petsInside[i].needResave)
                return false;
        return true;
    }

    public Petholder GetClone()
    {
        // MemberwiseClone is shallow, so the pet list and ID map are replaced to keep the clone
        // from sharing them with the prefab.
        Petholder ret = (Petholder)this.MemberwiseClone();
        ret.petsInside = new List<Entity>();
        ret.myIDs = new Dictionary<int, int>();
        ret.pos = new Vector2(0f, 0f);
        return ret;
    }
    /// <summary>
    /// Adopts an existing clip and snaps its x and y to the nearest grid cell; e.g. if cSize were
    /// 40, x = 130 gives 130/40 = 3.25, rounded to 3, so pos.x = 120.
    /// </summary>
    public void init(int newID, Value val)
    {
        if(val != null){
            this.Visuals = val;
            this.Visuals.SetMember("objectID", newID);
            int xx = Mathf.RoundToInt((float)this.Visuals.GetMember("x").GetNumber()/Entities.cSize);
            int yy = Mathf.RoundToInt((float)this.Visuals.GetMember("y").GetNumber()/Entities.cSize);
            pos.x = xx*Entities.cSize;
            pos.y = yy*Entities.cSize;
            this.Visuals.Invoke("moveTo", (int)pos.x, (int)pos.y, 0);
        }
        init(newID, true);
    }
    /// <summary>
    /// The value assigned only triggers a recompute: the stored bubble becomes the highest bubble
    /// among the pets, or -1 when the holder is empty, and the clip is only updated when that
    /// result changes.
    /// </summary>
    public override int bubble
    {
        get
        {
            return actualBubble;
        }
        set
        {
            if (value == actualBubble)
                return;
            int newValue = -1;
            for (int i = 0; i < this.petsInside.Count; ++i)
                if (this.petsInside[i].bubble > newValue)
                    newValue = this.petsInside[i].bubble;
            if (newValue == actualBubble)
                return;
            actualBubble = newValue;
            Visuals.Invoke("bubble", actualBubble, 2);
        }
    }
    /// <summary>
    /// x and y are grid cells and are turned into pixel positions before the shared init runs.
    /// </summary>
    public void init(int newID, int x, int y, bool doneYet)
    {
        pos.x = x * Entities.cSize;
        pos.y = y * Entities.cSize;
        init(newID, doneYet);
    }
    //--------------------------
    private void init(int newID, bool doneYet = true)
    {
        this.ID = newID;
        // Garden beds never get a clip created here; for other holders without one, a clip is
        // created and any pets already inside are attached and moved to their saved positions.
        if (this.Visuals == null && this.WhoAmI != EntityTypes.GARDENBED)
        {
            this.Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", this.name, this.ID);
            if (this.Visuals != null && this.Visuals.IsNull() == false)
            {
                this.Visuals.Invoke("moveTo", (int)this.pos.x, (int)this.pos.y, 0);
                for (int i = 0; i < this.petsInside.Count; ++i)
                {
                    this.Visuals.Invoke("addEntity", this.petsInside[i].Visuals);
                    this.petsInside[i].Visuals.Invoke("moveTo", (int)this.petsInside[i].pos.x, (int)this.petsInside[i].pos.y, 0);
                }
            }
            else
                UnityEngine.Debug.LogError("Clip for " + this.name + " not found!");
        }
        // stackSlotAvail never stays below stackSlotBase; a larger value can come from the "slot"
        // field of saved data.
        if (this.stackSlotAvail < this.stackSlotBase)
            this.stackSlotAvail = this.stackSlotBase;
        this.Visuals.SetMember("orderType", "coords");
        // doneYet is false on JSON load; that path still sets needResave itself at the end.
        if (doneYet)
        this.needResave = true;
    }

    //-------------------------
    public void init(int newID, JSONObject data)
    {
        // posX and posY are stored as grid cells, matching what serialize writes.
        int x = 0, y = 0;
        if (data.HasField("posX"))
            x = int.Parse(data.GetField("posX").str);
        if (data.HasField("posY"))
            y = int.Parse(data.GetField("posY").str);
        if (data.HasField("slot"))
            stackSlotAvail = int.Parse(data.GetField("slot").str);
        init(newID, x, y, false);

        revert = data.HasField("revert");
       
        if (data.HasField("pets"))
        {
            var petsData = data.GetField("pets");
            foreach (var petData in petsData.list)
            {
                string petState;
                if (petData.HasField("state"))
                    petState = petData.GetField("state").str;
                else
                    petState = "hungry";
                // Each saved pet is a fresh clone of the pet prefab, registered with the farm and
                // given a new ID before addPet, so addPet has a unique key for myIDs.
                var newPrefab = Entities.GetEntityPrefab(this.myPetName);
                Entity newPet = ((Entity)newPrefab).GetClone();
                PlayerEntities.instance.farmEntities.Add(newPet);
                newPet.ID = PlayerEntities.assignID;
                // addPet runs before the pet's own init, so nestID and pos are already set when
                // init runs.
                this.addPet(newPet);
                newPet.init(newPet.ID, petState);
                // The saved timer is applied after the pet's init, so it overrides any timer that
                // init may have set.
                if (petData.HasField("time"))
                    newPet.currentTimer = long.Parse(petData.GetField("time").str);
            }
        }
        this.needResave = true;
    }
    //----------------------

    public JSONObject serialize()
    {
        // The cached JSON is reused only when neither the holder nor any pet has changed since the
        // last save.
        if (this.lastSave != null && !this.needResave && this.petsUnchanged())
            return this.lastSave;

        JSONObject retData = new JSONObject(JSONObject.Type.OBJECT);
        retData.AddField("asset", this.name);
        // Pixel positions are stored as whole grid cells.
        retData.AddField("posX", ((int)(pos.x/Entities.cSize)).ToString());
        retData.AddField("posY", ((int)(pos.y/Entities.cSize)).ToString());
        if (revert)
            retData.AddField("revert", "");
        // The slot field is written only above its base value, since init raises any lower value
        // back to the base.
        if (this.stackSlotAvail > this.stackSlotBase)
            retData.AddField("slot", this.stackSlotAvail.ToString());
        if (this.petsInside.Count > 0)
        {
            JSONObject petData = new JSONObject(JSONObject.Type.ARRAY);
            for (int i = 0; i < this.petsInside.Count; ++i)
            {
                JSONObject pet = new JSONObject(JSONObject.Type.OBJECT);
                // Only each pet's state name and timer are saved; on load, pet IDs and slots are
                // assigned again.
                pet.AddField("state", this.petsInside[i].currentState.name);
                pet.AddField("time", this.petsInside[i].currentTimer.ToString());
                petData.Add(pet);
            }
            retData.AddField("pets", petData);
        }
        this.lastSave = retData;
        this.needResave = false;
        // Pet flags are cleared here because this save already includes their data.
        for (int i = 0; i < this.petsInside.Count; ++i)
            this.petsInside[i].needResave = false;
        return retData;
    }

    //---------
    public override void OnClick()
    {
        // An empty holder opens the shop on page 1 and shows no pet menus; other windows are
        // closed only if the shop is not already open.
        if (this.petsInside.Count == 0)
        {
            Shop.visuals.SetMember("pageId", 1);
            if (Shop.visuals.GetMember("isOpen").GetBool() == false)
            {
                GUID.UIroot.Invoke("closeAllWindows");
                Shop.visuals.Invoke("open");
            }
            return;
        }

        SoundControl.PlaySound(this.myPetName, true);
        MainMC.lastTap = this.ID;

        if (Traning.isActive == false)
            CameraMovie.centerOn(this.Visuals);
        // Index 0: some pet is hungry or being harvested; index 1: some pet is fed and still
        // waiting on its timer; index 2: some pet is in any other named state. Pets with no state
        // are skipped.
        bool[] states = new bool[3];
        for (int i = 0; i < this.petsInside.Count; ++i)
        {
            if (this.petsInside[i].currentState == null || this.petsInside[i].currentState.name == string.Empty)
                continue;
            if (this.petsInside[i].currentState.name == petStates.hungry.ToString() || this.petsInside[i].onHarvest)
                states[0] = true;
            else if (this.petsInside[i].currentState.name == petStates.fed.ToString() && petsInside[i].currentTimer > Clocks.time)
                states[1] = true;
            else
                states[2] = true;
        }

        // The timer menu shows the busy pet whose timer ends soonest and is still in the future;
        // if there is none, the menu is closed.
        if (states[1] && Traning.isActive == false)
        {
            int petSeedID = -1;
            long minTime = long.MaxValue;
            for (int i = 0; i < this.petsInside.Count; ++i)
            {
                if (this.petsInside[i].currentState != null && this.petsInside[i].currentState.type == StateType.BUSY && minTime > this.petsInside[i].currentTimer && this.petsInside[i].currentTimer > Clocks.time && this.petsInside[i].onHarvest == false)
                {
                    petSeedID = i;
                    minTime = this.petsInside[i].currentTimer;
                }
            }
            if (petSeedID >= 0)
                GUID.toTimerMenu(this.petsInside[petSeedID]);
            else
                GUID.timerMenu.Invoke("close");
        }
        else
            GUID.timerMenu.Invoke("close");

        // Menu options come from the first pet's states: a pet in the "other" group adds the
        // hungry option, and a hungry or harvesting pet adds the fed option.
        if (states[0] || states[2])
        {
            List<EntityState> editedList = new List<EntityState>();
            if (states[2]) 
                editedList.Add(petsInside[0].GetStateByName(petStates.hungry.ToString()));
            if (states[0]) 
                editedList.Add(petsInside[0].GetStateByName(petStates.fed.ToString()));
            GUID.toSeedMenu(editedList, petsInside[0]);
        }
        else
            GUID.seedMenu.Invoke("close");

        Petholder.lastNest = this.ID;
    }

    /// <summary>
    /// Moves a pet to a new free slot. Its current slot is still in myIDs while the scan runs, so
    /// the new slot always differs from the old one. Pets not in this holder are ignored.
    /// </summary>
    public void goWalk(Entity pet)
    {
        if (myIDs.ContainsKey(pet.ID) == false)
            return;
        List<int> freeSpots = new List<int> { };
        for (int i = 0; i < points.Length ; ++i)
            if (!myIDs.ContainsValue(i))
                freeSpots.Add(i);
        myIDs[pet.ID] = freeSpots[Random.Range(0, freeSpots.Count)];
        // The mover gets the unscaled point and dropspot, so the move itself is handled by
        // MovementHandler.
        MovementHandler.movers.Add(new SingleMover(pet, points[myIDs[pet.ID]], this.dropspot));
    }
}
