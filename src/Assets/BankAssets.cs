/*
 * Holds a fixed catalog of purchasable packs, each pairing a real-money price with an amount of
 * one currency item, optional bonus items and an optional promo sticker. A pack is identified by
 * its tag, built from the item name and amount and suffixed with "_eden" when the current game is
 * the Amazon resort build. assets() lists every tag in catalog order and getGood finds a pack by
 * tag. Tags are recomputed on each read, so both helpers depend on Game.gameName at the moment
 * they are called.
 */
using System;
public class virtualBonus {
	public string name;
	public int count;
	
	public virtualBonus(string pName, int pCount) {
		name = pName;
		count = pCount;
	}
}
public class virtualGood {
	public string item;
	public int count;
	public float price;
	public bankPromoIcons showBanner;
	public int bonusInside = 0;
	public virtualBonus[] bonuses;
	
	/// <summary>
	/// Bonuses default to null, so readers of bonuses must handle a pack with no bonus list; the
	/// default NONE banner makes icon return an empty string.
	/// </summary>
	public virtualGood(float pPrice, string pItem, int pCount, virtualBonus[] pBonuses = null, bankPromoIcons pShowBanner = bankPromoIcons.NONE) {
		price = pPrice;
		item = pItem;
		count = pCount;
		showBanner = pShowBanner;
		bonuses = pBonuses;
	}
	
	/// <summary>
	/// Maps the promo banner to a sticker sprite name; NONE, or any value without a case, falls
	/// through to string.Empty.
	/// </summary>
	public string icon { 
		get {
			switch (showBanner) {
			case bankPromoIcons.BEST:
				return "stiker_best";
			case bankPromoIcons.HIT:
				return "stiker_hit";
			case bankPromoIcons.HOT:
				return "stiker_hot";
			case bankPromoIcons.NEW:
				return "stiker_new";
			}
			return string.Empty;
		}
	}
	
	public string tag { 
		get {
			// Example: item "ruby" with count 7500 gives "ruby7500"; ToLower only affects the item
			// letters.
			string gTag = (item + count.ToString()).ToLower();
			// Under the Amazon resort name the same pack becomes "ruby7500_eden", so a tag saved
			// under one game name will not match under the other.
			if (Game.gameName == Game.AMAZON_RESORT_NAME) {
				gTag += "_eden";
			}
			return gTag;
		}		
	}
}

public class BankAssets {
	/// <summary>
	/// Tags must be unique for getGood to tell packs apart; ruby and coin packs differ by item
	/// name, giving for example "ruby7500" and "coin75000". Entry order is the order assets()
	/// returns.
	/// </summary>
	public static virtualGood[] virtualGoods = {
		new virtualGood(99.99f, "ruby", 7500, new virtualBonus[]{new virtualBonus("brick", 10), new virtualBonus("glass", 10), new virtualBonus("nail", 25), new virtualBonus("screw", 12), new virtualBonus("turn", 12), new virtualBonus("saw", 20), new virtualBonus("shovel", 20), new virtualBonus("pick", 20)}, bankPromoIcons.BEST),
		new virtualGood(74.99f, "ruby", 5900, new virtualBonus[]{new virtualBonus("brick", 5), new virtualBonus("glass", 5), new virtualBonus("rock", 15), new virtualBonus("nail", 15), new virtualBonus("plank", 15), new virtualBonus("saw", 12), new virtualBonus("shovel", 12), new virtualBonus("pick", 12)}),
		new virtualGood(49.99f, "ruby", 3750, new virtualBonus[]{new virtualBonus("rock", 7), new virtualBonus("nail", 7), new virtualBonus("plank", 7), new virtualBonus("tire", 4), new virtualBonus("screw", 8), new virtualBonus("turn", 8)}, bankPromoIcons.HOT),
		new virtualGood(19.99f, "ruby", 1020, new virtualBonus[]{new virtualBonus("rock", 5), new virtualBonus("nail", 5), new virtualBonus("plank", 5), new virtualBonus("saw", 3), new virtualBonus("shovel", 3), new virtualBonus("tire", 2)}),
		new virtualGood(9.99f, "ruby", 405, new virtualBonus[]{new virtualBonus("rock", 3), new virtualBonus("nail", 3), new virtualBonus("plank", 3), new virtualBonus("rake", 3)}, bankPromoIcons.HIT),
		new virtualGood(4.99f, "ruby", 175, new virtualBonus[]{new virtualBonus("rock", 2), new virtualBonus("nail", 2), new virtualBonus("rake", 2)}),
		
		new virtualGood(99.99f, "coin", 75000, new virtualBonus[]{new virtualBonus("brick", 10), new virtualBonus("glass", 10), new virtualBonus("nail", 18), new virtualBonus("screw", 12), new virtualBonus("turn", 12), new virtualBonus("saw", 15), new virtualBonus("shovel", 15), new virtualBonus("pick", 15)}, bankPromoIcons.BEST),
		new virtualGood(74.99f, "coin", 59000, new virtualBonus[]{new virtualBonus("brick", 5), new virtualBonus("glass", 5), new virtualBonus("rock", 15), new virtualBonus("nail", 15), new virtualBonus("plank", 15), new virtualBonus("saw", 12), new virtualBonus("shovel", 12), new virtualBonus("pick", 12)}),
		new virtualGood(49.99f, "coin", 37500, new virtualBonus[]{new virtualBonus("rock", 7), new virtualBonus("nail", 7), new virtualBonus("plank", 7), new virtualBonus("tire", 4), new virtualBonus("screw", 8), new virtualBonus("turn", 8)}, bankPromoIcons.HOT),
		new virtualGood(19.99f, "coin", 10200, new virtualBonus[]{new virtualBonus("rock", 5), new virtualBonus("nail", 5), new virtualBonus("plank", 5), new virtualBonus("saw", 3), new virtualBonus("shovel", 3), new virtualBonus("tire", 2)}),
		new virtualGood(9.99f, "coin", 4050, new virtualBonus[]{new virtualBonus("rock", 3), new virtualBonus("nail", 3), new virtualBonus("plank", 3), new virtualBonus("rake", 3)}, bankPromoIcons.HIT),
		new virtualGood(4.99f, "coin", 1750, new virtualBonus[]{new virtualBonus("rock", 2), new virtualBonus("nail", 2), new virtualBonus("rake", 2)})
		
	};
	
	/// <summary>
	/// Produces one tag per pack, in the same order and length as virtualGoods.
	/// </summary>
	public static String[] assets() {
		string[] assets = new string[virtualGoods.Length];
		int i = 0;		
		foreach (virtualGood vg in virtualGoods) {
			assets[i++] = vg.tag;
		}
		return assets;
	}
	
	/// <summary>
	/// Linear search that returns the first pack whose current tag equals pTag, or null when none
	/// match.
	/// </summary>
	public static virtualGood getGood(string pTag) {
		foreach (virtualGood vg in virtualGoods) {
			if (vg.tag == pTag) {
				return vg;
			}
		}
		return null;
	}
}
