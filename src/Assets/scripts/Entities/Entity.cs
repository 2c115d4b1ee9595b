/*
 * Runs a map object (a factory, mine, garden bed or animal, told apart by WhoAmI) as a machine
 * over its states array. Each state carries a timer in minutes, required items, drops and
 * animation situations. Objects come from GetClone on a template; an init overload then sets
 * position, the Scaleform clip and the starting state, while init(JSONObject) and serialize load
 * and save it. ChangeState and UpdateState start a state's countdown in currentTimer, Update polls
 * it each frame through timerOn, and on expiry UpdateState drops items (to the inventory or the
 * factory table) and NextState moves on, taking factory jobs from jobStack. currentTimer is shared
 * by all of these: a positive value is the Clocks.time at which the state ends, 0 asks UpdateState
 * to start the state's timer, -1 marks it finished, and values of -2 or lower are turned into an
 * end time by timerOn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Scaleform;

[System.Serializable]
public class Entity : EntityBase
{
    public string defaultState;
    public EntityState[] states;
    public EntityState currentState;
    public Situation currentSituation;
    public View currentView;

    private DropStack drops;

    /// <summary>
    /// Icon value that refreshTools writes into every state whose iconID is -10.
    /// </summary>
    [NonSerialized]
    public int toolID;
    /// <summary>
    /// Set by Drop for garden beds and animals during a two-second pause after harvesting. While it
    /// is set, timerOn reports true and state() reports IDLE. NextState clears it.
    /// </summary>
    [NonSerialized]
    public bool onHarvest;
    /// <summary>
    /// Flying item visuals returned by DropStack.dropIt for an inventory drop. For garden beds
    /// NextState calls goFly on each of them and then drops the list.
    /// </summary>
    private List<ItemFly> dropVis;

    /// <summary>
    /// Floor for stackSlotAvail: init raises the available slots to this value, and serialize saves
    /// the slot count only when it is above it.
    /// </summary>
    public int stackSlotBase;
    public int StackSlotMax;
    /// <summary>
    /// Number of jobs a factory may queue in jobStack; setJob refuses a new queued job once
    /// jobStack.Count reaches it.
    /// </summary>
    [NonSerialized]
    public int stackSlotAvail;

    /// <summary>
    /// State names a factory will run next, taken from the front by NextState and saved as one
    /// ';'-joined string. init code reads it, so it must be non-null, which GetClone ensures.
    /// </summary>
    [NonSerialized]
    public List<string> jobStack;

    /// <summary>
    /// Finished drops waiting on a factory or mine for pick-up, oldest first. dropFromTable takes
    /// index 0. Like jobStack, it is created by GetClone and must exist before init.
    /// </summary>
    [NonSerialized]
    public List<DropStack> table;

    /// <summary>
    /// ID of the nest entity that an animal belongs to; it is used to look up the nest through
    /// PlayerEntities.GetByID.
    /// </summary>
    [NonSerialized]
    public int nestID;

    /// <summary>
    /// See the overview for the meaning of positive, zero and negative values; UpdatePercent and
    /// Update compare it against Clocks.time in seconds.
    /// </summary>
    public long currentTimer;
    /// <summary>
    /// Progress of the current timed state from 0 to 100; PERCENT situations pick their view from
    /// it.
    /// </summary>
    public float percent;
    /// <summary>
    /// Percent at which the next PERCENT view begins; ChangeViewState does no work on a PERCENT
    /// situation until percent reaches it.
    /// </summary>
    private float nextPercent;
    /// <summary>
    /// When true, UpdateState returns at once and Drop does not move on to the next state.
    /// </summary>
    private bool destroy;
    [NonSerialized]
    public bool openMenuOnStateChange;
    [NonSerialized]
    public bool disabled;

    public string myTool = string.Empty;

    #region Bubbles

    public override bool timerOn
    {
        // This getter has side effects: it rewrites a timer of -2 or lower and restarts delayed
        // animations, so reading it is not free. For example, at Clocks.time 1000 a stored -300
        // becomes 1300, an end time 300 seconds away.
        get
        {
            if (currentTimer <= -2)
                currentTimer =  Clocks.time - currentTimer;
            // A positive timer counts as on even after its end time has passed, so that Update can
            // detect the expiry and finish the state.
            if (currentTimer > 0 || onHarvest)
                return true;
            else
            {
                // While idle, a DELAYED view is replayed once its random delay has elapsed.
                if (currentView != null && currentView.loop == loopType.DELAYED && delayTimer <= Time.time)
                    playAnimation(currentView);
                return false;
            }
        }
    }

    public bool moveReadyToTable
    {
        // Factories and mines put finished drops on the table instead of handing them to the
        // inventory, and they move on without waiting for the player.
        get { return WhoAmI == EntityTypes.FACTORY || WhoAmI == EntityTypes.MINE; }
    }

    #endregion

    public Entity GetClone()
    {
        // MemberwiseClone gives a shallow copy. states is then cloned so that per-object edits,
        // such as the build timer set in init(JSONObject), do not reach the template. The two
        // lists are replaced with empty ones. Other references, including currentState and
        // Visuals, still point at the source's objects until init replaces them.
        Entity ent = (Entity)this.MemberwiseClone();
        ent.states = Array.ConvertAll(states, s => s.GetClone());
        ent.jobStack = new List<string>();
        ent.table = new List<DropStack>();
        ent.pos = new Vector2(0, 0);
        return ent;
    }

    /// <summary>
    /// Prefix joined to the state name to form a garden bed clip's className in ChangeState.
    /// </summary>
    static public string gardenPrefix = "gb_";
    /// <summary>
    /// ID of the garden bed whose seed menu openUp last showed, or -1. setJob resets it and clears
    /// the grid once a job starts on a bed.
    /// </summary>
    static public int tapID = -1;

    public override void playAnimation(View view)
    {
        if (view == null)
            return;
        // For RANDOM states with a delay, seriesTimer becomes the Time.time at which Update drops
        // the situation and picks another one; otherwise it is pushed out to float.MaxValue.
        if (currentState.AutoChangeType == changeViewType.RANDOM && view.delayMin > 0)
            seriesTimer = Time.time + UnityEngine.Random.Range(view.delayMin, view.delayMin + view.delayDelta);
        else
            seriesTimer = float.MaxValue;
        // Views that are not delayed, or whose delay is zero, start at once. They loop only for
        // PERMANENT and TILLHIT.
        if (view.loop != loopType.DELAYED || view.delayMin == 0)
        {
            delayTimer = float.MaxValue;
            Visuals.Invoke("playAnim", view.name, view.loop == loopType.PERMANENT || view.loop == loopType.TILLHIT);
        }
        else
        {
            // Delayed views schedule their next replay a random delayMin to delayMin+delayDelta
            // seconds ahead. Repeating the same animation is queued on Clocks.animQueue with a
            // random value instead of being played at once.
            delayTimer = Time.time + UnityEngine.Random.Range(view.delayMin, view.delayMin + view.delayDelta);
            if (lastAnim == view.name)
                Clocks.animQueue.Add(new ForAnim(this, view.name, UnityEngine.Random.value));
            else
                Visuals.Invoke("playAnim", view.name, false);
        }

        // A TILLHIT animation makes an animal's nest start it walking.
        if (view.loop == loopType.TILLHIT && WhoAmI == EntityTypes.ANIMAL)
            ((Petholder)PlayerEntities.GetByID(nestID, EntityTypes.NEST)).goWalk(this);

        if(view.playSound && WhoAmI == EntityTypes.ANIMAL && MainMC.checkObject(Visuals))
            SoundControl.PlaySound(name);

        // Remembered so the next delayed play can tell a repeat from a new animation.
        lastAnim = view.name;
    }

	/// <summary>
	/// Adopts an existing clip and tags it with the object ID, then continues with init(newID,
	/// initialState), which skips clip creation because Visuals is already set.
	/// </summary>
	public void init(int newID, Scaleform.Value val, string initialState = "")
	{
        if (val != null)
        {
            Visuals = val;
            Visuals.SetMember("objectID", newID);
            if (WhoAmI != EntityTypes.ANIMAL)
            {
                // Non-animals snap to the nearest grid cell. With a cell size of 40, a clip at
                // x=95 gives 2.375, which rounds to 2, so pos.x becomes 80. Animals keep their
                // current pos.
                int posX = Mathf.RoundToInt((float)Visuals.GetMember("x").GetNumber() / Entities.cSize);
                int posY = Mathf.RoundToInt((float)Visuals.GetMember("y").GetNumber() / Entities.cSize);
                pos = new Vector2(posX * Entities.cSize, posY * Entities.cSize);
            }
            Visuals.Invoke("moveTo", (int)pos.x, (int)pos.y, 0);
        }
        init(newID, initialState);
	}

    public void init(int newID, int x, int y, string initialState = "")
    {
        // x and y are grid cells; pos is kept in pixels.
        pos.x = x * Entities.cSize;
        pos.y = y * Entities.cSize;
        init(newID, initialState);
    }

    public void init(int newID, string initialState = "")
	{
        ID = newID;
        // A clip is created only when none was passed in. Animals with a nest have their clip
        // added to the nest's clip.
        if (Visuals == null)
        {
            Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", name, ID);
            if (Visuals != null && !Visuals.IsNull())
            {
                Visuals.Invoke("moveTo", (int)pos.x, (int)pos.y, 0);
                if (WhoAmI == EntityTypes.ANIMAL && nestID > 0)
                    PlayerEntities.GetByID(nestID, EntityTypes.NEST).Visuals.Invoke("addEntity", Visuals);
            }
            else
                Debug.LogError("Clip for " + name + " not found!");
        }

        // Loaded or cloned slot counts below the base are raised to it.
        if (stackSlotAvail < stackSlotBase)
            stackSlotAvail = stackSlotBase;
		
        // An empty name starts the default state; ChangeState also starts the timer through
        // UpdateState.
        if (initialState == string.Empty)
			ChangeState(defaultState);
		else
            ChangeState(initialState);

        if (table.Count > 0)
            redrawTable();

        // Same bubble rule as UpdatePercent, but without its check that the end time is still
        // ahead: 4 when a running timer is within Entities.freeTime of its end and no harvest is
        // in progress, -1 otherwise.
        if (currentTimer > 0 && currentTimer - Clocks.time <= Entities.freeTime && !onHarvest)
            bubble = 4;
        else
            bubble = -1;

        needResave = true;
	}

    /// <summary>
    /// Restores an object from saved data. Table, jobs and slots are filled in before init runs, so
    /// that init applies the slot floor and draws the table. The timer is read after init, so the
    /// saved value replaces the fresh one that ChangeState started.
    /// </summary>
    public void init(int newID, JSONObject data)
    {
        int posX = 0;
        int posY = 0;

        if (data.HasField("posX"))
            posX = int.Parse(data.GetField("posX").str);
        if (data.HasField("posY"))
            posY = int.Parse(data.GetField("posY").str);

        revert = data.HasField("revert");

        // gather state info
        string state = string.Empty;
        if (data.HasField("state"))
        {
            state = data.GetField("state").str;
            // btime carries the build state's timer in minutes; serialize writes it from
            // currentState.timer when the saved state is BROKEN.
            if(state == "build" && data.HasField("btime"))
                GetStateByName("build").timer = int.Parse(data.GetField("btime").str);
        }

        // get slots
        if (data.HasField("slot"))
            stackSlotAvail = int.Parse(data.GetField("slot").str);

        // get table
        if (data.HasField("table"))
        {
            JSONObject array = data.GetField("table");
            foreach (JSONObject stackData in array.list)
                table.Add(new DropStack(stackData));
        }

        // find jobs
        if (data.HasField("jobs"))
        {
            // Jobs are stored as "a;b;c"; blank entries from stray separators are skipped.
            string[] jobs = data.GetField("jobs").str.Split(';');
            foreach (string s in jobs)
                if (s.Trim() != string.Empty)
                    jobStack.Add(s);
        }
        
        init(newID, posX, posY, state);

        // get revert
        revert = data.HasField("revert");

        // find timer
        if (data.HasField("timer") && data.GetField("timer").str != string.Empty)
        {
            currentTimer = long.Parse(data.GetField("timer").str);
            // Caps a saved end time at one full state duration from now. With a 10-minute state
            // and a saved end 900 seconds ahead, the timer becomes now+600.
            if (currentTimer > Clocks.time && currentTimer - Clocks.time > currentState.timer * 60)
            {
                currentTimer = Clocks.time + currentState.timer * 60;
            }
        }
        // A finished timer loads as fully complete, with the view refreshed for 100 percent.
        if (currentTimer < 0)
        {
            percent = 100;
            ChangeViewState(AnimationSituation.NONE);
        }
    }

    public JSONObject serialize()
    {
        // Returns the cached object until needResave is set; every state, table, slot or timer
        // change in this class sets that flag.
        if (lastSave != null && !needResave)
            return lastSave;
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);

        data.AddField("asset", name);

        // Position is saved in grid cells, truncated; init(JSONObject) multiplies it back by
        // cSize.
        data.AddField("posX", ((int)(pos.x / Entities.cSize)).ToString());
        data.AddField("posY", ((int)(pos.y / Entities.cSize)).ToString());

        if (revert)
            data.AddField("revert", string.Empty);
       
        // add properties
        if (currentState != null && currentState.name != string.Empty)
            data.AddField("state", currentState.name);
		
        // save slots
		if (stackSlotAvail > stackSlotBase)
			data.AddField("slot", stackSlotAvail.ToString());
		
        // save table
        if (table.Count > 0)
        {
            JSONObject arrayData = new JSONObject(JSONObject.Type.ARRAY);
            for (int i = 0; i < table.Count; i++)
                arrayData.Add(table[i].serialize());
            data.AddField("table", arrayData);
        }

        // save time
        data.AddField("timer", currentTimer.ToString());
        if (currentState.type == StateType.BROKEN)
            data.AddField("btime", currentState.timer.ToString());

        // save jobs
        if (jobStack.Count > 0)
        {
            // Joins the queue with ';', so ["a","b"] becomes "a;b", the format init splits on.
            string jobs = string.Empty;
            foreach (string s in jobStack)
            {
                if (jobs == string.Empty)
                    jobs = s;
                else
                    jobs = jobs + ";" + s;
            }
            data.AddField("jobs", jobs);
        }

        lastSave = data;
        needResave = false;
        return data;
    }

    /// <summary>
    /// Recomputes the bubble and the progress from seconds left: percent = (1 - rem / (60 * timer))
    /// * 100. A 10-minute state with 150 seconds left gives (1 - 150/600) * 100 = 75. Overrun is
    /// capped at 100, and the view is refreshed so PERCENT situations can advance.
    /// </summary>
    public void UpdatePercent()
    {
        if (currentTimer > 0 && currentTimer > Clocks.time && currentTimer - Clocks.time <= Entities.freeTime && !onHarvest)
            bubble = 4;
        else
            bubble = -1;

        if (timerOn)
        {
            float rem = (currentTimer - Clocks.time);
            if (currentState == null)
                percent = 0;
            else
                percent = (1 - rem / (60 * currentState.timer)) * 100;
            if (percent > 100)
                percent = 100;
            ChangeViewState(AnimationSituation.NONE);
        }
        else
            percent = 100;
    }

    /// <summary>
    /// Per-frame driver. When the timer has run out, the overshoot goes to dTime and the timer
    /// becomes -1. The state then moves on by itself for factories, mines, harvest pauses, and
    /// states with no drops that need no confirmation; other states wait for setJob. While running,
    /// it refreshes whichever task or timer menu is showing this object.
    /// </summary>
    public override void Update()
    {
        if (timerOn)
        {
            UpdatePercent();

            if (currentTimer <= Clocks.time)
            {
                // Overshoot in seconds; UpdateState subtracts it from the next state's timer so
                // that back-to-back production keeps real time.
                dTime = Clocks.time - currentTimer;
                currentTimer = -1;
                if (GUID.timerMenu.GetMember("isOpen").GetBool())
                {
                    // With the timer menu open on this object, a finished garden bed points the
                    // player to another growing bed of the same plant, and an animal re-opens its
                    // nest.
                    if (WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.ANIMAL)
                        if((int)GUID.timerMenu.GetMember("objectID") == ID)
                            if(WhoAmI == EntityTypes.GARDENBED)
                                tryFindGardenBed(StateType.BUSY, currentState.name);
                            else
                                PlayerEntities.GetByID(nestID, EntityTypes.NEST).OnClick();
                }

                // && binds tighter than ||, so the drop and confirm test applies only when the
                // object is neither a table producer nor harvesting.
                if (moveReadyToTable || onHarvest || currentState.stateDrop.dropItems.Count == 0 && !currentState.needConfirm)
                {
                    if(WhoAmI == EntityTypes.ANIMAL)
                        MovementHandler.stopMover(ID);

                    UpdateState(false, true);
                
                    // After a factory moves on, its task or timer menu is reopened if it was
                    // showing this factory, so the player sees the new state; this is skipped
                    // during training.
                    if (!Traning.isActive && WhoAmI == EntityTypes.FACTORY)
                        if (GUID.taskMenuOn && (int)GUID.taskMenu.GetMember("objectID") == ID ||
                            GUID.timerMenuOn && (int)GUID.timerMenu.GetMember("objectID") == ID)
                            openUp();
                }
            }
            else if (GUID.taskMenuOn && WhoAmI == EntityTypes.FACTORY && (int)GUID.taskMenu.GetMember("objectID") == ID)
            {
                // blMode turns on once the remaining time is within the free-boost window,
                // matching boostPrice returning 0.
                GUID.taskMenu.SetMember("blMode", (currentTimer - Clocks.time <= Entities.freeTime));
                GUID.taskMenu.GetMember("txtTimer").SetMember("text", timeToReady());
                GUID.taskMenu.GetMember("txtRuby").SetMember("text", boostText());
                GUID.taskMenu.Invoke("update");
            }
            else if (GUID.timerMenuOn)
                if (((WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.ANIMAL)) || currentState.type == StateType.BROKEN)
                    if ((int)GUID.timerMenu.GetMember("objectID") == ID)
                    {
                        GUID.timerMenu.SetMember("blMode", (currentTimer - Clocks.time <= Entities.freeTime));
                        GUID.timerMenu.GetMember("txtRuby").SetMember("text", boostText());
                        GUID.timerMenu.GetMember("txtTimer").SetMember("text", timeToReady());
                        GUID.timerMenu.SetMember("fltTimer", (double)percent);
                        GUID.timerMenu.Invoke("update");
                    }
        }

        if (currentState != null && currentState.AutoChangeType == changeViewType.RANDOM && seriesTimer < Time.time)
            dropViewState();

        if (currentView != null && currentView.loop == loopType.DELAYED && delayTimer < Time.time)
            playAnimation(currentView);
    }

    public string timeToReady()
    {
        // Seconds left; any negative value, including the -1 finished marker, gives "ready".
        float time = currentTimer - Clocks.time;
        
        if (time < 0)
            return "ready";

        return Clocks.secToStr(time);
    }

    #region STATE

    #region states getter

    /// <summary>
    /// The match ignores case and the first match wins; null is returned when no state has that
    /// name.
    /// </summary>
    public EntityState GetStateByName(string stateName)
    {
        foreach (var es in states)
            if (es.name.ToLower() == stateName.ToLower())
                return es;
        return null;
    }

    /// <summary>
    /// Collects the states of one type that the player can use, and also the locked ones at the
    /// lowest locked level, so a menu can show the next unlock. For player level 3 with states at
    /// levels 1, 2, 5, 5 and 7, the result is 1, 2, 5, 5. keep adds every level. Negative levels
    /// are never included, and minLevel starting at 256 leaves out locked states at level 256 or
    /// above.
    /// </summary>
    public List<EntityState> GetStateByType(StateType type, bool keep = false)
    {
        List<EntityState> result = new List<EntityState>();
        List<int> conlict = new List<int>();
        int minLevel = 256;
        for (int i = 0; i < states.Length; i++)
        {
            if (states[i].type != type || states[i].PlayerLevel < 0)
                continue;

            if (states[i].PlayerLevel <= Player.instance.level || keep )
                result.Add(states[i]);
            else if (states[i].PlayerLevel < minLevel)
            {
                minLevel = states[i].PlayerLevel;
                conlict.Clear();
                conlict.Add(i);
            }
            else if (states[i].PlayerLevel == minLevel)
                conlict.Add(i);
        }
        for (int i = 0; i < conlict.Count; i++)
            result.Add(states[conlict[i]]);

        return result;
    }

    /// <summary>
    /// Reports the effective state: a BUSY state whose timer is off counts as READY, and a harvest
    /// pause counts as IDLE. The READY test comes first, but timerOn is true during a harvest, so
    /// the two cases do not overlap.
    /// </summary>
    public StateType state()
    {
        if (currentState == null)
            return StateType.NONE;
		
        if (currentState.type == StateType.BUSY && !timerOn)
            return StateType.READY;
		
        if (onHarvest)
            return StateType.IDLE;
		
        return currentState.type;
    }
	
    public bool ContainsSituation(AnimationSituation type)
    {
        foreach (Situation s in currentState.situations)
			if (s.situation == type)
				return true;
		return false;
	}

    public Situation getSituation(EntityState pState = null)
    {
        return getSituation(string.Empty, AnimationSituation.NONE, null, pState);
    }

    public Situation getSituation(string pName = "", EntityState pState = null)
    {
        return getSituation(pName, AnimationSituation.NONE, null, pState);
    }

    public Situation getSituation(AnimationSituation pSit, EntityState pState = null)
    {
        return getSituation(string.Empty, pSit, null, pState);
    }

    public Situation getSituation(Situation cs, EntityState pState = null)
    {
        return getSituation(string.Empty, AnimationSituation.NONE, cs, pState);
    }

    /// <summary>
    /// Chooses a situation in the given state, or in currentState when none is given. A matching
    /// non-empty name or non-NONE situation wins at once. Otherwise the state's AutoChangeType
    /// decides. TODEFAULT takes the last NONE situation. RANDOM uses weighted chances. SERIESLY
    /// takes the successor of cs, or of currentSituation when neither cs nor pState is given.
    /// Anything else returns the last NONE situation or null.
    /// </summary>
    public Situation getSituation(string pName, AnimationSituation pSit, Situation cs, EntityState pState = null)
    {
        EntityState ces = null;
        if (pState == null)
            ces = currentState;
        else
            ces = pState;
        if (ces == null)
            return null;
        Situation rs = null;
        foreach (Situation s in ces.situations)
        {
            if (s.name == pName && pName != string.Empty || s.situation == pSit && pSit != AnimationSituation.NONE)
                return s;
            if (s.situation == AnimationSituation.NONE)
                rs = s;
        }
        if (ces.AutoChangeType == changeViewType.TODEFAULT && rs != null)
            return rs;
        if (ces.AutoChangeType == changeViewType.RANDOM)
        {
            // The integer roll is 0 to 98, since the upper bound is exclusive. With chances 30, 50
            // and 20 and a roll of 45, the running sums are 30 and then 80, so the second
            // situation is chosen.
            int ac = UnityEngine.Random.Range(0, 99);
            int sac = 0;
            for (int i = 0; i < ces.situations.Length; i++)
            {
                Situation s = ces.situations[i];
                if (s.AutoUseChance > 0)
                {
                    rs = s;
                    sac += s.AutoUseChance;
                    if (sac > ac)
                        return s;
                }
            }
            // When no sum exceeds the roll, the result falls back to rs (the last situation with a
            // chance, else the last NONE one) and then to the first situation.
            if (rs != null)
                return rs;
            if(ces.situations.Length > 0)
                return ces.situations[0];
        }
        else if (ces.AutoChangeType == changeViewType.SERIESLY)
        {
            Situation ccs;
            if (cs == null && pState == null)
                ccs = currentSituation;
            else
                ccs = cs;
            // Steps to the situation after the current one; at the end of the array, or when the
            // current one is not found, it wraps to the first.
            if (ccs != null)
                for (int i = 0; i < ces.situations.Length-1; i++)
                    if (ces.situations[i] == ccs)
                        return ces.situations[i+1];
            if (ces.situations.Length > 0)
                return ces.situations[0];
        }
        return rs;
    }

    /// <summary>
    /// seriesTimer is set by playAnimation as a Time.time deadline and also increased by
    /// Time.deltaTime in ChangeViewState; delayTimer is the Time.time of the next delayed replay.
    /// </summary>
    float seriesTimer = 0f, delayTimer = 0f;
    /// <summary>
    /// Seconds by which the last timer overran; it is consumed when UpdateState starts the next
    /// timer.
    /// </summary>
    long dTime = 0;

    public void dropViewState()
    {
        // Clearing the situation forces ChangeViewState to pick a new one through getSituation.
        currentSituation = null;
        ChangeViewState(AnimationSituation.NONE);
    }

    public void ChangeViewState(AnimationSituation pSituation = AnimationSituation.NONE)
    {
        // A new situation is looked up only when none is active or a specific different one is
        // requested; NONE keeps the current one.
        if (currentSituation == null || (currentSituation.situation != pSituation && pSituation != AnimationSituation.NONE))
        {
            currentSituation = getSituation(pSituation);
            if (currentSituation == null)
                return;
            currentView = null;
        }

        if (currentSituation.animation == AnimationType.NONE)
            currentView = null;
        else if (currentSituation.animation != AnimationType.PERCENT)
        {
            // Timed situations end after PlayTime, and the next call then picks a new situation.
            // Until then only the first view plays, once.
            seriesTimer += Time.deltaTime;
            if (currentSituation.PlayTime > 0 && seriesTimer > currentSituation.PlayTime)
            {
                currentView = null;
                currentSituation = null;
                seriesTimer = 0;
            }
            else if (currentView == null)
            {
                currentView = currentSituation.views[0];
                if (currentView.name != string.Empty)
                    playAnimation(currentView);
            }
        }
        else if (currentSituation.animation == AnimationType.PERCENT && percent >= nextPercent)
        {
            // Takes the last view whose percent threshold has been reached; the first view is
            // taken even below its threshold while no view is set. With thresholds 0, 50 and 80
            // and percent 60, the second view plays and nextPercent becomes 80.
            for (int i = 0; i < currentSituation.views.Length; i++)
            {
                if (percent < currentSituation.views[i].percent && currentView != null)
                    break;
                currentView = currentSituation.views[i];
                if (i < currentSituation.views.Length-1)
                    nextPercent = currentSituation.views[i + 1].percent;
				else
                    nextPercent = 100f;
            }
            if (currentView.name != string.Empty)
                playAnimation(currentView);
        }
    }

	/// <summary>
	/// Switches to the named state, resets progress and view, and lets UpdateState start its timer.
	/// A finished timer (negative) is reset to 0 so that the new state's timer starts; a running
	/// positive timer is kept. Leaving a BROKEN state plays an effect at the object's position.
	/// </summary>
	public void ChangeState(string stateName)
	{
		if (states.Length == 0)
			return;
        // as the change is called, we create a dust.
        if (currentState != null && currentState.type == StateType.BROKEN)
            Fireworks.instance.onEntity(pos);

        currentState = GetStateByName(stateName);


        if (currentTimer < 0)
            currentTimer = 0;

        // resetting state parameters
        percent = 0;
        nextPercent = 0;
        currentView = null;
        currentSituation = null;

        // Garden bed clips pick their look from a class name built from the prefix and the state
        // name.
        if (WhoAmI == EntityTypes.GARDENBED)
            Visuals.SetMember("className", gardenPrefix + stateName);

        UpdateState();
    }
	
	/// <summary>
	/// Moves to the state's nextState. A state naming itself never advances. An empty nextState
	/// makes a factory take the front of jobStack, and anything else falls back to defaultState.
	/// Garden beds first send their harvested item visuals flying.
	/// </summary>
	public void NextState()
	{
        if (currentState.nextState == currentState.name)
            return;
        onHarvest = false;

        if (WhoAmI == EntityTypes.GARDENBED && dropVis != null && dropVis.Count > 0)
        {
            for (int i = 0; i < dropVis.Count; i++)
                dropVis[i].goFly();
            dropVis = null;
        }

		if (currentState.nextState == string.Empty)
		{
            if (WhoAmI == EntityTypes.FACTORY && jobStack.Count > 0)
            {
                string nextPlant = jobStack[0];
                jobStack.RemoveAt(0);
                ChangeState(nextPlant);
            }
            else
                ChangeState(defaultState);
		}
		else
			ChangeState(currentState.nextState);
	}

	public void UpdateState()
	{
		UpdateState(false, false);
	}
	
	/// <summary>
	/// action means the player triggered the call, and success means a timer has just finished. It
	/// closes the timer menu shown for this bed or animal, starts a pending timer, and handles a
	/// finished one by dropping items or moving on, then refreshes the view.
	/// </summary>
	public void UpdateState(bool action, bool success, AnimationSituation pSituation = AnimationSituation.NONE)
	{
		if (states.Length == 0 || destroy)
			return;

        if (GUID.timerMenuOn)
            if (WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.ANIMAL)
            {
                if ((int)GUID.timerMenu.GetMember("objectID") == ID)
                    GUID.timerMenu.Invoke("close");
            }

        if (currentTimer == 0)
        {
            if (currentState.timer > 0)
            {// Reseting timer.
                // The overrun from the previous state is taken off the new duration. For a
                // 5-minute state with dTime 20, the end is 280 seconds away. If the overrun
                // exceeds the whole state (1 minute against 150), the state is finished at once
                // and dTime carries the remaining 90.
                currentTimer = Clocks.time + (long)(currentState.timer * 60) - dTime;
                dTime = 0;
                if (currentTimer <= Clocks.time)
                {
                    dTime = Clocks.time - currentTimer;
                    currentTimer = -1;
                }
            }
            else
                currentTimer = -1;
        }

        // Runs right after a zero-length state sets -1 above, so such states finish in the same
        // call.
        if (currentTimer == -1)
        {
            // Drop items and go next
            if (currentState.stateDrop.dropItems.Count > 0 && !onHarvest)
            {
                // Drops go to the table for factories and mines, and to the inventory only on a
                // player action. Otherwise the overrun is discarded, because the state now waits
                // for the player.
                if (action || moveReadyToTable)
                    Drop(moveReadyToTable);
                else
                    dTime = 0;
            }
            else if (success)
                if(!currentState.needConfirm || action || onHarvest)
                    NextState();
        }

        OnStateUpdate(pSituation);
	}

    public void OnStateUpdate(AnimationSituation pSituation = AnimationSituation.NONE)
    {
        if (currentState == null)
            return;
        ChangeViewState(pSituation);

        needResave = true;
        if (openMenuOnStateChange)
            openMenuOnStateChange = false;
    }

    // possible actions, to decompose the hell
    private bool craftSequence(string pName)
    {
        // Checks and pays a state's required items. It returns false after opening the
        // missing-items window, or the last-seed warning, instead of paying. Non-factories cannot
        // restart the state they are already in. The last-seed warning is checked only for
        // factories when GUID.seedLock was already set on entry, and the call always leaves
        // seedLock set.
        if (WhoAmI != EntityTypes.FACTORY && currentState.name == pName)
            return false;
        dTime = 0;
        EntityState es = GetStateByName(pName);
        bool paid = GUID.seedLock && WhoAmI == EntityTypes.FACTORY;
        GUID.seedLock = true;
        List<ItemStack> neededItems = new List<ItemStack>();
        List<string> hasSeeds = new List<string>();
        for (int i = 0; i < es.requiredItems.Length; i++)
        {
            int hasItem = PlayerItems.itemCount(es.requiredItems[i].typeName);
            // A shortage is recorded as the missing amount: needing 5 with 2 in stock adds a stack
            // of 3.
            if (hasItem < es.requiredItems[i].count)
            {
                neededItems.Add(new ItemStack(es.requiredItems[i].typeName, es.requiredItems[i].count - hasItem));
                paid = false;
                hasSeeds.Clear();
            }
            else if (paid)
                if (hasItem == es.requiredItems[i].count)
                {
                    ItemType it = Items.GetItemType(es.requiredItems[i].typeName);
                    if (it.plantable && it.category == ItemCategory.SEED)
                        hasSeeds.Add(it.name);
                }
        }
        if (neededItems.Count > 0)
        {
            GUID.toNAWindow(this, pName, neededItems.ToArray());
            return false;
        }
        if (paid && hasSeeds.Count > 0)
        {
            List<string> allSeeds = PlayerEntities.getActiveSeeds();
            // Seeds still growing somewhere are removed from the list; only a seed that would
            // vanish entirely triggers the warning.
            for (int i = 0; i < hasSeeds.Count; i++)
                if (allSeeds.Contains(hasSeeds[i]))
                {
                    hasSeeds.RemoveAt(i);
                    i--;
                }
            if (hasSeeds.Count > 0)
            {
                GUID.toLastSeed(hasSeeds, this, pName);
                return false;
            }
        }
        // Can pay
        for (int i = 0; i < es.requiredItems.Length; i++)
        {
            PlayerItems.RemoveItem(es.requiredItems[i].typeName, es.requiredItems[i].count, Visuals);			
		}
        return true;
	}

    /// <summary>
    /// Starts the named job through one of three paths. An empty object pays and switches to the
    /// job. A factory with a free slot pays and queues it. A finished garden bed or animal whose
    /// nextState is pName, and whose drop fits in the inventory, is harvested. Any other case
    /// returns false with nothing started. A started job then updates analytics, story progress and
    /// the notProduced list, and the menus.
    /// </summary>
    public bool setJob(string pName)
    {
        if (currentState == null || currentState.type == StateType.NONE)
        {// we are empty and have no paid job...
            if (!craftSequence(pName))
                return false;
            ChangeState(pName);
        }
        else if (WhoAmI == EntityTypes.FACTORY && jobStack.Count < stackSlotAvail)
        {// we have slots to stash a new job
            if (!craftSequence(pName))
                return false;
            jobStack.Add(pName);
        }
        else if ((WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.ANIMAL) &&
            currentTimer == -1 && pName == currentState.nextState && PlayerItems.canAccommodate(currentState.stateDrop.getDrop()))
        {
            UpdateState(true, false, AnimationSituation.HARVEST);
        }
        else
            return false;

        needResave = true;

        NerdFlurry.log("Production start", NerdFlurry.str("Entity", name) + NerdFlurry.str("Task", pName)); // analytics
        StoryList.onFarmState(name, pName);

        if (PlayerEntities.notProduced.Count > 0)
        {
            // For animals the item to drop from notProduced is the first required item of the fed
            // state, not the job name.
            if (WhoAmI == EntityTypes.ANIMAL)
            {
                EntityState es = GetStateByName(petStates.fed.ToString());
                if (PlayerEntities.notProduced.Contains(es.requiredItems[0].typeName))
                    PlayerEntities.notProduced.Remove(es.requiredItems[0].typeName);
            }
            else if (PlayerEntities.notProduced.Contains(pName))
                PlayerEntities.notProduced.Remove(pName);
        }

        if (WhoAmI == EntityTypes.FACTORY)
            openUp();
        else if (WhoAmI == EntityTypes.GARDENBED && tapID > 0)
        {
            tapID = -1;
            Landmark.grid.Invoke("clear");
        }
        
        // During training the clip is disabled and the training step is advanced.
        if(Traning.isActive)
        {
            Visuals.SetMember("enabled", false);
            Traning.call(false);
        }
        
        return true;
    }

    /// <summary>
    /// Boosting is free inside the free-time window. Otherwise it costs one ruby per started 720
    /// seconds, or per started 300 seconds for BROKEN states. With 1500 seconds left that is
    /// ceil(2.08) = 3 rubies, or 5 when broken.
    /// </summary>
    public int boostPrice()
    {
        if (currentTimer - Clocks.time <= Entities.freeTime)
            return 0;
        if(currentState.type != StateType.BROKEN)
            return Mathf.CeilToInt((currentTimer - Clocks.time) / 720f);
        else
            return Mathf.CeilToInt((currentTimer - Clocks.time) / 300f);
    }

    public string boostText()
    {
        int price = boostPrice();
        if (price > 0)
            return price.ToString();
        else
            return "Free!";
    }

    /// <summary>
    /// Charges the ruby price, then moves the end time one second into the past and runs Update at
    /// once, so the state finishes this frame. dTime is cleared so that the skipped time is not
    /// carried into the next state.
    /// </summary>
    public override void boost()
    {
        int price = boostPrice();
        if (!PlayerItems.RemoveItem("ruby", price, Visuals, "Time boost"))
            return;
        NerdFlurry.log("Speed-up", NerdFlurry.str("Entity", name) + NerdFlurry.str("Task", currentState.name) + // analytics
            NerdFlurry.num("Cost", price) + NerdFlurry.gTime("Timeskip", currentTimer - Clocks.time));
        currentTimer = Clocks.time - 1;
        dTime = 0;
        needResave = true;
        Update();
    }

    #endregion

    #region drop

    /// <summary>
    /// Hands the oldest table stack to the inventory, provided it fits, then redraws the table.
    /// Emptying the table can trigger the rating prompt once its player and session conditions
    /// hold.
    /// </summary>
    public void dropFromTable()
    {
        if (table.Count < 1)
            return;

        if (!PlayerItems.canAccommodate(table[0]))
            return;

        GUID.taskMenu.Invoke("close");
        GUID.seedMenu.Invoke("close");

        table[0].dropIt(name, Visuals);
        table.RemoveAt(0);
        redrawTable();
        needResave = true;
        if (Player.needLike && Player.tryLike && Onliner.isOnline && table.Count == 0 && 
            NerdFlurry.sessionTime >= 120 && Player.instance.level >= 5)
            GUID.toRate();
    }

    /// <summary>
    /// Resolves a finished state's drop. A table drop always lands. An inventory drop that does not
    /// fit returns early, leaving the timer at -1 so the player can retry. Garden beds and animals
    /// then get a two-second harvest pause and advance when it ends. Other objects advance at once
    /// unless destroy is set.
    /// </summary>
    private void Drop(bool toTable)
    {
        // getDrop may return null; the object then gets nothing but still moves on.
        DropStack ds = currentState.stateDrop.getDrop();
        if (ds != null)
        {
            if (toTable)
            {
                table.Add(ds);
                redrawTable();
            }
            else
            {
                if (!PlayerItems.canAccommodate(ds))
                    return;
                dropVis = ds.dropIt(name, Visuals, (WhoAmI != EntityTypes.GARDENBED));
            }

            if (WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.ANIMAL)
            {
                onHarvest = true;
                currentTimer = Clocks.time + 2;
            }
        }

        if (!destroy && !onHarvest)
            NextState();

        needResave = true;
    }

    /// <summary>
    /// Only factories draw a table. Each entry shows the icon of the first item in its stack.
    /// </summary>
    private void redrawTable()
    {
        if (WhoAmI != EntityTypes.FACTORY)
            return;

        Value val = Visuals.GetMember("dropList");
        val.ClearElements();
        val.SetArraySize((uint)table.Count);
        for (int i = 0; i < table.Count; i++)
            val.SetElement((uint)i, MainMC.instance.CreateValue(Items.GetItemType(table[i].items[0].typeName).iconID));
        Visuals.Invoke("updateDrop");
    }

    #endregion

    /// <summary>
    /// Lists items the object can produce, leaving out hidden ones; items may repeat. A positive
    /// pLevel keeps states unlocked at exactly that level. Zero or a negative pLevel keeps states
    /// up to the player level minus pLevel, so level 4 with pLevel -2 includes states up to level
    /// 6.
    /// </summary>
    public List<ItemType> getProduction(int pLevel = 0)
    {
        List<ItemType> result = new List<ItemType>();
        foreach (EntityState es in states)
        {
            if (es.PlayerLevel < 0 || (pLevel > 0 && es.PlayerLevel != pLevel) || (pLevel <= 0 && es.PlayerLevel + pLevel > Player.instance.level))
                continue;
            for (int i = 0; i < es.stateDrop.dropItems.Count; i++)
            {
                ItemType its = Items.GetItemType(es.stateDrop.dropItems[i].itemType);
                if (its != null && its.category != ItemCategory.HIDDEN)
                    result.Add(its);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the type name of the first drop item that is not hidden, or an empty string.
    /// </summary>
    public string currentProduct()
    {
        if (currentState == null || currentState.stateDrop.dropItems == null ||
            currentState.stateDrop.dropItems.Count == 0)
                return string.Empty;
        foreach (EntityDropItem item in currentState.stateDrop.dropItems)
            if (Items.GetItemType(item.itemType).category != ItemCategory.HIDDEN)
                return item.itemType;
        return string.Empty;
    }

    /// <summary>
    /// Tap handler. During training the remaining time is cut to the free window. Animals defer to
    /// their nest. A full table is collected first. A broken factory whose timer has run out is
    /// reset to its default state. Everything else opens the object's menu.
    /// </summary>
    public override void OnClick()
    {
        if(Traning.isActive && currentTimer - Clocks.time > Entities.freeTime)
            currentTimer = Clocks.time + Entities.freeTime;
        // just some behavior
        if (WhoAmI == EntityTypes.ANIMAL)
        {
            PlayerEntities.TapHandler(nestID);
            return;
        }
        if (table.Count > 0)
        {
            dropFromTable();
            return;
        }

        if(!Traning.isActive)
            CameraMovie.centerOn(Visuals);

        if (WhoAmI == EntityTypes.FACTORY && currentState.type == StateType.BROKEN && currentTimer <= Clocks.time)
        {
            ChangeState(defaultState);
            return;
        }
        
        openUp();
    }

    /// <summary>
    /// Opens the seed and task menu for a factory that is not broken, or for a garden bed that is
    /// not busy, is finished or is harvesting. Factories and open-ended beds get every BUSY state
    /// from GetStateByType, and a bed with a fixed nextState gets just that one. Busy beds and
    /// broken factories get the timer menu instead.
    /// </summary>
    public void openUp()
    {
        if (WhoAmI == EntityTypes.ANIMAL)
        {
            PlayerEntities.TapHandler(nestID);
            return;
        }
        if ((WhoAmI == EntityTypes.FACTORY && currentState.type != StateType.BROKEN) ||
            (WhoAmI == EntityTypes.GARDENBED && (currentState.type != StateType.BUSY || percent >= 100 || onHarvest)))
        {
            List<EntityState> variants;
            if (WhoAmI == EntityTypes.FACTORY || currentState.nextState == string.Empty || onHarvest)
                variants = GetStateByType(StateType.BUSY);
            else
            {
                variants = new List<EntityState>();
                variants.Add(GetStateByName(currentState.nextState));
            }
            GUID.toSeedMenu(variants, this);
            if (WhoAmI == EntityTypes.FACTORY)
                GUID.toTaskMenu(this);
            else
                tapID = ID;
        }
        else if ((WhoAmI == EntityTypes.GARDENBED && currentState.type == StateType.BUSY) || WhoAmI == EntityTypes.FACTORY)
        {
            GUID.toTimerMenu(this);
            GUID.timerMenu.Invoke("open");
        }
    }

    #endregion

    public void refreshTools()
    {
        for (int i = 0; i < states.Length; i++)
            if (states[i].iconID == -10)
                states[i].iconID = toolID;
    }

    /// <summary>
    /// Takes the player to a garden bed in the wanted condition, near this one, by highlighting it,
    /// centering the camera and clicking it. BUSY matches beds still growing, READY matches busy
    /// beds whose time is up, and NONE matches empty or harvesting beds. When nothing matches, two
    /// other conditions are tried in turn, and then this bed is clicked instead.
    /// </summary>
    public bool tryFindGardenBed(StateType ofType, string ofPlant = "", bool selfCall = false)
    {
        if (WhoAmI != EntityTypes.GARDENBED)
            return false;
        List<Entity> BedVar = new List<Entity>();
        bool found = false;
        int maxPrice = int.MaxValue;
        for (int i = 0; i < PlayerEntities.instance.farmEntities.Count; i++)
        {
            if (PlayerEntities.instance.farmEntities[i].WhoAmI != EntityTypes.GARDENBED)
                continue;
            if (PlayerEntities.instance.farmEntities[i].currentState == null && ofType != StateType.NONE)
                continue;
            // True while the bed's end time is still ahead.
            bool notReady = PlayerEntities.instance.farmEntities[i].currentTimer - Clocks.time > 0;
            // A bed is skipped unless it matches the wanted condition; harvesting beds count only
            // for NONE.
            if ((ofType != StateType.NONE || (PlayerEntities.instance.farmEntities[i].currentState != null &&
                PlayerEntities.instance.farmEntities[i].currentState.type != StateType.NONE && !PlayerEntities.instance.farmEntities[i].onHarvest)) &&
                (PlayerEntities.instance.farmEntities[i].currentState.type != StateType.BUSY || PlayerEntities.instance.farmEntities[i].onHarvest || ((!notReady || ofType != StateType.BUSY) && (notReady || ofType != StateType.READY))))
                continue;
            BedVar.Add(PlayerEntities.instance.farmEntities[i]);
            if (PlayerEntities.instance.farmEntities[i].currentState.type == StateType.BUSY)
            {
                if (ofPlant == PlayerEntities.instance.farmEntities[i].currentState.name)
                    found = true;
                // For BUSY searches, maxPrice tracks the lowest boost price, which belongs to the
                // bed closest to finishing.
                if (ofType == StateType.BUSY)
                {
                    int bp = PlayerEntities.instance.farmEntities[i].boostPrice();
                    if (bp < maxPrice)
                        maxPrice = bp;
                }
            }
        }
        if (BedVar.Count == 0)
        {
            // Nested fallback calls stop here, so only the outermost call tries other conditions
            // and clicks this bed.
            if (selfCall)
                return false;
            if (ofType == StateType.BUSY)
            {
                if (tryFindGardenBed(StateType.READY, ofPlant, true))
                    return true;
                if (tryFindGardenBed(StateType.IDLE, ofPlant, true))
                    return true;
            }
            else if (ofType == StateType.NONE)
            {
                if (tryFindGardenBed(StateType.READY, ofPlant, true))
                    return true;
                if (tryFindGardenBed(StateType.BUSY, ofPlant, true))
                    return true;
            }
            else if (ofType == StateType.READY)
            {
                if (tryFindGardenBed(StateType.IDLE, ofPlant, true))
                    return true;
                if (tryFindGardenBed(StateType.BUSY, ofPlant, true))
                    return true;
            }
            // Can't find - exit
            Landmark.grid.Invoke("clear");
            gridMe(false, GridColors.yellow);
            if (!Traning.isActive)
                CameraMovie.centerOn(Visuals);
            OnClick();
            return false;
        }
        if (ofType == StateType.BUSY)
        {
            // Only the cheapest-to-boost busy beds remain, and the same-plant flag is rechecked
            // among them.
            found = false;
            for (int i = 0; i < BedVar.Count; i++)
            {
                if (BedVar[i].boostPrice() > maxPrice)
                {
                    BedVar.RemoveAt(i);
                    i--;
                }
                else if (BedVar[i].currentState.name == ofPlant)
                    found = true;
            }
        }
        // Beds with the requested plant take priority over any others.
        if (found)
        {
            for (int i = 0; i < BedVar.Count; i++)
            {
                if (BedVar[i].currentState.name != ofPlant)
                {
                    BedVar.RemoveAt(i);
                    i--;
                }
            }
        }
        // Of the remaining beds, the one nearest to this bed in map pixels is chosen; on equal
        // distance the earlier one in the list wins.
        float dist = Vector2.Distance(pos, BedVar[0].pos);
        int bestIndx = 0;
        for (int i = 1; i < BedVar.Count; i++)
        {
            float newDistance = Vector2.Distance(pos, BedVar[i].pos);
            if (newDistance < dist)
            {
                dist = newDistance;
                bestIndx = i;
            }
        }
        Landmark.grid.Invoke("clear");
        if (!Traning.isActive)
            CameraMovie.centerOn(BedVar[bestIndx].Visuals);
        BedVar[bestIndx].gridMe(false, GridColors.yellow);
        BedVar[bestIndx].OnClick();
        return true;
    }
}
