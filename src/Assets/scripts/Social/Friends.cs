using UnityEngine;
using System.Collections.Generic;

// The player's friends, keyed by Facebook id, with James, the game's own hand who drives the cars.
public class Friends : MonoBehaviour
{
	public static Friends instance;
	public static string James = "James";

	public Dictionary<string, Friend> friends = new Dictionary<string, Friend>();
	public string serialized = string.Empty;		// saved list (Profile)

	void Awake()
	{
		instance = this;
	}

	public void unSerialize()
	{
		friends.Clear();
		Friend james = new Friend(James, James);
		james.installed = true;
		friends[James] = james;

		JSONObject saved = new JSONObject(serialized);
		foreach (JSONObject f in saved.list)
		{
			if (!f.HasField("id")) continue;
			Friend friend = new Friend(f);
			friends[friend.FBid] = friend;
		}
	}

	public string Serialize()
	{
		JSONObject save = new JSONObject(JSONObject.Type.ARRAY);
		foreach (Friend f in friends.Values)
		{
			if (f.FBid != James)
				save.Add(f.serialize());
		}
		serialized = save.print();
		return serialized;
	}

	// Graph answer of me/friends: {"data":[{"id","name","installed","picture":{"data":{"url"}}}]}
	public void update(JSONObject answer)
	{
		JSONObject data = answer.GetField("data");
		if (data == null) return;
		foreach (JSONObject f in data.list)
		{
			if (!f.HasField("id")) continue;
			string id = f.GetField("id").str;
			Friend friend;
			if (!friends.TryGetValue(id, out friend))
			{
				friend = new Friend(id, id);
				friends[id] = friend;
			}
			if (f.HasField("name")) friend.Name = f.GetField("name").str;
			bool installed = f.HasField("installed") && f.GetField("installed").b;
			if (installed && friend.inviteState == friendInviteState.SENT)
				friend.inviteState = friendInviteState.INVITED;		// the invitation was taken
			friend.installed = installed;
			JSONObject picture = f.GetField("picture");
			if (picture != null && picture.GetField("data") != null && picture.GetField("data").HasField("url"))
				friend.face = picture.GetField("data").GetField("url").str;
		}
	}

	// Graph answer of app/scores: {"data":[{"user":{"id"},"score":level}]}; the score is the level FB.PostScore sends.
	public void updateLevels(JSONObject answer)
	{
		JSONObject data = answer.GetField("data");
		if (data == null) return;
		foreach (JSONObject s in data.list)
		{
			JSONObject user = s.GetField("user");
			if (user == null || !user.HasField("id") || !s.HasField("score")) continue;
			Friend friend;
			if (friends.TryGetValue(user.GetField("id").str, out friend))
				friend.level = (int)s.GetField("score").n;
		}
	}

	// Friends who play: they can be hired for the town shops.
	public List<Friend> realFriends()
	{
		List<Friend> result = new List<Friend>();
		foreach (Friend f in friends.Values)
		{
			if (f.installed) result.Add(f);
		}
		return result;
	}

	// Friends who do not play yet, to invite; onlyNew leaves out the ones already invited.
	public Friend[] notRealFriends(bool onlyNew)
	{
		List<Friend> result = new List<Friend>();
		foreach (Friend f in friends.Values)
		{
			if (!f.installed && (!onlyNew || f.inviteState == friendInviteState.NONE))
				result.Add(f);
		}
		return result.ToArray();
	}

	// Highest level first.
	public static int compByLvl(Friend a, Friend b)
	{
		int c = b.level.CompareTo(a.level);
		return c != 0 ? c : string.Compare(a.Name, b.Name);
	}

	// Free hands first (hiring a busy friend costs rubies), then by level.
	public static int compByWorks(Friend a, Friend b)
	{
		int c = a.works.CompareTo(b.works);
		return c != 0 ? c : compByLvl(a, b);
	}
}
