/*
 * These tests cover enemy behaviour. Each test builds a small room through EnterRoom or a helper,
 * places enemies with GameHost, and registers them in the scene engine's lists. It then drives the
 * player through the inherited input helpers and waits on positions in pixels, health and sounds.
 * The tests cover how each enemy moves and attacks, enemies coming back after a checkpoint reset,
 * stomps, hits and contact, and the sandbox scenes. The helpers at the end build the
 * ledge-with-slime room and the mole-hole room, and stomp a slime once it comes close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class EnemyTests : TestGame
    {
        /// <summary>
        /// These are the Rewired action ids for spin and attack. Jump, Select and MoveHorizontal
        /// come from the base class.
        /// </summary>
        private const int Spin = RewiredConsts.Action.GamePlay.SPIN;
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void ASlimeTurnsAtALedgeAndASpinStompKillsIt()
        {
            // The slime's room needs nothing extra here, so the callback is empty.
            TestGirlSlime slime = EnterLedgeWithASlime(scene => { });
            // The leftmost x seen so far is tracked every frame. The slime has turned once it is
            // more than 8 pixels right of that point.
            float leftmost = float.MaxValue;
            Assert.True(EngineLoop.RunUntil(() =>
            {
                leftmost = Mathf.Min(leftmost, Pixels(slime).x);
                return Pixels(slime).x > leftmost + 8;
            }, 300), "the slime turned");
            // The turn point lies between 104 and 106, just inside the ledge's left end at 96, and
            // the slime stays on the ledge top at y 16.
            Assert.InRange(leftmost, 104, 106);
            Assert.Equal(16, Pixels(slime).y);

            // A spin-jump onto the slime kills it with an explosion, and the player's health stays
            // at 3.
            StompWhenClose(slime, Spin);
            Assert.True(EngineLoop.RunUntil(() => !slime.gameObject.activeSelf, 60), "the slime died");
            Release(Spin);
            Assert.True(IsSoundPlaying(Sound.Explosion));
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
        }

        [Fact]
        public void TheBatWakesAndSwoopsToThePlayersSide()
        {
            TestFlyFlyDude bat = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                // The roof's underside is at y 96, just above the bat hanging at y 88.
                GameHost.AddTerrain(scene.GameArea, "Roof", new Rect(-192, 96, 768, 16));
                bat = GameHost.AddFlyFlyDude(scene.GameArea, new Vector2Int(96, 88));
                GameHost.AddToEngineList(scene.Engine, "enemies", bat);
            });

            WalkTo(144, 300);
            // When the player walks to x 144, the bat drops below y 88, flies right, and hangs
            // again at (128, 88), 32 pixels on.
            Assert.True(EngineLoop.RunUntil(() => Pixels(bat).y < 88, 30), "the bat woke and dropped");
            Assert.True(EngineLoop.RunUntil(() => Pixels(bat).x > 96, 60), "the bat flies off");
            Assert.True(EngineLoop.RunUntil(() => Pixels(bat) == new Vector2(128, 88), 90), "the bat hangs under the roof, two tiles on");
            // The swoop never touches the player, whose health stays at 3.
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
        }

        [Fact]
        public void AHopperHitInTheAirStopsHoppingAndFalls()
        {
            TestJujujump hopper = null;
            EnterRoomWithTheOrb(scene =>
            {
                hopper = GameHost.AddJujujump(scene.GameArea, new Vector2Int(112, 0), true);
                GameHost.AddToEngineList(scene.Engine, "enemies", hopper);
            });
            // The hopper has to be within 28 pixels ahead of the player and at least 6 pixels up,
            // so the attack hits it in the air.
            Assert.True(EngineLoop.RunUntil(() => Pixels(hopper).x - PlayerPixels.x <= 28 && Pixels(hopper).y >= 6, 240), "the hopper hops close");
            float hitX = Pixels(hopper).x;

            Press(Attack);
            Assert.True(IsSoundPlaying(Sound.WeaponHit));
            // After the hit the hopper drops to y 0 and drifts at most 2 pixels back from where it
            // was hit.
            Assert.True(EngineLoop.RunUntil(() => Pixels(hopper).y == 0, 30), "the hopper fell");
            Assert.InRange(Pixels(hopper).x, hitX - 2, hitX);
            // The wait ends on whichever comes first, the player being hurt or the hopper leaving
            // the ground. The assert after it needs y to still be 0, so the hopper walked rather
            // than hopped.
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3 || Pixels(hopper).y > 0, 120), "the hopper walked into the player");
            Assert.Equal(0, Pixels(hopper).y);
        }

        [Fact]
        public void AHoleSpawnsAMoleThatChasesThePlayer()
        {
            TestWakaMoleHole hole = EnterMoleHoleRoom();

            WalkTo(56, 300);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.WakaMoleSpawn), 60), "a mole comes out");
            // The hole holds exactly one mole at this point.
            TestWakaMole mole = hole.GetComponentsInChildren<TestWakaMole>().Single();
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 180), "the mole ran into the player");
            // The mole reaches the player while standing on the floor, between x 56 and 72.
            Assert.InRange(Pixels(mole).x, 56, 72);
            Assert.Equal(0, Pixels(mole).y);
        }

        [Fact]
        public void TheEyeLaunchesAProjectileThatHurtsThePlayer()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddElementalistEye(scene.GameArea, new Vector2Int(176, 48)));
            });

            WalkTo(120, 300);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 60), "a projectile hit the player");
            Assert.True(IsSoundPlaying(Sound.Explosion));
            // Two projectiles are still held after the hit, so exactly one was launched.
            Assert.Equal(2, Object.FindObjectsOfType<TestElementalistProjectile>().Length);
        }

        [Fact]
        public void TheGuardiansWaveWalksTheGroundAndHurtsThePlayer()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddElementalistGuardian(scene.GameArea, new Vector2Int(224, 0)));
            });

            WalkTo(136, 300);
            var steps = new List<Vector2>();
            Assert.True(EngineLoop.RunUntil(() =>
            {
                // Each new attack position is added once, because Except removes both positions
                // already recorded and repeats within the same frame. The list therefore holds the
                // wave's positions in order.
                steps.AddRange(Object.FindObjectsOfType<TestElementalistAttack>().Select(Pixels).Except(steps));
                return Player.PlayerStatus.CurrentHealth < 3;
            }, 300), "the wave reached the player");
            // The wave leaves the guardian at x 224 and moves in steps of 16 pixels, from 200 down
            // to the player's x of 136.
            Assert.Equal(new[] { new Vector2(200, 0), new Vector2(184, 0), new Vector2(168, 0), new Vector2(152, 0), new Vector2(136, 0) }, steps);
        }

        //**************************************************
        // CHECKPOINT RESET
        //**************************************************

        [Fact]
        public void ACheckpointResetBringsAKilledEnemyBack()
        {
            // The death pit fills the floor gap from x 208 to 256, 96 pixels below the floor.
            TestGirlSlime slime = EnterLedgeWithASlime(scene => GameHost.AddDeathPit(scene.GameArea, new Rect(208, -96, 48, 32)));
            StompWhenClose(slime, Spin);
            Assert.True(EngineLoop.RunUntil(() => !slime.gameObject.activeSelf, 60), "the slime died");
            Release(Spin);

            // Holding right walks the player off the ledge's right end into the pit.
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 120), "the player fell into the pit");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");

            // After the respawn the killed slime is active again at its spawn point (160, 16), and
            // it starts walking left again.
            Assert.True(slime.gameObject.activeSelf);
            Assert.Equal(new Vector2(160, 16), Pixels(slime));
            EngineLoop.Run(30);
            Assert.True(Pixels(slime).x < 160, "the slime walks again");
        }

        //**************************************************
        // HITS, STOMPS AND CONTACTS
        //**************************************************

        [Fact]
        public void APlainStompBouncesOffASlimeThatHurtsOnContact()
        {
            TestGirlSlime slime = EnterLedgeWithASlime(scene => { });
            // A plain jump, unlike the spin, lands on the slime without killing it.
            StompWhenClose(slime, Jump);
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120), "the player landed");
            Assert.True(slime.IsAlive());

            // A negative axis value walks the player left into the slime.
            Hold(MoveHorizontal, -1f);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 120), "the player walked into the slime");
        }

        [Fact]
        public void TheOrbHurtsAnEnemyUntilItDies()
        {
            TestNorrisChuck chuck = null;
            EnterRoomWithTheOrb(scene =>
            {
                // The chuck stands at x 40, close in front of the player at x 16, who faces right,
                // so the attack hits it at once.
                chuck = GameHost.AddNorrisChuck(scene.GameArea, new Vector2Int(40, 0));
                GameHost.AddToEngineList(scene.Engine, "enemies", chuck);
            });

            Press(Attack);
            Assert.True(IsSoundPlaying(Sound.WeaponHit));
            EngineLoop.Run(30);
            Assert.True(chuck.IsAlive(), "a hit takes two of its three points");

            Press(Attack);
            // The second hit must kill the chuck within 10 frames, and it explodes within 60 more.
            Assert.True(EngineLoop.RunUntil(() => !chuck.IsAlive(), 10), "the second hit kills it");
            Assert.True(EngineLoop.RunUntil(() => !chuck.gameObject.activeSelf, 60), "it explodes");
            Assert.True(IsSoundPlaying(Sound.Explosion));
        }

        [Fact]
        public void AHoppingJujujumpPushesANorrisChuckAndKillsASlime()
        {
            TestNorrisChuck chuck = null;
            TestGirlSlime slime = null;
            // The player waits far to the left at x -96, behind a wall at x 0 to 16, while the
            // hopper at x 144 moves into the chuck at 96 and the slime at 48.
            EnterRoom(new Vector2Int(-96, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(0, 0, 16, 32));
                slime = GameHost.AddGirlSlime(scene.GameArea, new Vector2Int(48, 0));
                chuck = GameHost.AddNorrisChuck(scene.GameArea, new Vector2Int(96, 0));
                GameHost.AddToEngineList(scene.Engine, "enemies", slime);
                GameHost.AddToEngineList(scene.Engine, "enemies", chuck);
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddJujujump(scene.GameArea, new Vector2Int(144, 0), true));
            });

            // The chuck is pushed below x 88 and lives, while the slime is killed.
            Assert.True(EngineLoop.RunUntil(() => Pixels(chuck).x < 88, 120), "the chuck was pushed");
            Assert.True(EngineLoop.RunUntil(() => !slime.gameObject.activeSelf, 180), "the slime was killed");
            Assert.True(chuck.IsAlive());
        }

        [Fact]
        public void AStompKillsTheMoleAndItsHoleSendsNoOther()
        {
            TestWakaMoleHole hole = EnterMoleHoleRoom();
            WalkTo(56, 300);
            Assert.True(EngineLoop.RunUntil(() => hole.GetComponentInChildren<TestWakaMole>() != null, 60), "a mole comes out");
            TestWakaMole mole = hole.GetComponentInChildren<TestWakaMole>();

            // The player jumps only once the mole is on the ground and within 32 pixels.
            Assert.True(EngineLoop.RunUntil(() => Pixels(mole).y == 0 && Pixels(mole).x - PlayerPixels.x <= 32, 120));
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.SpinHit), 60), "the player landed on the mole");
            Release(Jump);
            Assert.True(EngineLoop.RunUntil(() => !mole.gameObject.activeSelf, 60), "the mole died");

            Hold(MoveHorizontal, -1f);
            // The player walks back left of x 32 and returns to x 56, as when the first mole came
            // out. After 90 frames the dead mole, counted even when inactive, is still the hole's
            // only child.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x < 32, 60));
            Release(MoveHorizontal);
            WalkTo(56, 300);
            EngineLoop.Run(90);
            Assert.Single(hole.GetComponentsInChildren<TestWakaMole>(true));
        }

        [Fact]
        public void TheEyeGrowsNewProjectilesAfterLaunchingItsLast()
        {
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddElementalistEye(scene.GameArea, new Vector2Int(176, 48)));
            });
            WalkTo(120, 300);
            // The wait ends when all three projectiles have been launched. The player then steps
            // left for 20 frames.
            Assert.True(EngineLoop.RunUntil(() => !Object.FindObjectsOfType<TestElementalistProjectile>().Any(), 180), "all three were launched");
            Hold(MoveHorizontal, -1f);
            EngineLoop.Run(20);
            Release(MoveHorizontal);

            // Three new projectiles grow within 150 frames, and the count is still three 60 frames
            // later.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestElementalistProjectile>().Length == 3, 150), "three new ones");
            EngineLoop.Run(60);
            Assert.Equal(3, Object.FindObjectsOfType<TestElementalistProjectile>().Length);
        }

        [Fact]
        public void WalkingIntoTheGuardianHurts()
        {
            // The player starts at x 160 and walks into the guardian at x 224. The hurt is
            // expected between x 200 and 210.
            EnterRoom(new Vector2Int(160, 0), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddElementalistGuardian(scene.GameArea, new Vector2Int(224, 0)));
            });
            Hold(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 60), "the player walked into the guardian");
            Assert.InRange(PlayerPixels.x, 200, 210);
        }

        [Fact]
        public void ASpinJumpOntoTheGuardiansTopBouncesThePlayerUnhurt()
        {
            // The player starts on top of the 48-high ledge, at its right end, and moves right
            // with spin held, passing over the guardian at x 224.
            EnterRoom(new Vector2Int(196, 48), scene =>
            {
                Floor(scene, -192, 576);
                GameHost.AddTerrain(scene.GameArea, "Ledge", new Rect(160, 0, 40, 48));
                GameHost.AddToEngineList(scene.Engine, "enemies", GameHost.AddElementalistGuardian(scene.GameArea, new Vector2Int(224, 0)));
            });
            Hold(MoveHorizontal);
            Hold(Spin);
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x >= 224, 60), "the player is over the guardian");
            Release(MoveHorizontal);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.SpinHit), 60), "the player landed spinning on the guardian");
            Release(Spin);
            // A peak above 56 pixels during the next 30 frames counts as a bounce, since it is
            // higher than the ledge top at 48.
            Assert.True(HighestDuring(30) > 56, "the player bounces off its top");
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        [Fact]
        public void InTheGirlSlimeSceneASlimeTurnsOnTheLedgeAndOneRidesTheLift()
        {
            OpenScene(GameHost.TestGirlSlimeEnemyScene);
            TestGirlSlime[] slimes = Object.FindObjectsOfType<TestGirlSlime>();
            // The two slimes are told apart by their starting height: the one at y 64 is on the
            // ledge and the one at y 32 is on the lift.
            TestGirlSlime onLedge = slimes.Single(slime => Pixels(slime).y == 64);
            TestGirlSlime onLift = slimes.Single(slime => Pixels(slime).y == 32);

            // The lift raises its slime above y 36 within 60 frames.
            Assert.True(EngineLoop.RunUntil(() => Pixels(onLift).y > 36, 60), "the lift carries its slime");
            // The ledge slime first walks left below x 112 and then comes back right past it,
            // which shows the turn, while staying at y 64.
            Assert.True(EngineLoop.RunUntil(() => Pixels(onLedge).x < 112, 120));
            Assert.True(EngineLoop.RunUntil(() => Pixels(onLedge).x > 112, 120), "the slime turned at the ledge's end");
            Assert.Equal(64, Pixels(onLedge).y);
        }

        [Fact]
        public void InTheWakaMoleSceneTheMoleChasesThePlayerUntilTheCheckpointResetsItsHole()
        {
            OpenScene(GameHost.TestWakaMoleScene);
            var hole = Object.FindObjectOfType<TestWakaMoleHole>();
            WalkTo(96, 300);
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.WakaMoleSpawn), 60), "a mole comes out");

            // The player stands still and loses all health to the mole. The player then respawns
            // at (-32, 0), and the reset leaves the hole with no mole, even counting inactive
            // ones.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Dead, 600), "the mole wore the player down");
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 300), "the player respawned");
            Assert.Equal(new Vector2(-32, 0), PlayerPixels);
            Assert.Empty(hole.GetComponentsInChildren<TestWakaMole>(true));
        }

        [Fact]
        public void InTheEyeSceneAProjectileHurtsThePlayer()
        {
            OpenScene(GameHost.TestElementalistEyeScene);
            WalkTo(168, 300);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 90), "a projectile hit the player");
        }

        [Fact]
        public void InTheGuardianSceneTheWaveHurtsThePlayer()
        {
            OpenScene(GameHost.TestElementalistGuardianScene);
            WalkTo(136, 300);
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerStatus.CurrentHealth < 3, 300), "the wave reached the player");
            // At least one wave attack must still exist after the hit.
            Assert.True(Object.FindObjectsOfType<TestElementalistAttack>().Any());
        }

        //**************************************************
        // HELPERS
        //**************************************************

        /// <summary>
        /// Enters a room with a ledge (rounded ends) from x 96 to 192, 16 high, the player standing on it at x 176 and a slime
        /// walking left on it from x 160, a gap in the floor from x 208 to 256, and what the test adds.
        /// </summary>
        private TestGirlSlime EnterLedgeWithASlime(Action<GameHost.StageSectionScene> addLevel)
        {
            TestGirlSlime slime = null;
            EnterRoom(new Vector2Int(176, 16), scene =>
            {
                // The two floors leave a gap from x 208 to 256, right of the ledge, which a test
                // can fill with a death pit.
                Floor(scene, -192, 208);
                Floor(scene, 256, 576);
                GameHost.AddLedge(scene.GameArea, "Ledge", new Rect(96, 0, 96, 16));
                slime = GameHost.AddGirlSlime(scene.GameArea, new Vector2Int(160, 16));
                GameHost.AddToEngineList(scene.Engine, "enemies", slime);
                // The test's own additions run after the slime is created and registered.
                addLevel(scene);
            });
            return slime;
        }

        /// <summary>Waits for the slime to come within 24 pixels, then jumps (held) straight up onto it.</summary>
        private static void StompWhenClose(TestGirlSlime slime, int jump)
        {
            // The slime must also be on the player's left, so it walks toward the player from the
            // left before the player jumps straight up.
            Assert.True(EngineLoop.RunUntil(() => PlayerPixels.x - Pixels(slime).x <= 24 && Pixels(slime).x < PlayerPixels.x, 600), "the slime came close");
            Hold(jump);
            // The GirlSlimeJumpOn sound marks the landing on the slime.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.GirlSlimeJumpOn), 60), "the player landed on the slime");
        }

        /// <summary>Boots the game and enters a room with a floor at y 0 and a Waka Mole hole at x 112, the player at x 16.</summary>
        private TestWakaMoleHole EnterMoleHoleRoom()
        {
            TestWakaMoleHole hole = null;
            EnterRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                hole = GameHost.AddWakaMoleHole(scene.GameArea, new Vector2Int(112, 0));
                // Holes go in the engine's moleHoles list, not in its enemies list.
                GameHost.AddToEngineList(scene.Engine, "moleHoles", hole);
            });
            return hole;
        }

        /// <summary>Boots the game with the Orb owned and enters a room with a floor at y 0, the player at x 16 facing right.</summary>
        private void EnterRoomWithTheOrb(Action<GameHost.StageSectionScene> addLevel)
        {
            ShowTitle();
            // The player's saved weapons are set to a list holding only the Orb before the room is
            // entered.
            Data.UpdateSwordUnlocked(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb } });
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                addLevel(scene);
            });
        }
    }
}
