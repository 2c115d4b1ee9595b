// Stand-in for the Tapjoy SDK (TapjoyPlugin): records the connect and the offer walls it was asked to show, and prints each wall shown.
using System.Collections.Generic;

public static class TapjoyPlugin
{
	public static List<string> calls = new List<string>();

	public static void RequestTapjoyConnect(string appID, string secretKey)
	{
		calls.Add("connect " + appID);
	}

	public static void ShowOffers()
	{
		calls.Add("offers");
		UnityEngine.Debug.Log("Tapjoy offers wall shown");
	}
}

// The SDK's event object, named by ITapjoyEvent's callbacks.
public class TapjoyEvent
{
}
