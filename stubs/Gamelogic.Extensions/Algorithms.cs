// Stand-in for namespace Gamelogic.Extensions.Algorithms (Gamelogic Extensions asset): imported by the game, no type of it is used.
namespace Gamelogic.Extensions.Algorithms
{
    // A namespace exists in a referenced assembly only through a type in it.
    internal static class NamespaceMarker
    {
    }
}
