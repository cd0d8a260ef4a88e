using System.Collections.Generic;
using System.Linq;
using ObveRio.Creator;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.Events;
using static ObveRio.LinkedMask.Host.Placeholders;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The blocks and switches of the levels: electrical lines and their stomp buttons, kaizo (hidden) blocks, blinking
    /// blocks, on/off blocks and their switches, the button wick and the propeller, and the kaizo block, on/off and
    /// electrical line sandbox scenes. Areas are in pixels.
    /// </summary>
    public static partial class GameHost
    {
        public const string TestKaizoBlockScene = "TestKaizoBlockScreen";
        public const string TestOnOffScene = "TestOnOffScreen";
        public const string TestElectricalLineScene = "TestElectricalLineScreen";

        static partial void RegisterBlockScenes()
        {
            RegisterScene(TestKaizoBlockScene, BuildTestKaizoBlockScene);
            RegisterScene(TestOnOffScene, BuildTestOnOffScene);
            RegisterScene(TestElectricalLineScene, BuildTestElectricalLineScene);
        }

        //**************************************************
        // SANDBOX SCENES
        //**************************************************

        // A kaizo block hidden a jump above the floor to the right of the start.
        private static void BuildTestKaizoBlockScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestKaizoBlockScreenEngine>(SandboxRoomArea);
            EngineLoop.SetSerializedField(sandbox.Engine, "mainCamera", sandbox.Camera);
            EngineLoop.SetSerializedField(sandbox.Engine, "kaizoBlocks", new List<TestKaizoBlock> { AddKaizoBlock(sandbox.GameArea, "KaizoBlock", new Rect(40, 40, 16, 16)) });
        }

        // An "on" wall to the right of the start and an "off" block over the start, both switched by the switch block above
        // the start; a checkpoint around the start.
        private static void BuildTestOnOffScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestOnOffScreenEngine>(SandboxRoomArea);
            var scene = new StageSectionScene { GameArea = sandbox.GameArea, CheckpointAreas = new List<CheckpointArea>() };
            AddCheckpoint(scene, "Checkpoint", new Rect(-48, 0, 64, 32), new Vector2Int(-32, 0), 0,
                AddCameraZone(sandbox.GameArea, sandbox.Camera, "CameraBoundaries", SandboxRoomArea));

            EngineLoop.SetSerializedField(sandbox.Engine, "mainCamera", sandbox.Camera);
            EngineLoop.SetSerializedField(sandbox.Engine, "checkpointController", AddCheckpointController(sandbox.Engine.gameObject, scene));
            EngineLoop.SetSerializedField(sandbox.Engine, "onOffBlockController", AddOnOffBlocks(sandbox.GameArea, new[] { new Rect(-8, 40, 16, 16) },
                new[] { new Rect(64, 0, 16, 64) }, new[] { new Rect(96, 40, 32, 16) }));
        }

        // An electrical line standing on the floor to the right of the start: the engine does not start it, so it stays on.
        private static void BuildTestElectricalLineScene()
        {
            PlayerSandbox sandbox = BuildPlayerSandbox<TestElectricalLineScreenEngine>(SandboxRoomArea);
            AddElectricalLine(sandbox.GameArea, "ElectricalLine", new Rect(64, 0, 16, 64), 0f);
        }

        //**************************************************
        // ELECTRICAL LINES AND THEIR BUTTONS
        //**************************************************

        /// <summary>
        /// An electrical line over the area, a unit every 16 pixels along its length and an end at each side: while on it
        /// kills the player at a touch; with an intermittent time (seconds) it turns itself off and on that often.
        /// </summary>
        public static TestElectricalLine AddElectricalLine(GameObject parent, string name, Rect area, float intermittentTime)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, name, TriggerLayer, area, true);
            bool isVertical = area.height > area.width;
            int units = (int)(isVertical ? area.height : area.width) / PixelsPerUnit;
            Vector2 start = isVertical ? new Vector2(area.center.x, area.yMin) : new Vector2(area.xMin, area.center.y);
            Vector2 step = isVertical ? new Vector2(0, PixelsPerUnit) : new Vector2(PixelsPerUnit, 0);
            List<SpriteAnimator> line = Enumerable.Range(0, units).Select(index =>
            {
                SpriteAnimator unit = AddSpriteAnimator(Child(box.gameObject, "Unit" + index), false, "On", "Off");
                Vector2 middle = start + step * (index + 0.5f);
                unit.transform.position = PixelPosition((int)middle.x, (int)middle.y);
                return unit;
            }).ToList();
            Vector2 end = start + step * units;
            var startingEnd = Child<SpriteRenderer>(Point(box.gameObject, "StartingEnd", new Vector2Int((int)start.x, (int)start.y)).gameObject, "Graphics");
            var finishingEnd = Child<SpriteRenderer>(Point(box.gameObject, "FinishingEnd", new Vector2Int((int)end.x, (int)end.y)).gameObject, "Graphics");
            startingEnd.sprite = BlankSprite("ElectricalLineEnd");
            finishingEnd.sprite = BlankSprite("ElectricalLineEnd");

            var electricalLine = box.gameObject.AddComponent<TestElectricalLine>();
            EngineLoop.SetSerializedField(electricalLine, "detectForAttackLayerMask", 1 << PlayerLayer);
            EngineLoop.SetSerializedField(electricalLine, "intermittentTime", intermittentTime);
            EngineLoop.SetSerializedField(electricalLine, "line", line);
            EngineLoop.SetSerializedField(electricalLine, "startingEnd", startingEnd);
            EngineLoop.SetSerializedField(electricalLine, "finishingEnd", finishingEnd);
            EngineLoop.SetSerializedField(electricalLine, "audioPoint", box.transform);
            return electricalLine;
        }

        /// <summary>
        /// A 16 x 8 pixel button standing at position: stomping it presses it to 4 pixels high (its hitbox follows its
        /// "On" and "Off" frames) and toggles the lines; leaving it lets it up again.
        /// </summary>
        public static TestElectricalLineButton AddElectricalLineButton(GameObject parent, Vector2Int position, params TestElectricalLine[] lines)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, "ElectricalLineButton", InteractiveLayer, new Rect(position.x - 8, position.y, 16, 8), true);
            var button = box.gameObject.AddComponent<TestElectricalLineButton>();
            SpriteAnimator animator = AddSpriteAnimator(Child(box.gameObject, "Graphics"), false);
            var clips = ScriptableObject.CreateInstance<SpriteAnimationCollectionData>();
            EngineLoop.SetSerializedField(clips, "animations", new List<SpriteAnimationData>
            {
                new SpriteAnimationData("On", 0, 1, new List<SpriteData> { new SpriteData(0, BlankSprite("On_0"), FrameDuration), new SpriteData(1, BlankSprite("On_1"), FrameDuration) }),
                new SpriteAnimationData("Off", 2, 3, new List<SpriteData> { new SpriteData(2, BlankSprite("Off_0"), FrameDuration), new SpriteData(3, BlankSprite("Off_1"), FrameDuration) })
            });
            EngineLoop.SetSerializedField(animator, "spriteAnimationCollection", clips);
            // The hitbox of each frame, from its bottom-left pixel to its top-right one (the box's centre is 4 pixels up).
            var hitboxes = ScriptableObject.CreateInstance<EffectsAnimationCollectionData>();
            EngineLoop.SetSerializedField(hitboxes, "effects", Enumerable.Range(0, 4).Select(frame => new EffectData
            {
                id = frame,
                keyPositions = new List<Vector2> { PixelPosition(-8, -4), PixelPosition(8, frame < 2 ? 3 : -1) }
            }).ToList());

            EngineLoop.SetSerializedField(button, "effectAnimationCollection", hitboxes);
            EngineLoop.SetSerializedField(button, "buttonAnimator", animator);
            EngineLoop.SetSerializedField(button, "interactiveJumpableTrigger", box.gameObject.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(button, "buttonTrigger", TriggerZone(box.gameObject, "ButtonZone", new Rect(position.x - 8, position.y, 16, 32), 1 << PlayerLayer));
            EngineLoop.SetSerializedField(button, "boxCollider2D", box);
            EngineLoop.SetSerializedField(button, "linkedElectricalLines", lines.ToList());
            EngineLoop.SetSerializedField(button, "doorButtonAudioPoint", box.transform);
            return button;
        }

        //**************************************************
        // KAIZO BLOCKS
        //**************************************************

        /// <summary>
        /// A block hidden over the area: head-butting the spot reveals it, solid, with its effect, and pushes the player
        /// back down while the block shakes.
        /// </summary>
        public static TestKaizoBlock AddKaizoBlock(GameObject parent, string name, Rect area)
        {
            GameObject root = Child(parent, name);
            root.transform.position = PixelPosition((int)area.center.x, (int)area.center.y);
            root.AddComponent<PixelPerfectTransform>();
            var kaizoBlock = root.AddComponent<TestKaizoBlock>();
            GameObject hidden = PixelBox(root, "Hidden", InteractiveLayer, area, true).gameObject;
            GameObject block = AddTerrain(root, "Block", area).gameObject;

            EngineLoop.SetSerializedField(kaizoBlock, "blockInactive", hidden.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(kaizoBlock, "blockActive", block);
            EngineLoop.SetSerializedField(kaizoBlock, "blockAnimator", AddSpriteAnimator(Child(block, "Graphics"), false, "Idle"));
            EngineLoop.SetSerializedField(kaizoBlock, "blockActivatedAnimator", AddSpriteAnimator(Child(root, "Effect"), false, "KaizoEffect"));
            EngineLoop.SetSerializedField(kaizoBlock, "forceValue", 200f);
            EngineLoop.SetSerializedField(kaizoBlock, "forceTimer", 0.1f);
            EngineLoop.SetSerializedField(kaizoBlock, "hitAnimationCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
            EngineLoop.SetSerializedField(kaizoBlock, "hitAnimationDuration", 0.2f);
            EngineLoop.SetSerializedField(kaizoBlock, "hitAnimationOffset", 4f / PixelsPerUnit);
            EngineLoop.SetSerializedField(kaizoBlock, "audioPoint", root.transform);
            return kaizoBlock;
        }

        //**************************************************
        // BLINKING BLOCKS
        //**************************************************

        /// <summary>
        /// A solid block over the area that disappears and comes back: after turnOffTime seconds shown it vanishes, after
        /// turnOnTime seconds hidden it is back (a time of 0 waits for TurnOn / TurnOff instead).
        /// </summary>
        public static TestBlinkingBlocks AddBlinkingBlock(GameObject parent, string name, Rect area, bool startOn, float turnOnTime, float turnOffTime)
        {
            PixelPerfectBoxCollider2D box = AddTerrain(parent, name, area);
            var blinkingBlock = box.gameObject.AddComponent<TestBlinkingBlocks>();
            EngineLoop.SetSerializedField(blinkingBlock, "animator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "Idle", "Dissapear"));
            EngineLoop.SetSerializedField(blinkingBlock, "blockCollider", box);
            EngineLoop.SetSerializedField(blinkingBlock, "blockTrigger", new OptionalOnTrigger2DAction());
            EngineLoop.SetSerializedField(blinkingBlock, "startOn", startOn);
            EngineLoop.SetSerializedField(blinkingBlock, "turnOnTime", turnOnTime);
            EngineLoop.SetSerializedField(blinkingBlock, "turnOffTime", turnOffTime);
            return blinkingBlock;
        }

        //**************************************************
        // ON/OFF BLOCKS
        //**************************************************

        /// <summary>
        /// On/off blocks: switch blocks (solid, hit from below) that toggle the state, the "on" blocks there while it is on
        /// and the "off" blocks there while it is off. The controller goes under the parent, so checkpoints keep its state.
        /// </summary>
        public static OnOffBlockController AddOnOffBlocks(GameObject parent, Rect[] switches, Rect[] onBlocks, Rect[] offBlocks)
        {
            var controller = Child<OnOffBlockController>(parent, "OnOffBlocks");
            var switchTriggers = new List<InteractiveJumpableTrigger>();
            var switchAnimators = new List<SpriteAnimator>();
            foreach (Rect area in switches)
            {
                GameObject switchBlock = AddTerrain(controller.gameObject, "Switch", area).gameObject;
                switchTriggers.Add(PixelBox(switchBlock, "Hittable", InteractiveLayer, area, true).gameObject.AddComponent<InteractiveJumpableTrigger>());
                switchAnimators.Add(AddSpriteAnimator(Child(switchBlock, "Graphics"), false, "On", "Off"));
            }
            EngineLoop.SetSerializedField(controller, "switchTriggers", switchTriggers);
            EngineLoop.SetSerializedField(controller, "switchAnimators", switchAnimators);
            EngineLoop.SetSerializedField(controller, "onBlocks", onBlocks.Select(area => AddTerrain(controller.gameObject, "OnBlock", area).gameObject).ToList());
            EngineLoop.SetSerializedField(controller, "offBlocks", offBlocks.Select(area => AddTerrain(controller.gameObject, "OffBlock", area).gameObject).ToList());
            EngineLoop.SetSerializedField(controller, "forceValue", 200f);
            EngineLoop.SetSerializedField(controller, "forceTimer", 0.1f);
            EngineLoop.SetSerializedField(controller, "audioPoint", controller.transform);
            return controller;
        }

        //**************************************************
        // BUTTON WICK AND PROPELLER
        //**************************************************

        /// <summary>
        /// A 16 x 8 pixel button standing at position with its wick beside it: stomping the button burns the wick, and
        /// when the fire reaches the end onWickBurnt is called.
        /// </summary>
        public static TestButtonWick AddButtonWick(GameObject parent, Vector2Int position, UnityAction onWickBurnt)
        {
            PixelPerfectBoxCollider2D box = PixelBox(parent, "ButtonWick", InteractiveLayer, new Rect(position.x - 8, position.y, 16, 8), true);
            var buttonWick = box.gameObject.AddComponent<TestButtonWick>();
            var wickBurnt = new UnityEvent();
            wickBurnt.AddListener(onWickBurnt);
            EngineLoop.SetSerializedField(buttonWick, "buttonAnimator", AddSpriteAnimator(Child(box.gameObject, "Graphics"), false, "On", "Off"));
            EngineLoop.SetSerializedField(buttonWick, "buttonTrigger", box.gameObject.AddComponent<InteractiveJumpableTrigger>());
            EngineLoop.SetSerializedField(buttonWick, "wickAnimator", AddSpriteAnimator(Point(box.gameObject, "Wick", new Vector2Int(position.x + 16, position.y)).gameObject, false, "Burn"));
            EngineLoop.SetSerializedField(buttonWick, "audioPoint", box.transform);
            EngineLoop.SetSerializedField(buttonWick, "onWickBurnt", wickBurnt);
            return buttonWick;
        }

        /// <summary>A propeller at the bottom of the area whose air stream, the area, pushes the player in it upwards.</summary>
        public static TestPropeller AddPropeller(GameObject parent, string name, Rect stream)
        {
            OnTrigger2DAction trigger = TriggerZone(parent, name, stream, 1 << PlayerLayer);
            var propeller = trigger.gameObject.AddComponent<TestPropeller>();
            EngineLoop.SetSerializedField(propeller, "animator", AddSpriteAnimator(Point(trigger.gameObject, "Fan", new Vector2Int((int)stream.center.x, (int)stream.yMin)).gameObject, false, "Idle"));
            EngineLoop.SetSerializedField(propeller, "airStreamTrigger", trigger);
            EngineLoop.SetSerializedField(propeller, "pushDirection", Vector2.up);
            EngineLoop.SetSerializedField(propeller, "pushForce", 300f);
            EngineLoop.SetSerializedField(propeller, "pushForceTime", 0.1f);
            return propeller;
        }
    }
}
