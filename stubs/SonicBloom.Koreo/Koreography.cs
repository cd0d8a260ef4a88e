// Stand-in for SonicBloom.Koreo.Koreography, KoreographyTrack and KoreographyEvent (Koreographer asset): timed events on a song's samples.
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo
{
    public class Koreography : ScriptableObject
    {
        [SerializeField] private AudioClip sourceClip;
        [SerializeField] private List<KoreographyTrack> tracks = new List<KoreographyTrack>();

        public AudioClip SourceClip
        {
            get { return sourceClip; }
            set { sourceClip = value; }
        }

        internal List<KoreographyTrack> Tracks
        {
            get { return tracks; }
        }

        // Stand-in only: builds the koreography in code (Unity authors it in the editor).
        public KoreographyTrack AddTrack(string eventID)
        {
            var track = new KoreographyTrack(eventID);
            tracks.Add(track);
            return track;
        }
    }

    public class KoreographyTrack
    {
        private readonly List<KoreographyEvent> events = new List<KoreographyEvent>();

        internal KoreographyTrack(string eventID)
        {
            EventID = eventID;
        }

        public string EventID { get; }

        // Ordered by StartSample.
        internal List<KoreographyEvent> Events
        {
            get { return events; }
        }

        // Stand-in only: adds an event, keeping the track ordered by start sample.
        public void AddEvent(KoreographyEvent koreographyEvent)
        {
            int index = events.FindLastIndex(other => other.StartSample <= koreographyEvent.StartSample);
            events.Insert(index + 1, koreographyEvent);
        }
    }

    // A one-off event when EndSample == StartSample, else a span; payloads are optional.
    public class KoreographyEvent
    {
        public int StartSample { get; set; }

        public int EndSample { get; set; }

        // Stand-in only: the int payload (null: none).
        public int? IntPayload { get; set; }

        // Stand-in only: the curve payload over the event's span, its time running 0..1 (null: none).
        public AnimationCurve CurvePayload { get; set; }

        public bool HasIntPayload()
        {
            return IntPayload.HasValue;
        }

        public int GetIntValue()
        {
            return IntPayload ?? 0;
        }

        public bool HasCurvePayload()
        {
            return CurvePayload != null;
        }

        public float GetValueOfCurveAtTime(int sampleTime)
        {
            return CurvePayload != null ? CurvePayload.Evaluate(GetEventDeltaAtSampleTime(sampleTime)) : 0f;
        }

        // Where sampleTime lies in [StartSample, EndSample], from 0 to 1.
        public float GetEventDeltaAtSampleTime(int sampleTime)
        {
            if (EndSample <= StartSample)
            {
                return sampleTime >= StartSample ? 1f : 0f;
            }
            return Mathf.Clamp01((sampleTime - StartSample) / (float)(EndSample - StartSample));
        }
    }
}
