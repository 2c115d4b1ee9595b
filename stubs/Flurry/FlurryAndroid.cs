// Stand-in for the Flurry Analytics SDK for Android: records the events it was sent.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static List<string> events = new List<string>();

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		string s = eventName + (isTimed ? " (timed)" : string.Empty);
		foreach (KeyValuePair<string, string> p in parameters) s += " " + p.Key + "=" + p.Value;
		events.Add(s);
	}
}
