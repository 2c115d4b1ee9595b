/*
 * Runs the game inside the test process through InProc, or as a child process through Play, to
 * check the bank and store purchases, settings, the social sign-in, offline alerts, the offers
 * wall, the rating link, exiting and the camera. InProc loads the game and example assemblies into
 * their own load context, so every instance starts with fresh statics. The test can set those
 * statics, call methods and fire events by reflection, then read the calls the game recorded. The
 * constructor sets the environment and calls Scene.Start and Scene.Told before any Do.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using System.Threading;
using Xunit;

// A started game inside the test process, with statics of its own (its own load context): the test itself
// can make a service stand-in answer (the store pays, an account signs in) and read what it was asked.
class InProc : AssemblyLoadContext
{
	/// <summary>
	/// Both assemblies belong to this context; type lookups try the game first.
	/// </summary>
	readonly Assembly game, example;

	public InProc(string saveDir, string statUrl)
	{
		// These are set on the test process itself, the same variables Play.Start gives a child
		// process, before Scene.Start runs.
		Environment.SetEnvironmentVariable("EDEN_SAVE_DIR", saveDir);
		Environment.SetEnvironmentVariable("EDEN_STAT_URL", statUrl);
		game = LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "EdenDays.dll"));
		example = LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		Call("Scene", "Start");
		Call("Scene", "Told");
	}

	protected override Assembly Load(AssemblyName name)
	{
		// Returning null lets the default context resolve everything else. The game assembly is
		// the one EdenDays reference, shared by the example loaded here.
		return name.Name == "EdenDays" ? game : null;
	}

	// The typed lines; returns what the movies were told.
	public string Do(params string[] lines)
	{
		string said = string.Empty;
		// Each line is echoed with "> ", as the child process output is, so tests can cut the text
		// at a command.
		foreach (string l in lines) said += "> " + l + "\n" + (string)Call("Scene", "Do", l);
		return said;
	}

	public object Call(string type, string method, params object[] args)
	{
		Type t = game.GetType(type) ?? example.GetType(type);
		// Only public static methods; a missing type or method ends in a NullReferenceException.
		return t.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
	}

	public object Field(string type, string name)
	{
		// Reads public or non-public statics, but the setter below reaches public fields only.
		return game.GetType(type).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	public object this[string type, string field]
	{
		get { return Field(type, field); }
		set { game.GetType(type).GetField(field).SetValue(null, value); }
	}

	// A new object of a game type, with fields set from name, value pairs.
	public object New(string type, params object[] fields)
	{
		object o = Activator.CreateInstance(game.GetType(type));
		// Name, value pairs set public fields on the new object.
		for (int i = 0; i < fields.Length; i += 2) o.GetType().GetField((string)fields[i]).SetValue(o, fields[i + 1]);
		return o;
	}
}

public class SystemTests
{
	[Fact]
	public void BankShowsPacksAndTheUnpaidStoreCreditsNothing()
	{
		string dir = Play.NewSaveDir();
		// The two tabs are shown, then a listed pack and an unknown one are bought. With no paying
		// store, nothing is credited and no order is saved.
		string said = Play.Run(dir, "ui BankOpen true", "ui BankOpen false", "ui BankBuy coin1750", "ui BankBuy nosuch", "quit");
		Assert.Contains("BankInstance.Tab = true", said);
		Assert.Contains("BankInstance.BankObject1.txtTag = \"coin75000\"", said);
		Assert.Contains("BankInstance.Tab = false", said);
		Assert.Contains("BankInstance.BankObject1.txtTag = \"ruby7500\"", said);
		Assert.Contains("Purchase failed", said);
		Assert.Equal(300, Play.Count(dir, "coin"));
		Assert.Equal(25, Play.Count(dir, "ruby"));
		Assert.Equal(0, Play.Save(dir).GetProperty("orders").GetArrayLength());
	}

	[Fact]
	public void PaidOrderIsCreditedOnceWithItsBonuses()
	{
		string dir = Play.NewSaveDir();
		InProc g = new InProc(dir, "http://127.0.0.1:9");
		// Makes the in-process store answer purchases as paid.
		g["GoogleIAB", "AnswerPaid"] = true;		// the store pays
		g.Do("ui BankBuy coin1750");
		// the store tells of the same order again
		object order = g.New("GooglePurchase", "orderId", "GPA.stand-in.1", "productId", "coin1750");
		((Delegate)g.Field("GoogleIABManager", "purchaseSucceededEvent")).DynamicInvoke(order);
		g.Do("quit");
		// The pack's 1750 coins once, on top of the starting 300.
		Assert.Equal(300 + 1750, Play.Count(dir, "coin"));
		// The pack's bonus items, added to what a new game holds.
		Assert.Equal(3 + 2, Play.Count(dir, "rock"));
		Assert.Equal(1 + 2, Play.Count(dir, "rake"));
		Assert.Equal("GPA.stand-in.1", Play.Save(dir).GetProperty("orders")[0].GetString());
		// The store call list shows the purchase was consumed.
		Assert.Contains("consume coin1750", string.Join("\n", (List<string>)g["GoogleIAB", "calls"]));
	}

	[Fact]
	public void SettingsTakeEffectAndAreSaved()
	{
		string dir = Play.NewSaveDir();
		string said = Play.Run(dir, "ui turnSound false", "ui turnMusic false", "ui changeLang 1", "ui changeLang 2", "quit");
		Assert.Contains("Music off", said);
		// Nothing is printed for the settings window between the two language changes.
		Assert.DoesNotContain("SettingsInstance", said.Substring(said.IndexOf("> ui changeLang 1"), said.IndexOf("> ui changeLang 2") - said.IndexOf("> ui changeLang 1")));
		Assert.Contains("SettingsInstance.txtName.text = \"Settings\"", said);
		// The last language choice, 2, is saved as en.
		Assert.Equal("en", Play.Save(dir).GetProperty("lang").GetString());
		JsonElement player = Play.Part(dir, "player");
		Assert.True(player.TryGetProperty("smute", out _) && player.TryGetProperty("mmute", out _));
		// The next run shows the muted sound restored and the language switched back.
		said = Play.Run(dir, "ui changeLang 1", "quit");
		Assert.Contains("SettingsInstance.cbSound.checked = false", said);
		Assert.Contains("SettingsInstance.txtName.text = \"Настройки\"", said);
	}

	[Fact]
	public void FacebookSignsInFillsFriendsAndInvitesOnlyNewOnes()
	{
		string url, dir = Play.NewSaveDir();
		using (HttpListener stat = Play.Serve(out url, 200, "ok"))
		{
			InProc g = new InProc(dir, url);
			g["FacebookAndroid", "account"] = "{\"id\":\"100\",\"name\":\"Me\"}";
			g["FacebookAndroid", "friends"] = "{\"data\":[{\"id\":\"1\",\"name\":\"Ann\",\"installed\":true},{\"id\":\"2\",\"name\":\"Bob\"},{\"id\":\"3\",\"name\":\"Cid\"}]}";
			g.Do("ui connectFb true");
			// During the tutorial, signing in makes no calls at all.
			Assert.Empty((List<string>)g["FacebookAndroid", "calls"]);		// not during the tutorial
			// Signs in, lists the friends and invites friend 2, then friends 2 and 3 together.
			string said = g.Do("ui StopTutor true", "wait 1", "ui connectFb true", "ui AddFriends 2", "ui AddFriends 2,3", "quit");
			Assert.Contains("SettingsInstance.txtFb.text = \"Facebook подключён\"", said);
			Assert.Contains("FriendsInstance.dataProvider[0].txtName = \"Ann\"", said);
			string calls = string.Join("\n", (List<string>)g["FacebookAndroid", "calls"]);
			// Appending a newline lets the last call match too. Each invite is a separate call for
			// one id, and 2 is not invited again.
			Assert.Contains("to=2\n", calls + "\n");
			Assert.Contains("to=3\n", calls + "\n");
			Assert.DoesNotContain("to=2,3", calls);
		}
		Assert.Equal("100", JsonDocument.Parse(Play.Save(dir).GetProperty("fb").GetString()).RootElement.GetProperty("id").GetString());
		JsonElement friends = Play.Part(dir, "friends");
		Assert.Equal(3, friends.GetArrayLength());
		foreach (JsonElement f in friends.EnumerateArray())
			Assert.Equal(f.GetProperty("id").GetString() != "1", f.TryGetProperty("inv", out _));
	}

	[Fact]
	public void OfflineServicesShowTheAlertAndNothingDuringTheTutorial()
	{
		string said = Play.Run(Play.NewSaveDir(), "ui TapTapJoy true", "ui StopTutor true", "wait 1",
			"ui TapTapJoy true", "ui connectFb true", "ui AddFriends 2", "quit");
		Assert.DoesNotContain("NoticeInstance", said.Substring(0, said.IndexOf("> ui StopTutor")));
		// One alert for each of the three online actions after the tutorial.
		Assert.Equal(3, said.Split("NoticeInstance.txtText.text = \"Нет соединения\"").Length - 1);
	}

	[Fact]
	public void OffersWallOpensWhenOnline()
	{
		string url;
		using (HttpListener stat = Play.Serve(out url, 200, "ok"))
		{
			InProc g = new InProc(Play.NewSaveDir(), url);
			string said = g.Do("ui TapTapJoy true", "ui StopTutor true", "wait 1", "ui TapTapJoy true");
			// Exactly one offers call, the one made after the tutorial.
			Assert.Equal(new List<string> { "offers" }, ((List<string>)g["TapjoyPlugin", "calls"]).FindAll(c => c == "offers"));
			Assert.DoesNotContain("Нет соединения", said);
		}
	}

	[Fact]
	public void RateOpensTheAddressTheLinkServerAnswers()
	{
		string url, dir = Play.NewSaveDir();
		using (HttpListener link = Play.Serve(out url, 200, "market://details?id=com.edendays"))
		{
			// Only the GoGoogle true answer opens the address the link server returns, and it
			// opens it once.
			string said = Play.RunAt(dir, Play.Offline, url, "ui GoGoogle false", "ui GoGoogle true", "wait 0.5", "quit");
			Assert.Equal(1, said.Split("OpenURL market://details?id=com.edendays").Length - 1);
		}
		Assert.False(Play.Part(dir, "player").TryGetProperty("nolike", out _));	// not asked again
		using (HttpListener link = Play.Serve(out url, 404, "no"))
		{
			string said = Play.RunAt(Play.NewSaveDir(), Play.Offline, url, "ui GoGoogle true", "wait 0.5", "quit");
			// A 404 from the link server is printed as an error and opens nothing.
			Assert.Contains("Error:  - 404", said);
			Assert.DoesNotContain("OpenURL", said);
		}
	}

	[Fact]
	public void EscapeClosesWindowsThenSavesAndAsksToExit()
	{
		string dir = Play.NewSaveDir();
		InProc g = new InProc(dir, "http://127.0.0.1:9");
		string said = g.Do("ui StopTutor true", "wait 1", "ui BankOpen true", "key escape");
		// With a window open, escape only closes the windows.
		Assert.Contains("InterfaceMC.closeAllWindows()", said.Substring(said.IndexOf("> key escape")));
		// Deleting the save shows that the next escape writes it again.
		File.Delete(Path.Combine(dir, "Resort.json"));
		said = g.Do("wait 0.1", "key escape");
		Assert.Contains("ExitInstance.open()", said);
		Assert.True(File.Exists(Path.Combine(dir, "Resort.json")));
		g.Do("ui ExitGame true");
		string pushes = string.Join("\n", (List<string>)g["UnityEngine.AndroidJavaObject", "calls"]);
		// Keeps only what follows the last clear, so earlier schedules are not counted.
		pushes = pushes.Substring(pushes.LastIndexOf("clearLocalNotifications"));	// the quit's schedule replaces ExitGame's
		Assert.Equal(1, pushes.Split("scheduleLocalNotification(Загляните на свой курорт!, 86400)").Length - 1);
		// Friday is day 5, and adding 7 keeps the difference non-negative: Monday gives 11 % 7 = 4
		// days. On a Friday it gives 0 and no weekend reminder is expected.
		int toWeekend = (12 - (int)DateTime.Today.DayOfWeek) % 7;	// days to Friday: this week's weekend reminder
		Assert.Equal(toWeekend == 0 ? 0 : 1, pushes.Split("гости ждут!, " + toWeekend * 86400 + ")").Length - 1);
		Assert.True((bool)g["UnityEngine.Application", "quitRequested"]);
	}

	[Fact]
	public void CameraPansZoomsWithinBoundsAndCentres()
	{
		InProc g = new InProc(Play.NewSaveDir(), "http://127.0.0.1:9");
		// Records moves, so the screen positions read below follow the pans.
		g["Scaleform.Value", "RecordMoves"] = true;
		// The premade entity keyed 2, whose screen position is tracked.
		object hotel = ((System.Collections.IDictionary)g["PlayerEntities", "premade"])[2];
		// Reads field x or y of the returned screen coordinates by reflection.
		Func<string, float> at = xy => { object v = g.Call("MainMC", "getScreenCoords", hotel); return (float)v.GetType().GetField(xy).GetValue(v); };
		g.Do("ui StopTutor true", "wait 1");
		float x = at("x"), y = at("y");
		// A drag 100 right and 50 up in Unity's coordinates.
		g.Do("mouse down 600 300", "mouse down 700 250", "mouse up 700 250");
		Assert.Equal(x + 100, at("x"));		// the map follows the pointer (Unity's y is up, the movie's down)
		Assert.Equal(y + 50, at("y"));
		string said = g.Do("pinch 400", "pinch 400", "pinch -600", "pinch -600");
		// Two zooms in stop at the largest scale, 3, and two zooms out at the smallest, 0.3,
		// printed widened from a float.
		Assert.Equal(2, said.Split("MainMC.view.scaleX = 3\n").Length - 1);
		Assert.Equal(2, said.Split("MainMC.view.scaleX = 0.30000001192092896\n").Length - 1);
		x = at("x");
		g.Do("map TapObject -2", "wait 1");		// the tap that ends a scroll is not a tap
		Assert.Equal(x, at("x"));
		g.Do("mouse down 900 100", "mouse up 900 100", "map TapObject -2", "wait 1");
		// After a plain click, a tap centres the view: the hotel ends within ten of 640, 360.
		Assert.InRange(at("x"), 630, 650);
		Assert.InRange(at("y"), 350, 370);
	}
}
