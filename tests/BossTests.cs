/*
 * These tests cover the Tower 2 Kaizo boss. EnterBossFight registers a builder for the boss scene
 * and lets a test rewrite attack prefabs and fight-controller fields before play begins. It then
 * enters from the Hand room and runs until the first attack starts. Tests follow the fight through
 * the inherited BossAttacks list, the enabled boss-health pips, and the boss, player and camera
 * positions in pixels. They cover the fight, the intro, the health widget, the attacks, the zone
 * intros after a defeat, the checkpoint respawn and the Kaizo pillar's parallax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class BossTests : TestGame
    {
        /// <summary>
        /// This is the Rewired action id that Press uses to fire the player's weapon.
        /// </summary>
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

        private static TestKaizoBoss Boss
        {
            // The boss is looked up again on every read, so after a checkpoint reset or a scene
            // change the property refers to the current object.
            get { return Object.FindObjectOfType<TestKaizoBoss>(); }
        }

        private static Vector2 BossPixels
        {
            // Multiplying by PixelsPerUnit turns the boss's position into pixels, so the asserts
            // compare whole pixel values such as (320, 0).
            get { return Boss.Position * GameHost.PixelsPerUnit; }
        }

        private static int BossHealthPips
        {
            // Each enabled Image whose name starts with BossHealthPoint counts as one pip. For
            // example, after 2 damage on 8 health, 6 pips stay enabled.
            get { return Object.FindObjectsOfType<Image>().Count(pip => pip.name.StartsWith("BossHealthPoint") && pip.enabled); }
        }

        private static Vector2 CameraPixels
        {
            // The camera's position is a Vector3 scaled to pixels, and returning it as a Vector2
            // drops its z.
            get { return Camera.main.transform.position * GameHost.PixelsPerUnit; }
        }

        /// <summary>Runs until the zone intro has walked the player in and play starts.</summary>
        private static void WaitForTheWalkIn()
        {
            // The walk-in counts as finished only when the HUD exists and the player has reached x
            // 48 pixels, within 300 frames.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null && PlayerPixels.x >= 48, 300), "the zone intro walks the player in");
        }

        /// <summary>
        /// Starts the game and enters the boss's section from the Hand room, as that room's way out does; the boss's attack
        /// prefabs and its fight may be changed as the scene is built. Runs until the intro ends and the first attack starts.
        /// </summary>
        private void EnterBossFight(Action<GameHost.KaizoElectricBossAttacks, TestBossFightController> change = null)
        {
            ShowTitle();
            // The builder is registered before the section is entered, so it runs when the boss
            // scene loads. The change callback then gets the built attacks and the scene's fight
            // controller before any attack has been chosen.
            EngineLoop.RegisterScene(GameHost.Tower2BossKaizoScene, () =>
            {
                GameHost.KaizoElectricBossAttacks attacks = GameHost.BuildTower2BossKaizoScene();
                change?.Invoke(attacks, Object.FindObjectOfType<TestBossFightController>());
            });
            EnterSection(Stage.Tower2, StageSection.Hand, StageSection.BossKaizo, GameHost.Tower2BossKaizoScene);
            // BossAttacks collects the name of each attack as it starts, so a non-empty list means
            // the intro is over.
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > 0, 300), "the fight starts");
        }

        //**************************************************
        // FIGHT FRAMEWORK
        //**************************************************

        [Fact]
        public void APlayerKilledByALightningRayRespawnsWithTheBossAndItsAttacksBackAtTheStart()
        {
            // Forcing the first attack to Attack4 makes the lightning-ray attack open the fight.
            EnterBossFight((attacks, fight) => EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.Attack4));
            // Two damage on the full 8 health leaves 6 pips, which gives the reset below a change
            // to undo.
            Boss.TakeDamage(2, Player.transform.position);
            Assert.Equal(6, BossHealthPips);

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 180), "a ray kills the player");
            // The ray effects are still running after the player dies. The reset is what removes
            // them.
            Assert.True(Object.FindObjectsOfType<TestKaizoElectricBossAttackEffects>().Any(), "the rays run on");
            // Health going back to 8 marks the checkpoint reset. The effects, the boss and the
            // player must all be back at their starting state.
            Assert.True(EngineLoop.RunUntil(() => Boss.CurrentHealth == 8, 180), "the checkpoint resets the fight");
            Assert.Empty(Object.FindObjectsOfType<TestKaizoElectricBossAttackEffects>());
            Assert.Equal(new Vector2(320, 0), BossPixels);
            Assert.Equal(8, BossHealthPips);
            Assert.Equal(new Vector2(64, 0), PlayerPixels);

            // BossAttacks keeps its entry from before the death, so two entries mean one attack
            // before the reset and one after it.
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 2, 180), "the fight starts again");
            Assert.Equal(new[] { "Attack4", "Attack4" }, BossAttacks);
            Assert.True(GameMaster.Instance.AudioManager.IsMusicPlaying());
        }

        [Fact]
        public void TheBossesDeathSlowsTimeSavesItsDefeatAndItsCinematicLeadsToTheLastCorridorAndItsMask()
        {
            // Attack1 is made to lead only to Attack1, at weight 1, so the fight keeps a known
            // pattern while the boss is killed.
            EnterBossFight((attacks, fight) => FollowedBy(attacks.Attack1, (attacks.Attack1, 1f)));
            // Eight damage equals the boss's full health, so this is the killing hit.
            Boss.TakeDamage(8, Player.transform.position);
            EngineLoop.Run(5);
            // A short run of 5 frames is enough to see the slowed time scale, the stopped music
            // and the FinalHit animation.
            Assert.True(Time.timeScale < 1f, "time slows down");
            Assert.False(GameMaster.Instance.AudioManager.IsMusicPlaying());
            Assert.Equal("FinalHit", Boss.BossAnimator.Animator.CurrentAnimationName);

            // The defeat must be written to the stage status before the cinematic text appears. By
            // then the time scale is back to 1 and the boss HUD is gone.
            Assert.True(EngineLoop.RunUntil(() => Data.ReadOnlyCurrentStageStatusData.BossDefeated, 120), "the defeat is saved");
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestTextBoxDialog>() != null, 600), "the defeat cinematic's text shows");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(new Vector2(704, 68), CameraPixels);
            // A separate BossDummy object plays the death animation during the cinematic.
            Assert.Equal("Death", GameObject.Find("BossDummy").GetComponent<SpriteAnimator>().CurrentAnimationName);
            Assert.Null(GameObject.Find("BossHUD"));

            // Pressing Select closes the cinematic text, which leads on to the last corridor
            // scene.
            Press(Select);
            RunUntilScene(GameHost.Tower2LastCorridorScene, 600);
            WaitForTheWalkIn();
            // The corridor gives the player Mask2, as the test name states.
            Assert.Equal(TowerMask.Mask2, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedMask);
        }

        [Fact]
        public void AfterTheBossBlinksOutOnlyAnAttackThatCanStartFollowsHowHeavyTheOtherIs()
        {
            EnterBossFight((attacks, fight) =>
            {
                // The fight opens with BlinkOut, and its follow-up set is replaced with two
                // weighted entries.
                EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.BlinkOut);
                // Attack1 carries 99 of the 100 weight, yet Attack2 is expected next. That shows
                // attacks that cannot start are filtered out before the weights are used.
                EngineLoop.SetSerializedField(attacks.BlinkOut, "attacksSet", new List<WeightedBossAttack>
                {
                    new WeightedBossAttack { Weight = 99f, Element = attacks.Attack1 },
                    new WeightedBossAttack { Weight = 1f, Element = attacks.Attack2 }
                });
            });

            // The boss's sprite has to disappear first. It shows again, at x 32, once Attack2
            // starts.
            Assert.True(EngineLoop.RunUntil(() => !Boss.BossAnimator.Animator.VisualSpriteAnimatorImplementation.IsShowingSprite, 120), "the boss vanishes");
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 2, 120), "the next attack starts");
            Assert.Equal(new[] { "BlinkOut", "Attack2" }, BossAttacks);
            Assert.Equal(new Vector2(32, 0), BossPixels);
            Assert.True(Boss.BossAnimator.Animator.VisualSpriteAnimatorImplementation.IsShowingSprite);
        }

        [Fact]
        public void TheCinematicAttackComesAfterItsNumberOfAttacksAndLowHealthBringsTheDarkeningFinalAttack()
        {
            EnterBossFight((attacks, fight) =>
            {
                // With attacksBeforeCinematic set to 2, the cinematic attack comes after two
                // ordinary attacks, and Attack1 follows both Attack1 and the cinematic.
                EngineLoop.SetSerializedField(fight, "attacksBeforeCinematic", 2);
                FollowedBy(attacks.Attack1, (attacks.Attack1, 1f));
                FollowedBy(attacks.AttackCinematic, (attacks.Attack1, 1f));
            });
            // The player is moved to x 360, where the wait below expects the cinematic attack to
            // miss and the fight to go on.
            TeleportPlayer(360);
            Assert.True(EngineLoop.RunUntil(() => Boss.BossAnimator.Animator.CurrentAnimationName == "Attack5ChargingLoop", 300), "the cinematic attack charges");
            // A hit landed while the cinematic attack charges is answered with Block.
            Assert.Equal(TestCharacterHitState.Block, Boss.TakeDamage(1, Player.transform.position));

            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 4, 300), "the boss misses with its cinematic attack and goes on");
            // The expected order is two Attack1, then the cinematic after the configured count,
            // then the Attack1 that follows it.
            Assert.Equal(new[] { "Attack1", "Attack1", "AttackCinematic", "Attack1" }, BossAttacks);
            // Five damage brings the boss down to low health, so the next attack chosen must be
            // FinalAttack.
            Boss.TakeDamage(5, Player.transform.position);

            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 5, 120), "the next attack starts");
            Assert.Equal("FinalAttack", BossAttacks.Last());
            SpriteAnimator background = GameObject.Find("ArenaBackground").GetComponent<SpriteAnimator>();
            // During FinalAttack the arena background changes to its Fading animation.
            Assert.True(EngineLoop.RunUntil(() => background.CurrentAnimationName == "Fading", 120), "the arena darkens");
        }

        //**************************************************
        // BOSS INTRO
        //**************************************************

        [Fact]
        public void TheBossIntroPlacesPlayerAndCameraFadesInFromWhiteThenShowsTheHudsAndStartsTheFight()
        {
            // No builder is registered here, so the boss scene keeps its built attacks and fight
            // settings.
            ShowTitle();
            EnterSection(Stage.Tower2, StageSection.Hand, StageSection.BossKaizo, GameHost.Tower2BossKaizoScene);
            // The fight-start sound marks the intro. The player is already placed at (64, 0), the
            // camera is at y 132, both HUDs are hidden and the white fade is present.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.KaizoBossFightStart), 60), "the fight's start sounds");
            Assert.Equal(new Vector2(64, 0), PlayerPixels);
            Assert.Equal(new Vector2(192, 132), CameraPixels);
            Assert.Null(GameObject.Find("HUD"));
            Assert.Null(GameObject.Find("BossHUD"));
            Assert.NotNull(GameObject.Find("fadeFromWhiteTransition(Clone)"));

            // Once the first attack starts, the fade is gone, the camera has settled at y 68, the
            // HUDs are shown and the music is playing.
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > 0, 300), "the fight starts");
            Assert.Null(GameObject.Find("fadeFromWhiteTransition(Clone)"));
            Assert.Equal(new Vector2(192, 68), CameraPixels);
            Assert.NotNull(GameObject.Find("HUD"));
            Assert.NotNull(GameObject.Find("BossHUD"));
            Assert.True(GameMaster.Instance.AudioManager.IsMusicPlaying());
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            // Moving more than 6 pixels from x 64 in 20 frames shows that input reaches the player
            // during the fight.
            Assert.True(PlayerPixels.x > 70, "the player walks on input");
        }

        //**************************************************
        // BOSS HEALTH WIDGET
        //**************************************************

        [Fact]
        public void TheSwordsWaveHittingTheBossTakesAPipOffItsHealthWidget()
        {
            EnterBossFight((attacks, fight) => FollowedBy(attacks.Attack1, (attacks.Attack1, 1f)));
            // Weapon2 is the weapon that fires the wave used in this test.
            Player.UnlockWeapon(PlayerWeapon.Weapon2);
            Assert.Equal(8, BossHealthPips);
            // The widget's Tail child plays the Mask2 animation in this fight.
            Assert.Equal("Mask2", GameObject.Find("BossHealthWidget").transform.Find("Tail").GetComponent<SpriteAnimator>().CurrentAnimationName);

            // The player first walks to x 262 and only then attacks.
            WalkTo(262, 240);
            EngineLoop.Run(10);
            Press(Attack);
            // One hit by the wave takes the boss from 8 to 7, removes one pip and writes a health
            // line to the log.
            Assert.True(EngineLoop.RunUntil(() => Boss.CurrentHealth < 8, 60), "the wave reaches the boss");
            Assert.Equal(7, Boss.CurrentHealth);
            Assert.Equal(7, BossHealthPips);
            Assert.Contains("== Boss health 7", Log.ToString());
        }

        //**************************************************
        // THE KAIZO ELECTRIC BOSS'S ATTACKS
        //**************************************************

        [Fact]
        public void TheBossesStrikeHurtsThePlayerInItsReach()
        {
            EnterBossFight((attacks, fight) => FollowedBy(attacks.Attack1, (attacks.Attack1, 1f)));
            // At x 236 the player is hit by no strike: health stays at 3 after a full strike plus
            // 20 frames.
            WalkTo(236, 240);
            // The count before the wait lets RunUntil detect the next strike starting.
            int strikes = BossAttacks.Count;
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > strikes, 90), "the boss strikes");
            EngineLoop.Run(20);
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);

            // At x 270 the next strike must bring health down to 2 while Attack1 is playing.
            WalkTo(270, 240);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth == 2, 90), "the next strike hurts the player");
            Assert.Equal("Attack1", Boss.BossAnimator.Animator.CurrentAnimationName);
        }

        [Fact]
        public void TheCinematicHitKnocksTheMaskOffAndEndsInTheSilentDeathOfThePlayer()
        {
            // The cinematic attack is forced to open the fight. The inherited assert helper then
            // checks the bolt's hit, with a 60-frame cap on waiting for it.
            EnterBossFight((attacks, fight) => EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.AttackCinematic));
            AssertTheCinematicAttackEndsInTheSilentDeathOfThePlayer("the bolt hits the player", 60);
        }

        //**************************************************
        // ZONE AND STAGE INTROS, SPARKS ON BOSS DEATH
        //**************************************************

        [Fact]
        public void OnceTheBossIsDefeatedTheHandRoomHasNoSparksAndLeadsIntoTheEmptyThroneRoom()
        {
            ShowTitle();
            // The boss's defeat is saved against the Kaizo section before the player enters the
            // Hand room from Kaizo.
            Data.SetForNewStage(Stage.Tower2, StageSection.Kaizo);
            Data.UpdateCurrentStageBossDefeated();
            EnterSection(Stage.Tower2, StageSection.Kaizo, StageSection.Hand, GameHost.Tower2HandScene);
            WaitForTheWalkIn();
            // Once the defeat is saved, the Hand room's sparks show no sprite.
            Assert.False(GameObject.Find("BossSparks").GetComponentInChildren<SpriteAnimator>().VisualSpriteAnimatorImplementation.IsShowingSprite);

            // Holding right walks the player out of the Hand room and into the empty throne scene.
            Hold(MoveHorizontal);
            RunUntilScene(GameHost.Tower2EmptyThroneScene, 600);
            Release(MoveHorizontal);
            // One step after releasing lets the new scene place the player at x -24, off the left
            // edge, with no HUD.
            EngineLoop.Step();
            Assert.Equal(new Vector2(-24, 0), PlayerPixels);
            Assert.Null(GameObject.Find("HUD"));
            // The throne room's walk-in brings the player to x 48, grounded, and then input takes
            // over.
            WaitForTheWalkIn();
            Assert.Equal(new Vector2(48, 0), PlayerPixels);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            Assert.True(PlayerPixels.x > 60, "the player walks on input");
        }

        [Fact]
        public void ComingFromTheKaizoSectionTheEmptyThroneRoomSkipsItsWalkInAndGivesThePlayerControl()
        {
            ShowTitle();
            // Entering from the Kaizo section has no walk-in, so the test only waits for the HUD
            // and then checks that holding right moves the player.
            EnterSection(Stage.Tower2, StageSection.Kaizo, StageSection.EmptyThrone, GameHost.Tower2EmptyThroneScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 120), "play starts");
            float x = PlayerPixels.x;
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            Assert.True(PlayerPixels.x > x, "the player walks on input");
        }

        [Fact]
        public void TheStageIntroSandboxPlaysTheTower2PoseThenGivesThePlayerControl()
        {
            // In the sandbox scene the player poses with Pose02 in the Cinematic state. The dialog
            // shows Tower2, and the scene's own HUD stays inactive until the pose ends.
            OpenScene(GameHost.TestStageIntroCinematicScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("StageIntroCinematicDialog(Clone)") != null, 300), "the intro's dialog shows");
            Assert.Equal(PlayerState.Cinematic, Player.CurrentState);
            Assert.Equal("Pose02", PlayerClip);
            Assert.Equal("Tower2", GameObject.Find("StageIntroCinematicDialog(Clone)").GetComponent<SpriteAnimator>().CurrentAnimationName);
            Assert.False(GameObject.Find("TestStageIntroCinematicScreenEngine").transform.Find("HUD").gameObject.activeSelf);

            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 600), "the pose ends");
            Assert.Null(GameObject.Find("StageIntroCinematicDialog(Clone)"));
            Assert.NotNull(GameObject.Find("HUD"));
            float x = PlayerPixels.x;
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            // Here the player has to gain more than 10 pixels in 20 frames once play begins.
            Assert.True(PlayerPixels.x > x + 10, "the player walks on input");
        }

        //**************************************************
        // HARD-CHECKPOINT RESPAWN
        //**************************************************

        [Fact]
        public void StartingFromTheHandRoomCheckpointThePlayerRisesFromTheShrineAndTheBossesDoorOpens()
        {
            ShowTitle();
            // A checkpoint is recorded for each section in this order, from Start up to Hand.
            foreach (StageSection section in new[] { StageSection.Start, StageSection.Entrance, StageSection.Isolated, StageSection.Hand })
            {
                Data.SetStageState(Stage.Tower2, section);
                Data.UpdateCurrentStageCheckpointValue();
            }
            // The stage select screen is opened straight from the game master instead of from the
            // title menu.
            GameMaster.Instance.SceneScreensManager.ShowStageSelectScreen();
            RunUntilScene(GameHost.StageSelectScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("FaceCursor") != null, 120), "the selectors show");
            // One move to the side picks the stage, and Select opens its checkpoint list.
            Press(MoveHorizontal);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestCheckpointSelectDialog>() != null, 120), "the checkpoint select opens");
            // Input is pressed only after the dialog's transition has left no children under
            // Transitions.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Transitions").transform.childCount == 0, 120), "its transition ends");
            // Three moves down go from the first entry to the fourth. The scene awaited below,
            // Tower2HandScene, confirms that this is the Hand room.
            Press(MoveVertical);
            Press(MoveVertical);
            Press(MoveVertical);
            Press(Select);
            RunUntilScene(GameHost.Tower2HandScene, 600);

            // The player starts sitting on the shrine, in the Cinematic state at (48, 0), and the
            // pre-boss door is not yet playing.
            Assert.True(EngineLoop.RunUntil(() => PlayerClip == "Shrine", 60), "the player sits at the shrine");
            Assert.Equal(PlayerState.Cinematic, Player.CurrentState);
            Assert.Equal(new Vector2(48, 0), PlayerPixels);
            SpriteAnimator door = GameObject.Find("PreBossDoor").GetComponentInChildren<SpriteAnimator>();
            Assert.False(door.IsPlaying);
            Assert.True(EngineLoop.RunUntil(() => PlayerClip == "ShrineUp", 120), "the player stands up");
            // Play starts only after the ShrineUp clip. By then the door is playing Open and the
            // boss sparks are playing Sparks.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded && GameObject.Find("HUD") != null, 120), "play starts");
            Assert.Equal("Open", door.CurrentAnimationName);
            Assert.True(door.IsPlaying);
            Assert.Equal("Sparks", GameObject.Find("BossSparks").GetComponentInChildren<SpriteAnimator>().CurrentAnimationName);
        }

        //**************************************************
        // KAIZO PILLAR
        //**************************************************

        [Fact]
        public void TheKaizoPillarFollowsTheCameraAndItsLayersScrollAgainstItWhileItMoves()
        {
            ShowTitle();
            EnterSection(Stage.Tower2, StageSection.Entrance, StageSection.Kaizo, GameHost.Tower2KaizoScene);
            WaitForTheWalkIn();
            // The Kaizo pillar's x is compared with the camera's x while the camera moves and
            // after it stops.
            Transform pillar = Object.FindObjectOfType<TestKaizoPillar>().transform;
            BackgroundParallax layer = GameObject.Find("BackgroundMiddle").GetComponent<BackgroundParallax>();
            // The middle layer has no scroll speed until the camera moves.
            Assert.Equal(0f, layer.ScrollingSpeed);

            Hold(MoveHorizontal);
            // Once the camera has passed x 200, the middle layer scrolls left at 4 and
            // BackgroundTop2 scrolls at 8.
            Assert.True(EngineLoop.RunUntil(() => CameraPixels.x > 200, 240), "the camera follows the player");
            Assert.Equal(Camera.main.transform.position.x, pillar.position.x);
            Assert.Equal(Vector2.left, layer.ScrollingDirection);
            Assert.Equal(4f, layer.ScrollingSpeed);
            Assert.Equal(8f, GameObject.Find("BackgroundTop2").GetComponent<BackgroundParallax>().ScrollingSpeed);

            Release(MoveHorizontal);
            // When the player stops, the camera stops too, and the layers' speed drops back to
            // zero.
            Assert.True(EngineLoop.RunUntil(() => layer.ScrollingSpeed == 0f, 120), "the layers stop with the camera");
            Assert.Equal(Camera.main.transform.position.x, pillar.position.x);
        }
    }
}
