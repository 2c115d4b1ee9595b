using UnityEngine;
using System.Collections.Generic;

// The game's sounds and music switches (saved with the player: "smute", "mmute").
// Unity's build plays AudioClips; with no audio device here a played sound is logged.
public static class SoundControl
{
	static bool sound = true;
	static bool music = true;
	static Dictionary<string, float> lastPlayed = new Dictionary<string, float>();
	const float repeatGap = 0.2f;       // a common sound (coins, animals) is not doubled within this time

	public static bool soundOn
	{
		get { return sound; }
		set
		{
			if (value == sound) return;
			sound = value;
			Player.needResave = true;
		}
	}

	public static bool musicOn
	{
		get { return music; }
		set
		{
			if (value == music) return;
			music = value;
			Debug.Log("Music " + (music ? "on" : "off"));
			Player.needResave = true;
		}
	}

	// always: an event sound that plays every time, even right after the same one
	public static void PlaySound(string name, bool always = false)
	{
		if (!sound) return;
		float last;
		if (!always && lastPlayed.TryGetValue(name, out last) && Mathf.Abs(Time.time - last) < repeatGap) return;
		lastPlayed[name] = Time.time;
		Debug.Log("Sound " + name);
	}
}
