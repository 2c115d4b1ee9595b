/*
 * Drives every Scaleform-based game window from static state: it holds handles to window movie
 * clips, fills their text fields and dataProvider arrays from game data, and opens or updates
 * them. initPartial must run first to store the root and load category icons; initFinal then looks
 * up each window, pre-sizes fixed lists and sets ready, which every later method checks before
 * touching the UI. The to* methods build one window each. The NA windows record a pending ruby
 * purchase in lastNA, NAprice, NAtarget, NAitems, NAstate and NAplace, and buyAndRetry later
 * settles it. repID and needed carry upgrade targets and missing items from the repair and hotel
 * windows to the NA window and to buyAndRetry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUID
{
    /// <summary>
    /// Set by initFinal once every window handle is fetched; until then each public window method
    /// returns at once, so calls made before initialisation are silently dropped.
    /// </summary>
    public static bool ready = false;

    public static Scaleform.Value UIroot;
    public static Scaleform.Value seedMenu;
    public static Scaleform.Value taskMenu;
    /// <summary>
    /// Cached open state of the task window, refreshed from the UI by checkWindows and set or
    /// cleared by the methods that open or close that window.
    /// </summary>
    public static bool taskMenuOn = false;
    public static Scaleform.Value shopMenu;
    public static Scaleform.Value friendMenu;
    public static Scaleform.Value timerMenu;
    /// <summary>
    /// Cached open state of the timer window; kept in step the same way as taskMenuOn.
    /// </summary>
    public static bool timerMenuOn = false;
    public static Scaleform.Value repairMenu;

    public static Scaleform.Value questMenu;
    public static Scaleform.Value questButs;

    public static Scaleform.Value levelUp;
    public static Scaleform.Value expBar;

    public static Scaleform.Value NAWind;
    public static Scaleform.Value hintMenu;
    public static Scaleform.Value hotelMenu;
    public static Scaleform.Value bankMenu;
    public static Scaleform.Value terrMenu;
    public static Scaleform.Value portMenu;
    public static Scaleform.Value settingsMenu;

    public static Scaleform.Value storBar;
    /// <summary>
    /// Mirrors the storage window's isOpen flag, read in checkWindows; playStorage does nothing
    /// while it is true.
    /// </summary>
    public static bool storageOn = false;
    public static Scaleform.Value exitMenu;
    public static Scaleform.Value starMenu;
    public static Scaleform.Value lastSeedMenu;
    public static Scaleform.Value inviteMenu;
    public static Scaleform.Value bonusMenu;
    public static Scaleform.Value alertMenu;

    /// <summary>
    /// Items still missing for the upgrade shown in the repair or hotel window, keyed by item
    /// iconID and holding the missing count. It is cleared and refilled each time one of those
    /// windows is built, and buyAndRetry reads it for the grade and fullgrade purchases. Because
    /// entries are added with Dictionary.Add, two required items with the same iconID would throw.
    /// </summary>
    public static Dictionary<int, ItemStack> needed = new Dictionary<int, ItemStack>();
    /// <summary>
    /// Target of the current upgrade window: -2 for the hotel, -1 for storage, a car ID, a decor
    /// entity ID, or 0 once a car is at its last level. toShopMenu also sets it to the car or shop
    /// ID. toNAWindow() and buyAndRetry branch on it in that order.
    /// </summary>
    public static int repID = 0;

    /// <summary>
    /// Remembers whether toTerr last showed the town variant (true) or the farm variant (false).
    /// </summary>
    public static bool lastTerrMode = false;
    /// <summary>
    /// Remembers the mode toFriendMenu last sorted by: true for by works, false for by level.
    /// </summary>
    public static bool lastFriendCall = false;

    /// <summary>
    /// True while the small storage bar is shown; it stops playStorage from invoking open again on
    /// every call.
    /// </summary>
    public static bool smallStorage = false;
    /// <summary>
    /// True once the tourist counter icon has been set, so playTourist sets the icon only on its
    /// first call after a reset.
    /// </summary>
    public static bool smallTourist = false;

    /// <summary>
    /// Starts true; only the lastseed branch of buyAndRetry clears it, just before starting the
    /// job.
    /// </summary>
    public static bool seedLock = true;

    /// <summary>
    /// Category ID returned by the UI for "autoSmall", read once in initPartial.
    /// </summary>
    public static int carKey;
    /// <summary>
    /// Category ID returned by the UI for "fieldsReady", read once in initPartial.
    /// </summary>
    public static int gbKey;

    /// <summary>
    /// Kind of purchase the NA window is currently offering; buyAndRetry picks its branch from this
    /// value.
    /// </summary>
    public static NAType lastNA;
    /// <summary>
    /// Entity the pending NA purchase applies to; buyAndRetry casts it to Entity, Petholder or
    /// Plant depending on lastNA.
    /// </summary>
    public static EntityBase NAtarget;
    /// <summary>
    /// Missing items for a craft purchase; buyAndRetry adds each stack to the player's items after
    /// charging rubies.
    /// </summary>
    public static ItemStack[] NAitems;
    /// <summary>
    /// String payload of the pending purchase: the state to start for craft and lastseed, the
    /// entity name for build, the item name for food.
    /// </summary>
    public static string NAstate;
    /// <summary>
    /// Map cell chosen for a build purchase; buyAndRetry moves the newly created entity there.
    /// </summary>
    public static Vector2 NAplace;
    /// <summary>
    /// Last garden bed, factory or animal that opened the seed menu; null when the menu was opened
    /// by any other kind of entity.
    /// </summary>
    public static Entity lastSeeder;
    /// <summary>
    /// Ruby cost of the pending purchase as shown on the NA window button; most buyAndRetry
    /// branches charge exactly this value.
    /// </summary>
    public static int NAprice;

    //Init
    public static void initPartial(Scaleform.Value root)
    {
        // The root must be stored before anything else here, because every later call, including
        // the icon setup below, goes through it.
        UIroot = root;
        // Closes any window left open so the session starts with a clean screen.
        UIroot.Invoke("closeAllWindows");
        // Asks the UI for the category IDs of three item groups and passes them to Items, so item
        // icons resolve against the IDs the movie actually uses.
        Items.initIcons(UIroot.Invoke("getCategoryID", "resources").GetInt(), UIroot.Invoke("getCategoryID", "goods").GetInt(), UIroot.Invoke("getCategoryID", "instruments").GetInt());
        carKey = UIroot.Invoke("getCategoryID", "autoSmall").GetInt();
        gbKey = UIroot.Invoke("getCategoryID", "fieldsReady").GetInt();
        // Entity icons are set up after the item category IDs are known.
        Entities.initIcons();
    }

    /// <summary>
    /// Must run after initPartial, since it reads every window from UIroot. It pre-fills the bonus,
    /// task and shop lists, sets ready, and then runs the first refresh of the exp bar, friends
    /// list and settings.
    /// </summary>
    public static void initFinal()
    {
        //get windows
        expBar = UIroot.GetMember("ExpBarInstance");
        seedMenu = UIroot.GetMember("SeedMenuInstance");
        timerMenu = UIroot.GetMember("TimerInstance");
        repairMenu = UIroot.GetMember("RepairInstance");
        levelUp = UIroot.GetMember("LevelUpInstance");
        NAWind = UIroot.GetMember("RebuyInstance");
        hintMenu = UIroot.GetMember("HintInstance");
        hotelMenu = UIroot.GetMember("HotelInstance");
        bankMenu = UIroot.GetMember("BankInstance");
        terrMenu = UIroot.GetMember("TerrainInstance");
        portMenu = UIroot.GetMember("PortInstance");
        settingsMenu = UIroot.GetMember("SettingsInstance");
        friendMenu = UIroot.GetMember("FriendsInstance");
        storBar = UIroot.GetMember("StoreBarInstance");
        exitMenu = UIroot.GetMember("ExitInstance");
        starMenu = UIroot.GetMember("StarsInstance");
        lastSeedMenu = UIroot.GetMember("LastSeedInstance");
        inviteMenu = UIroot.GetMember("InviteInstance");
        alertMenu = UIroot.GetMember("NoticeInstance");

        bonusMenu = UIroot.GetMember("BonusInstance");
        // The bonus list gets one empty object per entry in Player.instance.bunusDays; toBonus
        // later fills these slots in place.
        Scaleform.Value bonuses = bonusMenu.GetMember("dataProvider");
        bonuses.SetArraySize((uint)Player.instance.bunusDays.Length);
        for (uint i = 0; i < Player.instance.bunusDays.Length; i++)
        {
            bonuses.SetElement(i, InterfaceMC.instance.CreateObject("Object"));
        }

        questButs = UIroot.GetMember("QuestMenuInstance");
        // The quest button list is handed to StoryList, which fills it itself.
        StoryList.Visuals = questButs.GetMember("dataProvider");
        questMenu = UIroot.GetMember("QuestInstance");
        // Sets the quest window's timer icon frame once; toQuestWindow later only changes its
        // alpha.
        questMenu.GetMember("icoTimer").SetMember("numIcon", 4);
        
        taskMenu = UIroot.GetMember("TaskMenuInstance");
        // A negative objectID means no entity owns the task window yet, so the first toTaskMenu
        // call for any entity takes the open path instead of update.
        taskMenu.SetMember("objectID", -10);
        Scaleform.Value taskDrop = taskMenu.GetMember("dataProvider");
        // Seven fixed slots match toTaskMenu: slot 0 for the running job and slots 1 to 6 for
        // queued jobs. toTaskMenu reads these elements without creating them, so the size here
        // must stay at least seven.
        taskDrop.SetArraySize(7u);
        for (uint i = 0; i < 7; i++)
        {
            taskDrop.SetElement(i, InterfaceMC.instance.CreateObject("Object"));
        }

        shopMenu = UIroot.GetMember("CityShopInstance");
        Scaleform.Value shopDrop = shopMenu.GetMember("dataProvider");
        // Five slots set the most request rows toShopMenu can show, because it uses the current
        // array size as its limit.
        shopDrop.SetArraySize(5u);
        for (uint i = 0; i < 5; i++)
        {
            shopDrop.SetElement(i, InterfaceMC.instance.CreateObject("Object"));
        }

        // Gives Traning its tutorial window and two arrows; the map arrow comes from the main
        // movie rather than the interface root.
        Traning.window = UIroot.GetMember("TutorialInstance");
        Traning.arrowFace = UIroot.GetMember("ArrowInstance");
        Traning.arrowMap = MainMC.theMovie.Invoke("GetArrow");

        //instance inits
        ready = true;
        // ready is set before these calls so that the methods invoked next (playTourist,
        // toFriendMenu, toSettings, recountExpBar) pass their ready check; moving it lower would
        // make them return without drawing anything.
        Shop.init(UIroot.GetMember("ShopInstance"));

        PlayerItems.storageInit(UIroot.GetMember("StorageInstance"), UIroot.GetMember("MoneyRubyInstance"));
                
        // With no "tr_trash" entity the tourist counter is blanked; otherwise playTourist(true)
        // fills it and runs its animation.
        if (PlayerEntities.getSingleCount("tr_trash") == 0)
        {
            expBar.GetMember("imgMagic").SetMember("numIcon", 0);
            expBar.GetMember("txtMagic").SetMember("text", string.Empty);
        }
        else
        {
            playTourist(true);
        }

        // Empties the FPS counter text field.
        UIroot.GetMember("FPSCounter").SetMember("text", string.Empty);
        // Fills the friends list sorted by level, the default mode.
        toFriendMenu(false);
        toSettings();
        recountExpBar();
    }

    //Logic
    public static void checkWindows()
    {
        taskMenuOn = taskMenu.GetMember("isOpen").GetBool();
        timerMenuOn = timerMenu.GetMember("isOpen").GetBool();
        storageOn = PlayerItems.visuals.GetMember("isOpen").GetBool();
    }

    /// <summary>
    /// Shows the small storage bar only when the full storage window is closed. Each call pushes
    /// Clocks.storageHide to one second from now; the bar itself is opened only on the first call
    /// while smallStorage is false.
    /// </summary>
    public static void playStorage()
    {
        if (!ready || storageOn) return;
        if(!smallStorage) storBar.Invoke("open");
        Clocks.storageHide = Time.time + 1;
        smallStorage = true;
    }
    /// <summary>
    /// Shows the tourist count as walkers minus PlayerItems.tourHid, floored at zero, with the
    /// "tr_trash" count appended in red when there is any. Example: 12 walkers, 3 hidden and 2
    /// trash entities give "9(-2)"; with no trash it shows "9" in white.
    /// </summary>
    public static void playTourist(bool animate=true)
    {
        if (!ready) return;
        if (!smallTourist)
        {
            // The icon frame is set only on the first call after smallTourist is reset, not on
            // every refresh.
            expBar.GetMember("imgMagic").SetMember("numIcon", 5);
        }           
        int dump = PlayerEntities.getSingleCount("tr_trash");
        if (dump > 0)
        {
            expBar.GetMember("txtMagic").SetMember("text", Math.Max(0, Mobs.instance.walkers - PlayerItems.tourHid).ToString() + "(-" + dump + ")");
            expBar.GetMember("txtMagic").SetMember("color", 0xFF5555);
        }
        else
        {
            expBar.GetMember("txtMagic").SetMember("text", Math.Max(0, Mobs.instance.walkers - PlayerItems.tourHid).ToString());
            expBar.GetMember("txtMagic").SetMember("color", 0xFFFFFF);
        }
        if (animate) {expBar.Invoke("animMagic");}        
        // Each call pushes Clocks.touristHide two seconds ahead of the current time and marks the
        // counter as shown.
        Clocks.touristHide = Time.time + 2;
        smallTourist = true;
    }
    /// <summary>
    /// Refreshes level, experience label and progress from Player and PlayerLevels, then runs the
    /// star animation; this is the single path that redraws the exp bar.
    /// </summary>
    public static void recountExpBar()
    {
        if (!ready) return;
        expBar.GetMember("txtLevel").SetMember("text", Player.instance.level.ToString());
        expBar.GetMember("txtExp").SetMember("text", PlayerLevels.getLabel());
        expBar.SetMember("fltExp", PlayerLevels.getProgress());
        expBar.Invoke("animStar");
    }

    /// <summary>
    /// Timer window for an entity with a running state. It closes the task window first, then names
    /// the entry after what the state produces when the entity is busy and is not an animal, after
    /// the entity itself when it is broken or an animal, and leaves the name blank otherwise.
    /// </summary>
    public static void toTimerMenu(Entity ent)
    {
        if (!ready) { return; }
        taskMenu.Invoke("close");
        if (ent.currentState.type == StateType.BUSY && ent.WhoAmI != EntityTypes.ANIMAL)
        {
            // Reads dropItems[0], so a busy non-animal state must have at least one drop item.
            timerMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.currentState.stateDrop.dropItems[0].itemType));
        }
        else if (ent.currentState.type == StateType.BROKEN || ent.WhoAmI == EntityTypes.ANIMAL)
        {
            timerMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.name));
        }
        else
        {
            timerMenu.GetMember("txtName").SetMember("text", string.Empty);
        }
        // For animals the seed menu stays open beside the timer; every other entity closes it.
        if (ent.WhoAmI != EntityTypes.ANIMAL) { seedMenu.Invoke("close"); }
        // blMode turns on when the remaining time is at or below Entities.freeTime, measured
        // against Clocks.time.
        timerMenu.SetMember("blMode", ent.currentTimer - Clocks.time <= Entities.freeTime);
        timerMenu.GetMember("txtRuby").SetMember("text", ent.boostText());
        timerMenu.GetMember("txtTimer").SetMember("text", ent.timeToReady());
        timerMenu.SetMember("fltTimer", ent.percent);
        timerMenu.SetMember("objectID", ent.ID);
        timerMenuOn = true;
        // An already open window is updated in place; otherwise it is opened, so the window is
        // never opened twice.
        if (timerMenu.GetMember("isOpen").GetBool()) { timerMenu.Invoke("update"); }
        else { timerMenu.Invoke("open"); }
    }

    /// <summary>
    /// Timer window for a Plant, named after its fruit. It always invokes update rather than open.
    /// </summary>
    public static void toTimerMenu(Plant ent)
    {
        if (!ready) { return; }
        seedMenu.Invoke("close");
        timerMenu.SetMember("blMode", ent.currentTimer - Clocks.time <= Entities.freeTime);
        timerMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.fruitName));
        timerMenu.GetMember("txtRuby").SetMember("text", ent.boostText());
        timerMenu.GetMember("txtTimer").SetMember("text", ent.timeToReady());
        timerMenu.SetMember("fltTimer", ent.percent);
        timerMenu.SetMember("objectID", ent.ID);
        timerMenuOn = true;
        timerMenu.Invoke("update");
    }

    /// <summary>
    /// Timer window for a TownShop, using the shop's current job timer to decide blMode. It needs
    /// ent.currentJob to be set and, like the Plant overload, always invokes update.
    /// </summary>
    public static void toTimerMenu(TownShop ent)
    {
        if (!ready) { return; }
        timerMenu.SetMember("blMode", ent.currentJob.timer - Clocks.time <= Entities.freeTime);
        timerMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.name));
        timerMenu.GetMember("txtRuby").SetMember("text", ent.boostText());
        timerMenu.GetMember("txtTimer").SetMember("text", ent.timeToReady());
        timerMenu.SetMember("fltTimer", ent.percent());
        timerMenu.SetMember("objectID", ent.ID);
        timerMenuOn = true;
        timerMenu.Invoke("update");
    }
    

    /// <summary>
    /// Fills the seed/recipe menu with one entry per state the sender can start. A null or empty
    /// list shrinks the menu to zero entries and closes it. Elements are reused between calls and
    /// created only where the array has grown. After opening or updating the menu, the task and
    /// timer windows are closed depending on the sender type.
    /// </summary>
    public static void toSeedMenu(List<EntityState> statesToSeed, EntityBase sender)
    {
        if (!ready) { return; }
        Scaleform.Value values = seedMenu.GetMember("dataProvider");
        if (statesToSeed == null || statesToSeed.Count == 0)
        {
            values.SetArraySize(0);
            seedMenu.Invoke("close");
            return;
        }
        // The array is resized first, so the loop below sees undefined slots only past the old
        // length.
        values.SetArraySize((uint)statesToSeed.Count);
        // Тут проставляем имя CutScene для проигрывания анимации при создании объекта в меню
        if (sender.WhoAmI == EntityTypes.GARDENBED)
        {
            seedMenu.SetMember("dropClass", "gb_");
        }
        else if (sender.WhoAmI == EntityTypes.PLANT)
        {
            seedMenu.SetMember("dropClass", "tr_");
        }
        else if (sender.WhoAmI == EntityTypes.ANIMAL)
        {
            seedMenu.SetMember("dropClass", sender.name);
        }
        else
        {
            seedMenu.SetMember("dropClass", "_none_");
        }

        // Only garden beds, factories and animals are remembered as the seeder; the cast to Entity
        // relies on those three types being Entity instances.
        if (sender.WhoAmI == EntityTypes.GARDENBED || sender.WhoAmI == EntityTypes.FACTORY || sender.WhoAmI == EntityTypes.ANIMAL)
        {
            lastSeeder = (Entity)sender;
        }
        else
        {
            lastSeeder = null;
        }

        // Добавляем каждый фрукт из списка фруктов
        for (int i = 0; i < statesToSeed.Count; i++)
        {
            // Если в списке меньше чем было раньше, добавляем объект SeedElement
            if (values.GetElement((uint)i).IsUndefined())
            {
                values.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            // Получаем объект SeedElement и записываем в него данные:
            Scaleform.Value currentElement = values.GetElement((uint)i);
            currentElement.SetMember("imgIcon", statesToSeed[i].getIcon());
            currentElement.SetMember("stateName", statesToSeed[i].name);

            // The count text is picked by the first matching rule: states more than one level
            // above the player show the required level; factory outputs above one show their
            // multiplier (for example "x3"); busy animal or garden bed states the player has
            // unlocked show the stock of their first required item; plant "cut_" states show the
            // stock of the named tool; anything else shows nothing.
            if (Player.instance.level + 1 < statesToSeed[i].PlayerLevel)
            {
                currentElement.SetMember("txtCount", Language.GetValue("fc_seedlvl") + statesToSeed[i].PlayerLevel);
            }
            else if(sender.WhoAmI == EntityTypes.FACTORY && statesToSeed[i].stateDrop.dropItems.Count > 0 && statesToSeed[i].stateDrop.dropItems[0].minCount > 1)
            {
                currentElement.SetMember("txtCount", "x" + statesToSeed[i].stateDrop.dropItems[0].minCount);
            }
            else if ((
                (sender.WhoAmI == EntityTypes.ANIMAL || sender.WhoAmI == EntityTypes.GARDENBED)
                && statesToSeed[i].type == StateType.BUSY 
                && statesToSeed[i].requiredItems.Length > 0
                && Player.instance.level >= statesToSeed[i].PlayerLevel))
            {
                currentElement.SetMember("txtCount", PlayerItems.itemCount(statesToSeed[i].requiredItems[0].typeName).ToString());
            }
            // Тут прячется количество семян на сажалке
            else if (sender.WhoAmI == EntityTypes.PLANT && statesToSeed[i].name.StartsWith("cut_"))
            {
                // Substring(4) strips the "cut_" prefix, so "cut_rake" reads the stock of "rake".
                currentElement.SetMember("txtCount", PlayerItems.itemCount(statesToSeed[i].name.Substring(4)).ToString());
            }
            else
            {
                currentElement.SetMember("txtCount", string.Empty);
            }

            // An entry is locked whenever the player's level is below the state's level, including
            // the one-level-ahead case marked below.
            currentElement.SetMember("lock", Player.instance.level < statesToSeed[i].PlayerLevel);

            // Mark 1 means the produced item, or for animals the first required item, is in
            // PlayerEntities.notProduced; mark 5 flags a state unlocked at exactly the next level;
            // 0 clears any earlier mark on a reused element. For animals this reads
            // requiredItems[0] for every busy state.
            if (statesToSeed[i].type == StateType.BUSY && ((sender.WhoAmI == EntityTypes.ANIMAL && PlayerEntities.notProduced.Contains(statesToSeed[i].requiredItems[0].typeName)) || PlayerEntities.notProduced.Contains(statesToSeed[i].name)))
            {
                currentElement.SetMember("imgMark", 1);
            }
            else if(statesToSeed[i].PlayerLevel == Player.instance.level+1)
            {
                currentElement.SetMember("imgMark", 5);
            }
            else
            {
                currentElement.SetMember("imgMark", 0);
            }
        }
        if (seedMenu.GetMember("isOpen").GetBool()) { seedMenu.Invoke("update"); }
        else { seedMenu.Invoke("open"); }
        // Если отправитель не завод, закрываем окно списка фабрик
        if (sender.WhoAmI != EntityTypes.FACTORY)
        {
            taskMenu.Invoke("close");
            taskMenuOn = false;
        }
        else if (!(bool)taskMenu.GetMember("isOpen"))
        {
            taskMenu.Invoke("close");
            taskMenuOn = false;
        }
        // Animals keep their timer window open next to the seed menu; all other senders close it.
        if (sender.WhoAmI != EntityTypes.ANIMAL)
        {
            timerMenu.Invoke("close");
            timerMenuOn = false;
        }
    }

    /// <summary>
    /// Fills the seven-slot task window for a production entity: slot 0 shows the running job and
    /// slots 1 to 6 show the queued names in jobStack, looked up as states. All slots are locked.
    /// The window is updated only when it already shows this entity's ID; otherwise it is reopened
    /// for the entity. The seed menu is then opened and the timer window closed.
    /// </summary>
    public static void toTaskMenu(Entity ent)
    {
        if (!ready) { return; }
        Scaleform.Value taskMenuData = taskMenu.GetMember("dataProvider");
        taskMenu.SetMember("blMode", ent.currentTimer - Clocks.time <= Entities.freeTime);
        taskMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.name));
        taskMenu.GetMember("txtRuby").SetMember("text", ent.boostText());

        // stackSlotAvail is the number of usable queue slots; boolSlot is true while more can
        // still be bought, up to StackSlotMax.
        taskMenu.SetMember("intSlotCount", ent.stackSlotAvail);
        taskMenu.SetMember("boolSlot", ent.stackSlotAvail < ent.StackSlotMax);
        taskMenu.SetMember("numSlots", ent.stackSlotAvail);
        if (ent.stackSlotAvail < ent.StackSlotMax)
        {
            // The next queue slot costs ten per slot already bought plus one. Example: base 2 and
            // avail 3 gives (3 - 2 + 1) * 10 = 20; at the base the price is 10.
            taskMenu.SetMember("txtSlotPrice", ((ent.stackSlotAvail - ent.stackSlotBase + 1) * 10).ToString());
        }
        else
        {
            taskMenu.SetMember("txtSlotPrice", string.Empty);
        }
        // Slot elements come from the seven objects created in initFinal and are overwritten in
        // place here.
        Scaleform.Value current = taskMenuData.GetElement(0);

        if (ent.timerOn)
        {
            taskMenu.GetMember("txtTimer").SetMember("text", ent.timeToReady());
            drawTaskItem(current, ent.currentState);
        }
        else
        {
            taskMenu.GetMember("txtTimer").SetMember("text", string.Empty);
            current.SetMember("imgIcon", 0);
            current.SetMember("txtCount", string.Empty);
        }
        current.SetMember("lock", true);

        for (int i = 1; i < 7; i++)
        {            
            current = taskMenuData.GetElement((uint)i);
            current.SetMember("lock", true);
            // Slot i shows jobStack[i - 1]; once i passes the queue length the slot is blanked.
            // Example: with two queued jobs, slots 1 and 2 are filled and slots 3 to 6 are
            // emptied.
            if (i > ent.jobStack.Count)
            {
                current.SetMember("imgIcon", 0);
                current.SetMember("txtCount", string.Empty);
            }
            else
            {
                drawTaskItem(current, ent.GetStateByName(ent.jobStack[i - 1]));
            }
        }

        if (taskMenu.GetMember("isOpen").GetBool() && taskMenu.GetMember("objectID").GetInt() == ent.ID)
        {
            taskMenu.Invoke("update");
        }
        else
        {
            taskMenuOn = true;
            taskMenu.SetMember("objectID", ent.ID);
            taskMenu.Invoke("open");
        }
        if (!seedMenu.GetMember("isOpen").GetBool()) { seedMenu.Invoke("open"); }
        if (timerMenu.GetMember("isOpen").GetBool()) { timerMenu.Invoke("close"); }
    }

    /// <summary>
    /// Writes a state's icon and, when its first drop yields more than one item, an "x" multiplier;
    /// a single-item drop clears the count. Requires at least one drop item in the state.
    /// </summary>
    private static void drawTaskItem(Scaleform.Value elem, EntityState state)
    {
        if (!ready) { return; }
        elem.SetMember("imgIcon", state.getIcon());
        if (state.stateDrop.dropItems[0].minCount > 1)
        {
            elem.SetMember("txtCount", "x" + state.stateDrop.dropItems[0].minCount);
        }
        else
        {
            elem.SetMember("txtCount", string.Empty);
        }
    }

    /// <summary>
    /// Fills the town shop window with the delivery car's load, reward, bonus percentage, duration,
    /// up to five requested goods and the worker shown for the shop, then opens it or updates it in
    /// place. It also filters the storage window to the shop's goods and opens storage. When no car
    /// is passed, the shop's own car is used if it is a car shop, or else the shared delivery car.
    /// </summary>
    public static void toShopMenu(TownShop ent, Car car = null)
    {
        if (!ready) { return; }
        // Если в магазине заказ выполняется машиной, достаем машину и активируем ее графику
        if (car == null)
        {
            if (ent.isCar)
            {
                // CarPark.carIDs is indexed by the shop's ID here, so a car shop must have an
                // entry under its own ID.
                car = CarPark.carIDs[ent.ID];
            }
            else
            {
                car = CarPark.instance.delivery;
            }
        }
        // Проставляем в окно имя магазина
        shopMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.name));
        // Проставляем в окно текст  о загрузке, количестве бонуса и комиссии
        int cargo = 0;
        // Cargo stays zero when the shop has no job or no requested items; it sets both the load
        // text and the index into specDrop.
        if (ent.currentJob != null && ent.currentJob.requiredItems.Count > 0)
        {
            cargo = ent.currentJob.totalGoods;
        }
        shopMenu.GetMember("txtCar").SetMember("text", cargo.ToString() + "/" + car.maxCargo.ToString());
        // Load is shown as a percentage of car capacity; 6 of 8 gives 75.
        shopMenu.SetMember("fltCar", 100f * cargo / car.maxCargo);
        shopMenu.GetMember("icoCar").SetMember("numIcon", car.faceIcon + 1);
        shopMenu.GetMember("txtCoin").SetMember("text", ent.currentJob.reward.ToString());
        // specDrop is indexed by cargo, so it needs an entry for every load from zero up to the
        // largest totalGoods; the value is shown multiplied by 100 with a percent sign.
        shopMenu.GetMember("txtExp").SetMember("text", (TownShop.specDrop[cargo]*100).ToString()+" %");
        // timeNum counts five-minute steps; a value of 6 shows "30" followed by the minutes label.
        shopMenu.GetMember("txtTime").SetMember("text", (ent.timeNum * 5).ToString() + " "+Language.GetValue("fc_min"));

        // Запрашиваем dataProvider
        Scaleform.Value dp = shopMenu.GetMember("dataProvider");
        // The current array size, five after initFinal, caps how many requests are shown; extra
        // requests are cut off by the break below.
        int length = dp.GetArraySize();
        int count = 0;

        // Если есть необходимые запросы
        if (ent.currentJob != null && ent.currentJob.requiredItems.Count > 0)
        {
            // Для каждого запроса проставляем в данные иконку, количество и заказ
            foreach (var kvp in ent.currentJob.requiredItems)
            {
                Scaleform.Value o = dp.GetElement((uint)count);
                o.SetMember("stateName", kvp.Key);

                o.SetMember("imgIcon", Items.GetItemType(kvp.Key).iconID);
                o.SetMember("txtCount", kvp.Value.ToString());
                // Request rows are locked only while Traning.isActive is true.
                o.SetMember("lock", Traning.isActive);

                ++count;
                if (count >= length) { break; }
            }
        }
        // Все оставшиеся под заказы
        for (int i = count; i < length; i++)
        {
            Scaleform.Value o = dp.GetElement((uint)i);
            o.SetMember("imgIcon", 0);
            o.SetMember("txtCount", string.Empty);
            o.SetMember("lock", true);
        }

        shopMenu.GetMember("txtSeller").SetMember("text", Language.GetValue("fc_seller"));
        // The capacity and action texts are set here only for car shops or shops whose worker is a
        // friend; the hire case below writes its own texts.
        if (ent.isCar || Friends.instance.friends.ContainsKey(ent.workerID))
        {
            // The grade text appears while the car has a higher level left in levels; at the last
            // index the max text is shown.
            if (car.level < car.levels.Length-1)
            {
                shopMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_shop_grade", car.maxCargo.ToString()));
            }
            else
            {
                shopMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_shop_max", car.maxCargo.ToString()));
            }
            
            if (ent.currentJob != null && ent.currentJob.requiredItems.Count > 0)
            {
                shopMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_trade"));
            }
            else
            {
                shopMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
            }
        }
        // Заполняем таблицу друзей относящихся к магазину (или грузовику)
        string person;
        // repID is set to the car's ID for car shops and to the shop's ID otherwise, which the
        // repair and NA paths later read.
        if (ent.isCar)
        {
            repID = car.ID;
            person = Friends.James;
        }
        else
        {
            repID = ent.ID;
            person = ent.workerID;
        }

        // A new friend object is created on every call and passed to the friendItem clip through
        // setData.
        Scaleform.Value friend = InterfaceMC.instance.CreateObject("Object");

        if (Friends.instance.friends.ContainsKey(person))
        {
            friend.SetMember("txtName", Friends.instance.friends[person].Name);
            friend.SetMember("blMode", true);
            friend.SetMember("txtLevel", Friends.instance.friends[person].level.ToString());
            friend.SetMember("txtID", Friends.instance.friends[person].FBid);
            friend.SetMember("imgIcon", 3);
            
        }
        else
        {
            // With no matching friend the texts switch to the hire prompt and a close button,
            // replacing any values written above.
            shopMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_shop_hire"));
            shopMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
            
            friend.SetMember("txtName", "Hire");
            friend.SetMember("blMode", false);
            friend.SetMember("txtID", string.Empty);
            friend.SetMember("imgIcon", 0);
        }

        shopMenu.GetMember("friendItem").Invoke("setData", friend);

        // Если окно уже открыто, просто обновляем его
        if (shopMenu.GetMember("isOpen").GetBool() && shopMenu.GetMember("objectID").GetInt() == ent.ID)
        {
            shopMenu.Invoke("update");
        }
        // Иначе открываем
        else
        {
            shopMenu.SetMember("objectID", ent.ID);
            shopMenu.Invoke("open");
        }

        // Reads ent.currentJob.requiredItems without a null check, unlike the checks above.
        PlayerItems.filterStorage(ent.myGoods, ent.currentJob.requiredItems);
        if (!PlayerItems.visuals.GetMember("isOpen").GetBool())
        {
            PlayerItems.visuals.Invoke("open");
        }
    }

    /// <summary>
    /// Car upgrade window. While a next level exists it shows either the cargo gain or the full new
    /// capacity for a car with zero cargo, with the next level's icon and an upgrade button. At the
    /// last level it shows a capacity notice and a close button. Either way the cost list comes
    /// from the current level's priceToNext, and missing items are recorded in needed.
    /// </summary>
    public static void toRepairMenu(Car car)
    {
        if (!ready) { return; }
        // All windows are closed and needed is cleared first, so the NA window never mixes in
        // items from an earlier upgrade.
        UIroot.Invoke("closeAllWindows");
        needed.Clear();
        lastNA = NAType.grade;
        repairMenu.GetMember("txtName").SetMember("text", Language.GetValue("pre_car"));

        if (car.level + 1 < car.levels.Length)
        {
            if (car.maxCargo > 0)
            {
                // Shows how much cargo the next level adds: a car at 8 going to 12 shows 4.
                repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_upgrade_car", (car.levels[car.level + 1].maxCargo - car.maxCargo).ToString()));
            }
            else
            {
                repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_rebuild_car", car.levels[car.level+1].maxCargo.ToString()));
            }
            
            repairMenu.SetMember("intIcon", car.levels[car.level + 1].carIcon + 50);

            repairMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_upgrade"));
            repID = car.ID;
        }
        else
        {
            repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_up_car_cap"));

            repairMenu.SetMember("intIcon", car.levels[car.level].carIcon + 50);
            repairMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
            // repID 0 marks that no further upgrade is possible.
            repID = 0;
        }

        repairMenu.GetMember("txtComment").SetMember("text", Language.GetValue("fc_uptools"));
        Scaleform.Value holder = repairMenu.GetMember("dataProvider");
        // The list is resized to the cost list's length; elements are reused and created only
        // where the array grew.
        holder.SetArraySize((uint)car.levels[car.level].priceToNext.Length);

        for (int i = 0; i < car.levels[car.level].priceToNext.Length; i++)
        {
            if (holder.GetElement((uint)i).IsUndefined())
            {
                holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value curEl = holder.GetElement((uint)i);
            ItemType itemData = Items.GetItemType(car.levels[car.level].priceToNext[i].typeName);
            curEl.SetMember("imgIcon", itemData.iconID);
            curEl.SetMember("imgMark", 0);
            // Each row shows stock over required count, plus the price of the shortfall at the
            // item's price. Example: 3 owned of 5 at price 10 shows "3/5" and 20; holding 7 gives
            // 0, because Mathf.Max floors the shortfall at zero.
            curEl.SetMember("txtCount", PlayerItems.itemCount(car.levels[car.level].priceToNext[i].typeName).ToString() + "/" + car.levels[car.level].priceToNext[i].count);
            curEl.SetMember("txtPrice", (Mathf.Max(0, car.levels[car.level].priceToNext[i].count - PlayerItems.itemCount(car.levels[car.level].priceToNext[i].typeName)) * itemData.price).ToString());
            // Only items with a real shortfall go into needed, keyed by iconID and holding the
            // missing count.
            if (PlayerItems.itemCount(car.levels[car.level].priceToNext[i].typeName) < car.levels[car.level].priceToNext[i].count)
            {
                needed.Add(itemData.iconID, new ItemStack(car.levels[car.level].priceToNext[i].typeName, car.levels[car.level].priceToNext[i].count - PlayerItems.itemCount(car.levels[car.level].priceToNext[i].typeName)));
            }
        }

        repairMenu.Invoke("open");
    }

    /// <summary>
    /// Build window for an unfinished Decor; it returns when the decor is already ready. It centres
    /// the camera on the decor and lists its toBuild costs the same way the car window lists
    /// priceToNext. The description text depends on whether tourBonus equals 1.
    /// </summary>
    public static void toRepairMenu(Decor ent)
    {
        if (!ready || ent.ready) { return; }

        CameraMovie.centerOn(ent.Visuals);

        UIroot.Invoke("closeAllWindows");
        needed.Clear();
        lastNA = NAType.grade;
        repairMenu.GetMember("txtName").SetMember("text", Language.GetValue(ent.name));
        if(ent.tourBonus == 1)
            repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_upgrade_dec1"));
        else
            repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_upgrade_dec2", ent.tourBonus.ToString()));

        repairMenu.SetMember("intIcon", ent.iconID - 27);

        repairMenu.GetMember("txtComment").SetMember("text", Language.GetValue("fc_uptools"));
        Scaleform.Value holder = repairMenu.GetMember("dataProvider");
        holder.SetArraySize((uint)ent.toBuild.Length);

        for (int i = 0; i < ent.toBuild.Length; i++)
        {
            if (holder.GetElement((uint)i).IsUndefined())
            {
                holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value curEl = holder.GetElement((uint)i);
            ItemType itemData = Items.GetItemType(ent.toBuild[i].typeName);
            curEl.SetMember("imgIcon", itemData.iconID);
            curEl.SetMember("imgMark", 0);
            curEl.SetMember("txtCount", PlayerItems.itemCount(ent.toBuild[i].typeName).ToString() + "/" + ent.toBuild[i].count);
            curEl.SetMember("txtPrice", (Mathf.Max(0, ent.toBuild[i].count - PlayerItems.itemCount(ent.toBuild[i].typeName)) * itemData.price).ToString());
            if (PlayerItems.itemCount(ent.toBuild[i].typeName) < ent.toBuild[i].count)
            {
                needed.Add(itemData.iconID, new ItemStack(ent.toBuild[i].typeName, ent.toBuild[i].count - PlayerItems.itemCount(ent.toBuild[i].typeName)));
            }
        }

        repairMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_build"));
        // repID gets the decor's entity ID, which toNAWindow() and buyAndRetry later look up with
        // PlayerEntities.GetByID.
        repID = ent.ID;
        repairMenu.Invoke("open");
    }

    /// <summary>
    /// Storage upgrade window. It centres on the premade storage, cancels any tap or item drag in
    /// progress, and lists the costs from PlayerItems.toGrade, recording shortfalls in needed.
    /// repID -1 marks the storage as the target.
    /// </summary>
    public static void toRepairMenu()
    {
        if (!ready) { return; }
        CameraMovie.centerOn(PlayerEntities.premade[(int)premadeObject.Storage]);

        UIroot.Invoke("closeAllWindows");
        // Resetting lastTap and calling notDrag and stopItemDrag stops a drag in progress from
        // carrying on beneath the modal window.
        MainMC.lastTap = -1;
        UIroot.Invoke("notDrag");
        PlayerEntities.mapRoot.Invoke("stopItemDrag");
        needed.Clear();
        lastNA = NAType.grade;
        repairMenu.GetMember("txtName").SetMember("text", Language.GetValue("pre_storage"));

        repairMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_upgrade_stor"));

        repairMenu.SetMember("intIcon", PlayerItems.storageIco);

        repairMenu.GetMember("txtComment").SetMember("text", Language.GetValue("fc_uptools"));
        Scaleform.Value holder = repairMenu.GetMember("dataProvider");
        List<ItemStack> grades = PlayerItems.toGrade();
        holder.SetArraySize((uint)grades.Count);

        for (int i = 0; i < grades.Count; i++)
        {
            if (holder.GetElement((uint)i).IsUndefined())
            {
                holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value curEl = holder.GetElement((uint)i);
            ItemType itemData = Items.GetItemType(grades[i].typeName);
            curEl.SetMember("imgIcon", itemData.iconID);
            curEl.SetMember("imgMark", 0);
            curEl.SetMember("txtCount", PlayerItems.itemCount(grades[i].typeName).ToString() + "/" + grades[i].count);
            curEl.SetMember("txtPrice", (Mathf.Max(0, grades[i].count - PlayerItems.itemCount(grades[i].typeName)) * itemData.price).ToString());
            if (PlayerItems.itemCount(grades[i].typeName) < grades[i].count)
            {
                needed.Add(itemData.iconID, new ItemStack(grades[i].typeName, grades[i].count - PlayerItems.itemCount(grades[i].typeName)));
            }
        }

        repairMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_upgrade"));
        repID = -1;
        repairMenu.Invoke("open");
    }

    /// <summary>
    /// Hotel upgrade window. It lists Hotel.toNext costs with shortfalls in needed and shows the
    /// current room rate. It then offers an upgrade only when a next level exists and the player
    /// has reached its required level; otherwise it explains why and shows a close button. repID -2
    /// marks the hotel as the target.
    /// </summary>
    public static void toHotel()
    {
        if (!ready) { return; }
        CameraMovie.centerOn(PlayerEntities.premade[(int)premadeObject.Hotel]);

        UIroot.Invoke("closeAllWindows");
        needed.Clear();
        lastNA = NAType.grade;
        
        Scaleform.Value holder = hotelMenu.GetMember("dataProvider");
        holder.SetArraySize((uint)Hotel.toNext.Length);



        for (int i = 0; i < Hotel.toNext.Length; i++)
        {
            if (holder.GetElement((uint)i).IsUndefined())
            {
                holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value curEl = holder.GetElement((uint)i);
            ItemType itemData = Items.GetItemType(Hotel.toNext[i].typeName);
            curEl.SetMember("imgIcon", itemData.iconID);
            curEl.SetMember("imgMark", 0);
            curEl.SetMember("txtCount", PlayerItems.itemCount(Hotel.toNext[i].typeName).ToString() + "/" + Hotel.toNext[i].count);
            curEl.SetMember("txtPrice", (Mathf.Max(0, Hotel.toNext[i].count - PlayerItems.itemCount(Hotel.toNext[i].typeName)) * itemData.price).ToString());
            if (PlayerItems.itemCount(Hotel.toNext[i].typeName) < Hotel.toNext[i].count)
            {
                needed.Add(itemData.iconID, new ItemStack(Hotel.toNext[i].typeName, Hotel.toNext[i].count - PlayerItems.itemCount(Hotel.toNext[i].typeName)));
            }
        }
        
        hotelMenu.GetMember("txtName").SetMember("text", Language.GetValue("pre_hotel"));
        hotelMenu.GetMember("txtLabelCoin").SetMember("text", Language.GetValue("fc_roomrate"));
        hotelMenu.GetMember("txtCoin").SetMember("text", Hotel.profit.ToString());
        // At the last entry of levelStats no upgrade is offered; reading levelStats[level + 1] is
        // safe only after this check.
        if (Hotel.level >= Hotel.instance.levelStats.Length - 1)
        {
            hotelMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_hot_max"));
            hotelMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        }
        else if (Hotel.instance.levelStats[Hotel.level + 1].level <= Player.instance.level)
        {
            hotelMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_hotel"));
            hotelMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_upgrade"));
        }
        else
        {
            hotelMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_hot_lvl", Hotel.instance.levelStats[Hotel.level + 1].level.ToString()));
            hotelMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        }

        // The level image shows Hotel.level + 1, so internal level 0 is shown as 1.
        hotelMenu.GetMember("imgLevel").SetMember("numIcon", Hotel.level + 1);
        repID = -2;

        hotelMenu.Invoke("open");
    }

    /// <summary>
    /// Level-up window. It plays a sound, blocks taps by setting lastTap to int.MaxValue, closes
    /// other windows, and shows the coin reward (level times 10), the ruby bonus of the new level
    /// and a share checkbox. Up to two lists follow: new buildings and new recipes. When there are
    /// no new buildings, recipes move into the first list and the second is emptied.
    /// </summary>
    public static void toLevelUp(Dictionary<string, int> newBuilds, List<ItemType> newGoods)
    {
        if (!ready) { return; }
        SoundControl.PlaySound("firework", true);
        MainMC.lastTap = int.MaxValue;
        UIroot.Invoke("closeAllWindows");
        // Проставляем в окно заголовки
        levelUp.GetMember("txtName").SetMember("text", Language.GetValue("fc_congr"));
        levelUp.GetMember("txtText").SetMember("text", Language.GetValue("fc_lreach", Player.instance.level.ToString()));
        levelUp.GetMember("txtReward").SetMember("text", Language.GetValue("fc_rew"));
        levelUp.GetMember("txtCoin").SetMember("text", (Player.instance.level * 10).ToString());
        // Indexes levels by the new level number and reads the first bonus entry's count.
        levelUp.GetMember("txtRuby").SetMember("text", PlayerLevels.instance.levels[Player.instance.level].Bonus[0].count.ToString());
        levelUp.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        // подпись под FB чекбоксом
        levelUp.GetMember("txtShare").SetMember("text", Language.GetValue("fc_fbshare"));
        // Ставим галочку в чекбокс если игрок есть в FB и его уровень не ниже 5
        levelUp.GetMember("cbFb").SetMember("checked", FB.instance.myAcc != null && !(Player.instance.level < 5));
        levelUp.GetMember("txtFb").SetMember("text", Language.GetValue("fc_fbcon"));
        // Раскрашиваем галочку если игрок не поключен к FB
        levelUp.SetMember("blFb", FB.instance.myAcc==null);

        // Every new building name is added to Shop.newNames, including any skipped below for lack
        // of a prefab.
        Shop.newNames.AddRange(newBuilds.Keys);        

        Scaleform.Value holder = levelUp.GetMember("dataProvider1");
        // Если есть новые постройки - пишем новую строку
        if (newBuilds.Count > 0)
        {
            levelUp.GetMember("txtBuild").SetMember("text", Language.GetValue("fc_nbuild"));
            holder.SetArraySize((uint)newBuilds.Count);
            // i counts only drawn entries, so skipped prefabs leave no gap, and SetArraySize(i)
            // after the loop drops the unused tail.
            uint i = 0;
            foreach (var kvp in newBuilds)
            {
                EntityBase ent = Entities.GetEntityPrefab(kvp.Key);
                if (ent == null)
                {
                    continue;
                }

                // A nest is shown with the icon of the pet it holds, looked up by myPetName; it is
                // skipped when that prefab is missing.
                if (ent.WhoAmI == EntityTypes.NEST)
                {
                    ent = Entities.GetEntityPrefab(((Petholder)ent).myPetName);
                    if (ent == null)
                    {
                        continue; 
                    }
                }

                if (holder.GetElement(i).IsUndefined())
                {
                    holder.SetElement(i, InterfaceMC.instance.CreateObject("Object"));
                }
                Scaleform.Value curEl = holder.GetElement(i);
                ++i;

                curEl.SetMember("imgIcon", ent.iconID);
                // Если это просто новая постройка, рисуем звезду
                if (kvp.Value == 0)
                {
                    curEl.SetMember("imgMark", 1);
                    curEl.SetMember("txtCount", string.Empty);
                }
                else
                {
                    curEl.SetMember("imgMark", 0);
                    if (ent.WhoAmI == EntityTypes.ANIMAL)
                    {
                        curEl.SetMember("txtCount", "+" + kvp.Value*5);
                    }
                    else
                    {
                        curEl.SetMember("txtCount", "+" + kvp.Value);
                    }                    
                }
            }
            holder.SetArraySize(i);
        }
        else
        {
            // Если нет, очищаем строчку
            levelUp.GetMember("txtCraft").SetMember("text", string.Empty);
        }
        
        // Проставляем новые рецепты
        if (newGoods.Count > 0)
        {
            // Recipes use dataProvider2 only when buildings already fill dataProvider1; otherwise
            // they reuse dataProvider1 under the build heading.
            if (newBuilds.Count > 0)
            {
                levelUp.GetMember("txtCraft").SetMember("text", Language.GetValue("fc_ncraft"));
                holder = levelUp.GetMember("dataProvider2");                
            }
            else
            {
                levelUp.GetMember("txtBuild").SetMember("text", Language.GetValue("fc_ncraft"));
            }
            holder.SetArraySize((uint)newGoods.Count);

            // Если в списке меньше чем было раньше, добавляем объект SeedElement
            for (int i = 0; i < newGoods.Count; i++)
            {
                if (holder.GetElement((uint)i).IsUndefined())
                {
                    holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
                }
                Scaleform.Value curEl = holder.GetElement((uint)i);
                curEl.SetMember("imgIcon", newGoods[i].iconID);
                curEl.SetMember("imgMark", 0);
                curEl.SetMember("txtCount", string.Empty);
            }
            // Without buildings the recipes sit in dataProvider1, so dataProvider2 is emptied to
            // clear rows left from an earlier level-up.
            if (newBuilds.Count == 0)
            {
                holder = levelUp.GetMember("dataProvider2");
                holder.SetArraySize(0);
            }
        }
        else
        {
            // No recipes: an empty level-up blanks the build heading and the first list, while a
            // level with buildings only blanks the craft heading; dataProvider2 is emptied in both
            // cases.
            if (newBuilds.Count == 0)
            {
                levelUp.GetMember("txtBuild").SetMember("text", string.Empty);
                holder.SetArraySize(0);
            }
            else
            {
                levelUp.GetMember("txtCraft").SetMember("text", string.Empty);
            }
            holder = levelUp.GetMember("dataProvider2");
            holder.SetArraySize(0);
        }

        levelUp.Invoke("open");

        // Stops any map drag after the modal opens, as toRepairMenu() does.
        UIroot.Invoke("notDrag");
        PlayerEntities.mapRoot.Invoke("stopItemDrag");
    }

    /// <summary>
    /// Fills the quest window with the description, reward values, an optional countdown and one
    /// row per request showing progress, a hint text and the remaining amount. Other windows are
    /// closed only when the quest window is not already open, so refreshing it leaves the rest of
    /// the screen alone.
    /// </summary>
    public static void toQuestWindow(StoryQuest quest)
    {
        if (!ready) { return; }
        // Если окно не открыто, закрываем все окна
        if (!questMenu.GetMember("isOpen").GetBool())
        {
            UIroot.Invoke("closeAllWindows");
        }

        // Проставляем в окно описание задачи
        questMenu.GetMember("txtText").SetMember("text", Language.GetValue("ql_" + quest.name));
        questMenu.GetMember("txtRevard").SetMember("text", Language.GetValue("fc_rew"));
        // Проставляем в окно текст награды
        questMenu.GetMember("txtExp").SetMember("text", quest.exp.ToString());
        questMenu.GetMember("txtCurrency").SetMember("text", quest.reward.ToString());
        // Проставляем иконку в окне
        if (quest.madeBy == qGenType.story)
        {
            questMenu.GetMember("icoCurrency").SetMember("numIcon", 1);
        }
        else
        {
            questMenu.GetMember("icoCurrency").SetMember("numIcon", 2);
        }

        // Если квест выполнен, или его сделала история скрываем таймер
        if (quest.madeBy == qGenType.story || quest.checkDone())
        {
            questMenu.GetMember("icoTimer").SetMember("alpha", 0);
            questMenu.GetMember("txtTimecom").SetMember("text", string.Empty);
            questMenu.GetMember("txtTimer").SetMember("text", string.Empty);
        }
        else
        {
            questMenu.GetMember("icoTimer").SetMember("alpha", 1);
            questMenu.GetMember("txtTimecom").SetMember("text", Language.GetValue("fc_timeleft"));
            questMenu.GetMember("txtTimer").SetMember("text", Clocks.secToStr(quest.timer - Clocks.time));
        }

        // Если квест выполнен, то можно  только закрыть окошко
        if (quest.checkDone())
        {
            questMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_col"));
        }
        else
        {
            questMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        }

        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = questMenu.GetMember("dataProvider");
        // Устанавливаем длинну DP равной кол-ву запросов квеста
        dp.SetArraySize((uint)quest.request.Count);

        // Пробегаем по всем запросам квеста и проставляем в таблицу данных иконки
        for (int i = 0; i < quest.request.Count; i++)
        {
            // Если в списке меньше чем было раньше, добавляем объект SeedElement
            if (dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value cur = dp.GetElement((uint)i);
            cur.SetMember("imgIcon", quest.request[i].getIcon());
            // Progress is capped at the goal for display: 5 done of 3 shows "3/3", and blDone is
            // true once progress reaches count.
            cur.SetMember("txtCount", Mathf.Min(quest.request[i].progress, quest.request[i].count).ToString() + "/" + quest.request[i].count.ToString());
            cur.SetMember("blDone", quest.request[i].count <= quest.request[i].progress);
            // Each row stores its index as a string in intLink.
            cur.SetMember("intLink", i.ToString());

            // The hint key is "qt_" plus the request type's enum name plus a suffix from the
            // request. Example: an Entity request for "tr_apple" builds "qt_Entity_plant", and a
            // FarmState request targeting an "an_" entity builds "qt_FarmState_feed". Other types
            // get no suffix.
            string s = "qt_" + quest.request[i].type.ToString();
            // Приписывваем детали
            // Для построек проверяем тип
            if (quest.request[i].type == QuestType.Entity)
            {
                if (quest.request[i].name.StartsWith("tr_"))
                {
                    s += "_plant";
                }
                else if (quest.request[i].name.StartsWith("gb_") || quest.request[i].name.StartsWith("an_"))
                {
                    s += "_buy";
                }
                else
                {
                    s += "_build";
                }
            }
            // Для сбора тоже, но уже с учетом целей квеста
            else if (quest.request[i].type == QuestType.FarmState)
            {
                if (quest.request[i].target.StartsWith("gb_"))
                {
                    s += "_plant";
                }
                else if (quest.request[i].target.StartsWith("an_"))
                {
                    s += "_feed";
                }
                else
                {
                    s += "_prod";
                }
            }
            // Для крафта определяем тип штуки
            else if (quest.request[i].type == QuestType.GetItem)
            {
                ItemType iType = Items.GetItemType(quest.request[i].name);
                // Product category items are "_cook" except "coconut", which, like every
                // non-product item, gets "_harv".
                if (iType.category == ItemCategory.PRODUCT && quest.request[i].name != "coconut")
                {
                    s += "_cook";
                }
                else
                {
                    s += "_harv";
                }
            }
            cur.SetMember("txtText", Language.GetValue(s));
                        
            // The remaining amount is shown only for unfinished requests. Entity requests other
            // than "gb_" and "tr_" show it times 5, so 3 needed with 1 built shows 10; every other
            // request shows the raw difference. Finished rows keep whatever txtPrice a reused
            // element already had.
            if (quest.request[i].count > quest.request[i].progress)
            {                
                if (quest.request[i].type == QuestType.Entity && !quest.request[i].name.StartsWith("gb_") && !quest.request[i].name.StartsWith("tr_"))
                {
                    cur.SetMember("txtPrice", ((quest.request[i].count - quest.request[i].progress)*5).ToString());
                }
                else
                {
                    cur.SetMember("txtPrice", (quest.request[i].count - quest.request[i].progress).ToString());
                }
            }
        }
    }

    /// <summary>
    /// Hint window listing a state's ingredients with stock over required count. It returns without
    /// drawing when the state is null, produces nothing, or needs nothing.
    /// </summary>
    public static void toHint(EntityState state)
    {
        if (!ready) { return; }
        if (state == null || state.stateDrop.dropItems.Count == 0 || state.requiredItems.Length == 0) { return; }
        
        hintMenu.GetMember("txtName").SetMember("text", Language.GetValue(state.stateDrop.dropItems[0].itemType));
        
        Scaleform.Value holder = hintMenu.GetMember("dataProvider");
        holder.SetArraySize((uint)state.requiredItems.Length);
        for (int i = 0; i < state.requiredItems.Length; ++i)
        {
            if (holder.GetElement((uint)i).IsUndefined())
            {
                holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value curEl = holder.GetElement((uint)i);
            curEl.SetMember("imgMark", 0);
            ItemType itemData = Items.GetItemType(state.requiredItems[i].typeName);
            // An unknown item type falls back to icon 0 instead of failing.
            if (itemData != null)
            {
                curEl.SetMember("imgIcon", itemData.iconID);
            }
            else
            {
                curEl.SetMember("imgIcon", 0);
            }
            curEl.SetMember("txtCount", PlayerItems.itemCount(state.requiredItems[i].typeName).ToString() + "/" + state.requiredItems[i].count);
        }

        hintMenu.Invoke("open");
    }

    /// <summary>
    /// Bank window. virtualGoods is split into two equal halves: the first half is shown by default
    /// and the second when Coin is true. Each good goes into a clip named BankObject1, BankObject2
    /// and so on. Example: with 8 goods and Coin true, goods 4 to 7 fill BankObject1 to
    /// BankObject4. An odd count leaves the last good unshown.
    /// </summary>
    public static void toBank(bool Coin = false)
    {
        if (!ready) { return; }
        int m = 0;
        if (Coin) { m = BankAssets.virtualGoods.Length / 2; }

        bankMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_bank"));
        for (int i = 0; i < BankAssets.virtualGoods.Length / 2; i++)
        {
            drawBankElem(bankMenu.GetMember("BankObject" + (i + 1).ToString()), BankAssets.virtualGoods[i + m]);
        }
        bankMenu.SetMember("Tab", Coin);

        // An open bank window is refreshed in place, which keeps tab switches from closing other
        // windows; only a fresh open closes everything first.
        if (bankMenu.GetMember("isOpen").GetBool()) { bankMenu.Invoke("update"); }
        else { UIroot.Invoke("closeAllWindows"); bankMenu.Invoke("open"); }
    }

    /// <summary>
    /// Draws one bank offer: icon 1 for "ruby" goods and 2 otherwise, the banner mark, tag, amount,
    /// price with a dollar sign and the bonus items. Bonus slots are replaced with new objects on
    /// every call rather than reused.
    /// </summary>
    private static void drawBankElem(Scaleform.Value visuals, virtualGood good)
    {
        if (!ready) { return; }
        if (good.item == "ruby")
            visuals.SetMember("intIcon", 1);
        else
            visuals.SetMember("intIcon", 2);
        visuals.SetMember("intMark", (int)good.showBanner);
        visuals.SetMember("txtTag", good.tag);
        visuals.GetMember("txtReward").SetMember("text", good.count.ToString());
        visuals.GetMember("txtPrice").SetMember("text", good.price.ToString() + "$");
        visuals.GetMember("txtBonus").SetMember("text", "Free BONUS");

        Scaleform.Value holder = visuals.GetMember("dataProvider");
        holder.SetArraySize((uint)good.bonuses.Length);
        for (int i = 0; i < good.bonuses.Length; i++)
        {
            holder.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            Scaleform.Value curEl = holder.GetElement((uint)i);
            ItemType itemData = Items.GetItemType(good.bonuses[i].name);

            curEl.SetMember("imgIcon", itemData.iconID);
            curEl.SetMember("txtCount", good.bonuses[i].count.ToString());
        }
    }
    
    /// <summary>
    /// Harbour window. It centres on the premade port and, while the next ship is still due, shows
    /// a wait text chosen by the walker count (one, under five, or more), a countdown and a
    /// progress value; once the ship time has passed it shows a fixed text with the bar full.
    /// </summary>
    public static void toPort()
    {
        if (!ready) { return; }
        CameraMovie.centerOn(PlayerEntities.premade[(int)premadeObject.Port]);

        UIroot.Invoke("closeAllWindows");
        // Проставляем в окно описание задачи
        portMenu.GetMember("txtName").SetMember("text", Language.GetValue("pre_harbor"));
        portMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        // В зависимости от времени до следующего корабля, проставляем: текст, текст таймера, значение таймера    
        if (Harbor.nextShip > Clocks.time)
        {
            // Текст
            if(Mobs.instance.walkers == 1)
            {
                portMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_harbor_1", Harbor.instance.wait.ToString()));
            }
            else if(Mobs.instance.walkers < 5)
            {
                portMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_harbor_2", Harbor.instance.wait.ToString(), Mobs.instance.walkers.ToString()));
            }
            else
            {
                portMenu.GetMember("txtText").SetMember("text",Language.GetValue("fc_harbor_5", Harbor.instance.wait.ToString(), Mobs.instance.walkers.ToString()));
            }            
            // Текст таймера
            float timeLeft = Harbor.nextShip - Clocks.time;
            portMenu.GetMember("txtComment").SetMember("text", Clocks.secToStr(timeLeft));
            // Значение таймера            
            portMenu.SetMember("fltTimer", (1 - timeLeft / (Harbor.instance.wait * 60)) * 100);
        }
        else
        {
            portMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_harbmove"));
            portMenu.GetMember("txtComment").SetMember("text", string.Empty);
            portMenu.SetMember("fltTimer", 100);
        }
        //Ячейка активации
        portMenu.SetMember("blMode", true);
        // ОТКРЫВАЕМ ОКНО
        portMenu.Invoke("open");
    }

    // Активирует окно покупки normal
    public static void toTerr(bool mode)
    {
        if (!ready) { return; }
        UIroot.Invoke("closeAllWindows");
        lastTerrMode = mode;
        Vector2 q;
        if (mode)
        {
            terrMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_addtownname"));
            terrMenu.SetMember("intIcon", 17);
            q = Landmark.instance.townLevels[Landmark.townOwned];
        }
        else
        {
            terrMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_addfarmname"));
            terrMenu.SetMember("intIcon", 12);
            q = Landmark.instance.farmLevels[Landmark.farmOwned];
        }

        // Below the required level the window shows that level and a close button; otherwise it
        // shows the buy button and the mode's description.
        if (q.x > Player.instance.level)
        {
            terrMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_addlvl", q.x.ToString()));
            terrMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        }
        else
        {
            terrMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_buy"));
            if (mode)
            {
                terrMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_addtowntext"));
            }
            else
            {
                terrMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_addfarmtext"));
            }
        }
        terrMenu.GetMember("txtLabelCoin").SetMember("text", Language.GetValue("fc_price"));
        terrMenu.GetMember("txtCoin").SetMember("text", q.y.ToString());
        terrMenu.Invoke("open");
    }

    // Активирует окошко покупки рубинов(NA)
    public static void toNAWindow(Entity sender, string action, ItemStack[] items )
    {
        if (!ready) { return; }
        UIroot.Invoke("closeAllWindows");
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_naname"));
        // Проставляем в окно текст, учитывая постройку и действие
        if (sender.WhoAmI == EntityTypes.GARDENBED)
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_naseed", Language.GetValue(action).ToLower()));
        }
        else if (sender.WhoAmI == EntityTypes.ANIMAL)
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nafeed", Language.GetValue(sender.name).ToLower()));
        }
        else
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nacraft", Language.GetValue(sender.GetStateByName(action).stateDrop.dropItems[0].itemType).ToLower()));
        }
        // NAprice is reset here and built up in the loop, so a value from an earlier window never
        // carries over.
        NAprice = 0;

         // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества требуемых вещей
        dp.SetArraySize((uint)items.Length);
        for(int i = 0; i < items.Length; i++)
        {
            // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
            if (dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value cur = dp.GetElement((uint)i);
            ItemType currItem = Items.GetItemType(items[i].typeName);
            cur.SetMember("imgIcon", currItem.iconID);
            cur.SetMember("imgMark", 0);
            cur.SetMember("txtCount",items[i].count.ToString());
            // Tools are weighted by 8 before the eighth is taken, so they cost their full price
            // while other items cost an eighth. Example: 3 items at price 2 plus 1 tool at price 5
            // give 6 + 40 = 46, and ceil(46 * 0.125) = 6.
            if (currItem.category == ItemCategory.TOOL)
            {
                NAprice += items[i].count*currItem.price*8;
            }
            else
            {
                NAprice += items[i].count * currItem.price;
            }
        }
        NAprice = Mathf.CeilToInt(0.125f * NAprice);
        NAWind.GetMember("txtButton").SetMember("text", NAprice.ToString());
        lastNA = NAType.craft;
        NAtarget = sender;
        NAitems = items;
        NAstate = action;
        NAWind.Invoke("open");
        // Resets the last tap and stops any drag so the map does not react while the window is up.
        MainMC.lastTap = -1;
        UIroot.Invoke("notDrag");
        PlayerEntities.mapRoot.Invoke("stopItemDrag");
    }

    /// <summary>
    /// NA window that sells a Plant's missing tool for its full item price. The text uses its own
    /// key for "rake" and a shared key for other tools. lastNA cut tells buyAndRetry to add one
    /// tool and run the plant's "cut_" action.
    /// </summary>
    public static void toNAWindow(Plant sender)
    {
        if (!ready) { return; }
        UIroot.Invoke("closeAllWindows");
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_naname"));
        // Проставляем в окно текст, учитывая постройку и действие
        string tool = sender.myTool;
        if(tool == "rake")
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_narake", Language.GetValue(tool + "_ent"), Language.GetValue(tool)));
        }
        else
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_natool", Language.GetValue(tool + "_ent"), Language.GetValue(tool)));
        }
        

        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества требуемых вещей
        dp.SetArraySize(1);
        // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
        if (dp.GetElement(0).IsUndefined())
        {
            dp.SetElement(0, InterfaceMC.instance.CreateObject("Object"));
        }
        Scaleform.Value cur = dp.GetElement(0);
        ItemType currItem = Items.GetItemType(sender.myTool);
        cur.SetMember("imgIcon", currItem.iconID);
        cur.SetMember("imgMark", 0);
        cur.SetMember("txtCount", string.Empty);
        NAWind.GetMember("txtButton").SetMember("text", currItem.price.ToString());
        NAprice = currItem.price;
        lastNA = NAType.cut;
        NAtarget = sender;
        NAWind.Invoke("open");
    }

    /// <summary>
    /// NA window offering one more nest slot. Unlike the other NA windows it does not close other
    /// windows. The price grows by five for each slot already bought above the base: at avail equal
    /// to base it is 5, one slot later it is 10. The row shows the new slot count and the maximum.
    /// </summary>
    public static void toNAWindow(Petholder nest, int animico)
    {
        if (!ready) { return; }
        // Проставляем заголовок
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_nacoopname"));
        // Проставляем в окно текст, учитывая постройку и действие
        NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nacoop", Language.GetValue(nest.name).ToLower()));
        NAprice = (1+nest.stackSlotAvail-nest.stackSlotBase)*5;
        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества требуемых вещей
        dp.SetArraySize(1);
        // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
        if (dp.GetElement(0).IsUndefined())
        {
            dp.SetElement(0, InterfaceMC.instance.CreateObject("Object"));
        }
        Scaleform.Value cur = dp.GetElement(0);
        cur.SetMember("imgIcon", animico);
        cur.SetMember("txtCount", "Up to " + (1 + nest.stackSlotAvail) + " (max " + nest.StackSlotMax +")");

        NAWind.GetMember("txtButton").SetMember("text", NAprice.ToString());
        
        lastNA = NAType.nest;
        NAtarget = nest;
        NAWind.Invoke("open");
    }
    /// <summary>
    /// NA window for buying an entity the player lacks coins for. It charges rubies for the coin
    /// shortfall at one ruby per eight coins, rounded up: price 500 with 340 coins gives ceil(160 *
    /// 0.125) = 20. The entity name and the target map cell are stored for buyAndRetry.
    /// </summary>
    public static void toNAWindow(EntityBase ent, int x, int y)
    {
        if (!ready) { return; }
        // Проставляем заголовок
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_naname"));
        // Проставляем в окно текст, учитывая постройку и действие
        NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nabuy",Language.GetValue(ent.name).ToLower()));
        NAprice = Mathf.CeilToInt(0.125f * (ShopTable.getPrice(ent.name) - PlayerItems.itemCount("coin")));
        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества требуемых вещей
        dp.SetArraySize(1);
        // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
        if (dp.GetElement(0).IsUndefined())
        {
            dp.SetElement(0, InterfaceMC.instance.CreateObject("Object"));
        }
        Scaleform.Value cur = dp.GetElement(0);
        cur.SetMember("imgIcon", ent.iconID);
        cur.SetMember("txtCount", string.Empty);

        NAWind.GetMember("txtButton").SetMember("text", NAprice.ToString());
        NAplace = new Vector2(x, y);
        lastNA = NAType.build;
        NAstate = ent.name;
        NAWind.Invoke("open");
    }

    /// <summary>
    /// NA window for buying every missing upgrade item at once, using needed and repID left by the
    /// last repair or hotel window. The target is resolved in the same order as in buyAndRetry:
    /// hotel, storage, car, then decor. The method returns before closing anything when the ID is
    /// none of those.
    /// </summary>
    public static void toNAWindow()
    {
        if (!ready) { return; }
        
        if (repID == -2)
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nagrade", Language.GetValue("pre_hotel").ToLower()));
        }
        else if (repID == -1)
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nagrade", Language.GetValue("pre_storage").ToLower()));
        }
        else if (CarPark.carIDs.ContainsKey(repID))
        {
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nagrade", Language.GetValue("pre_car").ToLower()));
        }
        else
        {
            EntityBase ent = PlayerEntities.GetByID(repID, EntityTypes.DECOR);

            if (ent == null || ent.WhoAmI != EntityTypes.DECOR) { return; }
            // Проставляем в окно текст, учитывая постройку и действие
            NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_nabuild", Language.GetValue(ent.name).ToLower()));
        }
        UIroot.Invoke("closeAllWindows");
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_naname"));
        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества требуемых вещей
        dp.SetArraySize((uint)needed.Count);
        // Per item, tools cost price times count and other items an eighth of that, rounded up
        // separately for each item. Example: 10 items at price 3 give ceil(3.75) = 4, and 2 tools
        // at price 5 add 10, for 14 in total.
        NAprice = 0;
        uint c = 0;
        foreach (var kvp in needed)
        {
            // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
            if (dp.GetElement(c).IsUndefined())
            {
                dp.SetElement(c, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value cur = dp.GetElement(c);
            ItemType currItem = Items.GetItemType(kvp.Value.typeName);
            if (currItem.category == ItemCategory.TOOL)
            {
                NAprice += currItem.price * kvp.Value.count;
            }
            else
            {
                NAprice += Mathf.CeilToInt(0.125f * currItem.price * kvp.Value.count);
            }
            cur.SetMember("imgIcon", currItem.iconID);
            cur.SetMember("txtCount", kvp.Value.count.ToString());
            c++;
        }
        NAWind.GetMember("txtButton").SetMember("text", NAprice.ToString());
        lastNA = NAType.fullgrade;
        NAWind.Invoke("open");
    }

    /// <summary>
    /// NA window that sells a small batch of one non-tool item. Cheap items give several units for
    /// one ruby (8 / price, with integer division: price 3 gives 2); price 8 gives one unit for one
    /// ruby; dearer items give one unit for price / 8 rounded up (price 20 costs 3). buyAndRetry
    /// repeats this maths from NAstate. Unknown items and tools return without opening the window.
    /// </summary>
    public static void toNAWindow(string itemName)
    {
        if (!ready) { return; }
        ItemType itemTarget = Items.GetItemType(itemName);
        if (itemTarget == null || itemTarget.category == ItemCategory.TOOL) { return; }
        // Проставляем заголовок
        NAWind.GetMember("txtName").SetMember("text", Language.GetValue("fc_naname"));
        // Проставляем в окно текст, учитывая предмет
        NAWind.GetMember("txtText").SetMember("text", Language.GetValue("fc_natrade"));
        NAprice = 1;
        int c = 1;
        if(itemTarget.price < 8)
        {
            c = 8/itemTarget.price;
        }
        else if(itemTarget.price > 8)
        {
            NAprice = Mathf.CeilToInt(0.125f * itemTarget.price);
        }
        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = NAWind.GetMember("dataProvider");
        // Устанавливаем длинну DP равной 1        
        dp.SetArraySize(1);
        // Если в списке меньше, чем было раньше, добавляем объект ObjectNA
        if (dp.GetElement(0).IsUndefined())
        {
            dp.SetElement(0, InterfaceMC.instance.CreateObject("Object"));
        }
        Scaleform.Value cur = dp.GetElement(0);
        cur.SetMember("imgIcon", itemTarget.iconID);
        cur.SetMember("txtCount", "+" + c.ToString());

        NAWind.GetMember("txtButton").SetMember("text", NAprice.ToString());
        lastNA = NAType.food;
        NAstate = itemName;
        NAWind.Invoke("open");
    }

    // Тут происходит покупка; при недостатке рубинов ничего не делаем
    public static void buyAndRetry(int id=0)
    {
        // Разбираемся с типом покупки
        if (lastNA == NAType.craft) //Покупка ресурсов
        {
            // Если рубинов хватает, снимаем деньги
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "Craft components"))
            {
                return;
            }
            
            // Закидываем каждый недостающий ресурс в сумку
            for (int i = 0; i < NAitems.Length; i++)
            {
                // The missing items are added before setJob, so the job can start with its full
                // requirement in hand.
                PlayerItems.AddItem(NAitems[i].typeName, NAitems[i].count, null, true);
            }

            // Запускаем работу
            bool worksNow = ((Entity)NAtarget).setJob(NAstate);
            // Сажалка стоит и пересаживается
            if (NAtarget.WhoAmI == EntityTypes.GARDENBED)
            {
                    ((Entity)NAtarget).tryFindGardenBed(StateType.IDLE);
            }
            // Остальные штуки после покупки открываются по новой (при не успешной покупке не выполнилось бы)
            else if (worksNow)
            {
                ((Entity)NAtarget).openUp();
            }
        }
        else if (lastNA == NAType.nest)
        {
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "Nest slot"))
            {
                return;
            }
            // Насиживаем ещё одного
            ((Petholder)NAtarget).stackSlotAvail += 1;
            NAtarget.needResave = true;
            // Создаем ещё одного
            Scaleform.Value pet = PlayerEntities.mapRoot.Invoke("CreateEntity", ((Petholder)NAtarget).myPetName, 0);
            pet.Invoke("moveTo", (int)NAtarget.pos.x, (int)NAtarget.pos.y, 0);
            PlayerEntities.tryEntityBuy(((Petholder)NAtarget).myPetName, pet);
        }
        else if (lastNA == NAType.build)
        {
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "Entity purchase"))
            {
                return;
            }
            // Tops up coins to exactly the entity's shop price before creating it, so the coin
            // cost tryEntityBuy handles can be met. Example: price 500 with 340 coins adds 160.
            PlayerItems.AddItem("coin", ShopTable.getPrice(NAstate) - PlayerItems.itemCount("coin"), null, true);
                // Создаем ещё одного
            Scaleform.Value pet = PlayerEntities.mapRoot.Invoke("CreateEntity", NAstate, 0);
            pet.Invoke("moveTo", (int)NAplace.x, (int)NAplace.y, 0);
            PlayerEntities.tryEntityBuy(NAstate, pet);
        }
        else if (lastNA == NAType.cut)
        {
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "Tool"))
            {
                return;
            }
            Plant p = (Plant)NAtarget;
            PlayerItems.AddItem(p.myTool, 1, null, true);
            // After the tool is added, the plant runs the matching "cut_" action, such as
            // "cut_rake" for a rake.
            p.action("cut_" + p.myTool);
        }
        else if (lastNA == NAType.grade)
        {
            // Buys one missing upgrade item, found by its icon ID in needed. It is priced like
            // toNAWindow(), an eighth rounded up for non-tools, and the matching upgrade window is
            // then rebuilt so the list shows the new stock.
            if (!needed.ContainsKey(id)) { return; }
            ItemType it = Items.GetItemType(needed[id].typeName);
            NAprice = it.price * needed[id].count;
            if (it.category != ItemCategory.TOOL)
            {
                NAprice = Mathf.CeilToInt(0.125f * NAprice);
            }
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "silent"))
            {
                return;
            }
            PlayerItems.AddItem(needed[id].typeName, needed[id].count, null, true);

            if (repID == -2)
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade hotel") + NerdFlurry.gNum("count", NAprice), false);
                toHotel();
            }
            else if(repID == -1)
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade storage") + NerdFlurry.gNum("count", NAprice), false);
                toRepairMenu();
            }
            else if(CarPark.carIDs.ContainsKey(repID))
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade " + CarPark.carIDs[repID].name + " car") + NerdFlurry.gNum("count", NAprice), false);
                toRepairMenu(CarPark.carIDs[repID]);
            }
            else
            {
                // For decor the window is rebuilt only when the ID still resolves to a decor
                // entity, but the spend is logged either way.
                EntityBase ent = PlayerEntities.GetByID(repID, EntityTypes.DECOR);
                if(ent != null && ent.WhoAmI == EntityTypes.DECOR)
                {
                    toRepairMenu((Decor)ent);
                }
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Build decor") + NerdFlurry.gNum("count", NAprice), false);
            }
            
        }
        else if (lastNA == NAType.food)
        {
            // Recomputes the batch size and price from the item's current price instead of
            // trusting the stored NAprice, using the same rules as toNAWindow(string).
            ItemType it = Items.GetItemType(NAstate);
            if (it == null || it.category == ItemCategory.TOOL) { return; }

            NAprice = 1;
            int c = 1;
            if (it.price < 8)
            {
                c = 8 / it.price;
            }
            else if (it.price > 8)
            {
                NAprice = Mathf.CeilToInt(0.125f * it.price);
            }
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "Tourist food"))
            {
                return;
            }

            PlayerItems.AddItem(NAstate, c, null, true);
        }
        else if (lastNA == NAType.fullgrade)
        {
            // Charges the combined price computed by toNAWindow(), adds every item in needed, logs
            // the spend under the repID target and calls InterfaceMC.instance.TryRepair(true).
            if (!PlayerItems.RemoveItem("ruby", NAprice, null, "silent"))
            {
                return;
            }
            foreach (var kvp in needed)
            {
                PlayerItems.AddItem(kvp.Value.typeName, kvp.Value.count, null, true);
            }
            if (repID == -2)
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade hotel") + NerdFlurry.gNum("count", NAprice), false);
            }
            else if(repID == -1)
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade storage") + NerdFlurry.gNum("count", NAprice), false);
            }
            else if(CarPark.carIDs.ContainsKey(repID))
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Upgrade " + CarPark.carIDs[repID].name + " car") + NerdFlurry.gNum("count", NAprice), false);
            }
            else
            {
                NerdFlurry.log("Spent ruby", NerdFlurry.str("Spend type", "Build decor") + NerdFlurry.gNum("count", NAprice), false);
            }
            InterfaceMC.instance.TryRepair(true);
        }
        else if (lastNA == NAType.lastseed)
        {
            seedLock = false;
            if (((Entity)NAtarget).setJob(NAstate))
            {
                ((Entity)NAtarget).openUp();
            } 
        }
    }

    /// <summary>
    /// Friends list built from Friends.instance.realFriends(). Mode true sorts with compByWorks and
    /// shows either a fixed cost of "15" or "Free!" depending on works; false sorts with compByLvl
    /// and shows levels. The list is always one longer than the friend count: the extra last row is
    /// an action entry whose text depends on the account and online state.
    /// </summary>
    public static void toFriendMenu(bool mode = false)
    {
        if (!ready) { return; }
        Scaleform.Value dp = friendMenu.GetMember("dataProvider");
        List<Friend> Friendlist = Friends.instance.realFriends();
        dp.SetArraySize((uint)(Friendlist.Count+1));
        if(mode)
            Friendlist.Sort(Friends.compByWorks);
        else
            Friendlist.Sort(Friends.compByLvl);
        Scaleform.Value current;
        for (int i = 0; i < Friendlist.Count; i++)
        {
            
            if(dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));                
            }
            current = dp.GetElement((uint)i);
            current.SetMember("txtName", Friendlist[i].Name);
            current.SetMember("blMode", true);
            current.SetMember("txtID", Friendlist[i].FBid);
            if (mode)
            {
                if (Friendlist[i].works > 0)
                {
                    current.SetMember("imgIcon", 1);
                    current.SetMember("txtLevel", "15");
                }
                else
                {
                    current.SetMember("imgIcon", 0);
                    current.SetMember("txtLevel", "Free!");
                }
            }
            else
            {
                current.SetMember("imgIcon", 3);
                current.SetMember("txtLevel", Friendlist[i].level.ToString());
            }
            // A face is written only when the friend has one, so a reused element can keep the
            // face of whoever held that row before.
            if (Friendlist[i].face != string.Empty)
            {
                current.SetMember("txtFace", Friendlist[i].face);
            }
        }
        // The action row is always replaced with a new object, so no friend fields stay in it.
        dp.SetElement((uint)Friendlist.Count, InterfaceMC.instance.CreateObject("Object"));
        current = dp.GetElement((uint)Friendlist.Count);
        if (FB.instance.myAcc == null)
        {
            current.SetMember("txtName", Language.GetValue("fc_fbcon"));
        }
        else if(Onliner.isOnline)
        {
            current.SetMember("txtName", Language.GetValue("fc_fbinvite"));
        }
        else
        {
            current.SetMember("txtName", Language.GetValue("fc_fbiscon"));
        }
        current.SetMember("blMode", false);
        current.SetMember("txtID", string.Empty);

        lastFriendCall = mode;
    }
    /// <summary>
    /// Writes the settings labels and checkbox states from SoundControl and Language.curLang; only
    /// "ru" and "en" light a language button. It fills the fields without opening the window.
    /// </summary>
    public static void toSettings()
    {
        if (!ready) { return; }
        settingsMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_setname"));
        if (FB.instance.myAcc == null)
        {
            settingsMenu.GetMember("txtFb").SetMember("text", Language.GetValue("fc_fbcon"));
        }
        else
        {
            settingsMenu.GetMember("txtFb").SetMember("text", Language.GetValue("fc_fbiscon"));
        }
        settingsMenu.GetMember("txtSound").SetMember("text", Language.GetValue("fc_sound"));
        settingsMenu.GetMember("txtMusic").SetMember("text", Language.GetValue("fc_music"));
        settingsMenu.GetMember("txtLang").SetMember("text", Language.GetValue("fc_lang"));
        settingsMenu.GetMember("txtLang1").SetMember("text", Language.GetValue("fc_rus"));
        settingsMenu.GetMember("txtLang2").SetMember("text", Language.GetValue("fc_eng"));

        settingsMenu.GetMember("cbSound").SetMember("checked", SoundControl.soundOn);
        settingsMenu.GetMember("cbMusic").SetMember("checked", SoundControl.musicOn);
        settingsMenu.GetMember("btnLang1").SetMember("checked", Language.curLang=="ru");
        settingsMenu.GetMember("btnLang2").SetMember("checked", Language.curLang == "en");
    }
    /// <summary>
    /// Confirmation prompt for leaving the game; it only sets texts and opens the window.
    /// </summary>
    public static void toExit()
    {
        if (!ready) { return; }
        exitMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_exit"));
        exitMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_yes"));
        exitMenu.GetMember("txtCancel").SetMember("text", Language.GetValue("fc_nope"));
        
        exitMenu.Invoke("open");
    }
    /// <summary>
    /// Opens the rating prompt and clears both rating flags on Player. The rate text is chosen by
    /// comparing Game.gameName with Game.AMAZON_RESORT_NAME.
    /// </summary>
    public static void toRate()
    {
        if (!ready) { return; }
        NerdFlurry.log("Rating", NerdFlurry.str("Event", "Open"), false);
        Player.tryLike = false;
        Player.tryLikeSession = false;
        starMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_starname"));
        string rateText = "";
        if(Game.gameName == Game.AMAZON_RESORT_NAME) rateText = Language.GetValue("fc_amamark");
        else rateText = Language.GetValue("fc_goomark");
        starMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_startext", rateText));
        starMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_gostar"));
        starMenu.GetMember("txtCancel").SetMember("text", Language.GetValue("fc_nostar"));
        starMenu.Invoke("open");
    }
    /// <summary>
    /// Confirmation window listing seeds (item names) for a factory craft. It stores the factory
    /// and craft name with lastNA lastseed so that buyAndRetry can start the job once the player
    /// proceeds. The craft's first drop item names the product in the text.
    /// </summary>
    public static void toLastSeed(List<string> seeds, Entity factory, string craft)
    {
        if (!ready) { return; }
        lastSeedMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_lasname"));
        lastSeedMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_lastext", Language.GetValue(factory.GetStateByName(craft).stateDrop.dropItems[0].itemType).ToLower()));
        lastSeedMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_proceed"));
        lastSeedMenu.GetMember("txtCancel").SetMember("text", Language.GetValue("fc_close"));

        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = lastSeedMenu.GetMember("dataProvider");
        // Устанавливаем длинну DP равной количества семян, от которых прибыль
        dp.SetArraySize((uint)seeds.Count);

        // Перебираем все найденные семена из списка
        for (int i = 0; i < seeds.Count; i++)
        {
            // Если в списке меньше, чем было раньше, добавляем объект LastSeedElement
            if (dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            // Получаем объект LastSeedElement и записываем в него данные:
            Scaleform.Value cur = dp.GetElement((uint)i);
            ItemType currItem = Items.GetItemType(seeds[i]);
            cur.SetMember("imgIcon", currItem.iconID);
            cur.SetMember("imgMark", 0);
            cur.SetMember("txtCount", string.Empty);
        }
        NAstate = craft;
        NAtarget = factory;
        lastNA = NAType.lastseed;
        lastSeedMenu.Invoke("open");
    }

    /// <summary>
    /// Invite window listing friends from notRealFriends(true); it does nothing while offline. A
    /// null result is treated as an empty list.
    /// </summary>
    public static void toInviteMenu()
    {
        if(!Onliner.isOnline || !ready) { return; }
        inviteMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_inname"));
        inviteMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_intext"));
        inviteMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_inact"));
        inviteMenu.GetMember("txtCheck").SetMember("text", Language.GetValue("fc_checkall"));

        Scaleform.Value dp = inviteMenu.GetMember("dataProvider");
        Friend[] invitees = Friends.instance.notRealFriends(true);
        int count;
        if (invitees == null)
        {
            count = 0;
        }
        else
        {
            count = invitees.Length;
        }
        dp.SetArraySize((uint)count);

        for (int i = 0; i < count; i++)
        {
            // Если в списке меньше чем было раньше, добавляем объект SeedElement
            if (dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            // Получаем объект InviteElement и записываем в него данные:
            Scaleform.Value cur = dp.GetElement((uint)i);
            cur.SetMember("txtName", invitees[i].Name);
            cur.SetMember("txtID", invitees[i].FBid);
        }
        inviteMenu.Invoke("open");
    }

    /// <summary>
    /// Daily bonus window. The header shows today's reward from bunusDays[BonusDayNum]. Each day
    /// row gets a mode: 2 for days before today, 1 for today and 0 for later days. Rows reuse the
    /// objects created in initFinal.
    /// </summary>
    public static void toBonus()
    {
        if (!ready) { return; }
        bonusMenu.GetMember("txtName").SetMember("text", Language.GetValue("fc_congr"));
        bonusMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_dbtext"));
        bonusMenu.GetMember("txtLabel").SetMember("text", Language.GetValue("fc_dbdays"));
        bonusMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_col"));
        bonusMenu.GetMember("txtCoin").SetMember("text", Player.instance.bunusDays[Player.BonusDayNum].count);
        if(Player.instance.bunusDays[Player.BonusDayNum].typeName == "ruby")
        {
            bonusMenu.GetMember("imgCoin").SetMember("numIcon", 1);
        }
        else
        {
            bonusMenu.GetMember("imgCoin").SetMember("numIcon", 2);
        }

        // "Поключаем" таблицу данных DataProvider в окне
        Scaleform.Value dp = bonusMenu.GetMember("dataProvider");
        
        // Пробегаем по всем бонусам и устанавливаем иконку для них
        for (int i = 0; i < Player.instance.bunusDays.Length; i++)
        {
            // Если в списке меньше, чем было раньше, добавляем объект BonusElement
            if (dp.GetElement((uint)i).IsUndefined())
            {
                dp.SetElement((uint)i, InterfaceMC.instance.CreateObject("Object"));
            }
            Scaleform.Value cur = dp.GetElement((uint)i);
            cur.SetMember("txtDay", Language.GetValue("fc_day", (i+1).ToString()));
            cur.SetMember("txtReward", Player.instance.bunusDays[i].count);
            if (Player.instance.bunusDays[i].typeName == "ruby")
            {
                cur.SetMember("imgIcon", 1);
            }
            else
            {
                cur.SetMember("imgIcon", 2);
            }

            if(i<Player.BonusDayNum)
            {
                cur.SetMember("intMode", 2);
            }
            else if(i == Player.BonusDayNum)
            {
                cur.SetMember("intMode", 1);
            }
            else
            {
                cur.SetMember("intMode", 0);
            }
        }
        bonusMenu.Invoke("open");
    }

    /// <summary>
    /// Alert window: issue 1, 2 and -1 pick fixed texts, and any other value is shown as a level
    /// number, so toAlert(7) reads the level message with "7".
    /// </summary>
    public static void toAlert(int issue = 1)
    {
        if (!ready) return;
        if (issue == 1)
        {
            alertMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_inet"));
        }
        else if(issue == 2)
        {
            alertMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_upsoon"));
        }
        else if (issue == -1)
        {
            alertMenu.GetMember("txtText").SetMember("text", Language.GetValue("ttr_END_TRANING"));
        }
        else
        {
            alertMenu.GetMember("txtText").SetMember("text", Language.GetValue("fc_getlev", issue.ToString()));
        }
            
        alertMenu.GetMember("txtButton").SetMember("text", Language.GetValue("fc_close"));
        alertMenu.Invoke("open");
    }
}
