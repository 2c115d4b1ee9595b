/// <summary>
/// Shared type declarations: a delegate that takes a result string, parameterless callback
/// delegates, and an interface with success and failure callbacks. The rest are enums for states,
/// directions, animations, quests, tutorial steps, shop pages and disabled reasons. Most members
/// take implicit numbers from their declared position. That means a field's zero default is the
/// first member listed.
/// </summary>
public delegate void downLoadDoneHandler(string pResult);

/// <summary>
/// NONE is last here, so an unset StateType defaults to IDLE, not NONE.
/// </summary>
public enum StateType
{
	IDLE,
	BUSY,
	READY,
	BROKEN,
	NONE
}

public enum OrArrow
{
	left, 
	right,
	up,
	bottom	
}

public enum WaitFor{
	self, 
	point,
	hits,
    buy,
	levelup,
	cinematic
}

public enum direction{upLeft, upRight, downLeft, downRight}

/// <summary>
/// Explicit numbers fix each member's value, so reordering the lines does not change them.
/// </summary>
[System.Serializable]
public enum QuestType
{
	Entity = 0,
    FarmState = 1,
    TownState = 2,
    GetItem = 3,
    SpendItem = 4,
    Special = 5,
}

public delegate void SocialPicLoaded();

public delegate void PlayerHandler();
public delegate void PlayerItemsHandler();
public enum CarState
{
	idle, 
	wait, 
	collect, 
	empty,
	box,
	safe
}

public enum chestType
{
	IRON,
	BRONZE,
	SILVER,
	GOLD
}

/// <summary>
/// As with StateType, NONE is last, so the zero default is DEFAULT.
/// </summary>
public enum AnimationSituation
{
	DEFAULT,
	RANDOMMOVE,
	MOVE_DR,
	MOVE_DL,
	MOVE_UR,
	MOVE_UL,
	HUNGRY,
	EAT,
	STAY,
	READY,
	CLICK,
	HARVEST,
	SPEEDUP,
	DESTROY,
	NONE
};

public enum PlaceType
{
	shop, beach, lamp, decor, unique
}

public enum ItemCategory
{
	SEED,
	PRODUCT,
	TOOL,
	HIDDEN
}

public enum AnimationType
{
	FRAME, 
	PERCENT, 
	SITUATION, 
	NONE
};

public enum moverType
{
	mob, delivery, wagon
}
public enum GridColors
{
	green,
	red,
	yellow,	
}

/// <summary>
/// Each member carries its pixel size as a Description string, read through reflection. A name like
/// 320x50 cannot be an identifier because it starts with a digit.
/// </summary>
public enum TapjoyDisplayAdSize 
{
	[System.ComponentModel.Description("320x50")]
	SIZE_320X50, 
	
	[System.ComponentModel.Description("640x100")]
	SIZE_640X100, 
	
	[System.ComponentModel.Description("768x90")]
	SIZE_768X90
}



/// <summary>
/// Success reports whether content is available; failure passes the error text instead.
/// </summary>
public interface ITapjoyEvent
{
	void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable);
	
	void SendEventFailed(TapjoyEvent tapjoyEvent, string error);
}

public enum changeViewType
{
	NONE,
	RANDOM,
	SERIESLY,
	TODEFAULT,
	MOVING,
	MOVINGBACK
}

/// <summary>
/// Explicit values zero to three keep each view type's number stable.
/// </summary>
public enum TapjoyViewType
{
	OFFERWALL = 0,
	FULL_SCREEN_AD = 1,
	DAILY_REWARD_AD = 2,
	VIDEO_AD = 3
}

public enum petStates
{
hungry,
fed,
ready	
}

public enum friendInviteState
{
    NONE,
    SENT,
    INVITED 
}

public enum premadeObject
{
    House,
    Storage,
    Hotel,
    Hoteldec,
    Port,
    Ship,
    RoadSign,
    SaleTab,
    Casino,
    Mailbox
}

public enum loopType
{
    NONE,
    PERMANENT,
    DELAYED,
    TILLHIT
}

public enum mirrorType
{
    NOCHANGE,
    YES,
    NO,
    RANDOM
}

/// <summary>
/// Steps are numbered by position, so LEVEL_2 falls between PETHARVEST_2 and PETHARVEST_3.
/// Inserting any member shifts every later value. END_TRANING is the highest.
/// </summary>
public enum TranStates
{ NONE,
HELLO_1, HELLO_2, HELLO_3,
HARVEST_1,HARVEST_2,HARVEST_3,
BUILDMOVE_1, BUILDMOVE_2,
SEED_1, SEED_2, SEED_3,
BOOSTBAKE_1, BOOSTBAKE_2,
BAKECOLLECT,
BAKE_1, BAKE_2, BAKE_3,
PETHARVEST_1, PETHARVEST_2, 
LEVEL_2, 
PETHARVEST_3, 
PETBUY_1, PETBUY_2, PETBUY_3, PETBUY_4,
PETFEED_1, PETFEED_2, PETFEED_3,
BUILD_1, BUILD_2, BUILD_3, BUILD_4,
BOOSTBUILD_1, BOOSTBUILD_2, BOOSTBUILD_3,
LEVEL_3,
HOTELUP_1, HOTELUP_2, HOTELUP_3,
HARBOR_1, HARBOR_2, HARBOR_3,
DECORATE_1, DECORATE_2, DECORATE_3,
CUT_1, CUT_2, CUT_3,
DECORATE_4, DECORATE_5, DECORATE_6, DECORATE_7,
LEVEL_4,
DONUTCOLLECT,
COCONUT_1, COCONUT_2, COCONUT_3,
MOBFEED_1, MOBFEED_2, MOBFEED_3, 
GARBAGE_1, GARBAGE_2, GARBAGE_3,
SHOPBUILD_1, SHOPBUILD_2, SHOPBUILD_3,
SHOPHIRE_1, SHOPHIRE_2, SHOPHIRE_3,
SHOPTRADE_1, SHOPTRADE_2,
END_TRANING}

public enum qGenType
{
    story,
    goNuts,
    plantTree, 
    plantSeeds,
    craftFast,
    craftLong,
    massSell,
    shopSell
}

public enum pageIDs
{
	PLANT,
	PET,
	CRAFT,
	SHOP,
	DECOR
}

public enum bankPromoIcons
{
    NONE,
    NEW,
    HOT,
    HIT,
    BEST
}

public enum disableType
{
    ENABLED,
    MAXCOUNT,
    NEEDENTITY,
    NEEDLEVEL,
    NEEDMAGIC,
    QUEST
}
