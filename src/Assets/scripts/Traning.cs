/*
 * Runs a step-by-step tutorial as a static state machine over the TranStates enum. initTraning
 * builds a table that says what each step waits for (its own button, a pointed-at target, a number
 * of hits, a purchase, a level-up or a cinematic), plus the steps whose progress is stored and the
 * steps that block saving. Assigning currentState tears down the old step's arrows, hands and
 * ghost entities and sets up the new one through setArrow, setHand or fantomize. Other game code
 * reports actions through call and asks the lock methods whether to refuse clicks, builds or
 * saves. Resume must run first, because it is the only caller of initTraning, and arrowFace,
 * arrowMap and window must already be assigned.
 */
using System.Collections.Generic;
using Scaleform;
using UnityEngine;

public class Traning
{
    /// <summary>
    /// Scaleform objects: arrowFace draws the UI pointer and the hand, arrowMap draws the pointer
    /// over the map, window is the tutorial text panel, and handyData is arrowFace's dataProvider
    /// array, which setHand fills with one object per hand target.
    /// </summary>
    public static Value arrowFace, arrowMap, window, handyData;
    /// <summary>
    /// Entity created the first time HOTELUP_1 is shown and reused after that; HOTELUP_3 walks it
    /// along the harbor trail.
    /// </summary>
    public static EntityBase host;
    /// <summary>
    /// Clip the arrow points at during a point step; the currentState setter disables it when that
    /// step is left.
    /// </summary>
    static Value activeClip;
    /// <summary>
    /// Translucent ghost entity shown where a buy step expects the player to place something; it is
    /// destroyed when the step is left.
    /// </summary>
    static Value fantom;

    /// <summary>
    /// Grid cells, not pixels: fantomize multiplies them by Entities.cSize, and checkBuild compares
    /// truncated values, so movePlace (22, 0) accepts only posx 22, posy 0.
    /// </summary>
    static Vector2 feedPlace, movePlace;
    public static bool isActive;
    /// <summary>
    /// callCounter counts hits reported through call in a hits step, and the step advances once it
    /// reaches callNedded, which setHand sets.
    /// </summary>
    public static int callCounter, callNedded;
    static TranStates mCurState, loadState;
    static Dictionary<TranStates, WaitFor> types;
    static List<TranStates> saveStates, criticalStates;
    static Entity targetEs;
    /// <summary>
    /// Entity name the current buy step expects; call and lockBuild compare against it, and it is
    /// cleared when a buy step ends.
    /// </summary>
    static string wait = string.Empty;
    static Vector3 shift;
    /// <summary>
    /// Set when the hand could not be shown because the camera was moving; cameraCall then shows
    /// it.
    /// </summary>
    static bool cameraWait;

