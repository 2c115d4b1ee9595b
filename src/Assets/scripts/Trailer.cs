/*
 * Computes waypoints for vehicles and mobs on the block grid. getCrossroad turns a block index and
 * a corner number into a map position, offset per mover type. carTrail strings crossroads into a
 * route from a slot. init must run first so innerDelta is taken from the cell size.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trailer
{

    public static int cart = 120;
    public static int innerDelta;
	public static int blockSize = 8;

	public static void init()
	{
		innerDelta = (int)Entities.cSize / 4;
	}

	/// <summary>
	/// Bit 0 of num shifts x and num above 1 shifts y, each by mod cells. mod is 7.5 for mobs, 7
	/// for delivery and 9.5 for wagons.
	/// </summary>
	public static Vector2 getCrossroad(int block, int num, moverType mode = moverType.mob)
	{
        float mod = blockSize-1;

        Vector2 res;
		if (mode == moverType.mob)
        {
            res = new Vector2 (Landmark.instance.blockRoots[block].x - innerDelta,           // - and inner delta
                               Landmark.instance.blockRoots[block].y - innerDelta);
			mod += 0.5f;
        }
        else if (mode == moverType.delivery)
        {
            res = new Vector2 (Landmark.instance.blockRoots[block].x + cart,// - or + and extra route border
                               Landmark.instance.blockRoots[block].y + cart);
        }
        else
        {
            res = new Vector2 (Landmark.instance.blockRoots[block].x - cart,// - and extra route border
                               Landmark.instance.blockRoots[block].y - cart);
            mod += 2.5f;
        }

        // For example, num 3 moves a mob's point 7.5 cells along both axes.
        if (num%2 == 1) res.x += mod* Entities.cSize;
        if (num > 1) res.y += mod * Entities.cSize;


        if (block == 0 && num%2 == 1) // Remove first hill and hill exception
        {
            if (mode == moverType.mob) res.x -= 1.75f * Entities.cSize;
            else                       res.x += 7.125f * Entities.cSize;
        }

        if (mode != moverType.mob)  // Beach exception
            if (block == Landmark.instance.beachRoot && num == 1) res.x += 7.125f * Entities.cSize;


		return res;
	}

    public static List<Vector2> carTrail(Vector2 slot, bool delivery, bool revert = false)
    {
        int block =  (int)slot.x;
        int id = (int)slot.y;
        moverType mode;
        if (delivery)
        {
            mode = moverType.delivery;
            // Block 0 and beach slots both route to corner 2 of block 0. Any other slot uses
            // corner index plus one.
            if (block == 0) id = 2;
            else if (block == Landmark.instance.beachRoot) { block = 0; id = 2; }

            else id = (int)slot.y +1;
        }
        else
        {
            mode = moverType.wagon;
        }

        List<Vector2> nodes = new List<Vector2>();

        // Wagons at block 0, or at an odd beach corner, start from block 0's matching corner.
        if (mode == moverType.wagon && (block == 0 || block == Landmark.instance.beachRoot && id%2 == 1) )
        {
            // China & Beach connection - path to start

            if (id%2 == 0) nodes.Add(getCrossroad(0,0,mode));
            else           nodes.Add(getCrossroad(0,1,mode));

            if (block != 0 || id>1) nodes.Add(getCrossroad(block,id,mode));
        }
        else
        {
            if (mode == moverType.wagon) nodes.Add(getCrossroad(1,1,mode)); // To roundabout and hills!
            int i = 1;
            while( i != block && Landmark.instance.blockRoots[i].y != Landmark.instance.blockRoots[block].y || Landmark.instance.blockRoots[i].x > Landmark.instance.blockRoots[1].x ) i ++; // Find line 2 max+ & check for end of rows (above roundabout)!

            if (id <= 1) nodes.Add (getCrossroad(i,1,mode));
            else         nodes.Add (getCrossroad(i,3,mode));

            if (id%2 == 0 || i != block)   nodes.Add (getCrossroad(block,id,mode));
        }

        // Reversing gives the return trip over the same nodes.
        if (revert) nodes.Reverse ();

        return nodes;
    }
}
