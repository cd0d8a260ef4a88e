// Stand-in for UnityEngine.TextAsset (Unity engine): a text file asset; nothing reads its text, so none is kept.
namespace UnityEngine
{
    public class TextAsset : Object
    {
    }
}
