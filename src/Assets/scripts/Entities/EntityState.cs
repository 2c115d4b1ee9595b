using System;
using System.Collections.Generic;
using UnityEngine;

// One state of an entity: a crop growing on a bed, a recipe of a factory, a fed animal, a building under construction...
[Serializable]
public class EntityState
{
    public string name = string.Empty;
    public StateType type;
    public string nextState = string.Empty;   // empty: back to the default state (or the next queued job of a factory)
    public int timer;                          // minutes the state lasts
    public bool needConfirm;                   // when the time is out, wait for the player's tap before going on
    public int PlayerLevel;                    // level the state opens at; < 0: never offered
    public int iconID = -1;                    // < 0: the icon of the product (see Entities.initIcons); -10: the entity's tool
    public ItemStack[] requiredItems = new ItemStack[0];
    public StateDrop stateDrop = new StateDrop();
    public changeViewType AutoChangeType;
    public Situation[] situations = new Situation[0];

    public EntityState GetClone()
    {
        // MemberwiseClone is shallow, so the clone shares requiredItems, stateDrop and situations
        // with the original. Changing an element changes both; only fields assigned on the clone
        // are separate.
        return (EntityState)MemberwiseClone();
    }

    public int getIcon()
    {
        return iconID;
    }

    // icon of what the state makes, or else of what it takes
    public void initIcon()
    {
        // A set icon (>= 0) or the tool marker (-10) is kept. Only negative, non-tool values are
        // worked out here.
        if (iconID >= 0 || iconID == -10)
            return;
        // The first drop item that exists and is not HIDDEN wins.
        foreach (EntityDropItem di in stateDrop.dropItems)
        {
            ItemType it = Items.GetItemType(di.itemType);
            if (it != null && it.category != ItemCategory.HIDDEN)
            {
                iconID = it.iconID;
                return;
            }
        }
        // Falls back to the first required item only. If that is unknown too, iconID stays
        // negative.
        if (requiredItems.Length > 0 && Items.GetItemType(requiredItems[0].typeName) != null)
            iconID = Items.GetItemType(requiredItems[0].typeName).iconID;
    }
}

// What the clip does in a situation of a state: one or several views.
[Serializable]
public class Situation
{
    public string name = string.Empty;
    public AnimationSituation situation = AnimationSituation.NONE;
    public AnimationType animation;
    public float PlayTime;          // seconds the situation plays before the next one is chosen; 0: no limit
    public int AutoUseChance;       // percent chance to be picked when the state changes views at random
    public View[] views = new View[0];
}

// One animation label of the clip.
[Serializable]
public class View
{
    public string name = string.Empty;
    public loopType loop;
    public float percent = -1;      // progress from which the view shows (PERCENT situations, fruit stages); < 0: not a stage
    public float delayMin;          // DELAYED loop: replay after delayMin..delayMin+delayDelta seconds
    public float delayDelta;
    public bool playSound;
}
