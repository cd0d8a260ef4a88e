using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ObveRio.Creator
{
    /// <summary>
    /// Logger that prefixes each message with the calling class (file) and method: "[Class.Method] message".
    /// </summary>
    public static class L
    {
        //**************************************************
        // METHODS
        //**************************************************

        public static void Method(object message, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "")
        {
            string callerClassName = Path.GetFileNameWithoutExtension(callerFilePath.Replace('\\', '/'));

            Debug.Log("[" + callerClassName + "." + callerMemberName + "] " + message);
        }
    }
}
