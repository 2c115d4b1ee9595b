// Stand-in for UnityEngine (Unity engine): the player loop Unity runs (Awake, Start, coroutines, FixedUpdate, Update, OnGUI, quit), on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float frameTime = 0.02f;	// Unity's fixed step: FixedUpdate runs 50 times a second

		static List<GameObject> objects = new List<GameObject>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static bool booted;
		public static bool hasQuit { get; private set; }

		internal static void Register(GameObject go) { objects.Add(go); }

		// Awake on every component of every active object, in creation order; then Start on each.
		public static void Boot()
		{
			for (int i = 0; i < objects.Count; i++)
				foreach (MonoBehaviour c in objects[i].components.ToArray())
					if (objects[i].activeSelf && !c.awoken) { c.awoken = true; Send(c, "Awake"); }
			booted = true;
			for (int i = 0; i < objects.Count; i++)
				foreach (MonoBehaviour c in objects[i].components.ToArray()) Wake(c);
		}

		internal static void Wake(MonoBehaviour c)
		{
			if (!booted || !c.gameObject.activeSelf) return;
			if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
			if (c.started) return;
			c.started = true;
			object r = Send(c, "Start");
			if (r is IEnumerator) StartCoroutine(c, (IEnumerator)r);
		}

		// One frame: time moves on, coroutines resume, then FixedUpdate, Update and OnGUI of each active component.
		public static void Frame()
		{
			if (Application.quitRequested) { Quit(); return; }
			Time.frameCount++;
			Time.deltaTime = frameTime;
			Time.time = Time.frameCount * frameTime;

			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner.gameObject.activeSelf) { co.done = true; continue; }
				if (Ready(co)) Step(co);
			}
			coroutines.RemoveAll(co => co.done);

			foreach (string m in new string[] { "FixedUpdate", "Update", "OnGUI" })
				for (int i = 0; i < objects.Count; i++)
					foreach (MonoBehaviour c in objects[i].components.ToArray())
						if (objects[i].activeSelf && c.started) Send(c, m);
			Input.EndFrame();
		}

		// Runs frames for that much simulated time, stopping early when the application quits.
		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / frameTime - 0.001);
			for (int i = 0; i < frames && !hasQuit; i++) Frame();
			if (Application.quitRequested) Quit();
		}

		// On Android, quitting pauses the application, then quits it: OnApplicationPause(true), OnApplicationQuit.
		public static void Quit()
		{
			if (hasQuit) return;
			hasQuit = true;
			Application.quitRequested = true;
			foreach (GameObject go in objects.ToArray())
				foreach (MonoBehaviour c in go.components.ToArray()) Send(c, "OnApplicationPause", true);
			foreach (GameObject go in objects.ToArray())
				foreach (MonoBehaviour c in go.components.ToArray()) Send(c, "OnApplicationQuit");
		}

		// Forgets every object, coroutine and record: a new game in the same process.
		public static void Reset()
		{
			objects.Clear();
			coroutines.Clear();
			booted = false;
			hasQuit = false;
			Time.time = 0f;
			Time.deltaTime = 0f;
			Time.frameCount = 0;
			Input.Clear();
			Application.quitRequested = false;
			Application.openedUrls.Clear();
			AndroidJavaObject.calls.Clear();
		}

		// Runs at once up to the first yield, as Unity does.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static bool Ready(Coroutine co)
		{
			object w = co.waitingOn;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt - 0.0001f;
			if (w is WWW) { ((WWW)w).Finish(); return true; }
			if (w is Coroutine) return ((Coroutine)w).done;
			return true;
		}

		// Advances the coroutine to its next wait; a yielded IEnumerator runs nested.
		static void Step(Coroutine co)
		{
			co.waitingOn = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogError(e); co.done = true; return; }
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
				co.waitingOn = y;
				if (y is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
			co.done = true;
		}

		// Calls the component's message method by name (public or not, the most derived one), as Unity does.
		static object Send(MonoBehaviour c, string name, params object[] args)
		{
			MethodInfo m = Find(c.GetType(), name, args.Length);
			if (m == null) return null;
			try { return m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); return null; }
		}

		static MethodInfo Find(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argCount) { found = m; break; }
			methods[key] = found;
			return found;
		}
	}
}
