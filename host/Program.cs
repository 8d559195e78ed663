using System;
using System.Threading;
using StandIn;
using UnityEngine;

namespace Host
{
    /// <summary>Starts the client: builds the boot scene and drives the frame loop (the engine's part).</summary>
    public static class HostProgram
    {
        /// <summary>Runs until the app asks to quit, Ctrl+C, or the number of frames given as the first argument.</summary>
        public static void Main(string[] _args)
        {
            int frames = _args.Length > 0 ? int.Parse(_args[0]) : int.MaxValue;
            bool stop = false;
            Console.CancelKeyPress += (_s, _e) => { _e.Cancel = true; stop = true; };

            HostSettings settings = HostSettings.FromEnvironment();
            Console.WriteLine($"Host: backend {settings.backendHost}:{settings.userPort}, data folder {settings.dataFolder}");
            EngineLoop.Install();
            ClientScene.Boot(settings);
            for (int frame = 0; frame < frames && !stop && !Application.quitRequested; frame++)
            {
                EngineLoop.Step();
                Thread.Sleep(16);
            }
        }
    }
}
