// Stand-in for the Unity player: the console program. Reads commands from standard input until quit or end of input.
using System;
using System.IO;

namespace KosanAdam.Player
{
    static class Program
    {
        static void Main()
        {
            string prefs = Environment.GetEnvironmentVariable("KOSANADAM_PREFS")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "KosanAdam", "PlayerPrefs.json");
            // The platform played as (a RuntimePlatform name) and the folder the web answers from; unset, a Linux player with no network.
            var platform = Enum.TryParse(Environment.GetEnvironmentVariable("KOSANADAM_PLATFORM"), out UnityEngine.RuntimePlatform named) ? named : UnityEngine.RuntimePlatform.LinuxPlayer;
            var player = new Player(prefs, platform, Environment.GetEnvironmentVariable("KOSANADAM_WEB"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line.Trim());
                if (!player.Run(line)) return;
            }
            player.Run("quit");
        }
    }
}
