/*
 * Receives events from the Scaleform interface movie and hands them to the game's static systems,
 * such as GUID, PlayerItems, PlayerEntities, Shop, Traning and CarPark. The first
 * OnRegisterSWFCallback stores the movie reference and runs one-time setup. After that, each
 * public handler turns a plain bool, int or string argument into game actions. DragItem writes
 * MainMC.activeClass and MainMC.activeItem, and OnMenuDrop and RedrawSeed later read them, so a
 * drag must be recorded before its drop is handled. Handlers that change player state set
 * needResave flags instead of saving on the spot.
 */
using System.Collections.Generic;

public class InterfaceMC : Scaleform.Movie {
	/// <summary>
	/// Turns true on the first callback, so the preloader notice, the resize and MainMC.tryInit run
	/// once even if the callback fires again.
	/// </summary>
	public static bool ready = false;
	private CameraMovie parent;
	/// <summary>
	/// Set by the constructor, so the most recently built movie wins.
	/// </summary>
	public static InterfaceMC instance;
	public InterfaceMC(CameraMovie parent, Scaleform.SFManager sfmgr, Scaleform.SFMovieCreationParams cp)
		: base(sfmgr, cp) {
		this.parent = parent;
		this.SFMgr = sfmgr;
		this.SetFocus(true);
		instance = this;
	}

	public static Scaleform.Value theMovie = null;

	/// <summary>
	/// Every call replaces theMovie, but the setup below runs only while ready is false.
	/// </summary>
	public void OnRegisterSWFCallback(Scaleform.Value movieRef) {
		theMovie = movieRef;
		if (!ready) {
			PreloaderMC.instance.UIReady();
			ready = true;

			// Passes the current screen size in pixels before MainMC.tryInit runs.
			theMovie.Invoke("resize", new object[] { UnityEngine.Screen.width, UnityEngine.Screen.height });
			MainMC.tryInit();
		}
	}

	public void ShopDrag(string entName) {
		// When the tutorial locks this building, the handler returns before any entity is created.
		if (Traning.lockBuild(entName)) return; //Need return cursor
		Shop.goodGrab = PlayerEntities.mapRoot.Invoke("CreateEntity", new object[] { entName, -50 });
		// If the map could not create the entity, nothing is dragged and the shop stays open.
		if (Shop.goodGrab == null || Shop.goodGrab.IsNull()) return;
		MainMC.instance.getNests(entName, Shop.goodGrab.GetMember("length").GetNumber(), Shop.goodGrab.GetMember("width").GetNumber());
		PlayerEntities.mapRoot.Invoke("startDrag", new object[] { Shop.goodGrab });
		Shop.visuals.Invoke("close");
		MainMC.instance.TryPlace(Shop.goodGrab.GetMember("x").GetNumber(), Shop.goodGrab.GetMember("y").GetNumber());
		// Remove returns true only while the name is still marked new, so the shop is rebuilt just
		// on the first drag of a new item.
		if (Shop.newNames.Remove(entName)) {
			Shop.resetShop(null);
		}
	}

	/// <summary>
	/// The argument is not used here or in the two handlers below; each only clears its GUID open
	/// flag.
	/// </summary>
	public void TaskMenuClose(bool inc) {
		GUID.taskMenuOn = false;
	}

	public void TimerClose(bool inc) {
		GUID.timerMenuOn = false;
	}

	public void StorageClose(bool inc) {
		GUID.storageOn = false;
	}

	public void ShopClose(int shopID) { // 0 is real mall, deco/cars > 0
		if (shopID > 0) {
			// The cast to TownShop happens only after both the lookup and the WhoAmI check confirm
			// a shop.
			EntityBase en = PlayerEntities.GetByID(shopID, EntityTypes.SHOP);
			if (en != null && en.WhoAmI == EntityTypes.SHOP)
				((TownShop)en).startTrade();
		}
		// If storage was open when the shop closed, it is reopened through Mobs.openWithFilter.
		if (GUID.storageOn)
			Mobs.openWithFilter();
	}

	public void TutorEvent(bool inc) {
		if (Traning.isActive)
			Traning.call(inc, string.Empty);
	}

	public void StopTutor(bool inc) { //clicked close buton
		if (Traning.isActive)
			Traning.currentState = TranStates.END_TRANING;
	}

