using UnityEngine;
using System.Collections;

public class Language : MonoBehaviour {
	public static string curLang = "ru";
	public static Hashtable values;
	public static Language instance;
	// Use this for initialization
	void Awake() {
		instance = this;
	}

	/// <summary>
	/// Load language from tab file
	/// </summary>
	/// <param name="pLang">Fraze on new language</param>
	public static void doLoad(string pLang = "") {
		// An empty argument reloads the current language.
		if (pLang != string.Empty)
			curLang = pLang;
		Table page = Tables.GetTable("language");
		// A missing table leaves any loaded values as they were.
		if (page.text == string.Empty) {
			Debug.Log("Language file not found");
			return;
		}
		if (values == null)
			values = new Hashtable();
		else
			values.Clear();
		// Lines before the first one naming curLang (any case) are skipped. That line's column is
		// read from then on. If no line names it, nothing is loaded.
		int curIndex = -1; // -1 for no active, else content cur lang num
		foreach (string lin in page.lines) {
			string[] cols = lin.Split('\t');
			if (curIndex == -1) { //fist (inc.label) line
				for (int i = 0; i < cols.Length; i++)
					if (cols[i].ToUpper() == curLang.ToUpper()) {
						curIndex = i;
						break;
					}
			} else
				if (cols.Length > curIndex && cols[0] != string.Empty) //skip empty string or deffine vals
				values[cols[0].ToLower()] = cols[curIndex].Replace("\\r", "\r\n");
		}
	}

	/// <summary>
	/// Used same i-net fraze translated for curr lang
	/// </summary>
	/// <param name="key">Internat fraze</param>
	/// <returns>  fraze in curr lang</returns>
	public static string GetValue(string key) {
		return GetValue(key, string.Empty,string.Empty);
	}

	/// <summary>
	/// Fraze translation
	/// </summary>
	/// <param name="key">Fraze key</param>
	/// <param name="valueA">Value for placholder %a</param>
	/// <returns> translated string with filled fields</returns>
	public static string GetValue(string key, string valueA) {
		return GetValue(key, valueA, string.Empty);
	}

	/// <summary>
	/// Fraze translation for different usage including multiple placeholders
	/// </summary>
	/// <param name="key">Fraze key</param>
	/// <param name="valueA">Value for placholder %a</param>
	/// <param name="valueB">Value for placholder %b</param>
	/// <returns> translated string with filled fields</returns>	
	public static string GetValue(string key, string valueA, string valueB) {
		// Lookup is case-insensitive because keys are stored lower-cased.
		string low = key.ToLower();
		if (key != string.Empty && values != null && values.ContainsKey(low)) {
			string res = (string)values[low];
			res = res.Replace("%n", "\n");
			// A blank translation falls back to the key, just as a missing one does.
			if (res.Trim() == string.Empty) //something wrong just return key
				res = key;
			// An empty argument leaves its placeholder unreplaced in the text.
			if (valueA != string.Empty)
				res = res.Replace("%a", valueA);
			if (valueB != string.Empty)
				res = res.Replace("%b", valueB);
			return res;
		}
		// Returning the key is how callers detect a missing text (see PushNotifications.setNotif).
		return key;
	}
}
