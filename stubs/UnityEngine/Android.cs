// Stand-in for UnityEngine (Unity engine): AndroidJavaClass/AndroidJavaObject, the device's Java side; calls are recorded and answer
// defaults; the local notifications scheduled and cleared are printed, as the device would show them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public static List<string> calls = new List<string>();

		protected string javaName;

		internal AndroidJavaObject(string javaName) { this.javaName = javaName; }

		protected string Record(string method, object[] args)
		{
			string call = javaName + "." + method + "(" + string.Join(", ", args ?? new object[0]) + ")";
			calls.Add(call);
			return call;
		}

		public void Call(string methodName, params object[] args)
		{
			Record(methodName, args);
			if (methodName == "scheduleLocalNotification") Debug.Log("Notification in " + args[1] + " s: " + args[0]);
			if (methodName == "clearLocalNotifications") Debug.Log("Notifications cleared");
		}

		public T Call<T>(string methodName, params object[] args) { return Answer<T>(Record(methodName, args)); }

		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(Record(methodName, args)); }

		// A Java object comes back as a new recording proxy (as Unity wraps it); any other answer is the default.
		static T Answer<T>(string call)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(call);
			return default(T);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
