/*
 * Describes item types, counted stacks of an item that round-trip through JSON, and a scene
 * singleton that owns the item type list. Awake stores the component in the static instance, and
 * the static helpers read instance.types, so they need Awake to have run first. initIcons turns
 * each type's relative icon id into an absolute one using a per-category base and copies tool icon
 * ids into the matching plant and entity prefabs.
 */
using UnityEngine;

[System.Serializable]
public class ItemType
{
	public string name;
	public int price = 1;
	public ItemCategory category;
	public int iconID;

	public int exp = 1;

	public bool plantable;
	public bool snack;
}

//item type with a count
[System.Serializable]
public class ItemStack
{
	public string typeName;
	public int count;
	
	/// <summary>
	/// Reads the same "name" and "count" fields that serialize writes; the numeric count is
	/// truncated to int by the cast.
	/// </summary>
	public ItemStack(JSONObject data)
	{
		typeName = data.GetField("name").str;
		count = (int)data.GetField("count").n;
	}

	public ItemStack(string pName, int pCount) {
		typeName = pName;
		count = pCount;
	}

	public JSONObject serialize()
	{
		JSONObject ret = new JSONObject(JSONObject.Type.OBJECT);
		ret.AddField("name", typeName);
		ret.AddField("count", count);

		return ret;
	}
}


public class Items : MonoBehaviour
{

	public ItemType[] types;

	public static Items instance;

	void Awake()
	{
		instance = this;
	}

	public static int notHidden()
	{
		int result = 0;
		foreach (ItemType type in instance.types) {
			if (type.category != ItemCategory.HIDDEN) {
				result++;
			}
		}
		return result;
	}

	public static ItemType GetItemType(string name)
	{
		foreach(ItemType type in instance.types)
		{
			if (type.name == name)
				return type;
		}
		
		return null;
	}

	/// <summary>
	/// Adds the offsets in place, so a second call shifts every id again. Example: a SEED type with
	/// iconID 3 and resID 100 ends at 103.
	/// </summary>
	public static void initIcons(int resID, int goodID, int toolID)
	{
		foreach(ItemType type in instance.types)
		{
			if (type.category == ItemCategory.SEED)
			{
				type.iconID += resID;
			}
			else if (type.category == ItemCategory.PRODUCT)
			{
				type.iconID += goodID;
			}
			else
			{
				// Any category other than SEED or PRODUCT, hidden ones included, is treated as a
				// tool.
				type.iconID += toolID;

				// Prefabs whose myTool names this type receive the already offset id; entity
				// prefabs then refresh their tools.
				for (int i = 0; i < Entities.instance.PlantPrefabs.Length; i++) {
					if(Entities.instance.PlantPrefabs[i].myTool == type.name)
					{
						Entities.instance.PlantPrefabs[i].toolID = type.iconID;
					}
				}
				for (int j = 0; j < Entities.instance.EntityPrefabs.Length; j++) {
					if(Entities.instance.EntityPrefabs[j].myTool == type.name)
					{
						Entities.instance.EntityPrefabs[j].toolID = type.iconID;
						Entities.instance.EntityPrefabs[j].refreshTools();
					}
				}
			}
		}
	}
}
