// Runs the example as a child process fed a typed script, as a player would, one started game a process.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Text.Json;

public static class Play
{
	public static string NewSaveDir()
	{
		// Every test gets a folder of its own, so no run ever starts from another run's save.
		string dir = Path.Combine(Path.GetTempPath(), "eden-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public const string Offline = "http://127.0.0.1:9";

	// The example with its save folder, stat server and rating link server set.
	public static Process Start(string saveDir, string statUrl = Offline, string linkUrl = null)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		psi.RedirectStandardInput = psi.RedirectStandardOutput = psi.RedirectStandardError = true;
		psi.Environment["EDEN_SAVE_DIR"] = saveDir;
		psi.Environment["EDEN_STAT_URL"] = statUrl;
		// The link variable is only set when a link server is given.
		if (linkUrl != null) psi.Environment["EDEN_LINK_URL"] = linkUrl;
		return Process.Start(psi);
	}

	// The typed lines go to the game; returns everything it printed.
	public static string Run(string saveDir, params string[] lines)
	{
		return RunAt(saveDir, Offline, null, lines);
	}

	public static string RunAt(string saveDir, string statUrl, string linkUrl, params string[] lines)
	{
		using (Process p = Start(saveDir, statUrl, linkUrl))
		{
			// stderr is drained in the background before any input is written. If the game fills
			// the error pipe while this side blocks on a write or on the stdout read, both
			// processes wait forever.
			var err = p.StandardError.ReadToEndAsync();
			foreach (string l in lines) p.StandardInput.WriteLine(l);
			// Closing stdin is what ends the script. Every script ends with "quit", which the
			// tests rely on to get a save written.
			p.StandardInput.Close();
			// This read returns only once the game closes stdout, so the wait below just collects
			// the exit.
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit(120000);
			// Stdout comes first and stderr after it, so the order between the two streams is lost
			// in the returned text.
			return output + err.Result;
		}
	}

	// A server on this machine answering every GET with the status and text.
	public static HttpListener Serve(out string url, int status, string text)
	{
		// Ports are tried upward from 18300 until one starts. The loop has no upper bound.
		for (int port = 18300; ; port++)
		{
			HttpListener l = new HttpListener();
			l.Prefixes.Add("http://127.0.0.1:" + port + "/");
			try { l.Start(); }
			catch (HttpListenerException) { continue; }
			url = "http://127.0.0.1:" + port;
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext c = l.GetContext();
						byte[] b = System.Text.Encoding.UTF8.GetBytes(text);
						c.Response.StatusCode = status;
						c.Response.OutputStream.Write(b, 0, b.Length);
						c.Response.Close();
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			return l;
		}
	}

	// The save file the game wrote, with its nested saved strings.
	public static JsonElement Save(string saveDir)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(saveDir, "Resort.json"))).RootElement;
	}

	// How many of an item the saved storage holds.
	public static int Count(string saveDir, string item)
	{
		JsonElement v;
		// An item missing from storage counts as 0, not as an error.
		return Part(saveDir, "items").TryGetProperty(item, out v) ? v.GetInt32() : 0;
	}

	public static JsonElement Part(string saveDir, string part)
	{
		// Each part is stored in the save as a JSON string inside the outer JSON, so it is parsed
		// twice.
		return JsonDocument.Parse(Save(saveDir).GetProperty(part).GetString()).RootElement;
	}
}