	public void BankOpen(bool coin) {
		GUID.toBank(coin);
	}

	/// <summary>
	/// Offers are blocked during the tutorial, and offline play gets alert 1 instead.
	/// </summary>
	public void TapTapJoy(bool inc) {
		if (Traning.isActive) return;
		if (Onliner.isOnline) {
			TapjoyPlugin.ShowOffers();
		} else
			GUID.toAlert(1); //need no netw
	}

	public void BuyGround(bool where) {
		// GUID.lastTerrMode picks town or farm. In each levels entry, x is the required player
		// level and y the coin price. If the level check fails, nothing happens. Example:
		// townLevels[townOwned] = (3, 500), player level 4 and 600 coins, so 500 coins are removed
		// and townOwned goes up by one.
		if (GUID.lastTerrMode && (int)Landmark.instance.townLevels[Landmark.townOwned].x <= Player.instance.level) {
			if (PlayerItems.itemCount("coin") >= (int)Landmark.instance.townLevels[Landmark.townOwned].y) {
				PlayerItems.RemoveItem("coin", (int)Landmark.instance.townLevels[Landmark.townOwned].y, null, "Town block");
				Landmark.townOwned++;
				// townOwned has already been incremented here. Reaching 1 uses blockRoots[1],
				// while any later count skips one root; going from 1 to 2 uses blockRoots[3].
				if (Landmark.townOwned == 1)
					Fireworks.instance.onGetTerrain(Landmark.instance.blockRoots[Landmark.townOwned]);
				else
					Fireworks.instance.onGetTerrain(Landmark.instance.blockRoots[Landmark.townOwned + 1]);
				SoundControl.PlaySound("coin", true);
			} else
				GUID.toBank(true);
		} else if (!GUID.lastTerrMode && (int)Landmark.instance.farmLevels[Landmark.farmOwned].x <= Player.instance.level) {
			// With too few coins, the bank opens and nothing is bought.
			if (PlayerItems.itemCount("coin") >= (int)Landmark.instance.farmLevels[Landmark.farmOwned].y) {
				PlayerItems.RemoveItem("coin", (int)Landmark.instance.farmLevels[Landmark.farmOwned].y, null, "Farm block");
				Landmark.farmOwned++;
				// The farm block root is scaled by Entities.cSize before it is passed to the
				// fireworks.
				Fireworks.instance.onGetTerrain(Landmark.instance.farmBlocks[Landmark.farmOwned].root * Entities.cSize);
				SoundControl.PlaySound("coin", true);
			} else
				GUID.toBank(true);
		}
	}

	/// <summary>
	/// GUID.repID picks the target: -2 is the hotel, -1 the storage, a key of CarPark.carIDs a car,
	/// and anything else a decor. When the player cannot afford it, the NA window opens and the
	/// handler returns before needResave is set.
	/// </summary>
	public void TryRepair(bool inc) {
		if (GUID.repID == -2) {//hotel
			// The length check keeps levelStats[level + 1] in range. The price paid is the current
			// level's toNext.
			if (Hotel.instance.levelStats.Length > Hotel.level+1 
				&& Hotel.instance.levelStats[Hotel.level + 1].level <= Player.instance.level) {
				if (!PlayerItems.Enought(Hotel.instance.levelStats[Hotel.level].toNext)) {
					GUID.toNAWindow();
					return;
				}
				PlayerItems.pay(Hotel.instance.levelStats[Hotel.level].toNext, PlayerEntities.premade[(int)premadeObject.Hotel]);
				Fireworks.instance.onHotelGrade();
				Hotel.level++;
			}
		} else if (GUID.repID == -1) {//storage
			// The storage upgrade price comes from PlayerItems.toGrade. After paying, gradeLevel
			// rises and an item update is sent with an empty name.
			List<ItemStack> upPrice = PlayerItems.toGrade();
			if (!PlayerItems.Enought(upPrice.ToArray())) {
				GUID.toNAWindow();
				return;
			}
			PlayerItems.pay(upPrice.ToArray(), PlayerEntities.premade[(int)premadeObject.Storage]);
			PlayerItems.gradeLevel++;
			PlayerEntities.needResave = true;
			PlayerItems.OnItemsUpdate(string.Empty, 0);
		} else if (CarPark.carIDs.ContainsKey(GUID.repID)) { //cars IDS are negative
			Car aCar = CarPark.carIDs[GUID.repID];
			// A car already at its top level returns at once. With 3 levels and level 2, 3 >= 3
			// returns.
			if (aCar.level + 1 >= aCar.levels.Length)
				return; // not deley = not visual proble
			if (!PlayerItems.Enought(aCar.levels[aCar.level].priceToNext)) {
				GUID.toNAWindow();
				return;
			}
			PlayerItems.pay(aCar.levels[aCar.level].priceToNext, aCar.Visuals);
			aCar.level++;
			// The class name is reset after the level changes so the car's visuals match the new
			// level before switchAnim.
			aCar.Visuals.SetMember("className", aCar.faceName);
			aCar.switchAnim();
			if (!aCar.delivery)
				aCar.asShop.iconID = aCar.faceIcon + GUID.carKey;
		} else { //all grade-able decors
			// An ID that is not a decor returns without paying anything.
			EntityBase entToGr = PlayerEntities.GetByID(GUID.repID, EntityTypes.DECOR);
			if (entToGr == null || entToGr.WhoAmI != EntityTypes.DECOR)
				return;
			if (!PlayerItems.Enought(((Decor)entToGr).toBuild)) {
				GUID.toNAWindow();
				return;
			}
			PlayerItems.pay(((Decor)entToGr).toBuild, entToGr.Visuals);
			((Decor)entToGr).finish();
		}
		// Reached by every branch that did not return early, including a hotel whose next level is
		// not yet unlocked.
		PlayerEntities.needResave = true;
	}



