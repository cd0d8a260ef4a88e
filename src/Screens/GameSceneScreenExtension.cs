/*
 * Turns a (Stage, StageSection) pair into the GameSceneScreen that SceneScreensManager then
 * resolves to a scene name. A nested switch does this: the outer switch picks the stage and the
 * inner one picks the section within it. Only the pairs listed here are valid. Any other pair, and
 * any stage not listed, throws ArgumentOutOfRangeException. So a section set in a scene's
 * inspector must exist for the stage it is used with, or the failure shows up only when that
 * transition runs.
 */
using System;
using ObveRio.LinkedMask.Test;
using ObveRio.Creator.Screens;

namespace ObveRio.LinkedMask.Screens
{
    public static class GameSceneScreenExtension
    {
        /// <summary>
        /// A pure lookup with no state: the same inputs always give the same screen or the same
        /// exception. A new screen needs a case here and also a row in SceneScreenData; otherwise
        /// the later name lookup in SceneScreensManager throws even though this method succeeds.
        /// </summary>
        public static GameSceneScreen GetGameSceneScreen(Stage stage, StageSection stageSection)
        {
            switch (stage)
            {
                // Intro accepts only Start. For example, (Intro, Entrance) falls to the inner
                // default and throws.
                case Stage.Intro:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.IntroStartScreen;
                        default:
                            // The exception names stageSection, so a failure here points at the
                            // section, even though it is the pair as a whole that has no screen.
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Tower1 through Tower6 each accept the same twelve sections, Start through
                // LastCorridor. Each section maps to the screen carrying that tower's prefix.
                case Stage.Tower1:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower1StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower1EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower1PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower1IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower1KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower1SwordScreen;
                        // Hand is the section ScreenChange checks for a defeated boss. Whichever
                        // section it then picks is still resolved here against the current stage,
                        // so that section must be listed for the same tower.
                        case StageSection.Hand:
                            return GameSceneScreen.Tower1HandScreen;
                        // BossMusical and BossKaizo are separate sections with separate screens in
                        // every tower.
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower1BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower1BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower1EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower1LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower1LastCorridorScreen;
                        // A section that is not listed lands here and throws at run time. A C#
                        // switch on an enum does not have to cover every value, so the compiler
                        // does not flag a missing case.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Tower2 uses exactly the same section list as Tower1; only the returned screen
                // values differ.
                case Stage.Tower2:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower2StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower2EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower2PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower2IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower2KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower2SwordScreen;
                        case StageSection.Hand:
                            return GameSceneScreen.Tower2HandScreen;
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower2BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower2BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower2EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower2LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower2LastCorridorScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Same twelve-section pattern. For example, (Tower3, Puzzle) returns
                // Tower3PuzzleScreen.
                case Stage.Tower3:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower3StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower3EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower3PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower3IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower3KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower3SwordScreen;
                        case StageSection.Hand:
                            return GameSceneScreen.Tower3HandScreen;
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower3BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower3BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower3EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower3LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower3LastCorridorScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Same pattern again. For example, (Tower4, Learn) returns Tower4LearnScreen,
                // while (Tower4, Start) returns Tower4StartScreen.
                case Stage.Tower4:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower4StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower4EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower4PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower4IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower4KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower4SwordScreen;
                        case StageSection.Hand:
                            return GameSceneScreen.Tower4HandScreen;
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower4BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower4BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower4EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower4LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower4LastCorridorScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Tower5 follows the same mapping; any section outside the twelve throws in the
                // inner default.
                case Stage.Tower5:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower5StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower5EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower5PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower5IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower5KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower5SwordScreen;
                        case StageSection.Hand:
                            return GameSceneScreen.Tower5HandScreen;
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower5BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower5BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower5EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower5LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower5LastCorridorScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Tower6 is the last tower stage listed and keeps the same twelve sections.
                case Stage.Tower6:
                    switch (stageSection)
                    {
                        case StageSection.Start:
                            return GameSceneScreen.Tower6StartScreen;
                        case StageSection.Entrance:
                            return GameSceneScreen.Tower6EntranceScreen;
                        case StageSection.Puzzle:
                            return GameSceneScreen.Tower6PuzzleScreen;
                        case StageSection.Isolated:
                            return GameSceneScreen.Tower6IsolatedScreen;
                        case StageSection.Kaizo:
                            return GameSceneScreen.Tower6KaizoScreen;
                        case StageSection.Sword:
                            return GameSceneScreen.Tower6SwordScreen;
                        case StageSection.Hand:
                            return GameSceneScreen.Tower6HandScreen;
                        case StageSection.BossMusical:
                            return GameSceneScreen.Tower6BossMusicalScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Tower6BossKaizoScreen;
                        case StageSection.EmptyThrone:
                            return GameSceneScreen.Tower6EmptyThroneScreen;
                        case StageSection.Learn:
                            return GameSceneScreen.Tower6LearnScreen;
                        case StageSection.LastCorridor:
                            return GameSceneScreen.Tower6LastCorridorScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Castle stages accept only two sections each. Castle1 and Castle2 take Kaizo and
                // BossKaizo, so (Castle1, Start) throws.
                case Stage.Castle1:
                    switch (stageSection)
                    {
                        case StageSection.Kaizo:
                            return GameSceneScreen.Castle1KaizoScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Castle1BossKaizoScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                case Stage.Castle2:
                    switch (stageSection)
                    {
                        case StageSection.Kaizo:
                            return GameSceneScreen.Castle2KaizoScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Castle2BossKaizoScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Castle3 differs from the other castles: it takes Isolated instead of Kaizo. So
                // (Castle3, Kaizo) throws, while (Castle1, Kaizo) returns Castle1KaizoScreen.
                case Stage.Castle3:
                    switch (stageSection)
                    {
                        case StageSection.Isolated:
                            return GameSceneScreen.Castle3IsolatedScreen;
                        case StageSection.BossKaizo:
                            return GameSceneScreen.Castle3BossKaizoScreen;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(stageSection), stageSection, null);
                    }
                // Stage values not listed above reach this default; the exception then names stage
                // rather than stageSection.
                default:
                    throw new ArgumentOutOfRangeException(nameof(stage), stage, null);
            }
        }
    }
}
