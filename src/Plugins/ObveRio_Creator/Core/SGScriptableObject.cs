using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// Base of the studio's data assets.
    /// </summary>
    public class SGScriptableObject : ScriptableObject
    {
    }
}
