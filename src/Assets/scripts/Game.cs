/*
 * Boots the game and loads the saved player. Awake deactivates the start-up plugin objects and
 * picks the package name from the install path. Start registers the singleton, loads the tables
 * and the saved profile. StartGame then unserializes the saved state, applies version migrations
 * and raises gameLoaded. It then reactivates every non-null plugin and forces a save. killLoader
 * removes the preloader one second later.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Scaleform;

public class Game : MonoBehaviour {

	public static bool waitLoad = true;
	public static Game instance;
	public static string gameName = "com.edendays";
	public static string ANDROID_RESORT_NAME = "com.edendays";
	public static string AMAZON_RESORT_NAME = "com.amazonforanj.edendays";
	public GameObject[] pluginsOnGameStart;
	public static float version = 1.15f;

	void Awake(){
		foreach (GameObject p in pluginsOnGameStart){
			if (p!=null && p.activeSelf){
				p.SetActive(false);
			}
		}
		if (Application.dataPath.Contains("amazon")){
			gameName = AMAZON_RESORT_NAME;
		} else {
			gameName = ANDROID_RESORT_NAME;
		}
	}

    private bool firstLoad = true;

	public void Start () {
		instance = this;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Tables.instance.LoadTables(false);
        Profile.Load("Resort");
	}

	public void StartGame(){
		Debug.Log("Start game " + Time.time);
		try{
			FB.instance.unSerialize();
            Friends.instance.unSerialize();
            PlayerEntities.Unserialize();
			Player.Unserialize();
			PlayerItems.Unserialize();
			StoryList.Unserialize();
		} finally {
			versionUpdate();
			Profile.loaded = true;
		}

		NerdFlurry.log ("Logged in", NerdFlurry.totalTime(), true);
		Player.checkNewDay();
        doGameLoaded();
		foreach (GameObject p in pluginsOnGameStart){
			if (p!=null){
				p.SetActive(true);
			}
		}
		TapJoyInit.init();
		Profile.instance.SaveNow(false, true);
	}

	public void killLoader(){
		StartCoroutine(killLoaderRout());
	}

	private IEnumerator killLoaderRout(){
        yield return new WaitForSeconds(1f);
		waitLoad = false;
        PreloaderMC.instance.Destroy();
        PreloaderMC.instance = null;
    }

	public static event PlayerItemsHandler gameLoaded;
	public static void doGameLoaded(){
		if (gameLoaded != null){
			gameLoaded.Invoke();
		}
	}

	public static void versionUpdate(){
		// Only profiles saved below version 0.15 get these items. The level thresholds add up, so
		// a level 15 player receives all three grants.
		if (Profile.gameVersion < 0.15f){
			if (Player.instance.level >= 13){
				PlayerItems.AddItem("pumpkin", 3, null, true); 
			}
			if (Player.instance.level >= 14){
				PlayerItems.AddItem("tomato", 3, null, true); 
			}
			if (Player.instance.level >= 15){
				PlayerItems.AddItem("chili", 3, null, true); 
			}
		}
	}

}
