// Stand-in for UnityEngine (Unity engine): Application; paths come from settings (EDEN_DATA_PATH, EDEN_SAVE_DIR).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		// Where the installed package lives; an Amazon build has "amazon" in it.
		public static string dataPath
		{
			get { return Environment.GetEnvironmentVariable("EDEN_DATA_PATH") ?? "/data/app/com.edendays"; }
		}

		// The save folder, made if missing.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("EDEN_SAVE_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EdenDays");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		// The platform the game is built for.
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static List<string> openedUrls = new List<string>();
		public static bool quitRequested;

		public static void OpenURL(string url)
		{
			openedUrls.Add(url);
			Debug.Log("OpenURL " + url);
		}

		// Seen by the next Engine.Frame(), which quits.
		public static void Quit()
		{
			quitRequested = true;
		}
	}
}