	public void PortGet(bool inc) {
	}

	public void OpenQuest(string qName) {
		StoryList.tryOpenQuest(qName);
	}

	public void CloseQuest(bool inc) {
		StoryList.tryCollect();
	}

	public void BoostQuest(string i) {
		// int.Parse throws if the string from the movie is not a whole number.
		StoryList.tryBoost(int.Parse(i));
	}

	public void NABuy(bool inc) {
		GUID.buyAndRetry(0);
	}

	public void Boost(int objectID) {
		// Any entity type is looked up. An unknown ID does nothing.
		EntityBase ent = PlayerEntities.GetByID(objectID, EntityTypes.NONE);
		if (ent != null)
			ent.boost();
	}

	public void ShowHint(string stateName) { //used in Factory list
		// Without a last seeder there is nothing to show a hint for.
		if (GUID.lastSeeder == null)
			return;
		GUID.toHint(GUID.lastSeeder.GetStateByName(stateName));
	}

	public void DropReached(int icon, int count, int ID) {
		// A positive ID ends a movement delay. Otherwise the negative icon codes lower the
		// matching hidden counter by count; for example, coinHid 30 with count 10 becomes 20
		// before the coin display updates. Any other icon, such as -4 or 0, plays the storage
		// effect.
		if (ID > 0) {
			MovementHandler.delayOver(ID);
		} else if (icon == -1) {//ruby
			PlayerItems.rubyHid -= count;
			PlayerItems.OnItemsUpdate("ruby", 0);
		} else if (icon == -2) {//coin
			PlayerItems.coinHid -= count;
			PlayerItems.OnItemsUpdate("coin", 0);
		} else if (icon == -3) {//exp
			PlayerItems.expHid -= count;
			// The experience bar is recounted only when checkLevel returns true.
			if (Player.checkLevel())
				GUID.recountExpBar();
		} else if (icon == -5) {//ticket
			PlayerItems.tourHid -= count;
			GUID.playTourist(true);
			Mobs.instance.prettySpawn();
		} else //storage
			GUID.playStorage();
	}

	public void DragItem(string dropClass, string itemName) {
		// Both values are stored before the early return, so a later drop still sees "_none_"
		// drags.
		MainMC.activeClass = dropClass;
		MainMC.activeItem = itemName;
		if (dropClass == "_none_" || (dropClass == "storage" && GUID.shopMenu.GetMember("isOpen").GetBool()))
			return; //disable job of motion | ingnor draw from storage when shop menu opened
		if (dropClass == "storage") {
			// Storage items whose names end in "_food" drag as "an_", for example "corn_food". All
			// other storage items drag as "mob_".
			if (itemName.EndsWith("_food")) {
				PlayerEntities.mapRoot.Invoke("startItemDrag", new object[] { "an_" });
			} else
				PlayerEntities.mapRoot.Invoke("startItemDrag", new object[] { "mob_" });
		} else
			PlayerEntities.mapRoot.Invoke("startItemDrag", new object[] { dropClass });
	}

