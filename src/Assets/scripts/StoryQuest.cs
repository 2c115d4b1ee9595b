using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One requirement of a story quest: what to do, on what, and how many times.
/// </summary>
[Serializable]
public class StoryItem
{
	public string name;
	public string target;
	public int count;
	public QuestType type;
	[NonSerialized]
	public int progress;
	
	/// <summary>
	/// -1 means not looked up yet. Any later result is cached here.
	/// </summary>
	private int icon = -1;
	/// <summary>
	/// Delivery targets are recomputed on every call because they follow the current delivery.
	/// Every other icon is looked up once and cached. A lookup below 0 becomes 0, so it is not
	/// repeated.
	/// </summary>
	public int getIcon() 
	{
		// give a single state icon for delivery targets
		if (type == QuestType.TownState && target == "single")
		{
			return CarPark.instance.delivery.faceIcon + GUID.carKey;
		}
		// get by position
		if (icon >= 0) return icon;
		
		if (type == QuestType.FarmState)
		{
			if (target.StartsWith("an_"))
			{
				icon = Entities.GetEntityPrefab(target).iconID;
			}
			else if (target.StartsWith("gb_") && StoryList.gardenIcons.ContainsKey("gb_" + name))
			{
				// Garden icons are keyed by "gb_" plus the state name, then offset into the garden
				// icon range.
				icon = StoryList.gardenIcons["gb_" + name] + GUID.gbKey;
				
			}
			else
			{
				icon = ((Entity)Entities.GetEntityPrefab(target)).GetStateByName(name).getIcon();
			}
		}
		else if ((type == QuestType.GetItem) || (type == QuestType.SpendItem))
		{
			icon = Items.GetItemType(name).iconID;
		}
		else if ((type == QuestType.Entity) || (type == QuestType.TownState))
		{
			icon = Entities.GetEntityPrefab(name).iconID;
		}
		
		if (icon < 0) icon = 0;
		return icon;
	}
}

[Serializable]
public class StoryQuest
{
	public string name;
	// what will be declared as a quest giver
	public int iconGiver;
	public List<StoryItem> request;
	public int exp;
	// (*) on this side quests will be unlocked
	public string[] parents;
	// reward will be dropped in "reward" time after quest complete
	public int reward = 1;
	public int level;
	// check for lable tipping
	public bool seen;
	// has been updated during this session
	public bool update;
	// already finished and received reward
	public bool done;
	public Scaleform.Value Visuals;
	/// <summary>
	/// progress, timer and madeBy are not serialized. They are rebuilt at run time, and timer
	/// starts at -1.
	/// </summary>
	[NonSerialized]
	public long timer = -1;
	[NonSerialized]
	public qGenType madeBy;

	// for already loaded
	public bool checkDone()
	{
		// A quest whose reward is already taken never reads as completable again.
		if (done) return false;
		for (int i = 0; i < request.Count; i++)
		{
			if (request[i].count > request[i].progress) return false;
		}
		return true;
	}
	
	// at least one something done
	public bool checkTry()
	{
		for (int i = 0; i < request.Count; i++)
		{
			// Entity requests are left out, so only real progress counts as an attempt.
			if (request[i].progress > 0 && request[i].type != QuestType.Entity) return true;
		}
		return false;
	}
	
	public bool hasType(QuestType toCheck)
	{
		for (int i = 0; i < request.Count; i++)
		{
			if (request[i].type == toCheck) return true;
		}
		return false;
	}
	
	public void redraw()
	{
		if (Visuals == null) return;

		bool complete = checkDone();
		// Mark precedence: an unfinished generated quest gets 10, then unseen gets 1, complete
		// gets 6, updated gets 7, and anything else gets 0.
		if (madeBy != qGenType.story && !complete)
		{
			Visuals.SetMember("imgMark", 10);
		}
		else if (!seen && !complete)
		{
			Visuals.SetMember("imgMark", 1);
		}
		else if (complete)
		{
			Visuals.SetMember("imgMark", 6);
		}
		else if (update)
		{
			Visuals.SetMember("imgMark", 7);
		}
		else 
		{
			Visuals.SetMember("imgMark", 0);
		}

		if (madeBy != qGenType.story)
		{
			Visuals.SetMember("txtTime", Clocks.secToStr(timer - Clocks.time));
		}

		// iconGiver is an index into request and must be within request.Count.
		Visuals.SetMember("imgIcon", request[iconGiver].getIcon());
	}
	
	public static int compByLvl(StoryQuest x, StoryQuest y)
	{
		if (x.level > y.level)
		{
			return 1;
		}
		else if (x.level < y.level)
		{
			return -1;
		}
		return 0;
	}
}
