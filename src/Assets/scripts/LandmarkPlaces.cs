/*
 * Keeps the decorations around farm plots and roads in sync with game state. FarmPlace compares
 * the numbers of the four neighbouring plots with Landmark.farmOwned and creates, restyles or
 * destroys one fence per side. Those fences are registered in PlayerEntities.fenceIDs and attach
 * to wild blocks when a neighbour has one. RoadSign shows its sign only inside a frame window, and
 * slotShape pairs a position with a size.
 */
using UnityEngine;
using System.Collections.Generic;
using Scaleform;

[System.Serializable]
public class FarmPlace{
	public Vector2 root;
	/// <summary>
	/// Neighbour plot numbers for each side. 0 and negatives are handled specially by checkNeed.
	/// </summary>
	public int up, down, left, right;
	public Value fenceUp, fenceDown, fenceLeft, fenceRight;

	private static bool checkNeed(int num, bool amOn){
		// On an owned plot (amOn), a side needs a fence when the neighbour is unowned (num >
		// farmOwned) or negative. On an unowned plot, only a 0 neighbour gets one. For example,
		// with farmOwned 3 and amOn: up 4 is fenced and up 2 is not.
		return (amOn && (num > Landmark.farmOwned || num < 0)) || (!amOn && num == 0); 
	}

	public void oFence(int myNum, bool amOn){
		if (checkNeed(up, amOn)){
			// An existing plain fence is left as is. It is created when missing, or given the
			// special class when the neighbour is the next plot to buy (farmOwned + 1), or when
			// the neighbour is 0 and this plot is that next one.
			if (fenceUp == null || fenceUp.IsNull() || up == Landmark.farmOwned + 1 || (up == 0 && myNum == Landmark.farmOwned + 1)){
				string fenceClass;
				if (up == Landmark.farmOwned + 1 || (up == 0 && myNum == Landmark.farmOwned + 1)){
					fenceClass = "fn_x10s_right";
				} else {
					fenceClass = "fn_x10";
				}
				if (fenceUp == null || fenceUp.IsNull()){
					// The new ID goes into fenceIDs so it can be removed again by objectID when
					// the fence is no longer needed.
					int newID = PlayerEntities.assignID;
					PlayerEntities.fenceIDs.Add(newID);
					fenceUp = PlayerEntities.mapRoot.Invoke("CreateEntity", fenceClass, newID);
					if (PlayerEntities.wildBlocks.ContainsKey(up)){
						PlayerEntities.wildBlocks[up].Invoke("addIsoChild", fenceUp);
						// When parented to a wild block, the fence position is made relative to
						// that block's x and y. The block's ordering is deferred while a load is
						// in progress.
						fenceUp.Invoke("moveTo", (int)(root.x * Entities.cSize - PlayerEntities.wildBlocks[up].GetMember("x").GetNumber()), (int)(root.y * Entities.cSize - PlayerEntities.wildBlocks[up].GetMember("y").GetNumber()), 0);
						if (!PlayerEntities.loadInProgress){
							PlayerEntities.wildBlocks[up].Invoke("order");
						}
					} else {
						fenceUp.Invoke("moveTo", (int)(root.x * Entities.cSize), (int)(root.y * Entities.cSize), 0);
					}
				} else {
					fenceUp.SetMember("className", fenceClass);
				}
				// Only the special fence classes are enabled; plain fences are created or kept
				// disabled.
				fenceUp.SetMember("enabled", fenceClass != "fn_x10");
			}
		} else if (!checkNeed(up, amOn) && fenceUp != null && !fenceUp.IsNull()){
			PlayerEntities.fenceIDs.Remove(fenceUp.GetMember("objectID").GetInt());
			PlayerEntities.mapRoot.Invoke("DestroyEntity", fenceUp);
			fenceUp = null;
		}

		if (checkNeed(down, amOn)){
			if (fenceDown == null || fenceDown.IsNull() || down == Landmark.farmOwned + 1 || (down == 0 && myNum == Landmark.farmOwned + 1)){
				string fenceClass;
				if (down == Landmark.farmOwned + 1 || (down == 0 && myNum == Landmark.farmOwned + 1)){
					fenceClass = "fn_x10s_right";
				} else {
					fenceClass = "fn_x10";
				}
				if (fenceDown == null || fenceDown.IsNull()){
					int newID = PlayerEntities.assignID;
					PlayerEntities.fenceIDs.Add(newID);
					fenceDown = PlayerEntities.mapRoot.Invoke("CreateEntity", fenceClass, newID);
					if (PlayerEntities.wildBlocks.ContainsKey(down)){
						PlayerEntities.wildBlocks[down].Invoke("addIsoChild", fenceDown);
						// The bottom and right edges are offset by 10 from root, so plots span 10
						// units before scaling by Entities.cSize.
						fenceDown.Invoke("moveTo", (int)(root.x * Entities.cSize - PlayerEntities.wildBlocks[down].GetMember("x").GetNumber()), (int)((root.y + 10) * Entities.cSize - PlayerEntities.wildBlocks[down].GetMember("y").GetNumber()), 0);
						if (!PlayerEntities.loadInProgress){
							PlayerEntities.wildBlocks[down].Invoke("order");
						}
					} else {
						fenceDown.Invoke("moveTo", (int)(root.x * Entities.cSize), (int)((root.y + 10) * Entities.cSize), 0);
					}
				} else {
					fenceDown.SetMember("className", fenceClass);
				}
				fenceDown.SetMember("enabled", fenceClass != "fn_x10");
			}
		} else if (!checkNeed(down, amOn) && fenceDown != null && !fenceDown.IsNull()){
			PlayerEntities.fenceIDs.Remove(fenceDown.GetMember("objectID").GetInt());
			PlayerEntities.mapRoot.Invoke("DestroyEntity", fenceDown);
			fenceDown = null;
		}

		if (checkNeed(left, amOn)){
			if (fenceLeft == null || fenceLeft.IsNull() || left == Landmark.farmOwned + 1 || (left == 0 && myNum == Landmark.farmOwned + 1)){
				string fenceClass;
				if (left == Landmark.farmOwned + 1 || (left == 0 && myNum == Landmark.farmOwned + 1)){
					fenceClass = "fn_x10s_left";
				} else {
					fenceClass = "fn_x10";
				}
				if (fenceLeft == null || fenceLeft.IsNull()){
					int newID = PlayerEntities.assignID;
					PlayerEntities.fenceIDs.Add(newID);
					fenceLeft = PlayerEntities.mapRoot.Invoke("CreateEntity", fenceClass, newID);
					if (PlayerEntities.wildBlocks.ContainsKey(left)){
						PlayerEntities.wildBlocks[left].Invoke("addIsoChild", fenceLeft);
						fenceLeft.Invoke("moveTo", (int)(root.x * Entities.cSize - PlayerEntities.wildBlocks[left].GetMember("x").GetNumber()), (int)(root.y * Entities.cSize - PlayerEntities.wildBlocks[left].GetMember("y").GetNumber()), 0);
						if (!PlayerEntities.loadInProgress){
							PlayerEntities.wildBlocks[left].Invoke("order");
						}
					} else {
						fenceLeft.Invoke("moveTo", (int)(root.x * Entities.cSize), (int)(root.y * Entities.cSize), 0);
					}
				} else {
					fenceLeft.SetMember("className", fenceClass);
				}
				fenceLeft.SetMember("enabled", fenceClass != "fn_x10");
				// Left and right fences are flipped with reverse, so the same fence classes serve
				// the perpendicular sides.
				fenceLeft.SetMember("reverse", true);
			}
		} else if (!checkNeed(left, amOn) && fenceLeft != null && !fenceLeft.IsNull()){
			PlayerEntities.fenceIDs.Remove(fenceLeft.GetMember("objectID").GetInt());
			PlayerEntities.mapRoot.Invoke("DestroyEntity", fenceLeft);
			fenceLeft = null;
		}

		if (checkNeed(right, amOn)){
			if (fenceRight == null || fenceRight.IsNull() || right == Landmark.farmOwned + 1 || (right == 0 && myNum == Landmark.farmOwned + 1)){
				string fenceClass;
				if (right == Landmark.farmOwned + 1 || (right == 0 && myNum == Landmark.farmOwned + 1)){
					fenceClass = "fn_x10s_left";
				} else {
					fenceClass = "fn_x10";
				}
				if (fenceRight == null || fenceRight.IsNull()){
					int newID = PlayerEntities.assignID;
					PlayerEntities.fenceIDs.Add(newID);
					fenceRight = PlayerEntities.mapRoot.Invoke("CreateEntity", fenceClass, newID);
					if (PlayerEntities.wildBlocks.ContainsKey(right)){
						PlayerEntities.wildBlocks[right].Invoke("addIsoChild", fenceRight);
						fenceRight.Invoke("moveTo", (int)((root.x + 10) * Entities.cSize - PlayerEntities.wildBlocks[right].GetMember("x").GetNumber()), (int)(root.y * Entities.cSize - PlayerEntities.wildBlocks[right].GetMember("y").GetNumber()), 0);
						if (!PlayerEntities.loadInProgress){
							PlayerEntities.wildBlocks[right].Invoke("order");
						}
					} else {
						fenceRight.Invoke("moveTo", (int)((root.x + 10) * Entities.cSize), (int)(root.y * Entities.cSize), 0);
					}
				} else {
					fenceRight.SetMember("className", fenceClass);
				}
				fenceRight.SetMember("enabled", fenceClass != "fn_x10");
				fenceRight.SetMember("reverse", true);
			}
		} else if (!checkNeed(right, amOn) && fenceRight != null && !fenceRight.IsNull()){
			PlayerEntities.fenceIDs.Remove(fenceRight.GetMember("objectID").GetInt());
			PlayerEntities.mapRoot.Invoke("DestroyEntity", fenceRight);
			fenceRight = null;
		}
	}
}