	public void OnLockDrag(string itemName) { //targets only storage items
		if (!Traning.isActive) // cut tap event in tutorial
			GUID.toNAWindow(itemName);
	}

	public void OnMenuDrop(int objectID) { //upon menu drop
		EntityBase objDrop = PlayerEntities.GetByID(objectID, EntityTypes.NONE);
		if (objDrop == null) {
			UnityEngine.Debug.LogError("Draged upon something odd with ID " + objectID);
			return;
		}
		// A factory accepts the item as a job only for "_none_" drags. A shop accepts one unit of
		// a storage item, up to the capacity of its own car or of the delivery car.
		if (objDrop.WhoAmI == EntityTypes.FACTORY && MainMC.activeClass == "_none_") {
			((Entity)objDrop).setJob(MainMC.activeItem);
		} else if (objDrop.WhoAmI == EntityTypes.SHOP && MainMC.activeClass == "storage") {
			Car face;
			if (((TownShop)objDrop).isCar)
				face = CarPark.carIDs[objDrop.ID];
			else
				face = CarPark.instance.delivery;
			// A false result is treated as overload. The repair menu is offered only when the car
			// can still level up and no tutorial is running.
			if (((TownShop)objDrop).currentJob.moveGoods(MainMC.activeItem, 1, face.maxCargo)) {
				((TownShop)objDrop).storeRecount();
				objDrop.needResave = true;
				GUID.toShopMenu((TownShop)objDrop, null);
				PlayerItems.visuals.Invoke("update");
			} else {//overload : go repair
				if (face.level < face.levels.Length - 1 && !Traning.isActive)
					GUID.toRepairMenu(face);
			}
		}
		// The drag class is cleared whatever was hit, so RedrawSeed does not treat a later tap as
		// a storage drag.
		MainMC.activeClass = string.Empty;
	}

	public void RedrawSeed(bool inc) {
		// After a storage drag, only the item panel is refreshed.
		if (MainMC.activeClass == "storage")
		{ PlayerItems.visuals.Invoke("update"); return; }
		// && binds tighter than ||. The handler stops if the tutorial has made its needed calls,
		// or whenever the NA window is open.
		if (Traning.isActive && Traning.callCounter >= Traning.callNedded
			|| GUID.NAWind.GetMember("isOpen").GetBool()) return;
		EntityBase tap = PlayerEntities.GetByID(MainMC.lastTap, EntityTypes.NONE);
		// Shops and unknown taps are not redrawn.
		if (tap == null || tap.WhoAmI == EntityTypes.SHOP) return;
		if (tap.WhoAmI == EntityTypes.GARDENBED) {
			// The item "empty" (after trimming) searches for READY beds; any other item searches
			// for IDLE ones.
			if (MainMC.activeItem.Trim() != "empty")
				((Entity)tap).tryFindGardenBed(StateType.IDLE, string.Empty, false);
			else
				((Entity)tap).tryFindGardenBed(StateType.READY, string.Empty, false);
		} else if (tap.WhoAmI == EntityTypes.PLANT) {
			if (MainMC.activeItem.StartsWith("cut_")) {
				// A cutting item on a plant with negative maxDrops closes the seed menu instead of
				// clicking the plant.
				if (((Plant)tap).maxDrops < 0)
					GUID.seedMenu.Invoke("close");
				else
					tap.OnClick();
			} else //seed event
				((Plant)tap).tryFindPlant(StateType.READY, false);
		} else if (tap.WhoAmI == EntityTypes.MOB) //sell mob on shop
			Mobs.openWithFilter();
		else if (tap.WhoAmI == EntityTypes.ANIMAL) { //clear an_ on animal
			PlayerEntities.TapHandler(((Entity)tap).nestID);
		} else if (tap.WhoAmI == EntityTypes.FACTORY) { // just refresh its slots
			((Entity)tap).openUp();
		} else //default
			tap.OnClick();
	}

