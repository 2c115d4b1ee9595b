// Stand-in for Scaleform (Autodesk's Flash renderer for Unity): keeps the movies, registers their roots and delivers their ExternalInterface callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Scaleform
{
	public class SFManager
	{
		internal List<Movie> pending = new List<Movie>();
		internal List<Movie> movies = new List<Movie>();

		// Each frame: a new movie's first frame registers its root through OnRegisterSWFCallback(root).
		public void Update()
		{
			List<Movie> now = new List<Movie>(pending);
			pending.Clear();
			foreach (Movie m in now)
			{
				Value root = new Value(Value.Kind.Object, m.Name, m.Name);
				movies.Add(m);
				Value.Journal.Add(m.Name + " registered (" + m.CreationParams.MovieName + ", depth " + m.CreationParams.Depth + ")");
				MethodInfo cb = m.GetType().GetMethod("OnRegisterSWFCallback", new Type[] { typeof(Value) });
				if (cb != null) Call(m, cb, new object[] { root });
			}
		}

		public Movie Find(string movieClassName)
		{
			return movies.Find(m => m.Name == movieClassName);
		}

		// What the movie's ActionScript does with ExternalInterface.call(method, args...).
		public object Deliver(string movieClassName, string method, params string[] args)
		{
			Movie m = Find(movieClassName);
			if (m == null)
				throw new ArgumentException("no registered movie " + movieClassName);
			foreach (MethodInfo mi in m.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (mi.Name != method) continue;
				ParameterInfo[] ps = mi.GetParameters();
				int needed = Array.FindAll(ps, p => !p.IsOptional).Length;
				if (args.Length < needed || args.Length > ps.Length) continue;
				object[] vals = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
					vals[i] = i < args.Length ? ConvertArg(args[i], ps[i].ParameterType, m.Name + "." + method + "." + ps[i].Name) : ps[i].DefaultValue;
				return Call(m, mi, vals);
			}
			throw new ArgumentException(movieClassName + " has no callback " + method + " taking " + args.Length + " argument(s)");
		}

		static object Call(Movie m, MethodInfo mi, object[] vals)
		{
			try { return mi.Invoke(m, vals); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
		}

		static object ConvertArg(string s, Type t, string path)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (t == typeof(string)) return s;
			if (t == typeof(int)) return int.Parse(s, inv);
			if (t == typeof(uint)) return uint.Parse(s, inv);
			if (t == typeof(double)) return double.Parse(s, inv);
			if (t == typeof(float)) return float.Parse(s, inv);
			if (t == typeof(bool))
			{
				if (s == "true" || s == "1") return true;
				if (s == "false" || s == "0") return false;
				throw new ArgumentException("not a bool: " + s);
			}
			if (t == typeof(Value))
			{
				return Value.ArrayOf(s == "" ? new string[0] : s.Split(','), path, path.Substring(0, path.IndexOf('.')));
			}
			throw new ArgumentException("cannot pass a " + t.Name + " from ActionScript");
		}
	}
}
