// Stand-in for SonicBloom.Koreo.Koreographer (Koreographer asset): fires registered callbacks as the playing music passes loaded events.
using System.Collections.Generic;
using UnityEngine;

namespace SonicBloom.Koreo
{
    public class Koreographer : MonoBehaviour
    {
        private readonly List<Koreography> loadedKoreographies = new List<Koreography>();
        private readonly Dictionary<string, List<KoreographyEventCallback>> callbacks =
            new Dictionary<string, List<KoreographyEventCallback>>();
        private readonly Dictionary<string, List<KoreographyEventCallbackWithTime>> callbacksWithTime =
            new Dictionary<string, List<KoreographyEventCallbackWithTime>>();

        static Koreographer()
        {
            EngineLoop.Resetting += () => Instance = null;
        }

        public static Koreographer Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnEnable()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void LoadKoreography(Koreography koreography)
        {
            if (koreography != null && !loadedKoreographies.Contains(koreography))
            {
                loadedKoreographies.Add(koreography);
            }
        }

        public void UnloadKoreography(Koreography koreography)
        {
            loadedKoreographies.Remove(koreography);
        }

        public void RegisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            if (eventID == null || callback == null)
            {
                return;
            }
            if (!callbacks.TryGetValue(eventID, out List<KoreographyEventCallback> list))
            {
                list = new List<KoreographyEventCallback>();
                callbacks[eventID] = list;
            }
            list.Add(callback);
        }

        public void RegisterForEventsWithTime(string eventID, KoreographyEventCallbackWithTime callback)
        {
            if (eventID == null || callback == null)
            {
                return;
            }
            if (!callbacksWithTime.TryGetValue(eventID, out List<KoreographyEventCallbackWithTime> list))
            {
                list = new List<KoreographyEventCallbackWithTime>();
                callbacksWithTime[eventID] = list;
            }
            list.Add(callback);
        }

        public void UnregisterForEvents(string eventID, KoreographyEventCallback callback)
        {
            if (eventID != null && callbacks.TryGetValue(eventID, out List<KoreographyEventCallback> list))
            {
                list.RemoveAll(registered => registered == callback);
            }
        }

        public void UnregisterForEvents(string eventID, KoreographyEventCallbackWithTime callback)
        {
            if (eventID != null && callbacksWithTime.TryGetValue(eventID, out List<KoreographyEventCallbackWithTime> list))
            {
                list.RemoveAll(registered => registered == callback);
            }
        }

        // Removes every callback whose method belongs to target.
        public void UnregisterForAllEvents(object target)
        {
            foreach (List<KoreographyEventCallback> list in callbacks.Values)
            {
                list.RemoveAll(registered => ReferenceEquals(registered.Target, target));
            }
            foreach (List<KoreographyEventCallbackWithTime> list in callbacksWithTime.Values)
            {
                list.RemoveAll(registered => ReferenceEquals(registered.Target, target));
            }
        }

        // Called by the music player: the playhead of clip moved over the samples (fromSample, toSample].
        // Events starting there fire both callback kinds; span events the playhead is still inside fire the timed ones.
        internal void ProcessKoreography(AudioClip clip, int fromSample, int toSample, DeltaSlice deltaSlice)
        {
            foreach (Koreography koreography in loadedKoreographies.ToArray())
            {
                if (!ReferenceEquals(koreography.SourceClip, clip))
                {
                    continue;
                }

                foreach (KoreographyTrack track in koreography.Tracks.ToArray())
                {
                    callbacks.TryGetValue(track.EventID, out List<KoreographyEventCallback> trackCallbacks);
                    callbacksWithTime.TryGetValue(track.EventID, out List<KoreographyEventCallbackWithTime> trackCallbacksWithTime);

                    foreach (KoreographyEvent koreographyEvent in track.Events.ToArray())
                    {
                        if (koreographyEvent.StartSample > toSample || !loadedKoreographies.Contains(koreography))
                        {
                            break;
                        }

                        bool starts = koreographyEvent.StartSample > fromSample;
                        if (starts && trackCallbacks != null)
                        {
                            foreach (KoreographyEventCallback callback in trackCallbacks.ToArray())
                            {
                                if (trackCallbacks.Contains(callback))
                                {
                                    callback(koreographyEvent);
                                }
                            }
                        }

                        if ((starts || koreographyEvent.EndSample > fromSample) && trackCallbacksWithTime != null)
                        {
                            foreach (KoreographyEventCallbackWithTime callback in trackCallbacksWithTime.ToArray())
                            {
                                if (trackCallbacksWithTime.Contains(callback))
                                {
                                    callback(koreographyEvent, toSample, toSample - fromSample, deltaSlice);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