    /// <summary>
    /// Must run before any other member reads types; Resume calls it. A fresh dictionary is built
    /// each time, so calling it again does not collide with the Add calls.
    /// </summary>
    static void initTraning()
    {
        handyData = arrowFace.GetMember("dataProvider");
        types = new Dictionary<TranStates, WaitFor>();

        // Adds every enum value from NONE to END_TRANING with WaitFor.self as the default, so any
        // step not overridden below shows the window button and waits for it.
        for (TranStates i = TranStates.NONE; i <= TranStates.END_TRANING; i++)
            types.Add(i, WaitFor.self);

        types[TranStates.HARVEST_1] = WaitFor.point;
        types[TranStates.SEED_1] = WaitFor.point;
        types[TranStates.BOOSTBAKE_1] = WaitFor.point;
        types[TranStates.BOOSTBAKE_2] = WaitFor.point;
        types[TranStates.BAKECOLLECT] = WaitFor.point;
        types[TranStates.BAKE_1] = WaitFor.point;
        types[TranStates.PETHARVEST_1] = WaitFor.point;
        types[TranStates.PETBUY_1] = WaitFor.point;
        types[TranStates.PETBUY_2] = WaitFor.point;
        types[TranStates.PETFEED_1] = WaitFor.point;
        types[TranStates.BUILD_1] = WaitFor.point;
        types[TranStates.BUILD_2] = WaitFor.point;
        types[TranStates.BOOSTBUILD_1] = WaitFor.point;
        types[TranStates.BOOSTBUILD_2] = WaitFor.point;
        types[TranStates.HOTELUP_1] = WaitFor.point;
        types[TranStates.HOTELUP_2] = WaitFor.point;
        types[TranStates.DECORATE_1] = WaitFor.point;
        types[TranStates.DECORATE_2] = WaitFor.point;
        types[TranStates.CUT_1] = WaitFor.point;
        types[TranStates.DECORATE_4] = WaitFor.point;
        types[TranStates.DECORATE_5] = WaitFor.point;
        types[TranStates.HARBOR_1] = WaitFor.point;
        types[TranStates.DONUTCOLLECT] = WaitFor.point;
        types[TranStates.COCONUT_1] = WaitFor.point;
        types[TranStates.COCONUT_2] = WaitFor.point;
        types[TranStates.MOBFEED_1] = WaitFor.point;
        types[TranStates.GARBAGE_1] = WaitFor.point;
        types[TranStates.SHOPBUILD_1] = WaitFor.point;
        types[TranStates.SHOPBUILD_2] = WaitFor.point;
        types[TranStates.SHOPHIRE_1] = WaitFor.point;
        types[TranStates.SHOPHIRE_2] = WaitFor.point;
        types[TranStates.SHOPHIRE_3] = WaitFor.point;
        types[TranStates.SHOPTRADE_2] = WaitFor.point;

        types[TranStates.HARVEST_2] = WaitFor.hits;
        types[TranStates.SEED_2] = WaitFor.hits;
        types[TranStates.BAKE_2] = WaitFor.hits;
        types[TranStates.PETHARVEST_2] = WaitFor.hits;
        types[TranStates.PETFEED_2] = WaitFor.hits;
        types[TranStates.CUT_2] = WaitFor.hits;
        types[TranStates.MOBFEED_2] = WaitFor.hits;
        types[TranStates.GARBAGE_2] = WaitFor.hits;
        types[TranStates.SHOPTRADE_1] = WaitFor.hits;

        types[TranStates.PETBUY_3] = WaitFor.buy;
        types[TranStates.BUILD_3] = WaitFor.buy;
        types[TranStates.DECORATE_3] = WaitFor.buy;
        types[TranStates.SHOPBUILD_3] = WaitFor.buy;
        types[TranStates.BUILDMOVE_1] = WaitFor.buy;

        types[TranStates.LEVEL_2] = WaitFor.levelup;
        types[TranStates.LEVEL_3] = WaitFor.levelup;
        types[TranStates.LEVEL_4] = WaitFor.levelup;

        types[TranStates.HELLO_1] = WaitFor.cinematic;
        types[TranStates.HARBOR_2] = WaitFor.cinematic;
        types[TranStates.DECORATE_6] = WaitFor.cinematic;

        feedPlace = new Vector2(24f, 3f);
        movePlace = new Vector2(22f, 0f);

        // Steps that may be written to Player.savedTraning; updateForSave moves forward from a
        // self or cinematic step to the next entry in this list.
        saveStates = new List<TranStates>();
        saveStates.Add(TranStates.HARVEST_1);
        saveStates.Add(TranStates.BUILDMOVE_1);
        saveStates.Add(TranStates.SEED_1);
        saveStates.Add(TranStates.BOOSTBAKE_1);
        saveStates.Add(TranStates.BAKECOLLECT);
        saveStates.Add(TranStates.BAKE_1);
        saveStates.Add(TranStates.PETHARVEST_1);
        saveStates.Add(TranStates.PETBUY_1);
        saveStates.Add(TranStates.PETFEED_1);
        saveStates.Add(TranStates.BUILD_1);
        saveStates.Add(TranStates.HOTELUP_1);
        saveStates.Add(TranStates.HARBOR_1);
        saveStates.Add(TranStates.DECORATE_1);
        saveStates.Add(TranStates.CUT_1);
        saveStates.Add(TranStates.DECORATE_4);
        saveStates.Add(TranStates.DONUTCOLLECT);
        saveStates.Add(TranStates.COCONUT_1);
        saveStates.Add(TranStates.MOBFEED_1);
        saveStates.Add(TranStates.GARBAGE_1);
        saveStates.Add(TranStates.SHOPBUILD_1);
        saveStates.Add(TranStates.SHOPHIRE_1);
        saveStates.Add(TranStates.END_TRANING);
        saveStates.Add(TranStates.LEVEL_2);
        saveStates.Add(TranStates.LEVEL_3);
        saveStates.Add(TranStates.LEVEL_4);

        // While one of these is current, lockSave returns true; once the step just before the
        // current one in enum order is one of these, updateForSave saves immediately.
        criticalStates = new List<TranStates>();
        criticalStates.Add(TranStates.HARVEST_2);
        criticalStates.Add(TranStates.SEED_2);
        criticalStates.Add(TranStates.PETHARVEST_2);
        criticalStates.Add(TranStates.PETFEED_2);
        criticalStates.Add(TranStates.BOOSTBUILD_1);
        criticalStates.Add(TranStates.BOOSTBUILD_2);
        criticalStates.Add(TranStates.MOBFEED_2);
        criticalStates.Add(TranStates.SHOPHIRE_2);
        criticalStates.Add(TranStates.SHOPHIRE_3);
        criticalStates.Add(TranStates.SHOPTRADE_1);
        criticalStates.Add(TranStates.SHOPTRADE_2);
    }

