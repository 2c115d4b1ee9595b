/*
 * Plays a fireworks effect at a set of map positions. Each public trigger builds a list of spots
 * and starts two coroutines: one spawns a fire entity at every spot in random order and later
 * removes them, the other plays a sound after a short delay. Hotel spots are used as given, while
 * block and entity spots are offsets shifted by the given position. The static instance is set in
 * Start, and the static overlay is not assigned here, so it must hold a value before any shoot
 * coroutine runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Scaleform;

public class Fireworks : MonoBehaviour {

	public static Fireworks instance;
	public static Value overlay;
	public string[] faceNames;
	public Vector2[] hotelSpots;
	public Vector2[] blockSpots;
	public Vector2[] entitySpots;
	
	void Start () {
		instance = this;
	}

	public void onHotelGrade(){
		StartCoroutine(shoot(hotelSpots));
		StartCoroutine(playSound());
	}

	public void onGetTerrain(Vector2 pos){
		// Each offset in blockSpots is moved by pos; for example offset (10, 5) with pos (100, 40)
		// gives the spot (110, 45).
		List<Vector2> newSpots = new List<Vector2>();
		for (int i = 0; i < blockSpots.Length; i++){
			newSpots.Add(blockSpots[i] + pos);
		}
		StartCoroutine(shoot(newSpots.ToArray()));
		StartCoroutine(playSound());
	}

	public void onEntity(Vector2 pos){
		List<Vector2> newSpots = new List<Vector2>();
		for (int i = 0; i < entitySpots.Length; i++){
			newSpots.Add(entitySpots[i] + pos);
		}
		StartCoroutine(shoot(newSpots.ToArray()));
		StartCoroutine(playSound());
	}
	
	IEnumerator shoot(Vector2[] spots){
		List<Value> fires = new List<Value>();
		List<Vector2> spotPicks = new List<Vector2>();
		// Every face name starts at zero in this table, which is passed to Mobs.getRandomFace for
		// each spawned fire.
		Dictionary<string, int> faces = new Dictionary<string, int>();
		for (int i = 0; i < faceNames.Length; i++){
			faces[faceNames[i]] = 0;
		}
		for (int i = 0; i < spots.Length; i++){
			spotPicks.Add(spots[i]);
		}
		while (spotPicks.Count > 0){
			// A random remaining spot is chosen and removed below, so each spot gets exactly one
			// fire; with 4 spots, the last one appears about 1.5 seconds after the first.
			int spot = Random.Range(0, spotPicks.Count);
			Value newFire = PlayerEntities.mapRoot.Invoke("CreateEntity", Mobs.getRandomFace(faces, false), 0);
			overlay.Invoke("addIsoChild", newFire);
			newFire.Invoke("moveTo", (int)spotPicks[spot].x, (int)spotPicks[spot].y, 0);
			if (Random.value > 0.5f){
				newFire.SetMember("reverse", true);
			}
			fires.Add(newFire);
			spotPicks.RemoveAt(spot);
			yield return new WaitForSeconds(0.5f);
		}
		// All fires stay up for 5 seconds, then the oldest are destroyed first, one every half
		// second.
		yield return new WaitForSeconds(5f);
		while (fires.Count > 0){
			PlayerEntities.mapRoot.Invoke("DestroyEntity", fires[0]);
			fires.RemoveAt(0);
			yield return new WaitForSeconds(0.5f);
		}
	}

	IEnumerator playSound(){
		// The delay lets the sound line up with the first fires appearing.
		yield return new WaitForSeconds(.35f);
		SoundControl.PlaySound("firework", true);
	}
}
