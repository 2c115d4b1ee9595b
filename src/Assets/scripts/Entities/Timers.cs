/*
 * Pairs an entity type with an integer timer value.
 */
using UnityEngine;

public class timeState
{
    public EntityTypes type;
    public int timer;

    public timeState(EntityTypes et, int t)
    {
        type = et;
        timer = t;
    }
}
