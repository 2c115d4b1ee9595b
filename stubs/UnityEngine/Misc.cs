// Stand-in for UnityEngine (Unity engine): Debug, Time, Screen, SleepTimeout, RuntimePlatform, UnityException, TextAsset, yield instructions.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	// Simulated clock, advanced by Engine.Frame().
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum RuntimePlatform { Android = 11 }

	public class UnityException : Exception
	{
	}

	public class TextAsset
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	// Resumes the coroutine once this much simulated time has passed.
	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Resumes the coroutine on the next frame.
	public class WaitForEndOfFrame
	{
	}

	public class Coroutine
	{
		internal System.Collections.Generic.Stack<System.Collections.IEnumerator> stack = new System.Collections.Generic.Stack<System.Collections.IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal float resumeAt;
		internal bool done;
	}
}
