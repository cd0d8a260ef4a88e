using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObveRio.LinkedMask.Host
{
    /// <summary>
    /// The program's start: loads the game's first scene and runs the frame loop, printing the game's log
    /// and each scene shown, until the frame budget is spent or the game quits.
    /// Usage: LinkedMask.Host [frames] [scene]   (60 frames a second; default 1800; the start-up scene when no scene is named)
    /// A script of typed input can be given on the standard input (see InputScript), e.g.
    ///   printf 'wait 10\nSelect\n' | LinkedMask.Host 1500
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : 1800;

            InputScript input = new InputScript();
            if (Console.IsInputRedirected)
            {
                try
                {
                    input = InputScript.Read(Console.In);
                }
                catch (FormatException exception)
                {
                    Console.Error.WriteLine("Input script: " + exception.Message);
                    return 1;
                }
            }

            SceneManager.sceneLoaded += (scene, mode) =>
                Console.WriteLine($"== Scene '{scene.name}' shown at {Time.time:0.00}s");
            try
            {
                GameHost.Start(args.Length > 1 ? args[1] : GameHost.StartUpScene);
            }
            catch (ArgumentException exception)
            {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }

            for (int frame = 0; frame < frames && !EngineLoop.QuitRequested; frame++)
            {
                input.BeforeFrame();
                EngineLoop.Step();
            }
            Console.WriteLine($"== Stopped after {Time.frameCount} frames ({Time.time:0.00}s)");

            // As the player does when it closes: every object goes (the save manager stops its thread on destroy).
            EngineLoop.Reset();
            return 0;
        }
    }
}
