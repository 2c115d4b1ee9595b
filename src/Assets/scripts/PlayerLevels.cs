/*
 * Stores per-level bonus items and experience thresholds in one scene instance, which the static
 * helpers read after Awake sets it, to build the player's experience label and percentage.
 */
using System;

using UnityEngine;

[Serializable]
public class LevelSpecs
{
	public ItemStack[] Bonus;
	public int expToNext = 100;
}

public class PlayerLevels : MonoBehaviour 
{
	public LevelSpecs[] levels;
	public static PlayerLevels instance;

	void Awake()
	{
		instance = this;
	}

	public static ItemStack[] getBonus(int pLevel)
	{
		if (pLevel < instance.levels.Length) return instance.levels[pLevel].Bonus;
		else return null;
	}
	
	public static string getLabel()
	{
		// The last entry counts as max, so its expToNext is never read.
		if (Player.instance.level + 1 >= instance.levels.Length)
		{
			return "MAX";
		}
		return (Player.instance.exp - PlayerItems.expHid) + " / " +
			instance.levels[Player.instance.level].expToNext;
	}
	
	public static float getProgress()
	{
		if (Player.instance.level + 1 >= instance.levels.Length)
		{
			return 100;
		}
		// Example: 50 experience net of expHid against a threshold of 200 returns 25.
		return 100.0f * (Player.instance.exp - PlayerItems.expHid) / instance.levels[Player.instance.level].expToNext;
	}
}
