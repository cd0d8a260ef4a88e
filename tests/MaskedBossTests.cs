/*
 * Drives the masked boss fight in the Tower3 BossKaizo section, its gear platform, and the closing
 * corridor. EnterBossFight registers a builder for the boss scene that builds it and then hands
 * the attack prefabs and the fight controller to the test. This lets attack order or the first
 * attack be changed before the section is entered; the helper then waits until BossAttacks, the
 * names of attacks started, is non-empty. Tests set up with FollowedBy or SetSerializedField,
 * place the player with TeleportPlayer, and check health, positions and animation names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class MaskedBossTests : TestGame
    {
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;
        private const int Pause = RewiredConsts.Action.GamePlay.PAUSE;

        /// <summary>
        /// Looked up by type on every read; FindObjectOfType gives null while no boss is in the
        /// scene.
        /// </summary>
        private static TestKaizoBoss Boss
        {
            get { return Object.FindObjectOfType<TestKaizoBoss>(); }
        }

        /// <summary>
        /// Position is in world units, and PixelsPerUnit turns it into the pixels the asserts use.
        /// </summary>
        private static Vector2 BossPixels
        {
            get { return Boss.Position * GameHost.PixelsPerUnit; }
        }

        /// <summary>
        /// Starts the game and enters the boss's section from the Hand room, as that room's way out does; the boss's attack
        /// prefabs may be changed as the scene is built. Runs until the intro ends and the first attack starts.
        /// </summary>
        private void EnterBossFight(Action<GameHost.MaskedBossAttacks, TestBossFightController> change)
        {
            ShowTitle();
            // Registration comes before EnterSection, so the test's changes are applied when the
            // scene is built on entry.
            EngineLoop.RegisterScene(GameHost.Tower3BossKaizoScene, () =>
            {
                GameHost.MaskedBossAttacks attacks = GameHost.BuildTower3BossKaizoScene();
                change(attacks, Object.FindObjectOfType<TestBossFightController>());
            });
            EnterSection(Stage.Tower3, StageSection.Hand, StageSection.BossKaizo, GameHost.Tower3BossKaizoScene);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > 0, 300), "the fight starts");
        }

        //**************************************************
        // THE MASKED BOSS
        //**************************************************

        [Fact]
        public void TheBossShootsOnlyWhenThePlayerIsOnTheOtherHalfOfTheArena()
        {
            EnterBossFight((attacks, fight) =>
            {
                // With the player at x 240, Attack7 must never follow even though its number is
                // 99. Only Attack1 may start three times.
                FollowedBy(attacks.Attack1, (attacks.Attack7OnPosition, 0f), (attacks.Attack7, 99f), (attacks.Attack1, 1f));
                FollowedBy(attacks.Attack7, (attacks.Attack1, 1f));
            });
            TeleportPlayer(240);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 3, 300), "the boss strikes on");
            Assert.Equal(new[] { "Attack1", "Attack1", "Attack1" }, BossAttacks);

            // At x 96 the player is on the other half, so Attack7 must come next, and more than
            // one TestMasked3AttacksAnimator shows the shot.
            TeleportPlayer(96);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 4, 300), "the next attack starts");
            Assert.Equal("Attack7", BossAttacks.Last());
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestMasked3AttacksAnimator>().Length > 1, 300), "the boss shoots");
        }

        /// <summary>
        /// Each row names a public field of MaskedBossAttacks, read by reflection and set as the
        /// fight's first attack. startX places the player, and a non-zero laterX moves the player
        /// there after 10 frames.
        /// </summary>
        [Theory]
        [InlineData("Attack1", 288, 0)]
        [InlineData("Attack2", 286, 0)]
        [InlineData("Attack4", 64, 160)]
        [InlineData("Attack7OnPosition", 64, 64)]
        public void EachShapeOfAttackHurtsThePlayerInItsReach(string attackName, int startX, int laterX)
        {
            EnterBossFight((attacks, fight) =>
            {
                // A name that is not such a field makes GetField return null, so GetValue throws
                // here.
                var attack = (TestBossAttack)typeof(GameHost.MaskedBossAttacks).GetField(attackName).GetValue(attacks);
                EngineLoop.SetSerializedField(fight, "firstBossAttack", attack);
            });
            TeleportPlayer(startX);
            if (laterX != 0)
            {
                EngineLoop.Run(10);
                TeleportPlayer(laterX);
            }

            // Health below 3 shows a hit, and the last attack started must be the one named.
            // Attack1 must be seen in the boss's own animation; the others need a
            // TestMasked3AttacksAnimator present.
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 240), "the attack hurts the player");
            Assert.Equal(attackName, BossAttacks.Last());
            Assert.True(attackName == "Attack1" ? Boss.BossAnimator.Animator.CurrentAnimationName == "Attack1" : Object.FindObjectsOfType<TestMasked3AttacksAnimator>().Any(),
                "the boss's strike or its effect is what hurts");
        }

        [Fact]
        public void TheRunningBossStandsStillWhileTheGameIsPaused()
        {
            // With Run first, the boss is caught mid-run. Once timeScale is 0, its pixel position
            // must hold for 30 frames.
            EnterBossFight((attacks, fight) => EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.Run));
            Assert.True(EngineLoop.RunUntil(() => Boss.BossAnimator.Animator.CurrentAnimationName == "Run", 120), "the boss runs");
            EngineLoop.Run(5);

            Press(Pause);
            Assert.True(EngineLoop.RunUntil(() => Time.timeScale == 0f, 60), "the game pauses");
            Vector2 paused = BossPixels;
            EngineLoop.Run(30);
            Assert.Equal(paused, BossPixels);
        }

        [Fact]
        public void TheCinematicRockWaveKnocksTheMaskOffAndEndsInTheSilentDeathOfThePlayer()
        {
            EnterBossFight((attacks, fight) => EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.AttackCinematic));
            AssertTheCinematicAttackEndsInTheSilentDeathOfThePlayer("a rock wave hits the player", 180);
        }

        [Fact]
        public void AfterItsFinalAttackTheBossTakesHitsAgain()
        {
            EnterBossFight((attacks, fight) =>
            {
                FollowedBy(attacks.Attack1, (attacks.Attack1, 1f));
                FollowedBy(attacks.FinalAttack, (attacks.Attack1, 1f));
            });
            Player.UnlockWeapon(PlayerWeapon.Weapon1);
            TeleportPlayer(0); // out of the final attack's reach
            // Six damage takes the boss from 8 to 2, low enough that FinalAttack starts. After it
            // ends and Attack1 resumes, health is still 2.
            Boss.TakeDamage(6, Player.transform.position);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Last() == "FinalAttack", 300), "the final attack starts");
            // The 3000-frame budget allows for the final attack's full length.
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Last() == "Attack1", 3000), "the final attack ends");
            Assert.Equal(2, Boss.CurrentHealth);

            EngineLoop.Run(20);
            // A sword strike from 28 pixels left of the boss must lower its health.
            WalkTo(BossPixels.x - 28, 300);
            Press(Attack);
            Assert.True(EngineLoop.RunUntil(() => Boss.CurrentHealth < 2, 60), "the sword hurts the boss");
        }

        //**************************************************
        // GEAR PLATFORM
        //**************************************************

        [Fact]
        public void AtLowHealthTheGearPlatformCarriesTheBossAndThePlayerRidingItToTheTopAndTheCheckpointPutsItBack()
        {
            EnterBossFight((attacks, fight) => FollowedBy(attacks.Attack1, (attacks.Attack1, 1f)));
            TeleportPlayer(232);
            // The same 6 damage starts the final attack, and the platform first sinks below -0.5
            // units.
            Boss.TakeDamage(6, Player.transform.position);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Last() == "FinalAttack", 300), "the final attack starts");
            Transform platform = GameObject.Find("GearPlatform").transform;

            Assert.True(EngineLoop.RunUntil(() => platform.position.y < -0.5f, 300), "the platform first sinks");
            // The platform rises to 88 pixels and settles at (192, 88), with the boss and the
            // grounded player both at y 96.
            Assert.True(EngineLoop.RunUntil(() => platform.position.y * GameHost.PixelsPerUnit >= 88, 300), "the platform rises to the top");
            EngineLoop.Run(10);
            Assert.Equal(new Vector2(192, 88), (Vector2)(platform.position * GameHost.PixelsPerUnit));
            Assert.Equal(96f, BossPixels.y);
            Assert.Equal(96f, PlayerPixels.y);
            Assert.Equal(PlayerState.Grounded, Player.CurrentState);

            // FullDamage kills the player. The checkpoint restores boss health to 8, the platform
            // to (192, -8) and the boss to (320, 0).
            Player.FullDamage();
            Assert.True(EngineLoop.RunUntil(() => Boss.CurrentHealth == 8, 180), "the checkpoint resets the fight");
            Assert.Equal(new Vector2(192, -8), (Vector2)(platform.position * GameHost.PixelsPerUnit));
            Assert.Equal(new Vector2(320, 0), BossPixels);
        }

        //**************************************************
        // TOWER COMPLETION
        //**************************************************

        [Fact]
        public void OnThePedestalThePlayerLosesItsMaskFloatsAwayTheTowerIsSavedFinishedAndTheCreditsRoll()
        {
            ShowTitle();
            // Entry is from BossKaizo into LastCorridor. A present HUD and x 48 show the player
            // has walked in.
            EnterSection(Stage.Tower3, StageSection.BossKaizo, StageSection.LastCorridor, GameHost.Tower3LastCorridorScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null && PlayerPixels.x >= 48, 300), "the player walks in");
            // Mask1 is unlocked so that losing it shows: EquippedMask must be None once the player
            // floats up.
            Player.UnlockMask(TowerMask.Mask1);
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Cinematic, 120), "the cinematic takes the player");
            Release(MoveHorizontal);

            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("PedestalParticles").GetComponent<SpriteAnimator>().VisualSpriteAnimatorImplementation.IsShowingSprite, 240),
                "the player reaches the pedestal");
            Assert.Equal(new Vector2(232, 8), PlayerPixels);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.y > 40, 240), "the player floats up");
            Assert.Equal(TowerMask.None, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedMask);
            // LevelFinished is still false while floating. It must turn true within 300 frames,
            // with the player above y 200, before the credits scene loads.
            Assert.False(Data.ReadOnlyCurrentStageStatusData.LevelFinished);

            Assert.True(EngineLoop.RunUntil(() => Data.ReadOnlyCurrentStageStatusData.LevelFinished, 300), "the tower is saved finished");
            Assert.True(PlayerPixels.y > 200, "the player has flown up and away");
            RunUntilScene(GameHost.CreditsScene, 300);
        }
    }
}
