/*
 * Builds at run time the prefabs and settings behind the player's weapons and masks, then logs
 * what they do while the game runs. BuildWeaponsData gathers one prefab per weapon from
 * WeaponPrefab, which each sword helper then extends with its own fields; every sword and
 * projectile hitbox comes from AttackTrigger, on the player-attack layer and reaching only the
 * enemy layer. AddWeaponAndMaskParts fills the player's mask and movement fields, sets the global
 * layer collision matrix those hitboxes and the radial menu depend on, wires the menu's eight
 * slots and attaches WeaponActivityLog. AddTowerSwordAndTarget reads the player's own WeaponsData
 * by reflection, so the player status must already exist. WeaponActivityLog compares each frame's
 * weapon, mask, status text and audio sources with the last frame's and prints only the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The player's weapons and masks: the weapon prefabs of WeaponsData, the mask abilities' settings and effects, the
    /// slots of the radial menu, the effects the visual effects controller plays for them, and the Tower 1 start
    /// section's sword pickup and training target. Positions and sizes are in pixels, relative to the player's feet.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// AddWeaponAndMaskParts makes this layer collide with itself and nothing else, so the menu
        /// cursor and slots only ever meet each other.
        /// </summary>
        public const int RadialMenuLayer = 5; // Unity's UI layer
        public const int EnemyLayer = 15;
        /// <summary>
        /// Every weapon hitbox and the electric wave sit on this layer; the collision matrix keeps
        /// it from touching the player layer or itself.
        /// </summary>
        public const int PlayerAttackLayer = 16;

        /// <summary>
        /// A bit mask with only bit 15 set (1 &lt;&lt; 15 = 32768): the hitboxes below report the
        /// enemy layer and no other.
        /// </summary>
        private const int AttackableLayers = 1 << EnemyLayer;

        /// <summary>
        /// Looked up once, when the class is initialized, because the field is private to
        /// PlayerStatus; AddTowerSwordAndTarget reads it to share the player's own WeaponsData with
        /// the sword pickup.
        /// </summary>
        private static readonly FieldInfo WeaponsDataField = typeof(PlayerStatus).GetField("weaponsData", BindingFlags.Instance | BindingFlags.NonPublic);

        //**************************************************
        // WEAPONS
        //**************************************************

        /// <summary>The prefab of every weapon the game has a class for (Tower 4's sword has none).</summary>
        public static WeaponsData BuildWeaponsData()
        {
            // A fresh asset on each call, so every call also builds a new set of weapon prefabs.
            var data = ScriptableObject.CreateInstance<WeaponsData>();
            // Each pair maps a PlayerWeapon value to its prefab; Weapon4 gets no pair, although
            // slot 6 of the radial menu offers it.
            EngineLoop.SetSerializedField(data, "weapons", new List<PairPlayerWeaponWeapon>
            {
                new PairPlayerWeaponWeapon(PlayerWeapon.Orb, WeaponPrefab<Orb>("Orb", 1, 2, 0.25f)),
                new PairPlayerWeaponWeapon(PlayerWeapon.Weapon1, FireTowerSwordPrefab()),
                new PairPlayerWeaponWeapon(PlayerWeapon.Weapon2, ElectricTowerSwordPrefab()),
                new PairPlayerWeaponWeapon(PlayerWeapon.Weapon3, GroundTowerSwordPrefab()),
                new PairPlayerWeaponWeapon(PlayerWeapon.Weapon5, IceTowerSwordPrefab()),
                new PairPlayerWeaponWeapon(PlayerWeapon.Weapon6, BotanicTowerSwordPrefab())
            });
            return data;
        }

        // A weapon held at the player's hand: its graphics ("Idle", "Attack"), the change particle and the attack hitbox
        // (20 x 20 pixels in front of the player, mirrored with it) that touches the attackable layers.
        private static T WeaponPrefab<T>(string name, int damage, int fullStaminaDamage, float staminaUse) where T : Weapon
        {
            // Sword-specific parts are added afterwards by the typed helpers, which receive the
            // component this returns and reach the root through its gameObject.
            GameObject prefab = EngineLoop.CreatePrefab(name);
            GameObject graphics = Child(prefab, "Graphics");
            // The graphics sit 8 pixels ahead of and 12 above the player's feet; the ice sword's
            // return point reuses this spot.
            graphics.transform.localPosition = PixelPosition(8, 12);
            // The clip names come from the WeaponAnimations enum, so the names the weapon code
            // asks for and the clips created here can't drift apart.
            SpriteAnimator animator = AddSpriteAnimator(graphics, false, WeaponAnimations.Idle.ToString(), WeaponAnimations.Attack.ToString());
            SpriteAnimator changeParticle = AddSpriteAnimator(Child(prefab, "ChangeWeaponParticle"), false, "Particle");

            // T must derive from Weapon; the fields set below are found by name, so each name must
            // match a serialized field of T or one of its bases.
            var weapon = prefab.AddComponent<T>();
            EngineLoop.SetSerializedField(weapon, "weaponAnimator", animator);
            EngineLoop.SetSerializedField(weapon, "changeWeaponParticle", changeParticle);
            // Rect(4, 2, 20, 20) spans x 4..24 and y 2..22 pixels, so the box is centred 14 pixels
            // ahead and 12 up, level with the graphics.
            EngineLoop.SetSerializedField(weapon, "attackTrigger", AttackTrigger(prefab, "AttackTrigger", new Rect(4, 2, 20, 20)));
            EngineLoop.SetSerializedField(weapon, "audioPoint", prefab.transform);
            // Every sword built here passes 1, 2 and 0.25, so the swords differ only in the extra
            // fields their helpers set.
            EngineLoop.SetSerializedField(weapon, "damage", damage);
            EngineLoop.SetSerializedField(weapon, "fullStaminaDamage", fullStaminaDamage);
            EngineLoop.SetSerializedField(weapon, "staminaUse", staminaUse);
            return weapon;
        }

        /// <summary>
        /// Unlike PlayerTrigger, this uses a plain BoxCollider2D sized in units, with no
        /// pixel-perfect components, so the hitbox keeps the exact size given.
        /// </summary>
        private static OnTrigger2DAction AttackTrigger(GameObject parent, string name, Rect area)
        {
            GameObject hitbox = Child(parent, name);
            hitbox.layer = PlayerAttackLayer;
            // The centre is cut to whole pixels: Rect(4, 2, 20, 20) gives (14, 12), and the
            // centred Rect(-8, -4, 16, 8) gives (0, 0).
            hitbox.transform.localPosition = PixelPosition((int)area.center.x, (int)area.center.y);
            var box = hitbox.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // Pixels to units: a 20 x 20 pixel area becomes 20 / PixelsPerUnit units a side.
            box.size = area.size / PixelsPerUnit;
            var trigger = hitbox.AddComponent<OnTrigger2DAction>();
            // UseValue turns the filter on, so only colliders on the enemy layer raise the
            // trigger's events.
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = AttackableLayers });
            return trigger;
        }

        private static FireTowerSword FireTowerSwordPrefab()
        {
            var sword = WeaponPrefab<FireTowerSword>("FireTowerSword", 1, 2, 0.25f);
            // A full charge knocks back twice as hard (600 against 300), with the force held for
            // 0.2 s in either case.
            EngineLoop.SetSerializedField(sword, "fullChargeKnockBack", 600f);
            EngineLoop.SetSerializedField(sword, "normalKnockBack", 300f);
            EngineLoop.SetSerializedField(sword, "knockBackForceTimer", 0.2f);
            return sword;
        }

        private static ElectricTowerSword ElectricTowerSwordPrefab()
        {
            var sword = WeaponPrefab<ElectricTowerSword>("ElectricTowerSword", 1, 2, 0.25f);
            // The wave moves at 6 and deals 1 damage on top of the sword's own hit.
            EngineLoop.SetSerializedField(sword, "pushEffectSpeed", 6f);
            EngineLoop.SetSerializedField(sword, "pushEffectDamage", 1);
            EngineLoop.SetSerializedField(sword, "pushEffectPrefab", PushEffectPrefab());
            return sword;
        }

        // The electric wave: its hitbox follows the drawn frames of its six-frame "Wave" clip, 16 pixels wide, rising from 12 to 32 pixels.
        private static TestElectricSwordPushEffect PushEffectPrefab()
        {
            // The same count builds the clip's frames and the hitbox list, so every frame index
            // 0..5 has an EffectData with a matching id.
            const int frames = 6;
            GameObject prefab = EngineLoop.CreatePrefab("ElectricSwordPushEffect");
            // The wave itself is the hitbox, so it sits on the attack layer and obeys the same
            // collision rules as the sword triggers.
            prefab.layer = PlayerAttackLayer;
            prefab.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = prefab.AddComponent<PixelPerfectRigidbody2D>();
            prefab.AddComponent<BoxCollider2D>().isTrigger = true;
            prefab.AddComponent<PixelPerfectTransform>();
            var box = prefab.AddComponent<PixelPerfectBoxCollider2D>();
            // Created with no clips; the next line replaces its collection with the six-frame
            // "Wave" clip.
            SpriteAnimator animator = AddSpriteAnimator(prefab, false);
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", ClipOfFrames("Wave", frames));
            var trigger = prefab.AddComponent<OnTrigger2DAction>();
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = AttackableLayers });

            var hitboxes = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            // Two corners per frame, one bottom-left and one top-right: frame 0 spans (-8, 0) to
            // (8, 11) and frame 5 spans (-8, 0) to (8, 31), so the box stays 16 pixels wide while
            // its top rises 4 pixels a frame.
            EngineLoop.SetSerializedField(hitboxes, "effects", Enumerable.Range(0, frames).Select(frame => new EffectData
            {
                id = frame,
                keyPositions = new List<Vector2> { PixelPosition(-8, 0), PixelPosition(8, 11 + 4 * frame) }
            }).ToList());

            // Every reference the effect needs is passed in here rather than looked up at run
            // time.
            var effect = prefab.AddComponent<TestElectricSwordPushEffect>();
            EngineLoop.SetSerializedField(effect, "animator", animator);
            EngineLoop.SetSerializedField(effect, "boxCollider2D", box);
            EngineLoop.SetSerializedField(effect, "effectData", hitboxes);
            EngineLoop.SetSerializedField(effect, "trigger", trigger);
            EngineLoop.SetSerializedField(effect, "rigidBody2D", rigidBody);
            // Enemies the wave touches are pushed with a magnitude of 400 for 0.2 s.
            EngineLoop.SetSerializedField(effect, "pushForceMagnitude", 400f);
            EngineLoop.SetSerializedField(effect, "pushForceTime", 0.2f);
            // This must match the clip name passed to ClipOfFrames above, or the effect asks for a
            // clip the animator lacks.
            EngineLoop.SetSerializedField(effect, "animationName", "Wave");
            return effect;
        }

        private static GroundTowerSword GroundTowerSwordPrefab()
        {
            var sword = WeaponPrefab<GroundTowerSword>("GroundTowerSword", 1, 2, 0.25f);
            // The first hit shows the mark icon and the second the stun icon; each is a separate
            // prefab with its own animator.
            EngineLoop.SetSerializedField(sword, "firstHitIconPrefab", StatusIconPrefab("MarkIcon"));
            EngineLoop.SetSerializedField(sword, "secondHitIconPrefab", StatusIconPrefab("StunIcon"));
            // A mark lasts 3 s; a stun deals 2 damage, lasts 2 s and has a 2 s cooldown per
            // character.
            EngineLoop.SetSerializedField(sword, "markTime", 3f);
            EngineLoop.SetSerializedField(sword, "stunCooldownPerCharacter", 2f);
            EngineLoop.SetSerializedField(sword, "stunDamage", 2);
            EngineLoop.SetSerializedField(sword, "stunDuration", 2f);
            return sword;
        }

        /// <summary>
        /// The smallest animated prefab here: one "Idle" clip and the component that plays it.
        /// </summary>
        private static TestStatusIcon StatusIconPrefab(string name)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            SpriteAnimator animator = AddSpriteAnimator(prefab, false, "Idle");
            var icon = prefab.AddComponent<TestStatusIcon>();
            EngineLoop.SetSerializedField(icon, "animator", animator);
            return icon;
        }

        // The ice sword is thrown 96 pixels ahead from its hand and caught back there.
        private static IceTowerSword IceTowerSwordPrefab()
        {
            var sword = WeaponPrefab<IceTowerSword>("IceTowerSword", 1, 2, 0.25f);
            GameObject root = sword.gameObject;
            // The thrown projectile hits, not the sword in hand.
            root.transform.Find("AttackTrigger").GetComponent<BoxCollider2D>().enabled = false;
            // The same (8, 12) hand position as the sword graphics, so the caught projectile ends
            // where the sword is drawn.
            Transform returnPosition = Child(root, "ProjectileReturnPosition").transform;
            returnPosition.localPosition = PixelPosition(8, 12);
            Transform spawnPosition = Child(root, "ProjectileSpawnPosition").transform;
            // The throw starts 4 pixels ahead and 4 pixels below the player's feet.
            spawnPosition.localPosition = PixelPosition(4, -4);

            GameObject projectileObject = Child(root, "Projectile");
            // The projectile is a child of the sword and starts resting at the return point, in
            // the hand.
            projectileObject.transform.localPosition = returnPosition.localPosition;
            // Kinematic, so gravity and collisions don't move it; only its own script does.
            projectileObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var projectile = projectileObject.AddComponent<IceTowerSwordProjectile>();
            EngineLoop.SetSerializedField(projectile, "animator", AddSpriteAnimator(Child(projectileObject, "Graphics"), false, "Idle"));
            // A 16 x 8 pixel hitbox centred on the projectile, on the attack layer like the
            // sword's own trigger.
            EngineLoop.SetSerializedField(projectile, "attackTrigger", AttackTrigger(projectileObject, "Hitbox", new Rect(-8, -4, 16, 8)));
            EngineLoop.SetSerializedField(projectile, "movementSpeed", 12f);
            EngineLoop.SetSerializedField(projectile, "damage", 1);
            // A full charge makes the thrown projectile deal 2 damage instead of 1.
            EngineLoop.SetSerializedField(projectile, "fullChargeDamage", 2);

            EngineLoop.SetSerializedField(sword, "projectile", projectile);
            EngineLoop.SetSerializedField(sword, "projectileSpawnPosition", spawnPosition);
            EngineLoop.SetSerializedField(sword, "projectileReturnPosition", returnPosition);
            // Stored in units: 96 pixels divided by PixelsPerUnit.
            EngineLoop.SetSerializedField(sword, "attackDistance", 96f / PixelsPerUnit);
            return sword;
        }

        // Two seeds, up and down ahead, that bounce off what they collide with; each leaves a pooled green trail.
        private static BotanicTowerSword BotanicTowerSwordPrefab()
        {
            var sword = WeaponPrefab<BotanicTowerSword>("BotanicTowerSword", 1, 2, 0.25f);
            GameObject root = sword.gameObject;
            Transform top = Child(root, "TopProjectile").transform;
            // The two seeds start 10 pixels ahead, at 16 and 8 pixels up, one on each side of the
            // hand height of 12.
            top.localPosition = PixelPosition(10, 16);
            Transform bottom = Child(root, "BottomProjectile").transform;
            bottom.localPosition = PixelPosition(10, 8);

            // The trail is a separate prefab; the sword keeps up to trailPoolCapacity copies of it
            // under TrailRoot.
            GameObject trail = EngineLoop.CreatePrefab("BotanicSwordTrail");
            SpriteAnimator trailAnimator = AddSpriteAnimator(trail, false, "Green");
            var trailEffect = trail.AddComponent<TestHitVisualEffect>();
            EngineLoop.SetSerializedField(trailEffect, "animator", trailAnimator);

            EngineLoop.SetSerializedField(sword, "projectilePrefab", BotanicSeedPrefab());
            EngineLoop.SetSerializedField(sword, "trailPrefab", trailEffect);
            EngineLoop.SetSerializedField(sword, "topProjectileTransform", top);
            EngineLoop.SetSerializedField(sword, "bottomProjectileTransform", bottom);
            // A full-stamina throw lets each seed rebound 3 times, a normal one just once.
            EngineLoop.SetSerializedField(sword, "fullStaminaProjectileRebounds", 3);
            EngineLoop.SetSerializedField(sword, "normalProjectileRebounds", 1);
            // Diagonal up and diagonal down ahead; the vectors are passed exactly as written, with
            // length √2.
            EngineLoop.SetSerializedField(sword, "topProjectileDirection", new Vector2(1f, 1f));
            EngineLoop.SetSerializedField(sword, "bottomProjectileDirection", new Vector2(1f, -1f));
            EngineLoop.SetSerializedField(sword, "trailRoot", Child(root, "TrailPool"));
            EngineLoop.SetSerializedField(sword, "trailPoolCapacity", 8);
            return sword;
        }

        // A 4 x 4 pixel bouncing body (no gravity) with a slightly larger hitbox for the attackable layers.
        private static TestBotanicSwordProjectile BotanicSeedPrefab()
        {
            // The seed is the only weapon body in this file left dynamic (the default body type),
            // so the physics engine moves it and the bounce material applies.
            GameObject prefab = EngineLoop.CreatePrefab("BotanicSwordSeed");
            prefab.layer = PlayerAttackLayer;
            var body = prefab.AddComponent<Rigidbody2D>();
            // Without gravity a seed keeps a straight line between bounces.
            body.gravityScale = 0f;
            var solid = prefab.AddComponent<BoxCollider2D>();
            // 4 x 4 pixels, converted to units.
            solid.size = new Vector2(4f, 4f) / PixelsPerUnit;
            // A bounciness of 1 keeps the full speed on each bounce; a new material is made for
            // each prefab built.
            solid.sharedMaterial = new PhysicsMaterial2D("Bouncy") { bounciness = 1f };

            var seed = prefab.AddComponent<TestBotanicSwordProjectile>();
            EngineLoop.SetSerializedField(seed, "rigidBody2D", body);
            EngineLoop.SetSerializedField(seed, "animator", AddSpriteAnimator(Child(prefab, "Graphics"), false, "Idle"));
            // 6 x 6 pixels centred on the seed, one pixel wider than the 4 x 4 solid on each side,
            // so an enemy is hit at first contact.
            EngineLoop.SetSerializedField(seed, "trigger", AttackTrigger(prefab, "Hitbox", new Rect(-3, -3, 6, 6)));
            EngineLoop.SetSerializedField(seed, "movementSpeed", 8f);
            EngineLoop.SetSerializedField(seed, "damage", 1);
            EngineLoop.SetSerializedField(seed, "trailTime", 0.05f);
            // A seed is given at most 3 s to live.
            EngineLoop.SetSerializedField(seed, "projectileMaxTime", 3f);
            return seed;
        }

        // One clip of the given number of blank frames.
        private static SpriteAnimationCollectionData ClipOfFrames(string clipName, int frames)
        {
            // For 6 frames the collection holds one clip whose frames run from index 0 to 5.
            var collection = ScriptableObject.CreateInstance<SpriteAnimationCollectionData>();
            // Each frame gets its own blank sprite, named from the clip and the index (for example
            // "Wave_0"), shown for FrameDuration.
            List<SpriteData> sprites = Enumerable.Range(0, frames).Select(frame => new SpriteData(frame, BlankSprite(clipName + "_" + frame), FrameDuration)).ToList();
            EngineLoop.SetSerializedField(collection, "animations", new List<SpriteAnimationData> { new SpriteAnimationData(clipName, 0, frames - 1, sprites) });
            return collection;
        }

        //**************************************************
        // PLAYER: WEAPON AND MASK PARTS
        //**************************************************

        /// <summary>
        /// What the player prefab holds for its weapons and masks: the electric barrier, the mask abilities' settings and
        /// effects, and the slots of its radial menu. Also sets the layer collision matrix (Unity's physics settings) they
        /// need: the radial menu's cursor and slots touch only each other, the player's attacks never touch the player.
        /// </summary>
        public static void AddWeaponAndMaskParts(Player player)
        {
            // Layers run 0..31, Unity's full range; the third argument is false only when the
            // layer is 5 itself, so the menu layer collides only with itself.
            for (int layer = 0; layer < 32; layer++)
            {
                Physics2D.IgnoreLayerCollision(RadialMenuLayer, layer, layer != RadialMenuLayer);
            }
            // The matrix is global physics state, so these settings reach every scene once this
            // has run; the weapon hitboxes and seeds depend on them to pass through the player and
            // through each other.
            Physics2D.IgnoreLayerCollision(PlayerAttackLayer, PlayerLayer);
            Physics2D.IgnoreLayerCollision(PlayerAttackLayer, PlayerAttackLayer);

            GameObject root = player.gameObject;
            // The barrier lasts 5 s.
            EngineLoop.SetSerializedField(player, "electricBarrierPrefab", ElectricBarrierPrefab());
            EngineLoop.SetSerializedField(player, "electricBarrierTime", 5f);

            // Mask 1: fire run
            EngineLoop.SetSerializedField(player, "fireRunMovementSpeedScale", 1.5f);
            // Fire-run effects spawn behind the player, 8 and 6 pixels back, with negative x.
            EngineLoop.SetSerializedField(player, "fireRunStartEffectPrefab", VisualEffectPrefab<VisualEffect>("FireRunStartEffect", "FireStart"));
            EngineLoop.SetSerializedField(player, "fireRunStartPosition", PixelPosition(-8, 0));
            EngineLoop.SetSerializedField(player, "fireRunEffectPrefab", VisualEffectPrefab<VisualEffect>("FireRunEffect", "FireRun"));
            EngineLoop.SetSerializedField(player, "fireRunPosition", PixelPosition(-6, 0));
            EngineLoop.SetSerializedField(player, "fireEffectTime", 0.2f);
            EngineLoop.SetSerializedField(player, "fireParticlePrefab", FireParticlePrefab());
            EngineLoop.SetSerializedField(player, "fireParticleTime", 0.1f);
            EngineLoop.SetSerializedField(player, "fireParticlePosition", PixelPosition(-6, 8));
            // Particles may appear up to 4 pixels, in units, around their spawn point.
            EngineLoop.SetSerializedField(player, "fireParticlePositionRange", 4f / PixelsPerUnit);

            // Mask 3: wall grab
            EngineLoop.SetSerializedField(player, "wallGrabVisualEffectPrefab", SpriteAnimatorPrefab("WallGrabEffect", "WallGrab"));
            // This clip is on the wall-grab effect built in the line above; the wall-particle clip
            // is the one AddParticleVisualEffects gives to the mask 3 particle.
            EngineLoop.SetSerializedField(player, "wallGrabAnimationName", "WallGrab");
            EngineLoop.SetSerializedField(player, "wallParticleAnimationName", "WallParticle");
            EngineLoop.SetSerializedField(player, "wallParticleTime", 0.2f);
            // The effect is placed 6 pixels out, as a whole pixel count rather than in units.
            EngineLoop.SetSerializedField(player, "wallGrabAnimationPixelDistance", 6);

            // Mask 4: standing still
            EngineLoop.SetSerializedField(player, "invulnerableTime", 3f);

            // Mask 5: feather fall
            EngineLoop.SetSerializedField(player, "forwardFeatherFallParticleDistance", 6f / PixelsPerUnit);
            // The backward distances mirror the forward ones: 6 and 4 pixels, negated.
            EngineLoop.SetSerializedField(player, "backwardFeatherFallParticleDistance", -6f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "forwardTopFeatherFallParticleDistance", 4f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "backwardTopFeatherFallParticleDistance", -4f / PixelsPerUnit);
            EngineLoop.SetSerializedField(player, "featherFallParticleTime", 0.15f);
            EngineLoop.SetSerializedField(player, "mask5ParticlesMovementSpeed", 1f);

            // The movement component holds the jump, blink, wall and float settings the masks use.
            PlayerMovement movement = player.PlayerMovement;
            EngineLoop.SetSerializedField(movement, "secondJumpForce", 500f);
            EngineLoop.SetSerializedField(movement, "lowSecondJumpTime", 0.1f);
            // The blink covers 48 pixels, with a 16-pixel offset.
            EngineLoop.SetSerializedField(movement, "blinkPixelDistance", 48);
            EngineLoop.SetSerializedField(movement, "blinkOffsetPixelDistance", 16);
            EngineLoop.SetSerializedField(movement, "blinkFinalSlideForce", 100f);
            EngineLoop.SetSerializedField(movement, "blinkAnimationTime", 0.1f);
            EngineLoop.SetSerializedField(movement, "wallJumpDirection", new Vector2(1f, 1.5f));
            EngineLoop.SetSerializedField(movement, "wallJumpForce", 400f);
            EngineLoop.SetSerializedField(movement, "wallJumpTime", 0.15f);
            EngineLoop.SetSerializedField(movement, "wallGrabGravityScale", 0.2f);
            EngineLoop.SetSerializedField(movement, "wallJumpBufferTime", 0.1f);
            EngineLoop.SetSerializedField(movement, "wallJumpCoyoteTime", 0.1f);
            EngineLoop.SetSerializedField(movement, "wallJumpRayDistance", 4);
            // Wall grab is refused against the ice layer alone.
            EngineLoop.SetSerializedField(movement, "nonWallGrabTerrainLayerMask", 1 << IceLayer);
            EngineLoop.SetSerializedField(movement, "floatGravityScale", 0.25f);

            // The player prefab must hold a "RadialMenu" child with a TestRadialMenu; otherwise
            // Find returns null and the GetComponent call throws.
            AddRadialMenuSlots(root.transform.Find("RadialMenu").GetComponent<TestRadialMenu>());
            // The log gets the player explicitly, so it can read that player's status every frame.
            EngineLoop.SetSerializedField(root.AddComponent<WeaponActivityLog>(), "player", player);
        }

        private static TestElectricSwordBarrier ElectricBarrierPrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("ElectricBarrier");
            SpriteAnimator animator = AddSpriteAnimator(prefab, false, "Barrier");
            var barrier = prefab.AddComponent<TestElectricSwordBarrier>();
            EngineLoop.SetSerializedField(barrier, "animator", animator);
            // The barrier flickers for 0.05 s when hit, flickers at 0.1 s once timed out, and
            // starts flickering 1 s before it is destroyed.
            EngineLoop.SetSerializedField(barrier, "onHitFlickerTime", 0.05f);
            EngineLoop.SetSerializedField(barrier, "onTimedOutFlickerTime", 0.1f);
            EngineLoop.SetSerializedField(barrier, "startFlickerTimeBeforeDestroy", 1f);
            return barrier;
        }

        // A fire spark drifting away at a pixel a frame, gone when its clip ends.
        private static TestParticleWithPhysics FireParticlePrefab()
        {
            GameObject prefab = EngineLoop.CreatePrefab("FireParticle");
            // Kinematic with a pixel-perfect body, so the script moves it in whole pixels and
            // physics never pushes it.
            prefab.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var rigidBody = prefab.AddComponent<PixelPerfectRigidbody2D>();
            var particle = prefab.AddComponent<TestParticleWithPhysics>();
            // Two clips, with names prefixed by the mask and numbered 1 and 2.
            EngineLoop.SetSerializedField(particle, "animator", AddSpriteAnimator(prefab, false, "Mask1Particle1", "Mask1Particle2"));
            EngineLoop.SetSerializedField(particle, "rigidBody2D", rigidBody);
            EngineLoop.SetSerializedField(particle, "movementSpeed", 1f);
            return particle;
        }

        // Eight slots round the player, 16 pixels out (slot 1 up, then clockwise), each 10 x 10 pixels; slot 5 (down)
        // unequips the mask. The cursor is a body of its own so its collider meets the slots of the player's body.
        private static void AddRadialMenuSlots(TestRadialMenu menu)
        {
            // The menu is centred 12 pixels above the feet, at the player's middle.
            menu.transform.localPosition = PixelPosition(0, 12);
            // This array and masks are parallel: index i fills slot i + 1, and index 4 pairs None
            // with None.
            PlayerWeapon[] weapons = { PlayerWeapon.Orb, PlayerWeapon.Weapon1, PlayerWeapon.Weapon2, PlayerWeapon.Weapon3, PlayerWeapon.None,
                PlayerWeapon.Weapon4, PlayerWeapon.Weapon5, PlayerWeapon.Weapon6 };
            TowerMask[] masks = { TowerMask.None, TowerMask.Mask1, TowerMask.Mask2, TowerMask.Mask3, TowerMask.None,
                TowerMask.Mask4, TowerMask.Mask5, TowerMask.Mask6 };

            var slots = new List<TestRadialMenuSlot>();
            for (int index = 0; index < weapons.Length; index++)
            {
                int number = index + 1;
                // 45 degrees per index, in radians; x = sin and y = cos, so index 0 lands at (0,
                // 1) up, index 2 at (1, 0) right and index 4 at (0, -1) down, going clockwise.
                float angle = index * Mathf.PI / 4f;
                var slot = Child<TestRadialMenuSlot>(menu.gameObject, "Slot" + number);
                slot.gameObject.layer = RadialMenuLayer;
                // The radius is one unit; index 1, for example, sits at (0.707, 0.707).
                slot.transform.localPosition = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);
                var area = slot.gameObject.AddComponent<PolygonCollider2D>();
                area.isTrigger = true;
                // A 10 x 10 pixel square around the slot, from -5 to 5 on each axis, cast to
                // Vector2 for the polygon.
                area.points = new[] { PixelPosition(-5, -5), PixelPosition(5, -5), PixelPosition(5, 5), PixelPosition(-5, 5) }
                    .Select(point => (Vector2)point).ToArray();
                // The four clip names carry the slot number 1..8, so each slot plays its own mask
                // and sword images.
                EngineLoop.SetSerializedField(slot, "slotAnimator", AddSpriteAnimator(slot.gameObject, false,
                    "OptionMask" + number, "OptionSword" + number, "SlotMask" + number, "SlotSword" + number));
                EngineLoop.SetSerializedField(slot, "slotCollider", area);
                EngineLoop.SetSerializedField(slot, "slotWeapon", weapons[index]);
                EngineLoop.SetSerializedField(slot, "slotMask", masks[index]);
                EngineLoop.SetSerializedField(slot, "slotNumber", number);
                slots.Add(slot);
            }
            // Stored in index order, so slot n sits at list index n - 1.
            EngineLoop.SetSerializedField(menu, "slots", slots);

            // The prefab must hold a "Cursor" child under the menu; putting it on layer 5 makes it
            // meet only the slots.
            GameObject cursor = menu.transform.Find("Cursor").gameObject;
            cursor.layer = RadialMenuLayer;
            cursor.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }

        //**************************************************
        // VISUAL EFFECTS
        //**************************************************

        // The particles the visual effects controller plays with the clip it is given.
        private static void AddParticleVisualEffects(TestVisualEffectsController visualEffectsController)
        {
            // "WallParticle" is also the player's wallParticleAnimationName, so the particle holds
            // the clip the player asks for.
            EngineLoop.SetSerializedField(visualEffectsController, "mask3ParticlePrefab", HitVisualEffectPrefab("Mask3Particle", "WallParticle"));
            // Range(1, 4) yields 1, 2, 3, 4, giving the clips Particle1 to Particle4.
            EngineLoop.SetSerializedField(visualEffectsController, "mask5ParticlePrefab", HitVisualEffectPrefab("Mask5Particle",
                Enumerable.Range(1, 4).Select(particle => "Particle" + particle).ToArray()));
            EngineLoop.SetSerializedField(visualEffectsController, "healthRecoveryParticlePrefab", HitVisualEffectPrefab("HealthRecoveryParticle", "Particle"));
        }

        /// <summary>
        /// Every name in clips becomes a clip on the animator; the effect component receives that
        /// animator.
        /// </summary>
        private static TestHitVisualEffect HitVisualEffectPrefab(string name, params string[] clips)
        {
            GameObject prefab = EngineLoop.CreatePrefab(name);
            SpriteAnimator animator = AddSpriteAnimator(prefab, false, clips);
            var effect = prefab.AddComponent<TestHitVisualEffect>();
            EngineLoop.SetSerializedField(effect, "animator", animator);
            return effect;
        }

        //**************************************************
        // TOWER 1: THE SWORD AND A TARGET
        //**************************************************

        /// <summary>
        /// The tower's sword lying in the room (picking it up unlocks it, then a text box tells of it and the player is
        /// put at finalPosition) and a training target a little further on.
        /// </summary>
        public static void AddTowerSwordAndTarget(StageSectionScene scene, GameObject room, Vector2Int sword, Vector2Int finalPosition, Vector2Int target)
        {
            // The pickup is 16 pixels wide, centred on sword.x, and stands 24 pixels up from
            // sword.y.
            var pickup = PixelBox(room, "TowerSword", TriggerLayer, new Rect(sword.x - 8, sword.y, 16, 24), true).gameObject.AddComponent<TestPickableWeapon>();
            var trigger = pickup.gameObject.AddComponent<OnTrigger2DAction>();
            // Only the player layer raises the pickup's trigger.
            EngineLoop.SetSerializedField(trigger, "layerMask", new OptionalLayerMask { UseValue = true, Value = 1 << PlayerLayer });
            var whiteScreen = Child<SpriteRenderer>(pickup.gameObject, "WhiteScreen");
            // Built with new rather than as an asset; its lines are set by field name like
            // everything else here.
            var textBox = new TextBoxData();
            EngineLoop.SetSerializedField(textBox, "lines", new List<string> { "You got the Fire Tower Sword!", "Press Attack to swing it." });

            // Reads the private weaponsData of the scene's player status, so the unlock goes into
            // the very data the player uses; the player must be built first.
            EngineLoop.SetSerializedField(pickup, "playerWeaponsData", WeaponsDataField.GetValue(scene.Player.PlayerStatus));
            EngineLoop.SetSerializedField(pickup, "trigger2DAction", trigger);
            EngineLoop.SetSerializedField(pickup, "weapon", AddSpriteAnimator(Child(pickup.gameObject, "Sword"), false, "Idle"));
            EngineLoop.SetSerializedField(pickup, "whiteScreen", whiteScreen);
            // The engine must hold a StageCanvas/HUD path, or Find returns null and the next call
            // throws.
            EngineLoop.SetSerializedField(pickup, "hud", scene.Engine.transform.Find("StageCanvas").Find("HUD").gameObject);
            EngineLoop.SetSerializedField(pickup, "shine", AddSpriteAnimator(Child(pickup.gameObject, "Shine"), false, "Shine"));
            EngineLoop.SetSerializedField(pickup, "fadeToWhiteDuration", 0.5f);
            EngineLoop.SetSerializedField(pickup, "fadeFromWhiteDuration", 0.5f);
            // A point in the room where the player is placed once the pickup ends.
            EngineLoop.SetSerializedField(pickup, "finalPosition", Point(room, "SwordFinalPosition", finalPosition));
            EngineLoop.SetSerializedField(pickup, "slowmotionTimescale", 0.5f);
            EngineLoop.SetSerializedField(pickup, "textboxDelay", 0.5f);
            EngineLoop.SetSerializedField(pickup, "textBoxData", textBox);
            // The section's engine keeps the pickup.
            EngineLoop.SetSerializedField(scene.Engine, "pickableWeapon", pickup);

            // The target is on the enemy layer, the only layer the weapon hitboxes report, so the
            // sword's swings can reach it.
            var dummy = PixelBox(room, "TrainingTarget", EnemyLayer, new Rect(target.x - 8, target.y, 16, 24), false).gameObject.AddComponent<TestDummyEnemy>();
            // This trigger's layer filter is left unset, unlike the other triggers here.
            EngineLoop.SetSerializedField(dummy, "onTrigger2DAction", dummy.gameObject.AddComponent<OnTrigger2DAction>());
            EngineLoop.SetSerializedField(dummy, "animator", AddSpriteAnimator(Child(dummy.gameObject, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(dummy, "audioPoint", dummy.transform);
            EngineLoop.SetSerializedField(dummy, "damageValue", 1);
        }
    }

    /// <summary>
    /// The host's report of the player's weapon, mask and status and of the game's sounds (like the "== Player" lines):
    /// each change of the equipped weapon or mask, each change of the health, stamina (to a tenth) or coins the HUD
    /// shows, and each game sound started (an attack, a hit, a piece of the level at its result).
    /// </summary>
    public sealed class WeaponActivityLog : MonoBehaviour
    {
        /// <summary>
        /// Set by AddWeaponAndMaskParts when the component is attached.
        /// </summary>
        [SerializeField] private Player player;

        /// <summary>
        /// These three start as null, so the first frame only records a baseline and prints
        /// nothing.
        /// </summary>
        private PlayerWeapon? equippedWeapon;
        private TowerMask? equippedMask;
        private string status;
        /// <summary>
        /// The playback time of each source last frame; a missing entry means that source wasn't
        /// playing.
        /// </summary>
        private readonly Dictionary<AudioSource, float> playingSounds = new Dictionary<AudioSource, float>();

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so it sees the changes made during that
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            // Until the section initializes the player, its status is the prefab's, not the player's.
            if (PlayerActivityLog.StateField.GetValue(player) == null)
            {
                // No baseline is taken either, so the first frame after setup stays silent.
                return;
            }

            PlayerStatusData statusData = player.PlayerStatus.ReadOnlyPlayerStatusData;
            PlayerWeapon weapon = statusData.EquippedWeapon;
            // Printed only once a previous value exists and differs from the new one.
            if (equippedWeapon != null && weapon != equippedWeapon)
            {
                Console.WriteLine($"== Weapon {weapon} equipped, {Time.time:0.00}s");
            }
            equippedWeapon = weapon;

            TowerMask mask = statusData.EquippedMask;
            if (equippedMask != null && mask != equippedMask)
            {
                Console.WriteLine($"== Mask {mask} equipped, {Time.time:0.00}s");
            }
            equippedMask = mask;

            // Stamina is rounded to a tenth in the text, so 2.96 and 3.04 both read "3.0" and
            // don't count as a change.
            string currentStatus = $"health {statusData.CurrentHealth}/{statusData.MaxHealth}, stamina {statusData.CurrentStamina:0.0}/{statusData.MaxStamina:0.0}, coins {statusData.Coins.Count}";
            // Comparing the whole text means a change in health, stamina or coins prints one line
            // holding all three.
            if (status != null && currentStatus != status)
            {
                Console.WriteLine($"== Status {currentStatus}, {Time.time:0.00}s");
            }
            status = currentStatus;

            // Every source under the audio manager is checked each frame.
            foreach (AudioSource channel in GameMaster.Instance.AudioManager.GetComponentsInChildren<AudioSource>())
            {
                // Counted as started when a source plays now and either didn't play last frame or
                // its time went back, as from 0.8 s to 0.02 s when it restarts between frames.
                bool started = channel.isPlaying && (!playingSounds.TryGetValue(channel, out float lastTime) || channel.time < lastTime);
                if (channel.isPlaying)
                {
                    playingSounds[channel] = channel.time;
                }
                else
                {
                    // Dropping stopped sources means their next playback counts as a new start.
                    playingSounds.Remove(channel);
                }
                // Enum.IsDefined with a string matches a Sound member name, so only clips named
                // after a Sound member print; the clip is read only for sources that just started.
                if (started && Enum.IsDefined(typeof(Sound), channel.clip.name))
                {
                    Console.WriteLine($"== Sound {channel.clip.name}, {Time.time:0.00}s");
                }
            }
        }
    }
}
