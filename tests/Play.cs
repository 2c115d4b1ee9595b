// Runs the example as a child process fed a typed script, as a player would, one started game a process.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

public static class Play
{
	public static string NewSaveDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "eden-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// The typed lines go to the game; returns everything it printed.
	public static string Run(string saveDir, params string[] lines)
	{
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		psi.RedirectStandardError = true;
		psi.Environment["EDEN_SAVE_DIR"] = saveDir;
		psi.Environment["EDEN_STAT_URL"] = "http://127.0.0.1:9";
		using (Process p = Process.Start(psi))
		{
			var err = p.StandardError.ReadToEndAsync();
			foreach (string l in lines) p.StandardInput.WriteLine(l);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit(120000);
			return output + err.Result;
		}
	}

	// The save file the game wrote, with its nested saved strings.
	public static JsonElement Save(string saveDir)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(saveDir, "Resort.json"))).RootElement;
	}

	public static JsonElement Part(string saveDir, string part)
	{
		return JsonDocument.Parse(Save(saveDir).GetProperty(part).GetString()).RootElement;
	}
}
