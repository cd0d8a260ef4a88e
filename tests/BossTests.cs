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
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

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

        private static void WalkTo(int x)
        {
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= x, 240), "the player walks on");
            Release(MoveHorizontal);
        }

        private static void FollowedOnlyBy(TestBossAttack attack, TestBossAttack next)
        {
            EngineLoop.SetSerializedField(attack, "attacksSet", new List<WeightedBossAttack> { new WeightedBossAttack { Weight = 1f, Element = next } });
        }

        /// <summary>
        /// Starts the game and enters the boss's section from the Hand room, as that room's way out does; the boss's attack
        /// prefabs and its fight may be changed as the scene is built. Runs until the intro ends and the first attack starts.
        /// </summary>
        private void EnterBossFight(Action<GameHost.KaizoElectricBossAttacks, TestBossFightController> change = null)
        {
            ShowTitle();
            EngineLoop.RegisterScene(GameHost.Tower2BossKaizoScene, () =>
            {
                GameHost.KaizoElectricBossAttacks attacks = GameHost.BuildTower2BossKaizoScene();
                change?.Invoke(attacks, Object.FindObjectOfType<TestBossFightController>());
            });
            Data.SetForNewStage(Stage.Tower2, StageSection.Hand);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower2, StageSection.BossKaizo);
            RunUntilScene(GameHost.Tower2BossKaizoScene);
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > 0, 300), "the fight starts");
        }

        //**************************************************
        // B1 FIGHT FRAMEWORK
        //**************************************************

        [Fact]
        public void AfterTheBossBlinksOutOnlyAnAttackThatCanStartFollowsHowHeavyTheOtherIs()
        {
            EnterBossFight((attacks, fight) =>
            {
                EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.BlinkOut);
                EngineLoop.SetSerializedField(attacks.BlinkOut, "attacksSet", new List<WeightedBossAttack>
                {
                    new WeightedBossAttack { Weight = 99f, Element = attacks.Attack1 },
                    new WeightedBossAttack { Weight = 1f, Element = attacks.Attack2 }
                });
            });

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
                EngineLoop.SetSerializedField(fight, "attacksBeforeCinematic", 2);
                FollowedOnlyBy(attacks.Attack1, attacks.Attack1);
                FollowedOnlyBy(attacks.AttackCinematic, attacks.Attack1);
            });
            TeleportPlayer(360);

            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 4, 600), "the boss misses with its cinematic attack and goes on");
            Assert.Equal(new[] { "Attack1", "Attack1", "AttackCinematic", "Attack1" }, BossAttacks);
            Boss.TakeDamage(5, Player.transform.position);

            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count == 5, 120), "the next attack starts");
            Assert.Equal("FinalAttack", BossAttacks.Last());
            SpriteAnimator background = GameObject.Find("ArenaBackground").GetComponent<SpriteAnimator>();
            Assert.True(EngineLoop.RunUntil(() => background.CurrentAnimationName == "Fading", 120), "the arena darkens");
        }

        //**************************************************
        // B3 THE KAIZO ELECTRIC BOSS'S ATTACKS
        //**************************************************

        [Fact]
        public void TheBossesStrikeHurtsThePlayerInItsReach()
        {
            EnterBossFight((attacks, fight) => FollowedOnlyBy(attacks.Attack1, attacks.Attack1));
            WalkTo(236);
            int strikes = BossAttacks.Count;
            Assert.True(EngineLoop.RunUntil(() => BossAttacks.Count > strikes, 90), "the boss strikes");
            EngineLoop.Run(20);
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);

            WalkTo(270);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth == 2, 90), "the next strike hurts the player");
            Assert.Equal("Attack1", Boss.BossAnimator.Animator.CurrentAnimationName);
        }

        [Fact]
        public void TheCinematicHitKnocksTheMaskOffAndEndsInTheSilentDeathOfThePlayer()
        {
            EnterBossFight((attacks, fight) => EngineLoop.SetSerializedField(fight, "firstBossAttack", attacks.AttackCinematic));
            Player player = Player;
            TestKaizoBoss boss = Boss;
            player.UnlockMask(TowerMask.Mask1);

            Assert.True(EngineLoop.RunUntil(() => !player.gameObject.activeSelf, 180), "the bolt hits the player");
            Assert.NotNull(Object.FindObjectOfType<TestPropDebris>());
            Assert.NotNull(GameObject.Find("PlayerDummy(Clone)"));
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("CinematicAttack(Clone)") != null, 60), "the cinematic shows");
            Assert.False(boss.gameObject.activeInHierarchy);

            Assert.True(EngineLoop.RunUntil(() => player.gameObject.activeSelf, 600), "the player respawns");
            Assert.DoesNotContain("Player Dead", Log.ToString());
            Assert.Equal(new Vector2(64, 0), PlayerPixels);
            Assert.Null(GameObject.Find("CinematicAttack(Clone)"));
            Assert.True(boss.gameObject.activeInHierarchy);
        }
    }
}
