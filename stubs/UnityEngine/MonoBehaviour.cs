// Stand-in for UnityEngine (Unity engine): GameObject and MonoBehaviour, run by Engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GameObject
	{
		public string name;
		bool active = true;
		internal List<MonoBehaviour> components = new List<MonoBehaviour>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
		}

		public bool activeSelf { get { return active; } }

		// Activating after boot wakes components that have not run Awake/Start yet.
		public void SetActive(bool value)
		{
			active = value;
			if (value) foreach (MonoBehaviour c in components.ToArray()) Engine.Wake(c);
		}

		// Creates the component without calling Awake before Engine.Boot(); after boot it gets Awake and Start at once.
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T c = new T();
			c.gameObject = this;
			// Unity's serializer leaves no serialized array, list or string null.
			foreach (System.Reflection.FieldInfo f in typeof(T).GetFields())
				if (!f.IsStatic && !f.IsInitOnly && f.GetValue(c) == null)
				{
					if (f.FieldType.IsArray) f.SetValue(c, System.Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType == typeof(string)) f.SetValue(c, string.Empty);
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(c, System.Activator.CreateInstance(f.FieldType));
				}
			components.Add(c);
			Engine.Wake(c);
			return c;
		}
	}

	public class MonoBehaviour
	{
		public GameObject gameObject { get; internal set; }
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}
	}
}
