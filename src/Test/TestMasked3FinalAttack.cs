/*
 * Runs a boss's final attack as one long chain of phases, where each phase starts the next from a
 * coroutine's end, a tween's completion callback or an animation callback. In order, the boss runs
 * to center and brakes, charges while the gear platform carries it down and then up, fires rock
 * patterns and shine effects, and spins back and forth across the arena. It then jumps onto the
 * player, repeats a ground attack, spins back to center, loops a sixth attack, and rides the
 * platform back down before reporting completion. Shared fields such as currentObjective,
 * currentMovementSpeed, isBreaking and isCharging pass state between these phases. Every spawned
 * effect goes into attackEffects and every started coroutine into attackCoroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DigitalRuby.Tween;
using Gamelogic.Extensions;
using ObveRio.Creator;
using UnityEngine;

namespace ObveRio.LinkedMask.Test
{
    /// <summary>
    /// Inherited from TestBossAttack are boss, gear, player, mainCamera, currentTween,
    /// attackEffects, attackCoroutines, Invoke and OnAttackFinished, which this class uses
    /// throughout without declaring them.
    /// </summary>
    public class TestMasked3FinalAttack : TestBossAttack
    {
        /// <summary>
        /// Every dust, rock and jump effect is instantiated from this one prefab, and the Play
        /// method called on it picks which effect it shows.
        /// </summary>
        [SerializeField, Header("Components")] TestMasked3AttacksAnimator attackAnimatorPrefab = default;
        [SerializeField] SpriteAnimator specialEffectPrefab = default;

        /// <summary>
        /// The gear is set to introGearSpeed after the first brake and to midGearSpeed when the
        /// jump attack starts; finalGearSpeed is not read in this class.
        /// </summary>
        [SerializeField, Header("Gear Speeds")] float introGearSpeed = default;
        [SerializeField] float midGearSpeed = default;
        [SerializeField] float finalGearSpeed = default;

        /// <summary>
        /// The gear platform rides first to gearMoveDownPosition and then to gearTopPosition,
        /// keeping the x it had when the attack began in both cases.
        /// </summary>
        [SerializeField, Header("Initial Movement")]
        Vector3 gearTopPosition;

        [SerializeField] Vector3 gearMoveDownPosition;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries wholeSceneBoundary = default;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries topSceneBoundary = default;
        [SerializeField] TestPixelPerfectCamera2DNumericBoundaries bottomSceneBoundary = default;
        [SerializeField] float gearMovementSpeed = default;

        [SerializeField, Header("Run to Center")]
        Vector3 centerPosition = default;

        [SerializeField] float initialMovementSpeed = default;
        [SerializeField] float bossMovementSpeed = default;
        /// <summary>
        /// Added to or subtracted from the speed once per frame, not scaled by frame time, so the
        /// ramp length depends on frame rate.
        /// </summary>
        [SerializeField] float movementSpeedDelta = default;
        [SerializeField] float breakTime = default;

        [SerializeField, Header("Run Animations")]
        Vector3 runDustAnimationLocalPosition = default;

        [SerializeField] float runDustEffectInitialTime = default;
        [SerializeField] float timeBetweenDustAnimations = default;

        [SerializeField, Header("Break Animations")]
        Vector3 breakAnimationLocalPosition = default;

        [SerializeField] Vector3 dust5LocalPosition = default;
        /// <summary>
        /// Break dust is jittered by a whole number of pixels in [-dust5PixelRange,
        /// dust5PixelRange] on each axis; zero gives no jitter.
        /// </summary>
        [SerializeField] int dust5PixelRange = default;
        [SerializeField] float dust5Time = default;
        /// <summary>
        /// Running stops this far short of the target and the brake tween covers the same distance,
        /// so the boss ends exactly on the target x.
        /// </summary>
        [SerializeField] float breakDistance = default;

        [SerializeField, Header("Charge")] float intialChargeTime = default;
        [SerializeField] Vector3 chageDustLocalPosition = default;
        [SerializeField] Vector2 chargeDustVelocity = default;
        [SerializeField] float chargeDustTime = default;

        [SerializeField, Header("First Attack")]
        float timeBeforeAttack3 = default;

        /// <summary>
        /// Each string is a spawn pattern read one character per timeBetweenRockSpawn; an 'X' at
        /// index i fires the rock at index i in both rock lists, and any other character leaves a
        /// gap.
        /// </summary>
        [SerializeField] List<string> rockAttacks = default;
        /// <summary>
        /// Paired by index with rocksFirstAttackRight, so the right list needs at least as many
        /// entries as this one, and both need at least as many entries as the longest pattern.
        /// </summary>
        [SerializeField] List<TestMasked3AttacksAnimator> rocksFirstAttackLeft = default;
        [SerializeField] List<TestMasked3AttacksAnimator> rocksFirstAttackRight = default;
        [SerializeField] float timeBetweenRockSpawn = default;
        [SerializeField] float timeBetweenRockAttack = default;
        [SerializeField] int rocksDamage = default;
        [SerializeField] float timeBetweenExplosions = default;
        [SerializeField] float timeBetweenShineAndDust2 = default;
        [SerializeField] Vector3 specialEffectLocalPosition = default;

        [SerializeField, Header("Spin")] float spinStartTime = default;
        [SerializeField] float spinDustTime = default;
        [SerializeField] float spinMaxMovementSpeed = default;
        [SerializeField] float spinMovementSpeedDelta = default;
        [SerializeField] float spinSlowDownMovementSpeed = default;
        [SerializeField] float spinSlowDownDelta = default;
        [SerializeField] float spinEndTime = default;

        [SerializeField] Vector3 dust4LocalPosition = default;
        [SerializeField] Vector3 dust3LocalPosition = default;
        [SerializeField] int effectDamage = default;

        [SerializeField, Header("Spin Positions")]
        Vector3 leftSlowDownPoint = default;

        [SerializeField] Vector3 leftPosition = default;
        [SerializeField] Vector3 rightSlowDownPoint = default;
        [SerializeField] Vector3 rightPosition = default;
        [SerializeField] Vector3 spinFinalPosition = default;

        [SerializeField, Header("Attack 4 Limits")]
        Vector3 leftAttack4Limit = default;

        [SerializeField] Vector3 rightAttack4Limit = default;

        [SerializeField, Header("Jump")]
        AnimationCurve attack4JumpAnimationCurve = default;

        [SerializeField] float attack4JumpTime = default;
        [SerializeField] float attack4JumpHeight = default;

        [SerializeField, Header("Fall Attack")]
        AnimationCurve attack4FallAnimationCurve = default;

        [SerializeField] float attack4FallTime = default;

        [SerializeField, Header("Particles")]
        float attack4RockAnimationDurationScale = default;

        [SerializeField] Vector3 attack4LeftParticleLimit = default;
        [SerializeField] Vector3 attack4RightParticleLimit = default;
        [SerializeField] float firstParticleDistance = default;
        [SerializeField] float particleDistance = default;
        [SerializeField] float particleHeight = default;
        [SerializeField] Vector3 jumpAnimationLocalPosition = default;
        [SerializeField] Vector3 fallAnimationLocalPositionLeft = default;
        [SerializeField] Vector3 fallAnimationLocalPositionRight = default;

        [SerializeField, Header("Attack2")]
        AnimationCurve attack2JumpAnimationCurve = default;

        [SerializeField] float minJumpDistance = default;
        [SerializeField] float attack2JumpTime = default;
        [SerializeField] float attack2JumpHeight = default;
        [SerializeField] float attack2SlideDistance = default;
        [SerializeField] float attack2SlideTime = default;
        [SerializeField] Vector3 attack2Position = default;
        [SerializeField] Vector3 attack2Dust3LocalPosition = default;
        [SerializeField] Vector3 attack2Dust4LocalPosition = default;
        [SerializeField] float attack2DustTime = default;
        [SerializeField] int numberOfAttacks = default;
        [SerializeField] float attack2RockAnimationsDurationScale = default;
        [SerializeField] float attack2DurationScale = default;

        /// <summary>
        /// Compared against the int attackCounter, so a fractional value rounds up the number of
        /// loops; attackSpeeds needs one entry per loop.
        /// </summary>
        [SerializeField, Header("Attack 6")]
        float attack6NumberOfAttacks = default;

        [SerializeField] List<float> attackSpeeds = default;
        [SerializeField] Vector3 attack6DustEffectLocalPosition = default;
        [SerializeField] float attack6RocksDurationScale = default;

        [SerializeField, Header("Attack End")] float waitBeforeMoveDown = default;
        [SerializeField] float waitBeforeAttackEnd = default;

        /// <summary>
        /// Index into attackSpeeds during the attack 6 loop.
        /// </summary>
        int attackCounter;
        bool isFalling;
        /// <summary>
        /// Counts completed ground attacks against numberOfAttacks and is reset in PrepareAttack2.
        /// </summary>
        int attacks2Done;
        /// <summary>
        /// Next time a spin dust may spawn; a value in the past spawns one on the next frame.
        /// </summary>
        float spinDustTimer;

        /// <summary>
        /// Target of the current spin, jump or walk segment. InstantiateDust4 reads it to find the
        /// direction of travel, and the jump tween reads it each frame.
        /// </summary>
        Vector3 currentObjective;
        /// <summary>
        /// Set by InstantiateDust4 to the unit vector pointing from the target back to the boss,
        /// then reused by InstantiateDust3 to mirror its offset.
        /// </summary>
        Vector3 currentDirection;
        /// <summary>
        /// Captured once in AttackRequirement so the platform keeps its x while rising and can
        /// return to this exact spot at the end.
        /// </summary>
        Vector3 gearInitialPosition;
        TestGearPlatform gearPlatform;
        /// <summary>
        /// Keeps BreakingAnimations spawning dust; the brake tween's completion clears it, and that
        /// ends the dust loop.
        /// </summary>
        bool isBreaking;
        float animationTimer;
        /// <summary>
        /// Speed shared by the run and spin movement helpers, which ramp it in place each frame.
        /// </summary>
        float currentMovementSpeed;
        int currentRockAttackIndex;
        /// <summary>
        /// Keeps chargeDustAnimations looping; StartRockAttacks clears it once the platform reaches
        /// the top.
        /// </summary>
        bool isCharging;
        float chargeDustTimer;

        /// <summary>
        /// Resets every pre-placed rock with rocksDamage and hides it so the rock patterns can
        /// reveal them later; it always reports the attack as allowed.
        /// </summary>
        public override bool AttackPrerequisites()
        {
            foreach (TestMasked3AttacksAnimator obj in rocksFirstAttackLeft)
            {
                obj.Initialize(rocksDamage);
                obj.Hide();
            }

            foreach (TestMasked3AttacksAnimator obj in rocksFirstAttackRight)
            {
                obj.Initialize(rocksDamage);
                obj.Hide();
            }

            return true;
        }

        /// <summary>
        /// Finds the platform that owns the gear and records its position before anything moves.
        /// That position is needed for both platform trips, so this has to run before DoAttack.
        /// </summary>
        public override void AttackRequirement()
        {
            boss.MakeInvulnerable();
            gearPlatform = gear.GetComponentInParent<TestGearPlatform>();
            gearInitialPosition = gearPlatform.transform.position;
            boss.LookAtPosition(centerPosition);
            DoAttack();
        }

        /// <summary>
        /// Only the x is checked: a boss off center runs there first, and MoveToCenter's brake
        /// completion starts the charge. A boss already on center starts the charge directly.
        /// </summary>
        public override void DoAttack()
        {
            if (boss.transform.position.x != centerPosition.x)
            {
                attackCoroutines.Add(StartCoroutine(MoveToCenter()));
                return;
            }

            boss.BossAnimator.PlayPreFinalAttack(() =>
            {
                attackCoroutines.Add(StartCoroutine(ChargeAttack()));
            });
        }

        /// <summary>
        /// Runs toward a point breakDistance short of center on the approach side, then tweens the
        /// last breakDistance while braking. Example: center x 0, breakDistance 2, facing right:
        /// the run ends at -2 and the brake tween goes from -2 to 0.
        /// </summary>
        IEnumerator MoveToCenter()
        {
            boss.BossAnimator.PlayRun();
            isBreaking = false;
            animationTimer = Time.time + runDustEffectInitialTime;
            // Y is set to the boss's default height, so the equality check below can only end once
            // the boss is back at that height.
            Vector3 finalPosition = centerPosition
                .WithIncX(-breakDistance * boss.Forward.x)
                .WithY(boss.DefaultPosition.y);
            currentMovementSpeed = initialMovementSpeed;

            // Vector3.MoveTowards lands exactly on the target once the remaining distance fits in
            // one step, which lets this inequality loop end.
            while (boss.transform.position != finalPosition)
            {
                boss.transform.position = Vector3.MoveTowards(boss.transform.position, finalPosition,
                    currentMovementSpeed * Time.deltaTime);
                // animationTimer starts runDustEffectInitialTime ahead, so the first dust appears
                // after that delay and later ones every timeBetweenDustAnimations.
                if (animationTimer <= Time.time)
                {
                    InstantiateRunDustEffect();
                    animationTimer = Time.time + timeBetweenDustAnimations;
                }

                if (currentMovementSpeed != bossMovementSpeed)
                    currentMovementSpeed =
                        Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);


                yield return null;
            }

            boss.BossAnimator.PlayBreak();
            // Has to be set before BreakingAnimations starts, or its while loop would end on the
            // first frame.
            isBreaking = true;
            attackCoroutines.Add(StartCoroutine(BreakingAnimations()));
            Vector3 initialPosition = boss.transform.position;
            // Forward is a Vector2, so the brake offset is converted to a Vector3 before it is
            // added; only its x is used by the tween.
            finalPosition = initialPosition + (boss.Forward * breakDistance).To3DXY();
            // Tweens only the x; the y stays as the run left it.
            currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition.x, breakTime, TweenScaleFunctions.Linear, (ITween<float> progress) =>
            {
                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
            }, completion =>
            {
                isBreaking = false;
                boss.BossAnimator.PlayPreFinalAttack(() =>
                {
                    attackCoroutines.Add(StartCoroutine(ChargeAttack()));
                });
                // The gear speed changes when the brake ends, while the pre-final animation is
                // still playing.
                gear.ChangeRotationSpeed(introGearSpeed);
            });
        }

        /// <summary>
        /// Plays one dust4 at the boss's feet for the whole brake and adds jittered dust5 puffs
        /// every dust5Time until isBreaking clears, then destroys the dust4.
        /// </summary>
        IEnumerator BreakingAnimations()
        {
            float breakAnimationTimer = Time.time + dust5Time;
            // Offsets are authored for a boss facing left; their x is negated for a boss facing
            // right, and the sprite is flipped to match.
            Vector3 dustLocalPosition = breakAnimationLocalPosition
                .WithX(boss.Forward == Vector2.left ? breakAnimationLocalPosition.x : -breakAnimationLocalPosition.x);
            // Created through SGMonoBehaviour.Instantiate with the boss object and a local offset,
            // unlike the dust5 puffs below, which get a fixed world position.
            TestMasked3AttacksAnimator dust4 = SGMonoBehaviour.Instantiate(attackAnimatorPrefab, boss.gameObject,
                dustLocalPosition, Quaternion.identity);
            dust4.Initialize(0);
            dust4.PlayDust4();
            attackEffects.Add(dust4.gameObject);
            if (boss.Forward == Vector2.right)
                dust4.Flip();

            while (isBreaking)
            {
                if (breakAnimationTimer <= Time.time)
                {
                    breakAnimationTimer = Time.time + dust5Time;
                    dustLocalPosition = dust5LocalPosition.WithX(
                        boss.Forward == Vector2.left ? dust5LocalPosition.x : -dust5LocalPosition.x);
                    // Example: dust5PixelRange 2 with a pixel size of 1/16 moves the puff by up to
                    // 2/16 on each axis.
                    dustLocalPosition.x += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;
                    dustLocalPosition.y += SGRandom.RangeIntInclusive(-dust5PixelRange, dust5PixelRange) * Settings<PixelPerfect>.Instance.PixelSize;
                    Vector3 position = boss.transform.position + dustLocalPosition;
                    TestMasked3AttacksAnimator dust5 =
                        Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
                    dust5.Initialize(0);
                    dust5.PlayDust5();
                    attackEffects.Add(dust5.gameObject);
                    if (boss.Forward == Vector2.right)
                        dust5.Flip();
                }

                yield return null;
            }


            // Only the dust4 is destroyed here; the dust5 puffs stay in attackEffects.
            Destroy(dust4.gameObject);
        }

        /// <summary>
        /// Puts one dust puff behind the running boss, mirrored for facing in the same way as the
        /// brake dust.
        /// </summary>
        void InstantiateRunDustEffect()
        {
            Vector3 position = boss.transform.position + runDustAnimationLocalPosition
                .WithX(boss.Forward == Vector2.left ? runDustAnimationLocalPosition.x : -runDustAnimationLocalPosition.x);
            TestMasked3AttacksAnimator dust5 = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
            dust5.Initialize(0);
            dust5.PlayDust5();
            attackEffects.Add(dust5.gameObject);
            if (boss.Forward == Vector2.right)
                dust5.Flip();
        }

        /// <summary>
        /// After intialChargeTime the platform ride starts and charge dust begins; the dust keeps
        /// going until StartRockAttacks clears isCharging.
        /// </summary>
        IEnumerator ChargeAttack()
        {
            boss.BossAnimator.PlayFinalAttackCharging();
            yield return new WaitForSeconds(intialChargeTime);
            MoveGearUpReweind();
            isCharging = true;
            // The first charge dust pair appears one chargeDustTime after charging starts.
            chargeDustTimer = Time.time + chargeDustTime;
            attackCoroutines.Add(StartCoroutine(chargeDustAnimations()));
        }

        /// <summary>
        /// Each period spawns a mirrored pair of dust4 effects, one on each side of the boss,
        /// pushed apart by opposite velocities.
        /// </summary>
        IEnumerator chargeDustAnimations()
        {
            while (isCharging)
            {
                if (chargeDustTimer <= Time.time)
                {
                    Dust4WithVelocity(dust4LocalPosition, true);
                    Dust4WithVelocity(dust4LocalPosition, false);
                    chargeDustTimer = Time.time + chargeDustTime;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Opens the camera to the whole scene, fixes the boss to the platform and moves the
        /// platform down; the completion callback then moves it up, and reaching the top starts the
        /// rock attacks.
        /// </summary>
        void MoveGearUpReweind()
        {
            SetBoundery(wholeSceneBoundary);
            gearPlatform.AttachOtherObjects(boss.PixelPerfectTransform);
            gearPlatform.MoveToPosition(gearMoveDownPosition.WithX(gearInitialPosition.x), gearMovementSpeed,
                MoveGearUp);
        }

        void MoveGearUp()
        {
            gearPlatform.MoveToPosition(gearTopPosition.WithX(gearInitialPosition.x), gearMovementSpeed,
                StartRockAttacks);
        }

        /// <summary>
        /// Narrows the camera to the top of the scene and releases the boss from the platform.
        /// After timeBeforeAttack3 it starts the first pattern; RockAttack then chains the
        /// remaining ones.
        /// </summary>
        void StartRockAttacks()
        {
            SetBoundery(topSceneBoundary);
            gearPlatform.RemoveAttachedObject(boss.PixelPerfectTransform);
            currentRockAttackIndex = 0;
            isCharging = false;
            attackCoroutines.Add(Invoke(() => { attackCoroutines.Add(StartCoroutine(RockAttack(rockAttacks[currentRockAttackIndex]))); }, timeBeforeAttack3));
        }

        /// <summary>
        /// Waits timeBetweenRockAttack and then steps through the pattern. spawnTimer starts at 0,
        /// so index 0 is handled on the first frame. Example: "X-X" fires rock pair 0, skips 1 and
        /// fires pair 2 after two more periods. An empty pattern throws at ElementAt(0).
        /// </summary>
        IEnumerator RockAttack(string rockAttack)
        {
            yield return new WaitForSeconds(timeBetweenRockAttack);
            bool isSpawning = true;
            int index = 0;
            char character = rockAttack.ElementAt(index);
            float spawnTimer = 0;

            while (isSpawning)
            {
                if (spawnTimer <= Time.time)
                {
                    spawnTimer = Time.time + timeBetweenRockSpawn;
                    if (rockAttack.ElementAt(index) == 'X')
                        ActivateAttackRock(index);
                    index++;
                    if (index >= rockAttack.Length)
                        isSpawning = false;
                }

                yield return null;
            }

            // Patterns run one after another; after the last one the release animation plays and
            // the shine phase starts.
            currentRockAttackIndex++;
            if (currentRockAttackIndex < rockAttacks.Count)
            {
                attackCoroutines.Add(StartCoroutine(RockAttack(rockAttacks[currentRockAttackIndex])));
            }
            else
            {
                boss.BossAnimator.PlayFinalAttackReleased(boss.BossAnimator.PlayIdle);
                attackCoroutines.Add(StartCoroutine(ShineAndDusts()));
            }
        }

        /// <summary>
        /// Each timeBetweenExplosions, places a shine on the left and the right rock of the next
        /// index, starting immediately; the spin starts after the last pair.
        /// </summary>
        IEnumerator ShineAndDusts()
        {
            int index = 0;
            float attackTimer = 0;
            while (index < rocksFirstAttackLeft.Count)
            {
                if (attackTimer <= Time.time)
                {
                    attackTimer = Time.time + timeBetweenExplosions;
                    SpecialEffectOnPosition(rocksFirstAttackLeft[index].transform.position);
                    SpecialEffectOnPosition(rocksFirstAttackRight[index].transform.position);
                    index++;
                }

                yield return null;
            }

            attackCoroutines.Add(StartCoroutine(StartSpin()));
        }

        /// <summary>
        /// Even indices use the rock4 animation and odd indices use rock5; both sides fire
        /// together.
        /// </summary>
        void ActivateAttackRock(int rockIndex)
        {
            if (rockIndex % 2 == 0)
            {
                rocksFirstAttackRight[rockIndex].PlayRock4AndHide();
                rocksFirstAttackLeft[rockIndex].PlayRock4AndHide();
            }
            else
            {
                rocksFirstAttackRight[rockIndex].PlayRock5AndHide();
                rocksFirstAttackLeft[rockIndex].PlayRock5AndHide();
            }
        }

        /// <summary>
        /// The shine destroys itself when its animation finishes. The damaging dust2 appears at the
        /// rock's own position, without the shine offset, timeBetweenShineAndDust2 later.
        /// </summary>
        void SpecialEffectOnPosition(Vector3 position)
        {
            SpriteAnimator effect = Instantiate(specialEffectPrefab, position + specialEffectLocalPosition,
                Quaternion.identity);
            effect.PlayOnce("Idle", () => { Destroy(effect.gameObject); });

            attackEffects.Add(effect.gameObject);

            attackCoroutines.Add(Invoke(() => { Dust2OnPosition(position); }, timeBetweenShineAndDust2));
        }

        void Dust2OnPosition(Vector3 position)
        {
            TestMasked3AttacksAnimator dust2 = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
            // Unlike most dust here, dust2 deals damage, with the same value as the rocks.
            dust2.Initialize(rocksDamage);
            dust2.PlayDust2();

            attackEffects.Add(dust2.gameObject);
        }

        /// <summary>
        /// The left dust uses the offset as given; the right one mirrors the offset x, negates the
        /// velocity and flips the sprite.
        /// </summary>
        void Dust4WithVelocity(Vector3 position, bool isLeft)
        {
            TestMasked3AttacksAnimator dust4 = SGMonoBehaviour.Instantiate(attackAnimatorPrefab, boss.GetGameObject(),
                isLeft ? position : position.WithX(-position.x),
                Quaternion.identity);
            dust4.Initialize(0);
            dust4.PlayDust4(isLeft ? chargeDustVelocity : -chargeDustVelocity);
            if (!isLeft)
                dust4.Flip();
            attackEffects.Add(dust4.gameObject);
        }

        /// <summary>
        /// After spinStartTime, the first slow-down point is chosen on the side the player is on;
        /// the y is pinned to the boss's current height so the move stays horizontal.
        /// </summary>
        IEnumerator StartSpin()
        {
            boss.BossAnimator.PlaySpin();
            yield return new WaitForSeconds(spinStartTime);
            if (player.transform.position.x > boss.transform.position.x)
            {
                currentObjective = rightSlowDownPoint.WithY(boss.transform.position.y);
            }
            else
            {
                currentObjective = leftSlowDownPoint.WithY(boss.transform.position.y);
            }

            attackCoroutines.Add(StartCoroutine(Spin()));
        }

        /// <summary>
        /// Does four passes that alternate sides, starting on the player's side. Each pass
        /// accelerates to a slow-down point, decelerates to the outer position on that side and
        /// drops a dust3. After the fourth pass the boss accelerates to spinFinalPosition and stops
        /// the spin, which leads into attack 4.
        /// </summary>
        IEnumerator Spin()
        {
            spinDustTimer = 0;
            // The speed is reset only here, so later passes start from whatever speed the previous
            // deceleration left.
            currentMovementSpeed = initialMovementSpeed;
            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            // The outer position is picked by matching x against the left slow-down point, so the
            // two slow-down points need different x values.
            currentObjective = (currentObjective.x == leftSlowDownPoint.x ? leftPosition : rightPosition)
                .WithY(boss.transform.position.y);
            // One deceleration step is taken before the loop, so the slow approach starts at once.
            currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, spinSlowDownMovementSpeed, spinSlowDownDelta);
            while (boss.transform.position != currentObjective)
            {
                DeacelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            // From an outer position the boss heads for the opposite side's slow-down point,
            // crossing the arena.
            currentObjective = (currentObjective.x == leftPosition.x ? rightSlowDownPoint : leftSlowDownPoint)
                .WithY(boss.transform.position.y);

            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            currentObjective = (currentObjective.x == leftSlowDownPoint.x ? leftPosition : rightPosition)
                .WithY(boss.transform.position.y);
            currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, spinSlowDownMovementSpeed, spinSlowDownDelta);
            while (boss.transform.position != currentObjective)
            {
                DeacelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            currentObjective = (currentObjective.x == leftPosition.x ? rightSlowDownPoint : leftSlowDownPoint)
                .WithY(boss.transform.position.y);

            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            currentObjective = (currentObjective.x == leftSlowDownPoint.x ? leftPosition : rightPosition)
                .WithY(boss.transform.position.y);
            currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, spinSlowDownMovementSpeed, spinSlowDownDelta);
            while (boss.transform.position != currentObjective)
            {
                DeacelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            currentObjective = (currentObjective.x == leftPosition.x ? rightSlowDownPoint : leftSlowDownPoint)
                .WithY(boss.transform.position.y);

            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            currentObjective = (currentObjective.x == leftSlowDownPoint.x ? leftPosition : rightPosition)
                .WithY(boss.transform.position.y);
            currentMovementSpeed = Mathf.MoveTowards(currentMovementSpeed, spinSlowDownMovementSpeed, spinSlowDownDelta);
            while (boss.transform.position != currentObjective)
            {
                DeacelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            currentObjective = spinFinalPosition.WithY(boss.transform.position.y);

            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            attackCoroutines.Add(StartCoroutine(StopSpin(DoAttack4)));
        }

        /// <summary>
        /// Waits spinEndTime, plays the brake animation and, once it finishes, returns to idle
        /// before running the next phase.
        /// </summary>
        IEnumerator StopSpin(Action onStopSpin)
        {
            yield return new WaitForSeconds(spinEndTime);
            boss.BossAnimator.PlayBreak(() =>
            {
                boss.BossAnimator.PlayIdle();
                onStopSpin.Invoke();
            });
        }

        /// <summary>
        /// Spawns a damaging dust4 every spinDustTime while moving; the speed changes by
        /// spinMovementSpeedDelta per call, not per second.
        /// </summary>
        void AcelerateToPosition()
        {
            boss.transform.position = Vector3.MoveTowards(boss.transform.position, currentObjective,
                currentMovementSpeed * Time.deltaTime);
            if (spinDustTimer <= Time.time)
            {
                InstantiateDust4();
                spinDustTimer = Time.time + spinDustTime;
            }

            if (currentMovementSpeed != bossMovementSpeed)
                currentMovementSpeed =
                    Mathf.MoveTowards(currentMovementSpeed, spinMaxMovementSpeed, spinMovementSpeedDelta);
        }

        /// <summary>
        /// Speed moves toward spinSlowDownMovementSpeed by spinSlowDownDelta each frame and then
        /// stays there.
        /// </summary>
        void DeacelerateToPosition()
        {
            boss.transform.position = Vector3.MoveTowards(boss.transform.position, currentObjective,
                currentMovementSpeed * Time.deltaTime);
            if (currentMovementSpeed != spinSlowDownMovementSpeed)
                currentMovementSpeed =
                    Mathf.MoveTowards(currentMovementSpeed, spinSlowDownMovementSpeed, spinSlowDownDelta);
        }

        void InstantiateDust4()
        {
            // The vector points from the target back to the boss, which is opposite the travel
            // direction. Targets share the boss's y, so it is ±x exactly; at the target it is
            // zero, which matches neither side.
            currentDirection = (boss.transform.position - currentObjective).normalized;
            Vector3 position = boss.transform.position + dust4LocalPosition.WithX(
                currentDirection == Vector3.right ? dust4LocalPosition.x : -dust4LocalPosition.x);
            TestMasked3AttacksAnimator dust4 = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
            dust4.Initialize(effectDamage);
            dust4.PlayDust4Once();
            attackEffects.Add(dust4.gameObject);
            if (currentDirection == Vector3.left)
                dust4.Flip();
        }

        /// <summary>
        /// Reuses the direction from the last dust4. Its offset x is kept when that direction is
        /// left, so the dust lands on the side opposite to where the dust4 would be.
        /// </summary>
        void InstantiateDust3()
        {
            Vector3 position = boss.transform.position + dust3LocalPosition.WithX(
                currentDirection == Vector3.left ? dust3LocalPosition.x : -dust3LocalPosition.x);
            TestMasked3AttacksAnimator dust3 = Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
            dust3.Initialize(effectDamage);
            dust3.PlayDust3();
            attackEffects.Add(dust3.gameObject);
            if (currentDirection == Vector3.left)
                dust3.Flip();
        }

        /// <summary>
        /// Picks a landing x from the player's position, limited to the range between the two
        /// attack 4 limits. It then jumps there along attack4JumpAnimationCurve, and the landing
        /// starts FallOnPlayer.
        /// </summary>
        void DoAttack4()
        {
            // bossInitialPosition and initialPosition hold the same value: the first is the ground
            // height FallOnPlayer returns to, the second is where the jump tween starts.
            Vector3 bossInitialPosition = boss.transform.position;
            gear.ChangeRotationSpeed(midGearSpeed);
            if (player.transform.position.x < leftAttack4Limit.x)
            {
                currentObjective = leftAttack4Limit;
            }
            else if (player.transform.position.x > rightAttack4Limit.x)
            {
                currentObjective = rightAttack4Limit;
            }
            else
            {
                currentObjective = player.transform.position;
            }

            Vector3 initialPosition = boss.transform.position;
            boss.LookAtPosition(currentObjective);
            boss.BossAnimator.PlayPreJump(() =>
            {
                boss.BossAnimator.PlayJump();
                InstantiateJumpEffect();
                currentTween = TweenFactory.Tween(null, 0f, 1f, attack4JumpTime, TweenScaleFunctions.Linear, (ITween<float> progress) =>
                {
                    // Example: start y 0, attack4JumpHeight 3, curve value 0.5 at mid-progress
                    // puts the boss at y 1.5 while x is halfway to the target.
                    float currentPositionY = initialPosition.y +
                                              attack4JumpAnimationCurve.Evaluate(progress.CurrentProgress) *
                                              attack4JumpHeight;
                    float currentPositionX =
                        Mathf.Lerp(initialPosition.x, currentObjective.x, progress.CurrentProgress);
                    boss.PixelPerfectTransform.Position = new Vector3(currentPositionX, currentPositionY);
                }, onCompletion =>
                {
                    boss.BossAnimator.PlayPreAttack4(() =>
                    {
                        FallOnPlayer(bossInitialPosition);
                        boss.BossAnimator.PlayAttack4Loop();
                    });
                });
            });
        }

        /// <summary>
        /// Brings the boss down from the jump height with x held; it lands back on
        /// bossInitialPosition.y only if attack4FallAnimationCurve evaluates to 0 at the end.
        /// </summary>
        void FallOnPlayer(Vector3 bossInitialPosition)
        {
            currentTween = TweenFactory.Tween(null, 0f, 1f, attack4FallTime, TweenScaleFunctions.Linear, (ITween<float> progress) =>
            {
                float currentPositionY = bossInitialPosition.y +
                                         attack4FallAnimationCurve.Evaluate(progress.CurrentProgress) *
                                         attack4JumpHeight;
                boss.PixelPerfectTransform.Position = boss.transform.position.WithY(currentPositionY);
            }, onCompletion =>
            {
                // When the fall ends, landing dust appears on both sides, two rock chains start
                // travelling outward, and the pullback animation leads into the ground attack.
                InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
                InstantiateFallEffect(fallAnimationLocalPositionRight, false);
                boss.BossAnimator.PlayAttack4Pullback(() =>
                {
                    boss.LookAtPosition(player.transform.position);
                    boss.BossAnimator.PlayIdle();
                    PrepareAttack2();
                });
                // Left and right chains start firstParticleDistance from the boss at the dust4
                // height and step particleDistance apart.
                Vector3 spawnPosition =
                    boss.transform.position.WithIncY(dust4LocalPosition.y).WithIncX(-firstParticleDistance);
                InstantiateRock4or5(spawnPosition, -particleDistance, attack4RockAnimationDurationScale);
                spawnPosition = boss.transform.position.WithIncY(dust4LocalPosition.y)
                    .WithIncX(firstParticleDistance);
                InstantiateRock4or5(spawnPosition, particleDistance, attack4RockAnimationDurationScale);
            });
        }

        /// <summary>
        /// Each rock spawns the next one from its animation callback, one step further along, while
        /// the next x stays within the particle limits (both ends inclusive). Example: start 2,
        /// step 1, right limit 4 gives rocks at 2, 3 and 4. A zero step would keep respawning at
        /// the same spot.
        /// </summary>
        void InstantiateRock4or5(Vector3 position, float particleDirection, float durationScale)
        {
            TestMasked3AttacksAnimator rock0 =
                Instantiate(attackAnimatorPrefab, position, Quaternion.identity);
            rock0.Initialize(rocksDamage);
            attackEffects.Add(rock0.gameObject);
            // A positive step means the chain moves right, so the rock sprite is flipped.
            if (particleDirection > 0)
                rock0.Flip();
            rock0.PlayRock4or5(() =>
            {
                Vector3 nextPosition = position.WithIncX(particleDirection);
                if (nextPosition.x <= attack4RightParticleLimit.x &&
                    nextPosition.x >= attack4LeftParticleLimit.x)
                {
                    InstantiateRock4or5(nextPosition, particleDirection, durationScale);
                }
            }, durationScale);
        }

        /// <summary>
        /// Only the horizontal gap matters, because the target takes the boss's y. A gap of
        /// minJumpDistance or more makes the boss jump; anything shorter makes it walk.
        /// </summary>
        void PrepareAttack2()
        {
            attacks2Done = 0;
            if (Vector3.Distance(boss.transform.position, attack2Position.WithY(boss.transform.position.y)) >= minJumpDistance)
            {
                JumpToAttackPosition();
            }
            else
            {
                attackCoroutines.Add(StartCoroutine(WalkToAttackPosition()));
            }
        }

        /// <summary>
        /// Same run-and-brake as MoveToCenter but toward attack2Position at the boss's current
        /// height; the brake completion starts the ground attack.
        /// </summary>
        IEnumerator WalkToAttackPosition()
        {
            boss.LookAtPosition(attack2Position);
            boss.BossAnimator.PlayRun();
            isBreaking = false;
            animationTimer = Time.time + runDustEffectInitialTime;
            Vector3 finalPosition = attack2Position
                .WithIncX(-breakDistance * boss.Forward.x)
                .WithY(boss.transform.position.y);
            currentMovementSpeed = initialMovementSpeed;

            while (boss.transform.position != finalPosition)
            {
                boss.transform.position = Vector3.MoveTowards(boss.transform.position, finalPosition,
                    currentMovementSpeed * Time.deltaTime);
                if (animationTimer <= Time.time)
                {
                    InstantiateRunDustEffect();
                    animationTimer = Time.time + timeBetweenDustAnimations;
                }

                if (currentMovementSpeed != bossMovementSpeed)
                    currentMovementSpeed =
                        Mathf.MoveTowards(currentMovementSpeed, bossMovementSpeed, movementSpeedDelta);


                yield return null;
            }

            boss.BossAnimator.PlayBreak();
            isBreaking = true;
            attackCoroutines.Add(StartCoroutine(BreakingAnimations()));
            Vector3 initialPosition = boss.transform.position;
            finalPosition = initialPosition + (boss.Forward * breakDistance).To3DXY();
            currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition.x, breakTime, TweenScaleFunctions.Linear, (ITween<float> progress) =>
            {
                boss.PixelPerfectTransform.Position = boss.Position.WithX(progress.CurrentValue);
            }, completion =>
            {
                isBreaking = false;
                Attack2();
            });
        }

        /// <summary>
        /// Jumps to attack2Position minus attack2SlideDistance in x, then slides the rest over
        /// attack2SlideTime. Example: target x 5 and slide 1: the boss lands at 4 and slides to 5.
        /// The offset does not depend on facing.
        /// </summary>
        void JumpToAttackPosition()
        {
            boss.LookAtPosition(attack2Position);
            boss.BossAnimator.PlayPreJump(() =>
            {
                InstantiateJumpEffect();
                Vector3 initialPosition = boss.transform.position;
                Vector3 finalPosition = attack2Position.WithIncX(-attack2SlideDistance).WithY(initialPosition.y);
                isFalling = false;
                currentTween = TweenFactory.Tween(null, 0f, 1f, attack2JumpTime, TweenScaleFunctions.Linear, (ITween<float> progress) =>
                {
                    float currentPositionX =
                        Mathf.Lerp(initialPosition.x, finalPosition.x, progress.CurrentProgress);
                    float currentPositionY = initialPosition.y +
                                             attack2JumpAnimationCurve.Evaluate(progress.CurrentProgress) *
                                             attack2JumpHeight;
                    // The new y is below the current one once the curve starts descending, so the
                    // fall animation is switched on at the first such frame only.
                    if (boss.transform.position.y > currentPositionY && isFalling == false)
                    {
                        boss.BossAnimator.PlayFall();
                        isFalling = true;
                    }

                    boss.PixelPerfectTransform.Position = new Vector3(currentPositionX, currentPositionY);
                }, onCompletion =>
                {
                    InstantiateFallEffect(fallAnimationLocalPositionLeft, true);
                    InstantiateFallEffect(fallAnimationLocalPositionRight, false);
                    boss.BossAnimator.PlayPreJump();

                    // initialPosition is reused: it still holds the takeoff y for the slide
                    // target, and is then overwritten with the landing spot, where the slide
                    // starts.
                    Vector3 finalPosition2 = attack2Position.WithY(initialPosition.y);
                    initialPosition = boss.transform.position;
                    currentTween = TweenFactory.Tween(null, initialPosition.x, finalPosition2.x, attack2SlideTime, TweenScaleFunctions.Linear, (ITween<float> progress) => 
                    {
                           boss.PixelPerfectTransform.Position = boss.transform.position.WithX(progress.CurrentValue);
                    }, onCompletion2 =>
                    {
                        boss.BossAnimator.PlayIdle();
                        boss.LookAtPosition(player.transform.position);
                        Attack2();
                    });
                });
            });
        }

        /// <summary>
        /// Each round schedules a dust3 after attack2DustTime, plays the attack, spawns a dust4
        /// with a rock chain and pulls back. The rounds repeat until attacks2Done reaches
        /// numberOfAttacks, so a value of 1 or less still gives one round. After that the boss
        /// spins back to center.
        /// </summary>
        void Attack2()
        {
            boss.LookAtPosition(centerPosition);
            attackCoroutines.Add(Invoke(InstantiateDust3Attack2, attack2DustTime));
            boss.BossAnimator.PlayOnceAttack2(() =>
            {
                InstantiateDust4Attack2();
                boss.BossAnimator.PlayAttack2Pullback(() =>
                {
                    boss.BossAnimator.PlayIdle();
                    attacks2Done++;
                    if (attacks2Done < numberOfAttacks)
                    {
                        Attack2();
                    }
                    else
                    {
                        attackCoroutines.Add(StartCoroutine(SpinToCenter()));
                    }
                }, attack2DurationScale);
            }, attack2DurationScale);
        }

        void InstantiateDust3Attack2()
        {
            // Takes the y and z from dust3LocalPosition and only the x from
            // attack2Dust3LocalPosition, negated when the boss faces right.
            Vector3 dust2LocalPosition = dust3LocalPosition.WithX(
                boss.Forward == Vector2.right ? -attack2Dust3LocalPosition.x : attack2Dust3LocalPosition.x);
            TestMasked3AttacksAnimator dust3 = Instantiate(attackAnimatorPrefab,
                boss.transform.position + dust2LocalPosition,
                Quaternion.identity);
            dust3.Initialize(effectDamage);
            dust3.PlayDust3();
            if (boss.Forward == Vector2.left)
                dust3.Flip();
            attackEffects.Add(dust3.gameObject);
        }

        void InstantiateDust4Attack2()
        {
            Vector3 dust4Position = dust4LocalPosition.WithX(
                boss.Forward == Vector2.right ? -attack2Dust4LocalPosition.x : attack2Dust4LocalPosition.x);
            TestMasked3AttacksAnimator dust4 = Instantiate(attackAnimatorPrefab,
                boss.transform.position + dust4Position,
                Quaternion.identity);
            dust4.Initialize(effectDamage);
            dust4.PlayDust4Once();
            if (boss.Forward == Vector2.left)
                dust4.Flip();
            attackEffects.Add(dust4.gameObject);

            // The chain travels left for a positive particleDistance, whichever way the boss
            // faces.
            InstantiateRock4or5(boss.transform.position + dust4Position, -particleDistance,
                attack2RockAnimationsDurationScale);
        }

        /// <summary>
        /// Spins straight to center at the current height, then stops the spin and starts attack 6.
        /// </summary>
        IEnumerator SpinToCenter()
        {
            boss.BossAnimator.PlaySpin();
            yield return new WaitForSeconds(spinStartTime);
            currentObjective = centerPosition.WithY(boss.transform.position.y);
            while (boss.transform.position != currentObjective)
            {
                AcelerateToPosition();
                yield return null;
            }

            InstantiateDust3();
            attackCoroutines.Add(StartCoroutine(StopSpin(StartAttack6)));
        }

        void StartAttack6()
        {
            attackCounter = 0;
            boss.BossAnimator.PlayPreAttack6(() => { Attack6Loop(); });
        }

        /// <summary>
        /// Each loop spawns dust and a rightward rock chain and plays one loop at
        /// attackSpeeds[attackCounter]. Example: attack6NumberOfAttacks 3 plays loops at speeds 0,
        /// 1 and 2, then the pullback.
        /// </summary>
        void Attack6Loop()
        {
            PlayDust6Animation();
            boss.BossAnimator.PlayAttack6Loop(attackSpeeds[attackCounter], () =>
            {
                attackCounter++;
                if (attackCounter < attack6NumberOfAttacks)
                {
                    Attack6Loop();
                }
                else
                {
                    Attack6Pullback();
                }
            });
        }

        /// <summary>
        /// The pullback adds one more dust and rock chain before the last shine phase.
        /// </summary>
        void Attack6Pullback()
        {
            PlayDust6Animation();
            boss.BossAnimator.PlayAttack6Pullback(() =>
            {
                boss.BossAnimator.PlayIdle();
                attackCoroutines.Add(StartCoroutine(FinalShineAndDusts()));
            });
        }

        /// <summary>
        /// Repeats the shine-and-dust pass over the rock pairs, waits waitBeforeMoveDown and sends
        /// the platform back down.
        /// </summary>
        IEnumerator FinalShineAndDusts()
        {
            int index = 0;
            float attackTimer = 0;
            while (index < rocksFirstAttackLeft.Count)
            {
                if (attackTimer <= Time.time)
                {
                    attackTimer = Time.time + timeBetweenExplosions;
                    SpecialEffectOnPosition(rocksFirstAttackLeft[index].transform.position);
                    SpecialEffectOnPosition(rocksFirstAttackRight[index].transform.position);
                    index++;
                }

                yield return null;
            }

            yield return new WaitForSeconds(waitBeforeMoveDown);

            MoveGearDown();
        }

        /// <summary>
        /// The boss rides down through MoveBossFromPlatformHandler rather than being attached as on
        /// the way up; the camera opens to the whole scene for the trip.
        /// </summary>
        void MoveGearDown()
        {
            SetBoundery(wholeSceneBoundary);
            gearPlatform.Attach(MoveBossFromPlatformHandler, boss.GetGameObject());
            gearPlatform.MoveToPosition(gearInitialPosition, gearMovementSpeed, () =>
            {
                attackCoroutines.Add(StartCoroutine(EndAttack()));
            });
        }

        /// <summary>
        /// Narrows the camera to the bottom area and releases the boss. After waitBeforeAttackEnd
        /// it resets the gear, ends invulnerability and reports completion; these have to follow
        /// the descent, not start alongside it.
        /// </summary>
        IEnumerator EndAttack()
        {
            SetBoundery(bottomSceneBoundary);
            gearPlatform.Detach(MoveBossFromPlatformHandler, boss.GetGameObject());
            yield return new WaitForSeconds(waitBeforeAttackEnd);
            gear.SetDefaultRotationSpeed();
            boss.StopInvulnerable();
            OnAttackFinished();
        }

        void PlayDust6Animation()
        {
            // Offset x is negated when the boss faces right; the rock chain steps by
            // +particleDistance, which is rightward when that value is positive.
            Vector3 dust2LocalPosition = attack6DustEffectLocalPosition.WithX(
                boss.Forward == Vector2.right ? -attack6DustEffectLocalPosition.x : attack6DustEffectLocalPosition.x);
            TestMasked3AttacksAnimator dust3 = Instantiate(attackAnimatorPrefab,
                boss.transform.position + dust2LocalPosition,
                Quaternion.identity);
            dust3.Initialize(effectDamage);
            dust3.PlayDust3();
            if (boss.Forward == Vector2.left)
                dust3.Flip();
            attackEffects.Add(dust3.gameObject);
            InstantiateRock4or5(boss.transform.position + dust2LocalPosition, particleDistance, attack6RocksDurationScale);
        }

        /// <summary>
        /// The takeoff dust deals rock damage; it also starts the jump animation, so DoAttack4 ends
        /// up requesting that animation twice.
        /// </summary>
        void InstantiateJumpEffect()
        {
            Vector3 jumpLocalPosition = jumpAnimationLocalPosition.WithX(
                boss.Forward == Vector2.right ? -jumpAnimationLocalPosition.x : jumpAnimationLocalPosition.x);
            TestMasked3AttacksAnimator jumpEffect = Instantiate(attackAnimatorPrefab,
                boss.transform.position + jumpLocalPosition,
                Quaternion.identity);
            jumpEffect.Initialize(rocksDamage);
            jumpEffect.PlayDust6();
            if (boss.Forward == Vector2.right)
                jumpEffect.Flip();
            attackEffects.Add(jumpEffect.gameObject);

            boss.BossAnimator.PlayJump();
        }

        /// <summary>
        /// Landing dust on one side of the boss; the left one is flipped so the pair mirror each
        /// other.
        /// </summary>
        void InstantiateFallEffect(Vector3 position, bool isLeft)
        {
            TestMasked3AttacksAnimator fallEffect = Instantiate(attackAnimatorPrefab,
                boss.transform.position + position,
                Quaternion.identity);
            fallEffect.Initialize(effectDamage);
            fallEffect.PlayDust4Once();
            if (isLeft)
                fallEffect.Flip();
            attackEffects.Add(fallEffect.gameObject);
        }

        /// <summary>
        /// Applies a boundary set to the camera together with the data it reports for argument
        /// true.
        /// </summary>
        void SetBoundery(TestPixelPerfectCamera2DNumericBoundaries boundery)
        {
            mainCamera.SetNumericBoundaries(boundery, boundery.GetNumericBoundaryData(true));
        }

        /// <summary>
        /// Moves the boss by the platform's velocity scaled by the fixed time step; only the
        /// velocity is used.
        /// </summary>
        void MoveBossFromPlatformHandler(Vector2 velocity, IPlatformable platform, bool isPlatformUsingPixelPerfect = true)
        {
            boss.PixelPerfectTransform.Position += (velocity * Time.fixedDeltaTime).To3DXY();
        }
    }
}
