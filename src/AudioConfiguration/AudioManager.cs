/*
 * Routes the game's music, background ambience and sound effects through Unity audio sources,
 * mixer parameters and the Koreographer. Music uses two player and channel pairs: a single track
 * plays on the first pair, while an intro plays on the first and its body is scheduled on the
 * second at the DSP time the intro clip ends. During an intro, the body koreography is held out of
 * the Koreographer until an end-of-intro Koreography event loads it back. Sound effects take the
 * first idle source from a pool and are dropped when none is free, and background sound uses one
 * source. InitializeService must run before InitializeForScene or the GameMusicData PlayMusic,
 * because it sets the intro event id that they compare, and InitializeForScene clears all channels
 * and intro state between scenes.
 */
using System;
using System.Collections.Generic;
using SonicBloom.Koreo;
using SonicBloom.Koreo.Players;
using ObveRio.Creator;
using ObveRio.Creator.AudioConfiguration;
using ObveRio.Creator.Extensions;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.Audio;

namespace ObveRio.LinkedMask.AudioConfiguration
{
    /// <summary>
    ///     Wrapper around Koreographer library
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public class AudioManager : AudioService<Koreography, AudioClip, AudioClip>
    {
        #region Fields

        /// <summary>
        /// Only the audioMixer of each mixer group is used. SetMasterVolume, SetMusicVolume and
        /// SetSoundVolume each write one exposed float parameter, named in those methods, on that
        /// mixer.
        /// </summary>
        [Header("Channels")]
        [Title("Mixers")]
        [SerializeField]
        private AudioMixerGroup masterMixerGroup;

        [SerializeField] private AudioMixerGroup musicMixerGroup;
        [SerializeField] private AudioMixerGroup soundMixerGroup;

        /// <summary>
        /// Only activated in InitializeService. Event registration, loading and unloading go
        /// through Koreographer.Instance rather than through this reference.
        /// </summary>
        [Title("Music")]
        [SerializeField]
        private Koreographer koreographer;

        /// <summary>
        /// Pair 1 (musicPlayer1 with musicChannel1) carries a lone track or an intro. Pair 2
        /// carries only the body that follows an intro. PlayMusic clears pair 2 when no intro is
        /// used.
        /// </summary>
        [SerializeField] private SimpleMusicPlayer musicPlayer1;
        [SerializeField] private SimpleMusicPlayer musicPlayer2;
        [SerializeField] private AudioSource musicChannel1;
        [SerializeField] private AudioSource musicChannel2;

        [Title("Background Sound")]
        [SerializeField]
        private AudioSource backgroundSoundChannel1;

        /// <summary>
        /// Pool of one-shot sources for PlaySound, which claims the first one that is not playing.
        /// The pool's size is the most sound effects that can sound at once.
        /// </summary>
        [Title("Sound")]
        [SerializeField]
        private List<AudioSource> soundChannels;

        [Header("Clips")]
        [SerializeField]
        private GameSoundData gameSoundData;

        /// <summary>
        /// Koreography event id currently registered with Koreographer.Instance for
        /// LoadBodyKoreographerEventHandler. string.Empty marks that none is registered. It must
        /// not be null, because UnRegisterIntroEvent calls Equals on it.
        /// </summary>
        private string currentEndOfIntroEventId;
        /// <summary>
        /// Body koreography of the latest intro-and-body track. It is kept so the end-of-intro
        /// handler can load it into the Koreographer and InitializeForScene can unload it. It is
        /// null until PlayMusicWithIntro first runs.
        /// </summary>
        private Koreography bodyTemporalKoreography;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Activates the Koreographer's GameObject and copies the background and sound clip lists
        /// from gameSoundData into the backgroundSoundAudioClips and soundAudioClips members. It
        /// also resets the intro state to empty and null, which later string comparisons depend on.
        /// </summary>
        protected override void InitializeService()
        {
            koreographer.gameObject.SetActive(true);

            backgroundSoundAudioClips = gameSoundData.GetBackgroundSoundAudioClips();
            soundAudioClips = gameSoundData.GetSoundAudioClips();

            currentEndOfIntroEventId = string.Empty;
            bodyTemporalKoreography = null;
        }

        /// <summary>
        /// Returns the manager to silence for a new scene. The intro event is unregistered and the
        /// body koreography unloaded before anything stops, so a late end-of-intro event cannot
        /// load the body again. Songs and clips are cleared so no earlier track or effect stays
        /// assigned.
        /// </summary>
        public void InitializeForScene()
        {
            UnRegisterIntroEvent();
            UnLoadBodyKoreographerEventHandler();
            StopMusic();
            musicPlayer1.LoadSong(null);
            musicChannel1.clip = null;
            musicPlayer2.LoadSong(null);
            musicChannel2.clip = null;
            StopAllSoundEffects();
            // PlaySound assigns a clip and calls Play without touching loop. A pool source left
            // looping would therefore never report idle and would stay claimed, so loop and
            // playOnAwake are forced off here.
            soundChannels.ForEach(soundChannel =>
            {
                soundChannel.playOnAwake = false;
                soundChannel.loop = false;
            });
            StopBackgroundSound();
            backgroundSoundChannel1.clip = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the exposed MasterVolume parameter from a 0 to 1 factor, converted to decibels by
        /// GetLinearVolumeProgression.
        /// </summary>
        public void SetMasterVolume(float volumeFactor)
        {
            masterMixerGroup.audioMixer.SetFloat(
                "MasterVolume",
                GetLinearVolumeProgression(volumeFactor));
        }

        /// <summary>
        /// Maps a 0 to 1 factor to decibels. Mathf.Lerp clamps the factor, so the amplitude stays
        /// between 0.0001 and 1, and 20·log10 of it gives −80 dB to 0 dB. Example: 0 gives 0.0001,
        /// which is −80 dB. 0.5 gives about 0.50005, which is about −6.02 dB. 1 gives 1, which is 0
        /// dB. The 0.0001 floor keeps Log10 away from zero, where it would give negative infinity.
        /// </summary>
        private float GetLinearVolumeProgression(float volumeFactor)
        {
            var volume = Mathf.Lerp(0.0001f, 1f, volumeFactor);
            var dB = Mathf.Log10(volume) * 20f;
            return dB;
        }

        /// <summary>
        /// Plays one koreographed track on pair 1 with no intro. Any running music is stopped first
        /// so the two channels never overlap.
        /// </summary>
        protected override void PlayMusic(Koreography koreography, bool loop)
        {
            StopMusic();

            // Reading AudioSettings.dspTime puts the start on the same audio clock that
            // PlayMusicWithIntro uses to schedule a body.
            var dspTime = AudioSettings.dspTime;

            // Loads the track at sample 0 with autoplay off, so the player does not start it by
            // itself. The PlayScheduled call on the paired channel is what starts playback.
            musicPlayer1.LoadSong(koreography, 0, false);
            musicChannel1.loop = loop;
            musicChannel1.volume = 1f;
            musicChannel1.PlayScheduled(dspTime);

            // Clears pair 2 so a body left over from an earlier intro track cannot be resumed or
            // queried by IsMusicPlaying.
            musicPlayer2.LoadSong(null);
            musicChannel2.clip = null;
        }

        /// <summary>
        /// Plays a non-looping intro on pair 1 and schedules the body on pair 2 for the exact DSP
        /// time the intro clip ends, so the join is sample-timed rather than frame-timed. The
        /// caller must set currentEndOfIntroEventId first, because that id is the one registered
        /// here.
        /// </summary>
        protected override void PlayMusicWithIntro(Koreography introKoreography, Koreography bodyKoreography,
            bool loop = true)
        {
            StopMusic();

            var dspTime = AudioSettings.dspTime;

            musicPlayer1.LoadSong(introKoreography, 0, false);
            // The intro never loops, whatever loop says. Only the body honours it, so the intro
            // plays once and hands over to the body.
            musicChannel1.loop = false;
            musicChannel1.volume = 1f;
            musicChannel1.PlayScheduled(dspTime);

            bodyTemporalKoreography = bodyKoreography;
            musicPlayer2.LoadSong(bodyTemporalKoreography, 0, false);
            musicChannel2.loop = loop;
            musicChannel2.volume = 1f;
            // Body start is the shared DSP start plus the intro clip's length in seconds. Example:
            // dspTime 100.0 and an intro 12.5 s long give a body start at 112.5, when the intro's
            // last sample ends.
            musicChannel2.PlayScheduled(dspTime + introKoreography.SourceClip.length);

            // When the intro's koreography fires the end-of-intro event,
            // LoadBodyKoreographerEventHandler loads the body koreography into the Koreographer.
            Koreographer.Instance.RegisterForEvents(currentEndOfIntroEventId,
                LoadBodyKoreographerEventHandler);
            // The body koreography is unloaded right after musicPlayer2 loaded it. Between this
            // point and the end-of-intro event, the Koreographer therefore does not hold it.
            UnLoadBodyKoreographerEventHandler();
        }

        /// <summary>
        /// Ignores the event payload. It loads the stored body koreography whenever the registered
        /// event fires and does nothing while no body has been stored.
        /// </summary>
        private void LoadBodyKoreographerEventHandler(KoreographyEvent koreographyEvent)
        {
            if (bodyTemporalKoreography == null) return;
            Koreographer.Instance.LoadKoreography(bodyTemporalKoreography);
        }

        /// <summary>
        /// Unloads the stored body koreography from Koreographer.Instance and does nothing when
        /// none is stored. PlayMusicWithIntro and InitializeForScene call it.
        /// </summary>
        private void UnLoadBodyKoreographerEventHandler()
        {
            if (bodyTemporalKoreography == null)
            {
                return;
            }

            Koreographer.Instance.UnloadKoreography(bodyTemporalKoreography);
        }

        /// <summary>
        /// Removes the end-of-intro registration and resets the id to empty, so repeated calls, or
        /// calls when no intro was used, do nothing.
        /// </summary>
        private void UnRegisterIntroEvent()
        {
            if (currentEndOfIntroEventId.Equals(string.Empty))
            {
                return;
            }

            Koreographer.Instance.UnregisterForEvents(
                currentEndOfIntroEventId,
                LoadBodyKoreographerEventHandler);

            currentEndOfIntroEventId = string.Empty;
        }

        /// <summary>
        /// Sets the exposed MusicVolume parameter, using the same 0 to 1 factor to decibel mapping
        /// as the master volume.
        /// </summary>
        public void SetMusicVolume(float volumeFactor)
        {
            musicMixerGroup.audioMixer.SetFloat(
                "MusicVolume",
                GetLinearVolumeProgression(volumeFactor));
        }

        /// <summary>
        /// Plays the musical option at index option of gameMusicData. The intro path runs when the
        /// option uses an intro and forcePlayBody is false, for example when music should resume
        /// straight into the body. The work is handed to the overloads that take song names and
        /// audioPoint.
        /// </summary>
        public void PlayMusic(
            GameMusicData gameMusicData,
            Transform audioPoint,
            int option = 0,
            bool forcePlayBody = false)
        {
            // The previous registration is removed before the id is overwritten below. Otherwise
            // it would stay registered with no record left to unregister it.
            UnRegisterIntroEvent();

            var musicalOption = gameMusicData.MusicalOptions[option];

            // The new id must be stored before PlayMusicWithIntro, because that method registers
            // whatever currentEndOfIntroEventId holds at that moment.
            if (musicalOption.UseIntro && !forcePlayBody)
            {
                currentEndOfIntroEventId = musicalOption.EndOfIntroEventID;
                PlayMusicWithIntro(
                    musicalOption.Intro,
                    musicalOption.Body,
                    musicalOption.IntroSongName,
                    musicalOption.BodySongName,
                    audioPoint,
                    musicalOption.LoopBody);
            }
            else
            {
                // On this path the id stays empty, so the next UnRegisterIntroEvent does nothing.
                PlayMusic(
                    musicalOption.Body,
                    musicalOption.BodySongName,
                    audioPoint,
                    musicalOption.LoopBody);
            }
        }

        /// <summary>
        /// Fades in every music channel that is playing. onComplete is attached to exactly one
        /// fade, or invoked at once if nothing plays, so the caller is notified once.
        /// </summary>
        public void FadeInMusic(float duration, Action onComplete = null, bool forceFromZero = true)
        {
            if (musicChannel1.isPlaying)
            {
                FadeIn(
                    musicChannel1,
                    duration,
                    onComplete,
                    forceFromZero);
            }

            if (musicChannel2.isPlaying)
            {
                // When both channels play, the callback rides on channel 1's fade and channel 2
                // gets null. Both fades share the same duration, so they end together.
                FadeIn(
                    musicChannel2,
                    duration,
                    musicChannel1.isPlaying ? null : onComplete,
                    forceFromZero);
            }

            // With no channel playing there is no fade to finish, so the callback runs immediately
            // rather than never.
            if (!musicChannel1.isPlaying && !musicChannel2.isPlaying)
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Mirrors FadeInMusic with fade-outs. forceFromOne is passed through to each FadeOut, and
        /// onComplete likewise reaches exactly one fade, or is invoked at once when no channel is
        /// playing.
        /// </summary>
        public void FadeOutMusic(float duration, Action onComplete = null, bool forceFromOne = true)
        {
            if (musicChannel1.isPlaying)
            {
                FadeOut(
                    musicChannel1,
                    duration,
                    onComplete,
                    forceFromOne);
            }

            if (musicChannel2.isPlaying)
            {
                FadeOut(
                    musicChannel2,
                    duration,
                    musicChannel1.isPlaying ? null : onComplete,
                    forceFromOne);
            }

            if (!musicChannel1.isPlaying && !musicChannel2.isPlaying)
            {
                onComplete?.Invoke();
            }
        }

        /// <summary>
        /// Stops both Koreographer players and both audio channels, each only when it reports
        /// playing. Loaded songs and clips stay assigned, so InitializeForScene clears them
        /// separately.
        /// </summary>
        public override void StopMusic()
        {
            if (musicPlayer1.IsPlaying)
            {
                musicPlayer1.Stop();
            }

            if (musicPlayer2.IsPlaying)
            {
                musicPlayer2.Stop();
            }

            if (musicChannel1.isPlaying)
            {
                musicChannel1.Stop();
            }

            if (musicChannel2.isPlaying)
            {
                musicChannel2.Stop();
            }
        }

        /// <summary>
        /// Reports true if any of the two players or two channels reports playing.
        /// </summary>
        public bool IsMusicPlaying()
        {
            return musicPlayer1.IsPlaying ||
                   musicPlayer2.IsPlaying ||
                   musicChannel1.isPlaying ||
                   musicChannel2.isPlaying;
        }

        /// <summary>
        /// Uses the single background source. A new call replaces whatever clip was playing there
        /// instead of layering a second one.
        /// </summary>
        protected override void PlayBackgroundSound(AudioClip audioClip, bool loop)
        {
            backgroundSoundChannel1.clip = audioClip;
            backgroundSoundChannel1.loop = loop;
            backgroundSoundChannel1.Play();
        }

        public override void StopBackgroundSound()
        {
            backgroundSoundChannel1.Stop();
        }

        /// <summary>
        /// Plays the title-screen wind through the name-based overload, passing the enum member's
        /// name and loop set to false, so the sound plays once.
        /// </summary>
        public void PlayTitleScreenWindBackgroundSound(Transform audioPoint)
        {
            PlayBackgroundSound(
                BackgroundSound.TitleScreenWind.ToString(),
                audioPoint,
                false);
        }

        /// <summary>
        /// First-fit pool. Sources are scanned in list order, and the first one not playing
        /// receives the clip and returns. If every source is busy, the clip is dropped, and a
        /// message with its name goes to L.Method. An empty list drops every call.
        /// </summary>
        protected override void PlaySound(AudioClip audioClip)
        {
            foreach (var soundChannel in soundChannels)
            {
                // AudioSource.isPlaying is false for a paused source. After PauseAllSoundEffects,
                // a paused source can be claimed here and its clip replaced.
                if (soundChannel.isPlaying) continue;

                soundChannel.clip = audioClip;
                soundChannel.Play();
                return;
            }

            L.Method($"{audioClip.name}: Has been culled.");
        }

        /// <summary>
        /// Stops every pool source and clears its clip, so nothing resumes from an earlier clip.
        /// </summary>
        public void StopAllSoundEffects()
        {
            foreach (var soundChannel in soundChannels)
            {
                soundChannel.Stop();
                soundChannel.clip = null;
            }
        }

        /// <summary>
        /// Pauses every source in the pool, including idle ones. ResumeAllSoundEffects reverses
        /// this with UnPause.
        /// </summary>
        public void PauseAllSoundEffects()
        {
            foreach (var soundChannel in soundChannels)
            {
                soundChannel.Pause();
            }
        }

        /// <summary>
        /// Unpauses every source in the pool. Sources whose clip was replaced while paused continue
        /// with the new clip.
        /// </summary>
        public void ResumeAllSoundEffects()
        {
            foreach (var soundChannel in soundChannels)
            {
                soundChannel.UnPause();
            }
        }

        /// <summary>
        /// Sets the exposed SoundVolume parameter through the same 0 to 1 factor to decibel
        /// mapping.
        /// </summary>
        public void SetSoundVolume(float volumeFactor)
        {
            soundMixerGroup.audioMixer.SetFloat(
                "SoundVolume",
                GetLinearVolumeProgression(volumeFactor));
        }

        /// <summary>
        /// Each named Play method passes a Sound member's name, from enum ToString, and the
        /// Transform to the name-based PlaySound overload. Renaming a Sound member therefore
        /// changes the string that overload receives.
        /// </summary>
        public void PlayPressLetsGoSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PressLetsGo.ToString(),
                audioPoint);
        }

        public void PlayTitleScreenOptionSelectedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.TitleScreenOptionSelected.ToString(),
                audioPoint);
        }

        public void PlayStageSelectScreenOptionSelectedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.StageSelectScreenOptionSelected.ToString(),
                audioPoint);
        }

        public void PlayPressStageSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PressStage.ToString(),
                audioPoint);
        }

        public void PlayStageCannotBePressedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.StageCannotBePressed.ToString(),
                audioPoint);
        }

        public void PlayOptionSelectedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OptionSelected.ToString(),
                audioPoint);
        }

        public void PlayOptionPressedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OptionPressed.ToString(),
                audioPoint);
        }

        public void PlayOptionCannotBePressedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OptionCannotBePressed.ToString(),
                audioPoint);
        }

        public void PlayTextDialogOpenSound(Transform audioPoint)
        {
            PlaySound(
                Sound.TextDialogOpen.ToString(),
                audioPoint);
        }

        public void PlayTextDialogCloseSound(Transform audioPoint)
        {
            PlaySound(
                Sound.TextDialogClose.ToString(),
                audioPoint);
        }

        /// <summary>
        /// Maps each listed talking character to its voice sound, one PlaySound per call.
        /// </summary>
        public void PlayStartTalkingSound(TestTalkingCharacter talkingCharacter, Transform audioPoint)
        {
            switch (talkingCharacter)
            {
                case TestTalkingCharacter.MugshotPlayer:

                    PlaySound(
                        Sound.PlayerTalking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotFire:

                    PlaySound(
                        Sound.Tower1Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotElectric:

                    PlaySound(
                        Sound.Tower2Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotGround:

                    PlaySound(
                        Sound.Tower3Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotWind:

                    PlaySound(
                        Sound.Tower4Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotIce:

                    PlaySound(
                        Sound.Tower5Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotBotanic:

                    PlaySound(
                        Sound.Tower6Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotGuardian1:

                    PlaySound(
                        Sound.Guardian1Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotGuardian2:

                    PlaySound(
                        Sound.Guardian2Talking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotPeoplesChamp:

                    PlaySound(
                        Sound.PeoplesChampTalking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotPrimals:

                    PlaySound(
                        Sound.PrimalsTalking.ToString(),
                        audioPoint);

                    break;

                case TestTalkingCharacter.MugshotVoiceOnly:

                    PlaySound(
                        Sound.VoiceOnlyTalking.ToString(),
                        audioPoint);

                    break;

                default:

                    // Any TestTalkingCharacter value with no case above, such as an undefined
                    // value cast from an int, throws instead of playing nothing.
                    throw new ArgumentOutOfRangeException(nameof(talkingCharacter), talkingCharacter, null);
            }
        }

        public void PlayTextVoiceTypingSound(Transform audioPoint)
        {
            PlaySound(
                Sound.TextVoiceTyping.ToString(),
                audioPoint);
        }

        public void PlayHealthRecoverySound(Transform audioPoint)
        {
            PlaySound(
                Sound.HealthRecovery.ToString(),
                audioPoint);
        }

        public void PlayMaskEquippedTailSound(Transform audioPoint)
        {
            PlaySound(
                Sound.MaskEquippedTail.ToString(),
                audioPoint);
        }

        public void PlayStaminaFullSound(Transform audioPoint)
        {
            PlaySound(
                Sound.StaminaFull.ToString(),
                audioPoint);
        }

        public void PlayHealthUpgradeSound(Transform audioPoint)
        {
            PlaySound(
                Sound.HealthUpgrade.ToString(),
                audioPoint);
        }

        public void PlayRaidingSound(Transform audioPoint)
        {
            PlaySound(
                Sound.Raiding.ToString(),
                audioPoint);
        }

        public void PlayDeathEffectSound(Transform audioPoint)
        {
            PlaySound(
                Sound.DeathEffect.ToString(),
                audioPoint);
        }

        public void PlayPoiseShineEffectSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PoiseShineEffect.ToString(),
                audioPoint);
        }

        public void PlayPlayerGroundedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlayerGrounded.ToString(),
                audioPoint);
        }

        /// <summary>
        /// Picks one of two jump variants on each call, chosen by SGRandom.Bool(), so repeated
        /// jumps do not always play the same clip.
        /// </summary>
        public void PlayPlayerJumpSound(Transform audioPoint)
        {
            PlaySound(
                SGRandom.Bool()
                    ? Sound.PlayerJumpA.ToString()
                    : Sound.PlayerJumpB.ToString(),
                audioPoint);
        }

        public void PlayPlayerSpinSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlayerSpin.ToString(),
                audioPoint);
        }

        public void PlayPlayerBlinkSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlayerBlink.ToString(),
                audioPoint);
        }

        public void PlayPlayerHitCeilingSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlayerHitCeiling.ToString(),
                audioPoint);
        }

        public void PlayOrbAttackSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OrbAttack.ToString(),
                audioPoint);
        }

        public void PlayButtonUseSound(Transform audioPoint)
        {
            PlaySound(
                Sound.ButtonUse.ToString(),
                audioPoint);
        }

        /// <summary>
        /// Like every pool sound, this plays once per call, because InitializeForScene turns loop
        /// off on pool sources. Continuous movement audio needs repeated calls.
        /// </summary>
        public void PlayElevatorChainMovementSound(Transform audioPoint)
        {
            PlaySound(
                Sound.ElevatorChainMovement.ToString(),
                audioPoint);
        }

        public void PlayElevatorReachPositionSound(Transform audioPoint)
        {
            PlaySound(
                Sound.ElevatorReachPosition.ToString(),
                audioPoint);
        }

        public void PlayTrampolineBounceSound(Transform audioPoint)
        {
            PlaySound(
                Sound.TrampolineBounce.ToString(),
                audioPoint);
        }

        public void PlaySpinBallHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinBallHit.ToString(),
                audioPoint);
        }

        public void PlayDoorOpenedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.DoorOpened.ToString(),
                audioPoint);
        }

        public void PlayDoorClosedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.DoorClosed.ToString(),
                audioPoint);
        }

        public void PlayRaidStartSound(Transform audioPoint)
        {
            PlaySound(
                Sound.RaidStart.ToString(),
                audioPoint);
        }

        public void PlayRaidCoreSound(Transform audioPoint)
        {
            PlaySound(
                Sound.RaidCore.ToString(),
                audioPoint);
        }

        public void PlayRaidEndSound(Transform audioPoint)
        {
            PlaySound(
                Sound.RaidEnd.ToString(),
                audioPoint);
        }

        public void PlayKaizoBlockSound(Transform audioPoint)
        {
            PlaySound(
                Sound.KaizoBlock.ToString(),
                audioPoint);
        }

        public void PlayOnBlockHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OnBlockHit.ToString(),
                audioPoint);
        }

        public void PlayOffBlockHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.OffBlockHit.ToString(),
                audioPoint);
        }

        /// <summary>
        /// Goes through the same one-shot pool as other effects, so it is one of the sounds dropped
        /// when every source is busy.
        /// </summary>
        public void PlayElectricalLineIdleSound(Transform audioPoint)
        {
            PlaySound(
                Sound.ElectricalLineIdle.ToString(),
                audioPoint);
        }

        public void PlayPipeEnterSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PipeEnter.ToString(),
                audioPoint);
        }

        public void PlayExplosionSound(Transform audioPoint)
        {
            PlaySound(
                Sound.Explosion.ToString(),
                audioPoint);
        }

        public void PlayHealthRecoveryItemPickUpSound(Transform audioPoint)
        {
            PlaySound(
                Sound.HealthRecoveryItemPickUp.ToString(),
                audioPoint);
        }

        public void PlayCoinPickupSound(Transform audioPoint)
        {
            PlaySound(
                Sound.CoinPickup.ToString(),
                audioPoint);
        }

        public void PlayAllCoinsCollectedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.AllCoinsCollected.ToString(),
                audioPoint);
        }

        public void PlayVoiceBlockHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.VoiceBlockHit.ToString(),
                audioPoint);
        }

        /// <summary>
        /// Chooses between the two rock-hit variants with SGRandom.Bool(), the same way as the jump
        /// sound.
        /// </summary>
        public void PlayPropRockHitSound(Transform audioPoint)
        {
            PlaySound(
                SGRandom.Bool()
                    ? Sound.PropRockHitA.ToString()
                    : Sound.PropRockHitB.ToString(),
                audioPoint);
        }

        public void PlayPropRockDestroyedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PropRockDestroyed.ToString(),
                audioPoint);
        }

        public void PlayDoorTimerSound(Transform audioPoint)
        {
            PlaySound(
                Sound.DoorTimer.ToString(),
                audioPoint);
        }

        public void PlayHealthUpgradePickUpSound(Transform audioPoint)
        {
            PlaySound(
                Sound.HealthUpgradePickUp.ToString(),
                audioPoint);
        }

        public void PlayGirlSlimeJumpOnSound(Transform audioPoint)
        {
            PlaySound(
                Sound.GirlSlimeJumpOn.ToString(),
                audioPoint);
        }

        public void PlayGirlSlimeEnemySound(Transform audioPoint)
        {
            PlaySound(
                Sound.GirlSlimeEnemy.ToString(),
                audioPoint);
        }

        public void PlayWeaponHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.WeaponHit.ToString(),
                audioPoint);
        }

        public void PlayWeaponHitBlockedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.WeaponHitBlocked.ToString(),
                audioPoint);
        }

        public void PlayWeaponHitImmuneSound(Transform audioPoint)
        {
            PlaySound(
                Sound.WeaponHitImmune.ToString(),
                audioPoint);
        }

        public void PlayWeaponHitPropSound(Transform audioPoint)
        {
            PlaySound(
                Sound.WeaponHitProp.ToString(),
                audioPoint);
        }

        public void PlayFireTowerSwordAttackSound(Transform audioPoint)
        {
            PlaySound(
                Sound.FireTowerSwordAttack.ToString(),
                audioPoint);
        }

        public void PlayPlatformTurnOnSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlatformTurnOn.ToString(),
                audioPoint);
        }

        public void PlayPlatformTurnOffSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PlatformTurnOff.ToString(),
                audioPoint);
        }

        public void PlayLoosenMaskEventSound(Transform audioPoint)
        {
            PlaySound(
                Sound.LoosenMaskEvent.ToString(),
                audioPoint);
        }

        public void PlayDropMaskEventSound(Transform audioPoint)
        {
            PlaySound(
                Sound.DropMaskEvent.ToString(),
                audioPoint);
        }

        public void PlayGroundHitEventSound(Transform audioPoint)
        {
            PlaySound(
                Sound.GroundHitEvent.ToString(),
                audioPoint);
        }

        public void PlayMaskGroundHitEventSound(Transform audioPoint)
        {
            PlaySound(
                Sound.MaskGroundHitEvent.ToString(),
                audioPoint);
        }

        public void PlayBirdsEventSound(Transform audioPoint)
        {
            PlaySound(
                Sound.BirdsEvent.ToString(),
                audioPoint);
        }

        public void PlayBlockAppearsSound(Transform audioPoint)
        {
            PlaySound(
                Sound.BlockAppears.ToString(),
                audioPoint);
        }

        /// <summary>
        /// The ambient variant also uses the one-shot pool rather than the background source, so it
        /// does not replace the background clip.
        /// </summary>
        public void PlayElectricalLineIdleAmbientSound(Transform audioPoint)
        {
            PlaySound(
                Sound.ElectricalLineIdleAmbient.ToString(),
                audioPoint);
        }

        public void PlayPipeExitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.PipeExit.ToString(),
                audioPoint);
        }

        public void PlaySpinButtonSpinSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinButtonSpin.ToString(),
                audioPoint);
        }

        public void PlaySpinButtonDoorDragSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinButtonDoorDrag.ToString(),
                audioPoint);
        }

        public void PlaySpinButtonDoorClosedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinButtonDoorClosed.ToString(),
                audioPoint);
        }

        public void PlaySpinButtonFlashSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinButtonFlash.ToString(),
                audioPoint);
        }

        public void PlaySpinHitSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SpinHit.ToString(),
                audioPoint);
        }

        public void PlayAncientDoorParticlesSound(Transform audioPoint)
        {
            PlaySound(
                Sound.AncientDoorParticles.ToString(),
                audioPoint);
        }

        public void PlayAncientDoorSymbolSound(Transform audioPoint)
        {
            PlaySound(
                Sound.AncientDoorSymbol.ToString(),
                audioPoint);
        }

        public void PlayAncientDoorOpeningSound(Transform audioPoint)
        {
            PlaySound(
                Sound.AncientDoorOpening.ToString(),
                audioPoint);
        }

        public void PlayWakaMoleSpawnSound(Transform audioPoint)
        {
            PlaySound(
                Sound.WakaMoleSpawn.ToString(),
                audioPoint);
        }

        public void PlaySubTankPickUpSound(Transform audioPoint)
        {
            PlaySound(
                Sound.SubTankPickUp.ToString(),
                audioPoint);
        }

        public void PlayKaizoBossFightStartSound(Transform audioPoint)
        {
            PlaySound(
                Sound.KaizoBossFightStart.ToString(),
                audioPoint);
        }

        public void PlayStaminaEmptySound(Transform audioPoint)
        {
            PlaySound(
                Sound.StaminaEmpty.ToString(),
                audioPoint);
        }

        public void PlayCheckpointSound(Transform audioPoint)
        {
            PlaySound(
                Sound.Checkpoint.ToString(),
                audioPoint);
        }

        public void PlayCrusherActivatedSound(Transform audioPoint)
        {
            PlaySound(
                Sound.CrusherActivated.ToString(),
                audioPoint);
        }

        public void PlayCrusherEndingSound(Transform audioPoint)
        {
            PlaySound(
                Sound.CrusherEnding.ToString(),
                audioPoint);
        }

        public void PlayCrusherDeathSound(Transform audioPoint)
        {
            PlaySound(
                Sound.CrusherDeath.ToString(),
                audioPoint);
        }

        /// <summary>
        /// The ElectricKaizoBoss methods below all map to Sound members prefixed Boss2. The method
        /// names and the enum names differ, so search by the Boss2 name when tracing a clip.
        /// </summary>
        public void PlayElectricKaizoBossJump(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Jump.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossBackJump(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2BackJump.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossStartDrifting(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2StartDrifting.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossDrifting(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Drifting.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossAttack1Single(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Attack1Single.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossAttack1Double(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Attack1Double.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossAttack2(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Attack2.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossFallingAttack(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2FallingAttack.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossTargetMarked(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2TargetMarked.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossTargetMarkedHit(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2TargetMarkedHit.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossAttackCinematicCharging(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2AttackCinematicCharging.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossAttackCinematicHitting(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2AttackCinematicHitting.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossChargingFinalAttack(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2ChargingFinalAttack.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossFinalAttackReleased(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2FinalAttackReleased.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossBlink(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2Blink.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossThunderAttackLong(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2ThunderAttackLong.ToString(),
                audioPoint);
        }

        public void PlayElectricKaizoBossThunderAttackShort(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2ThunderAttackShort.ToString(),
                audioPoint);
        }

        /// <summary>
        /// The last boss sound passes Boss2FinalThunder's name through the same pool path. Like the
        /// others, it is dropped when every pool source is busy.
        /// </summary>
        public void PlayElectricKaizoBossFinalThunder(Transform audioPoint)
        {
            PlaySound(
                Sound.Boss2FinalThunder.ToString(),
                audioPoint);
        }

        #endregion
    }

    /// <summary>
    /// Non-generic pairing of a BackgroundSound member with its clip. It is marked Serializable,
    /// and its constructor only hands both values to the Pair base.
    /// </summary>
    [Serializable]
    public class PairBackgroundSoundAudioClip : 
        Pair<BackgroundSound, AudioClip>
    {
        public PairBackgroundSoundAudioClip(
            BackgroundSound backgroundSound,
            AudioClip audioClip):
            base(backgroundSound, audioClip)
        {
        }
    }

    /// <summary>
    /// Non-generic pairing of a Sound member with its clip. It is marked Serializable, and its
    /// constructor only forwards both values to the Pair base.
    /// </summary>
    [Serializable]
    public class PairSoundAudioClip : 
        Pair<Sound, AudioClip>
    {
        public PairSoundAudioClip(
            Sound sound,
            AudioClip audioClip):
            base(sound, audioClip)
        {
        }
    }
}
