// Stand-in for the Gamelogic.Extensions inspector attributes (Gamelogic Extensions asset): markers only, there is no inspector.
using System;
using UnityEngine;

namespace Gamelogic.Extensions
{
    [AttributeUsage(AttributeTargets.Method)]
    public class InspectorButtonAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class InspectorFlagsAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NonNegativeAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PositiveAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class WarningIfNullAttribute : PropertyAttribute
    {
        public WarningIfNullAttribute(string warningMessage)
        {
            WarningMessage = warningMessage;
        }

        public string WarningMessage { get; }
    }
}
