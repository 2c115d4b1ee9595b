/// <summary>
/// Entity kinds; NONE is declared first, so it is the zero default.
/// </summary>
public enum EntityTypes
{
    NONE,
    DECOR,
    GARDENBED,
    PLANT,
    MINE,
    FACTORY,
    ANIMAL,
    NEST,
    SHOP,
	MOB,
	CAR,
	SHIP
}
