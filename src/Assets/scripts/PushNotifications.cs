/*
 * Schedules local reminders through the Pushwoosh Android plugin when the app pauses and clears
 * them when it resumes. GenPushes turns running entity timers into per-type notifications spaced
 * at least four hours apart, then adds daily reminders and weekly weekend reminders. Every plugin
 * call goes through the static pushwoosh object, which Start creates only on Android.
 * clearLocalNotifications and the two-argument scheduleLocalNotification return without effect
 * elsewhere.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PushNotifications : MonoBehaviour
{
	public static PushNotifications instance = null;
	public static int nextSec = 0;

	private void OnApplicationPause( bool p ){
		if (p) {
			GenPushes(); 
		}else
			clearLocalNotifications();
	}

	/// <summary>
	/// 14400 seconds: the minimum gap between timer notifications.
	/// </summary>
	int minNextTime = 4 * 60 * 60; //next daly push

    public void GenPushes() {
		Debug.Log ("gen pushes");
		clearLocalNotifications ();
		List<timeState> types = new List<timeState> ();
		int minT;
		foreach (Entity t in PlayerEntities.instance.farmEntities) {
			if (t.currentTimer > 0) {
				// currentTimer is an absolute time, so minT is the seconds left. Entities of one
				// type merge into one entry that keeps the longest wait. Setting minT to 0 stops a
				// duplicate entry, and timers already due are never added.
				minT = (int)(t.currentTimer - Clocks.time);
				foreach (timeState s in types)
					if (s.type == t.WhoAmI) {
						if (s.timer < minT)
							s.timer = minT;
						minT = 0;
						break;
					}
				if (minT > 0)
					types.Add (new timeState (t.WhoAmI, minT));
			}
		}
		types.Sort (compByTime);
		int lastTime = 0;
		// Ascending waits of 1h, 3h and 6h: 3600 and 10800 are not above 14400, while 21600 is, so
		// only 6h is scheduled. lastTime advances only when the translation exists.
		foreach (timeState t in types)
			if (t.timer - lastTime > minNextTime && setNotif (t))
				lastTime = t.timer;
		// If nothing passed the spacing rule, the longest wait is still scheduled.
		if (lastTime == 0 && types.Count > 0)
			setNotif (types [types.Count - 1]);
		// Days until Friday, since DayOfWeek counts Sunday as 0: Wednesday gives 2, and Saturday
		// gives -1 + 7 = 6.
		int toWeekend = 5 - (int)DateTime.Today.DayOfWeek;
		if (toWeekend < 0)
			toWeekend += 7;
		// Day reminders 1 to 6 days ahead, plus weekend reminders on each of the next six Fridays.
		// This week's Friday is added after the loop unless today is Friday.
		for (int i = 1; i < 7; i++) {
			scheduleLocalNotification (Language.GetValue ("not_day"), i * 24 * 60 * 60);
			scheduleLocalNotification (Language.GetValue ("not_last_day"), (7 * i + toWeekend) * 24 * 60 * 60);

		}
		if (toWeekend != 0)
			scheduleLocalNotification (Language.GetValue ("not_last_day"), toWeekend * 24 * 60 * 60);
    }

	/// <summary>
	/// The key is "not_" plus the type name. An empty result or the key echoed back counts as
	/// missing. Returns whether a notification was scheduled.
	/// </summary>
	bool setNotif(timeState t){
		string loc = "not_" + t.type.ToString ();
		string mess = Language.GetValue (loc);
		if (mess != string.Empty && mess != loc) {
			scheduleLocalNotification (mess, t.timer);
            return true;
		}
		Debug.LogError ("translation not found for " + loc);
        return false;
	}

	public static int compByTime( timeState x, timeState y ){
		if (x.timer > y.timer)
			return 1;
		if (x.timer < y.timer)
			return -1;
		return 0;
	}

    /// <summary>
    /// instance is set on every platform; the plugin is created only on Android.
    /// </summary>
    void Start()
    {
        instance = this;
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
		InitPushwoosh();
		clearLocalNotifications ();
    }

    void InitPushwoosh()
    {
        // pushwoosh is static, so a second component reuses the existing proxy.
        if (pushwoosh != null)
        {
            return;
        }

        Debug.Log("Push!");
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.arellomobile.android.push.PushwooshProxy"))
        {
            pushwoosh = androidJavaClass.CallStatic<AndroidJavaObject>("instance", new object[0]);
        }
        Debug.Log("Push!!");
        // Names this game object as the listener for the plugin's callbacks below.
        pushwoosh.Call("setListenerName", new object[] { base.gameObject.name });
		Debug.Log ("Push!!!");
    }

    public void setIntTag(string tagName, int tagValue)
    {
        pushwoosh.Call("setIntTag", new object[] { tagName, tagValue});
    }

    public void unregisterDevice()
    {
        pushwoosh.Call("unregisterFromPushNotifications", new object[0]);
    }

    public void setStringTag(string tagName, string tagValue)
    {
        pushwoosh.Call("setStringTag", new object[] { tagName, tagValue });
    }

    public void sendLocation (double lat, double lon)
    {
        pushwoosh.Call("sendLocation", new object[] { lat, lon });
    }

    public void startTrackingGeoPushes()
    {
        pushwoosh.Call("startTrackingGeoPushes", new object[0]);
    }

    public void stopTrackingGeoPushes()
    {
        pushwoosh.Call("stopTrackingGeoPushes", new object[0]);
    }

    public void clearLocalNotifications()
    {
        try
        {
            if (Application.platform == RuntimePlatform.Android)
                pushwoosh.Call("clearLocalNotifications", new object[0]);
        }
        catch (UnityException e)
        {
            Debug.LogError(e.Message);
        }
    }

    public void scheduleLocalNotification(string message, int seconds)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        pushwoosh.Call("scheduleLocalNotification", new object[] { message, seconds});
    }

    public void scheduleLocalNotification(string message, int seconds, string userdata)
    {
        pushwoosh.Call("scheduleLocalNotification", new object[] { message, seconds, userdata });
    }

    public string getPushToken()
    {
        return pushwoosh.Call<string>("getPushToken", new object[0]);
    }

    /// <summary>
    /// The plugin callbacks only log what they receive.
    /// </summary>
    private void onRegisteredForPushNotifications(string token)
    {
        Debug.Log(token);
    }

    private void onFailedToRegisteredForPushNotifications(string error)
    {
        Debug.Log(error);
    }

    private void onPushNotificationsReceived(string payload)
    {
        Debug.Log(payload);
    }

    private static AndroidJavaObject pushwoosh;
}
