/*
 * Builds the HUD sandbox scenes and the pause dialog prefab, and registers the sandbox scenes
 * under their names. Most builders create child objects, add a component, and pass each value with
 * its field name to EngineLoop.SetSerializedField, so every name string must match a field on the
 * target component. PauseDialogPrefab assembles the dialog from small builders (cursors, buttons,
 * status, inventory). It links the widgets' navigation neighbours and binds their press events
 * with UnityEventTools. AddTouchPiece places items and the dummy enemy inside trigger zones that
 * only the player's layer sets off. SpritePairs uses reflection to fill the inventory's sprite
 * lists with instances of a non-public nested type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObveRio.Creator;
using ObveRio.Creator.GraphicInterface;
using ObveRio.Creator.Screens;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Test;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The HUD sandbox scenes, the pause dialog (status, weapons and masks inventories, sub tanks, options, leave the
    /// tower), the items the player picks up by touching them (sub tank, health upgrade) and the dummy enemy, and the
    /// empty pause-menu, options and yes/no sandbox scenes. Positions are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        /// <summary>
        /// Scene keys passed to RegisterScene below; each name is paired with the builder that
        /// creates that scene's contents.
        /// </summary>
        public const string TestHUDScene = "TestHUDScreen";
        public const string TestStatusScene = "TestStatusScreen";
        public const string TestUpgradesScene = "TestUpgradesScreen";
        public const string TestPauseMenuScene = "TestPauseMenuScreen";
        public const string TestOptionsDialogScene = "TestOptionsDialogScreen";
        public const string TestBinarySelectionScene = "TestBinarySelectionScreen";

        /// <summary>
        /// The HUD, status and upgrades scenes get the player, a room and the HUD. The pause menu
        /// and options dialog scenes get only a bare engine object, with no player or room. The
        /// binary selection scene gets the player and room but no HUD.
        /// </summary>
        static partial void RegisterHudScenes()
        {
            RegisterScene(TestHUDScene, () => BuildHudSandbox<TestHUDScreenEngine>());
            RegisterScene(TestStatusScene, BuildTestStatusScene);
            RegisterScene(TestUpgradesScene, BuildTestUpgradesScene);
            RegisterScene(TestPauseMenuScene, () => new GameObject("TestPauseMenuScreenEngine").AddComponent<TestPauseMenuScreenEngine>());
            RegisterScene(TestOptionsDialogScene, () => new GameObject("TestOptionsDialogScreenEngine").AddComponent<TestOptionsDialogScreenEngine>());
            RegisterScene(TestBinarySelectionScene, () => BuildPlayerSandbox<TestBinarySelectionScreenEngine>(SandboxRoomArea));
        }

        static partial void AddPauseDialogs(GameDialogsData dialogs)
        {
            // PauseDialogPrefab builds a new prefab on each call, so this stores the one built for
            // this set of dialogs.
            EngineLoop.SetSerializedField(dialogs, "pauseDialogPrefab", PauseDialogPrefab());
        }

        //**************************************************
        // HUD SANDBOX SCENES
        //**************************************************

        /// <summary>The player in a room with the HUD's widgets shown.</summary>
        private static PlayerSandbox BuildHudSandbox<TEngine>() where TEngine : SceneScreen
        {
            // The room is built first, so the HUD widgets can be attached to the engine of the
            // sandbox that is returned.
            PlayerSandbox sandbox = BuildPlayerSandbox<TEngine>(SandboxRoomArea);
            // The three widget names go to BuildHud, one widget each for health with avatar,
            // stamina and coins.
            BuildHud(sandbox.Engine, "testHealthAvatarWidget", "testStaminaWidget", "testCoinsWidget");
            return sandbox;
        }

        // A dummy enemy on the floor to the right of the start: walking into it costs health.
        private static void BuildTestStatusScene()
        {
            PlayerSandbox sandbox = BuildHudSandbox<TestStatusScreenEngine>();
            // At (64, 0) the piece's 16×16 trigger spans x 56 to 72 and y 0 to 16, relative to the
            // game area.
            var dummyEnemy = AddTouchPiece<TestDummyEnemy>(sandbox.GameArea, "DummyEnemy", new Vector2Int(64, 0));
            EngineLoop.SetSerializedField(dummyEnemy, "damageValue", 1);
            // The engine's list holds only this one enemy.
            EngineLoop.SetSerializedField(sandbox.Engine, "dummyEnemies", new List<TestDummyEnemy> { dummyEnemy });
        }

        // A health upgrade on the floor to the right of the start.
        private static void BuildTestUpgradesScene()
        {
            PlayerSandbox sandbox = BuildHudSandbox<TestUpgradesScreenEngine>();
            // The engine receives a one-item list holding the single health upgrade, built at the
            // same spot as the dummy enemy in the status scene.
            EngineLoop.SetSerializedField(sandbox.Engine, "healthUpgradeItems", new List<HealthUpgradeItem>
            {
                AddTouchPiece<HealthUpgradeItem>(sandbox.GameArea, "HealthUpgrade", new Vector2Int(64, 0))
            });
        }

        //**************************************************
        // ITEMS AND DUMMY ENEMY
        //**************************************************

        /// <summary>
        /// A piece standing on the point that reacts to the player touching it: an item picked up (a sub tank, a health
        /// upgrade) or the dummy enemy, which hits for its damageValue.
        /// </summary>
        public static TPiece AddTouchPiece<TPiece>(GameObject parent, string name, Vector2Int position) where TPiece : SGMonoBehaviour
        {
            // The zone is centred horizontally on the point and rises 16 pixels above it, so (64,
            // 0) gives x 56 to 72. The last argument is a layer mask with only the PlayerLayer bit
            // set.
            OnTrigger2DAction trigger = TriggerZone(parent, name, new Rect(position.x - 8, position.y, 16, 16), 1 << PlayerLayer);
            // The piece is added to the trigger's own GameObject, so piece.transform, used below
            // as the audio point, is the trigger zone's transform.
            var piece = trigger.gameObject.AddComponent<TPiece>();
            EngineLoop.SetSerializedField(piece, "onTrigger2DAction", trigger);
            // The sprite animator sits on a separate "Graphics" child and starts with the "Idle"
            // animation.
            EngineLoop.SetSerializedField(piece, "animator", AddSpriteAnimator(Child(piece.gameObject, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(piece, "audioPoint", piece.transform);
            return piece;
        }

        //**************************************************
        // PAUSE DIALOG
        //**************************************************

        /// <summary>
        /// The pause dialog: the weapons and masks cursors on the left above Options and Leave tower, the sub tanks on
        /// the right (the dialog links them to the cursors when they are owned), the status and the inventory. Each
        /// cursor and button is pressed into its handler, as the prefab's press events call them.
        /// </summary>
        private static TestPauseDialog PauseDialogPrefab()
        {
            // The RectTransform is added straight after the prefab is created, before any UI
            // children are attached under it.
            GameObject prefab = EngineLoop.CreatePrefab("PauseDialog");
            prefab.AddComponent<RectTransform>();
            var dialog = prefab.AddComponent<TestPauseDialog>();
            Image background = UiChild<Image>(prefab, "ScrollingBackground");
            // The background is sized to 384×216 pixels.
            background.rectTransform.sizeDelta = new Vector2(384, 216);

            TestShowImageNavigationWidget weaponsCursor = PauseCursor(prefab, "WeaponsCursor");
            TestShowImageNavigationWidget masksCursor = PauseCursor(prefab, "MasksCursor");
            TestShowImageNavigationWidget subTankCursorA = PauseCursor(prefab, "SubTankCursorA");
            TestShowImageNavigationWidget subTankCursorB = PauseCursor(prefab, "SubTankCursorB");
            HighlightNavigationWidget options = PauseButton(prefab, "Options");
            HighlightNavigationWidget leaveTower = PauseButton(prefab, "LeaveTower");
            // Vertical column: Weapons, then Masks, then Options. Options and Leave tower link to
            // each other sideways, and up from Leave tower also goes to Masks. The sub tank
            // cursors only get a left link here, and no widget links right to them.
            weaponsCursor.DownNavigationWidget = masksCursor;
            masksCursor.UpNavigationWidget = weaponsCursor;
            masksCursor.DownNavigationWidget = options;
            options.UpNavigationWidget = masksCursor;
            options.RightNavigationWidget = leaveTower;
            leaveTower.UpNavigationWidget = masksCursor;
            leaveTower.LeftNavigationWidget = options;
            subTankCursorA.LeftNavigationWidget = weaponsCursor;
            subTankCursorB.LeftNavigationWidget = masksCursor;
            // Persistent listeners are saved in the event's serialized call list, so the bindings
            // stay in the prefab. A runtime AddListener would not be saved.
            UnityEventTools.AddPersistentListener(weaponsCursor.OnPressed, dialog.OpenWeaponsInspectorHandler);
            UnityEventTools.AddPersistentListener(masksCursor.OnPressed, dialog.OpenMasksInspectorHandler);
            UnityEventTools.AddPersistentListener(options.OnPressed, dialog.OptionsInspectorHandler);
            UnityEventTools.AddPersistentListener(leaveTower.OnPressed, dialog.LeaveTowerInspectorHandler);
            // Both sub tank cursors call the same handler with a fixed argument: true for A and
            // false for B.
            UnityEventTools.AddBoolPersistentListener(subTankCursorA.OnPressed, dialog.UseSubTankHandler, true);
            UnityEventTools.AddBoolPersistentListener(subTankCursorB.OnPressed, dialog.UseSubTankHandler, false);

            EngineLoop.SetSerializedField(dialog, "inputGameMode", InputGameMode.PauseDialog);
            // Navigation starts on the weapons cursor, the top of the left column.
            EngineLoop.SetSerializedField(dialog, "startingWidget", weaponsCursor);
            EngineLoop.SetSerializedField(dialog, "transitionAnimator", AddSpriteAnimator(Child(prefab, "Transition"), true, "IntroPauseMenu"));
            EngineLoop.SetSerializedField(dialog, "scrollingBackground", background);
            EngineLoop.SetSerializedField(dialog, "statusWidget", PauseStatus(prefab));
            EngineLoop.SetSerializedField(dialog, "inventoryWidget", PauseInventory(prefab));
            EngineLoop.SetSerializedField(dialog, "informationText", UiChild<Text>(prefab, "Information"));
            EngineLoop.SetSerializedField(dialog, "weaponsCursor", weaponsCursor);
            EngineLoop.SetSerializedField(dialog, "masksCursor", masksCursor);
            EngineLoop.SetSerializedField(dialog, "optionsWidget", options);
            EngineLoop.SetSerializedField(dialog, "leaveTowerWidget", leaveTower);
            EngineLoop.SetSerializedField(dialog, "subTankCursorA", subTankCursorA);
            EngineLoop.SetSerializedField(dialog, "subTankCursorB", subTankCursorB);
            EngineLoop.SetSerializedField(dialog, "scrollSpeed", 8);
            // The background scroll is set to 8 with a direction of (1, -1).
            EngineLoop.SetSerializedField(dialog, "scrollDirection", new Vector2Int(1, -1));
            // The information strings sit beside the matching widgets: options, leave tower,
            // weapon and mask cursors, and sub tanks.
            EngineLoop.SetSerializedField(dialog, "optionsInformation", "Change the game's options.");
            EngineLoop.SetSerializedField(dialog, "leaveTowerInformation", "Leave the tower for the stage select.");
            EngineLoop.SetSerializedField(dialog, "equipWeaponInformation", "Equip a weapon.");
            EngineLoop.SetSerializedField(dialog, "equipMaskInformation", "Equip a mask.");
            EngineLoop.SetSerializedField(dialog, "subTankInformation", "Use a full sub tank to recover health.");
            return dialog;
        }

        /// <summary>A cursor shown over its item while selected.</summary>
        private static TestShowImageNavigationWidget PauseCursor(GameObject prefab, string name)
        {
            // The cursor component goes on the same object as its animator, a new child of the
            // prefab named after the cursor.
            SpriteAnimator animator = AddSpriteAnimator(Child(prefab, name), true, "Cursor1");
            var cursor = animator.gameObject.AddComponent<TestShowImageNavigationWidget>();
            EngineLoop.SetSerializedField(cursor, "spriteAnimator", animator);
            EngineLoop.SetSerializedField(cursor, "playInPause", true);
            return cursor;
        }

        /// <summary>
        /// A button that changes its image between a normal and a highlighted sprite. Both are
        /// blank sprites named after the button, e.g. "OptionsNormal" and "OptionsHighlighted".
        /// </summary>
        private static HighlightNavigationWidget PauseButton(GameObject prefab, string name)
        {
            Image image = UiChild<Image>(prefab, name);
            var button = image.gameObject.AddComponent<HighlightNavigationWidget>();
            EngineLoop.SetSerializedField(button, "targetImage", image);
            EngineLoop.SetSerializedField(button, "normalSprite", BlankSprite(name + "Normal"));
            EngineLoop.SetSerializedField(button, "highlightedSprite", BlankSprite(name + "Highlighted"));
            return button;
        }

        /// <summary>The saved status: a pip for each point of maximum health, the stamina bar and the tower's five coins.</summary>
        private static TestStatusWidget PauseStatus(GameObject prefab)
        {
            var status = Child<TestStatusWidget>(prefab, "StatusWidget");
            // Range(1, 8) produces the images HealthPoint1 to HealthPoint8, so the widget has
            // eight pips.
            EngineLoop.SetSerializedField(status, "healthPoints", Enumerable.Range(1, 8).Select(point => UiChild<Image>(status.gameObject, "HealthPoint" + point)).ToList());
            EngineLoop.SetSerializedField(status, "unavailablePoint", BlankSprite("HealthPointEmpty"));
            EngineLoop.SetSerializedField(status, "availablePoint", BlankSprite("HealthPointFull"));
            EngineLoop.SetSerializedField(status, "staminaFill", UiChild<Image>(status.gameObject, "StaminaFill"));
            // One image per Coin enum name, in declaration order, each named after its coin.
            EngineLoop.SetSerializedField(status, "coins", Enum.GetNames(typeof(Coin)).Select(coin => UiChild<Image>(status.gameObject, coin)).ToList());
            EngineLoop.SetSerializedField(status, "notFoundCoin", BlankSprite("CoinNotFound"));
            EngineLoop.SetSerializedField(status, "obtainedCoin", BlankSprite("CoinObtained"));
            return status;
        }

        /// <summary>
        /// The inventory: a bar of weapon slots (Weapon1 to Weapon6, the Orb's "unequip" slot on their left) and a bar of
        /// mask slots (Mask1 to Mask6, the no-mask slot on their left), each opened on its first slot, the equipped
        /// weapon and mask icons, the mask avatar, and the two sub tanks with their energy.
        /// </summary>
        private static TestInventoryWidget PauseInventory(GameObject prefab)
        {
            var inventory = Child<TestInventoryWidget>(prefab, "InventoryWidget");
            GameObject root = inventory.gameObject;
            // Index 0 of each list is the unequip entry (Orb for weapons, None for masks), and
            // indices 1 to 6 are the numbered items. The enum values reach InventorySlots boxed as
            // objects.
            List<TestWeaponInventorySlot> weaponSlots = InventorySlots<TestWeaponInventorySlot>(root, "playerWeapon", slot => slot.EquipWeaponInspectorHandler,
                PlayerWeapon.Orb, PlayerWeapon.Weapon1, PlayerWeapon.Weapon2, PlayerWeapon.Weapon3, PlayerWeapon.Weapon4, PlayerWeapon.Weapon5, PlayerWeapon.Weapon6);
            List<TestTowerMaskInventorySlot> maskSlots = InventorySlots<TestTowerMaskInventorySlot>(root, "towerMask", slot => slot.EquipTowerMaskInspectorHandler,
                TowerMask.None, TowerMask.Mask1, TowerMask.Mask2, TowerMask.Mask3, TowerMask.Mask4, TowerMask.Mask5, TowerMask.Mask6);

            // Skip(1) leaves the six numbered slots, and the unequip slot at index 0 is stored in
            // its own field.
            EngineLoop.SetSerializedField(inventory, "weaponSlots", weaponSlots.Skip(1).ToList());
            EngineLoop.SetSerializedField(inventory, "unequipWeaponSlot", weaponSlots[0]);
            EngineLoop.SetSerializedField(inventory, "weaponsBarAnimator", AddSpriteAnimator(Child(root, "WeaponsBar"), true, "MaskSwordBar"));
            EngineLoop.SetSerializedField(inventory, "currentEquippedWeapon", UiChild<Image>(root, "EquippedWeapon"));
            EngineLoop.SetSerializedField(inventory, "unequipWeaponIcon", BlankSprite("UnequipWeapon"));
            // SpritePairs builds one pair for every PlayerWeapon value, including Orb, with blank
            // sprites such as "Weapon1Icon".
            EngineLoop.SetSerializedField(inventory, "playerWeaponSprites", SpritePairs<PlayerWeapon>("PairPlayerWeaponSprite", "Icon"));
            EngineLoop.SetSerializedField(inventory, "maskSlots", maskSlots.Skip(1).ToList());
            EngineLoop.SetSerializedField(inventory, "unequipMaskSlot", maskSlots[0]);
            EngineLoop.SetSerializedField(inventory, "masksBarAnimator", AddSpriteAnimator(Child(root, "MasksBar"), true, "MaskSwordBar"));
            EngineLoop.SetSerializedField(inventory, "currentEquippedMask", UiChild<Image>(root, "EquippedMask"));
            EngineLoop.SetSerializedField(inventory, "unequipMaskIcon", BlankSprite("UnequipMask"));
            EngineLoop.SetSerializedField(inventory, "maskAvatar", UiChild<Image>(root, "MaskAvatar"));
            EngineLoop.SetSerializedField(inventory, "mugshotFlashAnimator", AddSpriteAnimator(Child(root, "MugshotFlash"), true, "MugshotFlash"));
            EngineLoop.SetSerializedField(inventory, "towerMasksSprites", SpritePairs<TowerMask>("PairTowerMasksSprite", "Icon"));
            // Masks get two sprite lists from the same pair type: icons (e.g. "Mask1Icon") and
            // avatars (e.g. "Mask1Avatar").
            EngineLoop.SetSerializedField(inventory, "towerMasksAvatarSprites", SpritePairs<TowerMask>("PairTowerMasksSprite", "Avatar"));
            // Each pass builds the field names for one tank, e.g. subTankA, subTankAEnergy,
            // subTankAEnergyFillMask and subTankAAnimator.
            foreach (string tank in new[] { "A", "B" })
            {
                EngineLoop.SetSerializedField(inventory, "subTank" + tank, UiChild<Image>(root, "SubTank" + tank));
                EngineLoop.SetSerializedField(inventory, "subTank" + tank + "Energy", Child(root, "SubTank" + tank + "Energy"));
                EngineLoop.SetSerializedField(inventory, "subTank" + tank + "EnergyFillMask", UiChild<Image>(root, "SubTank" + tank + "EnergyFill"));
                // The get animator is given two animations, "ETankGetIn" and "ETankGetOut".
                EngineLoop.SetSerializedField(inventory, "subTank" + tank + "Animator", AddSpriteAnimator(Child(root, "SubTank" + tank + "Get"), true, "ETankGetIn", "ETankGetOut"));
            }
            EngineLoop.SetSerializedField(inventory, "subTankAnimationTime", 1f);
            // Each sub tank's maximum energy is set to 12.
            EngineLoop.SetSerializedField(inventory, "subTankMaxEnergy", 12);
            EngineLoop.SetSerializedField(inventory, "showSlotTime", 0.05f);
            EngineLoop.SetSerializedField(inventory, "hideSlotTime", 0.05f);
            // Index 1 is the Weapon1 slot, which is also the first entry of the weaponSlots list
            // above. Focus therefore starts on the first numbered slot, not on the unequip slot.
            EngineLoop.SetSerializedField(inventory, "startingWeaponNavigationFocus", weaponSlots[1]);
            EngineLoop.SetSerializedField(inventory, "startingMaskNavigationFocus", maskSlots[1]);
            return inventory;
        }

        /// <summary>A row of slots linked left and right, each holding its item (set in the field of the given name) and pressed into equipping it.</summary>
        private static List<TSlot> InventorySlots<TSlot>(GameObject parent, string itemField, Func<TSlot, UnityAction> equip, params object[] items)
            where TSlot : TestInventorySlot
        {
            // With no items the list comes back empty. The callers above pass seven items each, so
            // indices 0 and 1 exist.
            var slots = new List<TSlot>();
            foreach (object item in items)
            {
                // The item's ToString names the child and its sprites; for an enum this is the
                // value's name, e.g. PlayerWeapon.Weapon1 gives "Weapon1Slot" and
                // "Weapon1Missing".
                Image image = UiChild<Image>(parent, item + "Slot");
                var slot = image.gameObject.AddComponent<TSlot>();
                EngineLoop.SetSerializedField(slot, "image", image);
                EngineLoop.SetSerializedField(slot, "missingItem", BlankSprite(item + "Missing"));
                EngineLoop.SetSerializedField(slot, "obtainedItem", BlankSprite(item + "Obtained"));
                EngineLoop.SetSerializedField(slot, "missingItemCursor", BlankSprite(item + "MissingCursor"));
                EngineLoop.SetSerializedField(slot, "obtainedItemCursor", BlankSprite(item + "ObtainedCursor"));
                // The item is stored as a boxed value in the field named by itemField, so that
                // field's type must accept it.
                EngineLoop.SetSerializedField(slot, itemField, item);
                // equip picks this slot's own handler, so each slot's press event calls the equip
                // method on itself.
                UnityEventTools.AddPersistentListener(slot.OnPressed, equip(slot));
                // Each new slot is linked both ways to the one before it. The first slot has no
                // left neighbour, the last has no right one, and the row does not wrap.
                if (slots.Count > 0)
                {
                    slots[slots.Count - 1].RightNavigationWidget = slot;
                    slot.LeftNavigationWidget = slots[slots.Count - 1];
                }
                slots.Add(slot);
            }
            return slots;
        }

        /// <summary>The inventory's sprite of each item, in the widget's private pair type.</summary>
        private static List<object> SpritePairs<TItem>(string pairTypeName, string spriteKind) where TItem : Enum
        {
            // If no non-public nested type has this name, pairType is null and CreateInstance
            // below throws.
            Type pairType = typeof(TestInventoryWidget).GetNestedType(pairTypeName, BindingFlags.NonPublic);
            // Enum.GetValues returns the values sorted by their numeric value. Activator needs a
            // public constructor on the pair type that takes the item and a sprite; the sprite is
            // named from the item plus the kind, e.g. "Mask1Avatar".
            return Enum.GetValues(typeof(TItem)).Cast<TItem>().Select(item => Activator.CreateInstance(pairType, item, BlankSprite(item + spriteKind))).ToList();
        }
    }
}
