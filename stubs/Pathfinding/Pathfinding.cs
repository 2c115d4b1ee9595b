// Stand-in for the A* Pathfinding Project (Unity plug-in): only its namespace; EntityBase.cs and Decor.cs import it and use nothing from it.
namespace Pathfinding
{
}
