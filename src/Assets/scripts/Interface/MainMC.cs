using UnityEngine;

// Buildings.swf: the isometric map. Its ActionScript calls the public methods below by name.
public class MainMC : Scaleform.Movie {
	public static bool ready = false;
	public static int lastTap = -1;
	public static string activeClass = string.Empty;
	public static string activeItem = string.Empty;
	private CameraMovie parent;
	public static MainMC instance;
	public static Scaleform.Value theMovie = null;

	// The map's place on the screen (set by MoveViewPort/PanViewPort) and its zoom about the screen centre.
	private static Vector2 view = new Vector2(0, 0);
	private static float zoom = 1f;
	// A placed building picked up to be moved.
	private static int movingID = 0;
	private static Scaleform.Value moving = null;
	/// <summary>
	/// Makes tryInit run only once, even though both movies call it.
	/// </summary>
	private static bool started = false;

	public MainMC(CameraMovie parent, Scaleform.SFManager sfmgr, Scaleform.SFMovieCreationParams cp)
		: base(sfmgr, cp) {
		this.parent = parent;
		this.SFMgr = sfmgr;
		instance = this;
	}

	public void OnRegisterSWFCallback(Scaleform.Value movieRef) {
		theMovie = movieRef;
		PlayerEntities.mapRoot = theMovie;
		PlayerEntities.mapView = theMovie.GetMember("view");
		PlayerEntities.farmRoot = theMovie.GetMember("farm");
		PlayerEntities.cityRoot = theMovie.GetMember("city");
		PlayerEntities.groundRoot = theMovie.GetMember("ground");
		Landmark.grid = theMovie.GetMember("grid");
		Fireworks.overlay = theMovie.GetMember("overlay");
		tryInit();
	}

	// Runs the start once the map, the windows and the save are all there.
	public static void tryInit() {
		if (started || theMovie == null || InterfaceMC.theMovie == null || !Profile.ready)
			return;
		started = true;
		GUID.initPartial(InterfaceMC.theMovie);
		Game.instance.StartGame();
		GUID.initFinal();
		Harbor.init();
		Traning.Resume();
		if (!Traning.isActive)
			StoryList.checkActive();
		if (Player.needBonus) {
			Player.giveDaily();
			GUID.toBonus();
		}
		ready = true;
		Game.instance.killLoader();
	}

