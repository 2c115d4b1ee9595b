using UnityEngine;
using System.Collections.Generic;
using System.IO;

// The saved game: one JSON file <name>.json under Application.persistentDataPath holding the saved strings of
// Player, PlayerItems, PlayerEntities, StoryList, FB and Friends, the game version that wrote it, the language
// and the bank orders already credited. With no file the components keep their own fields: the new game's start.
public class Profile : MonoBehaviour
{
	public static Profile instance;
	public static bool ready = false;       // the save has been read into the components (MainMC.tryInit waits for it)
	public static bool loaded = false;      // set by Game.StartGame once the components took the save in
	public static float gameVersion;        // Game.version of the loaded save (0 for a save older than versions)
	public static string profileName;

	static List<string> orders = new List<string>();
	const float autoSaveDelay = 3f;         // changes marked with needResave are written at most this often
	float nextAutoSave = 0f;

	void Awake()
	{
		instance = this;
	}

	static string savePath()
	{
		return Path.Combine(Application.persistentDataPath, profileName + ".json");
	}

	public static void Load(string name)
	{
		profileName = name;
		loaded = false;
		orders.Clear();
		gameVersion = Game.version;
		string path = savePath();
		if (File.Exists(path))
		{
			JSONObject save = new JSONObject(File.ReadAllText(path));
			gameVersion = save.HasField("version") ? save.GetField("version").n : 0f;
			if (save.HasField("player")) Player.instance.serializedProfile = save.GetField("player").str;
			if (save.HasField("items")) PlayerItems.instance.serializedItems = save.GetField("items").str;
			if (save.HasField("entities")) PlayerEntities.instance.serializedEntities = save.GetField("entities").str;
			if (save.HasField("story")) StoryList.lastSave = save.GetField("story").str;
			if (save.HasField("fb")) FB.instance.serialized = save.GetField("fb").str;
			if (save.HasField("friends")) Friends.instance.serialized = save.GetField("friends").str;
			if (save.HasField("orders"))
				foreach (JSONObject o in save.GetField("orders").list)
					orders.Add(o.str);
			if (save.HasField("lang") && save.GetField("lang").str != Language.curLang)
				Language.doLoad(save.GetField("lang").str);
			Debug.Log("Profile " + name + " loaded, version " + gameVersion);
		}
		else
			Debug.Log("Profile " + name + ": no save, new game");
		ready = true;
	}

	// Remembers a bank order as credited; it goes into the save with the goods it gave.
	public static void addOrder(string orderID)
	{
		if (!orders.Contains(orderID))
			orders.Add(orderID);
	}

	// Was this bank order credited already (in this run or one before)?
	public static bool hasOrder(string orderID)
	{
		return orders.Contains(orderID);
	}

	// Writes the save. force: write even when no part is marked changed (exit, purchase);
	// full: serialize every part afresh (after loading, so the save is in this version's form).
	// Nothing is written before the game is loaded, nor at a training step that locks saving.
	public void SaveNow(bool force = false, bool full = false)
	{
		if (!loaded || Traning.lockSave())
			return;
		if (full)
		{
			Player.needResave = true;
			PlayerItems.needResave = true;
			PlayerEntities.needResave = true;
			StoryList.needResave = true;
		}
		if (!force && !full && !changed())
			return;

		JSONObject save = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject ver = new JSONObject(JSONObject.Type.NUMBER);
		ver.n = Game.version;
		save.AddField("version", ver);
		save.AddField("lang", Language.curLang);
		save.AddField("player", Player.Serialize());
		save.AddField("items", PlayerItems.Serialize());
		save.AddField("entities", PlayerEntities.Serialize());
		save.AddField("story", StoryList.Serialize());
		save.AddField("fb", FB.instance.Serialize());
		save.AddField("friends", Friends.instance.Serialize());
		JSONObject ord = new JSONObject(JSONObject.Type.ARRAY);
		foreach (string o in orders)
		{
			JSONObject item = new JSONObject(JSONObject.Type.STRING);
			item.str = o;
			ord.Add(item);
		}
		save.AddField("orders", ord);

		File.WriteAllText(savePath(), save.print());
		nextAutoSave = Time.time + autoSaveDelay;
	}

	static bool changed()
	{
		return Player.needResave || PlayerItems.needResave || PlayerEntities.needResave || StoryList.needResave;
	}

	void Update()
	{
		if (loaded && Time.time >= nextAutoSave && changed())
			SaveNow();
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
			SaveNow(true, false);
	}

	void OnApplicationQuit()
	{
		SaveNow(true, false);
	}
}
