/*
 * Checks what each mask changes about the player, and how masks and weapons are chosen. The local
 * EnterRoom seeds the save data with the Orb, Weapon2 and the given masks, then enters a floored
 * room. Most ability tests first measure a motion without the mask, call Player.UnlockMask, and
 * measure it again to compare. The helpers WalkedPixels, FramesFallingFromAHeldJump and
 * ChooseInRadialMenu keep the input timing the same and let the player settle, so measurements can
 * follow one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObveRio.LinkedMask.Host;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ObveRio.LinkedMask.Tests
{
    public class MaskTests : TestGame
    {
        /// <summary>
        /// These are Rewired action ids for the gameplay map, passed to Press, Hold and Release
        /// like the inherited MoveHorizontal and Jump.
        /// </summary>
        private const int Blink = RewiredConsts.Action.GamePlay.BLINK;
        private const int NextMask = RewiredConsts.Action.GamePlay.NEXTMASK;
        private const int PreviousMask = RewiredConsts.Action.GamePlay.PREVIOUSMASK;
        private const int OpenWeaponMenu = RewiredConsts.Action.GamePlay.OPENWEAPONMENU;
        private const int OpenMaskMenu = RewiredConsts.Action.GamePlay.OPENMASKMENU;
        private const int RightStickHorizontal = RewiredConsts.Action.GamePlay.RIGHTSTICKHORIZONTAL;
        private const int RightStickVertical = RewiredConsts.Action.GamePlay.RIGHTSTICKVERTICAL;

        private static TowerMask EquippedMask
        {
            get { return Player.PlayerMovement.EquippedMask; }
        }

        /// <summary>
        /// Boots the game with the Orb and the given masks owned and enters a stage section with a floor (y 0) from x -192
        /// to 576, the player standing at x 16 facing right, and what the test adds.
        /// </summary>
        private void EnterRoom(Action<GameHost.StageSectionScene> addLevel, params TowerMask[] masks)
        {
            ShowTitle();
            // Both weapons are owned, which the radial menu test needs when it equips Weapon2.
            Data.UpdateSwordUnlocked(new PlayerStatusData
            {
                Weapons = new List<PlayerWeapon> { PlayerWeapon.Orb, PlayerWeapon.Weapon2 }, Masks = masks.ToList()
            });
            // The builder lays the floor before the test's own additions.
            EnterTestRoom(new Vector2Int(16, 0), scene =>
            {
                Floor(scene, -192, 576);
                addLevel(scene);
            });
        }

        private void EnterRoom(params TowerMask[] masks)
        {
            // The builder is empty, so the room has only the floor.
            EnterRoom(scene => { }, masks);
        }

        /// <summary>Pixels walked right in 30 frames once under way.</summary>
        private static float WalkedPixels()
        {
            // The 3 frames before startX is read skip the first steps of walking. The 20 frames
            // after release let the player settle before any next measurement.
            Hold(MoveHorizontal);
            EngineLoop.Run(3);
            float startX = PlayerPixels.x;
            EngineLoop.Run(30);
            Release(MoveHorizontal);
            float walked = PlayerPixels.x - startX;
            EngineLoop.Run(20);
            return walked;
        }

        /// <summary>Jumps holding the button: frames from the top of the jump until the player stands again.</summary>
        private static int FramesFallingFromAHeldJump()
        {
            Hold(Jump);
            // Counting starts only once the state is neither Grounded nor Jumping. Single steps
            // are then counted until Grounded again, and the 600 cap ends the loop if the player
            // never lands.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState != PlayerState.Grounded && Player.CurrentState != PlayerState.Jumping, 120));
            int frames = 0;
            while (Player.CurrentState != PlayerState.Grounded && frames < 600)
            {
                EngineLoop.Step();
                frames++;
            }
            // Jump stays held for the whole fall, which Mask5's slow fall needs, and is let go
            // only after landing.
            Release(Jump);
            EngineLoop.Run(10);
            return frames;
        }

        /// <summary>Holds the menu button until the menu is open, moves the right stick, then lets both go.</summary>
        private static void ChooseInRadialMenu(int menuButton, float horizontal, float vertical)
        {
            // Twenty frames of holding open the menu. The stick is held for 3 frames before
            // release, and 30 frames follow so the choice takes effect.
            Hold(menuButton);
            EngineLoop.Run(20);
            Hold(RightStickHorizontal, horizontal);
            Hold(RightStickVertical, vertical);
            EngineLoop.Run(3);
            Release(menuButton);
            Release(RightStickHorizontal);
            Release(RightStickVertical);
            EngineLoop.Run(30);
        }

        //**************************************************
        // JOBS
        //**************************************************

        [Fact]
        public void NextAndPreviousMaskGoThroughTheOwnedMasksAndNoneShowingTheMaskOnTheHud()
        {
            // With Mask1 and Mask3 owned, NextMask goes None, Mask1, Mask3, None, and PreviousMask
            // from None goes back to Mask3.
            EnterRoom(TowerMask.Mask1, TowerMask.Mask3);
            // The HUD face's sprite name follows the equipped mask.
            Image face = GameObject.Find("Face").GetComponent<Image>();

            Press(NextMask);
            Assert.Equal(TowerMask.Mask1, EquippedMask);
            Assert.Equal("FaceMask1", face.sprite.name);
            Assert.True(GameObject.Find("MaskChangeParticle").GetComponent<SpriteRenderer>().enabled);
            Press(NextMask);
            Assert.Equal(TowerMask.Mask3, EquippedMask);
            Press(NextMask);
            Assert.Equal(TowerMask.None, EquippedMask);
            Press(PreviousMask);
            Assert.Equal(TowerMask.Mask3, EquippedMask);
            Assert.Equal("FaceMask3", face.sprite.name);
        }

        [Fact]
        public void Mask1RunsFasterAndThrowsFireBehind()
        {
            EnterRoom();
            // The baseline walk comes before Mask1 is unlocked.
            float walked = WalkedPixels();
            Player.UnlockMask(TowerMask.Mask1);

            Hold(MoveHorizontal);
            bool fireShown = false;
            // During 20 single steps of walking, any TestParticleWithPhysics counts as the fire.
            for (int frame = 0; frame < 20; frame++)
            {
                EngineLoop.Step();
                fireShown |= Object.FindObjectsOfType<TestParticleWithPhysics>().Any();
            }
            Release(MoveHorizontal);
            EngineLoop.Run(20);
            float fireWalked = WalkedPixels();

            Assert.True(fireShown);
            // The masked walk must be 1.5 times the baseline within 2 pixels. Example: 40 pixels
            // before needs 58 to 62 after.
            Assert.InRange(fireWalked, walked * 1.5f - 2, walked * 1.5f + 2);
        }

        [Fact]
        public void Mask2BlinksAheadAndOnlyOnceUntilThePlayerLandsAgain()
        {
            EnterRoom();
            // Each blink attempt follows a landed jump. Without Mask2, a blink while walking moves
            // the player only 1 to 8 pixels.
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120));
            Hold(MoveHorizontal);
            EngineLoop.Run(3);
            float x = PlayerPixels.x;
            Press(Blink);
            Assert.InRange(PlayerPixels.x - x, 1, 8);
            Release(MoveHorizontal);

            Player.UnlockMask(TowerMask.Mask2);
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120));
            Hold(MoveHorizontal);
            EngineLoop.Run(3);
            x = PlayerPixels.x;
            Press(Blink);
            // With Mask2, a blink on the ground covers at least 48 pixels and leaves a BlinkEffect
            // clone.
            Assert.True(PlayerPixels.x - x >= 48, "blinked " + (PlayerPixels.x - x));
            Assert.NotNull(GameObject.Find("BlinkEffect(Clone)"));

            Press(Jump);
            EngineLoop.Run(3);
            x = PlayerPixels.x;
            // One blink still works in the air. The second blink before landing falls back to 1 to
            // 8 pixels.
            Press(Blink);
            Assert.True(PlayerPixels.x - x >= 48, "blinked in the air " + (PlayerPixels.x - x));
            x = PlayerPixels.x;
            Press(Blink);
            Assert.InRange(PlayerPixels.x - x, 1, 8);
        }

        [Fact]
        public void Mask3GrabsTheWallAndJumpsAwayFromIt()
        {
            // The wall spans x 48 to 64 and is 160 pixels tall.
            EnterRoom(scene => GameHost.AddTerrain(scene.GameArea, "Wall", new Rect(48, 0, 16, 160)));
            Hold(MoveHorizontal);
            EngineLoop.Run(20);
            Hold(Jump);
            EngineLoop.Run(20);
            Release(Jump);
            // Without Mask3, the held jump against the wall does not end in WallGrab. A later jump
            // lands at the same x, with no push away.
            Assert.NotEqual(PlayerState.WallGrab, Player.CurrentState);
            EngineLoop.Run(5);
            float x = PlayerPixels.x;
            Press(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.Grounded, 120));
            Assert.Equal(x, PlayerPixels.x);

            Player.UnlockMask(TowerMask.Mask3);
            Hold(Jump);
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.WallGrab, 30), "grabs the wall");
            Release(Jump);
            Release(MoveHorizontal);
            EngineLoop.Run(5);
            x = PlayerPixels.x;
            float y = PlayerPixels.y;
            // With Mask3, a jump 5 frames after letting go must carry the player more than 8
            // pixels left and upward within 8 frames, now facing left.
            Press(Jump);
            EngineLoop.Run(8);

            Assert.True(PlayerPixels.x < x - 8, "away from the wall: " + (PlayerPixels.x - x));
            Assert.True(PlayerPixels.y > y, "and up");
            Assert.Equal(Vector2.left, Player.LookingDirection);
        }

        [Fact]
        public void Mask4MakesThePlayerInvulnerableAfterStandingStillUntilItsTimeIsOver()
        {
            EnterRoom();
            // Without Mask4, standing for 60 frames gives no invulnerability. With it, walking for
            // 60 frames gives none either.
            EngineLoop.Run(60);
            Assert.False(Player.PlayerMovement.IsInvulnerable);

            Player.UnlockMask(TowerMask.Mask4);
            Hold(MoveHorizontal);
            EngineLoop.Run(60);
            Assert.False(Player.PlayerMovement.IsInvulnerable);
            Release(MoveHorizontal);
            // Invulnerability must come within 60 frames of standing still.
            Assert.True(EngineLoop.RunUntil(() => Player.PlayerMovement.IsInvulnerable, 60), "invulnerable after standing still");

            // While invulnerable, TakeDamage reports Immune and health reads 3. After 3 * 60
            // frames, invulnerability must have ended.
            Assert.Equal(TestCharacterHitState.Immune, Player.TakeDamage(1, Player.transform.position));
            Assert.Equal(3, Player.PlayerStatus.CurrentHealth);
            EngineLoop.Run(3 * 60);
            Assert.False(Player.PlayerMovement.IsInvulnerable);
        }

        [Fact]
        public void Mask5FallsSlowlyWhileJumpIsHeld()
        {
            EnterRoom();
            int frames = FramesFallingFromAHeldJump();
            Player.UnlockMask(TowerMask.Mask5);

            Hold(Jump);
            // With Mask5, the held jump reaches FeatherFalling, and TestHitVisualEffect feathers
            // must appear within 30 frames and be gone 60 frames after release.
            Assert.True(EngineLoop.RunUntil(() => Player.CurrentState == PlayerState.FeatherFalling, 120));
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsOfType<TestHitVisualEffect>().Any(), 30), "feathers float off");
            Release(Jump);
            EngineLoop.Run(60);
            Assert.Empty(Object.FindObjectsOfType<TestHitVisualEffect>());
            int featherFrames = FramesFallingFromAHeldJump();

            // The feather fall must take over 1.5 times as long, e.g. more than 30 frames against
            // 20.
            Assert.True(featherFrames > frames * 1.5f, featherFrames + " frames against " + frames);
        }

        [Fact]
        public void Mask6JumpsASecondTimeInTheAir()
        {
            EnterRoom();
            Press(Jump);
            // The second press comes 15 frames into the jump. The 30 frames after the first
            // measurement let the player land before Mask6 is unlocked.
            EngineLoop.Run(15);
            Press(Jump);
            float highest = HighestDuring(60);
            EngineLoop.Run(30);

            Player.UnlockMask(TowerMask.Mask6);
            Press(Jump);
            EngineLoop.Run(15);
            Press(Jump);
            Assert.NotNull(GameObject.Find("DoubleJumpEffect(Clone)"));
            float doubleHighest = HighestDuring(60);

            // With Mask6, the second press leaves a DoubleJumpEffect clone, and the peak must beat
            // the single jump's by more than 8 pixels.
            Assert.True(doubleHighest > highest + 8, doubleHighest + " against " + highest);
        }

        [Fact]
        public void TheRadialMenuEquipsTheOwnedItemUnderTheRightStickAndSkipsOneNotOwned()
        {
            EnterRoom(TowerMask.Mask3);
            Assert.Equal(PlayerWeapon.Orb, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);

            // Stick right (1, 0) picks Weapon2. Up-right (1, 1) leaves Weapon2 equipped, as that
            // slot is not owned. In the mask menu, down-right (1, -1) picks the owned Mask3.
            ChooseInRadialMenu(OpenWeaponMenu, 1f, 0f);
            Assert.Equal(PlayerWeapon.Weapon2, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);

            ChooseInRadialMenu(OpenWeaponMenu, 1f, 1f);
            Assert.Equal(PlayerWeapon.Weapon2, Player.PlayerStatus.ReadOnlyPlayerStatusData.EquippedWeapon);

            ChooseInRadialMenu(OpenMaskMenu, 1f, -1f);
            Assert.Equal(TowerMask.Mask3, EquippedMask);
        }
    }
}
