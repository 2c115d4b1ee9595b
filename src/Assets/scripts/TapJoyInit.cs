// Connects the Tapjoy offers wall once the game has started.
public static class TapJoyInit
{
	public static string appID = string.Empty;		// the game's Tapjoy keys: none ship with the code
	public static string secretKey = string.Empty;
	static bool connected;

	public static void init()
	{
		if (connected) return;
		TapjoyPlugin.RequestTapjoyConnect(appID, secretKey);
		connected = true;
	}
}
