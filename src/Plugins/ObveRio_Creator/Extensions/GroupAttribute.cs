using UnityEngine;

namespace ObveRio.Creator.Extensions
{
    /// <summary>
    /// Inspector grouping of the fields that follow, under a name and an optional description.
    /// </summary>
    public class GroupAttribute : PropertyAttribute
    {
        public GroupAttribute(string name, string description = null)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }
}
