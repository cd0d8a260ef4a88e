/*
 * Runs a boss fight as a resettable state. Initialize stores the boss and player, resets the state
 * and subscribes to their events. ActivateState then spawns the first attack. Every attack is
 * given SelectNextAttack as a callback, which schedules NextAttack after timeBetweenAttacks.
 * NextAttack either swaps in the cinematic or final attack or keeps asking the current attack for
 * a successor. When the boss dies while the player lives, time slows toward timeScaleAfterDeath,
 * and a fade to white after the death animation leads into the end cinematic. A player death stops
 * the slowdown and restores normal time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.LinkedMask.GraphicInterface;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Subclasses supply ResetBossFight, which runs last in ResetState, after the shared elements
    /// are restored and onReset has fired.
    /// </summary>
    public abstract class TestBossFightController : SGMonoBehaviour, IResettable
    {
        #region Events
        /// <summary>
        /// Raised from ResetState before ResetBossFight, so listeners see the shared state already
        /// reset.
        /// </summary>
        public event Action onReset;
        #endregion

        #region Inspector Variables
        [Header("Attacks")]
        [SerializeField] private TestBossAttack firstBossAttack;
        [SerializeField] private TestBossAttack cinematicAttack;
        [SerializeField] private TestBossAttack finalAttack;
        /// <summary>
        /// Delay passed to Invoke in SelectNextAttack, between an attack calling back and
        /// NextAttack running.
        /// </summary>
        [SerializeField] private float timeBetweenAttacks;

        [Header("Elements")]
        [SerializeField] protected List<SpriteAnimator> backgrounds;
        [SerializeField] private TestGearMaterialAnimator gear;
        [SerializeField] private List<GameObject> otherGameObjects;
        [SerializeField] protected TestPixelPerfectCamera2D mainCamera;
        [SerializeField] protected TestPixelPerfectCamera2DNumericBoundaries defaultCameraBoundery;

        [Header("Fight End Options")]
        [SerializeField, Positive] private float timeScaleAfterDeath;
        /// <summary>
        /// Largest change of Time.timeScale per frame in SlowDown; e.g. going from 1.0 toward 0.2
        /// at 0.1 per frame reaches the target after 8 frames.
        /// </summary>
        [SerializeField, Positive] private float timeScaleReductionPerFrame;
        [SerializeField, Positive] private float timeFadeToWhite;
        [SerializeField, Positive] private float timeToChangeScene;
        /// <summary>
        /// NextAttack increments the counter before comparing with &gt;=, so a value of 3 makes
        /// every third call take the special branch, and 0 or 1 makes every call take it.
        /// </summary>
        [SerializeField] private int attacksBeforeCinematic;
        [SerializeField] private TestKaizoBossEndCinematic endCinematic;
        #endregion

        #region Variables
        protected TestKaizoBoss boss;

        protected Player player;

        /// <summary>
        /// The live attack instance; the controller destroys it 0.1 s after replacing it in
        /// NextAttack.
        /// </summary>
        private TestBossAttack currentAttack;
        private bool isFightFinished;
        private int attackCounter;
        /// <summary>
        /// Set through the boss's onLowHealth event; makes the next NextAttack take the special
        /// branch whatever attackCounter is.
        /// </summary>
        private bool forceFinalAttack;
        /// <summary>
        /// Coroutine returned by Invoke, kept so ResetState can cancel a pending NextAttack.
        /// </summary>
        private Coroutine nextAttackCoroutine;
        private Coroutine slowDownCoroutine;
        private Transition endBossTransition;
        #endregion

        #region IResettable implementation
        /// <summary>
        /// ResetState runs here before any event is subscribed, so the boss, the player and the
        /// inspector references must already be valid.
        /// </summary>
        public void Initialize(TestKaizoBoss initBoss, Player initPlayer)
        {
            boss = initBoss;
            player = initPlayer;

            ResetState();

            // A boss death after the player's is ignored; otherwise attacks stop being scheduled,
            // all audio stops and time starts slowing.
            boss.onDeath += () => 
            {
                if (player.IsAlive() == false) return;

                isFightFinished = true;

                GlobalSingleton<GameMaster>.Instance.AudioManager.StopMusic();
                GlobalSingleton<GameMaster>.Instance.AudioManager.StopAllSoundEffects();

                slowDownCoroutine = StartCoroutine(SlowDown());
            };

            // The death-animation end re-checks the player, since the player may die while the
            // animation plays.
            boss.onDeathAnimationEnd += BossDefeatedTransition;
            boss.onLowHealth += ForceFinalAttack;
 
            // Undoes the post-death slowdown, so a lost fight resumes at normal speed, and stops
            // further attacks.
            player.OnDead += () => 
            {
                if (slowDownCoroutine != null) StopCoroutine(slowDownCoroutine);

                Time.timeScale = 1.0f;

                isFightFinished = true;
            };

            endBossTransition = null;
        }

        /// <summary>
        /// Only schedules NextAttack; once the fight is finished, the chain of attacks ends here.
        /// </summary>
        private void SelectNextAttack()
        {
            if (isFightFinished) return;

            nextAttackCoroutine = Invoke(new Action(NextAttack), timeBetweenAttacks);
        }

        private void NextAttack()
        {
            // Checked again because the fight may have ended during the delay.
            if (isFightFinished) return;
            SetBoundery(defaultCameraBoundery);
            bool newAttackFound = false;
            attackCounter++;

            // Special branch: health above LowHealthWarning picks the cinematic attack, otherwise
            // the final one; e.g. with a warning of 3, health 5 gives the cinematic and health 3
            // the final.
            if (attackCounter >= attacksBeforeCinematic || forceFinalAttack)
            {
                forceFinalAttack = false;

                // The old attack's events are removed before its delayed destruction.
                currentAttack.RemoveEvents();
                Destroy(currentAttack.gameObject, 0.1f);
                currentAttack = boss.CurrentHealth > boss.LowHealthWarning ? Instantiate(cinematicAttack) : Instantiate(finalAttack);
                currentAttack.Initialize(boss, player, backgrounds, gear, otherGameObjects, SelectNextAttack, mainCamera);
                newAttackFound = true;

                attackCounter = 0;
            }

            // The current attack proposes a successor; each candidate is instantiated and
            // initialized, kept if AttackPrerequisites passes and destroyed otherwise, and the
            // loop only ends when one passes.
            while (newAttackFound == false)
            {
                TestBossAttack possibleAttack = Instantiate(currentAttack.SelectNextAttack());
                possibleAttack.Initialize(boss, player, backgrounds, gear, otherGameObjects, SelectNextAttack, mainCamera);

                if (possibleAttack.AttackPrerequisites())
                {
                    newAttackFound = true;

                    currentAttack.RemoveEvents();
                    Destroy(currentAttack.gameObject, 0.1f);
                    currentAttack = possibleAttack;                
                }
                else Destroy(possibleAttack.gameObject);
            }

            // Both paths end here; the special branch never checks AttackPrerequisites.
            currentAttack.AttackRequirement();
        }
        
        /// <summary>
        /// If the player died during the death animation, this only restores normal time. Otherwise
        /// it marks the stage boss defeated and fades to white over timeFadeToWhite *
        /// timeScaleAfterDeath (e.g. 2 * 0.5 = 1). It then freezes the player, restores time and,
        /// after timeToChangeScene, starts the end cinematic.
        /// </summary>
        private void BossDefeatedTransition()
        {
 
            if (player.IsAlive() == false)
            {
                if (slowDownCoroutine != null) StopCoroutine(slowDownCoroutine);
                Time.timeScale = 1.0f;

                return;
            }

            GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentStageBossDefeated();

            endBossTransition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestFadeToWhiteTransition();
            endBossTransition.AutoPlay(timeFadeToWhite * timeScaleAfterDeath, () => 
            {
                player.StopAllMovement();
                player.PlayerMovement.PixelPhysics2D.DisableRaycasts();
                player.PlayerMovement.PixelPhysics2D.GravityScale = 0.0f;

                Time.timeScale = 1.0f;

                Invoke(() => 
                {
                    // The player can still die while this delay runs, in which case the cinematic
                    // never starts.
                    if (player.IsAlive() == false) return;

                    endCinematic.Initialize();
                    endBossTransition.Close();

                }, timeToChangeScene);
            });
        }
        
        private void ForceFinalAttack()
        {
            forceFinalAttack = true;
        }

        /// <summary>
        /// One step per frame until Time.timeScale equals the target exactly; MoveTowards lands on
        /// the target instead of overshooting, so the loop ends.
        /// </summary>
        private IEnumerator SlowDown()
        {
            while (Time.timeScale != timeScaleAfterDeath)
            {
                Time.timeScale = Mathf.MoveTowards(Time.timeScale, timeScaleAfterDeath, timeScaleReductionPerFrame);

                yield return null;
            }
        }

        public void SaveState()
        {
        }
        
        /// <summary>
        /// Reactivates the player and boss, clears the flags and counter, and cancels a pending
        /// NextAttack. It then resets the live attack, the boss, the gear and the other objects,
        /// and closes any end transition before notifying listeners. No new attack is spawned here;
        /// ActivateState does that.
        /// </summary>
        public void ResetState()
        {
            player.enabled = true;
            boss.enabled = true;
            player.gameObject.SetActive(true);
            boss.gameObject.SetActive(true);

            isFightFinished = false;
            attackCounter = 0;
            forceFinalAttack = false;
            mainCamera.IsFollowingTarget = true;

            if (nextAttackCoroutine != null) StopCoroutine(nextAttackCoroutine);
            nextAttackCoroutine = null;
            
            // The live attack is reset, not destroyed.
            if (currentAttack != null) currentAttack.ResetAttack();

            boss.ResetBoss();

            gear.SetToDefault();
            otherGameObjects.ForEach((GameObject otherGameObject) => 
            {
                otherGameObject.SetActive(true);
            });

            if (endBossTransition != null)
            {
                endBossTransition.Close();
                endBossTransition = null;
            }

            if (onReset != null) onReset();
            ResetBossFight();
        }

        /// <summary>
        /// Starts the chain with a fresh firstBossAttack; the result of AttackPrerequisites is not
        /// checked here.
        /// </summary>
        public void ActivateState()
        {
            currentAttack = Instantiate(firstBossAttack);
            currentAttack.Initialize(boss, player, backgrounds, gear, otherGameObjects, SelectNextAttack, mainCamera);
            currentAttack.AttackPrerequisites();
            currentAttack.AttackRequirement();
        }
        #endregion

        #region Abstracts
        protected abstract void ResetBossFight();
        #endregion

        #region Functions
        protected void SetBoundery(TestPixelPerfectCamera2DNumericBoundaries boundery)
        {
            mainCamera.SetNumericBoundaries(boundery, boundery.GetNumericBoundaryData(true));
        }
        #endregion
    }
}
