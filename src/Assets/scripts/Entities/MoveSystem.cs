/*
 * Moves entities along lists of waypoints every frame and keeps their visuals in step. A
 * SingleMover pairs an entity with its remaining points, a speed and a pause timer.
 * MovementHandler keeps the active movers in a static list, and updateMoves steps each one toward
 * points[0], snapping to the point and removing it once it is within one step. When a mover's list
 * empties, a per-type arrival action runs and the mover leaves the list. Cars and phase-2 harbor
 * ships ramp up from speed 4 to their limit, and cars and phase-4 ships brake on the last leg.
 * Movers in onHold join the active list only through delayOver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class SingleMover
{
    /// <summary>
    /// Builds a path mover and stores startIn as mounted, which updateMoves reads at a shop marker
    /// to decide between leaving and entering. points needs at least one entry, because the non-car
    /// branch reads points[0].
    /// </summary>
    public SingleMover(EntityBase newMover, List<Vector2> newPoints, bool startIn = false)
    {
        mounted = startIn;
        mover = newMover;
        points = newPoints;

        // Mobs, and ships named "mob" or "kid", move at 8 per unit of ticks; every other mover
        // moves at 16.
        if (newMover.WhoAmI == EntityTypes.MOB || (newMover.WhoAmI == EntityTypes.SHIP && (newMover.name == "mob" || newMover.name == "kid")))
            speed = 8;
        else
            speed = 16;

        // Cars and phase-2 harbor ships start slow: the chosen speed becomes speedLimit, speed
        // drops to 4, and updateMoves adds 0.5 per update until the limit is reached, e.g. from 4
        // to 16 in 24 updates. Other movers turn to face their first point at once and get -1,
        // meaning no ramp.
        if (mover.WhoAmI == EntityTypes.CAR || (mover.WhoAmI == EntityTypes.SHIP && Harbor.phase == 2))
        {
            speedLimit = speed;
            speed = 4;
        }
        else
        {
            mover.revCalibrate(points[0]);
            speedLimit = -1;
        }
    }

    /// <summary>
    /// Builds a single-target mover whose point and speed both scale with mpler; with mpler 3, the
    /// point (2, 5) becomes (6, 15) and the speed is 6. speedLimit keeps its -1 default, so no
    /// ramp-up applies.
    /// </summary>
    public SingleMover(EntityBase newMover, Vector2 newPoint, int mpler = 1)
    {
        this.mover = newMover;
        this.points = new List<Vector2>();
        this.points.Add(new Vector2((newPoint.x * mpler), (newPoint.y * mpler)));

        // Cars are not turned here; updateMoves sets a car's direction from where the car sits
        // relative to its next point.
        if (this.mover.WhoAmI != EntityTypes.CAR)
            this.mover.revCalibrate(points[0]);
        
        this.speed = (mpler * 2);
    }

    /// <summary>
    /// Tells updateMoves whether to skip this mover. Once the wait time has passed, it clears the
    /// pause and restarts the mob's walk animation or refreshes the car's animation. It then
    /// returns false, so movement resumes in the same update.
    /// </summary>
    public bool checkPause
    {
        get
        {
            if (!this.paused)
                return false;

            if (Time.time < this.wait)
                return true;

            this.wait = 0;

            if(this.mover.WhoAmI == EntityTypes.MOB)
                this.mover.Visuals.Invoke("playAnim", new object[] { "moveLeft", true });
            else if(this.mover.WhoAmI == EntityTypes.CAR)
                ((Car)this.mover).switchAnim();

            this.paused = false;
            return false;
        }
    }

    /// <summary>
    /// Starts a pause, or extends one, until time seconds from now. The hungry animation plays only
    /// if the mob was not already paused, so repeated calls move the deadline without restarting
    /// the animation.
    /// </summary>
    public void pause(float time = 1.8f, bool animate = true)
    {
        if(!this.paused && animate && this.mover.WhoAmI == EntityTypes.MOB)
            this.mover.Visuals.Invoke("playAnim", new object[] { "hungry", false });

        this.wait = Time.time + time;
        this.paused = true;
    }

    /// <summary>
    /// Entity whose pos this mover changes.
    /// </summary>
    public EntityBase mover;

    /// <summary>
    /// Remaining waypoints in order; points[0] is the current target and is removed on arrival.
    /// </summary>
    public List<Vector2> points;

    /// <summary>
    /// Distance covered per unit of ticks.
    /// </summary>
    public float speed;

    /// <summary>
    /// Target speed for the ramp-up; -1 or lower means no ramp is running.
    /// </summary>
    public float speedLimit = -1;

    public bool mounted;

    /// <summary>
    /// Time.time at which the current pause ends.
    /// </summary>
    public float wait;

    public bool paused;
}

public class MovementHandler
{
    /// <summary>
    /// Active movers, visited in order by updateMoves; a mover leaves when its points run out or
    /// through stopMover.
    /// </summary>
    public static List<SingleMover> movers = new List<SingleMover>();
    /// <summary>
    /// Movers waiting to start, keyed by entity ID; delayOver moves one into movers.
    /// </summary>
    public static Dictionary<int, SingleMover> onHold = new Dictionary<int, SingleMover>();
    /// <summary>
    /// ID of the entity the camera follows while it moves; 0 or less turns following off.
    /// </summary>
    public static int followID = -1;

    /// <summary>
    /// Advances every active mover by speed times ticks. Returns at once while a load is in
    /// progress, while the main movie is not ready, or when there are no movers. After the loop,
    /// each nest that owns a moving animal is re-sorted, and the city root is re-sorted once if any
    /// car, ship or mob was visited.
    /// </summary>
    public static void updateMoves(float ticks)
    {
        if (MovementHandler.movers == null || MovementHandler.movers.Count == 0 || PlayerEntities.loadInProgress || !MainMC.ready)
            return;
        var reorderCity = false;
       
        // IDs of nests that own moving animals, each kept once, so every nest is re-ordered only a
        // single time after the loop.
        var refreshNests = new List<int>();

        for (int i = 0; i < MovementHandler.movers.Count; i++)
        {
            if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.ANIMAL && !refreshNests.Contains(((Entity)MovementHandler.movers[i].mover).nestID))
                refreshNests.Add(((Entity)MovementHandler.movers[i].mover).nestID);
            {
                // A paused mover is skipped entirely, including its visual update and the camera
                // follow.
                if (MovementHandler.movers[i].checkPause)
                    continue;

                if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR || (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.SHIP && Harbor.phase == 2))
                {
                    // Ramp-up adds 0.5 to speed each update and clamps it at speedLimit;
                    // speedLimit then goes back to -1 so the ramp stops.
                    if (MovementHandler.movers[i].speedLimit > 0)
                    {
                        MovementHandler.movers[i].speed = MovementHandler.movers[i].speed + 0.5f;
                        if (MovementHandler.movers[i].speed >= MovementHandler.movers[i].speedLimit)
                        {
                            MovementHandler.movers[i].speed = MovementHandler.movers[i].speedLimit;
                            MovementHandler.movers[i].speedLimit = -1;
                        }
                    }
                }
            }

            if (!reorderCity)
                if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR || MovementHandler.movers[i].mover.WhoAmI == EntityTypes.SHIP || MovementHandler.movers[i].mover.WhoAmI == EntityTypes.MOB)
                    reorderCity = true;
            
            // Arrival test: when the target is within this update's step (speed 16 with ticks 0.05
            // gives 0.8), the mover snaps exactly onto the point and the point is dropped, so it
            // never overshoots.
            if (Mathf.Abs(Vector2.Distance(MovementHandler.movers[i].mover.pos, MovementHandler.movers[i].points[0])) <= MovementHandler.movers[i].speed * ticks)
            {
                MovementHandler.movers[i].mover.pos.x = MovementHandler.movers[i].points[0].x;
                MovementHandler.movers[i].mover.pos.y = MovementHandler.movers[i].points[0].y;
                MovementHandler.movers[i].points.RemoveAt(0);

                // For mobs, a point with both coordinates below -995 is a marker rather than a
                // place to walk to. It triggers a reparenting and is removed right after, without
                // the mob moving there.
                if (MovementHandler.movers[i].points.Count != 0 && MovementHandler.movers[i].mover.WhoAmI == EntityTypes.MOB)
                {
                    if (MovementHandler.movers[i].points[0].x < -995)
                    {
                        if (MovementHandler.movers[i].points[0].y < -995)
                        {
                            // myShop holds either a shop ID or, when it is 0 or less, a negated
                            // index into the root nests.
                            int shopID = ((SingleMob)MovementHandler.movers[i].mover).myShop;
                            TownShop shop = (TownShop)PlayerEntities.GetByID(shopID, EntityTypes.SHOP);
                            if (shop != null)
                            {
                                // A mounted mob is leaving, so its visual returns to the city root
                                // and pos goes from shop-local to city coordinates by adding the
                                // shop position plus its block root. Otherwise the visual joins
                                // the shop and the same offset is subtracted, so the mob keeps its
                                // place on screen under either parent.
                                if (MovementHandler.movers[i].mounted)
                                {
                                    PlayerEntities.cityRoot.Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                                    MovementHandler.movers[i].mover.pos = MovementHandler.movers[i].mover.pos + (shop.pos + Landmark.instance.blockRoots[(int)shop.mySlot.x]);
                                    ((SingleMob)MovementHandler.movers[i].mover).myShop = -100;
                                    ((SingleMob)MovementHandler.movers[i].mover).nested = false;
                                }
                                else
                                {
                                    shop.Visuals.Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                                    MovementHandler.movers[i].mover.pos = MovementHandler.movers[i].mover.pos - (shop.pos + Landmark.instance.blockRoots[(int)shop.mySlot.x]);
                                    ((SingleMob)MovementHandler.movers[i].mover).nested = true;
                                }
                            }
                            else if (shopID <= 0 && Landmark.rootNests.Count > -shopID)
                            {
                                // The same leave-or-enter switch for a root nest, using the block
                                // root at index -shopID as the offset.
                                if (MovementHandler.movers[i].mounted)
                                {
                                    PlayerEntities.cityRoot.Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                                    MovementHandler.movers[i].mover.pos = MovementHandler.movers[i].mover.pos + Landmark.instance.blockRoots[-shopID];
                                    ((SingleMob)MovementHandler.movers[i].mover).myShop = -100;
                                }
                                else
                                {
                                    Landmark.rootNests[-shopID].Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                                    MovementHandler.movers[i].mover.pos = MovementHandler.movers[i].mover.pos - Landmark.instance.blockRoots[-shopID];
                                }
                            }
                            MovementHandler.movers[i].points.RemoveAt(0);
                        }
                    }
                }

                // A parked delivery car is drawn relative to parkPos, because its visual lives in
                // the park container rather than the city root.
                if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR && ((Car)MovementHandler.movers[i].mover).parked && ((Car)MovementHandler.movers[i].mover).delivery)
                    MovementHandler.movers[i].mover.Visuals.Invoke("moveTo", new object[] { (int)(MovementHandler.movers[i].mover.pos.x - ((Car)MovementHandler.movers[i].mover).parkPos.x), (int)(MovementHandler.movers[i].mover.pos.y - ((Car)MovementHandler.movers[i].mover).parkPos.y), 0 });
                else
                    MovementHandler.movers[i].mover.Visuals.Invoke("moveTo", new object[] { (int)MovementHandler.movers[i].mover.pos.x, (int)MovementHandler.movers[i].mover.pos.y, 0 });
                
                // The path is finished: the per-type arrival action runs, then the mover is
                // dropped. i is decremented because the next mover has shifted down into slot i
                // and would otherwise be skipped.
                if (MovementHandler.movers[i].points.Count == 0)
                {
                    if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.MOB)
                        ((SingleMob)MovementHandler.movers[i].mover).Reached();
                    if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.SHIP)
                        Harbor.instance.shipArrived(MovementHandler.movers[i].mover);
                    if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.ANIMAL)
                        ((Entity)MovementHandler.movers[i].mover).dropViewState();
                    if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR)
                    {
                        // A car going forward either heads back (delivery) or goes on to trade; a
                        // car on its return leg is reset.
                        if (((Car)MovementHandler.movers[i].mover).forward)
                        {
                            if (((Car)MovementHandler.movers[i].mover).delivery)
                                ((Car)MovementHandler.movers[i].mover).goBack();
                            else
                                ((Car)MovementHandler.movers[i].mover).goTrade();
                        }
                        else
                            ((Car)MovementHandler.movers[i].mover).reset();
                    }

                    MovementHandler.movers.Remove(MovementHandler.movers[i]);
                    i--;
                    if (MovementHandler.movers.Count == 0)
                        break;
                }
                else if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR)
                {
                    // Picks one of four diagonal directions by comparing differences along x−y and
                    // x+y. For car (10,0) and target (0,10), the x difference 10 is not at most
                    // the y difference −10, while the sums are 10 and 10, so the car gets
                    // downLeft.
                    if (MovementHandler.movers[i].mover.pos.x - MovementHandler.movers[i].points[0].x <= MovementHandler.movers[i].mover.pos.y - MovementHandler.movers[i].points[0].y)
                    {
                        if (MovementHandler.movers[i].mover.pos.x + MovementHandler.movers[i].mover.pos.y <= MovementHandler.movers[i].points[0].x + MovementHandler.movers[i].points[0].y)
                            ((Car)MovementHandler.movers[i].mover).dir = direction.downRight;
                        else
                            ((Car)MovementHandler.movers[i].mover).dir = direction.upRight;
                    }
                    else if (MovementHandler.movers[i].mover.pos.x + MovementHandler.movers[i].mover.pos.y <= MovementHandler.movers[i].points[0].x + MovementHandler.movers[i].points[0].y)
                        ((Car)MovementHandler.movers[i].mover).dir = direction.downLeft;
                    else
                        ((Car)MovementHandler.movers[i].mover).dir = direction.upLeft;
                    ((Car)MovementHandler.movers[i].mover).switchAnim();
                }
                else
                    MovementHandler.movers[i].mover.revCalibrate(MovementHandler.movers[i].points[0]);

                
            }
            else
            {
                // Braking on the last leg: within 240 times ticks of the target, a car or phase-4
                // ship loses 0.5 speed per update, and braking stops once speed is below 4.5.
                if ((MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR || (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.SHIP && Harbor.phase == 4)) && MovementHandler.movers[i].speed >= 4.5f)
                {
                    if (MovementHandler.movers[i].points.Count == 1 && Vector2.Distance(MovementHandler.movers[i].mover.pos, MovementHandler.movers[i].points[0]) <= 15.0f * 16.0f * ticks)
                        MovementHandler.movers[i].speed = MovementHandler.movers[i].speed - 0.5f;
                }
                // MoveTowards never passes the target, so the final step is left to the snap in
                // the arrival branch.
                MovementHandler.movers[i].mover.pos = Vector2.MoveTowards(MovementHandler.movers[i].mover.pos, MovementHandler.movers[i].points[0], MovementHandler.movers[i].speed * ticks);

                if (MovementHandler.movers[i].mover.WhoAmI == EntityTypes.CAR && ((Car)MovementHandler.movers[i].mover).delivery)
                {
                    // A delivery car that crosses CarPark.parkingBorder changes parent: above the
                    // border it rejoins the city root, below it joins its park container. Its draw
                    // position switches to match, using city coordinates or coordinates relative
                    // to parkPos.
                    if (((Car)MovementHandler.movers[i].mover).parked && MovementHandler.movers[i].mover.pos.y > CarPark.parkingBorder)
                    {
                        ((Car)MovementHandler.movers[i].mover).parked = false;
                        PlayerEntities.cityRoot.Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                    }
                    else if (!((Car)MovementHandler.movers[i].mover).parked && MovementHandler.movers[i].mover.pos.y < CarPark.parkingBorder)
                    {
                        ((Car)MovementHandler.movers[i].mover).parked = true;
                        ((Car)MovementHandler.movers[i].mover).parkContainer.Invoke("addIsoChild", new object[] { MovementHandler.movers[i].mover.Visuals });
                    }

                    if (((Car)MovementHandler.movers[i].mover).parked)
                        MovementHandler.movers[i].mover.Visuals.Invoke("moveTo", new object[] { (double)(MovementHandler.movers[i].mover.pos.x - ((Car)MovementHandler.movers[i].mover).parkPos.x), (double)(MovementHandler.movers[i].mover.pos.y - ((Car)MovementHandler.movers[i].mover).parkPos.y), 0 });
                    else
                        MovementHandler.movers[i].mover.Visuals.Invoke("moveTo", new object[] { (double)MovementHandler.movers[i].mover.pos.x, (double)MovementHandler.movers[i].mover.pos.y, 0 });
                }
                else
                    MovementHandler.movers[i].mover.Visuals.Invoke("moveTo", new object[] { (double)MovementHandler.movers[i].mover.pos.x, (double)MovementHandler.movers[i].mover.pos.y, 0 });
            }

            // The bounds check on i is needed because a removal above can leave i at -1 or past
            // the end of the list.
            if (MovementHandler.followID > 0 && MovementHandler.movers.Count > 0 && i >= 0 && i < MovementHandler.movers.Count && MovementHandler.movers[i].mover.ID == MovementHandler.followID)
                    CameraMovie.quickCenter(MovementHandler.movers[i].mover.pos);
            
        }

        for (int i = 0; i < refreshNests.Count; i++)
        {
            EntityBase nestWork = PlayerEntities.GetByID(refreshNests[i], EntityTypes.NEST);
            if(nestWork != null)
                nestWork.Visuals.Invoke("order", new object[0]); 
        }
            

        if (reorderCity)
            PlayerEntities.cityRoot.Invoke("order", new object[0]);
    }

    /// <summary>
    /// Removes the first active mover whose entity has this ID. Movers in onHold are left alone,
    /// and an unknown ID does nothing.
    /// </summary>
    public static void stopMover(int ID)
    {
        for (int i = 0; i < MovementHandler.movers.Count; i++)
        {
            if (MovementHandler.movers[i].mover.ID == ID)
            {
                MovementHandler.movers.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Pauses the first matching active mover for the default 1.8 seconds, with the hungry
    /// animation.
    /// </summary>
    public static void pauseMover(int ID)
    {
        for (int i = 0; i < MovementHandler.movers.Count; i++)
        {
            if (MovementHandler.movers[i].mover.ID == ID)
            {
                MovementHandler.movers[i].pause();
                return;
            }
        }
    }

    /// <summary>
    /// Starts a held mover. Cars refresh their animation, and a non-delivery car's visual moves to
    /// the city root before the mover joins the active list. An ID that is not in onHold is
    /// ignored.
    /// </summary>
    public static void delayOver(int ID)
    {
        if (MovementHandler.onHold.ContainsKey(ID))
        {
            if (MovementHandler.onHold[ID].mover.WhoAmI == EntityTypes.CAR)
            {
                ((Car)MovementHandler.onHold[ID].mover).switchAnim();
                if (!((Car)MovementHandler.onHold[ID].mover).delivery)
                    PlayerEntities.cityRoot.Invoke("addIsoChild", new object[] { MovementHandler.onHold[ID].mover.Visuals });
            }

            MovementHandler.movers.Add(MovementHandler.onHold[ID]);
            MovementHandler.onHold.Remove(ID);
        }
    }
}
