/*
 * Signs in to Facebook, then chains Graph requests: the player's own account, the friend list,
 * then the friends' scores. Each answer's callback starts the next request, and the last one posts
 * the player's level as the score, refreshes the friend menus if the GUI is ready and forces a
 * save. myAcc stays null until the "me" request returns an id; serialized carries the account
 * through Profile's save, and unSerialize rebuilds it. Posts and invitations go out without
 * waiting for an answer.
 */
using UnityEngine;
using System.Collections.Generic;

// The player's Facebook account: sign-in, friends, posts, score and invitations.
public class FB : MonoBehaviour
{
	public static FB instance;

	public Friend myAcc;								// null while not connected
	public string serialized = string.Empty;			// saved account (Profile)

	void Awake()
	{
		instance = this;
	}

	public void unSerialize()
	{
		JSONObject acc = new JSONObject(serialized);
		// A saved account with no id leaves myAcc null, so the player counts as signed out.
		myAcc = acc.HasField("id") ? new Friend(acc) : null;
	}

	public string Serialize()
	{
		serialized = myAcc == null ? string.Empty : myAcc.serialize().print();
		return serialized;
	}

	public void login()
	{
		FacebookAndroid.login(new string[] { "user_friends", "publish_actions" }, onLogin);
	}

	void onLogin(bool success)
	{
		if (!success)
		{
			Debug.Log("Facebook login failed");
			return;
		}
		FacebookAndroid.graphRequest("me", "GET", null, onMe);
	}

	void onMe(string error, string result)
	{
		// On an error, a NULL object takes the place of the answer, so the id check below rejects
		// it and myAcc keeps its old value.
		JSONObject me = error == null ? new JSONObject(result) : new JSONObject(JSONObject.Type.NULL);
		if (!me.HasField("id"))
		{
			Debug.Log("Facebook account not read: " + error);
			return;
		}
		myAcc = new Friend(me.GetField("id").str, me.HasField("name") ? me.GetField("name").str : string.Empty);
		myAcc.installed = true;
		FacebookAndroid.graphRequest("me/friends?fields=id,name,installed,picture", "GET", null, onFriends);
	}

	void onFriends(string error, string result)
	{
		// A failed friend request still goes on to the scores request, so a missing friend list
		// does not stop the chain.
		if (error == null)
			Friends.instance.update(new JSONObject(result));
		FacebookAndroid.graphRequest("app/scores", "GET", null, onScores);
	}

	void onScores(string error, string result)
	{
		if (error == null)
			Friends.instance.updateLevels(new JSONObject(result));
		PostScore();
		if (GUID.ready)
		{
			GUID.toSettings();
			GUID.toFriendMenu(GUID.lastFriendCall);
			GUID.friendMenu.Invoke("update");
		}
		// The save is forced because Profile's changed check does not look at the account or the
		// friend list.
		Profile.instance.SaveNow(true, false);
	}

	// kind names the post for the analytics ("new level").
	public void doPost(string kind, string message, string picture, string link, string name, string caption, string description)
	{
		Dictionary<string, string> post = new Dictionary<string, string>();
		post["message"] = message;
		post["picture"] = picture;
		post["link"] = link;
		post["name"] = name;
		post["caption"] = caption;
		post["description"] = description;
		FacebookAndroid.graphRequest("me/feed", "POST", post, null);
		NerdFlurry.log("Facebook post", NerdFlurry.str("Type", kind) + NerdFlurry.userLevel(), false);
		PostScore();
	}

	// The score friends see is the player's level.
	public void PostScore()
	{
		Dictionary<string, string> score = new Dictionary<string, string>();
		score["score"] = Player.instance.level.ToString();
		FacebookAndroid.graphRequest("me/scores", "POST", score, null);
	}

	// ids: comma separated Facebook ids of the friends to invite.
	public void inviteFriends(string ids)
	{
		Dictionary<string, string> request = new Dictionary<string, string>();
		request["message"] = Language.GetValue("fc_intext");
		request["to"] = ids;
		FacebookAndroid.showDialog("apprequests", request);
	}
}
