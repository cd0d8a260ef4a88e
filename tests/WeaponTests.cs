/*
 * Checks each of the player's weapons, and the stamina rules around them. Each test builds a room
 * with recording targets, presses Attack, steps the engine loop and compares what the targets
 * recorded. Target and MarkableEnemy implement IHittable and keep every damage, push or stun value
 * they receive, so assertions can compare exact sequences. The private EnterRoom puts the Orb in
 * saved data and enters a floored test room before running the test's own setup. Weapons other
 * than the Orb are unlocked after entering, and the active one is found through EquippedWeapon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using Rewired;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    /// <summary>A hittable thing that keeps what was done to it.</summary>
    internal sealed class Target : MonoBehaviour, IHittable
    {
        /// <summary>
        /// One entry per call, in call order, so tests can assert exact sequences such as { 2, 1 }.
        /// </summary>
        public readonly List<int> Damages = new List<int>();
        public readonly List<Vector2> PushDirections = new List<Vector2>();
        /// <summary>
        /// Filled in step with PushDirections, so the same index in both lists belongs to the same
        /// push.
        /// </summary>
        public readonly List<float> PushForces = new List<float>();

        public CharacterTypes GetCharacterType() => CharacterTypes.Prop;
        public GameObject GetGameObject() => gameObject;
        public Vector3 GetCharacterPosition() => transform.position;
        public bool IsAlive() => true;

        /// <summary>
        /// Records the damage and always answers Hit, without changing any other state.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            Damages.Add(damage);
            return TestCharacterHitState.Hit;
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime)
        {
            // Only the direction and force are kept; forceTime is ignored.
            PushDirections.Add(forceDirection);
            PushForces.Add(forceValue);
        }

        public void FullDamage() { }
        public void Bounce() { }
        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true) { }
        public void Stun(float stunDuration) { }
        public void StopAllMovement() { }
    }

    /// <summary>The least an enemy is (the game's TestEnemy) that keeps the damage it takes and how long it is stunned.</summary>
    internal sealed class MarkableEnemy : TestEnemy, IHittable
    {
        /// <summary>
        /// Damage values in call order, recorded before the base TestEnemy handles them.
        /// </summary>
        public readonly List<int> Damages = new List<int>();
        /// <summary>
        /// The last duration passed to Stun; it stays 0 until Stun is called.
        /// </summary>
        public float StunDuration;

        /// <summary>
        /// Exposes the base class's stun flag so tests can wait for it.
        /// </summary>
        public bool IsStunned => isStunned;

        public override void InitializeInternalData() { }
        public override void ResetInternalData() { }
        public override void SaveInternalData() { }

        public CharacterTypes GetCharacterType() => CharacterTypes.FlyFlyDude;
        public GameObject GetGameObject() => gameObject;
        public Vector3 GetCharacterPosition() => transform.position;
        public bool IsAlive() => isAlive;

        /// <summary>
        /// Logs the damage, then passes it to the base TakeDamage(int) so the game's own handling
        /// still runs. The answer is Hit whatever the base does.
        /// </summary>
        public TestCharacterHitState TakeDamage(int damage, Vector3 attackerPosition)
        {
            Damages.Add(damage);
            TakeDamage(damage);
            return TestCharacterHitState.Hit;
        }

        /// <summary>
        /// Keeps the duration for assertions, then stuns through the base GetStunned.
        /// </summary>
        public void Stun(float stunDuration)
        {
            StunDuration = stunDuration;
            GetStunned(stunDuration);
        }

        public void Push(Vector2 forceDirection, float forceValue, float forceTime) { }
        public void FullDamage() { }
        public void Bounce() { }
        public void Bounce(Vector2 forceDirection, float forceValue, float forceTimer, bool isResetBlink = false, bool isOverrideVelocity = true) { }
        public void StopAllMovement() { }
    }

    public class WeaponTests : TestGame
    {
        private const int Attack = RewiredConsts.Action.GamePlay.ATTACK;

        private static PlayerStatus Status
        {
            get { return Player.PlayerStatus; }
        }

        private static Weapon EquippedWeapon
        {
            // Single throws unless exactly one weapon child is active, so a test fails if two
            // weapons, or none, are shown.
            get { return Player.GetComponentsInChildren<Weapon>().Single(weapon => weapon.gameObject.activeSelf); }
        }

        private static SpriteAnimator WeaponGraphics
        {
            // The weapon's animator sits on its child named "Graphics".
            get { return EquippedWeapon.transform.Find("Graphics").GetComponent<SpriteAnimator>(); }
        }

        /// <summary>
        /// Boots the game with the Orb owned and enters a stage section with a floor (y 0) from x -192 to 576, the player
        /// standing at x 16 facing right with full stamina, and what the test adds.
        /// </summary>
        private void EnterRoom(Action<GameHost.StageSectionScene> addLevel)
        {
            ShowTitle();
            // The Orb is written into the saved weapon list before the room is entered. The first
            // test confirms it ends up equipped.
            Data.UpdateSwordUnlocked(new PlayerStatusData { Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb } });
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                // The floor is added before the test's own setup, so targets added by addLevel
                // stand on it.
                Floor(scene, -192, 576);
                addLevel(scene);
            });
        }

        /// <summary>A 16 x 24 pixel thing standing with its middle at the given x, on the attackable layer.</summary>
        private static T AddTarget<T>(GameHost.StageSectionScene scene, int x) where T : Component
        {
            var target = new GameObject(typeof(T).Name);
            target.transform.SetParent(scene.GameArea.transform, false);
            // The root and the body both take the enemy layer, so a hit check that lands on either
            // object finds the target.
            target.layer = GameHost.EnemyLayer;
            target.transform.position = GameHost.PixelPosition(x, 0);
            GameObject body = new GameObject("Body");
            body.transform.SetParent(target.transform, false);
            body.layer = GameHost.EnemyLayer;
            // The body is raised by 12 pixels, half of its 24-pixel height, so a box centred on it
            // spans y 0 to 24 on the floor.
            body.transform.localPosition = GameHost.PixelPosition(0, 12);
            body.AddComponent<BoxCollider2D>();
            body.AddComponent<PixelPerfectTransform>();
            body.AddComponent<PixelPerfectBoxCollider2D>().PixelSize = new Vector2Int(16, 24);
            // The component is added last so that, when Unity runs its Awake, the body and its
            // collider already exist.
            return target.AddComponent<T>();
        }

        /// <summary>Presses Attack and lets the attack play to its end.</summary>
        private static void AttackAndWait()
        {
            Press(Attack);
            // Twenty steps take the attack back to its Idle animation, as the Orb test checks.
            EngineLoop.Run(20);
        }

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void AnOrbAttackHitsATargetOnceCostsStaminaAndHitsHarderAtFullStamina()
        {
            Target target = null;
            // The target stands at x 40, 24 pixels ahead of the player at x 16.
            EnterRoom(scene => target = AddTarget<Target>(scene, 40));
            Assert.Equal(PlayerWeapon.Orb, EquippedWeapon.GetWeaponType());

            // The attack starts on the press itself: the animation, sound and stamina cost are all
            // checked before any step.
            Press(Attack);
            Assert.Equal("Attack", WeaponGraphics.CurrentAnimationName);
            Assert.True(IsSoundPlaying(Sound.OrbAttack));
            // Stamina falls into the 0.75 to 0.77 range at once.
            Assert.InRange(Status.CurrentStamina, 0.75f, 0.77f);
            EngineLoop.Run(20);
            // The full-stamina hit deals 2 and lands exactly once during the 20 steps.
            Assert.Equal(new[] { 2 }, target.Damages);
            Assert.Equal("Idle", WeaponGraphics.CurrentAnimationName);

            // The next attack starts below full stamina, so it deals 1, giving { 2, 1 }.
            AttackAndWait();
            Assert.Equal(new[] { 2, 1 }, target.Damages);
        }

        [Fact]
        public void TheTowerSwordPickedUpInTheStartSectionIsSavedAndItsAttackHitsTheTarget()
        {
            ShowTitle();
            // A new Tower1 run is set up in data and its Start section is shown. The test waits
            // for the scene, then for the HUD, which marks the start of play.
            Data.SetForNewStage(Stage.Tower1, StageSection.Start);
            GameMaster.Instance.SceneScreensManager.ShowScreen(Stage.Tower1, StageSection.Start);
            RunUntilScene(GameHost.Tower1StartScene);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 900), "play starts");

            // The axis is set directly so it stays held until walking right opens the text box.
            InputState.SetAxis(MoveHorizontal, 1f);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestTextBoxDialog>() != null, 300), "the text box tells of the sword");
            InputState.SetAxis(MoveHorizontal, 0f);
            // The sword is already equipped when its text box appears.
            Assert.Equal(PlayerWeapon.Weapon1, EquippedWeapon.GetWeaponType());
            // Two Select presses dismiss the text box before play resumes.
            Press(Select);
            Press(Select);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("HUD") != null, 300), "play goes on");
            // The player is left standing at (120, 0).
            Assert.Equal(new Vector2(120, 0), PlayerPixels);

            Press(Attack);
            Assert.True(IsSoundPlaying(Sound.FireTowerSwordAttack));
            // The swing plays its sound on the press and must hit the scene's target within 20
            // steps.
            Assert.True(EngineLoop.RunUntil(() => IsSoundPlaying(Sound.WeaponHit), 20), "the sword hits the target");

            // The test waits for the save to finish, then resets the engine and loads slot 1 from
            // the title, so the check reads saved data rather than the live run.
            Assert.True(EngineLoop.RunUntil(() => !Data.IsSaving, 120));
            EngineLoop.Reset();
            StartGameUntil(GameHost.TitleScene);
            Data.LoadSlot(1);
            Assert.Contains(PlayerWeapon.Weapon1, Data.ReadOnlyPlayerStatusData.Weapons);
        }

        [Fact]
        public void TheFireSwordFacesWithThePlayerAndKnocksTheTargetAwayHarderOnAFullStaminaAttack()
        {
            Target left = null;
            Target right = null;
            EnterRoom(scene =>
            {
                // Targets stand on both sides of the player: x -8 is 24 pixels behind it and x 40
                // is 24 pixels ahead.
                left = AddTarget<Target>(scene, -8);
                right = AddTarget<Target>(scene, 40);
            });
            Player.UnlockWeapon(PlayerWeapon.Weapon1);
            // Pressing left and stepping 10 times turns the player to face the left target.
            Press(MoveHorizontal, -1f);
            EngineLoop.Run(10);

            AttackAndWait();
            AttackAndWait();

            // The right target stays untouched, so the sword swings only the way the player faces.
            Assert.Empty(right.Damages);
            Assert.Equal(new[] { 2, 1 }, left.Damages);
            Assert.All(left.PushDirections, direction => Assert.True(direction.x < 0f, "pushed away from the sword"));
            // The full-stamina swing pushes with 600, twice the 300 of the next swing. The damages
            // follow the same pattern, 2 then 1.
            Assert.Equal(new[] { 600f, 300f }, left.PushForces);
        }

        [Fact]
        public void AFullStaminaElectricSwordAttackSendsAWaveThatPushesAndDamagesWhatItReaches()
        {
            Target target = null;
            EnterRoom(scene => target = AddTarget<Target>(scene, 80));
            Player.UnlockWeapon(PlayerWeapon.Weapon2);

            Press(Attack);
            // No wave exists on the press; it appears within 30 steps, as the attack ends.
            Assert.Empty(Object.FindObjectsOfType<TestElectricSwordPushEffect>());
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestElectricSwordPushEffect>().Any(), 30), "the wave leaves at the attack's end");
            // The second attack is pressed at once, so it starts below full stamina.
            Press(Attack);
            // Every wave seen over the next 60 steps is collected. A set keeps each object once,
            // so its size counts distinct waves.
            var waves = new HashSet<TestElectricSwordPushEffect>();
            for (int frame = 0; frame < 60; frame++)
            {
                EngineLoop.Step();
                waves.UnionWith(Object.FindObjectsOfType<TestElectricSwordPushEffect>());
            }

            // Only the first, full-stamina attack made a wave, and that wave is gone by the end of
            // the window.
            Assert.Single(waves);
            Assert.Empty(Object.FindObjectsOfType<TestElectricSwordPushEffect>());
            // The wave reaches the target at x 80 and hits it once for 1, with a rightward push of
            // 400.
            Assert.Equal(new[] { 1 }, target.Damages);
            Assert.Equal(new[] { Vector2.right }, target.PushDirections);
            Assert.Equal(new[] { 400f }, target.PushForces);
        }

        [Fact]
        public void TheWaveHitboxFollowsTheFramesOfItsClip()
        {
            EnterRoom(scene => { });
            Player.UnlockWeapon(PlayerWeapon.Weapon2);

            Press(Attack);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<TestElectricSwordPushEffect>() != null, 30), "the wave leaves");
            var box = Object.FindObjectOfType<TestElectricSwordPushEffect>().GetComponent<PixelPerfectBoxCollider2D>();
            var heights = new List<int>();
            // Unity's overloaded null check turns true once the wave is destroyed, which ends the
            // loop.
            while (box != null)
            {
                // A height is recorded only when it changes, so each clip frame appears once
                // however many steps it lasts.
                if (heights.Count == 0 || heights[heights.Count - 1] != box.PixelSize.y)
                {
                    heights.Add(box.PixelSize.y);
                }
                EngineLoop.Step();
            }

            // The box grows 4 pixels per frame, from 12 to 32.
            Assert.Equal(new[] { 12, 16, 20, 24, 28, 32 }, heights);
        }

        [Fact]
        public void AFullStaminaElectricSwordAttackGivesABarrierThatBlocksOneHitThenFlickersAway()
        {
            EnterRoom(scene => { });
            Player.UnlockWeapon(PlayerWeapon.Weapon2);
            // Starting at full stamina, this one attack raises the barrier.
            AttackAndWait();
            Assert.True(Status.IsBarrierProtected);
            GameObject barrier = GameObject.Find("ElectricBarrier(Clone)");
            Assert.NotNull(barrier);

            // A hit from one unit to the right is blocked: health stays at 3 and the protection is
            // used up.
            Assert.Equal(TestCharacterHitState.Block, Player.TakeDamage(1, Player.transform.position + Vector3.right));
            Assert.Equal(3, Status.CurrentHealth);
            Assert.False(Status.IsBarrierProtected);
            Assert.NotNull(GameObject.Find("BlockedHitEffect(Clone)"));

            // Over 30 steps the renderer must be seen both on and off, so the set must end up
            // holding two values.
            var shown = new HashSet<bool>();
            for (int frame = 0; frame < 30; frame++)
            {
                EngineLoop.Step();
                shown.Add(barrier.GetComponent<SpriteRenderer>().enabled);
            }
            Assert.Equal(2, shown.Count);
            // Here barrier == null relies on Unity's check for a destroyed object.
            Assert.True(EngineLoop.RunUntil(() => barrier == null && GameObject.Find("BlockedHitEffect(Clone)") == null, 120), "barrier and effect go");
            // With the barrier gone, the same hit lands and health drops from 3 to 2.
            Assert.Equal(TestCharacterHitState.Hit, Player.TakeDamage(1, Player.transform.position + Vector3.right));
            Assert.Equal(2, Status.CurrentHealth);
        }

        [Fact]
        public void TheGroundSwordMarksAnEnemyOnAFullStaminaHitAndStunsItOnTheNextHit()
        {
            MarkableEnemy enemy = null;
            EnterRoom(scene =>
            {
                enemy = AddTarget<MarkableEnemy>(scene, 40);
                // The enemy gets a Graphics child with a placeholder SpriteAnimator holding every
                // EnemyAnimations name. Serialized fields are then set by name on the enemy and
                // the engine, including 10 hit points and the engine's enemies list.
                GameObject graphics = new GameObject("Graphics");
                graphics.transform.SetParent(enemy.transform, false);
                var animator = graphics.AddComponent<TestEnemyAnimator>();
                EngineLoop.SetSerializedField(animator, "animator", Placeholders.AddSpriteAnimator(graphics, false, Enum.GetNames(typeof(EnemyAnimations))));
                EngineLoop.SetSerializedField(enemy, "animator", animator);
                EngineLoop.SetSerializedField(enemy, "enemyCollider", enemy.GetComponentInChildren<PixelPerfectBoxCollider2D>());
                EngineLoop.SetSerializedField(enemy, "audioPoint", enemy.transform);
                EngineLoop.SetSerializedField(enemy, "maxHP", 10);
                EngineLoop.SetSerializedField(scene.Engine, "enemies", new List<TestEnemy> { enemy });
            });
            Player.UnlockWeapon(PlayerWeapon.Weapon3);
            // Stamina is emptied and 90 steps pass. The assertions expect the first attack after
            // this wait to leave no mark.
            Status.LoseAllStamina();
            EngineLoop.Run(90);

            AttackAndWait();
            Assert.Null(enemy.GetComponentInChildren<TestStatusIcon>());

            // After another 90 steps, the attack marks the enemy, which shows as a MarkIcon child.
            EngineLoop.Run(90);
            AttackAndWait();
            Assert.Equal("MarkIcon(Clone)", enemy.GetComponentInChildren<TestStatusIcon>().name);

            // The third attack follows at once. The stun can come a few steps later, so the test
            // waits up to 30.
            AttackAndWait();
            Assert.True(EngineLoop.RunUntil(() => enemy.IsStunned, 30), "the second hit stuns");
            // The three attacks record four damages, 1, 2, 1, 2. The stun lasts 2 and clears the
            // mark icon.
            Assert.Equal(new[] { 1, 2, 1, 2 }, enemy.Damages);
            Assert.Equal(2f, enemy.StunDuration);
            Assert.Null(enemy.GetComponentInChildren<TestStatusIcon>());
        }

        [Fact]
        public void TheIceSwordIsThrownAheadHitsOnTheWayOutAndBackAndReappearsWhenCaught()
        {
            Target target = null;
            EnterRoom(scene => target = AddTarget<Target>(scene, 80));
            Player.UnlockWeapon(PlayerWeapon.Weapon5);
            // The projectile is found while still inactive, hence the true argument.
            var projectile = Player.GetComponentInChildren<IceTowerSwordProjectile>(true);

            Press(Attack);
            Assert.True(EngineLoop.RunUntil(() => projectile.gameObject.activeSelf, 30), "the sword is thrown");
            // While the sword is thrown, its own sprite is hidden.
            Assert.False(WeaponGraphics.VisualSpriteAnimatorImplementation.IsShowingSprite);
            float farthest = 0f;
            // The loop follows the projectile until it deactivates on being caught, keeping its
            // farthest x in pixels.
            while (projectile.gameObject.activeSelf)
            {
                EngineLoop.Step();
                farthest = Mathf.Max(farthest, projectile.transform.position.x * GameHost.PixelsPerUnit);
            }

            // The farthest point is 96 pixels ahead of the start at x 16, so 112, with one pixel
            // of slack either way.
            Assert.InRange(farthest, 16 + 96 - 1, 16 + 96 + 1);
            // The target at x 80 lies on the path, so it takes 2 going out and 2 coming back.
            Assert.Equal(new[] { 2, 2 }, target.Damages);
            Assert.True(WeaponGraphics.VisualSpriteAnimatorImplementation.IsShowingSprite);
            // Once caught, the projectile sits three levels under the player's transform again.
            Assert.Equal(Player.transform, projectile.transform.parent.parent.parent);
        }

        [Fact]
        public void TheBotanicSwordsSeedsReboundTheirNumberOfTimesLeavingATrailThenExplode()
        {
            EnterRoom(scene =>
            {
                // A ceiling at y 64 and a wall at x 160 give the seeds surfaces to rebound from.
                GameHost.AddTerrain(scene.GameArea, "Ceiling", new Rect(-192, 64, 768, 16));
                GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(160, 0, 16, 64));
            });
            Player.UnlockWeapon(PlayerWeapon.Weapon6);
            // Trail effects are gathered up front, inactive ones included, so their activity can
            // be checked during and after the flight.
            var trails = Player.GetComponentsInChildren<TestHitVisualEffect>(true);

            Press(Attack);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestBotanicSwordProjectile>().Length == 2, 30), "two seeds at the attack's end");
            var seeds = Object.FindObjectsOfType<TestBotanicSwordProjectile>().ToList();
            var bodies = seeds.Select(seed => seed.GetComponent<Rigidbody2D>()).ToList();
            var rebounds = new int[2];
            var lastVelocities = bodies.Select(body => body.velocity).ToArray();
            bool trailShown = false;
            // Stepping stops after 180 steps, or sooner once both seeds are destroyed.
            for (int frame = 0; frame < 180 && seeds.Any(seed => seed != null); frame++)
            {
                EngineLoop.Step();
                for (int index = 0; index < 2; index++)
                {
                    // Unity's null check skips seeds that are already destroyed.
                    if (seeds[index] == null)
                    {
                        continue;
                    }
                    Vector2 velocity = bodies[index].velocity;
                    // Any change of velocity from one step to the next counts as one rebound.
                    rebounds[index] += velocity != lastVelocities[index] ? 1 : 0;
                    lastVelocities[index] = velocity;
                }
                trailShown |= trails.Any(trail => trail.gameObject.activeSelf);
            }

            // Both seeds must end destroyed after three rebounds each, and an explosion effect
            // must exist.
            Assert.All(seeds, seed => Assert.True(seed == null));
            Assert.Equal(new[] { 3, 3 }, rebounds);
            Assert.NotNull(GameObject.Find("ExplosionEffect(Clone)"));
            Assert.True(trailShown);
            // Thirty more steps let every trail switch off.
            EngineLoop.Run(30);
            Assert.All(trails, trail => Assert.False(trail.gameObject.activeSelf));
        }

        //**************************************************
        // RULES
        //**************************************************

        [Fact]
        public void WithoutEnoughStaminaAnAttackOnlyPlaysTheEmptyStaminaSound()
        {
            Target target = null;
            EnterRoom(scene => target = AddTarget<Target>(scene, 40));
            // With stamina emptied, the press plays only the empty-stamina sound. The weapon stays
            // Idle, and the target records nothing after 20 steps.
            Status.LoseAllStamina();

            Press(Attack);

            Assert.True(IsSoundPlaying(Sound.StaminaEmpty));
            Assert.Equal("Idle", WeaponGraphics.CurrentAnimationName);
            EngineLoop.Run(20);
            Assert.Empty(target.Damages);
        }
    }
}
