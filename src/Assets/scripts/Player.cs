/*
 * Holds the player's level, experience, daily-bonus and tutorial state, mostly in static fields
 * read through the instance set in Awake, so Awake must run before any static method.
 * AddExperience feeds checkLevel, which raises the level by at most one per call, grants bonus
 * items and coins, and refreshes shop, entity and story state. Unserialize loads these fields from
 * a JSON profile string and Serialize writes them back, rebuilding only while needResave is set.
 * checkNewDay counts the days since lastLogin and advances the daily-bonus index that giveDaily
 * pays out.
 */
using UnityEngine;
using System;
using System.Collections;

public class Player: MonoBehaviour
{
	public string profile="player";							// filename

	public int level=1;
	public int exp=0;
	public string serializedProfile=string.Empty;					// текущая на память сгенерированная строка

	public string lastScene;
	
	// FABRIC
	public static int version;
	
	// BONUS DAY
	public ItemStack[] bunusDays;
	public static bool tryLike=false;
	public static bool needResave=false;
	public static bool needBonus=false;
	public static int BonusDayNum=0;
	public static ItemFly bonusVisuals=null;
	
	public static TranStates savedTraning=TranStates.HELLO_1;
	public static int totalPayment=0;
	
	// LIKE
	public static bool needLike=true;
	public static bool tryLikeSession=true;				// иначе будет запускать окно каждый запуск
	public static string linker="http://games.example/liker";
	public static string lastLogin=string.Empty;
	
	// STATIC
	public static Player instance;				// singletone
	public static PlayerHandler ExperienceChangeEvent;
	
	public void Awake()
	{
		instance=this;
	}
	
	// LEVELS
	public static bool checkLevel()
	{
		// Returns true when no level-up happens: either experience (plus PlayerItems.expHid) is
		// below the threshold or the player is already at the last level. For example, with
		// expToNext 100, expHid 0 and exp 130, the player levels up and keeps 30 experience.
		if(PlayerLevels.instance.levels[instance.level].expToNext+PlayerItems.expHid>instance.exp || instance.level+1>=PlayerLevels.instance.levels.Length)
			return true;
		
		if(instance.level+1>=PlayerLevels.instance.levels.Length)
		{
			instance.exp=0;
		}
		else
		{
			// Only expToNext is subtracted here; expHid is not.
			instance.exp-=PlayerLevels.instance.levels[instance.level].expToNext;
		}		

		instance.level++;
		needResave=true;
		
		// RECEIVING BONUS ITEMS
		for(int i=0; i<PlayerLevels.instance.levels[instance.level].Bonus.Length; i++)
			PlayerItems.AddItem(PlayerLevels.instance.levels[instance.level].Bonus[i].typeName, PlayerLevels.instance.levels[instance.level].Bonus[i].count);

		// VISUAL: каждый уровень +10 монеток
		PlayerItems.AddItem("coin", instance.level*10);
		
		NerdFlurry.log("Level-up", NerdFlurry.userLevel()+NerdFlurry.userCoins()+NerdFlurry.userRubies()+NerdFlurry.gNum("Total payment", totalPayment)+NerdFlurry.levTime()+NerdFlurry.totalTime(), false);
		NerdFlurry.levelTime=0;
		GUID.recountExpBar();
		
		// описание новых рецептов или выполнение задач у entity
		GUID.toLevelUp(ShopTable.nowAvail(instance.level), Entities.canMake(instance.level));
		// отмечаем, на кого можно играть
		Entities.markNew();
		// Открываем новые палочки
		Shop.resetShop();				
		// обновляем киты, которые активны
		StoryList.checkActive();
		
		return false;
	}
	
	// AMOUNT OF EXPERIENCE
	public static void AddExperience(int amount)
	{
		// Experience is only added below the last level, but needResave is set either way.
		if(instance.level+1<PlayerLevels.instance.levels.Length)
		{
			instance.exp+=amount;
			
			// On a level-up, checkLevel redraws the bar itself, so it is redrawn here only when no
			// level-up happened.
			if(checkLevel())
			{
				GUID.recountExpBar();
			}
		}
		needResave=true;
	}
	
	// PROFILE SERIALAZATION
	public static void Unserialize()
	{
		JSONObject resObj=new JSONObject(instance.serializedProfile);
		if(resObj.HasField("ver"))
		{
			version=(int)(resObj.GetField("ver").n);
		}
		else
		{
			version=0;
		}

		if(resObj.HasField("exp"))
		{
			instance.exp=(int)resObj.GetField("exp").n;	
		}
		else
		{
			instance.exp=0;
		}
		if(resObj.HasField("lvl"))
		{
			instance.level=(int)resObj.GetField("lvl").n;
		}
		else
		{
			instance.level=1;
		}

		if(resObj.HasField("tutstep"))
		{
			savedTraning=(TranStates)(int)resObj.GetField("tutstep").n;
		}
		else
			savedTraning=TranStates.NONE;
		
		if(resObj.HasField("paid"))
		{
			totalPayment=(int)resObj.GetField("paid").n;
		}
		else
		{
			totalPayment=0;
		}

		if(resObj.HasField("lastLog"))
		{
			lastLogin=resObj.GetField("lastLog").str;
		}
		else
		{
			// A profile with no login date counts as having logged in today, so checkNewDay will
			// find no missed days.
			lastLogin=DateTime.Now.ToString("yyyy-MM-dd");
		}
		
		if(resObj.HasField("ship"))
		{
			Harbor.nextShip=long.Parse(resObj.GetField("ship").str);
		}
		else
		{
			Harbor.nextShip=-1;
		}
		
		SoundControl.soundOn=!resObj.HasField("smute");
		SoundControl.musicOn=!resObj.HasField("mmute");
		
		// This is the mirror of Serialize, which writes "nolike" while needLike is true; players
		// below level 5 always get needLike.
		needLike=resObj.HasField("nolike") || instance.level<5;

		// If the profile has no dayNum, BonusDayNum keeps its current value.
		if(resObj.HasField("dayNum"))
		{
			BonusDayNum=(int)resObj.GetField("dayNum").n;
		}

		// Forces the next Serialize to rebuild the string and increment version.
		needResave=true;
		Onliner.stat();
	}
	
