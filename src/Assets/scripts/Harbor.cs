/*
 * Runs the harbor ship cycle, driven by the static phase and nextShip values. Phase 3 means the
 * ship idles at its start point. sendShip sails it in (phase 4), and on arrival spawn walks the
 * tourists out along arrivalTrail (phase 5) and schedules nextShip. check runs each clock step;
 * once nextShip is reached, tourists walk the reversed trail back (phase 1). When all have
 * boarded, the ship sails out via shipTurn to shipEnd (phase 2), then snaps back to the start
 * (phase 3). shipArrived advances the phases and must receive every mover that finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Scaleform;

public class Harbor : MonoBehaviour {
	/// <summary>
	/// nextShip is -1 while no departure is scheduled and 0 once the return has been triggered.
	/// Otherwise it holds the Clocks.time at which tourists are recalled.
	/// </summary>
	public static float reEnter;
	public static int tourMove;
	public static int phase;
	public static int tourSize;
    public static Dictionary<string, int> names;

	public static Harbor instance;
	public static long nextShip = -1;
	public int wait;
	public Vector2 shipStart;
	public Vector2 shipStay;
	public Vector2 shipTurn;
	public Vector2 shipEnd;
	public List<Vector2> arrivalTrail;
	public EntityBase ship;
    public static ItemFly rewardExp;
    public static ItemFly rewardCoin;

	void Awake(){
		instance = this;
		// Inspector positions are scaled by Entities.cSize once here; everything later uses them
		// directly as map positions.
		shipStart *= Entities.cSize;
		shipStay *= Entities.cSize;
		shipTurn *= Entities.cSize;
		shipEnd *= Entities.cSize;
		ship.pos = shipStay;
	}

    public static void init(){
        rewardExp = new ItemFly("exp", Hotel.level, PlayerEntities.premade[(int)premadeObject.Hotel], true);
        rewardCoin = new ItemFly("coin", Hotel.profit, PlayerEntities.premade[(int)premadeObject.Hotel], true);
        if (!Traning.isActive){
            // A departure time that expired while the game was closed is dropped, so the ship
            // resets to its start point instead of recalling tourists.
            if (nextShip <= Clocks.time){
                nextShip = -1;
            }
            if (nextShip < 0){

                instance.ship.Visuals.Invoke("moveTo", (int)instance.shipStart.x, (int)instance.shipStart.y, 0);
                instance.ship.pos = instance.shipStart;
                phase = 3;
                PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", 3, 1);
            }
        }
        // Each call to init adds another subscription, so check would run once per call on every
        // step.
        Clocks.stepUpdate += Harbor.check;
    }

	public static void check(){
        // The nextShip > 0 test excludes both the idle value -1 and the pending value 0.
        if (nextShip > 0 && nextShip <= Clocks.time && !Traning.isActive){
			nextShip = 0;
			instance.sendShip();
			if (GUID.portMenu.GetMember("isOpen").GetBool()){
				GUID.toPort();
			}
			Player.needResave = true;
		} else if (GUID.portMenu.GetMember("isOpen").GetBool() && nextShip > 0){
			float timer = nextShip - Clocks.time;
			GUID.portMenu.GetMember("txtComment").SetMember("text", Clocks.secToStr(timer));
			// fltTimer is the percent of the wait that has elapsed. For example, with wait 10 and
			// 300 left: (1 - 300/600) * 100 = 50.
			GUID.portMenu.SetMember("fltTimer", (1f - timer/(instance.wait * 60)) * 100);
			GUID.portMenu.Invoke("update");
		}
	}

	public void sendShip(){
        if (Traning.isActive){
            phase = 5;
            StartCoroutine(spawn(false));
        } else if (nextShip == 0){
			phase = 1;
			StartCoroutine(spawn(true));
		} else {
			phase = 4;
			List<Vector2> moveArrival = new List<Vector2>();
			moveArrival.Add(instance.shipStay);
			float dist = Vector2.Distance(instance.shipStart, instance.shipStay) - 240;
			// The ship starts part of the way toward shipStay. For example, with a distance of
			// 3000 at zoom 1, it is placed min(2760, 2350) = 2350 along, leaving 650 to sail.
			instance.ship.pos = Vector2.MoveTowards(instance.shipStart, instance.shipStay, Mathf.Min(dist, 2500 * CameraMovie.currentZoom - 150));
			instance.ship.Visuals.Invoke("playAnim", "p_move", true);
			MovementHandler.movers.Add(new SingleMover(instance.ship, moveArrival, false));
			PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", -1, 1);
		}
	}

	public void shipArrived(EntityBase mover){
		// Kids are removed without decrementing tourMove, so only the adult tourists count toward
		// tourSize.
		if (mover.name == "kid"){
			PlayerEntities.mapRoot.Invoke("DestroyEntity", mover.Visuals);
			mover.Visuals = null;
			return;
		}
		
		if (phase == 1 || phase == 5){
            // During the HELLO_1 training step the first arrival stays visible as the host and
            // advances training instead of being destroyed.
            if (Traning.isActive && Traning.currentState == TranStates.HELLO_1){
                MovementHandler.followID = -1;
                mover.Visuals.Invoke("playAnim", "hungry", false);
                Traning.host = mover;
                Traning.call(true);
            } else {
                PlayerEntities.mapRoot.Invoke("DestroyEntity", mover.Visuals);
			    mover.Visuals = null;
                tourMove--;
                if (phase == 5){
                    rewardExp.goFly(0);
                    rewardCoin.goFly(0);
                    if (Traning.isActive && Traning.currentState < TranStates.HARBOR_3){
                        MovementHandler.followID = -1;
                        Traning.call(true);
                    }
                }
                // When the last tourist of a recall boards (phase 1), the ship leaves. When the
                // last one of an arrival finishes (phase 5), the cycle rests at phase 0 until
                // nextShip is due.
                if (tourMove <= 0){
                    if (phase == 1){
				        SoundControl.PlaySound("ship", true);
				        List<Vector2> moveArrival2 = new List<Vector2>();
				        moveArrival2.Add(shipTurn);
				        moveArrival2.Add(shipEnd);
				        ship.Visuals.Invoke("playAnim", "p_move", true);
				        phase = 2;
				        MovementHandler.movers.Add(new SingleMover(ship, moveArrival2, false));
                    } else {
				        phase = 0;
                    }
			    }
            }
		} else if (phase == 2){
			ship.Visuals.Invoke("moveTo", (int)shipStart.x, (int)shipStart.y, 0);
			ship.pos = shipStart;
			PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", 3, 1);
			phase = 3;
			nextShip = -1;
			if (GUID.portMenu.GetMember("isOpen").GetBool()){
				GUID.portMenu.Invoke("close");
			}
		} else if (phase == 4){
			ship.Visuals.Invoke("playAnim", "p_stay", false);
			SoundControl.PlaySound("ship", true);
			phase = 5;
            // In the HELLO_1 training step only a single host entity walks from the first to the
            // second trail point, followed by the camera, instead of a full tour.
            if (Traning.isActive && Traning.currentState == TranStates.HELLO_1){
                List<Vector2> moveArrival = new List<Vector2>();
                moveArrival.Add(this.arrivalTrail[1]);
                EntityBase follower = new EntityBase();
                follower.ID = PlayerEntities.assignID;
                follower.pos = this.arrivalTrail[0];
                follower.Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", Mobs.instance.hostName, follower.ID);
                follower.name = "mob";
                follower.Visuals.Invoke("moveTo", (int)follower.pos.x, (int)follower.pos.y, 0);
                follower.Visuals.Invoke("playAnim", "moveLeft", true);
                follower.Visuals.SetMember("enabled", false);
                follower.WhoAmI = EntityTypes.SHIP;
				MovementHandler.followID = follower.ID;
                MovementHandler.movers.Add(new SingleMover(follower, moveArrival, false));
                PlayerEntities.cityRoot.Invoke("order");
            } else {
                StartCoroutine(spawn());
            }
		}
	}

    public IEnumerator spawn(bool revert = false){
        // The host face is excluded from the pool, so tourists never use it.
        names = new Dictionary<string, int>();
        for (int i = 0; i < Mobs.instance.mobNames.Length; i++){
            if (Mobs.instance.mobNames[i] != Mobs.instance.hostName){
                names.Add(Mobs.instance.mobNames[i], 0);
            }
        }
        tourSize = Mobs.instance.walkers;
        tourMove = tourSize;
        if (!revert){
            // Rewards for the whole tour are credited up front, at profit and level per tourist,
            // and the next recall is scheduled. A recall (revert) credits nothing.
            PlayerItems.AddItem("coin", Hotel.profit * tourMove, PlayerEntities.premade[(int)premadeObject.Hotel], false);
            PlayerItems.AddItem("exp", Hotel.level * tourMove, PlayerEntities.premade[(int)premadeObject.Hotel], false);
            nextShip = Clocks.time + wait * 60;
        }
		for (int i = 0; i < tourSize; i++){
            List<Vector2> trail = new List<Vector2>();
            // Each mover gets its own copy of the trail, because reversing or consuming a shared
            // list would affect the others.
            for (int j = 0; j < arrivalTrail.Count; j++){
                trail.Add(arrivalTrail[j]);
            }
            if (revert){
                trail.Reverse();
            }
			EntityBase mob = new EntityBase();
			mob.pos = trail[0];
			string newName = Mobs.getRandomFace(names, true);
			mob.Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", newName, instance.ship.ID);
			mob.name = "mob";
			mob.Visuals.Invoke("moveTo", (int)trail[0].x, (int)trail[0].y, 0);
			mob.Visuals.Invoke("playAnim", "moveLeft", true);
			mob.WhoAmI = EntityTypes.SHIP;
			mob.ID = PlayerEntities.assignID;
            if (Traning.isActive && i == 0){
                MovementHandler.followID = mob.ID;
            }

			MovementHandler.movers.Add(new SingleMover(mob, trail, false));
			PlayerEntities.cityRoot.Invoke("order");
			// Faces with an entry in Mobs.bounds bring a kid that starts half a second behind the
			// adult on an identical trail.
			if (Mobs.bounds.ContainsKey(newName)){
                trail = new List<Vector2>();
                for (int j = 0; j < arrivalTrail.Count; j++){
                    trail.Add(arrivalTrail[j]);
                }
                if (revert){
                    trail.Reverse();
                }
				mob = new EntityBase();
				mob.pos = trail[0];
                yield return new WaitForSeconds(0.5f);
				mob.Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", Mobs.bounds[newName], instance.ship.ID);
				mob.name = "kid";
				mob.Visuals.Invoke("moveTo", (int)trail[0].x, (int)trail[0].y, 0);
				mob.Visuals.Invoke("playAnim", "moveLeft", true);
				mob.WhoAmI = EntityTypes.SHIP;
				mob.ID = PlayerEntities.assignID;
				MovementHandler.movers.Add(new SingleMover(mob, trail, false));
				PlayerEntities.cityRoot.Invoke("order");
			}
			// The one-second pause spaces the tourists out along the trail. Player.needResave is
			// only set after the last one has spawned.
			yield return new WaitForSeconds(1f);
		}
		Player.needResave = true;
	}

	//cinematic move is diff
	public static void cinematicInit(){
		// The ship starts 720 units below its berth and sails straight up. Phase 4 makes its
		// arrival start the tourist spawn as usual.
		instance.ship.pos = new Vector2(instance.shipStay.x, instance.shipStay.y - 720);
		instance.ship.Visuals.Invoke("moveTo", (int)instance.ship.pos.x, (int)instance.ship.pos.y, 0);
		instance.ship.Visuals.Invoke("playAnim", "p_move", true);
		PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", -1, 1);
		nextShip = -1;
		List<Vector2> moveArrival = new List<Vector2>();
		moveArrival.Add(instance.shipStay);
		phase = 4;
		MovementHandler.movers.Add(new SingleMover(instance.ship, moveArrival, false));
	}

	public static void cinematicResume(){
		// Snaps the ship to its berth without changing phase, so no arrival handling runs.
		instance.ship.pos = instance.shipStay;
		instance.ship.Visuals.Invoke("moveTo", (int)instance.ship.pos.x, (int)instance.ship.pos.y, 0);
		instance.ship.Visuals.Invoke("playAnim", "p_stay", false);
		PlayerEntities.premade[(int)premadeObject.Port].Invoke("bubble", -1, 1);
		nextShip = -1;
	}
}
