/*
 * Runs one stage section scene through its show and hide lifecycle. Before the scene shows, it
 * restores the time scale, requests an opening transition and runs Initialize. Initialize records
 * the stage state, starts or defers music, and decides whether this load is a hard checkpoint
 * respawn. It then initializes every serialized level element and subscribes player handlers to
 * their events. Once the transition ends, ActivateElements runs after a delay and either activates
 * everything at once or plays an intro cinematic whose completion callback is ActivateEverything.
 * The isHardCheckpointRespawn flag is set once during Initialize and read later by the player,
 * cinematic and pre-boss door steps, so InitializeHardCheckpoint must run before those steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.Test;

namespace ObveRio.LinkedMask.Engine
{
    public class GameStageSectionScreenEngine : SceneScreen
    {
        
        /// <summary>
        /// Root of the HUD. ActivateEverything switches it on in every section except BossKaizo.
        /// </summary>
        [Group("Manual Setup", "")]
        [Header("Elements")]
        [SerializeField]
        protected Transform hudRoot;

        [SerializeField]
        protected GameMusicData gameMusicData;

        [SerializeField]
        protected Transform audioPoint;
        
        /// <summary>
        /// Delay passed to Invoke in ScreenAfterShows before ActivateElements runs.
        /// </summary>
        [Header("Configurations")]
        [SerializeField]
        private float delayTimeToIntroCinematic;
        
        /// <summary>
        /// Stage this scene belongs to. It is recorded in the player data, used to look up the
        /// stage weapon, passed to the stage intro cinematic, and checked for the Tower2 mask
        /// unlock.
        /// </summary>
        [SerializeField]
        protected Stage currentStage;
        
        /// <summary>
        /// Section this scene belongs to. It drives the hard checkpoint rules, opens the key door
        /// in the Sword section, and selects the Tower2 mask unlock.
        /// </summary>
        [SerializeField]
        protected StageSection currentStageSection;

        /// <summary>
        /// Target of nearly every handler subscription in this class. Initialize dereferences it
        /// with no null check.
        /// </summary>
        [Group("Automatic Setup", "")]
        [SerializeField]
        protected Player player;

        /// <summary>
        /// Passed to the checkpoint controller. Its OnPostMoveUpdate event also moves the kaizo
        /// pillar after each camera move.
        /// </summary>
        [SerializeField]
        protected TestPixelPerfectCamera2D mainCamera;

        /// <summary>
        /// First choice in PlayIntroCinematic, ahead of the stage and boss intro controllers.
        /// </summary>
        [SerializeField]
        private ZoneIntroCinematicController zoneIntroCinematicController;

        [SerializeField]
        private TestStageIntroCinematicController stageIntroCinematicController;
        
        [SerializeField]
        private TestCinematicBossIntro cinematicBossIntro;

        /// <summary>
        /// ResetStageHandler applies a checkpoint through it when the player dies, and
        /// ActivateEverything calls it once the intro ends.
        /// </summary>
        [SerializeField]
        private CheckpointController checkpointController;

        [SerializeField]
        private List<TestEnemy> enemies;

        [SerializeField]
        private List<TestCrusher> crushers;

        [SerializeField]
        private List<TestWakaMoleHole> moleHoles;

        [SerializeField]
        private List<TestPipeCorner> pipeCorners;

        /// <summary>
        /// If this list is empty, InitializePipes returns early and the pipe corners are not wired
        /// either.
        /// </summary>
        [SerializeField]
        private List<TestPipeEntryPoint> pipeEntryPoint;

        [SerializeField]
        private TestHealthAvatarWidget healthAvatarWidget;

        [SerializeField]
        private TestStaminaWidget staminaWidget;

        [SerializeField]
        protected TestCoinsWidget coinsWidget;

        [SerializeField]
        private List<TestLadder> ladders;

        /// <summary>
        /// If this list is empty, InitializeRaids returns early and the raid end points and cores
        /// stay unwired.
        /// </summary>
        [SerializeField]
        private List<TestRaidStartingPoint> raidStartingPoints;

        [SerializeField]
        private List<TestRaidEndPoint> raidEndPoints;

        [SerializeField]
        private List<TestRaidCore> raidCores;

        [SerializeField]
        private OnOffBlockController onOffBlockController;
        
        [SerializeField]
        private List<TestElevator> elevators;
        
        [SerializeField]
        private List<TestMovingPlatformSetup> movingPlatforms;

        [SerializeField]
        private TestMaskFall maskFall;

        /// <summary>
        /// If this list is empty, InitializeCoins returns early and the coins widget stays hidden,
        /// as InitializeHUD left it.
        /// </summary>
        [SerializeField]
        protected List<TestCoinItem> coins;

        [SerializeField]
        protected TestKeyDoor keyDoor;

        [SerializeField]
        protected TestKaizoPillar kaizoPillar;

        [SerializeField]
        private TestPickableWeapon pickableWeapon;

        [SerializeField]
        private TestShrine shrine;

        [SerializeField]
        private List<TestKaizoBlock> kaizoBlocks;

        [SerializeField]
        private List<TestFloatingPlatform> floatingPlatforms;

        [SerializeField]
        private List<TestButtonWick> buttonWick;

        [SerializeField]
        private List<TestPlatformShootingGun> platformShootingGuns;

        [SerializeField]
        private List<TestStickyRoof> stickyRoofs;

        [SerializeField]
        private List<TestEventTimer> eventTimers;

        [SerializeField]
        private List<TestOnTriggerEvent> eventTriggers;

        [SerializeField]
        private List<TestRisingLava> risingLavas;

        [SerializeField]
        private List<TestMagmaSpringPipe> magmaSpringPipes;

        [SerializeField]
        private List<TestMagma> magmaTiles;

        [SerializeField]
        private List<TestPropeller> propellers;

        [SerializeField]
        private List<HealthUpgradeItem> healthUpgradeItems;

        [SerializeField]
        private List<TestSubTank> subTanks;

        [SerializeField]
        private List<TestIceBlockSpawner> iceBlockSpawner;

        [SerializeField]
        private List<TestMagmaShine> magmaShines;

        /// <summary>
        /// Optional. It plays once at the end of ActivateEverything, but only on a hard checkpoint
        /// respawn.
        /// </summary>
        [SerializeField]
        private TestPreBossDoor preBossDoor;

        [SerializeField]
        private List<TestElectricalLine> electricalLines;

        /// <summary>
        /// Holds whichever transition is current. ScreenBeforeShows sets it to an opening
        /// transition and ScreenBeforeHides to a closing one. AnimateIn and AnimateOut both play
        /// this field, so each request must happen before its animate calls.
        /// </summary>
        private Transition transition;
        
        /// <summary>
        /// True when this load counts as a hard checkpoint respawn. InitializeHardCheckpoint sets
        /// it, and the Tower2 mask unlock, player animation, intro cinematic choice and pre-boss
        /// door all read it.
        /// </summary>
        private bool isHardCheckpointRespawn;

        public override void ScreenBeforeShows()
        {
            // Restores normal time scale before any element initializes.
            Time.timeScale = 1;
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomOpenTransition();
            Initialize();
        }

        public override void AnimateIn(float progress)
        {
            // Forwards the show animation progress straight to the opening transition.
            transition.Play(progress);
        }

        public override void ScreenAfterShows()
        {
            transition.Close();
            // Closes the finished opening transition, then schedules ActivateElements after the
            // configured delay.
            this.Invoke(ActivateElements, delayTimeToIntroCinematic);
        }

        public override void ScreenBeforeHides()
        {
            // Swaps in a closing transition and fades the music out over the whole out-transition
            // time. The music is stopped only in the fade's completion callback.
            transition = GlobalSingleton<GameMaster>.Instance.TransitionsManager.RequestTopBottomCloseTransition();
            GlobalSingleton<GameMaster>.Instance.AudioManager.FadeOutMusic(TotalTransitionOutTime, () =>
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.StopMusic();
            });
        }

        public override void AnimateOut(float progress)
        {
            transition.Play(progress);
        }

        public override void ScreenAfterHides(string nextGameSceneScreen)
        {
            // Runs the base hide logic first, then restores normal time scale.
            base.ScreenAfterHides(nextGameSceneScreen);
            Time.timeScale = 1;
        }

        /// <summary>
        /// Order matters here. InitializePlayerData runs first so the stage state is recorded
        /// before the music and hard checkpoint steps query the data manager. InitializeHUD runs
        /// before InitializePlayer, so the widget handlers are already subscribed when the player
        /// initializes. InitializeHardCheckpoint precedes every step that reads
        /// isHardCheckpointRespawn.
        /// </summary>
        private void Initialize()
        {
            InitializePlayerData();
            
            InitializeMusic();
            
            InitializeHardCheckpoint();
            
            InitializeEnemies();
            
            InitializePipes();
            
            InitializeLadders();
            
            InitializeRaids();
            
            InitializeOnOffController();
            
            InitializeElevators();
            
            InitializeMovingPlatforms();
            
            InitializeKaizoBlocks();
            
            InitializeFloatingPlatforms();
            
            InitializeButtonWick();
            
            InitializePlatformShootingGun();
            
            InitializeStickyRoofs();
           
            InitializeRisingLava();

            InitializeMagmaSpringPipes();
            
            InitializeMagma();

            InitializeMagmaShine();
            
            InitializePropellers();

            InitializeIceBlockSpawners();

            InitializeElectricalLines();
            
            InitializeEventTimers();

            InitializeEventTriggers();

            InitializeHealthUpgradeItems();
            
            InitializeSubTanks();
            
            InitializeHUD();
            
            InitializePlayer();
            
            InitializePickableWeapon();

            InitializeCoins();
            
            InitializeKeyDoor();
            
            InitializeMaskFall();
            
            InitializeIsolatedShrine();
            
            InitializeIntroCinematic();
            
            InitializeKaizoPillar();
            
            InitializeCheckpoint();

            InitializeInternalData();

            // Runs after all element setup. A player who already owns Mask2 skips the unlock
            // entirely.
            if (player.PlayerStatus.ReadOnlyPlayerStatusData.Masks.Contains(TowerMask.Mask2))
            {
                return;
            }

            if (currentStage == Stage.Tower2)
            {
                // In Tower2, only the LastCorridor and Learn sections grant Mask2.
                if (currentStageSection == StageSection.LastCorridor || currentStageSection == StageSection.Learn)
                {
                    // A hard checkpoint respawn unlocks the mask through PlayerStatus directly.
                    // Any other load goes through the player's own UnlockMask.
                    if (isHardCheckpointRespawn)
                    {
                        player.PlayerStatus.UnlockMask(TowerMask.Mask2);
                    }
                    else
                    {
                        player.UnlockMask(TowerMask.Mask2);
                    }
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses. It runs after every built-in element is initialized and
        /// before the Tower2 mask check.
        /// </summary>
        protected virtual void InitializeInternalData()
        {
            
        }

        private void InitializePlayerData()
        {
            var data = GlobalSingleton<PlayerDataManager>.Instance;
            // Records the stage and section in the global player data. Later steps read
            // CurrentStageSection and PreviousStageSection from there.
            data.SetStageState(currentStage, currentStageSection);
        }

        /// <summary>
        /// The first eight listed sections always give false. Entrance, LastCorridor and any
        /// unlisted section give true only when the previous and current sections in the player
        /// data match. For example, Entrance following Entrance gives true, while Start followed by
        /// Entrance gives false.
        /// </summary>
        private void InitializeHardCheckpoint()
        {
            switch (currentStageSection)
            {
                case StageSection.Start:
                case StageSection.Puzzle:
                case StageSection.Kaizo:
                case StageSection.Sword:
                case StageSection.EmptyThrone:
                    isHardCheckpointRespawn = false;
                    break;

                case StageSection.BossMusical:
                case StageSection.BossKaizo:
                case StageSection.Learn:
                    isHardCheckpointRespawn = false;
                    break;

                case StageSection.Entrance:
                case StageSection.LastCorridor:
                default:
                    var data = GlobalSingleton<PlayerDataManager>.Instance;
                    // Compares the sections stored in the data manager, not the
                    // currentStageSection field.
                    isHardCheckpointRespawn = data.PreviousStageSection == data.CurrentStageSection;
                    break;
            }
        }

        private void InitializeMusic()
        {
            // Without music data no music is started.
            if (gameMusicData == null) return;
            
            // Music for BossKaizo is deferred. ActivateEverything calls PlayMusic for that section
            // after the intro.
            if (GlobalSingleton<PlayerDataManager>.Instance.CurrentStageSection == StageSection.BossKaizo)
            {
                return;
            }
            
            // Starts the music and fades it in over the in-transition time.
            PlayMusic();
        }

        private void InitializeIntroCinematic()
        {
            // Only the zone cinematic receives the hard checkpoint flag. The other two controllers
            // are initialized without arguments, and a missing controller is skipped.
            if (zoneIntroCinematicController != null)
                zoneIntroCinematicController.Initialize(isHardCheckpointRespawn);

            if (stageIntroCinematicController != null)
                stageIntroCinematicController.Initialize();

            if (cinematicBossIntro != null)
                cinematicBossIntro.Initialize();
        }

        /// <summary>
        /// Enemies, crushers and mole holes are separate lists. Each element's Initialize is
        /// called, and an empty list simply does nothing.
        /// </summary>
        private void InitializeEnemies()
        {
            if (enemies.Any())
            {
                foreach (TestEnemy enemy in enemies)
                {
                    enemy.Initialize();
                }
            }
            
            if (crushers.Any())
            {
                foreach (TestCrusher crusher in crushers)
                {
                    crusher.Initialize();
                }
            }
            
            if (moleHoles.Any())
            {
                foreach (TestWakaMoleHole moleHole in moleHoles)
                {
                    moleHole.Initialize();
                }
            }
        }

        private void InitializePipes()
        {
            if (!pipeEntryPoint.Any())
            {
                return;
            }
            
            // The player is told when it starts and stops touching each pipe entrance.
            foreach (var entryPoint in pipeEntryPoint)
            {
                entryPoint.OnPlayerEnter += player.TouchingPipeEntranceHandler;
                entryPoint.OnPlayerExit += player.LeavingPipeEntranceHandler;
            }

            // Touching a pipe corner routes to the player's direction change handler.
            foreach (var pipeCorner in pipeCorners)
            {
                pipeCorner.OnPlayerEnter += player.ChangePipeDirectionHandler;
            }
        }

        private void InitializeHUD()
        {
            // All three widgets are required. If any one is missing, none of the HUD events are
            // subscribed.
            if (healthAvatarWidget == null || staminaWidget == null || coinsWidget == null)
            {
                return;
            }
            
            // Each player status reset re-initializes all three widgets from the current read-only
            // status data.
            player.PlayerStatus.OnReset += () =>
            {
                var data = player.PlayerStatus.ReadOnlyPlayerStatusData;
                healthAvatarWidget.Initialize(data);
                staminaWidget.Initialize(data);
                coinsWidget.Initialize(data);
            };
            
            healthAvatarWidget.gameObject.SetActive(true);
            staminaWidget.gameObject.SetActive(true);
            // The coins widget starts hidden. InitializeCoins shows it when the stage has coins
            // and its key door is still closed.
            coinsWidget.gameObject.SetActive(false);

            #region HealthWidget

            // Gaining and losing health both go to the same handler, which sets the displayed
            // health.
            player.PlayerStatus.OnGainHealth += healthAvatarWidget.SetHealthHandler;
            player.PlayerStatus.OnLoseHealth += healthAvatarWidget.SetHealthHandler;

            #endregion

            #region StaminaWidget

            player.PlayerStatus.OnGainStamina += staminaWidget.SetStaminaHandler;
            player.PlayerStatus.OnLoseStamina += staminaWidget.SetStaminaHandler;
            // A stamina reset refills the widget through its own handler instead of the gain/lose
            // handler.
            player.PlayerStatus.ResetStamina += staminaWidget.ResetToFullStaminaHandler;

            #endregion

            #region CoinsWidget

            player.PlayerStatus.OnGetCoin += coinsWidget.ActivateCoinHandler;

            #endregion

            #region HealthAvatarWidget

            // Mask equips and health upgrades also go to the health avatar widget.
            player.PlayerStatus.OnEquipMask += healthAvatarWidget.SetMaskHandler;
            player.PlayerStatus.OnUpgradeHealth += healthAvatarWidget.UpgradeHealthHandler;
            #endregion
        }

        private void InitializeLadders()
        {
            if (!ladders.Any())
            {
                return;
            }
            
            foreach (var stair in ladders)
            {
                var testStair = stair; // to avoid using the same reference in all of the functions

                // Entering a ladder adds it to the player and leaving removes it, so the player
                // tracks every ladder it overlaps.
                stair.OnPlayerEnter += () =>
                {
                    player.AddLadder(testStair);
                };
                stair.OnPlayerExit += () =>
                {
                    player.RemoveLadder(testStair);
                };
            }
        }

        private void InitializeRaids()
        {
            if (!raidStartingPoints.Any())
            {
                return;
            }
            
            foreach (var raidStartingPoint in raidStartingPoints)
            {
                // A starting point passes a position and direction to the player's InitializeRaid.
                raidStartingPoint.OnPlayerEnter += StartPlayerRaidHandler;
            }

            foreach (var raidEndPoint in raidEndPoints)
            {
                // Touching an end point finalizes the raid.
                raidEndPoint.OnPlayerEnter += EndPlayerRaidHandler;
            }

            foreach (var raidCore in raidCores)
            {
                var testRaidCore = raidCore; // to avoid using the same reference in all of the functions

                // Entering a core's move area enables raid movement. It also plays the core sound,
                // but only while the player is raiding.
                raidCore.OnPlayerEnterToMoveArea += () => EnablePlayerRaidMovementHandler(testRaidCore);
                
                // Leaving the move area is not gated on the raiding state, so it always clears
                // CanMoveOnRaid.
                raidCore.OnPlayerExitMoveArea += DisablePlayerRaidMovementHandler;
                
                // The input area and circle area handlers act only while the player is in the
                // Raiding state. Outside a raid, entering or leaving these areas has no effect.
                raidCore.OnPlayerEnterInputArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding) return;
                    player.AddRaidCore(testRaidCore);
                };
                
                raidCore.OnPlayerExitInputArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding) return;
                    player.RemoveRaidCore(testRaidCore);
                };
                
                raidCore.OnPlayerEnterCircleArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding) return;
                    player.InstantiateRaidMovementCircle(testRaidCore);
                };
                
                raidCore.OnPlayerExitCircleArea += () =>
                {
                    if (player.CurrentState != PlayerState.Raiding) return;
                    player.DestroyRaidMovementCircle();
                };
            }
        }

        private void InitializeOnOffController()
        {
            if (onOffBlockController != null)
            {
                // Optional. The controller is initialized only when it is assigned.
                onOffBlockController.Initialize();
            }
        }

        private void InitializeElevators()
        {
            if (!elevators.Any())
            {
                return;
            }
            
            foreach (var elevator in elevators)
            {
                // The button event is subscribed before the elevator initializes. Using an
                // elevator button stops all player movement.
                elevator.OnButtonUsed += player.StopAllMovement;
                
                elevator.Initialize();
            }
        }

        private void InitializeMovingPlatforms()
        {
            if (!movingPlatforms.Any())
            {
                return;
            }
            
            foreach (var movingPlatform in movingPlatforms)
            {
                // Each moving platform sets itself up. No events are wired here.
                movingPlatform.Initialize();
            }
        }

        private void InitializeKaizoBlocks()
        {
            if (kaizoBlocks.Count == 0)
            {
                return;
            }

            foreach (var kaizoBlock in kaizoBlocks)
            {
                // Kaizo blocks, floating platforms, button wicks, shooting guns and the hazards
                // further down all follow the same pattern. Each returns early on an empty list
                // and otherwise calls Initialize on every element.
                kaizoBlock.Initialize();
            }
        }

        private void InitializeFloatingPlatforms()
        {
            if (floatingPlatforms.Count == 0)
            {
                return;
            }
            
            foreach (var floatingPlatform in floatingPlatforms)
            {
                floatingPlatform.Initialize();
            }
        }
        
        private void InitializeButtonWick()
        {
            if (buttonWick.Count == 0)
            {
                return;
            }
            
            foreach (var wick in buttonWick)
            {
                wick.Initialize();
            }
        }
        
        private void InitializePlatformShootingGun()
        {
            if (platformShootingGuns.Count == 0)
            {
                return;
            }
            
            foreach (var shootingGun in platformShootingGuns)
            {
                shootingGun.Initialize();
            }
        }

        private void InitializeStickyRoofs()
        {
            if (stickyRoofs.Count == 0)
            {
                return;
            }
            
            foreach (var stickyRoof in stickyRoofs)
            {
                // The roof is initialized first, then touching it calls the player's StickToRoof.
                stickyRoof.Initialize();
                
                stickyRoof.OnPlayerEnter += player.StickToRoof;
            }
        }

        private void InitializeEventTimers()
        {
            if (eventTimers.Count == 0)
            {
                return;
            }
            
            foreach (var eventTimer in eventTimers)
            {
                // Event timers and event triggers are initialized late in Initialize, after all
                // the platform and hazard elements.
                eventTimer.Initialize();
            }
        }
        
        private void InitializeEventTriggers()
        {
            if (eventTriggers.Count == 0)
            {
                return;
            }
            
            foreach (var eventTrigger in eventTriggers)
            {
                eventTrigger.Initialize();
            }
        }

        private void InitializeRisingLava()
        {
            if (risingLavas.Count == 0)
            {
                return;
            }
            
            foreach (var risingLava in risingLavas)
            {
                // Rising lava, magma spring pipes, magma tiles and magma shine are initialized in
                // that order, with no player wiring.
                risingLava.Initialize();
            }
        }

        private void InitializeMagmaSpringPipes()
        {
            if (magmaSpringPipes.Count == 0)
            {
                return;
            }
            
            foreach (var magmaSpringPipe in magmaSpringPipes)
            {
                magmaSpringPipe.Initialize();
            }
        }

        private void InitializeMagma()
        {
            if (magmaTiles.Count == 0)
            {
                return;
            }
            
            foreach (var magmaTile in magmaTiles)
            {
                magmaTile.Initialize();
            }
        }

        private void InitializeMagmaShine()
        {
            if (magmaShines.Count == 0)
            {
                return;
            }
            
            foreach (var magmaShine in magmaShines)
            {
                magmaShine.Initialize();
            }
        }

        private void InitializePropellers()
        {
            if (propellers.Count == 0)
            {
                return;
            }

            foreach (var propeller in propellers)
            {
                // Propellers only initialize themselves. No player handler is attached.
                propeller.Initialize();
            }
        }
        
        private void InitializeHealthUpgradeItems()
        {
            if (healthUpgradeItems.Count == 0)
            {
                return;
            }
            
            foreach (var healthUpgradeItem in healthUpgradeItems)
            {
                healthUpgradeItem.Initialize();

                // Picking up the item calls UpgradeHealth on the player status.
                healthUpgradeItem.OnUpgradeHealthItemPickup += player.PlayerStatus.UpgradeHealth;
            }
        }

        private void InitializeSubTanks()
        {
            if (subTanks.Count == 0)
            {
                return;
            }
            
            foreach (var subTank in subTanks)
            {
                subTank.Initialize();

                // Picking up a sub tank is forwarded to the player status.
                subTank.OnSubTankPickup += player.PlayerStatus.PickUpSubTank;
            }
        }
        
        private void InitializeIceBlockSpawners()
        {
            if (iceBlockSpawner.Count == 0)
            {
                return;
            }
            
            foreach (var spawner in iceBlockSpawner)
            {
                // Ice block spawners and electrical lines only initialize themselves.
                spawner.Initialize();
            }
        }

        private void InitializeElectricalLines()
        {
            if (electricalLines.Count == 0)
            {
                return;
            }
            
            foreach (var line in electricalLines)
            {
                line.Initialize();
            }
        }

        private void InitializePickableWeapon()
        {
            if (pickableWeapon == null)
            {
                return;
            }
            
            // Maps the stage to its weapon. If the player already owns that weapon, the pickup
            // object is destroyed and never initialized.
            if (player.PlayerStatus.ReadOnlyPlayerStatusData.Weapons.Contains(currentStage.ToPlayerWeapon()))
            {
                Destroy(pickableWeapon.gameObject);
                return;
            }
            
            // The weapon is initialized with the current stage.
            pickableWeapon.Initialize(currentStage);
        }

        private void InitializeCoins()
        {
            if (!coins.Any())
            {
                return;
            }
            
            // The widget is shown only while this stage's key door has not been opened.
            coinsWidget.gameObject.SetActive(!GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.KeyDoorOpened);
            
            foreach (var coin in coins)
            {
                coin.Initialize();
                
                // When the key door is already open, each coin is initialized but then
                // deactivated. It gets no pickup handler, so it cannot be collected again.
                if (GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.KeyDoorOpened)
                {
                    coin.DeactivateCoin();
                    continue;
                }

                coin.OnCoinPickup += player.PlayerStatus.GetCoin;
            }
            
            // These three subscriptions happen whether or not the door is open. Collecting all
            // coins fades the widget out, and respawning with the key hides it. When the widget
            // finishes counting, a key is instantiated through the player status.
            player.PlayerStatus.OnAllCoinCollected += coinsWidget.DeactivateCoinsOverTimeHandler;
            
            player.PlayerStatus.OnRespawnWithKey += coinsWidget.DeactivateWidgetHandler;
            
            coinsWidget.OnAllCoinsCounted += () =>
            {
                player.PlayerStatus.InstantiateKey(true);
            };
        }

        private void InitializeKeyDoor()
        {
            if (keyDoor == null)
            {
                return;
            }

            // The door starts open if it was opened before in this stage, or if the section is
            // Sword.
            var isOpen = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.KeyDoorOpened || currentStageSection == StageSection.Sword;
            // The door receives the player along with its starting state.
            keyDoor.Initialize(player, isOpen);
        }

        private void InitializeMaskFall()
        {
            if (maskFall == null)
            {
                return;
            }
            
            // A defeated boss is treated as the player already holding the mask, and in that case
            // the mask fall object is destroyed.
            var playerHasMask = GlobalSingleton<PlayerDataManager>.Instance.ReadOnlyCurrentStageStatusData.BossDefeated;
            
            if (playerHasMask)
            {
                Destroy(maskFall.gameObject);
                return;
            }

            maskFall.Initialize();
        }

        private void InitializePlayer()
        {
            // Death is wired before the player initializes. On death, ResetStageHandler applies
            // the last checkpoint.
            player.OnDead += ResetStageHandler;
            
            player.Initialize();

            if (isHardCheckpointRespawn)
            {
                // On a hard checkpoint respawn, the player also starts its checkpoint animation.
                player.StartHardCheckpointAnimation();
            }
        }

        private void InitializeCheckpoint()
        {
            if (checkpointController == null)
            {
                return;
            }
            
            // The controller receives the player and the main camera.
            checkpointController.Initialize(player, mainCamera);
        }
        
        private void InitializeIsolatedShrine()
        {
            if (shrine == null)
            {
                return;
            }
            
            // The isolated shrine gets a reference to the player when it is present.
            shrine.Initialize(player);
        }

        private void InitializeKaizoPillar()
        {
            if (kaizoPillar == null)
            {
                return;
            }

            // The pillar starts at the camera's current position.
            kaizoPillar.Initialize(mainCamera.transform.position);

            // Two separate handlers run after every camera move, one for each axis. Both ignore
            // deltaTime and read only the camera position.
            mainCamera.OnPostMoveUpdate += (float deltaTime) =>
            {
                kaizoPillar.FollowCameraHorizontally(mainCamera.transform.position);
            };
            
            mainCamera.OnPostMoveUpdate += (float deltaTime) =>
            {
                kaizoPillar.FollowCameraVertically(mainCamera.transform.position);
            };
        }

        private void StartPlayerRaidHandler(Vector3 position,Vector3 direction)
        {
            // Starts the player's raid from the position and direction the starting point reports.
            player.InitializeRaid(position, direction);
        }

        private void EndPlayerRaidHandler()
        {
            player.FinalizeRaid();
        }

        private void EnablePlayerRaidMovementHandler(TestRaidCore core)
        {
            // Entering the move area outside a raid does nothing. Otherwise the core plays its
            // sound and raid movement is allowed.
            if (player.CurrentState != PlayerState.Raiding) return;

            core.PlayRaidCoreSound();
            
            player.CanMoveOnRaid = true;
        }

        private void DisablePlayerRaidMovementHandler()
        {
            // Only clears the movement flag. The raid state itself is left untouched.
            player.CanMoveOnRaid = false;
        }

        protected void ResetMusic()
        {
            // Restarts the music only if nothing is currently playing. It passes true as the last
            // argument, where PlayMusic passes false, and does not fade in.
            if (!GlobalSingleton<GameMaster>.Instance.AudioManager.IsMusicPlaying())
            {
                GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMusic(gameMusicData, audioPoint, 0, true);
            }
        }

        private void ResetStageHandler()
        {
            // Runs on player death and applies the saved checkpoint.
            checkpointController.ApplyCheckpoint();
        }

        #region Intro Cinematics

        private void ActivateElements()
        {
            // Coming from the Sword section, or entering BossMusical, skips the intro cinematic
            // and activates the level at once. Every other case plays a cinematic.
            if (GlobalSingleton<PlayerDataManager>.Instance.PreviousStageSection == StageSection.Sword)
            {
                ActivateEverything();
            }
            else
            {
                if (GlobalSingleton<PlayerDataManager>.Instance.CurrentStageSection == StageSection.BossMusical)
                {
                    ActivateEverything();
                }
                else
                {
                    PlayIntroCinematic();
                }
            }
        }

        private void PlayIntroCinematic()
        {
            // Picks the first assigned controller in order: zone, stage, then boss. Each one calls
            // ActivateEverything when it finishes.
            if (zoneIntroCinematicController != null)
            {
                // On a hard checkpoint respawn, the zone controller plays its checkpoint variant
                // instead of the full intro.
                if (isHardCheckpointRespawn)
                {
                    zoneIntroCinematicController.PlayCheckpointIntroCinematic(ActivateEverything);
                }
                else
                {
                    zoneIntroCinematicController.PlayIntroCinematic(ActivateEverything);
                }
                
            }
            else if (stageIntroCinematicController != null)
            {
                stageIntroCinematicController.PlayIntroCinematic(currentStage, ActivateEverything);
            }
            else if (cinematicBossIntro != null)
            {
                cinematicBossIntro.PlayIntroCinematic(ActivateEverything);
            }
            else if (zoneIntroCinematicController == null && stageIntroCinematicController == null && cinematicBossIntro == null)
            {
                // Reached only when none of the three controllers is assigned, so any section that
                // gets here must have one.
                throw new Exception("No Intro Cinematic Found");
            }
        }

        private void ActivateEverything()
        {
            // Updates the stage checkpoint value first, whichever path led here.
            GlobalSingleton<PlayerDataManager>.Instance.UpdateCurrentStageCheckpointValue();

            // BossKaizo starts its deferred music here and leaves the HUD inactive. Every other
            // section shows the HUD instead.
            if (GlobalSingleton<PlayerDataManager>.Instance.CurrentStageSection == StageSection.BossKaizo)
            {
                PlayMusic();
            }
            else
            {
                hudRoot.gameObject.SetActive(true);
            }

            // Hands off to the checkpoint controller's own ActivateEverything, once either the
            // intro or the direct activation path has finished.
            checkpointController.ActivateEverything();


            // The pre-boss door plays once, and only on a hard checkpoint respawn.
            if (isHardCheckpointRespawn && preBossDoor != null)
            {
                preBossDoor.PlayOnceHandler();
            }
        }
        
        private void PlayMusic()
        {
            // Starts the section music at the audio point, then fades it in over the full
            // in-transition time.
            GlobalSingleton<GameMaster>.Instance.AudioManager.PlayMusic(gameMusicData, audioPoint, 0, false);
            GlobalSingleton<GameMaster>.Instance.AudioManager.FadeInMusic(TotalTransitionInTime);
        }

        #endregion
    }
}
