// Stand-in for UnityEngine.AudioSource (Unity engine): keeps the playback state and plays each clip for its length in unscaled game time; no sound.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private AudioClip clipValue;
        private float volumeValue = 1f;
        private float pitchValue = 1f;
        private bool playing;
        private bool paused;
        private bool scheduled;
        private double scheduledStartTime;
        private double playbackPosition;
        private int lastStartFrame = -1;
        private bool hadClipBeforeAwake;
        private bool seenLive;

        static AudioSource()
        {
            EngineLoop.Updating += AdvanceLiveSources;
        }

        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                if (clipValue == value)
                {
                    return;
                }
                // Giving a source another clip stops what it was playing, as in Unity.
                clipValue = value;
                if (!awakened)
                {
                    hadClipBeforeAwake = value != null;
                }
                playing = false;
                scheduled = false;
                playbackPosition = 0;
            }
        }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return pitchValue; }
            set { pitchValue = Mathf.Clamp(value, -3f, 3f); }
        }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        // True from Play()/PlayScheduled() (even before the scheduled start) until the clip ends or Stop(); false while paused.
        public bool isPlaying
        {
            get { return !paused && playing; }
        }

        public float time
        {
            get { return (float)playbackPosition; }
            set { playbackPosition = Math.Clamp(value, 0f, clipValue != null ? clipValue.length : 0f); }
        }

        public int timeSamples
        {
            get { return clipValue != null ? (int)(playbackPosition * clipValue.frequency) : 0; }
            set { playbackPosition = clipValue != null && clipValue.frequency > 0 ? Math.Clamp(value, 0, clipValue.samples) / (double)clipValue.frequency : 0; }
        }

        public void Play()
        {
            if (clipValue == null)
            {
                return;
            }
            if (playing && !scheduled)
            {
                playbackPosition = 0;
            }
            playing = true;
            paused = false;
            scheduled = false;
            lastStartFrame = Time.frameCount;
        }

        public void PlayScheduled(double time)
        {
            if (clipValue == null)
            {
                return;
            }
            if (playing && !scheduled)
            {
                playbackPosition = 0;
            }
            playing = true;
            paused = false;
            scheduled = true;
            scheduledStartTime = time;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            scheduled = false;
            playbackPosition = 0;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        internal override void OnCloned(Component source)
        {
            playing = false;
            paused = false;
            scheduled = false;
            playbackPosition = 0;
            hadClipBeforeAwake = clipValue != null;
            seenLive = false;
        }

        private static void AdvanceLiveSources()
        {
            foreach (AudioSource source in EngineLoop.LiveComponents<AudioSource>().ToList())
            {
                source.Advance(Time.unscaledDeltaTime);
            }
        }

        private void Advance(double deltaTime)
        {
            // playOnAwake plays the clip a source had when it awoke (built in a scene or cloned), from its first frame alive;
            // a source added by code awakes without a clip and stays silent, as in Unity.
            if (!seenLive)
            {
                seenLive = true;
                if (playOnAwake && hadClipBeforeAwake && !playing)
                {
                    Play();
                }
            }
            if (paused)
            {
                return;
            }
            // Sound started during this frame has not played yet.
            int frame = Time.frameCount;
            double played = deltaTime * pitchValue;

            if (!playing || clipValue == null)
            {
                return;
            }
            if (scheduled)
            {
                double now = AudioSettings.dspTime;
                if (now < scheduledStartTime)
                {
                    return;
                }
                scheduled = false;
                playbackPosition += (now - scheduledStartTime) * pitchValue;
            }
            else if (lastStartFrame != frame)
            {
                playbackPosition += played;
            }

            float length = clipValue.length;
            if (playbackPosition < length)
            {
                return;
            }
            if (loop && length > 0f)
            {
                playbackPosition %= length;
            }
            else
            {
                playing = false;
                playbackPosition = 0;
            }
        }
    }
}
