// Stand-in for SonicBloom.Koreo's callback delegates, DeltaSlice and EventIDAttribute (Koreographer asset).
using System;
using UnityEngine;

namespace SonicBloom.Koreo
{
    public delegate void KoreographyEventCallback(KoreographyEvent koreoEvent);

    public delegate void KoreographyEventCallbackWithTime(KoreographyEvent koreoEvent, int sampleTime, int sampleDelta,
        DeltaSlice deltaSlice);

    // The part of this frame's sample advance a callback covers, as fractions of the whole advance.
    public struct DeltaSlice
    {
        public float deltaOffset;
        public float deltaLength;
    }

    // Marks a string field as holding a Koreography track's event ID.
    [AttributeUsage(AttributeTargets.Field)]
    public class EventIDAttribute : PropertyAttribute
    {
    }
}
