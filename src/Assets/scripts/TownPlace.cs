/*
 * Describes one placement slot on a block, with its cell position and shape, the type it accepts
 * and its rotation, and places a visual centered in it.
 */
using Scaleform;
using System;
using UnityEngine;

[Serializable]
public class TownPlace
{
    public slotShape place;

    public PlaceType type;

    public string unicName;

    public int formalRoot;

    public bool rotated;

    /// <summary>
    /// Centers the visual in the slot in pixels and returns that position. A zero-size visual takes
    /// the slot's sides, using the longer one as height. A shop too large for a non-square slot is
    /// swapped and its rotated flag flipped. Positions beyond 7 cells get the block root added;
    /// nearer ones join the root's nest in local coordinates, and the nest is re-sorted.
    /// </summary>
    public Vector2 takePlace(Value Visuals, int root)
    {
        int width = (int)(Visuals.GetMember("length").GetNumber() / Entities.cSize);
        int height = (int)(Visuals.GetMember("width").GetNumber() / Entities.cSize);

        if (width == 0 && height == 0)
        {
            height = Mathf.Max((int)place.shape.x, (int)place.shape.y);
            width = Mathf.Min((int)place.shape.x, (int)place.shape.y);
        }

        if (type == PlaceType.shop)
        {
            this.rotated = Visuals.GetMember("reverse").GetBool();
            if (place.shape.x != place.shape.y)
            {
                if (width > place.shape.x || height > place.shape.y)
                {
                    this.rotated = !this.rotated;
                    int pbuf = width;
                    width = height;
                    height = pbuf;
                }
            }
        }
        
        int xS = (int)(Entities.cSize * (1.0f * place.pos.x + 0.5f * (place.shape.x - width)));
        int yS = (int)(Entities.cSize * (1.0f * place.pos.y + 0.5f * (place.shape.y - height)));

        bool skipSort = true;

        if (xS > (7.0f * Entities.cSize) || yS > (7.0f * Entities.cSize))
        {

            xS += (int)Landmark.instance.blockRoots[root].x;
            yS += (int)Landmark.instance.blockRoots[root].y;

            skipSort = false;
        }
        else
        {
            Landmark.rootNests[root].Invoke("addIsoChild", new object[] {Visuals});
        }
        Visuals.Invoke("moveTo", new object[3] { xS, yS, 0 });
        
        if (skipSort)
        {
            Landmark.rootNests[root].Invoke("order", new object[0]);
        }
        Visuals.SetMember("reverse", this.rotated);
        return new Vector2(xS, yS);
    }
}
