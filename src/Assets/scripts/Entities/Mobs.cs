/*
 * Drives the wandering visitor mobs: a spawner on each clock step creates a SingleMob at the
 * harbor arrival trail, and movers walk it to lane crossroads and call Reached at the end of each
 * path. Each Reached either starts another goWalk leg, turns the mob into an asker waiting for a
 * good, or removes a mob that was sent back to leave. Askers sit in the shared askers list, where
 * stepUpdate counts down their drop time and cycles their idle animations until a matching item is
 * dragged onto them or the time runs out. Both outcomes route through backOnTrail, which frees the
 * claimed shop table or park spot and resumes walking. Static dictionaries and lists (names,
 * takenParks, askers) are shared between all mobs and the spawner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using System.Linq;

[Serializable]
public class SingleMob : EntityBase
{
    /// <summary>
    /// Road position as (slot, lane): x indexes Landmark.blockRoots and y is a lane number from 0
    /// to 3 that Trailer.getCrossroad turns into a world crossroad.
    /// </summary>
    public Vector2 curPos;
    /// <summary>
    /// True only while the mob waits for a good and can be fed; itemDrag refuses drops otherwise.
    /// </summary>
    public bool tradeReady;
    /// <summary>
    /// Tells the next Reached to become an asker instead of walking on; goWalk sets it when the leg
    /// ends at a shop table or a park spot.
    /// </summary>
    public bool tradeOnReach;
    /// <summary>
    /// When set, a click is forwarded to the shop in myShop instead of being handled by the mob.
    /// </summary>
    public bool nested;

    /// <summary>
    /// Index into the shop's tables taken from freeTables in goWalk and returned to freeTables in
    /// backOnTrail.
    /// </summary>
    public int myTable;
    /// <summary>
    /// Direction of the last leg; goWalk uses it to avoid choosing a move straight back where the
    /// mob came from.
    /// </summary>
    public OrArrow lastShift;
    /// <summary>
    /// Item name the mob asks for, empty when it wants nothing, or the marker "death" meaning the
    /// current path leads off the map.
    /// </summary>
    public string goodNeeded =string.Empty;
    /// <summary>
    /// ID of the shop the mob sits in, or the negated slot number while it uses a park spot;
    /// backOnTrail looks it up as a shop.
    /// </summary>
    public int myShop = -1;
    /// <summary>
    /// Key in Mobs.takenParks such as "2_l" or "2_r" for the claimed park spot, empty when none is
    /// held.
    /// </summary>
    public string myPark=string.Empty;
    /// <summary>
    /// Clock time at which an unfed asker gives up; stepUpdate pushes it forward while storage or
    /// training is active.
    /// </summary>
    public long dropTime;

    [NonSerialized]
    public int animTick=-1;

    /// <summary>
    /// Spawns at the last point of the harbor arrival trail with the least-used face unless one is
    /// given. During a decorative spawn it only plays "hungry" and returns, and waitTillWave
    /// supplies the path. Otherwise it walks to the second-to-last trail point, then the hotel
    /// entrance, then the crossroad of slot 0 lane 3 or lane 1. toKnown forces lane 3, and
    /// lastShift is set to match.
    /// </summary>
    public SingleMob(bool toKnown = false, string faceName = "")
    {
        WhoAmI = EntityTypes.MOB;
        tradeReady = false;

        ID = PlayerEntities.assignID;
        pos = new Vector2(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count-1].x, Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 1].y);

        if (faceName == string.Empty)
        {
            name = Mobs.getRandomFace(Mobs.names, false);
        }
        else
        {
            name = faceName;
        }

        // If no visual is created, the constructor returns before setting a path, so the mob never
        // gets a mover.
        Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", name, ID);
        if (Visuals != null && !Visuals.IsNull())
        {
            Visuals.Invoke("moveTo", (int)pos.x, (int)pos.y, 0);

            if (Mobs.decoSpawn)
            {
                Visuals.Invoke("playAnim", "hungry", false);
            }
            else
            {
                Visuals.Invoke("playAnim", "moveLeft", true);
            }
        }
        else
        {
            Debug.LogError("Clip for mob not found!");
            return;
        }
        if (Mobs.decoSpawn)
        {
            return;
        }

        List<Vector2> pss = new List<Vector2>();
        pss.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2]);
        pss.Add(Mobs.instance.hotelEnter);
        // Random.value > 0.5 gives a coin flip between the lower and upper lane of the first
        // block.
        if (UnityEngine.Random.value > 0.5f || toKnown)
        {
            lastShift = OrArrow.bottom;
            curPos = new Vector2(0, 3);
        }
        else
        {
            lastShift = OrArrow.up;
            curPos = new Vector2(0, 1);
        }
        pss.Add(Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob));

        MovementHandler.movers.Add(new SingleMover(this, pss, false));
    }

    /// <summary>
    /// Called when a mover finishes the mob's path. With tradeOnReach it becomes an asker: a shop
    /// slot gives it one of that shop's goods and shopTime to wait, while a park or plain slot
    /// gives it a non-shop good and askTime. With goodNeeded "death" the mob has reached the harbor
    /// end, so its face count is released and it leaves every list. Any other arrival starts the
    /// next leg.
    /// </summary>
    public void Reached()
    {
        if (tradeOnReach)
        {
            tradeReady = true;
            TownShop ts = PlayerEntities.getBySlot(curPos);
            if (ts==null)
            {
                goodNeeded = Mobs.getRandomGood(null);
                dropTime = Clocks.time + Mobs.instance.askTime;
            }
            else
            {
                goodNeeded = Mobs.getRandomGood(ts);
                dropTime = Clocks.time + Mobs.instance.shopTime;
            }
            tradeOnReach = false;
            Mobs.askers.Add(this);

            // The bubble shows the icon of the wanted item; animTick = 3 holds this first pose for
            // three steps before stepUpdate picks idle views.
            Visuals.Invoke("bubble", Items.GetItemType(goodNeeded).iconID, 1);
            Visuals.Invoke("playAnim", "hungry", false);

            animTick = 3;
            // If the storage panel is already open, openWithFilter runs again so the new request
            // appears in the filter.
            if (GUID.storageOn && !GUID.shopMenu.GetMember("isOpen").GetBool()&&!PlayerItems.tabsOn)
            {
                Mobs.openWithFilter();
            }
        }
        else if (goodNeeded=="death")
        {
            // Decrements the count that getRandomFace incremented, so this face becomes more
            // likely again for later spawns.
            Mobs.names[Visuals.GetMember("className").GetString()]--;
            PlayerEntities.mapRoot.Invoke("DestroyEntity", Visuals);
            Mobs.instance.mobList.Remove(this);
            Mobs.askers.Remove(this);

        }
        else
        {
            goWalk();
        }
    }

    /// <summary>
    /// Picks the next slot and lane and builds the mover path to it. Candidates are the other lanes
    /// of the same block plus matching lanes of neighbouring blocks, and one of them is chosen at
    /// random. The path is then shaped by the destination: a free shop table, a park spot on lane 3
    /// (60% chance), a 20% chance to leave from slot 0, or just the crossroad. Only entries whose
    /// direction differs from lastShift are considered, so the mob does not simply reverse.
    /// </summary>
    public void goWalk()
    {
        List<Vector2> ps;
        
        List<Vector2> pss = new List<Vector2>();

        // Lanes pair across the road: y 3 goes to 1 and 2 goes to 0 (y - 2), while 0 goes to 2 and
        // 1 goes to 3 (y + 2).
        if (lastShift != OrArrow.bottom&&curPos.y>1)
            {
            pss.Add(new Vector2(curPos.x, curPos.y - 2));
        }
        else if (lastShift != OrArrow.up && curPos.y<2)
        {
            pss.Add(new Vector2(curPos.x, curPos.y + 2));
        }

        // Lanes also pair as odd/even neighbours: 3 goes to 2 and 1 goes to 0 (y - 1), while 0
        // goes to 1 and 2 goes to 3 (y + 1).
        if (lastShift != OrArrow.right && curPos.y%2!=0)
        {
            pss.Add(new Vector2(curPos.x, curPos.y - 1));
        }
        else if (lastShift != OrArrow.left && curPos.y % 2 == 0)
        {
            pss.Add(new Vector2(curPos.x, curPos.y + 1));
        }
        
            int slotX = (int)curPos.x;
            // Scans other blocks until three candidates exist. It skips the current slot and any
            // slot past Landmark.townOwned except beachRoot. A block counts as adjacent only if it
            // shares a root coordinate and lies less than 12 cells away on the other axis.
            for (int i = 0; pss.Count<3 && i < Landmark.instance.blockRoots.Length; i++)
            {
                if (i == slotX || i > Landmark.townOwned && i != Landmark.instance.beachRoot)
                {
                    continue;
                }
                else
                if (Landmark.instance.blockRoots[i].x == Landmark.instance.blockRoots[slotX].x)
                {
                    if (lastShift != OrArrow.up && curPos.y>1 && Landmark.instance.blockRoots[i].y > Landmark.instance.blockRoots[slotX].y && Landmark.instance.blockRoots[i].y - Entities.cSize * 12 < Landmark.instance.blockRoots[slotX].y)
                    {
                        pss.Add(new Vector2(i, curPos.y - 2));
                    }
                    else if (lastShift != OrArrow.bottom && curPos.y<2 && Landmark.instance.blockRoots[i].y < Landmark.instance.blockRoots[slotX].y && Landmark.instance.blockRoots[i].y + Entities.cSize * 12 > Landmark.instance.blockRoots[slotX].y)
                    {
                        pss.Add(new Vector2(i, curPos.y + 2));
                    }
                }
                else if (Landmark.instance.blockRoots[i].y == Landmark.instance.blockRoots[slotX].y)
                {
                    if (lastShift != OrArrow.left && curPos.y%2!=0 && Landmark.instance.blockRoots[i].x > Landmark.instance.blockRoots[slotX].x && Landmark.instance.blockRoots[i].x - Entities.cSize * 12 < Landmark.instance.blockRoots[slotX].x)
                    {
                        pss.Add(new Vector2(i, curPos.y - 1));
                    }
                    else if (lastShift != OrArrow.right && curPos.y % 2 == 0 && Landmark.instance.blockRoots[i].x < Landmark.instance.blockRoots[slotX].x && Landmark.instance.blockRoots[i].x + Entities.cSize * 12 > Landmark.instance.blockRoots[slotX].x)
                    {
                        pss.Add(new Vector2(i, curPos.y + 1));
                    }
                }
            }
        // Random.Range with int bounds excludes the upper bound, so every candidate in pss has an
        // equal chance.
        curPos=pss[UnityEngine.Random.Range(0, pss.Count)];
        Vector2 cross = Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob);
        // Positive when the crossroad is farther away horizontally than vertically. For example,
        // dx 5 and dy 2 gives dif 3, so the leg counts as right or left. The same value later
        // picks the approach side for shops and parks.
        float dif = Mathf.Abs(cross.x-pos.x)-Mathf.Abs(cross.y-pos.y);
        if (dif>0)
        {
            if(cross.x>pos.x)
                {
                lastShift = OrArrow.right;
            }
            else
            {
                lastShift = OrArrow.left;
            }
        }
        else
        {
            if (cross.y < pos.y)
            {
                lastShift = OrArrow.up;
            }
            else
            {
                lastShift = OrArrow.bottom;
            }
        }
        TownShop ts = PlayerEntities.getBySlot(curPos);
        ps = new List<Vector2>();
        // A shop is entered only if it has a free table, training is off and canEnter accepts this
        // face. The table is removed from freeTables right away so no other mob can take it.
        if (ts != null && ts.freeTables.Count>0 && !Traning.isActive && ts.canEnter(name))
        {
            // random table in shop
            myTable = ts.freeTables[UnityEngine.Random.Range(0, ts.freeTables.Count)];
            ts.freeTables.Remove(myTable);
            myShop = ts.ID;

            // Goes through the crossroad first when approaching from the side away from the shop
            // door: lane 1 on a horizontal leg, lane 2 on a vertical one, or a bar reached from
            // below or from the right.
            if ((curPos.y == 1 &&dif>0) || (curPos.y == 2 && dif<0)||(ts.name.EndsWith("_bar")&& (lastShift== OrArrow.bottom || lastShift == OrArrow.right)))
            {
                ps.Add(cross);
            }
            if (ts.name.EndsWith("_bar"))
            {
                // Bar entries start with a world point offset from the shop origin and the block
                // root, followed by the (-999, -999) entry. Points after that entry are relative
                // to the shop, not absolute. Entering from left or up adds a corner point that
                // mirrors the table's coordinate before the table itself.
                if (lastShift == OrArrow.bottom || lastShift == OrArrow.right || (lastShift == OrArrow.left && ts.tables[myTable].x > ts.tables[myTable].y || lastShift == OrArrow.up && ts.tables[myTable].x < ts.tables[myTable].y))
                {
                    if (ts.tables[myTable].x > ts.tables[myTable].y)
                    { 
                        ps.Add(new Vector2(ts.pos.x + ts.tables[myTable].x, ts.pos.y - 0.25f * Entities.cSize) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    }
                    else
                    {
                        ps.Add(new Vector2(ts.pos.x - 0.25f * Entities.cSize, ts.pos.y + ts.tables[myTable].y) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    }
                    ps.Add(new Vector2(-999, -999));
                }
                else if (lastShift == OrArrow.left)
                {
                    ps.Add(new Vector2(ts.pos.x + ts.tables[myTable].y, ts.pos.y - 0.25f * Entities.cSize) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(new Vector2(ts.tables[myTable].y, ts.tables[myTable].y));
                }
                else if (lastShift == OrArrow.up)
                {
                    ps.Add(new Vector2(ts.pos.x - 0.25f * Entities.cSize, ts.pos.y + ts.tables[myTable].x) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(new Vector2(ts.tables[myTable].x, ts.tables[myTable].x));
                }

                ps.Add(ts.tables[myTable]);
            }
            else if (ts.name.EndsWith("_playground"))
            {
                // Playgrounds route through tables[0] as the entrance and tables[1] as an inner
                // point before the chosen table. A reverted shop swaps x and y of each point.
                if (ts.revert)
                {
                    ps.Add(new Vector2(ts.pos.x + ts.tables[0].y, ts.pos.y + ts.tables[0].x) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(new Vector2(ts.tables[1].y, ts.tables[1].x));
                    ps.Add(new Vector2(ts.tables[myTable].y, ts.tables[myTable].x));
                }
                else
                {
                    ps.Add(ts.pos + ts.tables[0] + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(ts.tables[1]);
                    ps.Add(ts.tables[myTable]);
                }
            }
            else
            {
                // Plain shops enter 4.25 cells in along the shop's facing axis at the table's row.
                // revert swaps which axis that is and swaps the table's coordinates.
                if (ts.revert)
                {
                    ps.Add(new Vector2(ts.pos.x + ts.tables[myTable].y, ts.pos.y + 4.25f * Entities.cSize) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(new Vector2(ts.tables[myTable].y, ts.tables[myTable].x));
                }
                else
                {
                    ps.Add(new Vector2(ts.pos.x + 4.25f * Entities.cSize, ts.pos.y + ts.tables[myTable].y) + Landmark.instance.blockRoots[(int)ts.mySlot.x]);
                    ps.Add(new Vector2(-999, -999));
                    ps.Add(ts.tables[myTable]);
                }
            }
            tradeOnReach = true;
        }
        else
        {
            // Leaves the map only from slot 0, lane 3 or 1, when not arriving from the outside
            // direction, with a 20% chance. The path retraces the spawn route in reverse and
            // goodNeeded "death" tells Reached to remove the mob.
            if (curPos.x == 0 && ((curPos.y == 3 && lastShift != OrArrow.bottom)|| (curPos.y == 1&& lastShift != OrArrow.up)) && UnityEngine.Random.value >0.8f)
            {
                goodNeeded = "death";
                ps.Add(Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob));
                ps.Add(Mobs.instance.hotelEnter);
                ps.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2]);
                ps.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 1]);
                goto back;
            }
            else
            if (curPos.y == 3 && UnityEngine.Random.value > 0.4f && !Traning.isActive)
            {
                // Slot 0 park spots sit 1.75 cells closer to the block origin, so m shifts both
                // the world and the local points.
                float m = 0;
                if (curPos.x==0)
                {
                    m = 1.75f;
                }
                if (dif > 0)
                {
                    
                    // Each block has one left park spot ("_l", used on horizontal legs) and one
                    // right spot ("_r", used on vertical legs). takenParks holds the claimed keys
                    // so two mobs never share a spot. If the spot is taken, the code falls through
                    // to a plain walk to the crossroad.
                    if (!Mobs.takenParks.Contains(((int)curPos.x).ToString() + "_l"))
                    {
                        myShop = -(int)curPos.x;
                        goodNeeded = Mobs.getRandomGood(null);
                        tradeOnReach = true;
                        myPark = ((int)curPos.x).ToString() + "_l";
                        Mobs.takenParks.Add(myPark);
                        ps.Add(new Vector2(Landmark.instance.blockRoots[(int)curPos.x].x+(5.75f- m) * Entities.cSize, Landmark.instance.blockRoots[(int)curPos.x].y + 7.25f * Entities.cSize));
                        ps.Add(new Vector2(-999, -999));
                        ps.Add(new Vector2((5.75f - m) * Entities.cSize, 6.5f * Entities.cSize));
                        goto back;
                    }
                }
                else if (dif < 0)
                {
                    if (!Mobs.takenParks.Contains(((int)curPos.x).ToString() + "_r"))
                    {
                        myShop = -(int)curPos.x;
                        goodNeeded = Mobs.getRandomGood(null);
                        tradeOnReach = true;
                        myPark = ((int)curPos.x).ToString() + "_r";
                        Mobs.takenParks.Add(myPark);
                        if (curPos.x == 0 && lastShift == OrArrow.up)
                        {
                            // At slot 0 coming up, the crossroad is inserted first so the mob
                            // reaches the right-hand spot from the correct side.
                            ps.Add(Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob));
                        }
                        ps.Add(new Vector2(Landmark.instance.blockRoots[(int)curPos.x].x+(7.25f- m) * Entities.cSize, Landmark.instance.blockRoots[(int)curPos.x].y + 5.75f * Entities.cSize));
                        ps.Add(new Vector2(-999, -999));
                        ps.Add(new Vector2((6.5f- m) * Entities.cSize, 5.75f * Entities.cSize));
                        goto back;
                        
                    }
                }
                ps.Add(cross);
                tradeOnReach = false;
            }
            else
            {
                ps.Add(cross);
                tradeOnReach = false;
            }            
        }
        // Every branch ends here, so the walk animation starts and a mover is queued once per
        // call.
        back:
        Visuals.Invoke("playAnim", "moveLeft", true);
        MovementHandler.movers.Add(new SingleMover(this, ps, false));

    }

    /// <summary>
    /// Called when an asker is fed or gives up. A shop seat is returned to freeTables and a path is
    /// built out of the shop (local points, then the (-999, -999) entry, then the lane crossroad).
    /// A park spot is released from takenParks and left the same way. With neither, the mob just
    /// walks on. Each exit picks lastShift at random, and some exits move curPos.y to the lane on
    /// the other side. The true flag on these movers differs from the false that goWalk uses.
    /// </summary>
    public void backOnTrail()
    {
        tradeOnReach = false;
        TownShop ts = (TownShop)
            PlayerEntities.GetByID(myShop, EntityTypes.SHOP);
        List<Vector2> pss = new List<Vector2>();
        if (ts != null)
        {
            ts.freeTables.Add(myTable);
            if (ts.name.EndsWith("_bar"))
            {
                // The table axis is chosen from the mob's current pos components, so a mob
                // standing with x > y leaves along the bar's x side.
                if (pos.x>pos.y)
                {
                    pss.Add(new Vector2(ts.tables[myTable].x, -0.25f*Entities.cSize));
                    pss.Add(new Vector2(-999, -999));
                    if(UnityEngine.Random.value>0.5f)
                    {
                        lastShift = OrArrow.left;
                    }
                    else
                    {
                        curPos.y = 1;
                        lastShift = OrArrow.right;
                    }
                }
                else
                {

                    pss.Add(new Vector2(-0.25f * Entities.cSize, ts.tables[myTable].y));
                    pss.Add(new Vector2(-999, -999));
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        lastShift = OrArrow.up;
                    }
                    else
                    {
                        curPos.y = 2;
                        lastShift = OrArrow.bottom;
                    }
                }

            }
            else if(ts.name.EndsWith("_playground"))
            {
                if (ts.revert)
                {
                    pss.Add(new Vector2(ts.tables[1].y, ts.tables[1].x));
                    pss.Add(new Vector2(ts.tables[0].y, ts.tables[0].x));
                    pss.Add(new Vector2(-999, -999));
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        lastShift = OrArrow.left;
                    }
                    else
                    {
                        curPos.y = 3;
                        lastShift = OrArrow.right;
                    }
                }
                else
                {
                    pss.Add(ts.tables[1]);
                    pss.Add(ts.tables[0]);
                    pss.Add(new Vector2(-999, -999));
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        lastShift = OrArrow.up;
                    }
                    else
                    {
                        curPos.y = 3;
                        lastShift = OrArrow.bottom;
                    }
                }
            }
            else if(ts.revert)
            {
                pss.Add(new Vector2(ts.tables[myTable].y,4.25f * Entities.cSize));
                pss.Add(new Vector2(-999, -999));
                if (UnityEngine.Random.value > 0.5f)
                {
                    lastShift = OrArrow.left;
                }
                else
                {
                    curPos.y = 3;
                    lastShift = OrArrow.right;
                }
            }
            else
            {
                pss.Add(new Vector2(4.25f * Entities.cSize, ts.tables[myTable].y));
                pss.Add(new Vector2(-999, -999));
                if (UnityEngine.Random.value > 0.5f)
                {
                    lastShift = OrArrow.up;
                }
                else
                {
                    curPos.y = 3;
                    lastShift = OrArrow.bottom;
                }
            }

            pss.Add(Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob));
            
            Visuals.Invoke("playAnim", "moveLeft", true);
            MovementHandler.movers.Add(new SingleMover(this, pss, true));
        }
        else if (myPark!=string.Empty && Mobs.takenParks.Contains(myPark))
        {
            Mobs.takenParks.Remove(myPark);
            float m = 0;
            if (curPos.x == 0)
            {
                m = 1.75f;
            }
            if (myPark.EndsWith("_l"))
            {
                pss.Add(new Vector2((5.75f- m) * Entities.cSize, 7.25f * Entities.cSize));
                pss.Add(new Vector2(-999, -999));
                if (UnityEngine.Random.value > 0.5f)
                {
                    curPos.y = 2;
                    lastShift = OrArrow.left;
                }
                else
                {
                    lastShift = OrArrow.right;
                }
            }
            else
            {
                pss.Add(new Vector2((7.25f- m) * Entities.cSize, 5.75f * Entities.cSize));
                pss.Add(new Vector2(-999, -999));
                if (UnityEngine.Random.value > 0.5f)
                {
                    curPos.y = 1;
                    lastShift = OrArrow.up;
                }
                else
                {
                    lastShift = OrArrow.bottom;
                }
            }
            // Cleared so a later backOnTrail without a shop falls to goWalk instead of this park
            // branch.
            myPark = string.Empty;
            pss.Add(Trailer.getCrossroad((int)curPos.x, (int)curPos.y, moverType.mob));
            Visuals.Invoke("playAnim", "moveLeft", true);
            MovementHandler.movers.Add(new SingleMover(this, pss, true));
        }
        else
        {
            goWalk();
        }
    }

    /// <summary>
    /// Clicking a mob seated in a shop (nested) opens that shop. A waiting asker refreshes the
    /// storage filter, and a walking mob has its mover paused.
    /// </summary>
    public override void OnClick()
    {
        if (nested)
        {
            EntityBase shop = PlayerEntities.GetByID(myShop, EntityTypes.SHOP);
            if (shop!=null && shop.WhoAmI==EntityTypes.SHOP)
            {
                shop.OnClick();
                return;
            }
        }
        if (tradeReady)
        {
            Mobs.openWithFilter();
            
        }
        else
        {
            MovementHandler.pauseMover(ID);
        }
    }
}

public class Mobs : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static helpers and SingleMob read their settings through it.
    /// </summary>
    public static Mobs instance;

    /// <summary>
    /// Mobs currently on the map. stepUpdate compares its count with maxCount, and getRandomGood
    /// counts requests in it.
    /// </summary>
    public List<SingleMob> mobList = new List<SingleMob>();
    public int walkersDefault = 2;
    public int walkers = 2;

    /// <summary>
    /// Parent face name to kid face name, filled pairwise in Awake; getRandomFace uses the values
    /// to exclude kids.
    /// </summary>
    public static Dictionary<string, string> bounds = new Dictionary<string, string>();

    /// <summary>
    /// Seconds-style wait limits added to Clocks.time: shopTime for askers in a shop and askTime
    /// for the others.
    /// </summary>
    public int shopTime = 45;
    public int askTime = 25;
    /// <summary>
    /// Clock time of the next automatic spawn, pushed spawnTime ahead after each spawn.
    /// </summary>
    static long nextTime;

    public string[] mobNames, Parents, Kids;

    public string hostName;
    public int spawnTime = 30;
    /// <summary>
    /// Mobs waiting for a good. stepUpdate expires them and itemDrag or Reached's death path
    /// removes them.
    /// </summary>
    public static List<SingleMob> askers = new List<SingleMob>();
    /// <summary>
    /// Claimed park spot keys of the form "&lt;slot&gt;_l" or "&lt;slot&gt;_r".
    /// </summary>
    public static List<string> takenParks = new List<string>();

    public List<string> nonShopGoods;


    // name, count
    public static Dictionary<string, int> names = new Dictionary<string, int>();

    /// <summary>
    /// Icon ID passed to the bubble after a successful feed.
    /// </summary>
    public static int smileID=1  ;

    /// <summary>
    /// While true, new mobs only appear and wait for the coroutine to give them a path, and
    /// maxCount returns 0 so no automatic spawn happens.
    /// </summary>
    public static bool decoSpawn = false;

    /// <summary>
    /// Animation names picked at random for idle askers; the name "hungry" also shows the wanted
    /// item's bubble.
    /// </summary>
    public string[] waitViews;

    /// <summary>
    /// World point every arriving and leaving path passes between the harbor trail and the first
    /// crossroad.
    /// </summary>
    public Vector2 hotelEnter;

    /// <summary>
    /// Builds the static lookup tables and subscribes stepUpdate to the clock. Dictionary.Add
    /// throws if Parents or mobNames holds a repeated name. Extra entries in the longer of Parents
    /// or Kids are ignored.
    /// </summary>
    void Awake()
    {
        instance = this;
        for (int i = 0; i < Mathf.Min(Parents.Length, Kids.Length); i++)
        {
            bounds.Add(Parents[i], Kids[i]);
        }
        for (int i = 0; i < mobNames.Length; i++)
        {
            names.Add(mobNames[i], 0);
        }
        nextTime = Clocks.time + spawnTime;

        Clocks.stepUpdate += stepUpdate;
    }

    /// <summary>
    /// Gathers the wanted goods of every asker whose visual still exists, re-shows their bubbles
    /// and filters the storage panel to those items. A good wanted by two mobs appears twice in the
    /// list.
    /// </summary>
    public static void openWithFilter()
    {
        List<string> l = new List<string>();
        for (int i = 0; i < askers.Count; i++)
        {
            if (MainMC.checkObject(askers[i].Visuals))
            {
                l.Add(askers[i].goodNeeded);
                askers[i].Visuals.Invoke("bubble", Items.GetItemType(askers[i].goodNeeded).iconID, 1);
            }
        }
        PlayerItems.filterStorage(l, null);
    }

    /// <summary>
    /// Target population is walkers minus PlayerItems.tourHid. For example, 2 walkers with 1 hidden
    /// gives 1; the result can go to zero or below, and then no spawn happens.
    /// </summary>
    public static int maxCount()
    {
        if(decoSpawn)
        {
            return 0;
        }
        return instance.walkers - PlayerItems.tourHid;
    }

    /// <summary>
    /// Runs each clock step once MainMC is ready and training does not lock mobs. It spawns at most
    /// one mob per step and then updates every asker.
    /// </summary>
    public void stepUpdate()
    {
        if (!MainMC.ready || Traning.mobLock)
        {
            return;
        }
        if (Clocks.time >= nextTime && mobList.Count < maxCount() && !Traning.isActive)
        {
            mobList.Add(new SingleMob(false, string.Empty));
            nextTime = Clocks.time + spawnTime;
        }
        for (int i = 0; i < askers.Count; i++)
        {
            if (GUID.storageOn || Traning.isActive)
            {
                // Pushing dropTime forward one step per tick freezes the countdown while the
                // player is in storage or training.
                askers[i].dropTime++;
            }
            else if (askers[i].dropTime <= Clocks.time)
            {
                askers[i].tradeReady = false;
                askers[i].Visuals.Invoke("bubble", -1, 1);
                askers[i].backOnTrail();
                // The asker is removed and i is decremented so the next asker, now shifted to
                // index i, is not skipped.
                askers.RemoveAt(i);
                i--;
                continue;
            }
            askers[i].animTick--;
            if (askers[i].animTick <= 0)
            {
                string s = waitViews[UnityEngine.Random.Range(0, waitViews.Length)];
                if (!GUID.storageOn)
                {
                    if (s == "hungry")
                    {
                        askers[i].Visuals.Invoke("bubble", Items.GetItemType(askers[i].goodNeeded).iconID, 1);
                    }
                    else
                    {
                        askers[i].Visuals.Invoke("bubble", -1, 1);
                    }
                }
                askers[i].Visuals.Invoke("playAnim", s, false);
                // The next change comes after 2 to 5 steps; the integer Range excludes 6.
                askers[i].animTick = UnityEngine.Random.Range(2, 6);
            }
        }
    }

    /// <summary>
    /// Linear search by entity ID; returns null if no mob has that ID.
    /// </summary>
    public static SingleMob getMob(int mobID)
    {
        for (int i = 0; i < instance.mobList.Count; i++)
        {
            if (instance.mobList[i].ID == mobID)
            {
                return instance.mobList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first asker seated in the given shop, or null. Only askers are searched, not
    /// walking mobs.
    /// </summary>
    public static SingleMob getMob(TownShop shop)
    {
        for (int i = 0; i < askers.Count; i++)
        {
            if (askers[i].myShop == shop.ID)
            {
                return askers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Picks from the shop's goods, or from nonShopGoods when shop is null, keeping only items
    /// Entities.tradeFilter allows. If none are allowed, the first listed good is returned
    /// unfiltered. Otherwise it counts how many mobs already want each allowed good and picks at
    /// random among the least-requested. For example, with counts {a:1, b:0, c:0} the result is b
    /// or c.
    /// </summary>
    public static string getRandomGood(TownShop shop)
    {
        System.Collections.Generic.List<string> goods;
        if (shop != null)
        {
            goods = shop.myGoods;
        }
        else
        {
            goods = instance.nonShopGoods;
        }
        List<string> filt = Entities.tradeFilter();
        Dictionary<string, int> wanted = new Dictionary<string, int>();
        for (int i = 0; i < goods.Count; i++)
        {
            if (filt.Contains(goods[i]))
            {
                wanted[goods[i]] = 0;
            }
        }
        if (wanted.Count == 0)
        {
            return goods[0];
        }
        for (int i = 0; i < instance.mobList.Count; i++)
        {
            if (instance.mobList[i].goodNeeded != string.Empty && wanted.ContainsKey(instance.mobList[i].goodNeeded))
            {
                wanted[instance.mobList[i].goodNeeded]++;
            }
        }

        int min = int.MaxValue;
        List<string> co = new List<string>();
        foreach (KeyValuePair<string, int> k in wanted)
        {
            if (k.Value > min)
            {
                continue;
            }
            if (k.Value < min)
            {
                min = k.Value;
                co.Clear();
            }
            co.Add(k.Key);
        }
        return co[UnityEngine.Random.Range(0, co.Count)];
    }

    public static void itemDrag(SingleMob dropOn, string item)
    {
        // Only a ready asker given exactly the item it wants is fed, and never while the shop menu
        // is open.
        if (dropOn == null || !dropOn.tradeReady || dropOn.goodNeeded != item)
        {
            return;
        }
        if (GUID.shopMenu.GetMember("isOpen").GetBool())
        {
            return;
        }
        dropOn.tradeReady = false;
        Traning.call(false, string.Empty);
        askers.Remove(dropOn);
        
        GUID.UIroot.Invoke("notDrag");
        PlayerEntities.mapRoot.Invoke("stopItemDrag");
        ItemType it = Items.GetItemType(item);
        // Pays the item's price in coins and spends one of the item, both anchored at the mob's
        // visual.
        PlayerItems.AddItem("coin", it.price, dropOn.Visuals, true);
        PlayerItems.RemoveItem(item, 1,dropOn.Visuals, string.Empty);
        // A 2% chance of a tool drop. Otherwise, below the trash limit, garbage spawns with chance
        // sqrt(limit - count) * 0.075; for example, limit 10 and count 6 gives 2 * 0.075 = 0.15.
        if (UnityEngine.Random.value <= 0.02f)
        {
            PlayerItems.AddItem(PlayerItems.getToolDrop(), 1, dropOn.Visuals, true);
        }
        else
        {
            int trashCount = PlayerEntities.getSingleCount("tr_trash");
            int trashLimit = Landmark.getThashLimit();
            if (trashCount < trashLimit)
            {
                if (UnityEngine.Random.value <= Mathf.Sqrt(trashLimit-trashCount) * 0.075f)
                {
                    Landmark.spawnGarbage(1);
                }
            }
        }
        
        StoryList.onItemSpend(item, 1);
        
        dropOn.Visuals.Invoke("bubble", smileID, 1);
        dropOn.Visuals.Invoke("playAnim", "hungry", false);
        if (GUID.storageOn && !GUID.shopMenu.GetMember("isOpen").GetBool() && !PlayerItems.tabsOn)
        {
            openWithFilter();
        }
        
        dropOn.goodNeeded = string.Empty;


        NerdFlurry.log("Mob fed", NerdFlurry.str("Item",it.name) + NerdFlurry.str("In shop", dropOn.nested.ToString()), false);

        // The mob smiles for 1.8 seconds in thankWave, then leaves through backOnTrail.
        instance.prettyLeave(dropOn);
    }

    /// <summary>
    /// Returns a least-used name and increments its count in the given dictionary. With noKids, any
    /// name that is a value in bounds is skipped, and the host name is skipped once it is in use.
    /// Throws if every name is skipped, because strs is then empty.
    /// </summary>
    public static string getRandomFace(Dictionary<string, int> names, bool noKids= false)
    {
        int min = int.MaxValue;
        List<string> strs = new List<string>();
        foreach (KeyValuePair<string, int> pair in names)
        {
            if (pair.Value > min ||(noKids && bounds.ContainsValue(pair.Key))|| pair.Value > 0 && pair.Key==instance.hostName)
            {
                continue;
            }
            if (pair.Value < min)
            {
                min = pair.Value;
                strs.Clear();
            }
            strs.Add(pair.Key);
        }
        string val = strs[UnityEngine.Random.Range(0, strs.Count)];
        names[val]++;
        return val;
    }

    /// <summary>
    /// Starts a showcase spawn with the camera on the hotel, blocked during training unless
    /// training is at DECORATE_6 and blocked when already at maxCount.
    /// </summary>
    public void prettySpawn()
    {
        if (Traning.isActive && Traning.currentState != TranStates.DECORATE_6 || mobList.Count>=maxCount())
        {
            return;
        }
        decoSpawn = true;
        CameraMovie.centerOn(PlayerEntities.premade[(int)premadeObject.Hotel]);
        StartCoroutine(waitTillWave());
    }

    public void prettyLeave(SingleMob mob)
    {
        StartCoroutine(thankWave(mob));
    }

    /// <summary>
    /// Creates a mob one second after the camera move while decoSpawn is set, so the constructor
    /// gives it no path. After another 1.8 seconds it sends the mob along the usual spawn route
    /// itself, clears decoSpawn, resets the spawn timer and notifies training.
    /// </summary>
    public System.Collections.IEnumerator waitTillWave()
    {
        List<Vector2> trail = new List<Vector2>();
        trail.Add(Harbor.instance.arrivalTrail[Harbor.instance.arrivalTrail.Count - 2]);
        trail.Add(instance.hotelEnter);
        yield return new WaitForSeconds(1);
        SingleMob newPal = new SingleMob(false, string.Empty);
        mobList.Add(newPal);
        if (UnityEngine.Random.value > 0.5f)
        {
            newPal.lastShift = OrArrow.bottom;
            newPal.curPos = new Vector2(0, 3);
        }
        else
        {
            newPal.lastShift = OrArrow.up;
            newPal.curPos = new Vector2(0, 1);
        }
        trail.Add(Trailer.getCrossroad((int)newPal.curPos.x, (int)newPal.curPos.y, moverType.mob));
        yield return new WaitForSeconds(1.8f);
        newPal.Visuals.Invoke("playAnim", "moveLeft", true);
        MovementHandler.movers.Add(new SingleMover(newPal, trail, false));
        nextTime = Clocks.time + spawnTime;
        decoSpawn = false;
        Traning.call(true, string.Empty);
    }

    /// <summary>
    /// Waits 1.8 seconds so the thank-you bubble stays visible, then clears it and sends the mob
    /// off.
    /// </summary>
    public System.Collections.IEnumerator thankWave(SingleMob mob)
    {
        yield return new WaitForSeconds(1.8f);
        mob.Visuals.Invoke("bubble", -1, 1);
        mob.backOnTrail();
    }
}
