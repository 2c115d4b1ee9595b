/*
 * Holds the hotel's per-level stats and applies upgrades through the static level setter. The
 * setter only raises the level; each raise replays the stage animation on both premade hotel
 * visuals and refreshes the harbor reward counts, and in phase 5 it also pays coins and
 * experience. Leaving level 0 plants six maples, and moving from level 0 or 1 to level 2 or above
 * places the decorative bushes. profit and toNext read the current level's entry through the
 * static instance that Awake sets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Scaleform;

[Serializable]
public class HotelLevel{
	public int profit;
	public int level;
	public ItemStack[] toNext;
}

public class Hotel : MonoBehaviour {

	public static string lastSave = String.Empty;
	public static Hotel instance;
	public static List<Value> decBushes = new List<Value>();
	/// <summary>
	/// Indexed by hotelLevel, so it needs an entry for every level that can be reached.
	/// </summary>
	public HotelLevel[] levelStats;
	public int hotelLevel = 0;
	public Vector2[] bushCoords;

	public static int profit{
		get{
			return instance.levelStats[instance.hotelLevel].profit;
		}
	}

	public static ItemStack[] toNext{
		get{
			return instance.levelStats[instance.hotelLevel].toNext;
		}
	}

	public static int level{
		get{
			return instance.hotelLevel;
		}
		set{
			// Equal or lower values are ignored, so repeating a level or going down changes
			// nothing.
			if (value <= instance.hotelLevel){
				return;
			}
			bool firstTime = instance.hotelLevel == 0;
			// A jump from 0 to 2 makes both flags true, so maples and bushes are added together
			// and order runs only once, at the bush step.
			bool secondTimeIn = instance.hotelLevel <= 1 && !(value < 2);
			instance.hotelLevel = value;
			PlayerEntities.premade[(int)premadeObject.Hotel].Invoke("playAnim", "stage" + instance.hotelLevel);
			PlayerEntities.premade[(int)premadeObject.Hoteldec].Invoke("playAnim", "stage" + instance.hotelLevel);
			PlayerEntities.premade[(int)premadeObject.Hoteldec].SetMember("width", 260);
			PlayerEntities.premade[(int)premadeObject.Hoteldec].SetMember("length", 630);
			if (Harbor.rewardExp != null){
				Harbor.rewardExp.count = instance.hotelLevel;
			}
			if (Harbor.rewardCoin != null){
				Harbor.rewardCoin.count = Hotel.profit;
			}
			if (Harbor.phase == 5){
				// Pays the profit gain over the entry just below the new level, times tourMove;
				// with profits of 10 and 25 and a tourMove of 3, that is 45 coins.
				PlayerItems.AddItem("coin", (Hotel.profit - instance.levelStats[instance.hotelLevel - 1].profit) * Harbor.tourMove, PlayerEntities.premade[(int)premadeObject.Hotel], false);
				PlayerItems.AddItem("exp", Harbor.tourMove, PlayerEntities.premade[(int)premadeObject.Hotel], false);
			}
            if (firstTime){
                Plant premadeMaple = (Plant)Entities.GetEntityPrefab("plmnc");
                for (int i = 0; i < 6; i++){
                    Plant newMaple = premadeMaple.GetClone();
                    // Integer division puts the maples in two columns of three; i = 4 gives x =
                    // 6.75 and y = 1.2.
                    newMaple.init(PlayerEntities.assignID, 1.25f + 5.5f * Mathf.FloorToInt(i / 3), 0.3f + 0.9f * (i - 3*Mathf.FloorToInt(i / 3)));
                    PlayerEntities.hotelBlock.Invoke("addIsoChild", newMaple.Visuals);
                    newMaple.Visuals.SetMember("enabled", false);
                    newMaple.Visuals.SetMember("width", 32);
                    newMaple.Visuals.SetMember("length", 32);
                    newMaple.terrID = -1;
                    PlayerEntities.instance.wildEntities.Add(newMaple);
                }
                if (!secondTimeIn){
                    PlayerEntities.hotelBlock.Invoke("order");
                }
            }
			if (secondTimeIn){
				for (int i = 0; i < instance.bushCoords.Length; i++){
					Value newBush = PlayerEntities.mapRoot.Invoke("CreateEntity", "tr_decbush", -2);
					PlayerEntities.hotelBlock.Invoke("addIsoChild", newBush);
					// A negative x in bushCoords means a mirrored bush: its absolute value is the
					// position, and its sign sets reverse.
					newBush.Invoke("moveTo", (int)Mathf.Abs(instance.bushCoords[i].x), (int)instance.bushCoords[i].y, 0);
					newBush.SetMember("reverse", (int)instance.bushCoords[i].x < 0);
					newBush.SetMember("enabled", false);
					newBush.SetMember("width", 0);
					newBush.SetMember("length", 0);
				}
				PlayerEntities.hotelBlock.Invoke("order");
			}
		}
	}
	
	void Awake(){
		instance = this;
	}
}
