/*
 * A placeable decoration that starts as a sign and becomes built when finish runs. The ready flag
 * controls both the sprite and the "nob" save marker. mySlot ties the decoration to a block, whose
 * x indexes blockRoots, and to the brick in Landmark.allBricks, which is removed once it is built.
 * serialize caches its JSON in lastSave and rebuilds it only when needResave is set.
 */
using Pathfinding;
using UnityEngine;
using System;
using System.Collections.Generic;
[Serializable]
public class Decor : EntityBase {
	public bool ready;
	public ItemStack[] toBuild;
	public int tourBonus = 1;
	public PlaceType bindTo;
	/// <summary>
	/// x is a block index and y a slot in that block.
	/// </summary>
	public Vector2 mySlot = new Vector2(-1,0); //slotOnLand
    public override bool timerOn
    {
        get {return false;}
    }

	public Decor GetClone(){
		// MemberwiseClone is shallow, so arrays such as toBuild are shared with the original.
		Decor clone = (Decor)this.MemberwiseClone();
		clone.pos = new Vector2(0,0);
		return clone;
	}

    /// <summary>
    /// Returns at once if already built. Otherwise it marks a resave, swaps the sign for the real
    /// sprite, awards tourBonus tourists and removes the brick. Fireworks play at pos plus the
    /// block root.
    /// </summary>
    public void finish()
    {
		if (ready)
			return;
            ready = true;
        needResave = true;
            Visuals.SetMember("className", name);
            PlayerItems.AddItem("tourist", tourBonus, Visuals, true);
		if (Landmark.allBricks.ContainsKey (mySlot)) {
			PlayerEntities.mapRoot.Invoke ("DestroyEntity", Landmark.allBricks [mySlot]);
			Landmark.allBricks.Remove (mySlot);
		}
		Fireworks.instance.onEntity (pos + Landmark.instance.blockRoots[(int)mySlot.x]);
    }

    public void init ( int newID, Scaleform.Value val = null ){
		ID = newID;
        if (val != null)
        {
            Visuals = val;
            Visuals.SetMember("objectID", ID);
        }
        else
           Visuals = PlayerEntities.mapRoot.Invoke ("CreateEntity", name, ID);
		Landmark.slotBind (Visuals, mySlot);
		// pos is read back from the visual after slotBind has placed it.
		pos = new Vector2 ((float)Visuals.GetMember ("x").GetNumber (), (float)Visuals.GetMember ("y").GetNumber ());
        if (!ready) {
            Visuals.SetMember("className", "dec_sign");
        } else if (Landmark.allBricks.ContainsKey (mySlot)) { 
            PlayerEntities.mapRoot.Invoke ("DestroyEntity", Landmark.allBricks [mySlot]);
			Landmark.allBricks.Remove (mySlot);
        }
        needResave = true;
	}

    public void init(int newID, JSONObject data)
    {
        if (data == null)
            return;
        lastSave = data;
        // The presence of "nob" means unbuilt; "slot" is "x_y", so "2_5" gives (2,5).
        ready = !lastSave.HasField("nob");
        if (lastSave.HasField("slot"))
        {
            string[] slotar = lastSave.GetField("slot").str.Split('_');
            mySlot.x = int.Parse(slotar[0]);
            mySlot.y = int.Parse(slotar[1]);
        }
        // This init sets needResave, so the loaded JSON is rebuilt on the next serialize.
        init(newID);
    }


    public JSONObject serialize()
    {
        if (needResave || lastSave==null)
        {
            lastSave = new JSONObject(JSONObject.Type.OBJECT);
            lastSave.AddField("asset", name);
            lastSave.AddField("slot", mySlot.x.ToString() + "_" + mySlot.y.ToString());
            if (!ready)
                lastSave.AddField("nob", string.Empty);

            needResave = false;
        }
        return lastSave;
    }
	/// <summary>
	/// Only unbuilt decorations open the repair menu.
	/// </summary>
	public override void OnClick(){
		if (ready)
			return;
		GUID.toRepairMenu (this);
	}
}
