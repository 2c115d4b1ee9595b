using System;

// A Facebook friend: one who plays the game (installed) can run a town shop; the others can be invited.
public class Friend
{
	public string FBid;
	public string Name;
	public int level = 1;
	public string face = string.Empty;		// picture URL
	public bool installed;
	public friendInviteState inviteState = friendInviteState.NONE;
	public int works;						// shops this friend runs, counted by TownShop.init when the farm loads

	public Friend(string id, string name)
	{
		FBid = id;
		Name = name;
	}

	public Friend(JSONObject data)
	{
		FBid = data.GetField("id").str;
		Name = data.HasField("name") ? data.GetField("name").str : FBid;
		if (data.HasField("lvl")) level = (int)data.GetField("lvl").n;
		if (data.HasField("face")) face = data.GetField("face").str;
		installed = data.HasField("inst");
		if (data.HasField("inv")) inviteState = (friendInviteState)(int)data.GetField("inv").n;
	}

	public JSONObject serialize()
	{
		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);
		data.AddField("id", FBid);
		data.AddField("name", Name);
		data.AddField("lvl", level);
		if (face != string.Empty)
			data.AddField("face", face);
		if (installed)
			data.AddField("inst", string.Empty);
		if (inviteState != friendInviteState.NONE)
			data.AddField("inv", (int)inviteState);
		return data;
	}
}
