using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KosanAdam.Tests
{
    // A fresh start of the player with its own PlayerPrefs file; Restart keeps that file, as a new start of the program would.
    public sealed class Game
    {
        /// <summary>
        /// Each Game gets its own file, so tests never read each other's saved choices, records or
        /// tutorial state.
        /// </summary>
        readonly string prefs = Path.Combine(Path.GetTempPath(), "kosanadam-tests-" + Guid.NewGuid().ToString("N") + ".json");
        readonly RuntimePlatform platform;
        readonly string web;
        public KosanAdam.Player.Player Player { get; private set; }

        // The device's language is left unknown, so SİSTEM shows the game's own Turkish on any machine.
        public Game(string savedPrefs = null, RuntimePlatform platform = RuntimePlatform.LinuxPlayer, string web = null)
        {
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            if (savedPrefs != null) File.WriteAllText(prefs, savedPrefs);
            this.platform = platform; this.web = web;
            Player = new KosanAdam.Player.Player(prefs, platform, web);
        }
        // A player who finished the first-run tutorial before.
        public static Game Returning(RuntimePlatform platform = RuntimePlatform.LinuxPlayer, string web = null) => new Game("{\"KosanAdam.KA10.TutorialDone\":1}", platform, web);
        /// <summary>
        /// The old player is quit before a new one opens the same prefs file, so only one player
        /// uses it at a time.
        /// </summary>
        public Game Restart() { Player.Run("quit"); Player = new KosanAdam.Player.Player(prefs, platform, web); return this; }
        public Game Do(params string[] commands) { foreach (string c in commands) Player.Run(c); return this; }
        /// <summary>
        /// Lines that were logged before the commands are skipped, so only this call's output is
        /// returned.
        /// </summary>
        public string[] Output(params string[] commands) { int from = Engine.Lines.Count; Do(commands); return Engine.Lines.Skip(from).ToArray(); }
        /// <summary>
        /// Trimmed so tests can match whole labels regardless of layout padding.
        /// </summary>
        public string[] Screen() { int from = Engine.Lines.Count; Player.Run("screen"); return Engine.Lines.Skip(from).Select(l => l.Trim()).ToArray(); }
    }
}
