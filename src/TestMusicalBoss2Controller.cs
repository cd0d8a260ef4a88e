/*
 * Plays a boss encounter scripted against a music track. ActivateState builds listeners for
 * Koreographer events across five phases plus a final scene-loading step, registers them all, and
 * then starts the music after musicStartDelay seconds; each listener acts only when events with
 * its own ID arrive while the track plays. Discrete listeners (KoreographerInstance) count events
 * or forward an integer payload to a callback. Per-sample listeners (KoreographerWithTimeInstance)
 * read an event's curve payload to interpolate a position, a Bezier point, an animator speed or a
 * scroll speed, and move to the next list entry each time an event's span completes. Both kinds
 * are kept in two lists that ResetState unregisters and replaces while it stops the music and
 * returns every scene object to its phase 1 pose. Initialize must run before ActivateState,
 * because its call to ResetState creates the lists that ActivateState adds to.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using CustomBezierCurve;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using JetBrains.Annotations;
using SonicBloom.Koreo;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.ThirdPartyExtension;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;

#endregion

namespace ObveRio.LinkedMask
{
    /// <summary>
    /// Holds serialized scene references and per-phase timing data. The listener constructors read
    /// these when ActivateState runs, and the phase start methods read them when their count events
    /// fire.
    /// </summary>
    public class Boss2MusicalController : SGMonoBehaviour, IResettable
    {
        /// <summary>
        /// Music started at audioPoint by ActivateState once musicStartDelay has elapsed, and
        /// stopped as the first step of ResetState.
        /// </summary>
        [Header("Audio")]
        [SerializeField]
        private GameMusicData gameMusicData = default(GameMusicData);

        [SerializeField]
        private Transform audioPoint = default(Transform);

        /// <summary>
        /// The throne and elevator roots are swapped at phase starts: ResetState turns both on,
        /// Phase1Start leaves only the throne active, and Phase2Start leaves only the elevator
        /// active.
        /// </summary>
        [Header("Root")]
        [SerializeField]
        private GameObject throneRoot = default(GameObject);

        [SerializeField]
        private GameObject elevatorRoot = default(GameObject);

        /// <summary>
        /// Hidden by ResetState and Phase1Start, and shown again by Phase3Start when the player
        /// regains gravity and raycasts.
        /// </summary>
        [SerializeField]
        private GameObject hudRoot = default(GameObject);

        [SerializeField]
        private GameObject elevatorDeathPitRoot = default(GameObject);

        [SerializeField]
        private GameObject elevatorBoundariesRoot = default(GameObject);

        /// <summary>
        /// ResetState turns target following off. The visible area is set instead by numeric
        /// boundary objects: first numericBoundariesPhase1Starting, then
        /// numericBoundariesPhase1Target on the first numericBoundariesPhase1EventID event.
        /// </summary>
        [Header("General")]
        [SerializeField]
        private TestPixelPerfectCamera2D camera2D = default(TestPixelPerfectCamera2D);

        [SerializeField]
        private Player player = default(Player);

        [SerializeField]
        private Boss2Controller boss = default(Boss2Controller);

        /// <summary>
        /// Moved by the phase 1 and phase 2 screw listeners without pixel-perfect conversion.
        /// </summary>
        [SerializeField]
        private GameObject screw = default(GameObject);

        /// <summary>
        /// ResetState sets its Speed parameter to 0 and disables it. The first sample of a
        /// KoreographerMoveToAnimatorSpeed listener enables it again.
        /// </summary>
        [SerializeField]
        private Animator screwAnimator = default(Animator);

        /// <summary>
        /// Placed at bossNamePhase2StartingPosition by ResetState and Phase2Start, then walked
        /// through bossNamePhase2TargetPositions one event at a time.
        /// </summary>
        [SerializeField]
        private GameObject bossNamePresentation = default(GameObject);

        /// <summary>
        /// Initialize pairs each dancer list with one background and subscribes every dancer's
        /// MoveWithScrolling to that background's OnScroll, so the dancers follow the scrolling.
        /// </summary>
        [SerializeField]
        private List<ViewerDancer> smallViewerDancers;

        [SerializeField]
        private List<ViewerDancer> bigFarViewerDancers;

        [SerializeField]
        private List<ViewerDancer> bigNearViewerDancers;

        /// <summary>
        /// ScrollingSpeed is zeroed in ResetState and ramped during phase 2 by
        /// KoreographerMoveToBackgroundSpeed listeners. ResetScrolling is called both on reset and
        /// at the start of phase 2.
        /// </summary>
        [Header("Backgrounds")]
        [SerializeField]
        private BackgroundParallax smallViewerDancersBackground = default(BackgroundParallax);

        [SerializeField]
        private BackgroundParallax tubeBackgroundFarBackground = default(BackgroundParallax);

        [SerializeField]
        private BackgroundParallax tubeBackgroundNearBackground = default(BackgroundParallax);
        
        /// <summary>
        /// Moved once through foregroundPhase2TargetPositions. The moving foreground below loops
        /// through its own targets instead.
        /// </summary>
        [Header("Foregrounds")]
        [SerializeField]
        private Transform foregroundPhase2 = default(Transform);
        
        [SerializeField]
        private Transform movingForegroundPhase2 = default(Transform);
        
        /// <summary>
        /// Seconds that TweenFactoryExtension.Delay waits between ActivateState registering every
        /// listener and PlayMusic being called.
        /// </summary>
        [Header("Configuration")]
        [SerializeField]
        [NonNegative]
        private float musicStartDelay = 0f;

        /// <summary>
        /// Each EventID string names the Koreography event track that a listener subscribes to. The
        /// first event on this track runs Phase1Start.
        /// </summary>
        [Group("Phase1", "Going Up to the stage")]
        [SerializeField]
        [EventID]
        private string startPhase1EventID = default(string);

        /// <summary>
        /// The first event on this track swaps the camera bounds from
        /// numericBoundariesPhase1Starting to numericBoundariesPhase1Target.
        /// </summary>
        [Title("Camera", 0)]
        [SerializeField]
        [EventID]
        private string numericBoundariesPhase1EventID = default(string);

        [SerializeField]
        private TestPixelPerfectCamera2DNumericBoundaries numericBoundariesPhase1Starting =
            default(TestPixelPerfectCamera2DNumericBoundaries);

        [SerializeField]
        private TestPixelPerfectCamera2DNumericBoundaries numericBoundariesPhase1Target =
            default(TestPixelPerfectCamera2DNumericBoundaries);

        [Title("Player", 0)]
        [SerializeField]
        [EventID]
        private string playerPhase1EventID = default(string);

        [SerializeField]
        private Transform playerPhase1StartingPosition = default(Transform);

        /// <summary>
        /// There is one target per event on playerPhase1EventID. The first event moves the player
        /// from the starting marker to entry 0, each later event moves it from the previous entry
        /// to the next, and the listener unregisters after the last entry. The list needs at least
        /// one entry, because the listener reads entry 0 when it is built.
        /// </summary>
        [SerializeField]
        private List<Transform> playerPhase1TargetPositions = default(List<Transform>);

        [Title("Boss", 0)]
        [SerializeField]
        [EventID]
        private string bossPhase1EventID = default(string);

        [SerializeField]
        private Transform bossPhase1StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> bossPhase1TargetPositions = default(List<Transform>);

        [Title("Screw", 0)]
        [SerializeField]
        [EventID]
        private string screwPhase1EventID = default(string);

        [SerializeField]
        private Transform screwPhase1StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> screwPhase1TargetPositions = default(List<Transform>);

        [SerializeField]
        [EventID]
        private string screwAnimatorPhase1EventID = default(string);

        /// <summary>
        /// Each entry is one event's ramp of the screw animator's Speed parameter, from min at the
        /// event's start to max at its end. Each entry's min is used as given and is not taken from
        /// the previous entry's max.
        /// </summary>
        [SerializeField]
        private List<MinMaxFloat> screwAnimatorPhase1TargetSpeeds = default(List<MinMaxFloat>);

        /// <summary>
        /// The first event on this track runs Phase2Start, which swaps to the elevator and snaps
        /// every phase 2 object to its starting marker.
        /// </summary>
        [Group("Phase2", "Presenting the Boss")]
        [SerializeField]
        [EventID]
        private string startPhase2EventID = default(string);

        [Title("Foreground", 0)]
        [SerializeField]
        [EventID]
        private string foregroundPhase2EventID = default(string);

        [SerializeField]
        private Transform foregroundPhase2StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> foregroundPhase2TargetPositions = default(List<Transform>);
        
        [Title("Moving Foreground", 0)]
        [SerializeField]
        [EventID]
        private string movingForegroundPhase2EventID = default(string);

        [SerializeField]
        private Transform movingForegroundPhase2StartingPosition = default(Transform);

        /// <summary>
        /// These targets loop: after the last entry, the next event starts again from
        /// movingForegroundPhase2StartingPosition and heads toward entry 0, so the foreground keeps
        /// cycling for as long as events arrive.
        /// </summary>
        [SerializeField]
        private List<Transform> movingForegroundPhase2TargetPositions = default(List<Transform>);

        [Title("Player", 0)]
        [SerializeField]
        [EventID]
        private string playerPhase2EventID = default(string);

        [SerializeField]
        private Transform playerPhase2StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> playerPhase2TargetPositions = default(List<Transform>);

        [Title("Boss", 0)]
        [SerializeField]
        [EventID]
        private string bossPhase2EventID = default(string);

        [SerializeField]
        private Transform bossPhase2StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> bossPhase2TargetPositions = default(List<Transform>);

        [Title("BossName Presentation", 0)]
        [SerializeField]
        [EventID]
        private string bossNamePresentationPhase2EventID = default(string);

        [SerializeField]
        private Transform bossNamePhase2StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> bossNamePhase2TargetPositions = default(List<Transform>);

        [Title("Screw", 0)]
        [SerializeField]
        [EventID]
        private string screwPhase2EventID = default(string);

        [SerializeField]
        private Transform screwPhase2StartingPosition = default(Transform);

        [SerializeField]
        private List<Transform> screwPhase2TargetPositions = default(List<Transform>);

        [SerializeField]
        [EventID]
        private string screwAnimatorPhase2EventID = default(string);

        /// <summary>
        /// These use the same ramp rule as the phase 1 screw speeds, one min-to-max pair per event.
        /// The list is converted with ToList when the listener is built.
        /// </summary>
        [SerializeField]
        private MinMaxFloatList screwAnimatorPhase2TargetRotationSpeeds = default(MinMaxFloatList);

        [Title("Small Dancers Backgrounds", 0)]
        [SerializeField]
        [EventID]
        private string smallViewerDancersBackgroundPhase2EventID = default(string);

        /// <summary>
        /// These are scroll speed ramps for the small dancers background, one min-to-max pair per
        /// event on smallViewerDancersBackgroundPhase2EventID.
        /// </summary>
        [SerializeField]
        private MinMaxFloatList smallViewerDancersBackgroundPhase2TargetRotationSpeeds =
            default(MinMaxFloatList);

        [Title("Tube Far Backgrounds", 0)]
        [SerializeField]
        [EventID]
        private string tubeBackgroundFarPhase2EventID = default(string);

        [SerializeField]
        private MinMaxFloatList tubeBackgroundFarPhase2TargetRotationSpeeds =
            default(MinMaxFloatList);

        [Title("Tube Near Backgrounds", 0)]
        [SerializeField]
        [EventID]
        private string tubeBackgroundNearPhase2EventID = default(string);

        [SerializeField]
        private MinMaxFloatList tubeBackgroundNearPhase2TargetRotationSpeeds =
            default(MinMaxFloatList);
        
        /// <summary>
        /// This track is counted by three listeners: the first event runs Phase3Start, the second
        /// runs boss.Phase3SecondAttack and the third runs boss.Phase3AttackSixth.
        /// </summary>
        [Group("Phase3", "Battle Starts")]
        [SerializeField]
        [EventID]
        private string startPhase3EventID = default(string);

        [Title("Boss", 0)]
        [SerializeField]
        [EventID]
        private string bossCurvePhase3EventID = default(string);

        /// <summary>
        /// The boss follows one curve per bossCurvePhase3EventID event and switches to the next
        /// curve when that event completes. After the last curve the listener unregisters.
        /// </summary>
        [SerializeField]
        List<PixelPerfectBezierCurve> bossPhase3Beziers = default(List<PixelPerfectBezierCurve>);

        /// <summary>
        /// Separate counting listeners map event numbers 1 to 4 and 6 to 14 on this track to boss
        /// animations and flips. The fifth event has no listener, and the sixth triggers two.
        /// </summary>
        [SerializeField]
        [EventID]
        private string bossPointsPhase3EventID = default(string);

        /// <summary>
        /// Events on this track must carry an integer payload, which is forwarded to
        /// boss.Phase3SetAttackPosition. Events without one are ignored.
        /// </summary>
        [Title("Attacks", 0)]
        [SerializeField]
        [EventID]
        private string attackPointsPhase3EventID = default(string);

        /// <summary>
        /// The first and second events on this track each call boss.InstantiateThunder. Later
        /// events are not counted, because both listeners unregister after firing.
        /// </summary>
        [SerializeField]
        [EventID]
        private string thunderAttackPhase3EventID = default(string);

        /// <summary>
        /// The first event on this track runs Phase4Start, and the second despawns the spheres
        /// through attack6ASpawner.DespawnSpheres.
        /// </summary>
        [Group("Phase4", "Sphere Attacks")]
        [SerializeField]
        [EventID]
        private string startPhase4EventID = default(string);

        /// <summary>
        /// The integer payload of each event is an index into phase4SphereAttackDirections and
        /// phase4SphereAttackSpeed, used by Phase4SetAttackDirection.
        /// </summary>
        [SerializeField]
        [EventID]
        private string sphereDirectionChangePhase4EventID = default(string);
        
        [SerializeField]
        [EventID]
        private string bossMovementCurvesPhase4EventID = default(string);

        [SerializeField]
        private TestMusicalBoss2MaskedAttack6ASpawner attack6ASpawner = default(
            TestMusicalBoss2MaskedAttack6ASpawner);

        /// <summary>
        /// This list is read at the same index as phase4SphereAttackSpeed, so both lists need an
        /// entry for every index the direction events can carry.
        /// </summary>
        [SerializeField]
        List<Vector2> phase4SphereAttackDirections = default(List<Vector2>);

        [SerializeField]
        List<float> phase4SphereAttackSpeed = default(List<float>);
        
        [SerializeField]
        [EventID]
        private string attack2PositionsPhase4EventID = default(string);

        /// <summary>
        /// The boss follows one curve per bossMovementCurvesPhase4EventID event, with the same
        /// rules as the phase 3 curves.
        /// </summary>
        [SerializeField]
        List<PixelPerfectBezierCurve> bossPhase4Bezier = default(List<PixelPerfectBezierCurve>);
        
        /// <summary>
        /// The first event on this track runs Phase5Start, and the second runs
        /// Phase5TeleportToStart.
        /// </summary>
        [Group("Phase5", "Run Attack")]
        [SerializeField]
        [EventID]
        private string startPhase5EventID = default(string);
        
        [SerializeField]
        [EventID]
        private string bossMovementCurvesPhase5EventID = default(string);

        /// <summary>
        /// This ID is not subscribed to here. It is passed to boss.PlayAttack5Step1 and
        /// boss.PlayAttack5Step2 on every walk step.
        /// </summary>
        [SerializeField]
        [EventID]
        private string bossAnimationCurvesPhase5EventID = default(string);
        
        /// <summary>
        /// The integer payload of each event selects the walk animation: 1 plays step one, and any
        /// other value plays step two.
        /// </summary>
        [SerializeField]
        [EventID]
        private string bossAnimationIntegersPhase5EventID = default(string);

        [SerializeField]
        private Transform phase5InitialPosition = default(Transform);
        
        /// <summary>
        /// Initialize hands the boss the end point of each curve in list order. The phase 5
        /// movement listener then follows the curves, one per event.
        /// </summary>
        [SerializeField]
        List<PixelPerfectBezierCurve> bossPhase5Bezier = default(List<PixelPerfectBezierCurve>);

        /// <summary>
        /// These are walk step counts at which the boss flips. Entries are matched one at a time by
        /// equality, so they must be strictly increasing: with [3, 7] the boss flips on steps 3 and
        /// 7, but with [3, 2] step 2 has already passed when entry 1 is checked, so it never
        /// matches and no later flip happens.
        /// </summary>
        [SerializeField]
        List<int> phase5StepsToFlipCount = default(List<int>);

        /// <summary>
        /// This is the walk step count from which shadows and lighting are spawned along with the
        /// dust. With 5, steps 1 to 4 spawn only dust, and step 5 and every later step also spawn a
        /// shadow and lighting.
        /// </summary>
        [SerializeField]
        int phase5StartEffectsStep;
        
        /// <summary>
        /// The first event on this track loads the Tower2 BossKaizo section through
        /// SceneScreensManager.
        /// </summary>
        [Group("Test", "Battle Ends")]
        [SerializeField]
        [EventID]
        private string startTestEventID = default(string);

        /// <summary>
        /// Every listener built by ActivateState is kept in one of these lists, according to its
        /// base type, so that ResetState can unregister it. Both lists stay null until the first
        /// ResetState.
        /// </summary>
        private List<KoreographerWithTimeInstance> koreographerWithTimeInstances;
        private List<KoreographerInstance> koreographerInstances;
        /// <summary>
        /// This is the hash of the animator's Speed parameter, computed once.
        /// KoreographerMoveToAnimatorSpeed also uses it, so any animator it drives must have a
        /// float parameter named Speed.
        /// </summary>
        private static readonly int ScrewSpeedAnimatorID = Animator.StringToHash("Speed");
        /// <summary>
        /// Counts phase 5 walk steps. Phase5Start zeroes it; ResetState does not.
        /// </summary>
        private int phase5FlipCounter;
        /// <summary>
        /// Index of the next phase5StepsToFlipCount entry to match. Phase5Start also zeroes it.
        /// </summary>
        private int phase5FlipIndex;

        public void Initialize()
        {
            // The dancer loops run after boss.Initialize and before ResetState, so every
            // subscription is in place before any background is reset or scrolled.
            boss.Initialize();
            foreach (var viewerDancer in smallViewerDancers)
            {
                viewerDancer.Initialize();
                smallViewerDancersBackground.OnScroll += viewerDancer.MoveWithScrolling;
            }

            foreach (var viewerDancer in bigFarViewerDancers)
            {
                viewerDancer.Initialize();
                tubeBackgroundFarBackground.OnScroll += viewerDancer.MoveWithScrolling;
            }

            foreach (var viewerDancer in bigNearViewerDancers)
            {
                viewerDancer.Initialize();
                tubeBackgroundNearBackground.OnScroll += viewerDancer.MoveWithScrolling;
            }

            // Collects the end point of each phase 5 curve (parameter 1) in list order. For three
            // curves, the boss receives three points, each one where its curve finishes.
            List<Vector3> points = new List<Vector3>();
            foreach (var phase4Bezier in bossPhase5Bezier)
            {
                points.Add(phase4Bezier.GetPointAt(1));
            }
            
            boss.SetPhase5MovementPoints(points);
            
            // ResetState creates the listener lists and poses the scene, so ActivateState can be
            // called afterwards.
            SaveState();
            ResetState();
        }

        public void SaveState()
        {
        }

        public void ResetState()
        {
            GameMaster.Instance.AudioManager.StopMusic();

            // On the first call both lists are still null, so both unregister loops are skipped.
            if (koreographerWithTimeInstances != null)
            {
                foreach (var koreographerWithTimeInstance in koreographerWithTimeInstances)
                {
                    koreographerWithTimeInstance.UnRegisterEvent();
                }
            }

            // New lists drop every old listener object, so the next ActivateState starts with
            // fresh counters and fresh list indexes.
            koreographerWithTimeInstances = new List<KoreographerWithTimeInstance>();

            if (koreographerInstances != null)
            {
                foreach (var koreographerInstance in koreographerInstances)
                {
                    koreographerInstance.UnRegisterEvent();
                }
            }

            koreographerInstances = new List<KoreographerInstance>();

            // Every root and decoration is switched on except the HUD, which stays hidden until
            // Phase3Start.
            throneRoot.SetActive(true);
            elevatorRoot.SetActive(true);
            hudRoot.SetActive(false);
            elevatorDeathPitRoot.SetActive(true);
            elevatorBoundariesRoot.SetActive(true);
            screw.SetActive(true);
            bossNamePresentation.SetActive(true);
            smallViewerDancersBackground.gameObject.SetActive(true);
            tubeBackgroundFarBackground.gameObject.SetActive(true);
            tubeBackgroundNearBackground.gameObject.SetActive(true);
            foregroundPhase2.gameObject.SetActive(true);
            movingForegroundPhase2.gameObject.SetActive(true);

            camera2D.IsFollowingTarget = false;

            // Restores the phase 1 starting bounds. The first numericBoundariesPhase1EventID event
            // replaces them with the target bounds.
            numericBoundariesPhase1Starting.ApplyNumericBoundaries();

            // The player is frozen in place with zero gravity and raycasts off. Only Phase3Start
            // restores gravity and raycasts.
            player.StopAllMovement();
            player.PlayerMovement.PixelPhysics2D.GravityScale = 0;
            player.PlayerMovement.PixelPhysics2D.DisableRaycasts();
            player.transform.position = playerPhase1StartingPosition.position;

            boss.transform.position = bossPhase1StartingPosition.position;
            boss.UnFlip();

            // The screw is given speed 0, and GearLoop is restarted at normalized time 0. The
            // animator is then disabled, so it does not advance until the first sample of a speed
            // listener enables it.
            screw.transform.position = screwPhase1StartingPosition.position;
            screwAnimator.SetFloat(ScrewSpeedAnimatorID, 0f);
            screwAnimator.Play("GearLoop", 0, 0f);
            screwAnimator.enabled = false;

            foregroundPhase2.transform.position = foregroundPhase2StartingPosition.position;
            movingForegroundPhase2.transform.position = movingForegroundPhase2StartingPosition.position;

            bossNamePresentation.transform.position = bossNamePhase2StartingPosition.position;

            // Each background is stopped and its scrolling reset, ready for the phase 2 speed
            // ramps.
            smallViewerDancersBackground.ScrollingSpeed = 0f;
            smallViewerDancersBackground.ResetScrolling();
            
            tubeBackgroundFarBackground.ScrollingSpeed = 0f;
            tubeBackgroundFarBackground.ResetScrolling();
            
            tubeBackgroundNearBackground.ScrollingSpeed = 0f;
            tubeBackgroundNearBackground.ResetScrolling();
        }

        public void ActivateState()
        {
            // Every phase is registered up front, in phase order. Each listener stays idle until
            // events with its own ID arrive, so later phases react only when the track reaches
            // their events.
            Phase1Koreographers();
            Phase2Koreographers();
            Phase3Koreographers();
            Phase4Koreographers();
            Phase5Koreographers();
            TestKoreographers();

            // Every listener is registered before this call, so all of them are in place before
            // musicStartDelay seconds pass and the music begins.
            TweenFactoryExtension.Delay(musicStartDelay, _ =>
                {
                    GameMaster.Instance.AudioManager.PlayMusic(gameMusicData, audioPoint);
                }
            );
        }

        private void Phase1Start()
        {
            // Leaves only the throne active for phase 1, and keeps the HUD hidden.
            hudRoot.SetActive(false);
            elevatorRoot.gameObject.SetActive(false);
            throneRoot.gameObject.SetActive(true);

            // Opens a callback section whose callback does nothing. Phase3Start removes it again
            // with RemoveCallbackSection.
            GameMaster.Instance.InputController.CreateCallbackSection(_ => { });
            // Repeats the frozen pose from ResetState at the moment phase 1 actually begins, and
            // also disables the pause dialog.
            player.transform.position = playerPhase1StartingPosition.position;
            player.StopAllMovement();
            player.PlayerMovement.PixelPhysics2D.GravityScale = 0;
            player.PlayerMovement.PixelPhysics2D.DisableRaycasts();
            player.DisablePauseDialog();

            boss.transform.position = bossPhase1StartingPosition.position;
            // The boss is returned to its phase 1 marker before the post-cinematic animation
            // starts.
            boss.PlayPostCinematic();

            screw.transform.position = screwPhase1StartingPosition.position;
        }

        private void Phase1Koreographers()
        {
            // Each counting listener below fires once, on the first event of its track.
            KoreographerCountPoints koreographerStartPhase1 =
                new KoreographerCountPoints(startPhase1EventID, 1, Phase1Start);
            koreographerStartPhase1.RegisterEvent();

            KoreographerCountPoints koreographerNumericBoundaries =
                new KoreographerCountPoints(numericBoundariesPhase1EventID, 1,
                    () =>
                    {
                        numericBoundariesPhase1Target.ApplyNumericBoundaries();
                    }
                );
            koreographerNumericBoundaries.RegisterEvent();

            KoreographerMoveToPosition koreographerPlayerPhase1 =
                new KoreographerMoveToPosition(playerPhase1EventID, player.transform,
                    playerPhase1StartingPosition, playerPhase1TargetPositions);
            koreographerPlayerPhase1.RegisterEvent();

            KoreographerMoveToPosition koreographerBossPhase1 =
                new KoreographerMoveToPosition(bossPhase1EventID, boss.transform,
                    bossPhase1StartingPosition, bossPhase1TargetPositions);
            koreographerBossPhase1.RegisterEvent();
            
            // The screw passes false for isPixelPerfect, so it takes the interpolated world
            // position directly, without WorldPositionToScreenPixel.
            KoreographerMoveToPosition koreographerScrewPhase1 =
                new KoreographerMoveToPosition(screwPhase1EventID, screw.transform,
                    screwPhase1StartingPosition, screwPhase1TargetPositions, false);
            koreographerScrewPhase1.RegisterEvent();

            KoreographerMoveToAnimatorSpeed koreographerScrewSpeedPhase1 =
                new KoreographerMoveToAnimatorSpeed(screwAnimatorPhase1EventID, screwAnimator,
                    screwAnimatorPhase1TargetSpeeds);
            koreographerScrewSpeedPhase1.RegisterEvent();

            // Counting listeners are added to koreographerInstances, and curve listeners to
            // koreographerWithTimeInstances, so ResetState can unregister every one of them.
            koreographerInstances.Add(koreographerStartPhase1);
            koreographerInstances.Add(koreographerNumericBoundaries);

            koreographerWithTimeInstances.Add(koreographerPlayerPhase1);
            koreographerWithTimeInstances.Add(koreographerBossPhase1);
            koreographerWithTimeInstances.Add(koreographerScrewPhase1);
            koreographerWithTimeInstances.Add(koreographerScrewSpeedPhase1);
        }

        private void Phase2Start()
        {
            // Switches from the throne to the elevator, the reverse of Phase1Start.
            elevatorRoot.gameObject.SetActive(true);
            throneRoot.gameObject.SetActive(false);
            
            // Every phase 2 object is snapped to its starting marker. Each phase 2 movement
            // listener captured that marker when it was built, so its first segment begins exactly
            // there.
            foregroundPhase2.transform.position = foregroundPhase2StartingPosition.position;
            movingForegroundPhase2.transform.position = movingForegroundPhase2StartingPosition.position;

            player.transform.position = playerPhase2StartingPosition.position;

            boss.transform.position = bossPhase2StartingPosition.position;
            boss.StartFloating();
            boss.PlayIdle2();
            
            bossNamePresentation.transform.position = bossNamePhase2StartingPosition.position;

            screw.transform.position = screwPhase2StartingPosition.position;
            // GearLoop is restarted from time 0 for phase 2, while the phase 2 speed listener
            // drives the Speed parameter.
            screwAnimator.Play("GearLoop", 0, 0f);

            smallViewerDancersBackground.ResetScrolling();
            tubeBackgroundFarBackground.ResetScrolling();
            tubeBackgroundNearBackground.ResetScrolling();
        }

        private void Phase2Koreographers()
        {
            KoreographerCountPoints koreographerStartPhase2 =
                new KoreographerCountPoints(startPhase2EventID, 1, Phase2Start);
            koreographerStartPhase2.RegisterEvent();

            // The static foreground does not loop: after its last target it unregisters and stays
            // at that target.
            KoreographerMoveToPosition koreographerForegroundPhase2 =
                new KoreographerMoveToPosition(foregroundPhase2EventID, foregroundPhase2,
                    foregroundPhase2StartingPosition,
                    foregroundPhase2TargetPositions);
            koreographerForegroundPhase2.RegisterEvent();
            
            // The last true sets isLoop, so this foreground returns to its starting marker after
            // the final target and keeps cycling while events continue.
            KoreographerMoveToPosition koreographerMovingForegroundPhase2 =
                new KoreographerMoveToPosition(movingForegroundPhase2EventID, movingForegroundPhase2,
                    movingForegroundPhase2StartingPosition,
                    movingForegroundPhase2TargetPositions, true, true);
            koreographerMovingForegroundPhase2.RegisterEvent();

            KoreographerMoveToPosition koreographerPlayerPhase2 =
                new KoreographerMoveToPosition(playerPhase2EventID, player.transform,
                    playerPhase2StartingPosition, playerPhase2TargetPositions);
            koreographerPlayerPhase2.RegisterEvent();

            KoreographerMoveToPosition koreographerBossPhase2 =
                new KoreographerMoveToPosition(bossPhase2EventID, boss.transform,
                    bossPhase2StartingPosition, bossPhase2TargetPositions);
            koreographerBossPhase2.RegisterEvent();

            KoreographerMoveToPosition koreographerBossNamePhase2 =
                new KoreographerMoveToPosition(bossNamePresentationPhase2EventID, bossNamePresentation.transform,
                    bossNamePhase2StartingPosition, bossNamePhase2TargetPositions);
            koreographerBossNamePhase2.RegisterEvent();

            KoreographerMoveToPosition koreographerScrewPhase2 =
                new KoreographerMoveToPosition(screwPhase2EventID, screw.transform,
                    screwPhase2StartingPosition, screwPhase2TargetPositions, false);
            koreographerScrewPhase2.RegisterEvent();

            // Each MinMaxFloatList is converted with ToList, because the speed listeners take a
            // List of MinMaxFloat.
            KoreographerMoveToAnimatorSpeed koreographerScrewSpeedPhase2 =
                new KoreographerMoveToAnimatorSpeed(screwAnimatorPhase2EventID, screwAnimator,
                    screwAnimatorPhase2TargetRotationSpeeds.ToList());
            koreographerScrewSpeedPhase2.RegisterEvent();

            KoreographerMoveToBackgroundSpeed koreographerSmallViewerDancersBackgroundSpeedPhase2 =
                new KoreographerMoveToBackgroundSpeed(smallViewerDancersBackgroundPhase2EventID,
                    smallViewerDancersBackground, smallViewerDancersBackgroundPhase2TargetRotationSpeeds.ToList());
            koreographerSmallViewerDancersBackgroundSpeedPhase2.RegisterEvent();

            KoreographerMoveToBackgroundSpeed koreographerTubeFarBackgroundSpeedPhase2 =
                new KoreographerMoveToBackgroundSpeed(tubeBackgroundFarPhase2EventID,
                    tubeBackgroundFarBackground, tubeBackgroundFarPhase2TargetRotationSpeeds.ToList());
            koreographerTubeFarBackgroundSpeedPhase2.RegisterEvent();
            
            KoreographerMoveToBackgroundSpeed koreographerTubeNearBackgroundSpeedPhase2 =
                new KoreographerMoveToBackgroundSpeed(tubeBackgroundNearPhase2EventID,
                    tubeBackgroundNearBackground, tubeBackgroundNearPhase2TargetRotationSpeeds.ToList());
            koreographerTubeNearBackgroundSpeedPhase2.RegisterEvent();

            koreographerInstances.Add(koreographerStartPhase2);
            
            koreographerWithTimeInstances.Add(koreographerForegroundPhase2);
            koreographerWithTimeInstances.Add(koreographerMovingForegroundPhase2);
            koreographerWithTimeInstances.Add(koreographerPlayerPhase2);
            koreographerWithTimeInstances.Add(koreographerBossPhase2);
            koreographerWithTimeInstances.Add(koreographerBossNamePhase2);
            koreographerWithTimeInstances.Add(koreographerScrewPhase2);
            koreographerWithTimeInstances.Add(koreographerScrewSpeedPhase2);
            koreographerWithTimeInstances.Add(koreographerSmallViewerDancersBackgroundSpeedPhase2);
            koreographerWithTimeInstances.Add(koreographerTubeFarBackgroundSpeedPhase2);
            koreographerWithTimeInstances.Add(koreographerTubeNearBackgroundSpeedPhase2);
        }

        private void TestKoreographers()
        {
            // The final counting listener fires on the first event of startTestEventID. It logs,
            // then shows the Tower2 BossKaizo screen.
            KoreographerCountPoints koreographerStartTest =
                new KoreographerCountPoints(startTestEventID, 1, () =>
                    {
                        L.Method("Loading Boss Kaizo.");
                        GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower2, StageSection.BossKaizo);
                    }
                );
            koreographerStartTest.RegisterEvent();

            koreographerInstances.Add(koreographerStartTest);
        }
        
        private void Phase3Start()
        {
            // Shows the HUD, removes the input callback section added in Phase1Start, and restores
            // gravity 1 and raycasts, giving movement back to the player.
            hudRoot.SetActive(true);
            GameMaster.Instance.InputController.RemoveCallbackSection();
            player.PlayerMovement.PixelPhysics2D.GravityScale = 1;
            player.PlayerMovement.PixelPhysics2D.EnableRaycasts();
            // Starts the first attack and its animation in the same step as the player is
            // released.
            boss.Phase3FirstAttack();
            boss.PlayAttack2();
        }
        
        private void Phase3Koreographers()
        {
            KoreographerCountPoints koreographerStartPhase3 =
                new KoreographerCountPoints(startPhase3EventID, 1, Phase3Start);
            koreographerStartPhase3.RegisterEvent();
            
            // This listener shares startPhase3EventID with the one above but keeps its own
            // counter, so it fires on the second event of that track.
            KoreographerCountPoints koreographerStartPhase3_2 =
                new KoreographerCountPoints(startPhase3EventID, 2, boss.Phase3SecondAttack);
            koreographerStartPhase3_2.RegisterEvent();

            KoreographerBezierToPosition koreographerBossCurvePhase3 =
                new KoreographerBezierToPosition(bossCurvePhase3EventID, boss.transform,
                    bossPhase3Beziers);
            koreographerBossCurvePhase3.RegisterEvent();

            // Each listener below counts every bossPointsPhase3EventID event independently and
            // fires on its own number. For example, the second event flips the boss and the third
            // plays attack 2.
            KoreographerCountPoints koreographerBossPointsPhase31 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 1, boss.PlayIdle2);
            koreographerBossPointsPhase31.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase32 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 2, boss.Flip);
            koreographerBossPointsPhase32.RegisterEvent();

            KoreographerCountPoints koreographerBossPointsPhase33 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 3, boss.PlayAttack2);
            koreographerBossPointsPhase33.RegisterEvent();

            KoreographerCountPoints koreographerBossPointsPhase34 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 4, boss.PlayIdle2);
            koreographerBossPointsPhase34.RegisterEvent();

            // Two listeners wait for the sixth event, so on that event the boss is unflipped and
            // also set to idle 3.
            KoreographerCountPoints koreographerBossPointsPhase36 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 6, boss.UnFlip);
            koreographerBossPointsPhase36.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase361 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 6, boss.PlayIdle3);
            koreographerBossPointsPhase361.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase37 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 7, boss.PlayAttack3);
            koreographerBossPointsPhase37.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase38 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 8, boss.PlayIdle3);
            koreographerBossPointsPhase38.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase39 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 9, boss.PlayIdle2);
            koreographerBossPointsPhase39.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase310 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 10, boss.PlayAttack2);
            koreographerBossPointsPhase310.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase311 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 11, boss.PlayIdle2);
            koreographerBossPointsPhase311.RegisterEvent();

            // This listener never unregisters itself. It forwards every integer payload on
            // attackPointsPhase3EventID until ResetState removes it.
            KoreographerInteger koreographerAttackPointsPhase3 =
                new KoreographerInteger(attackPointsPhase3EventID, boss.Phase3SetAttackPosition);
            koreographerAttackPointsPhase3.RegisterEvent();

            KoreographerCountPoints koreographerThunderAttackPhase31 =
                new KoreographerCountPoints(thunderAttackPhase3EventID, 1, boss.InstantiateThunder);
            koreographerThunderAttackPhase31.RegisterEvent();
            
            KoreographerCountPoints koreographerThunderAttackPhase32 =
                new KoreographerCountPoints(thunderAttackPhase3EventID, 2, boss.InstantiateThunder);
            koreographerThunderAttackPhase32.RegisterEvent();

            // This is the third listener on startPhase3EventID. It fires on the third event of
            // that track.
            KoreographerCountPoints koreographerStartPhase33 =
                new KoreographerCountPoints(startPhase3EventID, 3, boss.Phase3AttackSixth);
            koreographerStartPhase33.RegisterEvent();
            
            // Events 12 to 14 continue the idle-attack-idle pattern with the third animation set.
            KoreographerCountPoints koreographerBossPointsPhase3121 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 12, boss.PlayIdle3);
            koreographerBossPointsPhase3121.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase3122 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 13, boss.PlayAttack3);
            koreographerBossPointsPhase3122.RegisterEvent();
            
            KoreographerCountPoints koreographerBossPointsPhase3123 =
                new KoreographerCountPoints(bossPointsPhase3EventID, 14, boss.PlayIdle3);
            koreographerBossPointsPhase3123.RegisterEvent();

            // Every counting and integer listener of phase 3 goes into koreographerInstances. Only
            // the curve follower goes into the other list.
            koreographerInstances.Add(koreographerStartPhase3);
            koreographerInstances.Add(koreographerStartPhase3_2);
            koreographerInstances.Add(koreographerBossPointsPhase31);
            koreographerInstances.Add(koreographerBossPointsPhase32);
            koreographerInstances.Add(koreographerBossPointsPhase33);
            koreographerInstances.Add(koreographerBossPointsPhase34);
            koreographerInstances.Add(koreographerBossPointsPhase36);
            koreographerInstances.Add(koreographerBossPointsPhase361);
            koreographerInstances.Add(koreographerBossPointsPhase37);
            koreographerInstances.Add(koreographerBossPointsPhase38);
            koreographerInstances.Add(koreographerBossPointsPhase39);
            koreographerInstances.Add(koreographerBossPointsPhase310);
            koreographerInstances.Add(koreographerBossPointsPhase311);
            koreographerInstances.Add(koreographerAttackPointsPhase3);
            koreographerInstances.Add(koreographerThunderAttackPhase31);
            koreographerInstances.Add(koreographerThunderAttackPhase32);
            koreographerInstances.Add(koreographerStartPhase33);
            koreographerInstances.Add(koreographerBossPointsPhase3121);
            koreographerInstances.Add(koreographerBossPointsPhase3122);
            koreographerInstances.Add(koreographerBossPointsPhase3123);

            koreographerWithTimeInstances.Add(koreographerBossCurvePhase3);
        }

        private void Phase4Start()
        {
            // Starts spawning spheres and the phase 4 attack, and sets the boss to idle 3.
            attack6ASpawner.StartSpawnSpheres();
            boss.Phase4AttackStart();
            boss.PlayIdle3();
        }
        
        private void Phase4Koreographers()
        {
            KoreographerCountPoints koreographerStartPhase4 =
                new KoreographerCountPoints(startPhase4EventID, 1, Phase4Start);
            koreographerStartPhase4.RegisterEvent();
            
            // The second startPhase4EventID event despawns the spheres that Phase4Start began
            // spawning.
            KoreographerCountPoints koreographerStopPhase4 =
                new KoreographerCountPoints(startPhase4EventID, 2, attack6ASpawner.DespawnSpheres);
            koreographerStopPhase4.RegisterEvent();

            KoreographerInteger koreographerSphereDirectionPhase4 =
                new KoreographerInteger(sphereDirectionChangePhase4EventID,
                    Phase4SetAttackDirection);
            koreographerSphereDirectionPhase4.RegisterEvent();
            
            // Forwards every integer payload to boss.Phase4SetAttackPosition until ResetState
            // removes this listener.
            KoreographerInteger koreographerAttack2PositionsPhase4 =
                new KoreographerInteger(attack2PositionsPhase4EventID, boss.Phase4SetAttackPosition);
            koreographerAttack2PositionsPhase4.RegisterEvent();

            KoreographerBezierToPosition koreographerBossCurvePhase4 =
                new KoreographerBezierToPosition(bossMovementCurvesPhase4EventID, boss.transform,
                    bossPhase4Bezier);
            koreographerBossCurvePhase4.RegisterEvent();
            
            koreographerInstances.Add(koreographerStartPhase4);
            koreographerInstances.Add(koreographerStopPhase4);
            koreographerInstances.Add(koreographerSphereDirectionPhase4);
            koreographerInstances.Add(koreographerAttack2PositionsPhase4);
            
            koreographerWithTimeInstances.Add(koreographerBossCurvePhase4);
        }
        
        private void Phase4SetAttackDirection(int index)
        {
            // The payload index selects a direction, which is normalized and scaled by the speed
            // at the same index. For example, direction (3, 4) with speed 2 gives (0.6, 0.8) * 2 =
            // (1.2, 1.6). An index past the end of either list throws ArgumentOutOfRangeException.
            attack6ASpawner.MoveOnDirection(phase4SphereAttackDirections[index].normalized *
                                            phase4SphereAttackSpeed[index]);
        }

        private void Phase5Start()
        {
            // Besides starting the attack, this zeroes both flip trackers, so the flip schedule in
            // phase5StepsToFlipCount starts from its first entry.
            boss.PlayStandTeleport();
            boss.Phase5AttackStart();
            phase5FlipIndex = 0;
            phase5FlipCounter = 0;
        }
        
        private void Phase5Koreographers()
        {
            KoreographerCountPoints koreographerStartPhase5 =
                new KoreographerCountPoints(startPhase5EventID, 1, Phase5Start);
            koreographerStartPhase5.RegisterEvent();
            
            // The second startPhase5EventID event moves the boss to phase5InitialPosition and
            // plays the teleport animation.
            KoreographerCountPoints koreographerTeleportToStartPhase5 =
                new KoreographerCountPoints(startPhase5EventID, 2, Phase5TeleportToStart);
            koreographerTeleportToStartPhase5.RegisterEvent();

            // The boss follows bossPhase5Bezier one curve per event. Initialize gave the boss the
            // end points of these same curves.
            KoreographerBezierToPosition koreographerBossCurvePhase5 =
                new KoreographerBezierToPosition(bossMovementCurvesPhase5EventID, boss.transform,
                    bossPhase5Bezier);
            koreographerBossCurvePhase5.RegisterEvent();

            // Each integer event on bossAnimationIntegersPhase5EventID is one walk step, handled
            // by Phase5BossWalkAnimations.
            KoreographerInteger koreographerBossAnimationsIntegerPhase5 =
                new KoreographerInteger(bossAnimationIntegersPhase5EventID, Phase5BossWalkAnimations);
            koreographerBossAnimationsIntegerPhase5.RegisterEvent();

            koreographerInstances.Add(koreographerStartPhase5);
            koreographerInstances.Add(koreographerTeleportToStartPhase5);
            koreographerInstances.Add(koreographerBossAnimationsIntegerPhase5);
            
            koreographerWithTimeInstances.Add(koreographerBossCurvePhase5);
        }

        private void Phase5TeleportToStart()
        {
            // Moves the boss first, so the teleport animation plays at the phase 5 starting spot.
            boss.transform.position = phase5InitialPosition.position;
            boss.PlayPreCinematicTeleport();
        }

        private void Phase5BossWalkAnimations(int animationsClip)
        {
            // Each call counts one step and always spawns dust. With phase5StartEffectsStep 5 and
            // phase5StepsToFlipCount [3, 7], the boss flips on steps 3 and 7, and from step 5
            // onward every step also spawns a shadow and lighting.
            phase5FlipCounter++;
            boss.InstantiateDust4();
                
            // A payload of 1 plays step one with a shadow argument of true. Any other value plays
            // step two with false.
            if (animationsClip == 1)
            {
                boss.PlayAttack5Step1(bossAnimationCurvesPhase5EventID);
                
                if (phase5FlipCounter >= phase5StartEffectsStep)
                {
                    boss.InstantiateShadow(true);
                }
            }
            else
            {
                boss.PlayAttack5Step2(bossAnimationCurvesPhase5EventID);
                
                if (phase5FlipCounter >= phase5StartEffectsStep)
                {
                    boss.InstantiateShadow(false);
                }
            }
                
            if (phase5FlipCounter >= phase5StartEffectsStep)
            {
                boss.InstantiateLighting();
            }

            // The Count check stops flipping once every entry has been used, and it also guards
            // the index into the list. Only one entry can match per step, because the index
            // advances by one after a match.
            if (phase5StepsToFlipCount.Count > phase5FlipIndex &&
                phase5FlipCounter == phase5StepsToFlipCount[phase5FlipIndex])
            {
                boss.FlipOrUnFlip();
                phase5FlipIndex++;
            }
        }

        /// <summary>
        /// A concrete, Serializable subclass of InspectorList of MinMaxFloat, used for the phase 2
        /// speed fields. ToList turns it into the list the speed listeners take.
        /// </summary>
        [Serializable]
        private class MinMaxFloatList : InspectorList<MinMaxFloat>
        {
        }

        /// <summary>
        /// Base for listeners registered through RegisterForEventsWithTime. Their handlers receive
        /// the current sample time, so they can evaluate an event's curve at that time rather than
        /// only reacting once.
        /// </summary>
        private abstract class KoreographerWithTimeInstance
        {
            /// <summary>
            /// The event ID used by both RegisterEvent and UnRegisterEvent, so unregistering
            /// targets the same track that was registered.
            /// </summary>
            private readonly string eventID;

            protected KoreographerWithTimeInstance(string eventID)
            {
                this.eventID = eventID;
            }

            protected abstract void KoreographerWithTimeHandler(KoreographyEvent koreographyEvent, int sampleTime,
                int sampleDelta, DeltaSlice deltaSlice);

            public void RegisterEvent()
            {
                Koreographer.Instance.RegisterForEventsWithTime(eventID, KoreographerWithTimeHandler);
            }

            public void UnRegisterEvent()
            {
                Koreographer.Instance.UnregisterForEvents(eventID, KoreographerWithTimeHandler);
            }
        }

        /// <summary>
        /// Base for listeners registered through RegisterForEvents. Their handler receives only the
        /// event, so it can count events or read a payload.
        /// </summary>
        private abstract class KoreographerInstance
        {
            private readonly string eventID;

            protected KoreographerInstance(string eventID)
            {
                this.eventID = eventID;
            }

            protected abstract void KoreographerHandler(KoreographyEvent koreographyEvent);

            public void RegisterEvent()
            {
                Koreographer.Instance.RegisterForEvents(eventID, KoreographerHandler);
            }

            public void UnRegisterEvent()
            {
                Koreographer.Instance.UnregisterForEvents(eventID, KoreographerHandler);
            }
        }

        /// <summary>
        /// Moves a Transform along straight segments, one segment per event. Each segment starts
        /// where the previous one ended, and the object snaps onto the target when the event
        /// completes.
        /// </summary>
        private class KoreographerMoveToPosition : KoreographerWithTimeInstance
        {
            private readonly Transform target;
            private readonly List<Transform> targetPositions;
            /// <summary>
            /// Index of the last target, equal to the list count minus 1. SetNextPosition compares
            /// against it to decide between advancing, looping and unregistering.
            /// </summary>
            private readonly int maxTargetPositionIndex;
            private readonly bool isPixelPerfect;
            private readonly bool isLoop;
            private readonly Vector3 startingPosition;

            private int currentTargetPositionIndex;
            /// <summary>
            /// The two ends of the segment being interpolated. The first segment runs from the
            /// starting marker to entry 0.
            /// </summary>
            private Vector3 currentStartingPosition;
            private Vector3 currentTargetPosition;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="target">Target.</param>
            /// <param name="startingPosition">Starting position.</param>
            /// <param name="targetPositions">Target positions.</param>
            /// <param name="isPixelPerfect">If set to <c>true</c> is pixel perfect.</param>
            /// <param name="isLoop">If set to <c>true</c>, the movement will start back from the first element of the
            /// target position list.</param>
            public KoreographerMoveToPosition(string eventID, Transform target, Transform startingPosition,
                List<Transform> targetPositions, bool isPixelPerfect = true, bool isLoop = false) : base(
                eventID)
            {
                this.target = target;
                this.targetPositions = targetPositions;
                // An empty list gives -1 here, and reading entry 0 below throws
                // ArgumentOutOfRangeException, so at least one target is required.
                maxTargetPositionIndex = this.targetPositions.Count - 1;
                this.isPixelPerfect = isPixelPerfect;
                this.isLoop = isLoop;
                // The starting marker's position is captured once, at construction. Target entries
                // are read only when they are reached, so moving a target marker before then
                // changes the path.
                this.startingPosition = startingPosition.position;

                currentTargetPositionIndex = 0;
                currentStartingPosition = this.startingPosition;
                currentTargetPosition = this.targetPositions[currentTargetPositionIndex].position;
            }

            protected override void KoreographerWithTimeHandler(KoreographyEvent koreographyEvent, int sampleTime,
                int sampleDelta,
                DeltaSlice deltaSlice)
            {
                // Events without a curve payload are ignored by this listener.
                if (!koreographyEvent.HasCurvePayload())
                {
                    return;
                }

                // The curve value at this sample is the interpolation factor, and Vector3.Lerp
                // clamps it to 0 to 1. For example, 0.25 places the object a quarter of the way
                // from the segment start to its target.
                float currentEventTime = koreographyEvent.GetValueOfCurveAtTime(sampleTime);
                Vector3 currentPosition = Vector3.Lerp(currentStartingPosition, currentTargetPosition,
                    currentEventTime);
                // With isPixelPerfect set, the interpolated point is passed through
                // WorldPositionToScreenPixel before it is assigned.
                target.position = isPixelPerfect
                    ? Settings<PixelPerfect>.Instance.WorldPositionToScreenPixel(currentPosition)
                    : currentPosition;

                // When the fraction of the event elapsed reaches 1, the object is snapped exactly
                // onto the target, without pixel conversion. The next segment is then prepared, so
                // the following event starts from that exact point.
                if (koreographyEvent.GetEventDeltaAtSampleTime(sampleTime) >= 1f)
                {
                    target.position = currentTargetPosition;
                    SetNextPosition();
                }
            }

            private void SetNextPosition()
            {
                // With start S and targets [A, B]: the first event runs S to A, and the second
                // runs A to B. The index then reaches 2, which is past the maximum of 1. With
                // looping, the third event runs S to A again; without it, the listener unregisters
                // and ignores any further events.
                currentTargetPositionIndex++;

                if (currentTargetPositionIndex <= maxTargetPositionIndex)
                {
                    currentStartingPosition = currentTargetPosition;
                    currentTargetPosition = targetPositions[currentTargetPositionIndex].position;
                }
                else if (isLoop)
                {
                    currentTargetPositionIndex = 0;
                    currentStartingPosition = startingPosition;
                    currentTargetPosition = targetPositions[currentTargetPositionIndex].position;
                }
                else
                {
                    UnRegisterEvent();
                }
            }
        }
        
        /// <summary>
        /// Moves a Transform along one Bezier curve per event, placing it at the curve point for
        /// the event's current curve value. Unlike KoreographerMoveToPosition, nothing is snapped
        /// when an event completes.
        /// </summary>
        private class KoreographerBezierToPosition : KoreographerWithTimeInstance
        {
            private readonly Transform target;
            private readonly List<PixelPerfectBezierCurve> targetBeziers;
            private readonly int maxTargetPositionIndex;
            private readonly bool isLoop;

            private int currentTargetPositionIndex;
            private PixelPerfectBezierCurve currentBezierCurve;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="target">Target.</param>
            /// <param name="targetBeziers">Target beziers.</param>
            /// <param name="isLoop">If set to <c>true</c>, the movement will start back from the first element of the
            /// target position list.</param>
            public KoreographerBezierToPosition(string eventID, Transform target, List<PixelPerfectBezierCurve> targetBeziers, bool isLoop = false) : base(
                eventID)
            {
                this.target = target;
                this.targetBeziers = targetBeziers;
                // An empty curve list throws ArgumentOutOfRangeException on the read of entry 0
                // below.
                maxTargetPositionIndex = this.targetBeziers.Count - 1;
                this.isLoop = isLoop;

                currentTargetPositionIndex = 0;
                currentBezierCurve = targetBeziers[currentTargetPositionIndex];
            }

            protected override void KoreographerWithTimeHandler(KoreographyEvent koreographyEvent, int sampleTime,
                int sampleDelta,
                DeltaSlice deltaSlice)
            {
                // Events without a curve payload are skipped, exactly as in the straight-line
                // mover.
                if (!koreographyEvent.HasCurvePayload())
                {
                    return;
                }

                float currentEventTime = koreographyEvent.GetValueOfCurveAtTime(sampleTime);
                // The event's curve value is used as the parameter for GetPointAt on the current
                // curve.
                target.position = currentBezierCurve.GetPointAt(currentEventTime);

                // When the event completes, the next curve is selected. The object keeps the
                // position from this last sample.
                if (koreographyEvent.GetEventDeltaAtSampleTime(sampleTime) >= 1f)
                {
                    SetNextPosition();
                }
            }

            private void SetNextPosition()
            {
                // This follows the same advance, loop or unregister rule as
                // KoreographerMoveToPosition. ActivateState builds every Bezier mover here without
                // isLoop, so each one unregisters after its last curve.
                currentTargetPositionIndex++;

                if (currentTargetPositionIndex <= maxTargetPositionIndex)
                {
                    currentBezierCurve = targetBeziers[currentTargetPositionIndex];
                }
                else if (isLoop)
                {
                    currentTargetPositionIndex = 0;
                    currentBezierCurve = targetBeziers[currentTargetPositionIndex];
                }
                else
                {
                    UnRegisterEvent();
                }
            }
        }

        /// <summary>
        /// Ramps an animator's Speed parameter from min to max over each event, using one
        /// MinMaxFloat per event. There is no loop option, so it unregisters after the last entry.
        /// </summary>
        private class KoreographerMoveToAnimatorSpeed : KoreographerWithTimeInstance
        {
            private readonly Animator target;
            private readonly List<MinMaxFloat> targetSpeeds;
            /// <summary>
            /// Index of the last speed entry. An empty list makes the constructor throw when it
            /// reads entry 0.
            /// </summary>
            private readonly int maxTargetSpeedIndex;

            private int currentTargetSpeedIndex;
            private float currentStartingSpeed;
            private float currentTargetSpeed;


            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="target">Target.</param>
            /// <param name="targetSpeeds">Min and Max speed values.</param>
            public KoreographerMoveToAnimatorSpeed(string eventID, Animator target, List<MinMaxFloat> targetSpeeds)
                : base(eventID)
            {
                this.target = target;
                this.targetSpeeds = targetSpeeds;
                maxTargetSpeedIndex = this.targetSpeeds.Count - 1;

                currentTargetSpeedIndex = 0;
                currentStartingSpeed = this.targetSpeeds[currentTargetSpeedIndex].min;
                currentTargetSpeed = this.targetSpeeds[currentTargetSpeedIndex].max;
            }

            protected override void KoreographerWithTimeHandler(KoreographyEvent koreographyEvent, int sampleTime,
                int sampleDelta, DeltaSlice deltaSlice)
            {
                if (!koreographyEvent.HasCurvePayload())
                {
                    return;
                }

                float currentEventTime = koreographyEvent.GetValueOfCurveAtTime(sampleTime);

                // Every sample enables the animator, undoing the disable from ResetState as soon
                // as the first event is sampled.
                target.enabled = true;
                // Mathf.Lerp clamps the curve value to 0 to 1. For example, with min 0, max 2 and
                // a curve value of 0.5, Speed is set to 1.
                target.SetFloat(ScrewSpeedAnimatorID, Mathf.Lerp(currentStartingSpeed, currentTargetSpeed,
                    currentEventTime));

                if (koreographyEvent.GetEventDeltaAtSampleTime(sampleTime) >= 1f)
                {
                    SetNextPosition();
                }
            }

            private void SetNextPosition()
            {
                // Each completed event moves to the next min-to-max pair. After the last pair, the
                // Speed parameter keeps the value from the final sample.
                currentTargetSpeedIndex++;

                if (currentTargetSpeedIndex <= maxTargetSpeedIndex)
                {
                    currentStartingSpeed = targetSpeeds[currentTargetSpeedIndex].min;
                    currentTargetSpeed = targetSpeeds[currentTargetSpeedIndex].max;
                }
                else
                {
                    UnRegisterEvent();
                }
            }
        }
        
        /// <summary>
        /// Ramps a BackgroundParallax scroll speed over each event, with the same min-to-max and
        /// unregister rules as the animator speed listener.
        /// </summary>
        private class KoreographerMoveToBackgroundSpeed : KoreographerWithTimeInstance
        {
            private readonly BackgroundParallax target;
            private readonly List<MinMaxFloat> targetSpeeds;
            private readonly int maxTargetSpeedIndex;

            private int currentTargetSpeedIndex;
            private float currentStartingSpeed;
            private float currentTargetSpeed;


            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="target">Target.</param>
            /// <param name="targetSpeeds">Min and Max speed values.</param>
            public KoreographerMoveToBackgroundSpeed(string eventID, BackgroundParallax target, List<MinMaxFloat> targetSpeeds)
                : base(eventID)
            {
                this.target = target;
                this.targetSpeeds = targetSpeeds;
                maxTargetSpeedIndex = this.targetSpeeds.Count - 1;

                currentTargetSpeedIndex = 0;
                currentStartingSpeed = this.targetSpeeds[currentTargetSpeedIndex].min;
                currentTargetSpeed = this.targetSpeeds[currentTargetSpeedIndex].max;
            }

            protected override void KoreographerWithTimeHandler(KoreographyEvent koreographyEvent, int sampleTime,
                int sampleDelta, DeltaSlice deltaSlice)
            {
                if (!koreographyEvent.HasCurvePayload())
                {
                    return;
                }

                float currentEventTime = koreographyEvent.GetValueOfCurveAtTime(sampleTime);

                // For example, with min 1, max 3 and a curve value of 0.25, ScrollingSpeed becomes
                // 1.5. The clamp in Mathf.Lerp keeps the value within the two ends of the pair.
                target.ScrollingSpeed = Mathf.Lerp(currentStartingSpeed, currentTargetSpeed,
                    currentEventTime);

                if (koreographyEvent.GetEventDeltaAtSampleTime(sampleTime) >= 1f)
                {
                    SetNextPosition();
                }
            }

            private void SetNextPosition()
            {
                // After the final pair, the listener unregisters, and the background keeps the
                // speed from its last sample until ResetState zeroes it.
                currentTargetSpeedIndex++;

                if (currentTargetSpeedIndex <= maxTargetSpeedIndex)
                {
                    currentStartingSpeed = targetSpeeds[currentTargetSpeedIndex].min;
                    currentTargetSpeed = targetSpeeds[currentTargetSpeedIndex].max;
                }
                else
                {
                    UnRegisterEvent();
                }
            }
        }

        /// <summary>
        /// Fires its action once, on the event whose running count equals pointsToCount, then
        /// unregisters. The counter starts at 0 and is raised before the check, so a pointsToCount
        /// of zero or below never matches.
        /// </summary>
        private class KoreographerCountPoints : KoreographerInstance
        {
            private readonly int pointsToCount;
            private readonly Action onCountReached;

            private int pointCounter;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="pointsToCount">Points to count.</param>
            /// <param name="onCountReached">On count reached.</param>
            public KoreographerCountPoints(string eventID, int pointsToCount, Action onCountReached) : base(eventID)
            {
                this.pointsToCount = pointsToCount;
                this.onCountReached = onCountReached;

                pointCounter = 0;
            }

            protected override void KoreographerHandler(KoreographyEvent koreographyEvent)
            {
                // Each instance has its own counter. Several instances can share one event ID and
                // fire on different event numbers of the same track.
                pointCounter++;

                if (pointCounter == pointsToCount)
                {
                    // The action runs before UnRegisterEvent, so if the action throws, the
                    // listener is left registered.
                    onCountReached();
                    UnRegisterEvent();
                }
            }
        }

        /// <summary>
        /// Forwards the integer payload of every event to a callback. Unlike
        /// KoreographerCountPoints, it never unregisters itself; it stays active until ResetState.
        /// </summary>
        private class KoreographerInteger : KoreographerInstance
        {
            private Action<int> onEventCalled;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventID">The event identification.</param>
            /// <param name="onEventCalled">Int value called.</param>
            public KoreographerInteger(string eventID, Action<int> onEventCalled) : base(eventID)
            {
                this.onEventCalled = onEventCalled;
            }

            protected override void KoreographerHandler(KoreographyEvent koreographyEvent)
            {
                // Events without an integer payload are ignored, so only events that carry a value
                // reach the callback.
                if (!koreographyEvent.HasIntPayload())
                {
                    return;
                }

                int intValue = koreographyEvent.GetIntValue();
                onEventCalled(intValue);
            }
        }
    }
}