	public void callFriend(bool inc, string txtID = "") {
		// There are three modes. When inc is true, only an empty txtID opens the friend list. When
		// inc is false, the shop menu is open and an ID is given, a worker is added. An empty ID
		// outside the tutorial starts the invite flow.
		if (inc) { //just open list Show&&txtID==string.Empty
			if (txtID != string.Empty)
				return;
			GUID.toFriendMenu(true);
			GUID.friendMenu.Invoke("update");
			PlayerItems.visuals.Invoke("close");
			GUID.friendMenu.Invoke("open");
		} else if (GUID.shopMenu.GetMember("isOpen").GetBool() && txtID != string.Empty) { //add worker
			// The friend menu is closed and updated even when the shop or the friend is not found.
			EntityBase lastFacOpened = PlayerEntities.GetByID(GUID.repID, EntityTypes.SHOP);
			if (lastFacOpened != null && lastFacOpened.WhoAmI == EntityTypes.SHOP) {
				PlayerItems.visuals.Invoke("open");
				if (Friends.instance.friends.ContainsKey(txtID)) {//add worker						
					((TownShop)lastFacOpened).addWorker(Friends.instance.friends[txtID]);
					GUID.toShopMenu((TownShop)lastFacOpened, null);
				}
			}
			GUID.friendMenu.Invoke("close");
			GUID.toFriendMenu(false);
			GUID.friendMenu.Invoke("update");
		} else if (txtID == string.Empty && !Traning.isActive) { // invite msg
			// An offline player gets alert 1, a player without a Facebook account is sent to
			// login, and everyone else gets the invite menu.
			if (!Onliner.isOnline)
				GUID.toAlert(1); //need no netw
			else if (FB.instance.myAcc == null)
				FB.instance.login();
			else {
				GUID.toInviteMenu();
			}
		}
	}

	public void turnSound(bool inc) {
		SoundControl.soundOn = inc;
	}

	public void turnMusic(bool inc) {
		SoundControl.musicOn = inc;
	}

	public void changeLang(int langNum) {
		string wanted;
		// langNum 1 selects "ru", and any other number selects "en".
		if (langNum == 1)
			wanted = "ru"; else wanted = "en";
		// Choosing the current language again skips the reload and the menu refreshes.
		if (wanted == Language.curLang)
			return;
		Language.curLang = wanted;
		Language.doLoad(Language.curLang);
		GUID.toSettings();
		Shop.resetShop(null);
		GUID.toFriendMenu(false);
		Player.needResave = true;
	}

	public void connectFb(bool inc) {
		if (!Traning.isActive && FB.instance.myAcc == null) {
			if (Onliner.isOnline)
				FB.instance.login();
			else
				GUID.toAlert(1);

		}
	}

	public void addSlot(int ID) {
		if (Traning.isActive) return;
		EntityBase lastFacOpened = PlayerEntities.GetByID(ID, EntityTypes.FACTORY);
		// Adding a slot needs a factory whose available slots are still below StackSlotMax.
		if (lastFacOpened == null || lastFacOpened.WhoAmI != EntityTypes.FACTORY
			|| ((Entity)lastFacOpened).stackSlotAvail >= ((Entity)lastFacOpened).StackSlotMax) // trying to add slot that not exist
			return;
		Entity fac = (Entity)lastFacOpened;
		// The price in rubies is (avail - base + 1) * 10; with base 2 and avail 3 that is 20. If
		// the payment fails, the slot count stays the same.
		if (!PlayerItems.RemoveItem("ruby", (fac.stackSlotAvail - fac.stackSlotBase + 1) * 10, fac.Visuals, "Factory slot"))
			return;
		fac.stackSlotAvail++;
		fac.needResave = true;
		fac.openUp();
	}

	public void storageGrade(bool inc) {
		GUID.toRepairMenu();
	}

	public void itemBoost(int iconID) {
		// Item boosts count only while the last NA window was a grade window.
		if (GUID.lastNA == NAType.grade)
			GUID.buyAndRetry(iconID);
	}

	public void ShopOpen(bool inc) {
		// Closing hides the tourist at once. Opening schedules a hide 0.2 seconds ahead, but only
		// when none is already pending (touristHide is negative).
		if (!inc)
			GUID.playTourist(false);
		else if (Clocks.touristHide < 0)
			Clocks.touristHide = UnityEngine.Time.time + 0.2f;
	}

