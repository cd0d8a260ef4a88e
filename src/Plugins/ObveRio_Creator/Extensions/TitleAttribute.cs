using UnityEngine;

namespace ObveRio.Creator.Extensions
{
    /// <summary>
    /// Inspector title drawn above a field, with an indentation level.
    /// </summary>
    public class TitleAttribute : PropertyAttribute
    {
        public TitleAttribute(string title, int indentLevel = 0)
        {
            Title = title;
            IndentLevel = indentLevel;
        }

        public string Title { get; }
        public int IndentLevel { get; }
    }
}