	// Where a map clip is on the screen (the interface movie's coordinates).
	public static Vector2 getScreenCoords(Scaleform.Value clip) {
		Scaleform.Value pt = clip.GetMember("screenPt");
		Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f);
		return new Vector2(c.x + ((float)pt.GetMember("x").GetNumber() + view.x - c.x) * zoom,
			c.y + ((float)pt.GetMember("y").GetNumber() + view.y - c.y) * zoom);
	}

	// Is the clip on the screen now?
	public static bool checkObject(Scaleform.Value clip) {
		if (clip == null || clip.IsNull() || clip.IsUndefined())
			return false;
		Vector2 s = getScreenCoords(clip);
		return s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height;
	}

	// Camera
	public void SetZoom(float newZoom) {
		zoom = newZoom;
		PlayerEntities.mapView.SetMember("scaleX", (double)zoom);
		PlayerEntities.mapView.SetMember("scaleY", (double)zoom);
		placeView();
	}

	public void MoveViewPort(int x, int y) {
		view = new Vector2(x, y);
		placeView();
	}

	public void PanViewPort(int dx, int dy) {
		view = new Vector2(view.x + dx, view.y + dy);
		placeView();
	}

	// The map point now at the screen's top left corner (at zoom 1): MoveViewPort(-p.x, -p.y) brings p there.
	public Vector2 GetViewPortOffset() {
		return new Vector2(-view.x, -view.y);
	}

	/// <summary>
	/// Uses the same formula as getScreenCoords, so zooming keeps the screen centre still.
	/// </summary>
	private static void placeView() {
		Vector2 c = new Vector2(Screen.width / 2f, Screen.height / 2f);
		PlayerEntities.mapView.SetMember("x", (double)(c.x + (view.x - c.x) * zoom));
		PlayerEntities.mapView.SetMember("y", (double)(c.y + (view.y - c.y) * zoom));
	}

	// Dragging a building: InterfaceMC.ShopDrag (a new one from the shop) and MoveStart (a placed one) set what is dragged.
	public void getNests(string entName, double length, double width) {
		EntityBase proto = Entities.GetEntityPrefab(entName);
		PlayerEntities.dragType = proto.WhoAmI;
		PlayerEntities.dragName = entName;
		PlayerEntities.dragSize = new Vector2((float)length / Entities.cSize, (float)width / Entities.cSize);
		PlayerEntities.dragSlot = proto.WhoAmI == EntityTypes.DECOR ? ((Decor)proto).bindTo : PlaceType.shop;
	}

	// Shows on the grid whether the dragged building fits at (x, y) (an animal: which nest takes it).
	public bool TryPlace(double x, double y) {
		float c = Entities.cSize;
		Vector2 size = PlayerEntities.dragSize;
		if (PlayerEntities.dragType == EntityTypes.SHOP || PlayerEntities.dragType == EntityTypes.DECOR)
			return !Landmark.drawGrid(PlayerEntities.dragSlot,
				new Vector2(((float)x + 0.5f * size.x * c) / c, ((float)y + 0.5f * size.y * c) / c), PlayerEntities.dragName);
		if (PlayerEntities.dragType == EntityTypes.ANIMAL)
			return !PlayerEntities.lightNest(PlayerEntities.dragName, (float)x, (float)y);
		int px = Mathf.RoundToInt((float)x / c);
		int py = Mathf.RoundToInt((float)y / c);
		bool taken = PlayerEntities.checkSpot(px, py, (int)size.x, (int)size.y);
		Landmark.singleGrid((int)(px * c), (int)(py * c), (int)(size.x * c), (int)(size.y * c), taken ? GridColors.red : GridColors.green);
		return !taken;
	}

	// Map callbacks

	public void TapObject(int objectID) {
		if (CameraMovie.isScrolling)
			return;
		PlayerEntities.unGrab();
		lastTap = objectID;
		PlayerEntities.TapHandler(objectID);
	}

	// The dragged building is now at (x, y).
	public void DragMove(double x, double y) {
		// A new building from the shop comes before a placed one being moved.
		Scaleform.Value clip = Shop.goodGrab != null ? Shop.goodGrab : moving;
		if (clip == null)
			return;
		clip.Invoke("moveTo", (int)x, (int)y, 0);
		TryPlace(x, y);
	}

	// A building from the shop let go at (x, y).
	public void DropBuilding(double x, double y) {
		Scaleform.Value clip = Shop.goodGrab;
		if (clip == null)
			return;
		clip.Invoke("moveTo", (int)x, (int)y, 0);
		PlayerEntities.tryEntityBuy(PlayerEntities.dragName, clip);
	}

	// A placed building's drag timer ran out: it is picked up and frees its cells.
	public void MoveStart(int objectID) {
		EntityBase ent = PlayerEntities.GetByID(objectID);
		if (ent == null || !ent.movable)
			return;
		movingID = objectID;
		moving = ent.Visuals;
		PlayerEntities.unRegister(ent);
		getNests(ent.name, moving.GetMember("length").GetNumber(), moving.GetMember("width").GetNumber());
		TryPlace(moving.GetMember("x").GetNumber(), moving.GetMember("y").GetNumber());
	}

	// A moved building let go at (x, y): it stays there if the spot is free, else goes back.
	public void DropMoved(int objectID, double x, double y) {
		if (movingID != objectID)
			MoveStart(objectID);
		if (movingID != objectID)
			return;
		Scaleform.Value clip = moving;
		// Cleared before tryBack, so later drags no longer move this clip.
		movingID = 0;
		moving = null;
		clip.Invoke("moveTo", (int)x, (int)y, 0);
		PlayerEntities.tryBack(clip);
	}

	// An item dragged from a menu (InterfaceMC.DragItem set activeClass/activeItem) let go on a map object.
	public void DropItem(int objectID) {
		EntityBase target = PlayerEntities.GetByID(objectID);
		if (target == null)
			return;
		if (activeClass == "storage") {
			if (target.WhoAmI == EntityTypes.MOB)
				Mobs.itemDrag((SingleMob)target, activeItem);
			else if (target.WhoAmI == EntityTypes.ANIMAL) {
				EntityState fed = ((Entity)target).GetStateByName(petStates.fed.ToString());
				if (fed != null && fed.requiredItems.Length > 0 && fed.requiredItems[0].typeName == activeItem)
					((Entity)target).setJob(fed.name);
			}
		} else if (target.WhoAmI == EntityTypes.GARDENBED && activeClass == "gb_")
			((Entity)target).setJob(activeItem);
		else if (target.WhoAmI == EntityTypes.ANIMAL && activeClass == target.name)
			((Entity)target).setJob(activeItem);
		else if (target.WhoAmI == EntityTypes.PLANT && activeClass == "tr_")
			((Plant)target).action(activeItem);
	}
}
