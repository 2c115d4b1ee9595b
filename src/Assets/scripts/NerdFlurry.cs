using System.Collections.Generic;
using UnityEngine;

// Analytics sent to Flurry. Parameters are built by adding str/num/gNum/gTime pieces;
// the g- pieces put a number or a time into a range so the reports stay readable.
public static class NerdFlurry
{
	static readonly int[] numSteps = { 0, 1, 5, 10, 25, 50, 100, 250, 500, 1000, 2500, 5000, 10000, 25000, 50000, 100000 };
	static readonly int[] minuteSteps = { 0, 1, 5, 15, 30, 60, 180, 720, 1440, 10080 };
	static float levelStart;

	// Seconds since the game started.
	public static float sessionTime { get { return Time.time; } }

	// Seconds since the last level-up (Player sets it to 0).
	public static float levelTime
	{
		get { return Time.time - levelStart; }
		set { levelStart = Time.time - value; }
	}

	public static void log(string eventName, string parameters, bool timed = false)
	{
		Dictionary<string, string> p = new Dictionary<string, string>();
		foreach (string pair in parameters.Split('\n'))
		{
			int tab = pair.IndexOf('\t');
			if (tab > 0) p[pair.Substring(0, tab)] = pair.Substring(tab + 1);
		}
		FlurryAndroid.logEvent(eventName, p, timed);
	}

	public static string str(string key, string value)
	{
		return key + "\t" + value + "\n";
	}

	public static string num(string key, int value)
	{
		return str(key, value.ToString());
	}

	public static string gNum(string key, int value)
	{
		return str(key, range(numSteps, value));
	}

	public static string gTime(string key, long seconds)
	{
		return str(key, range(minuteSteps, seconds / 60) + " min");
	}

	public static string userLevel()
	{
		return num("Level", Player.instance.level);
	}

	public static string userCoins()
	{
		return gNum("Coins", PlayerItems.itemCount(PlayerItems.coinName));
	}

	public static string userRubies()
	{
		return gNum("Rubies", PlayerItems.itemCount(PlayerItems.rubyName));
	}

	public static string levTime()
	{
		return gTime("Level time", (long)levelTime);
	}

	// Time played since the game started (no play time is kept between runs).
	public static string totalTime()
	{
		return gTime("Total time", (long)sessionTime);
	}

	static string range(int[] steps, long value)
	{
		if (value < steps[0]) return value.ToString();
		for (int i = 0; i + 1 < steps.Length; i++)
		{
			if (value < steps[i + 1])
				return steps[i + 1] - 1 == steps[i] ? steps[i].ToString() : steps[i] + "-" + (steps[i + 1] - 1);
		}
		return steps[steps.Length - 1] + "+";
	}
}
