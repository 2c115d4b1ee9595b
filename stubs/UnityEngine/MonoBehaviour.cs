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
