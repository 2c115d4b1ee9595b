/// <summary>
/// Eight lowercase members, numbered zero to seven in declared order.
/// </summary>
public enum NAType
{
    craft, build, nest, cut, grade, food, fullgrade, lastseed
}
