// Stand-in for the UnityEngine.Serialization namespace (Unity engine): imported by first-commit code that uses none of its types.
namespace UnityEngine.Serialization
{
    // A namespace exists in a referenced assembly only through a type in it.
    internal static class NamespaceMarker
    {
    }
}
