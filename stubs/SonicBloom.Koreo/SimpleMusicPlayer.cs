// Stand-in for SonicBloom.Koreo.Players.SimpleMusicPlayer (Koreographer asset): plays a Koreography's clip and reports its playhead to the Koreographer.
using UnityEngine;

namespace SonicBloom.Koreo.Players
{
    public class SimpleMusicPlayer : MonoBehaviour
    {
        private AudioSource audioSource;
        private Koreography koreography;
        // The last sample whose events have fired.
        private int lastSample = -1;

        public bool IsPlaying
        {
            get { return audioSource != null && audioSource.isPlaying; }
        }

        private void Awake()
        {
            FindAudioSource();
        }

        // Unloads the previous song from the Koreographer, loads this one and puts its clip on the AudioSource.
        public void LoadSong(Koreography koreography, int startSampleTime = 0, bool autoPlay = true)
        {
            FindAudioSource();
            Koreographer koreographer = Koreographer.Instance;
            if (this.koreography != null && koreographer != null)
            {
                koreographer.UnloadKoreography(this.koreography);
            }

            this.koreography = koreography;
            audioSource.Stop();
            if (koreography == null)
            {
                audioSource.clip = null;
                lastSample = -1;
                return;
            }

            if (koreographer != null)
            {
                koreographer.LoadKoreography(koreography);
            }
            audioSource.clip = koreography.SourceClip;
            audioSource.timeSamples = startSampleTime;
            lastSample = startSampleTime - 1;
            if (autoPlay)
            {
                audioSource.Play();
            }
        }

        public void Stop()
        {
            if (audioSource == null)
            {
                return;
            }
            audioSource.Stop();
            lastSample = -1;
        }

        // After the AudioSource has advanced this frame (EngineLoop.Updating), report the samples it played.
        private void LateUpdate()
        {
            if (koreography == null || audioSource == null)
            {
                return;
            }
            AudioClip clip = audioSource.clip;
            if (clip == null || clip != koreography.SourceClip)
            {
                return;
            }

            int current = audioSource.timeSamples;
            int frameSamples = Mathf.CeilToInt(Time.unscaledDeltaTime * clip.frequency * Mathf.Abs(audioSource.pitch));

            if (!audioSource.isPlaying)
            {
                // Paused keeps the playhead; an end or a stop moves it back to the start.
                if (current != lastSample)
                {
                    if (clip.samples - lastSample <= frameSamples + 1)
                    {
                        Report(clip, lastSample, clip.samples, new DeltaSlice { deltaOffset = 0f, deltaLength = 1f });
                    }
                    lastSample = current - 1;
                }
                return;
            }

            int wrappedSamples = 0;
            if (current < lastSample)
            {
                if (audioSource.loop)
                {
                    // The loop wrapped: first the song's tail, then its start.
                    wrappedSamples = clip.samples - lastSample;
                    float tailLength = wrappedSamples / (float)(wrappedSamples + current + 1);
                    Report(clip, lastSample, clip.samples, new DeltaSlice { deltaOffset = 0f, deltaLength = tailLength });
                }
                lastSample = -1;
            }

            // Nothing has played while the playhead still sits on the sample it starts from (e.g. a scheduled start).
            if (current <= lastSample + 1)
            {
                return;
            }

            int advance = current - lastSample;
            float offset = wrappedSamples / (float)(wrappedSamples + advance);
            Report(clip, lastSample, current, new DeltaSlice { deltaOffset = offset, deltaLength = 1f - offset });
            lastSample = current;
        }

        private void Report(AudioClip clip, int fromSample, int toSample, DeltaSlice deltaSlice)
        {
            Koreographer koreographer = Koreographer.Instance;
            if (koreographer != null)
            {
                koreographer.ProcessKoreography(clip, fromSample, toSample, deltaSlice);
            }
        }

        private void FindAudioSource()
        {
            if (audioSource != null)
            {
                return;
            }
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
    }
}
