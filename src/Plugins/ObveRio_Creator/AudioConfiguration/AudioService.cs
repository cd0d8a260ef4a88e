using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObveRio.Creator.AudioConfiguration
{
    /// <summary>
    /// Base of the game's audio manager: plays music, background sounds and sounds by name through the clips the
    /// derived service registers, and fades audio sources. How a music, background sound or sound is played belongs to
    /// the derived service (it owns the channels).
    /// </summary>
    public abstract class AudioService<TMusic, TBackgroundSound, TSound> : SGMonoBehaviour
    {
        //**************************************************
        // FIELDS
        //**************************************************

        protected Dictionary<string, TBackgroundSound> backgroundSoundAudioClips = new Dictionary<string, TBackgroundSound>();

        protected Dictionary<string, TSound> soundAudioClips = new Dictionary<string, TSound>();

        private readonly Dictionary<AudioSource, Coroutine> fadeCoroutines = new Dictionary<AudioSource, Coroutine>();

        //**************************************************
        // METHODS
        //**************************************************

        public void Initialize()
        {
            InitializeService();
        }

        public abstract void StopMusic();

        public abstract void StopBackgroundSound();

        /// <summary>
        /// Sets up the derived service (clips, channels). Called by Initialize.
        /// </summary>
        protected abstract void InitializeService();

        protected abstract void PlayMusic(TMusic music, bool loop);

        protected abstract void PlayMusicWithIntro(TMusic introMusic, TMusic bodyMusic, bool loop = true);

        protected abstract void PlayBackgroundSound(TBackgroundSound backgroundSound, bool loop);

        protected abstract void PlaySound(TSound sound);

        protected void PlayMusic(TMusic music, string musicName, Transform audioPoint, bool loop)
        {
            PlayMusic(music, loop);
        }

        protected void PlayMusicWithIntro(TMusic introMusic, TMusic bodyMusic, string introMusicName, string bodyMusicName, Transform audioPoint, bool loop)
        {
            PlayMusicWithIntro(introMusic, bodyMusic, loop);
        }

        /// <summary>
        /// Plays the background sound registered under the name; a missing name is logged and skipped.
        /// </summary>
        protected void PlayBackgroundSound(string backgroundSoundName, Transform audioPoint, bool loop)
        {
            TBackgroundSound backgroundSound;
            if (!backgroundSoundAudioClips.TryGetValue(backgroundSoundName, out backgroundSound))
            {
                Debug.LogWarning("AudioService: no background sound registered as " + backgroundSoundName + ".");
                return;
            }

            PlayBackgroundSound(backgroundSound, loop);
        }

        /// <summary>
        /// Plays the sound registered under the name; a missing name is logged and skipped.
        /// </summary>
        protected void PlaySound(string soundName, Transform audioPoint)
        {
            TSound sound;
            if (!soundAudioClips.TryGetValue(soundName, out sound))
            {
                Debug.LogWarning("AudioService: no sound registered as " + soundName + ".");
                return;
            }

            PlaySound(sound);
        }

        /// <summary>
        /// Raises the source's volume to 1 over the duration (unscaled seconds), from 0 if forced, else from its
        /// current volume, then calls onComplete. Replaces a fade already running on that source.
        /// </summary>
        protected void FadeIn(AudioSource audioSource, float duration, Action onComplete, bool forceFromZero)
        {
            if (forceFromZero)
            {
                audioSource.volume = 0f;
            }

            StartFade(audioSource, 1f, duration, onComplete);
        }

        /// <summary>
        /// Lowers the source's volume to 0 over the duration (unscaled seconds), from 1 if forced, else from its
        /// current volume, then calls onComplete. Replaces a fade already running on that source.
        /// </summary>
        protected void FadeOut(AudioSource audioSource, float duration, Action onComplete, bool forceFromOne)
        {
            if (forceFromOne)
            {
                audioSource.volume = 1f;
            }

            StartFade(audioSource, 0f, duration, onComplete);
        }

        private void StartFade(AudioSource audioSource, float targetVolume, float duration, Action onComplete)
        {
            Coroutine runningFade;
            if (fadeCoroutines.TryGetValue(audioSource, out runningFade))
            {
                StopCoroutine(runningFade);
                fadeCoroutines.Remove(audioSource);
            }

            if (duration <= 0f)
            {
                audioSource.volume = targetVolume;
                onComplete?.Invoke();
                return;
            }

            fadeCoroutines[audioSource] = StartCoroutine(Fade(audioSource, targetVolume, duration, onComplete));
        }

        private IEnumerator Fade(AudioSource audioSource, float targetVolume, float duration, Action onComplete)
        {
            float startVolume = audioSource.volume;
            float elapsedTime = 0f;

            while (elapsedTime < duration)
            {
                yield return null;

                elapsedTime += Time.unscaledDeltaTime;
                audioSource.volume = Mathf.Lerp(startVolume, targetVolume, elapsedTime / duration);
            }

            fadeCoroutines.Remove(audioSource);
            onComplete?.Invoke();
        }
    }
}