    public static bool mobLock
    {
        // Relies on enum order: true for every step declared before HARBOR_2 while the tutorial is
        // active.
        get { return isActive && currentState < TranStates.HARBOR_2; }
    }
    /// <summary>
    /// Redraws the current pointer without resetting progress: point steps re-aim the arrow, and
    /// hits steps rebuild the hand with reset false, so callCounter and enabled flags stay as they
    /// are.
    /// </summary>
    public static void checkPoint()
    {
        if (isActive)
            if (types[mCurState] == WaitFor.point)
                setArrow();
            else if (types[mCurState] == WaitFor.hits)
                setHand(false);
    }
    /// <summary>
    /// Tells placement code whether a drop lands on the one cell the tutorial wants: movePlace for
    /// BUILDMOVE_1, feedPlace for BUILD_3, and false for any other step or when the tutorial is
    /// inactive.
    /// </summary>
    public static bool checkBuild(int posx, int posy)
    {
        if (!isActive)
            return false;

        // && binds tighter than ||, so each state test is paired only with its own cell test.
        return mCurState == TranStates.BUILDMOVE_1 && posx == (int)movePlace.x && posy == (int)movePlace.y ||
            mCurState == TranStates.BUILD_3 && posx == (int)feedPlace.x && posy == (int)feedPlace.y;
    }
    /// <summary>
    /// Advances the tutorial when the reported action satisfies the current step. Hits steps ignore
    /// calls with action set and advance on the callNedded-th plain call; buy steps advance only
    /// when what equals wait; SHOPTRADE_2 ignores action calls, and SHOPHIRE_2 ignores them while
    /// the items panel is open. Any other step advances on any call.
    /// </summary>
    public static void call(bool action = false, string what = "")
    {
        if (!isActive) return;

        if (types[mCurState] == WaitFor.hits)
        {
            if (action) return;

            callCounter++;
            // Example: HARVEST_2 with the seed item plus three beds gives callNedded 3, so the
            // first two calls return here and the third falls through and advances.
            if (callCounter < callNedded)
            {
                // For MOBFEED_2 the hand is rebuilt after each hit with reset false, so the
                // counter is kept.
                if (mCurState == TranStates.MOBFEED_2)
                    setHand(false);

                return;
            }
        }
        else if ((types[mCurState] == WaitFor.buy && what != wait) ||
            ((mCurState == TranStates.SHOPTRADE_2 || (mCurState == TranStates.SHOPHIRE_2 &&
            PlayerItems.visuals.GetMember("isOpen").GetBool())) && action))
            return;

        // Goes through the setter, so the old step is torn down and the next enum value is set up.
        currentState++;
    }
    /// <summary>
    /// Creates the ghost for a placement step and sets wait to its entity name, so call and
    /// lockBuild accept only that name. BUILDMOVE_1 and BUILD_3 place it on a grid cell, DECORATE_3
    /// and the remaining case put it into a landmark slot, and the remaining case is reached from
    /// the setter only for SHOPBUILD_3.
    /// </summary>
    static void fantomize()
    {
        if (mCurState == TranStates.BUILDMOVE_1)
        {
            wait = "gb_empty";
            fantom = PlayerEntities.mapRoot.Invoke("CreateEntity", wait, PlayerEntities.assignID);
            // Converts the cell to pixels, for example movePlace (22, 0) becomes (22 * cSize, 0).
            fantom.Invoke("moveTo", (int)(movePlace.x * Entities.cSize),
                (int)(movePlace.y * Entities.cSize), 0);
            PlayerEntities.mapRoot.Invoke("order");

            // The camera centres on the last gb_empty clip, the bed being moved, rather than on
            // the ghost.
            var t = PlayerEntities.getAllClip("gb_empty", -2);
            CameraMovie.centerOn(t[t.Count - 1]);
        }
        else if (mCurState == TranStates.BUILD_3)
        {
            wait = "pro_feed";
            fantom = PlayerEntities.mapRoot.Invoke("CreateEntity", wait, PlayerEntities.assignID);
            fantom.Invoke("moveTo", (int)(feedPlace.x * Entities.cSize),
                (int)(feedPlace.y * Entities.cSize), 0);
            PlayerEntities.mapRoot.Invoke("order");
        }
        else if (mCurState == TranStates.DECORATE_3)
        {
            wait = "dec_flowerbed";
            fantom = PlayerEntities.mapRoot.Invoke("CreateEntity", wait, PlayerEntities.assignID);
            Landmark.instance.zeroSlots[1].takePlace(fantom, 0);
        }
        else
        {
            wait = "sh_bakery";
            fantom = PlayerEntities.mapRoot.Invoke("CreateEntity", wait, PlayerEntities.assignID);
            Landmark.instance.zeroSlots[0].takePlace(fantom, 0);
        }

        fantom.SetMember("alpha", 0.4f);
        if (mCurState != TranStates.BUILDMOVE_1)
            CameraMovie.centerOn(fantom);

        // While the camera is moving, the hand is deferred and cameraCall shows it later.
        if (!CameraMovie.moveVP)
            setHand(true);
        else
            cameraWait = true;
    }
    /// <summary>
    /// Shows the hand with reset only when fantomize or setHand deferred it while the camera was
    /// moving.
    /// </summary>
    public static void cameraCall()
    {
        if (cameraWait)
            setHand(true);
    }
    /// <summary>
    /// Builds the list of hand targets for a hits or buy step, copies it into handyData and starts
    /// the hand animation. The first entry is usually a menu or shop item; the others are screen
    /// positions of map entities from falseMark. With reset true each target is enabled and
    /// callCounter is zeroed; with reset false progress is kept.
    /// </summary>
    static void setHand(bool reset = true)
    {
        // Hides both pointers and sets cameraWait, so cameraCall can build the hand once the
        // camera stops.
        if (CameraMovie.moveVP)
        {
            arrowMap.Invoke("hide");
            arrowFace.Invoke("hide");
            cameraWait = true;
            return;
        }
        cameraWait = false;
        var list = new List<Value>();

        if (mCurState == TranStates.HARVEST_2 || mCurState == TranStates.SEED_2)
        {
            list.Add(GUID.seedMenu.Invoke("getItem", 0));
            var ent = PlayerEntities.getAllClip("gb_empty", -2);
            // HARVEST_2 leaves out the last gb_empty clip, so one bed fewer counts toward
            // callNedded than in SEED_2.
            if (mCurState == TranStates.HARVEST_2)
                ent.RemoveAt(ent.Count - 1);

            for (int i = 0; i < ent.Count; i++)
                list.Add(falseMark(ent[i], reset));
        }
        else if (mCurState == TranStates.BUILDMOVE_1)
        {
            // Three entries: two marks on the last bed and one on the ghost, whose mark is made
            // without reset so the ghost stays as it is; the bed also becomes activeClip.
            var ent = PlayerEntities.getAllClip("gb_empty", -2);
            list.Add(falseMark(ent[ent.Count - 1], reset));
            list[0].SetMember("state", "hand_hold");

            list.Add(falseMark(ent[ent.Count - 1], reset));
            activeClip = ent[ent.Count - 1];

            list.Add(falseMark(fantom, false));
        }
        else if (mCurState == TranStates.PETHARVEST_2 || mCurState == TranStates.PETFEED_2)
        {
            list.Add(GUID.seedMenu.Invoke("getItem", 0));
            var ent = PlayerEntities.getAllClip("an_chicken", -2);
            for (int i = 0; i < ent.Count; i++)
                list.Add(falseMark(ent[i], reset));
        }
        else if (mCurState == TranStates.BAKE_2)
        {
            list.Add(GUID.seedMenu.Invoke("getItem", 0));
            list.Add(GUID.taskMenu.GetMember("TaskItemMain"));
            // BAKE_2 re-enables the seed item that BOOSTBAKE_2 disabled, whatever reset is.
            GUID.seedMenu.Invoke("getItem", 0).SetMember("enabled", true);
        }
        else if (mCurState == TranStates.CUT_2)
        {
            list.Add(GUID.seedMenu.Invoke("getItem", 0));
            list.Add(falseMark(PlayerEntities.getSingleClip("tr_palm", 0), reset));
        }
        else if (mCurState == TranStates.MOBFEED_2)
        {
            // Targets the items-panel icon for the first asker's wanted good and that asker's
            // position.
            list.Add(PlayerItems.visuals.Invoke("getItemByIcon",
                Items.GetItemType(Mobs.askers[0].goodNeeded).iconID));
            list.Add(falseMark(Mobs.askers[0].Visuals, reset));
            for (int i = 1; i < Mobs.askers.Count; i++)
                PlayerItems.visuals.Invoke("getItemByIcon",
                    Items.GetItemType(Mobs.askers[0].goodNeeded).iconID).SetMember("focused", true);
        }
        else if (mCurState == TranStates.SHOPTRADE_1)
        {
            // Unlocks the bread item that SHOPHIRE_2 locked, so it can be dragged to the shop's
            // TaskItem1.
            PlayerItems.items["bread"].visuals.SetMember("lock", false);
            list.Add(PlayerItems.visuals.Invoke("getItemByIcon", Items.GetItemType("bread").iconID));
            list.Add(GUID.shopMenu.GetMember("TaskItem1"));
        }
        else if (mCurState == TranStates.GARBAGE_2)
        {
            list.Add(GUID.seedMenu.Invoke("getItem", 0));
            list.Add(falseMark(PlayerEntities.getSingleClip("tr_trash", -2), reset));
        }
        else if (mCurState == TranStates.PETBUY_3)
        {
            // Animal purchases create no ghost; the setter checks for the an_ prefix to avoid
            // destroying one.
            wait = "an_chicken";
            list.Add(Shop.visuals.Invoke("getItemByIcon", Entities.GetEntityPrefab(wait).iconID));
            list.Add(falseMark(PlayerEntities.getSingleClip("nst_coop", -2), reset));
        }
        else if (mCurState == TranStates.BUILD_3 || mCurState == TranStates.DECORATE_3 || mCurState == TranStates.SHOPBUILD_3)
        {
            // wait was set by fantomize, so the shop icon matches the ghost's entity.
            list.Add(Shop.visuals.Invoke("getItemByIcon", Entities.GetEntityPrefab(wait).iconID));
            list.Add(falseMark(fantom, false));
        }

        // Resizes the array to the list length; existing elements are reused and only undefined
        // slots get a new Object.
        handyData.SetArraySize((uint)list.Count);
        for (int i = 0; i < list.Count; i++)
        {
            if (handyData.GetElement((uint)i).IsUndefined())
                handyData.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));

