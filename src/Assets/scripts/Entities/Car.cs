/*
 * Models one player vehicle. It is either the delivery car or a trading car that also acts as a
 * TownShop. Its level picks a row of levels, which gives its cargo, sprite and icon. init creates
 * the Scaleform visual, registers the car in CarPark.carIDs and builds the linked shop for trading
 * cars. goThere, goTrade and goBack turn routes into SingleMover paths. Each path goes straight
 * into MovementHandler.movers, or into MovementHandler.onHold under the id returned by an
 * item-transfer animation. state, dir and delivery together choose the clip in switchAnim, so they
 * must be set before it runs.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CarLevel {
	/// <summary>
	/// A level with zero cargo is treated as broken: switchAnim plays the repair clip and OnClick
	/// opens the repair menu.
	/// </summary>
	public int maxCargo;
	public string carFace;
	public int carIcon;
	public ItemStack[] priceToNext;
}

[System.Serializable]
public class Car : EntityBase {
	[System.NonSerialized]
	public bool parked = true, delivery;
	[System.NonSerialized]
	public CarState state;
	/// <summary>
	/// onTheRun stays true from departure until reset; forward is true on outbound legs and false
	/// after goBack.
	/// </summary>
	[System.NonSerialized]
	public bool onTheRun, forward;
	[System.NonSerialized]
	public direction dir = direction.downLeft;
	[System.NonSerialized]
	SingleMover nextTrip;

	public int levelNeeded;
	/// <summary>
	/// parkPos is the park origin and selfPos is this car's offset in it, so the parked world
	/// position is selfPos + parkPos.
	/// </summary>
	public Vector2 parkPos, selfPos;
	public Scaleform.Value parkContainer;
	public int level;
	public CarLevel[] levels;
	/// <summary>
	/// For trading cars, x is an index into Landmark.instance.blockRoots and y is a slot number in
	/// that block. Together they mark the cell the next trip starts from.
	/// </summary>
	public Vector2 lastPoint;
	/// <summary>
	/// Direction of the previous trading leg; goTrade uses it so the next cell does not send the
	/// car straight back.
	/// </summary>
	public OrArrow lastShift = OrArrow.left;
	
	public TownShop asShop; //for fast actions link

	//animation
	static string up = "Up", down = "Down", stay="wait", left = "Left", prefix = "m", ready = "takeMe", safe = "Save", empty = "Empty", pro = "Pro";
	/// <summary>
	/// Builds the clip name from fragments. Waiting, trading car, facing upLeft gives
	/// "wait"+"Up"+"Pro" = "waitUpPro". Moving empty, facing downRight gives
	/// "m"+"Empty"+"Down"+"Left" = "mEmptyDownLeft".
	/// </summary>
	public void switchAnim(){
		if (Visuals == null || Visuals.IsNull ())
			return;
		if (maxCargo == 0) {
			Visuals.Invoke ("playAnim", "repair", false);
			return;
		}
		View newView = new View ();
		if (state == CarState.idle) {
			newView.name = stay + down;
		} else if (state == CarState.wait) {
			newView.name = stay;
			if (dir == direction.downRight || dir == direction.downLeft)
				newView.name += down;
			else
				newView.name += up;
			if (!delivery)
				newView.name += pro;
		} else if (state == CarState.collect) {
			newView.name = ready;
		} else {
			// The box, empty and safe states all land here and loop their clip.
			newView.loop = loopType.PERMANENT; //!only moving
			newView.name = prefix;
			if (state == CarState.empty)
				newView.name += empty;
			if (dir == direction.downRight || dir == direction.downLeft)
				newView.name += down + left;
			else
				newView.name += up + left;
			if (state == CarState.safe)
				newView.name += safe;
		}
		// No right-facing clips exist, so right-facing directions mirror the Left clips through
		// revert.
		revert = dir == direction.downRight || dir == direction.upRight;
		// The isometric footprint swaps axes with direction: 160 by 80 for downRight and upLeft,
		// 80 by 160 otherwise.
		if (dir == direction.downRight || dir == direction.upLeft) {
			Visuals.SetMember ("length", 160);
			Visuals.SetMember ("width", 80);
		}else
		{
			Visuals.SetMember ("length", 80);
			Visuals.SetMember ("width", 160);
		}
		playAnimation (newView);
	}

	public int maxCargo{
		get{return levels[level].maxCargo;}
	}

	public string faceName{
		get{return levels[level].carFace;}
	}
	public int faceIcon{
		get{return levels[level].carIcon;}
	}

	/// <summary>
	/// parkContainer must already be set, because the new visual is added to it; CarPark.init does
	/// this before calling here.
	/// </summary>
	public void init(){
		ID = PlayerEntities.assignID;
		CarPark.carIDs.Add (ID, this);
		Visuals = PlayerEntities.mapRoot.Invoke ("CreateEntity", faceName, ID);
		parkContainer.Invoke("addIsoChild", Visuals);
        Visuals.Invoke("moveTo", (int)selfPos.x, (int)selfPos.y, 0);
		Visuals.GetMember ("displaySprite").GetMember ("contactPoint").SetMember ("y", -120);

        pos = selfPos + parkPos;
		parked = true;
		switchAnim ();

		delivery = name == CarPark.instance.delivery.name;
		if (!delivery) {
			// The shop prefab is found by "sh_" + name. It shares this car's ID and Visuals, so
			// shop bubbles and icons draw on the car sprite.
			asShop = (TownShop)Entities.GetEntityPrefab ("sh_" + name);
			asShop.ID = ID;
			asShop.currentJob = new TraderLot (asShop.myGoods);
			asShop.Visuals = Visuals;
			asShop.iconID = faceIcon + GUID.carKey;
		} else {
			asShop = null;
		}
	}

	/// <summary>
	/// Delivery trip to a slot. If a shop stands at that slot with required items, the items
	/// animate from storage onto the car. The mover is then held in onHold under the id that
	/// AddSmoothStack returns, instead of starting at once.
	/// </summary>
	public void goThere( Vector2 point ){
		lastPoint = point;
		onTheRun = true;
		forward = true;
		dir = direction.downLeft;
		state = CarState.box;
		SingleMover mover = new SingleMover(this, Trailer.carTrail (point, delivery, false), false);
        TownShop buyer = PlayerEntities.getByActualSlot(lastPoint);
        if (buyer == null || buyer.currentJob.requiredItems.Count == 0)
            MovementHandler.movers.Add(mover);
        else {
            int moverID = PlayerItems.instance.AddSmoothStack(buyer.currentJob.requiredItems, PlayerEntities.premade[(int)premadeObject.Storage], Visuals);
            MovementHandler.onHold[moverID] = mover;
        }
    }

	/// <summary>
	/// Moves a trading car one hop to a random nearby cell. It goes home once the job timer has
	/// passed. With init true it resumes a saved job: it starts from cell (0,0) and holds the mover
	/// behind a goods animation. Otherwise it pauses the mover 2.5 seconds.
	/// </summary>
	public void goTrade(bool init = false){
		if (delivery || asShop==null)
			return;
		if (asShop.currentJob.timer <= Clocks.time) {
            goBack();
            return;
		}
        if (init)
        {
            lastPoint = new Vector2(0, 0); lastShift = OrArrow.left;
            onTheRun = true;
            forward = true;
            dir = direction.upLeft;
            state = CarState.box;
        }
        else
        {
            // The wait clip shows during the pause. state then goes back to box so the mover's
            // later switchAnim picks a driving clip.
            state = CarState.wait;
            switchAnim();
            state = CarState.box;
        }
		List<Vector2> points = new List<Vector2> ();
		List<Vector2> tops = new List<Vector2>();
		// Adds a slot two steps away in the same block: 3 gives 1 and 0 gives 2, unless lastShift
		// would reverse the previous leg. Slot 1 of the beach block is excluded.
		if ((lastShift!=OrArrow.bottom || lastPoint.x == Landmark.instance.beachRoot) && lastPoint.y > 1){
			tops.Add (new Vector2 (lastPoint.x, lastPoint.y - 2));
		}else if (lastShift!=OrArrow.up && lastPoint.y <2){
			if (lastPoint.x != Landmark.instance.beachRoot || lastPoint.y != 1)
				tops.Add (new Vector2 (lastPoint.x, lastPoint.y + 2));
		}
		// Adds the paired slot in the same block: odd slots pair with y - 1 (3 gives 2) and even
		// slots with y + 1 (2 gives 3).
		if (lastShift!=OrArrow.right && lastPoint.y % 2 != 0) {
			tops.Add (new Vector2 (lastPoint.x, lastPoint.y - 1));
		} else if (lastShift != OrArrow.left && lastPoint.y % 2 == 0) {
			if (lastPoint.x != Landmark.instance.beachRoot || lastPoint.y != 2) 
				tops.Add (new Vector2 (lastPoint.x, lastPoint.y + 1)); 
		}
		//top enter first;
		//if not in top ruffle bottom
		int slotX = (int)lastPoint.x;
		// Fills up to three candidates from other blocks. It skips the current block and blocks
		// past townOwned, except the beach block. A block counts if it shares a column or row with
		// the current one and lies within 12 cells of it; the car keeps the same slot y.
		for (int i = 0; tops.Count<3 && i < Landmark.instance.blockRoots.Length; i++) {
			if (i == slotX || i>Landmark.townOwned && i != Landmark.instance.beachRoot)
				continue;
			if (Landmark.instance.blockRoots [i].x == Landmark.instance.blockRoots [slotX].x) {
				if (lastShift != OrArrow.up && Landmark.instance.blockRoots [i].y > Landmark.instance.blockRoots [slotX].y && (Landmark.instance.blockRoots [i].y - Entities.cSize*12) < Landmark.instance.blockRoots [slotX].y
					&& (i != Landmark.instance.beachRoot || lastPoint.y!=3)) {
					
						tops.Add (new Vector2 (i, lastPoint.y));
				}else if (lastShift!=OrArrow.bottom && Landmark.instance.blockRoots [i].y < Landmark.instance.blockRoots [slotX].y && (Landmark.instance.blockRoots [i].y + Entities.cSize*12) > Landmark.instance.blockRoots [slotX].y)
					tops.Add (new Vector2 (i, lastPoint.y));
			} else if (Landmark.instance.blockRoots [i].y == Landmark.instance.blockRoots [slotX].y) {
				if (lastShift != OrArrow.left && Landmark.instance.blockRoots [i].x > Landmark.instance.blockRoots [slotX].x && (Landmark.instance.blockRoots [i].x - Entities.cSize*12) < Landmark.instance.blockRoots [slotX].x)
					tops.Add (new Vector2 (i, lastPoint.y));
				else if (lastShift!=OrArrow.right && Landmark.instance.blockRoots [i].x < Landmark.instance.blockRoots [slotX].x && (Landmark.instance.blockRoots [i].x + Entities.cSize*12 )> Landmark.instance.blockRoots [slotX].x && (i != Landmark.instance.beachRoot || lastPoint.y!=3))
					tops.Add (new Vector2 (i, lastPoint.y));
			}
		}
		Vector2 target = tops [UnityEngine.Random.Range (0, tops.Count)];
		Vector2 cross = Trailer.getCrossroad ((int)target.x, (int)target.y, moverType.wagon);
		// The larger axis of the gap picks lastShift. From pos (0,0) to cross (30,10), dif = 20,
		// which is above 0, and x grows, so the shift is right.
		float dif = Mathf.Abs (cross.x - pos.x) - Mathf.Abs (cross.y-pos.y);
		if (dif>0){
			if (cross.x > pos.x)
				lastShift = OrArrow.right;
			else 
				lastShift = OrArrow.left;
		}
		else{
			if (cross.y < pos.y)
				lastShift = OrArrow.up;
			else
				lastShift = OrArrow.bottom;
		}
		// The path starts at the current cell's crossroad and stops 30% to 100% of the way to the
		// target. With len 100 and a random value of 0.5, the stop is 65 units along.
		points.Add(Trailer.getCrossroad((int)lastPoint.x, (int)lastPoint.y, moverType.wagon));
		float len = Vector2.Distance (points[0], cross) ;
		points.Add (Vector2.MoveTowards (points[0], cross, len * (0.3f + 0.7f*UnityEngine.Random.value)));
		// lastPoint moves to the target even though the car stops short of it.
		lastPoint = target;
		if (init) {
			int moverID = PlayerItems.instance.AddSmoothStack (asShop.currentJob.requiredItems, PlayerEntities.premade [(int)premadeObject.Storage], Visuals);
            pos.y = points[0].y;
            MovementHandler.onHold [moverID] = new SingleMover (this, points, false);
		} else {
			SingleMover mover = new SingleMover(this, points, false);
			mover.paused = true;
			mover.wait = Time.time + 2.5f;
			MovementHandler.movers.Add (mover);
		}
	}

	/// <summary>
	/// Plays the unloaded wait clip (delivery) or the empty clip, turns dir by 180 degrees, then
	/// drives in the empty state. The delivery car returns to parkPos; trading cars return to their
	/// own x at the trail end's y.
	/// </summary>
	public void goBack(){
		forward = false;
		state = (delivery)?CarState.wait:CarState.empty;
		switchAnim ();
		if (dir == direction.downLeft)
			dir = direction.upRight;
		else if (dir == direction.downRight)
			dir = direction.upLeft;
		else if (dir == direction.upLeft)
			dir = direction.downRight;
		else if (dir == direction.upRight)
			dir = direction.downLeft;
		state = CarState.empty;
		// true asks Trailer.carTrail for the return trail.
		List<Vector2> points = Trailer.carTrail (lastPoint, delivery, true);
		if (!delivery)
			points.Add (new Vector2 (parkPos.x + selfPos.x, points [points.Count - 1].y));
		else
			points.Add (parkPos);
		SingleMover mover = new SingleMover (this, points, false);
		if (delivery) {
            TownShop buyer = PlayerEntities.getByActualSlot(lastPoint);
            // If the buyer has required items, they animate from the car to the buyer before the
            // held mover is released.
            if (buyer == null || buyer.currentJob==null || buyer.currentJob.requiredItems.Count == 0)
                MovementHandler.movers.Add(mover);
			else {
				int moverID = PlayerItems.instance.AddSmoothStack (buyer.currentJob.requiredItems, Visuals, buyer.Visuals);
				MovementHandler.onHold [moverID] = mover;
			}
		} else {
			MovementHandler.movers.Add (mover);
		}
	}

	/// <summary>
	/// Called on arrival home. Trading cars are re-added to the park container and repositioned. A
	/// timer below zero marks a finished job, so the collect bubble is shown.
	/// </summary>
	public void reset(){
		onTheRun = false;
		state = CarState.idle;
		dir = direction.downLeft;
		switchAnim ();
		SoundControl.PlaySound ("car", true);
		if (!delivery) {
			parkContainer.Invoke("addIsoChild", Visuals);
			Visuals.Invoke ("moveTo", (int)selfPos.x, (int)selfPos.y, 0);

			pos = selfPos + parkPos;

			if (asShop.currentJob.timer < 0) {
				asShop.bubble = 1;
			}
		}
	}
	/// <summary>
	/// The camera centres even when the level gate then blocks the click. After the gate: delivery
	/// or broken cars open the repair menu; a running job opens the timer menu. Once the timer has
	/// expired, a car still driving ignores the click. Timer -1 collects, and any other expired
	/// timer opens the shop menu.
	/// </summary>
	public override void OnClick(){	
		if (Traning.isActive)
			return;
		CameraMovie.centerOn (Visuals);
		if (Player.instance.level < levelNeeded){
			GUID.toAlert(levelNeeded);
			return;
		}
		if (onTheRun && delivery)
			return;
		if (delivery || maxCargo == 0) {
			GUID.toRepairMenu (this);
			GUID.repairMenu.Invoke ("open");
		} else if (asShop.currentJob.timer > Clocks.time) {
			GUID.toTimerMenu (asShop);
			GUID.timerMenu.Invoke ("open");
		} else {
			if (onTheRun)
				return;
			if (asShop.currentJob.timer < 0)
				asShop.collect ();
			else
				GUID.toShopMenu (asShop, this);
		}
	}
	public JSONObject serialize(){
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		data.AddField ("lev",level.ToString());
		// A job whose timer is 0 is not saved.
		if (!delivery && asShop.currentJob != null && asShop.currentJob.timer!=0)
			data.AddField ("job", asShop.currentJob.serialize ());
		return data;
	}

	public void load(JSONObject obj){
		if (obj.HasField ("lev")) {
			// Mathf.Max keeps a saved level from lowering the current one; the visual is then
			// switched to that level's sprite.
			level = Mathf.Max(level, int.Parse (obj.GetField ("lev").str));
            this.Visuals.SetMember("className", this.faceName);
            this.switchAnim();
			if (!delivery && asShop != null)
				asShop.iconID = faceIcon + GUID.carKey;
		}
		if (!delivery && obj.HasField ("job")) {
			asShop.currentJob = new TraderLot (obj.GetField ("job"), asShop.myGoods);
			asShop.timeNum = asShop.currentJob.totalGoods;
			// A saved timer that has passed, and is not 0, becomes -1 with the collect bubble. A
			// future timer resumes trading through goTrade(true).
			if (asShop.currentJob.timer < Clocks.time && asShop.currentJob.timer != 0) {
				asShop.currentJob.timer = -1;
				asShop.bubble = 1;
			} else if (asShop.currentJob.timer > Clocks.time)
				goTrade (true);
		}
	}
}
