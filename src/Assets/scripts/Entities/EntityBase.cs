/*
 * Base for map entities: name, type, ID, position and the Scaleform visual. The revert and bubble
 * setters push a changed value to the visual and skip unchanged ones. needResave also raises the
 * global PlayerEntities.needResave flag. gridMe draws the highlight grid around the entity and
 * arms dragging for movable ones.
 */
using Pathfinding;
using UnityEngine;
using System;
[Serializable]
public class EntityBase
{
    public string name;
    public EntityTypes WhoAmI;
	public bool movable;
	[System.NonSerialized]
    public int terrID;
	[System.NonSerialized]
	public int ID;
    public int iconID;
	public Scaleform.Value Visuals;
	public Vector2 pos;

    protected JSONObject lastSave;
    protected bool actualResave;
    
    public void revCalibrate ( Vector2 towards ){ //don't call before instantiate!
        if (this.WhoAmI == EntityTypes.CAR || (towards.x - pos.x) == (towards.y - pos.y))
            return;
        // Faces reversed when the x offset beats the y offset: from pos (0,0) toward (10,4), 10 >
        // 4 sets revert. Cars and equal offsets leave it unchanged.
        this.revert = (towards.x - pos.x) > (towards.y - pos.y);
    }
    //animations
    [System.NonSerialized]
    public string lastAnim;
    protected bool actualRevert;
    
    public virtual bool timerOn
    {
        get {return false;}
    }

    public bool needResave
    {
        get { return actualResave; }
        set {
            actualResave = value;
            // Setting false never clears the global flag.
            if (value)
                PlayerEntities.needResave = true;
        }
    }

    public bool revert
    {
        get { return actualRevert; }
        set {
            if (value == actualRevert)
                return;
            actualRevert = value;
			if (Visuals != null && !Visuals.IsNull ())
				Visuals.SetMember ("reverse", actualRevert);
		}
	}
	/// <summary>
	/// Starts at -1, so the first set to any other value reaches the visual.
	/// </summary>
	protected int actualBubble = -1;
	public virtual int bubble{
		get{ return actualBubble; }
		set{ 
			if (value == actualBubble)
				return;
			actualBubble = value;
			if (WhoAmI == EntityTypes.ANIMAL) {
				// Animals show their bubble on their nest, found through nestID.
				PlayerEntities.GetByID (((Entity)this).nestID, EntityTypes.NEST).bubble = value;
			} else {
				// Bubble kind: 1 by default, 2 for factories, 3 for beds and plants.
				int what = 1;
				if (WhoAmI == EntityTypes.GARDENBED || WhoAmI == EntityTypes.PLANT)
					what = 3;
				else if (WhoAmI == EntityTypes.FACTORY)
					what = 2;
				Visuals.Invoke ("bubble", value, what);
			}
		}
	}

	//facade

	public void gridMe(bool mySelf = true, GridColors color = GridColors.yellow){
		// No grid for mobs, ships, cars, or plants outside the owned farm.
		if ((WhoAmI == EntityTypes.PLANT && ((terrID < 0 || terrID > Landmark.farmOwned)))||
			WhoAmI == EntityTypes.MOB || WhoAmI == EntityTypes.SHIP || WhoAmI == EntityTypes.CAR)
            return;
        Vector2 posToGO = new Vector2(pos.x, pos.y);
        
        
        Vector2 sizes = new Vector2((int)Visuals.GetMember("length").GetNumber(), (int)Visuals.GetMember("width").GetNumber());
        // Non-car shops and decor store pos relative to their block root, so the root is added.
        // Decor bound to a decor place uses a 2 by 2 cell footprint.
        if (WhoAmI == EntityTypes.SHOP && !((TownShop)this).isCar )
            posToGO += Landmark.instance.blockRoots[(int)((TownShop)this).mySlot.x];
        else if (WhoAmI == EntityTypes.DECOR){
            posToGO += Landmark.instance.blockRoots[(int)((Decor)this).mySlot.x];
            if (((Decor)this).bindTo == PlaceType.decor)
                sizes = new Vector2(2 * Entities.cSize, 2 * Entities.cSize);
        }
        // The grid is padded 10 px on each side: x - 10 and width + 20.
        Landmark.singleGrid((int)posToGO.x - 10, (int)posToGO.y - 10, (int)(sizes.x) + 20, (int)(sizes.y) + 20, color, mySelf);
		// Dragging is armed only for movable entities grid-highlighting themselves, and during
		// training only at BUILDMOVE_1; otherwise lastGrab is cleared to -1.
		if (this.movable && mySelf && (!Traning.isActive || Traning.currentState == TranStates.BUILDMOVE_1)) {
			Visuals.Invoke ("startDragTimer");
			PlayerEntities.lastGrab = ID;
		}else
			PlayerEntities.lastGrab = -1;
	}

	public virtual void boost(){}
    public EntityBase GetClone(){
        EntityBase clone = (EntityBase)this.MemberwiseClone();
        clone.pos = new Vector2(0, 0);
        return clone;
    }

    public virtual void playAnimation(View view){
		if (view == null)
			return;
		// PERMANENT and TILLHIT clips loop; other clips play once.
		Visuals.Invoke("playAnim", view.name, view.loop == loopType.PERMANENT || view.loop == loopType.TILLHIT);
	}

    public virtual void Update() { }
    public virtual void OnClick() { }
}
