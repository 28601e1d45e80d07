/*
 * Checks the startup version gate on Android. Web writes a version manifest into a temporary
 * folder, and Game passes that folder to the player as its web source. Entry builds one manifest
 * entry per platform. A minimum of 1.0.1 blocks the run and offers the update address, while 1.0.0
 * lets it start. A manifest that breaks a rule is logged as invalid, and the start is allowed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class UpdateTests
    {
        static bool Running() => Object.FindFirstObjectByType<GameManager>().IsRunning;

        /// <summary>
        /// Builds one platform entry as JSON text; min and latest default to 1.0.1, and the URL
        /// defaults to an HTTPS address ending in the platform name.
        /// </summary>
        static string Entry(string platform, string min = "1.0.1", string latest = "1.0.1", string url = null) =>
            "{\"platform\":\"" + platform + "\",\"minSupportedVersion\":\"" + min + "\",\"latestVersion\":\"" + latest +
            "\",\"releaseId\":\"r1\",\"updateUrl\":\"" + (url ?? "https://updates.example/" + platform) + "\"}";
        /// <summary>
        /// The three non-Android entries; the tests prepend an Android entry to make four.
        /// </summary>
        static readonly string[] Others = { Entry("ios"), Entry("webgl"), Entry("windows") };

        // A web folder whose update server serves a manifest with these platform entries.
        static string Web(params string[] entries)
        {
            // A new folder on each call keeps the manifests of different games apart.
            string folder = Path.Combine(Path.GetTempPath(), "kosanadam-web-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "updates.example"));
            // The manifest is written as version.json under a subfolder named for the update host.
            File.WriteAllText(Path.Combine(folder, "updates.example", "version.json"), "{\"schemaVersion\":1,\"platforms\":[" + string.Join(",", entries) + "]}");
            return folder;
        }

        [Fact]
        public void AnAndroidStartBelowTheMinimumVersionAsksForTheUpdateInsteadOfARun()
        {
            var game = Game.Returning(RuntimePlatform.Android, Web(Others.Prepend(Entry("android")).ToArray())).Do("wait 2");
            Assert.Contains("GÜNCELLEME GEREKLİ", game.Screen());
            game.Do("click OYNA", "wait 3");
            Assert.False(Running());
            Assert.Contains("GÜNCELLEME GEREKLİ", game.Screen());
            // The update button logs the Android entry's address.
            Assert.Contains("URL: https://updates.example/android", game.Output("click GÜNCELLE"));

            // A minimum of 1.0.0, with latest still 1.0.1, lets the run start.
            Game.Returning(RuntimePlatform.Android, Web(Others.Prepend(Entry("android", "1.0.0")).ToArray())).Do("wait 2", "click OYNA", "wait 3");
            Assert.True(Running());
            Assert.Equal(0, Engine.Exceptions);
        }

        [Fact]
        public void AFaultyManifestIsRejectedAndTheStartAllowed()
        {
            // Each case pairs the expected detail with entries that break one rule: only three
            // entries, a repeated ios, a minimum of 1.0.2 above the latest 1.0.1, and an http
            // address.
            var faults = new (string detail, string[] entries)[]
            {
                ("Exactly four platform entries required", Others),
                ("Invalid or duplicate platform entry", new[] { Entry("android"), Entry("ios"), Entry("ios"), Entry("windows") }),
                ("Minimum exceeds latest: android", Others.Prepend(Entry("android", "1.0.2")).ToArray()),
                ("Invalid HTTPS updateUrl: android", Others.Prepend(Entry("android", url: "http://updates.example/android")).ToArray()),
            };
            foreach (var (detail, entries) in faults)
            {
                var game = Game.Returning(RuntimePlatform.Android, Web(entries));
                // The rejection and its detail must be logged within the first two seconds.
                Assert.Contains(game.Output("wait 2"), l => l.StartsWith("[RC5b STARTUP] Invalid manifest: allowed (" + detail + ")"));
                // Play stays allowed after each faulty manifest.
                Assert.True(GameManager.Rc5PlayAllowed);
            }
        }
    }
}
