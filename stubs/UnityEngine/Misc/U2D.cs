// Stand-in for the UnityEngine.U2D namespace (Unity engine): imported by first-commit code that uses none of its types.
namespace UnityEngine.U2D
{
    // A namespace exists in a referenced assembly only through a type in it.
    internal static class NamespaceMarker
    {
    }
}
