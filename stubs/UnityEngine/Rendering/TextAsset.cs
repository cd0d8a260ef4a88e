// Stand-in for UnityEngine.TextAsset (Unity engine): a text file's contents.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string textValue;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            textValue = text;
        }

        public string text
        {
            get { return textValue; }
        }

        public byte[] bytes
        {
            get { return Encoding.UTF8.GetBytes(textValue); }
        }
    }
}
