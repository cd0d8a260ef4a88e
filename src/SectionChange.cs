/*
 * Moves the player between two sections inside the same scene. The player walks out, a closing
 * transition plays, the sections are swapped, and an opening transition plays while the player
 * walks back in. OnTriggerEnter2D or a direct call to StartSectionChange begins the chain.
 * TransitionOutScreen, SetupTransitionInScreen, a delayed tween callback and TransitionInScreen
 * then run in that order, sharing the player and transition fields. Input stays in Default mode
 * and the player stays immortal until TransitionInScreen restores GamePlay mode.
 */
using System.Collections;
using DigitalRuby.Tween;
using ObveRio.Creator;
using ObveRio.Creator.ThirdPartyExtension;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    public class SectionChange : SGMonoBehaviour
    {
        [SerializeField] private LayerMask detectForAttackLayerMask;
        [SerializeField] private PixelPerfectBoxCollider2D limitCollider2D;
        
        [Header("Configuration")]
            
        [SerializeField] private Transform walkingOutPoint;
        [SerializeField] private float transitionOutTime;
        [SerializeField] private float waitTimeBeforeTransitionIn;
        [SerializeField] private Transform walkingInPoint;
        [SerializeField] private float transitionInTime;
        [SerializeField] private Transform walkingFinalPoint;
        
        [Header("Sections")]
        [SerializeField] private GameObject currentSection;
        [SerializeField] private GameObject nextSection;
        
        [Header("Music")]
            
        [SerializeField] private bool fadeOutMusic;
        [SerializeField] private bool fadeInMusic;
        [SerializeField] private float fadeInDuration;
        [SerializeField] private AudioConfiguration.GameMusicData musicData;
        [SerializeField] private Transform engineAudioPoint;

        private Player player;
        private GraphicInterface.Transition transition;

        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Same layer bit test as the trigger above: layer 8 passes only if bit 256 is set in
            // the mask.
            if ((detectForAttackLayerMask & (1 << collider.gameObject.layer)) ==
                0)
            {
                return;
            }

            StartSectionChange(collider.transform.parent.GetComponent<Player>());
        }

        /// <summary>
        /// Can be called without a trigger; the Player is passed in rather than looked up. Input
        /// moves to Default mode with a handler that ignores its data, and only TransitionInScreen
        /// switches it back.
        /// </summary>
        public void StartSectionChange(Player player)
        {
            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(InputConfiguration.InputGameMode
                .Default
                .ToString());
            GlobalSingleton<GameMaster>.Instance.InputController.CreateCallbackSection(inputData =>
            {
            });
            
            player.IsInmortal = true;
            
            this.player = player;
            
            this.player.StopAllMovement();
            this.player.ExternalInput(1f, 0f);
            limitCollider2D.Disable();
            
            StartCoroutine(TransitionOutScreen());
        }

        private System.Collections.IEnumerator TransitionOutScreen()
        {
            // The rightward input set in StartSectionChange drives the player here. If the player
            // already stands at or past walkingOutPoint, the loop ends on its first check.
            while (player.transform.position.x < walkingOutPoint.position.x)
            {
                yield return null;
            }
            
            player.FlipPlayer();
            player.StopAllMovement();
            
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomCloseTransition();

            // SetupTransitionInScreen runs when the closing transition's AutoPlay finishes after
            // transitionOutTime.
            transition.AutoPlay(transitionOutTime, SetupTransitionInScreen);
        }

        private void SetupTransitionInScreen()
        {
            currentSection.SetActive(false);
            nextSection.SetActive(true);

            // The player is moved to walkingInPoint, and FlipPlayer is called a second time, after
            // the call made at the exit point.
            player.transform.position = walkingInPoint.position;
            player.FlipPlayer();
            
            // This delay uses the same waitTimeBeforeTransitionIn as the music fade-out below, so
            // both are timed from the same moment.
            waitTimeBeforeTransitionIn.Delay(
                tween =>
                {
                    transition.Close();
                    transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();

                    // The completion lambda reads the transition field when it runs, so it closes
                    // the opening transition assigned just above, not the earlier closing one.
                    transition.AutoPlay(transitionInTime, () =>
                    {
                        transition.Close();
                    });

                    // Walking input resumes only once the opening transition has started.
                    // TransitionInScreen then stops the player at walkingFinalPoint.
                    player.ExternalInput(1f, 0f);
                    
                    StartCoroutine(TransitionInScreen());
                });

            if (fadeOutMusic)
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.FadeOutMusic(waitTimeBeforeTransitionIn, () =>
                {
                    // With fadeInMusic set, musicData starts at engineAudioPoint and fades in over
                    // fadeInDuration; otherwise the music is stopped after the fade-out.
                    // fadeInMusic has no effect when fadeOutMusic is false.
                    if (fadeInMusic)
                    {
                        GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMusic(musicData, engineAudioPoint, 
                            0,false);
                        GlobalSingleton<GameMaster>.Instance.AudioManager.FadeInMusic(fadeInDuration, null, true);
                    }
                    else
                    {
                        GlobalSingleton<GameMaster>.Instance.AudioManager.StopMusic();
                    }
                }, true);
            }
        }

        private IEnumerator TransitionInScreen()
        {
            while (player.transform.position.x < walkingFinalPoint.position.x)
            {
                yield return null;
            }
            
            // Ending order: stop the player, re-enable the limit collider, return input to
            // GamePlay mode and remove the callback section, then clear immortality.
            player.StopAllMovement();
            limitCollider2D.Enable();
            GlobalSingleton<GameMaster>.Instance.InputController.ChangeInputGameMode(InputConfiguration.InputGameMode
                .GamePlay
                .ToString());
            GlobalSingleton<GameMaster>.Instance.InputController.RemoveCallbackSection();
            player.IsInmortal = false;
        }
    }
}
