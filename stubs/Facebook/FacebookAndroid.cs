// Stand-in for the Facebook SDK for Android (Prime31 Social plug-in): records what it was asked and prints its dialogs and posts;
// signs in with the account of the setting EDEN_FB_ACCOUNT (or one a test sets), else stays signed out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public static class FacebookAndroid
{
	// From EDEN_FB_ACCOUNT or a test's own call: the account that signs in ({"id":..,"name":..}) and the Graph answers for its friends and their scores.
	public static string account;
	public static string friends = "{\"data\":[]}";
	public static string scores = "{\"data\":[]}";

	public static List<string> calls = new List<string>();

	public static void login(string[] permissions, Action<bool> done)
	{
		calls.Add("login " + string.Join(",", permissions));
		if (account == null) LoadAccount(Environment.GetEnvironmentVariable("EDEN_FB_ACCOUNT"));
		done(account != null);
	}

	// The setting names a JSON file: {"me":{"id","name"},"friends":{"data":[..]},"scores":{"data":[..]}}.
	static void LoadAccount(string file)
	{
		if (string.IsNullOrEmpty(file)) return;
		using (JsonDocument d = JsonDocument.Parse(File.ReadAllText(file)))
		{
			JsonElement e;
			if (d.RootElement.TryGetProperty("friends", out e)) friends = e.GetRawText();
			if (d.RootElement.TryGetProperty("scores", out e)) scores = e.GetRawText();
			account = d.RootElement.GetProperty("me").GetRawText();
		}
	}

	// done(error, result JSON); a GET of "me", "me/friends..." or "app/scores" answers the account's data.
	public static void graphRequest(string path, string method, Dictionary<string, string> parameters, Action<string, string> done)
	{
		calls.Add(method + " " + path + Describe(parameters));
		if (method == "POST") UnityEngine.Debug.Log("Facebook post to " + path + ":" + Describe(parameters));
		if (done == null) return;
		if (account == null) { done("not signed in", null); return; }
		if (method != "GET") done(null, "{}");
		else if (path == "me") done(null, account);
		else if (path.StartsWith("me/friends")) done(null, friends);
		else if (path == "app/scores") done(null, scores);
		else done("unknown path", null);
	}

	public static void showDialog(string dialog, Dictionary<string, string> parameters)
	{
		calls.Add("dialog " + dialog + Describe(parameters));
		UnityEngine.Debug.Log("Facebook dialog " + dialog + ":" + Describe(parameters));
	}

	static string Describe(Dictionary<string, string> parameters)
	{
		string s = string.Empty;
		if (parameters != null)
			foreach (KeyValuePair<string, string> p in parameters) s += " " + p.Key + "=" + p.Value;
		return s;
	}
}
