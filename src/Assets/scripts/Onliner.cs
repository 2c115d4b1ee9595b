/*
 * Sends one blocking GET to the stat server with game, platform, version, level and locale, adding
 * the Facebook id when signed in and the payment info when asked; a success status sets isOnline,
 * a thrown error clears it.
 */
using System;
using System.Globalization;
using System.Net.Http;
using UnityEngine;

// Reports logins and payments to the game's stat server (setting EDEN_STAT_URL);
// whether the server answered tells the game it is online.
public static class Onliner
{
	public static bool isOnline = false;

	static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };

	static string server
	{
		get
		{
			string url = Environment.GetEnvironmentVariable("EDEN_STAT_URL");
			// An empty setting falls back to the local address, and a trailing slash is trimmed so
			// the query path is not doubled.
			return string.IsNullOrEmpty(url) ? "http://127.0.0.1:8765" : url.TrimEnd('/');
		}
	}

	public static void stat(bool payment = false, string info = "")
	{
		string query = "/stat?game=" + Uri.EscapeDataString(Game.gameName)
			+ "&platform=" + Application.platform
			+ "&ver=" + Game.version.ToString(CultureInfo.InvariantCulture)
			+ "&lvl=" + Player.instance.level
			+ "&locale=" + Language.curLang;
		if (FB.instance != null && FB.instance.myAcc != null)
			query += "&fb=" + Uri.EscapeDataString(FB.instance.myAcc.FBid);
		if (payment)
			query += "&pay=" + Uri.EscapeDataString(info);
		try
		{
			isOnline = client.GetAsync(server + query).GetAwaiter().GetResult().IsSuccessStatusCode;
		}
		catch (Exception e)
		{
			isOnline = false;
			Debug.Log("Stat server not reached: " + e.Message);
		}
	}
}