	public static string Serialize()
	{
		// While nothing has changed, the cached string is returned and version stays the same.
		if(!needResave)
			return instance.serializedProfile;
		
		version++;
		
		JSONObject resObj=new JSONObject(JSONObject.Type.OBJECT);
		resObj.AddField("exp", instance.exp);
		resObj.AddField("lvl", instance.level);
		resObj.AddField("lastLog", lastLogin);
		resObj.AddField("dayNum", BonusDayNum);
		
		// The tutorial step is stored only mid-tutorial; when it is absent, Unserialize reads it
		// back as NONE.
		if(savedTraning!=TranStates.NONE && savedTraning!=TranStates.END_TRANING)
		{
			resObj.AddField("tutstep", (int)savedTraning);
		}
		
		if(totalPayment>0)
		{
			resObj.AddField("paid", totalPayment);
		}
		
		if(Harbor.nextShip>0)
		{
			// Written as a string because Unserialize reads it back with long.Parse.
			resObj.AddField("ship", Harbor.nextShip.ToString());
		}

		if(!SoundControl.soundOn)
		{
			resObj.AddField("smute", string.Empty);
		}

		if(!SoundControl.musicOn)
		{
			resObj.AddField("mmute", string.Empty);
		}

		resObj.AddField("ver", version);

		if(needLike)
		{
			resObj.AddField("nolike", string.Empty);
		}
		
		instance.serializedProfile=resObj.print();
		needResave=false;
		
		return instance.serializedProfile;
	}
	
	// DAY FLOW
	public static void checkNewDay()
	{
		needBonus=false;
		int daysMiss=0;
		// "yyyy-MM-dd" strings sort in date order. The loop steps back from today while the date
		// is still after lastLogin, capped at 7. If lastLogin is yesterday, it gives 1; if it is
		// today, it gives 0.
		while(DateTime.Now.AddDays(-daysMiss).ToString("yyyy-MM-dd").CompareTo(lastLogin)>0 && daysMiss<7)
		{
			daysMiss++;
		}
		
		lastLogin=DateTime.Now.ToString("yyyy-MM-dd");
		bonusVisuals=null;
		
		if(daysMiss<=0)
		{
			return;
		}
		
		tryLike=true;
		NerdFlurry.log("Logged today", NerdFlurry.userLevel()+NerdFlurry.userCoins()+NerdFlurry.userRubies()+NerdFlurry.gNum("Total payment", totalPayment)+NerdFlurry.gNum("Days silent", daysMiss-1), false);

		// not in tutorial
		if(savedTraning!=TranStates.NONE  &&  savedTraning<TranStates.END_TRANING)
			return;
		
		Landmark.spawnGarbage(daysMiss);
		// Missing more than one day sets the index to -1, so the increment restarts the streak at
		// day 0.
		if(daysMiss>1)
		{
			BonusDayNum=-1;
		}
		
		BonusDayNum++;
		// After the last bonus day, the index wraps back to the first.
		if(BonusDayNum>=instance.bunusDays.Length)
			BonusDayNum=0;
		needBonus=true;
	}
	
	public static void giveDaily()
	{
		// Pays out the bonus at the index set by checkNewDay and keeps the returned item visual in
		// bonusVisuals.
		bonusVisuals=PlayerItems.AddItem(instance.bunusDays[BonusDayNum].typeName, instance.bunusDays[BonusDayNum].count, PlayerEntities.premade[(int)premadeObject.Port], false);
	}
	
	
	// MARKET LIKE
	public void doRate()
	{
		StartCoroutine(rater());
	}
	
	IEnumerator rater() {
		NerdFlurry.log("Rating", NerdFlurry.str("Event", "Rate"), false);

		string link=linker+"/?game="+Game.gameName+"&platform="+Application.platform+"&locale="+Language.curLang;
			
		WWW www=new WWW(link);
		yield return www;
		yield return new WaitForEndOfFrame();
		
		// Only a non-empty, error-free response clears needLike; the response text is then opened
		// as a URL.
		if(www.error==null && www.text!=null && www.text!=string.Empty)
		{
			needLike=false;
			needResave=true;
			Debug.Log(www.text);
			Application.OpenURL(www.text);
		}
		else
		{
			Debug.LogError(www.text+" - "+www.error);
		}
	}
}
