using UnityEngine;


public class TableBase : MonoBehaviour {

	/// <summary>
	/// Returns an ItemStack[] based on a CSV style string containing dscription:quantity pairs with a comma splitting item stacks. For example description1:0,description2:5,description3:10
	/// </summary>
	/// <returns>ItemStack array</returns>
	/// <param name="cell">Cell.</param>
	public static ItemStack[] GetPrice(string cell)
	{
		// An empty string means no price. A null string reaches Split and throws.
		if (cell == string.Empty) {
			return new ItemStack[0];
		}

		string[] priceStringArray = cell.Split(','); //split the item stacks

		ItemStack[] price=new ItemStack[priceStringArray.Length];

		int i = 0;
		foreach (string priceString in priceStringArray) {
			// Trim allows ", " between entries, as in "a:1, b:2", but spaces around the colon stay
			// in the description. Every entry needs a colon and an integer quantity, or indexing
			// or int.Parse throws, so a trailing comma fails.
			string[] itemQtyPair=priceString.Trim().Split(':');

			price[i] = new ItemStack(itemQtyPair[0],int.Parse(itemQtyPair[1]));
			++i;
		}
		return price;
	}

	/// <summary>
	/// Safely gets a cell from a CSV row where column is the index in the row
	/// </summary>
	/// <returns>The cell.</returns>
	/// <param name="row">CSV Row.</param>
	/// <param name="column">Current Column.</param>
	/// <param name="defaultValue">Default Value.</param>
	public static string GetCell(string[] row, object column, string defaultValue = "")
	{
		if (column == null) {
			return defaultValue;
		}


		// Unboxing cast, so column must be a boxed int. Any other boxed type, even a long, throws
		// InvalidCastException.
		int index = (int)column;

		if (row.Length <= index) {
			return defaultValue;
		}

		string cell = row[index];
		
		if (cell == string.Empty) {
			return defaultValue;
		}

		return cell;
		
	}

	/// <summary>
	/// Gets a cell from a CSV row where the cell is an integer or a default value should it not be present.
	/// </summary>
	/// <returns>The int.</returns>
	/// <param name="row">CSV Row.</param>
	/// <param name="column">Current Column.</param>
	/// <param name="defaultValue">Default Value.</param>
	public static int GetInt(string[] row, object column, int defaultValue = 0)
	{
		string cell = GetCell(row, column, defaultValue.ToString());

		if (cell == string.Empty) {
			return 0;
		}

		return int.Parse(cell);
	}
}
