/*
 * Keeps the four named cars in a scene singleton, sets up their park containers, initialises them,
 * and saves or restores each under a short key. Awake must run before any Car.init, which reads
 * CarPark.instance. init assigns every container before calling Car.init, since each car adds its
 * visual to its container.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CarPark : MonoBehaviour{

	public Car delivery, fruit, hotdog, icecream; 
	public static float parkingBorder;
	public static CarPark instance;
	/// <summary>
	/// Filled by Car.init; Dictionary.Add throws if an ID is registered twice.
	/// </summary>
	public static Dictionary <int, Car> carIDs = new Dictionary<int, Car>();

	void Awake(){
		instance = this;
	}

	public void init(){
		delivery.parkContainer = PlayerEntities.mapRoot.Invoke ("CreateContainer", false);
		delivery.parkContainer.Invoke ("moveTo", (int)delivery.parkPos.x, (int)delivery.parkPos.y, 0);
		delivery.parkContainer.SetMember ("width", (int)Entities.cSize * 8);
		delivery.parkContainer.SetMember ("length", (int)Entities.cSize * 1);
		// y where the delivery park ends, 8 cells past its origin.
		parkingBorder = delivery.parkPos.y + Entities.cSize * 8;
		// The three trading cars share the wildBlocks entry under key -1 as their container.
		fruit.parkContainer = PlayerEntities.wildBlocks [-1];
		hotdog.parkContainer = PlayerEntities.wildBlocks [-1];
		icecream.parkContainer = PlayerEntities.wildBlocks [-1];
		delivery.init();
		fruit.init ();
		hotdog.init ();
		icecream.init ();
	}

    public static JSONObject serialize(){
        JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		// A car at level 0 is left out, and load then keeps its default state.
		if (instance.delivery.level > 0)
			data.AddField ("del", instance.delivery.serialize());
		if (instance.fruit.level > 0)
			data.AddField ("fru", instance.fruit.serialize());
		if (instance.hotdog.level > 0)
			data.AddField ("dog", instance.hotdog.serialize());
		if (instance.icecream.level > 0)
			data.AddField ("ice", instance.icecream.serialize());
        return data;
    }

    public static void load( JSONObject save )
    {
		if (save.HasField ("del"))
			instance.delivery.load (save.GetField ("del"));
		if (save.HasField ("fru"))
			instance.fruit.load (save.GetField ("fru"));
		if (save.HasField ("dog"))
			instance.hotdog.load (save.GetField ("dog"));
		if (save.HasField ("ice"))
			instance.icecream.load (save.GetField ("ice"));
    }
}
