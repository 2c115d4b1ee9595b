// Stand-in for the game's own servers: the stat server that Onliner reports to (whether it answers tells the game
// it is online) and the rating link server that Player.rater asks for the store page. It listens at EDEN_STAT_URL
// (default http://127.0.0.1:8765, where Onliner asks); EDEN_LINK_URL points the game's rating at the same address.
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

public static class GameServer
{
	public static void Main()
	{
		string url = Environment.GetEnvironmentVariable("EDEN_STAT_URL");
		if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:8765";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url.TrimEnd('/') + "/");
		listener.Start();
		Console.WriteLine("Game server at " + url);
		while (true)
		{
			HttpListenerContext c = listener.GetContext();
			string answer = Answer(c.Request.Url.AbsolutePath, c.Request.QueryString);
			Console.WriteLine(WebUtility.UrlDecode(c.Request.Url.PathAndQuery) + " -> " + (answer ?? "404"));
			byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
			c.Response.StatusCode = answer == null ? 404 : 200;
			c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		}
	}

	// The stat report is taken; the rating gets the store page of the game asked for, on Android Google Play's.
	static string Answer(string path, NameValueCollection query)
	{
		if (path == "/stat") return "ok";
		if (path == "/" && query["platform"] == "Android" && !string.IsNullOrEmpty(query["game"]))
			return "market://details?id=" + query["game"];
		return null;
	}
}
