// Unity's part: the scene's objects and components, their serialized data, the frames, and the
// player's typed actions handed to the Flash movies as Scaleform would hand them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Scaleform;
using UnityEngine;

public static class Scene
{
	// The scene's components, in the order Unity wakes them.
	static readonly Type[] components = {
		typeof(Tables), typeof(Language), typeof(Entities), typeof(Items), typeof(PlayerLevels), typeof(Player),
		typeof(PlayerItems), typeof(PlayerEntities), typeof(StoryList), typeof(Landmark), typeof(Mobs), typeof(CarPark),
		typeof(Hotel), typeof(Harbor), typeof(Fireworks), typeof(Clocks), typeof(PushNotifications), typeof(FB),
		typeof(Friends), typeof(AMListener), typeof(AmazonIAPEventListener), typeof(StoreKitEventListener),
		typeof(Profile), typeof(Game), typeof(CameraMovie) };

	public static string Resource(string file)
	{
		// A file missing from the embedded resources gives null, and Start treats null as "no data
		// for this component".
		Stream s = typeof(Game).Assembly.GetManifestResourceStream("EdenDays.src.Assets.Resources." + file);
		if (s == null) return null;
		using (StreamReader r = new StreamReader(s)) return r.ReadToEnd();
	}

	// Builds the scene, applies its data and runs frames until the game has started.
	public static void Start()
	{
		MethodInfo add = typeof(GameObject).GetMethod("AddComponent");
		foreach (Type t in components)
		{
			// AddComponent is generic, so it is closed over each listed type by reflection. Each
			// component gets its own GameObject named after the type, added in the listed order.
			MonoBehaviour c = (MonoBehaviour)add.MakeGenericMethod(t).Invoke(new GameObject(t.Name), null);
			string data = Resource(t.Name + ".json");
			// FromJsonOverwrite sets only the fields present in the json. Every other field, and
			// every component without a json file, keeps its default.
			if (data != null) JsonUtility.FromJsonOverwrite(data, c);
			if (c is PlayerEntities) ((PlayerEntities)c).wilds = new TextAsset(Resource("wilds.txt"));
		}
		Player.linker = Environment.GetEnvironmentVariable("EDEN_LINK_URL") ?? Player.linker;	// the rating link server
		Engine.Boot();
		// At most 400 frames wait for the movie to report ready, so a movie that never does cannot
		// hang Start. The 1.5 second run follows either way.
		for (int i = 0; i < 400 && !MainMC.ready; i++) Engine.Frame();
		Engine.Run(1.5f);
	}

	// One typed line; returns what the movies were told meanwhile.
	public static string Do(string line)
	{
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return string.Empty;
		// Words after the command and its target are the arguments. A command missing a word it
		// reads throws IndexOutOfRange, which the catch below journals.
		string[] args = w.Length > 2 ? w[2..] : new string[0];
		try
		{
			switch (w[0])
			{
				case "ui": Answer(SFCamera.SFMgr.Deliver("InterfaceMC", w[1], args)); Engine.Frame(); break;
				case "map": Answer(SFCamera.SFMgr.Deliver("MainMC", w[1], args)); Engine.Frame(); break;
				case "wait": Wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				case "mouse": Input.SetMouse(w[1] == "down", new Vector2(float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(w[3], System.Globalization.CultureInfo.InvariantCulture))); Engine.Frame(); break;
				case "pinch": Pinch(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
				// Escape is pressed whatever word follows "key".
				case "key": Input.PressKey(KeyCode.Escape); Engine.Frame(); Engine.Frame(); break;
				case "quit": Application.Quit(); Engine.Frame(); break;
				default: Value.Journal.Add("unknown command: " + w[0]); break;
			}
		}
		catch (Exception e)
		{
			Value.Journal.Add("error: " + e.Message);
		}
		return Told();
	}

	// Frames at Unity's pace: the game's timers read the wall clock.
	static void Wait(float seconds)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		// Frame n is run only while n frames of time fit in the wait. For example, frameTime 0.02
		// and 1 second gives 50 frames.
		for (int n = 1; n * Engine.frameTime <= seconds && !Engine.hasQuit; n++)
		{
			Engine.Frame();
			int ahead = (int)(n * Engine.frameTime * 1000 - clock.ElapsedMilliseconds);
			// It sleeps only when ahead of the wall clock. Frames that run slow are not made up.
			if (ahead > 0) System.Threading.Thread.Sleep(ahead);
		}
	}

	// Two fingers 700 pixels apart moving apart (closer, if negative) by that many pixels in one frame, then lifted.
	static void Pinch(float pixels)
	{
		// Before the move the fingers sit at 290 and 990, 700 apart. With pixels 100 they end at
		// 240 and 1040, 800 apart, each having moved 50 outward.
		Touch a = new Touch { position = new Vector2(290 - pixels / 2, 360), deltaPosition = new Vector2(-pixels / 2, 0), phase = TouchPhase.Moved };
		Touch b = new Touch { position = new Vector2(990 + pixels / 2, 360), deltaPosition = new Vector2(pixels / 2, 0), phase = TouchPhase.Moved };
		Input.SetTouches(a, b);
		Engine.Frame();
		// No touches lifts both fingers; the extra frame lets the release be seen.
		Input.SetTouches();
		Engine.Frame();
	}

	static void Answer(object result)
	{
		if (result != null) Value.Journal.Add("returned " + result);
	}

	// The journal, each repeated line once with its count.
	public static string Told()
	{
		// Lines keep the order of their first appearance. For example, the journal "a", "b", "a"
		// gives "a (x2)" then "b".
		Dictionary<string, int> seen = new Dictionary<string, int>();
		List<string> order = new List<string>();
		foreach (string l in Value.Journal)
		{
			if (!seen.ContainsKey(l)) { seen[l] = 0; order.Add(l); }
			seen[l]++;
		}
		// Clearing the journal makes each Do report only what was told during that call.
		Value.Journal.Clear();
		StringBuilder sb = new StringBuilder();
		foreach (string l in order) sb.AppendLine(seen[l] > 1 ? l + " (x" + seen[l] + ")" : l);
		return sb.ToString();
	}
}
