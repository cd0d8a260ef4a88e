/*
 * Runs a boss character: its sprite clips, its floating motion, contact damage and chains of
 * attack effects in which each finished effect starts the next one. The phase 3 and phase 4 steps
 * schedule themselves. Each step raises a shared counter, creates or reuses an attack effect, and
 * subscribes either itself or the next stage to that effect's completion or clip-change event,
 * depending on whether the counter has reached a configured count. Attack positions come from the
 * position setters, so set them before calling a starter. Koreographer curve events scrub two
 * clips by hand, and phase 5 places shadow, lighting and dust effects relative to the boss or to
 * stored movement points.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Extensions;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using SonicBloom.Koreo;
using UnityEngine;

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// The IResettable members are SaveState, ResetState and ActivateState; only ResetState changes
    /// any state.
    /// </summary>
    public class Boss2Controller : SGMonoBehaviour, IResettable
    {
        /// <summary>
        /// Drives the floating motion. It is initialized once, reset in ResetState, started by
        /// setting IsPlaying and halted with Stop.
        /// </summary>
        [SerializeField] private MoveInSinPattern moveInSinPattern;
        [SerializeField] private SpriteAnimator animator;
        [SerializeField] private EffectsAnimationCollectionData animationsEffectsData;
        /// <summary>
        /// The animator resizes this collider through SetSizeAndOffset as frames change, and Show
        /// and Hide enable and disable it.
        /// </summary>
        [SerializeField] private PixelPerfectBoxCollider2D boxCollider;

        /// <summary>
        /// Initialize subscribes HitPlayerHandler to this trigger's OnTriggerEnter.
        /// </summary>
        [SerializeField] private OnTrigger2DAction damageTrigger;
        [SerializeField] private int damage;

        [Header("Attack Prefabs")]
        [SerializeField] private MusicalElectricBossAttackEffects attack3Prefab;
        /// <summary>
        /// In phase 3, this prefab gives the repeated strikes, attack3Prefab gives the closing
        /// strikes and attack6APrefab gives the thunder.
        /// </summary>
        [SerializeField] private MusicalElectricBossAttackEffects attack7APrefab;
        [SerializeField] private MusicalElectricBossAttackEffects attack6APrefab;
        [SerializeField] private MusicalElectricBossAttackEffects attack6BPrefab;

        [SerializeField] private SpriteAnimator dustEffectPrefab;

        [Group("Phase3")]
        //-----------------

        [SerializeField, EventID] private string phase3FirstAttack;
        [SerializeField, EventID] private string phase3ThunderAttack;
        /// <summary>
        /// The counter is raised before it is compared with ==, so this count needs to be 1 or more
        /// for the chain to reach its closing strike.
        /// </summary>
        [SerializeField] private int phase3FirstAttackLastAttackCounter;
        /// <summary>
        /// Indexed by phase3CurrentAttackPosition and, for paired strikes, by the mirrored index
        /// Count - 1 - position.
        /// </summary>
        [SerializeField] private List<Transform> phase3FirstAttackPositions;

        [SerializeField] private int phase3SecondAttackAttacksCounter;

        //Third attack
        [SerializeField] private int phase3ThirdAttackFinalAttackCounter;

        //Fourth attack
        [SerializeField] private int phase3FourthAttackFinalAttackCounter;

        //Fifth attack
        [SerializeField] private int phase3FifthAttackFinalAttackCounter;

        //Sixth attack
        [SerializeField] private int phase3SixthAttackFinalAttackCounter;

        //Seventh attack
        [SerializeField] private int phase3SeventhAttackFinalAttackCounter;

        /// <summary>
        /// InstantiateThunder takes these in order, one per call, starting again from the first
        /// after Phase3FirstAttack.
        /// </summary>
        [SerializeField] private List<Transform> phase3ThunderPositions;

        [Group("Phase4")]
        //-----------------

        [SerializeField, EventID] private string phase4Attack2Curves;

        [SerializeField] private int phase4FirstAttackCounter;
        [SerializeField] private int phase4SecondAttackCounter;
        /// <summary>
        /// Number of first/second back-and-forth rounds in phase 4; the chain stops once the second
        /// half has run this many times.
        /// </summary>
        [SerializeField] private int phase4TotalAttackCounter;
        /// <summary>
        /// Attack instances placed ahead of time and reused, not instantiated. ResetState hides
        /// them all, and the phase 4 position picks one.
        /// </summary>
        [SerializeField] private List<MusicalElectricBossAttackEffects> phase4Attacks;

        [Group("Phase5")]
        //-----------------
        [SerializeField] private SpriteAnimator phase5EffectsPrefab;
        /// <summary>
        /// This offset and the lighting offset are relative to the boss, and their x is negated
        /// while the boss is flipped.
        /// </summary>
        [SerializeField] private Vector3 phase5ShadowLocalPosition;
        [SerializeField] private Vector3 phase5LightingLocalPosition;

        [SerializeField] private Vector3 phase5Dust4LocalPosition;
        /// <summary>
        /// Step between consecutive dust sprites along a phase 5 trail. It needs to be positive, or
        /// the trail loop never passes its end point.
        /// </summary>
        [SerializeField] private float phase5DistanceBetweenDust4;

        [SerializeField] private Vector3 phase5Dust3LocalPosition;

        //--------------------------------

        private List<Vector3> phase5MovementPoints;
        /// <summary>
        /// Index of the movement point where the next dust trail starts; InstantiateDust4 advances
        /// it.
        /// </summary>
        private int phase5MovementPointIndex;

        //---------------------------------

        private int phase3AttackCounter;
        /// <summary>
        /// Zero-based, converted from the one-based value passed to Phase3SetAttackPosition.
        /// </summary>
        private int phase3CurrentAttackPosition;

        private int phase3ThunderCounter;

        private int phase4AttackCounter;
        private int phase4BackAndForthAttackCounter;
        private int phase4CurrentAttackPosition;

        /// <summary>
        /// Clip that AnimateHandler scrubs; set by the Attack5 step methods.
        /// </summary>
        private string currentClipName;

        /// <summary>
        /// Kept so that AnimateHandler can unregister from the same event it was registered for.
        /// </summary>
        private string eventID;

        public void Initialize()
        {
            moveInSinPattern.Initialize();
            // The collider callback makes the hitbox follow the per-frame sizes in the effects
            // data.
            animator.SetEffectsData(animationsEffectsData, boxCollider.SetSizeAndOffset);
            damageTrigger.OnTriggerEnter += HitPlayerHandler;
            // SaveState does nothing at present; ResetState sets the starting pose and
            // ActivateState does nothing.
            SaveState();
            ResetState();
            ActivateState();
        }

        private void HitPlayerHandler()
        {
            // Looks up the Player on the collider that entered or on one of its parents, and
            // passes the boss position as the source of the damage.
            damageTrigger.ObjectCollider.GetComponentInParent<Player>().TakeDamage(damage, transform.position);
        }

        public void StartFloating()
        {
            moveInSinPattern.IsPlaying = true;
        }

        public void StopFloating()
        {
            moveInSinPattern.Stop();
        }

        public void SaveState()
        {

        }

        public void ResetState()
        {
            moveInSinPattern.Reset();
            // Shows the first frame of PostCinematic as the resting pose.
            animator.ShowFrameFromStart("PostCinematic");
            Show();
            UnFlip();

            // Phase 4 reuses these instances, so they are hidden on every reset.
            phase4Attacks.ForEach(attack => { attack.Hide(); });
        }

        public void ActivateState()
        {

        }

        public void Flip()
        {
            animator.Flip();
        }

        public void UnFlip()
        {
            animator.UnFlip();
        }

        public void FlipOrUnFlip()
        {
            // Toggles the facing by reading the current flip state from the visual animator.
            if (animator.VisualSpriteAnimatorImplementation.IsXFlipped)
            {
                UnFlip();
            }
            else
            {
                Flip();
            }
        }

        public void PlayIdle2()
        {
            animator.Play("Idle2");
        }

        public void PlayAttack2()
        {
            animator.Play("Attack2");
        }

        public void PlayAttack3()
        {
            animator.Play("Attack3");
        }

        public void PlayIdle3()
        {
            animator.Play("Idle3");
        }

        public void PlayPostCinematic()
        {
            // After PostCinematic plays once, Idle3 follows.
            animator.PlayOnce("PostCinematic", PlayIdle3);
        }

        public void PlayAttack5Step1(string eventID)
        {
            // Nothing plays here. The Koreographer callback picks up this clip name and scrubs it
            // along the event's curve.
            currentClipName = "Attack5.1";

            this.eventID = eventID;
            // The handler stays registered until AnimateHandler sees the event reach its end.
            Koreographer.Instance.RegisterForEventsWithTime(eventID, AnimateHandler);
        }

        public void PlayAttack5Step2(string eventID)
        {
            currentClipName = "Attack5.2";

            this.eventID = eventID;
            Koreographer.Instance.RegisterForEventsWithTime(eventID, AnimateHandler);
        }

        public void PlayStandTeleport()
        {
            // After the teleport clip, Hide turns off both the sprite and the hitbox.
            animator.PlayOnce("StandTeleport", Hide);
        }

        public void PlayPreCinematicTeleport()
        {
            Show();
            // Show comes first because the teleport-in clip would otherwise play on a hidden
            // sprite with the collider off; Stand then follows the teleport.
            animator.PlayOnce("PreCinematicTeleport", PlayPreCinematicStand);
        }

        public void PlayPreCinematicStand()
        {
            animator.PlayOnce("PreCinematicStand", null);
        }

        public void InstantiateShadow(bool isShadow1)
        {
            var isXFlipped = animator.VisualSpriteAnimatorImplementation.IsXFlipped;
            // Mirrors the offset when the boss faces the other way. For example, (1.5, 0.5)
            // becomes (-1.5, 0.5).
            var shadowLocalPosition = isXFlipped
                ? phase5ShadowLocalPosition.WithX(-phase5ShadowLocalPosition.x)
                : phase5ShadowLocalPosition;
            var shadow = Instantiate(phase5EffectsPrefab, transform.position + shadowLocalPosition, Quaternion.identity);
            // Plays "Shadow1" or "Shadow2" and destroys the instance when the clip finishes.
            shadow.PlayOnce("Shadow" + (isShadow1 ? "1" : "2"), () => { Destroy(shadow.gameObject); });

            // Flips the effect so it faces the same way as the boss.
            if (isXFlipped)
                shadow.Flip();
        }

        public void InstantiateLighting()
        {
            var isXFlipped = animator.VisualSpriteAnimatorImplementation.IsXFlipped;
            var lightingLocalPosition = isXFlipped
                ? phase5LightingLocalPosition.WithX(-phase5LightingLocalPosition.x)
                : phase5LightingLocalPosition;
            var lighting = Instantiate(phase5EffectsPrefab, transform.position + lightingLocalPosition, Quaternion.identity);
            lighting.PlayOnce("Effect", () => { Destroy(lighting.gameObject); });

            if (isXFlipped)
                lighting.Flip();
        }

        //Phase5 Movement
        public void SetPhase5MovementPoints(List<Vector3> movementPoints)
        {
            // Stores the caller's list itself, not a copy, so later edits to that list change the
            // points used here.
            phase5MovementPoints = movementPoints;
        }

        public void InstantiateDust3()
        {
        }

        /// <summary>
        /// Lays a dust trail from the current movement point to the boss's present position, then
        /// moves on to the next point. The points must be set and the index must be inside the
        /// list.
        /// </summary>
        public void InstantiateDust4()
        {
            var currentMovementPoint = phase5MovementPoints[phase5MovementPointIndex];
            var destinyMovementPoint = transform.position;

            // Direction from the stored point toward the boss. Its x sign chooses the offset side,
            // the flip and the stop test.
            var direction = (destinyMovementPoint - currentMovementPoint).normalized;
            // The offset is used as given when the boss moves right and with x negated otherwise.
            var position = currentMovementPoint +
                           (direction.x > 0f ? phase5Dust4LocalPosition : phase5Dust4LocalPosition.WithX(-phase5Dust4LocalPosition.x));

            var shouldInstantiateDusts = true;
            // At least one dust is spawned. From x=0 toward x=3 with a step of 1 and no offset,
            // dusts appear at 0, 1, 2 and 3, and the loop stops when x reaches 4. A purely
            // vertical direction gives one dust.
            while (shouldInstantiateDusts)
            {
                var dust = Instantiate(dustEffectPrefab, position, Quaternion.identity);
                dust.PlayOnce("Dust4", () => { Destroy(dust.gameObject); });

                if (direction.x < 0f)
                    dust.Flip();

                position += direction * phase5DistanceBetweenDust4;
                if ((direction.x > 0f && position.x > destinyMovementPoint.x) || (direction.x < 0f && position.x < destinyMovementPoint.x) || direction.x == 0f)
                {
                    shouldInstantiateDusts = false;
                }
            }

            // Without this, the next trail would start from the same point again.
            phase5MovementPointIndex++;
        }

        public void Hide()
        {
            animator.VisualSpriteAnimatorImplementation.Hide();
            boxCollider.Disable();
        }

        public void Show()
        {
            animator.VisualSpriteAnimatorImplementation.Show();
            boxCollider.Enable();
        }

        /// <summary>
        /// Uses the curve value at the current sample as the playback position of currentClipName,
        /// so the clip follows the music curve.
        /// </summary>
        private void AnimateHandler(KoreographyEvent _koreographyEvent, int _sampleTime, int _sampleDelta, DeltaSlice _deltaSlice)
        {
            // Events without a curve are ignored, and this path never unregisters for them.
            if (!_koreographyEvent.HasCurvePayload())
            {
                return;
            }

            float value = _koreographyEvent.GetValueOfCurveAtTime(_sampleTime);

            animator.ManualPlay(currentClipName, value);

            // Retrieve the distance (0 - 1) of how far into the event we are.  If more than the Delta, unregister this callback!
            if (_koreographyEvent.GetEventDeltaAtSampleTime(_sampleTime) >= 1.0f)
            {
                Koreographer.Instance.UnregisterForEvents(eventID, AnimateHandler);
            }
        }

        /// <summary>
        /// Callers pass one-based positions. For example, 1 selects phase3FirstAttackPositions[0].
        /// </summary>
        public void Phase3SetAttackPosition(int positionIndex)
        {
            phase3CurrentAttackPosition = positionIndex - 1;
        }

        /// <summary>
        /// Resets the strike counter and the thunder index, then starts the first chain of single
        /// strikes.
        /// </summary>
        public void Phase3FirstAttack()
        {
            phase3AttackCounter = 0;
            phase3ThunderCounter = 0;
            FirstAttack7APhase3();
        }

        public void InstantiateThunder()
        {
            var thunder = Instantiate(attack6APrefab);
            thunder.Initialize(phase3ThunderAttack);
            // Each call takes the next thunder position, so the number of calls since
            // Phase3FirstAttack has to stay below the list's Count.
            thunder.transform.Position = phase3ThunderPositions[phase3ThunderCounter].position;

            phase3ThunderCounter++;
        }

        /// <summary>
        /// One strike per call. Each instance's completion triggers the next call until the counter
        /// equals phase3FirstAttackLastAttackCounter. With a count of 3, three strikes run and the
        /// third is followed by the Attack3 strike.
        /// </summary>
        private void FirstAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;

            // The handler goes on the new instance only, so each effect triggers exactly one
            // follow-up.
            if (phase3AttackCounter == phase3FirstAttackLastAttackCounter)
                attack.OnAllClipsComplete += InstantiateAttack3Phase3;
            else
                attack.OnAllClipsComplete += FirstAttack7APhase3;
        }

        /// <summary>
        /// Nothing is subscribed here, so a chain that ends in this method stops.
        /// </summary>
        private void InstantiateAttack3Phase3()
        {
            phase3AttackCounter++;
            var attack = Instantiate(attack3Prefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
        }

        /// <summary>
        /// Starts a chain that runs through the second, third, fourth and fifth stages without
        /// further calls. Each stage hands over to the next when its count is reached.
        /// </summary>
        public void Phase3SecondAttack()
        {
            phase3AttackCounter = 0;
            SecondAttack7APhase3();
        }

        private void SecondAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;

            // The strikes in this stage are flipped.
            attack.Flip();
            if (phase3AttackCounter == phase3SecondAttackAttacksCounter)
                attack.OnAllClipsComplete += () =>
                {
                    phase3AttackCounter++;

                    var attack2 = Instantiate(attack3Prefab);
                    attack2.Initialize(phase3FirstAttack);
                    attack2.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
                    // The next stage starts when the closing strike's clip changes, not when all
                    // its clips are done.
                    attack2.OnClipChange += () =>
                    {
                        phase3AttackCounter = 0;
                        ThirdAttack7APhase3();
                    };
                };
            else
                attack.OnAllClipsComplete += SecondAttack7APhase3;
        }

        private void ThirdAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
            attack.Flip();

            var attack1 = Instantiate(attack7APrefab);
            attack1.Initialize(phase3FirstAttack);
            // Mirrored index. With 5 positions and position 1, this strike lands at index 3; a
            // middle index puts both strikes on the same spot.
            attack1.transform.Position = phase3FirstAttackPositions[phase3FirstAttackPositions.Count - 1 - phase3CurrentAttackPosition].position;

            // Only the first strike of the pair drives the chain; the mirrored one just plays.
            if (phase3AttackCounter == phase3ThirdAttackFinalAttackCounter)
                attack.OnAllClipsComplete += () => { InstantiateDoubleAttack3Phase3(FourthAttack7APhase3); };
            else
                attack.OnAllClipsComplete += ThirdAttack7APhase3;
        }

        /// <summary>
        /// Two closing strikes at mirrored positions. The callback runs when the first one's clip
        /// changes, and a null callback ends the chain there.
        /// </summary>
        private void InstantiateDoubleAttack3Phase3(Action OnAttackComplete = null)
        {
            phase3AttackCounter++;

            var attack1 = Instantiate(attack3Prefab);
            attack1.Initialize(phase3FirstAttack);
            attack1.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;

            var attack2 = Instantiate(attack3Prefab);
            attack2.Initialize(phase3FirstAttack);
            attack2.transform.Position = phase3FirstAttackPositions[phase3FirstAttackPositions.Count - 1 - phase3CurrentAttackPosition].position;

            attack1.OnClipChange += () =>
            {
                phase3AttackCounter = 0;
                OnAttackComplete?.Invoke();
            };
        }

        private void FourthAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;

            if (phase3AttackCounter == phase3FourthAttackFinalAttackCounter)
                attack.OnAllClipsComplete += () =>
                {
                    phase3AttackCounter++;

                    var attack1 = Instantiate(attack3Prefab);
                    attack1.Initialize(phase3FirstAttack);
                    attack1.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
                    attack1.OnClipChange += () =>
                    {
                        phase3AttackCounter = 0;
                        FifthAttack7APhase3();
                    };
                };
            else
                attack.OnAllClipsComplete += FourthAttack7APhase3;
        }

        private void FifthAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
            attack.Flip();

            var attack1 = Instantiate(attack7APrefab);
            attack1.Initialize(phase3FirstAttack);
            attack1.transform.Position = phase3FirstAttackPositions[phase3FirstAttackPositions.Count - 1 - phase3CurrentAttackPosition].position;

            if (phase3AttackCounter == phase3FifthAttackFinalAttackCounter)
                attack.OnAllClipsComplete += () => { InstantiateDoubleAttack3Phase3(); };
            else
                attack.OnAllClipsComplete += FifthAttack7APhase3;
        }

        /// <summary>
        /// Starts the sixth stage. It hands over to the seventh, which ends with a single closing
        /// strike.
        /// </summary>
        public void Phase3AttackSixth()
        {
            phase3AttackCounter = 0;
            SixthAttack7APhase3();
        }

        private void SixthAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;
            attack.Flip();

            if (phase3AttackCounter == phase3SixthAttackFinalAttackCounter)
                attack.OnAllClipsComplete += () =>
                {
                    // The counter is reset so that the seventh stage counts from 1 against its own
                    // limit.
                    phase3AttackCounter = 0;
                    SeventhAttack7APhase3();
                };
            else
                attack.OnAllClipsComplete += SixthAttack7APhase3;
        }

        private void SeventhAttack7APhase3()
        {
            phase3AttackCounter++;

            var attack = Instantiate(attack7APrefab);
            attack.Initialize(phase3FirstAttack);
            attack.transform.Position = phase3FirstAttackPositions[phase3CurrentAttackPosition].position;

            if (phase3AttackCounter == phase3SeventhAttackFinalAttackCounter)
                attack.OnAllClipsComplete += InstantiateAttack3Phase3;
            else
                attack.OnAllClipsComplete += SeventhAttack7APhase3;
        }

        /// <summary>
        /// Phase 4 alternates a run of unflipped plays with a run of flipped plays on one reused
        /// instance, repeating for phase4TotalAttackCounter rounds.
        /// </summary>
        public void Phase4AttackStart()
        {
            phase4AttackCounter = 0;
            phase4BackAndForthAttackCounter = 0;
            FirstAttack2Phase4();
        }

        public void Phase4SetAttackPosition(int positionIndex)
        {
            phase4CurrentAttackPosition = positionIndex - 1;
        }

        private void FirstAttack2Phase4()
        {
            phase4AttackCounter++;

            // The same instance is initialized again on each step instead of creating a new one.
            var attack = phase4Attacks[phase4CurrentAttackPosition];
            attack.Initialize(phase4Attack2Curves);

            if (phase4AttackCounter == phase4FirstAttackCounter)
                attack.OnAllClipsComplete += () =>
                {
                    phase4AttackCounter = 0;
                    SecondAttack2Phase4();
                };
            else
                attack.OnAllClipsComplete += FirstAttack2Phase4;
        }

        private void SecondAttack2Phase4()
        {
            phase4AttackCounter++;

            // With first=2, second=2 and total=2, the steps run as F, F, S, S, F, F, S, S, and the
            // second S run returns without subscribing.
            var attack = phase4Attacks[phase4CurrentAttackPosition];
            attack.Initialize(phase4Attack2Curves);
            attack.Flip();

            if (phase4AttackCounter == phase4SecondAttackCounter)
            {
                phase4BackAndForthAttackCounter++;

                //If total back and forth in the attack reaches the total attacks, then the total amount
                //of back and forth is completed, exiting from the controller.
                if (phase4BackAndForthAttackCounter == phase4TotalAttackCounter)
                    return;

                // Reset before handing back so that the next first run counts from 1.
                phase4AttackCounter = 0;
                attack.OnAllClipsComplete += FirstAttack2Phase4;
            }
            else
                attack.OnAllClipsComplete += SecondAttack2Phase4;
        }

        /// <summary>
        /// Stops floating and starts the dust trails again from the first movement point; the
        /// points themselves come from SetPhase5MovementPoints.
        /// </summary>
        public void Phase5AttackStart()
        {
            StopFloating();
            phase5MovementPointIndex = 0;
        }
    }
}