	public void ExitGame(bool inc) {
		// Push notifications are generated only for the Android resort build, before the
		// application quits.
		if(Game.gameName == Game.ANDROID_RESORT_NAME)
			PushNotifications.instance.GenPushes();
		UnityEngine.Application.Quit();
	}

	public void ShopRemove(string itemName) {
		EntityBase face = PlayerEntities.GetByID(GUID.repID, EntityTypes.NONE);
		// Uses GUID.repID and the same cargo rule as OnMenuDrop, but moves one unit back out (-1).
		if (face == null || face.WhoAmI != EntityTypes.SHOP) return;
		int face_cl;
		if (((TownShop)face).isCar)
			face_cl = CarPark.carIDs[face.ID].maxCargo;
		else
			face_cl = CarPark.instance.delivery.maxCargo;
		((TownShop)face).currentJob.moveGoods(itemName, -1, face_cl);
		((TownShop)face).storeRecount();
		face.needResave = true;
		GUID.toShopMenu((TownShop)face, null);
	}

	public void BankBuy(string item) {
		// The Amazon build buys through the Amazon listener, and all other builds use AMListener.
		if (Game.gameName == Game.AMAZON_RESORT_NAME)
			AmazonIAPEventListener.instance.purchase(item);
		else
			AMListener.instance.purchase(item);
	}

	public void LevelUpClose(bool inc) {
		// Needs level 5 or higher, a Facebook account and a connection. A checked box posts the
		// new level; otherwise only the score is posted.
		if (Player.instance.level >= 5 && FB.instance.myAcc != null && Onliner.isOnline) { //not post level 1
			if (GUID.levelUp.GetMember("cbFb").GetMember("checked").GetBool())
				FB.instance.doPost("new level",
					Language.GetValue("POST_NEW_LEVEL", Player.instance.level.ToString()),
					Language.GetValue("PICTURE_LEVEL"), Language.GetValue("LINK_LEVEL"),
					Language.GetValue("LINK_LEVEL_NAME"), Language.GetValue("LINK_LEVEL_CAPTION"),
					Language.GetValue("LINK_LEVEL_DESCRIPTION"));
			else
				FB.instance.PostScore();
		}
		// The rate prompt appears only when all four conditions hold.
		if (Player.needLike && Player.tryLikeSession && Onliner.isOnline && Player.instance.level >= 5)
			GUID.toRate();
	}

	public void GoGoogle(bool inc) {
		if (inc)
			Player.instance.doRate();
	}

	public void BuyLastSeed(bool inc) {
		GUID.buyAndRetry(0);
	}

	public void AddFriends(Scaleform.Value toInvite) {
		if (!Onliner.isOnline) {
			GUID.toAlert(1);
			return;
		}
		string forPost = string.Empty;
		// At most 48 IDs are read. Only known friends still in state NONE are marked SENT and
		// joined with commas, so "a" and "b" give "a,b".
		for (uint i = 0, n = (uint)UnityEngine.Mathf.Min(toInvite.GetArraySize(), 48); i < n; i++) {
			string ID = toInvite.GetElement(i).GetString();
			if (Friends.instance.friends.ContainsKey(ID)
				&& Friends.instance.friends[ID].inviteState == friendInviteState.NONE) {//send only to not invited					
				Friends.instance.friends[ID].inviteState = friendInviteState.SENT;
				forPost += (forPost == string.Empty ? string.Empty : ",") + ID;
			}
		}
		// No invite request is sent when no friend qualified.
		if (forPost != string.Empty) {
			FB.instance.inviteFriends(forPost);
		}
	}

	public void BonusClose(bool inc) {
		// Clearing the reference after goFly makes a second close do nothing.
		if (Player.bonusVisuals != null) {
			Player.bonusVisuals.goFly(0);
			Player.bonusVisuals = null;
		}
	}

	public void TrashFocus(bool inc) {
		// The camera centers only if the clip named "tr_trash" is found.
		Scaleform.Value centerObj = PlayerEntities.getSingleClip("tr_trash", -2);
		if (centerObj != null)
			CameraMovie.centerOn(centerObj);
	}
}