[System.Serializable]
public class RoadSign {
	public Vector2 place;
	public Vector2 frames;
	public bool revert;
	public Value Visuals;

	public void check(int frame){
		// The sign exists only while frames.x <= frame < frames.y. For example, with frames (2,5)
		// it is created on frame 2 and destroyed on frame 5. The ID is the negated RoadSign enum
		// value.
		if (Visuals == null && (int)frames.x <= frame && (int)frames.y > frame){
			Visuals = PlayerEntities.mapRoot.Invoke("CreateEntity", premadeObject.RoadSign.ToString(), -(int)premadeObject.RoadSign);
			Visuals.Invoke("moveTo", (int)place.x, (int)place.y, 0);
			Visuals.SetMember("reverse", revert);
		} else if (Visuals != null && ((int)frames.x > frame || (int)frames.y <= frame)){
			PlayerEntities.mapRoot.Invoke("DestroyEntity", Visuals);
			Visuals = null;
		}
	}
}

[System.Serializable]
public class slotShape{
	public Vector2 pos;
	public Vector2 shape;
	/// <summary>
	/// Length and width are stored as the x and y of shape.
	/// </summary>
	public slotShape(int newX, int newY, int newL, int newW){
		pos = new Vector2(newX, newY);
		shape = new Vector2(newL, newW);
	}
}
