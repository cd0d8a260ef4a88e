using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class MaskedBossTests : TestGame
    {
        private static TestKaizoBoss Boss
        {
            get { return Object.FindObjectOfType<TestKaizoBoss>(); }
        }

        private static Vector2 BossPixels
        {
            get { return Boss.Position * GameHost.PixelsPerUnit; }
        }

        /// <summary>The attacks the host reported the boss starting, in order.</summary>
        private List<string> BossAttacks
        {
            get
            {
                return Log.ToString().Split('\n').Where(line => line.StartsWith("== Boss ") && line.Contains(" at ("))
                    .Select(line => line.Split(' ')[2]).ToList();
            }
        }

        private static void TeleportPlayer(int x)
        {
            Player.PlayerMovement.PixelPhysics2D.TeleportTo(GameHost.PixelPosition(x, 0));
        }

        private static void FollowedBy(TestBossAttack attack, params (TestBossAttack next, float weight)[] nextAttacks)
        {
            EngineLoop.SetSerializedField(attack, "attacksSet", nextAttacks.Select(next => new WeightedBossAttack { Weight = next.weight, Element = next.next }).ToList());
        }

        /// <summary>Enters a Tower 3 section from the previous one, as the game's flow does.</summary>
        private static void EnterSection(StageSection previous, StageSection section, string scene)
        {
            Data.SetForNewStage(Stage.Tower3, previous);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower3, section);
            RunUntilScene(scene);
        }

        /// <summary>
        /// Starts the game and enters the boss's section from the Hand room, as that room's way out does; the boss's attack
        /// prefabs may be changed as the scene is built. Runs until the intro ends and the first attack starts.
        /// </summary>
        private void EnterBossFight(Action<GameHost.MaskedBossAttacks, TestBossFightController> change)
        {
            ShowTitle();
            EngineLoop.RegisterScene(GameHost.Tower3BossKaizoScene, () =>
            {
                GameHost.MaskedBossAttacks attacks = GameHost.BuildTower3BossKaizoScene();
                change(attacks, Object.FindObjectOfType<TestBossFightController>());
            });
            EnterSection(StageSection.Hand, StageSection.BossKaizo, GameHost.Tower3BossKaizoScene);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > 0, 300), "the fight starts");
        }

        //**************************************************
        // B4 THE MASKED BOSS
        //**************************************************

        [Fact]
        public void TheBossShootsOnlyWhenThePlayerIsOnTheOtherHalfOfTheArena()
        {
            EnterBossFight((attacks, fight) =>
            {
                FollowedBy(attacks.Attack1, (attacks.Attack7OnPosition, 0f), (attacks.Attack7, 99f), (attacks.Attack1, 1f));
                FollowedBy(attacks.Attack7, (attacks.Attack1, 1f));
            });
            TeleportPlayer(240);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 3, 300), "the boss strikes on");
            Assert.Equal(new[] { "Attack1", "Attack1", "Attack1" }, BossAttacks);

            TeleportPlayer(96);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 4, 300), "the next attack starts");
            Assert.Equal("Attack7", BossAttacks.Last());
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestMasked3AttacksAnimator>().Length > 1, 300), "the boss shoots");
        }

        [Theory]
        [InlineData("Attack1", 288, 0)]
        [InlineData("Attack2", 286, 0)]
        [InlineData("Attack4", 64, 160)]
        [InlineData("Attack7OnPosition", 64, 64)]
        public void EachShapeOfAttackHurtsThePlayerInItsReach(string attackName, int startX, int laterX)
        {
            EnterBossFight((attacks, fight) =>
            {
                var attack = (TestBossAttack)typeof(GameHost.MaskedBossAttacks).GetField(attackName).GetValue(attacks);
                EngineLoop.SetSerializedField(fight, "firstBossAttack", attack);
            });
            TeleportPlayer(startX);
            if (laterX != 0)
            {
                EngineLoop.Run(10);
                TeleportPlayer(laterX);
            }

            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 240), "the attack hurts the player");
            Assert.Equal(attackName, BossAttacks.Last());
            Assert.True(attackName == "Attack1" ? Boss.BossAnimator.Animator.CurrentAnimationName == "Attack1" : Object.FindObjectsOfType<TestMasked3AttacksAnimator>().Any(),
                "the boss's strike or its effect is what hurts");
        }
    }
}