            handyData.GetElement((uint)i).SetMember("target", list[i]);
            if (reset)
                list[i].SetMember("enabled", true);
        }

        // For the move step the first target shows a held hand and waits, and the second shows the
        // drop gesture.
        if (mCurState == TranStates.BUILDMOVE_1)
        {
            handyData.GetElement(0).SetMember("state", "hand_hold");
            handyData.GetElement(0).SetMember("wait", true);
            handyData.GetElement(1).SetMember("state", "hand_garden");
            handyData.GetElement(1).SetMember("wait", false);

        }

        // MOBFEED_2 needs one hit per asker, for example two mobs give callNedded 2; other steps
        // need one hit per entry after the first, for example CUT_2 with seed item and palm gives
        // 1.
        if (mCurState == TranStates.MOBFEED_2)
        {
            callNedded = Mobs.askers.Count;
            for (int i = 1; i < callNedded; i++)
                PlayerItems.visuals.Invoke("getItemByIcon",
                    Items.GetItemType(Mobs.askers[i].goodNeeded).iconID).SetMember("focused", true);
        }
        else
            callNedded = list.Count - 1;

        if (reset) callCounter = 0;
        arrowMap.Invoke("hide");
        arrowFace.Invoke("handStart");
    }
    /// <summary>
    /// Returns a plain object holding the target's screen coordinates at the moment of the call; it
    /// does not follow the clip afterwards. With reset true it also enables the target clip.
    /// </summary>
    static Value falseMark(Value target, bool reset = false)
    {
        var vec = MainMC.getScreenCoords(target);
        var val = InterfaceMC.instance.CreateObject("Object");
        val.SetMember("x", vec.x);
        val.SetMember("y", vec.y);
        if (reset)
            target.SetMember("enabled", true);

        return val;
    }
    /// <summary>
    /// Chooses activeClip for a point step. Map targets keep flgOk true, so the camera centres on
    /// them and arrowMap points at them; UI targets use arrowFace instead and set flgOk false. Shop
    /// tabs set isDisabled so they play their disabled frame.
    /// </summary>
    static void setArrow()
    {
        bool flgOk = true, isDisabled = false;

        if (mCurState == TranStates.HARVEST_1 || mCurState == TranStates.SEED_1)
            activeClip = PlayerEntities.getSingleClip("gb_empty", -2);
        else if (mCurState == TranStates.BOOSTBAKE_1 || mCurState == TranStates.BAKECOLLECT ||
            mCurState == TranStates.BAKE_1 || mCurState == TranStates.DONUTCOLLECT)
        {
            activeClip = PlayerEntities.getSingleClip("pro_pech", -2);
            // For DONUTCOLLECT the oven entity's timer is set to the current clock time.
            if (mCurState == TranStates.DONUTCOLLECT)
            {
                int id = activeClip.GetMember("objectID").GetInt();
                ((Entity)PlayerEntities.GetByID(id)).currentTimer = Clocks.time;
            }
        }
        else if (mCurState == TranStates.BOOSTBAKE_2)
        {
            activeClip = GUID.taskMenu.GetMember("btnBoost2");
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            // The seed item stays disabled until BAKE_2 enables it again in setHand.
            GUID.seedMenu.Invoke("getItem", 0).SetMember("enabled", false);
            flgOk = false;
        }
        else if (mCurState == TranStates.PETHARVEST_1 || mCurState == TranStates.PETFEED_1)
            activeClip = PlayerEntities.getSingleClip("nst_coop", -2);
        else if (mCurState == TranStates.PETBUY_1 || mCurState == TranStates.BUILD_1 ||
            mCurState == TranStates.SHOPBUILD_1 || mCurState == TranStates.DECORATE_1)
        {
            activeClip = Shop.visuals.GetMember("btnShop");
            arrowFace.Invoke("point", activeClip, OrArrow.left.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.PETBUY_2)
        {
            activeClip = Shop.visuals.GetMember("Tab2");
            isDisabled = true;
            arrowFace.Invoke("point", activeClip, OrArrow.left.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.BUILD_2)
        {
            activeClip = Shop.visuals.GetMember("Tab3");
            isDisabled = true;
            arrowFace.Invoke("point", activeClip, OrArrow.left.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.BOOSTBUILD_1)
            activeClip = PlayerEntities.getSingleClip("pro_feed", -2);
        else if (mCurState == TranStates.BOOSTBUILD_2)
        {
            activeClip = GUID.timerMenu.GetMember("btnBoost2");
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.HOTELUP_1)
        {
            // The host is created only once; later visits reuse it and just reposition it.
            if (host == null)
            {
                host = new EntityBase();
                host.ID = PlayerEntities.assignID;
                host.Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", Mobs.instance.hostName, host.ID);
                host.Visuals.SetMember("enabled", false);
                host.WhoAmI = EntityTypes.SHIP;
            }

            host.name = "kid";
            // Placed 120 px to the right of the second-to-last arrival trail point, which is also
            // where HOTELUP_3 starts its walk.
            host.pos = Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2];
            host.pos.x += 120f;
            host.Visuals.Invoke("moveTo", (int)host.pos.x, (int)host.pos.y, 0);
            host.Visuals.Invoke("playAnim", "stay", false);

            PlayerEntities.cityRoot.Invoke("order");
            PlayerEntities.hotelBlock.SetMember("enabled", true);
            // Every wild entity is disabled while the hotel step is shown.
            for (int i = 0; i < PlayerEntities.instance.wildEntities.Count; i++)
                PlayerEntities.instance.wildEntities[i].Visuals.SetMember("enabled", false);
            activeClip = PlayerEntities.premade[(int)premadeObject.Hotel];
        }
        else if (mCurState == TranStates.HOTELUP_2)
        {
            if (host != null) host.Visuals.Invoke("playAnim", "eat", false);

            activeClip = GUID.hotelMenu.GetMember("okButton");
            GUID.hotelMenu.GetMember("closeButton").SetMember("enabled", false);
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.DECORATE_2)
        {
            activeClip = Shop.visuals.GetMember("Tab5");
            isDisabled = true;
            arrowFace.Invoke("point", activeClip, OrArrow.left.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.DECORATE_4)
            activeClip = PlayerEntities.getSingleClip("dec_flowerbed", -2);
        else if (mCurState == TranStates.DECORATE_5)
        {
            activeClip = GUID.repairMenu.GetMember("okButton");
            GUID.repairMenu.GetMember("closeButton").SetMember("enabled", false);
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.HARBOR_1)
        {
            activeClip = PlayerEntities.premade[(int)premadeObject.Port];
            // Shows the port bubble; leaving HARBOR_1 in the setter clears it with -1.
            PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", 3, 1);
        }
        else if (mCurState == TranStates.SHOPBUILD_2)
        {
            activeClip = Shop.visuals.GetMember("Tab4");
            isDisabled = true;
            arrowFace.Invoke("point", activeClip, OrArrow.left.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.CUT_1)
            activeClip = PlayerEntities.getSingleClip("tr_palm", 0);
        else if (mCurState == TranStates.MOBFEED_1)
        {
            // Makes sure one donut and one coconut exist, matching the goods the two tutorial mobs
            // ask for.
            if (PlayerItems.itemCount("donut") == 0)
                PlayerItems.AddItem("donut", 1);
            if (PlayerItems.itemCount("coconut") == 0)
                PlayerItems.AddItem("coconut", 1);

            // Spawns two tutorial mobs at parks 0_l and 0_r, placed in cell units times cSize, for
            // example (4, 6.5) cells for the donut asker; both are added to mobList and askers so
            // MOBFEED_2 can target them.
            Mobs.decoSpawn = true;
            var mob = new SingleMob(false, string.Empty);
            mob.curPos = new Vector2(0, 3);
            mob.myShop = 0;
            mob.goodNeeded = "donut";
            mob.myPark = "0_l";
            Mobs.takenParks.Add(mob.myPark);
            Landmark.rootNests[0].Invoke("addIsoChild", mob.Visuals);
            mob.Visuals.Invoke("moveTo", (int)(4f * Entities.cSize), (int)(6.5f * Entities.cSize), 0);
            mob.pos = new Vector2(4f * Entities.cSize, 6.5f * Entities.cSize);
            mob.tradeReady = true;
            Mobs.instance.mobList.Add(mob);
            Mobs.askers.Add(mob);

            mob = new SingleMob(false, string.Empty);
            mob.curPos = new Vector2(0, 3);
            mob.myShop = 0;
            mob.goodNeeded = "coconut";
            mob.myPark = "0_r";
            Mobs.takenParks.Add(mob.myPark);
            Landmark.rootNests[0].Invoke("addIsoChild", mob.Visuals);
            mob.Visuals.Invoke("moveTo", (int)(4.75f * Entities.cSize), (int)(5.75f * Entities.cSize), 0);
            mob.pos = new Vector2(4.75f * Entities.cSize, 5.75f * Entities.cSize);
            mob.tradeReady = true;
            Mobs.instance.mobList.Add(mob);
            Mobs.askers.Add(mob);

            activeClip = Mobs.askers[0].Visuals;
        }
        else if (mCurState == TranStates.COCONUT_1)
        {
            PlayerEntities.wildBlocks[2].SetMember("enabled", true);
            activeClip = PlayerEntities.getSingleClip("tr_palm", 2);
        }
        else if (mCurState == TranStates.COCONUT_2)
            activeClip = PlayerEntities.getSingleClip("tr_palm_double", 2);
        else if (mCurState == TranStates.GARBAGE_1)
        {
            // Creates a trash plant only if none exists, 7 cells below the first block root and
            // initialised with cell (5 + rootX / cSize, 7 + rootY / cSize); for example a root at
            // (0, 0) gives cell (5, 7).
            if (PlayerEntities.getSingleCount("tr_trash") == 0)
            {
                var plant = ((Plant)Entities.GetEntityPrefab("tr_trash")).GetClone();
                plant.pos = new Vector2(Landmark.instance.blockRoots[0].x,
                    Landmark.instance.blockRoots[0].y + Entities.cSize * 7);
                plant.init(PlayerEntities.assignID, (int)(5 + Landmark.instance.blockRoots[0].x / Entities.cSize),
                    (int)(7 + Landmark.instance.blockRoots[0].y / Entities.cSize));
                PlayerEntities.register(plant.Visuals);
                PlayerEntities.instance.plantEntities.Add(plant);
                activeClip = plant.Visuals;
                GUID.playTourist(true);
            }
            else
                activeClip = PlayerEntities.getSingleClip("tr_trash", -2);
        }
        else if (mCurState == TranStates.SHOPHIRE_1)
        {
            Landmark.rootNests[0].SetMember("enabled", true);
            activeClip = PlayerEntities.getSingleClip("sh_bakery", -2);
        }
        else if (mCurState == TranStates.SHOPHIRE_2)
        {
            activeClip = GUID.shopMenu.GetMember("friendItem");
            GUID.shopMenu.GetMember("okButton").SetMember("enabled", false);
            GUID.shopMenu.GetMember("closeButton").SetMember("enabled", false);
            // Locks bread during the hire steps; SHOPTRADE_1 unlocks it.
            PlayerItems.items["bread"].visuals.SetMember("lock", true);
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.SHOPHIRE_3)
        {
            activeClip = GUID.friendMenu.Invoke("getItem", 0);
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }
        else if (mCurState == TranStates.SHOPTRADE_2)
        {
            activeClip = GUID.shopMenu.GetMember("okButton");
            // Re-enables the okButton that SHOPHIRE_2 disabled, since this step points at it.
            GUID.shopMenu.GetMember("okButton").SetMember("enabled", true);
            arrowFace.Invoke("point", activeClip, OrArrow.up.ToString());
            flgOk = false;
        }

        // Every point step enables its target; the setter disables it again when the step is left.
        activeClip.SetMember("enabled", true);
        if (flgOk)
        {
            arrowFace.Invoke("hide");
            CameraMovie.centerOn(activeClip);
            arrowMap.Invoke("point", activeClip, OrArrow.up.ToString());
        }
        else
        {
            arrowMap.Invoke("hide");
            if (isDisabled)
                activeClip.Invoke("gotoAndPlay", "disabled");
        }
    }

    public static TranStates currentState
    {
        get { return mCurState; }
        // Order matters: NONE, HELLO_1 and END_TRANING return early with no teardown. Otherwise
        // the old step is torn down using mCurState, the window is updated, the new value is
        // stored, and only then is the new step set up and saved.
        set
        {
            if (value == TranStates.NONE)
            {
                mCurState = TranStates.NONE;
                return;
            }
            else if (value == TranStates.HELLO_1)
            {
                mCurState = TranStates.HELLO_1;
                // Centres the camera on the waiting ship at once and starts the harbor cinematic.
                CameraMovie.quickCenter(Harbor.instance.shipStay);
                Harbor.cinematicInit();
                return;
            }
            else if (value == TranStates.END_TRANING)
            {
                // Finishing the tutorial re-enables UI, map, buttons, premade buildings, nests and
                // entities, clears the saved step, grants 20 experience and saves at once.
                MainMC.lastTap = -1;
                window.Invoke("close");
                arrowMap.Invoke("hide");
                arrowFace.Invoke("hide");

                // The next ship is due at fifteen harbor waits from now, for example wait 60 gives
                // Clocks.time + 900.
                Harbor.nextShip = Clocks.time + Harbor.instance.wait * 15;
                isActive = false;
                GUID.UIroot.SetMember("enabled", true);
                PlayerEntities.mapRoot.SetMember("enabled", true);
                PlayerEntities.cityRoot.SetMember("enabled", true);
                CameraMovie.scrollEnabled = true;
                mCurState = TranStates.NONE;
                Player.savedTraning = TranStates.NONE;
                Player.needResave = true;
                StoryList.checkActive();
                Player.AddExperience(20);

                GUID.timerMenu.GetMember("btnBoost").SetMember("enabled", true);
                GUID.timerMenu.GetMember("btnBoost2").SetMember("enabled", true);
                GUID.taskMenu.GetMember("btnBoost").SetMember("enabled", true);
                GUID.taskMenu.GetMember("btnBoost2").SetMember("enabled", true);
                GUID.repairMenu.GetMember("okButton").SetMember("enabled", true);
                GUID.repairMenu.GetMember("closeButton").SetMember("enabled", true);
                GUID.hotelMenu.GetMember("okButton").SetMember("enabled", true);
                GUID.hotelMenu.GetMember("closeButton").SetMember("enabled", true);
                GUID.shopMenu.GetMember("okButton").SetMember("enabled", true);
                GUID.shopMenu.GetMember("closeButton").SetMember("enabled", true);
                GUID.levelUp.GetMember("fbButton").SetMember("enabled", true);
                GUID.levelUp.GetMember("fbButton").SetMember("alpha", 1);

                PlayerEntities.premade[(int)premadeObject.Hotel].SetMember("enabled", true);
                PlayerEntities.premade[(int)premadeObject.Port].SetMember("enabled", true);
                PlayerEntities.premade[(int)premadeObject.Ship].SetMember("enabled", true);
                // Hoteldec is turned off, unlike the other premade objects.
                PlayerEntities.premade[(int)premadeObject.Hoteldec].SetMember("enabled", false);

                Mobs.decoSpawn = false;
                PlayerEntities.hotelBlock.SetMember("enabled", true);
                for (int i = 0; i < Landmark.rootNests.Count; i++)
                    Landmark.rootNests[i].SetMember("enabled", true);
                for (int i = 0; i < PlayerEntities.instance.tradeEntities.Count; i++)
                    PlayerEntities.instance.tradeEntities[i].Visuals.SetMember("enabled", true);
                for (int i = 0; i < PlayerEntities.instance.decorEntities.Count; i++)
                    PlayerEntities.instance.decorEntities[i].Visuals.SetMember("enabled", true);
                for (int i = 0; i < Mobs.instance.mobList.Count; i++)
                    Mobs.instance.mobList[i].Visuals.SetMember("enabled", true);
                PlayerEntities.disableWilds();

                Profile.instance.SaveNow();
                GUID.UIroot.Invoke("closeAllWindows");
                PlayerItems.visuals.Invoke("close");
                GUID.toAlert(-1);
                return;
            }
            else if (value == TranStates.HOTELUP_3 && host != null)
            {
                host.name = "kid";
                host.WhoAmI = EntityTypes.SHIP;
                host.pos = Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2];
                host.pos.x += 120f;
                host.Visuals.Invoke("playAnim", "moveLeft", true);
                var t = new List<Vector2>();
                t.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2]);
                t.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 1]);

                MovementHandler.movers.Add(new SingleMover(host, t, false));
            }

            if (mCurState == TranStates.HARBOR_1)
                PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", -1, 1);
            else if (mCurState == TranStates.DECORATE_7)
            {
                var val = PlayerEntities.getSingleClip("dec_flowerbed", -2);
                if (val != null && !val.IsNull())
                    val.SetMember("enabled", false);
            }
            // While GARBAGE_1 is current and the seed menu is closed, the change is ignored and
            // the step stays as it was.
            if (!GUID.seedMenu.GetMember("isOpen").GetBool() && mCurState == TranStates.GARBAGE_1)
                return;

            // Leaving a hits or buy step disables all hand targets, empties handyData, hides the
            // hand and disables the map root.
            if (types[mCurState] == WaitFor.hits || types[mCurState] == WaitFor.buy)
            {
                if (types[mCurState] == WaitFor.hits)
                {
                    GUID.UIroot.Invoke("notDrag");
                    PlayerEntities.mapRoot.Invoke("stopItemDrag");
                }
                int cnt = handyData.GetArraySize();
                for (int i = 0; i < cnt; i++)
                    handyData.GetElement((uint)i).SetMember("enabled", false);

                if (types[mCurState] == WaitFor.buy)
                {
                    // Buy steps for animals (wait starting with an_) made no ghost, so only other
                    // ghosts are destroyed.
                    if (!wait.StartsWith("an_"))
                    {
                        PlayerEntities.mapRoot.Invoke("DestroyEntity", fantom);
                        fantom = null;
                    }
                    wait = string.Empty;
                }
                handyData.SetArraySize(0);
                arrowFace.Invoke("hide");
                PlayerEntities.mapRoot.SetMember("enabled", false);
            }
            else if (types[mCurState] == WaitFor.point && activeClip != null && !activeClip.IsNull())
                activeClip.SetMember("enabled", false);

            // The window reopens when a levelup step ends, since it was closed for the level-up,
            // or when HELLO_2 starts.
            if (types[mCurState] == WaitFor.levelup || value == TranStates.HELLO_2)
                window.Invoke("open");

            // Also uses the new value: self steps and BAKECOLLECT start with every window closed.
            if (types[value] == WaitFor.self || value == TranStates.BAKECOLLECT)
                GUID.UIroot.Invoke("closeAllWindows");

            // blButton is visible only in self steps, and it is changed only when the step kind
            // switches between self and non-self.
            if ((types[mCurState] == WaitFor.self) != (types[value] == WaitFor.self))
                window.SetMember("blButton", types[value] == WaitFor.self);

            mCurState = value;
            // The text key is ttr_ plus the enum name, for example ttr_HARVEST_1.
            window.GetMember("txtText").SetMember("text", Language.GetValue("ttr_" + mCurState.ToString()));
            window.GetMember("txtButton").SetMember("text", Language.GetValue("fc_next"));

            if (types[mCurState] == WaitFor.point)
                setArrow();
            else if (types[mCurState] == WaitFor.hits || types[mCurState] == WaitFor.buy)
            {
                // Placement steps show a ghost first; fantomize then shows the hand.
                if (mCurState == TranStates.BUILDMOVE_1 || mCurState == TranStates.BUILD_3 ||
                    mCurState == TranStates.DECORATE_3 || mCurState == TranStates.SHOPBUILD_3)
                    fantomize();
                else
                    setHand(true);
            }
            else if (types[mCurState] == WaitFor.self || types[mCurState] == WaitFor.cinematic)
            {
                arrowMap.Invoke("hide");
                arrowFace.Invoke("hide");
                if (mCurState == TranStates.HARBOR_3)
                    CameraMovie.centerOn(PlayerEntities.premade[(int)premadeObject.Hotel]);
            }
            else if (types[mCurState] == WaitFor.levelup)
            {
                var stateName = mCurState.ToString();
                // Reads the target level from the name's last character, for example LEVEL_3 gives
                // 3, so only single-digit suffixes work.
                if (Player.instance.level < int.Parse(stateName.Substring(stateName.Length - 1)))
                {
                    window.Invoke("close");
                    arrowMap.Invoke("hide");
                    arrowFace.Invoke("hide");
                    GUID.UIroot.Invoke("closeAllWindows");

                    // Adds the experience still missing to reach 50, plus PlayerItems.expHid; for
                    // example exp 30 gives 20 + expHid. The level-up window's close and ok buttons
                    // are focused and its fb button hidden.
                    Player.AddExperience(50 - Player.instance.exp + PlayerItems.expHid);
                    GUID.levelUp.GetMember("closeButton").SetMember("focused", true);
                    GUID.levelUp.GetMember("okButton").SetMember("focused", true);
                    GUID.levelUp.GetMember("fbButton").SetMember("enabled", false);
                    GUID.levelUp.GetMember("fbButton").SetMember("alpha", 0);
                }
                else
                {
                    // When the player already has the level, the step is skipped by a nested set;
                    // that nested call does the saving, so this one returns.
                    currentState++;
                    return;
                }
            }
            updateForSave();
            CameraMovie.scrollEnabled = false;
        }
    }
    /// <summary>
    /// Finds the step to store as progress: from the current step it moves forward past self and
    /// cinematic steps until one is in saveStates or has another type. It stores only if that step
    /// is listed, mapping END_TRANING to NONE. A point step not in the list, such as BOOSTBAKE_2,
    /// stores nothing.
    /// </summary>
    static void updateForSave()
    {
        if (!isActive || saveStates == null || types == null) return;

        var state = mCurState;
        // Ends at END_TRANING at the latest, since it is a self step that is listed in saveStates.
        while (types[state] == WaitFor.self || types[state] == WaitFor.cinematic)
        {
            if (saveStates.Contains(state))
                break;
            state++;
        }

        if (saveStates.Contains(state))
        {
            Player.savedTraning = state;
            if (Player.savedTraning == TranStates.END_TRANING)
                Player.savedTraning = TranStates.NONE;
            Player.needResave = true;

            // The step just before in enum order blocked saving while it ran, so the progress is
            // written now rather than waiting.
            if (criticalStates.Contains(mCurState - 1))
                Profile.instance.SaveNow();
        }
    }
    /// <summary>
    /// True while the current step is critical, so no save runs in the middle of it; false when the
    /// tutorial is inactive.
    /// </summary>
    public static bool lockSave()
    {
        if (!isActive || criticalStates == null) return false;

        return criticalStates.Contains(mCurState);
    }
    /// <summary>
    /// Blocks clicks in every step except point steps while the tutorial runs.
    /// </summary>
    public static bool lockClick()
    {
        return isActive && types[mCurState] != WaitFor.point;
    }
    /// <summary>
    /// Blocks building unless the current step is a buy step and the entity name equals wait; never
    /// blocks when inactive.
    /// </summary>
    public static bool lockBuild(string eName)
    {
        return isActive && (types[mCurState] != WaitFor.buy || eName != wait);
    }
    /// <summary>
    /// Starts or continues the tutorial from Player.savedTraning; with NONE nothing happens. It
    /// builds the tables, marks the tutorial active, disables the UI root and map, enables the
    /// first nest and stops scrolling, then enters the saved step through the setter.
    /// </summary>
    public static void Resume()
    {
        if (Player.savedTraning == TranStates.NONE)
            return;

        initTraning();
        isActive = true;
        GUID.UIroot.SetMember("enabled", false);
        PlayerEntities.mapRoot.SetMember("enabled", false);
        Landmark.rootNests[0].SetMember("enabled", true);
        CameraMovie.scrollEnabled = false;

        // HELLO_1 starts its own cinematic in the setter; later steps restore the harbor state
        // instead and open the window, except levelup steps, which open it only when they end.
        if (Player.savedTraning != TranStates.HELLO_1)
        {
            Harbor.cinematicResume();
            if (types[Player.savedTraning] != WaitFor.levelup)
                window.Invoke("open");
        }
        currentState = Player.savedTraning;
    }
}
