/*
 * Checks the settings panel through clicks: the music slider, its mute toggle and how both persist
 * across Restart. It checks each graphics choice and what it applies, and switching to English and
 * back with the system choice. It also checks the info link and the exit question.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Volume of the persistent background-music source, the value that the slider and toggle
        /// must drive.
        /// </summary>
        static float MusicVolume => GameObject.Find("KosanAdam_Kizim_BackgroundMusic_Persistent").GetComponent<AudioSource>().volume;

        [Fact]
        public void TheMusicLevelIsSetMutedRestoredAndKept()
        {
            var game = new Game().Do("wait 2", "click OpenSettings", "set MusicSlider 0.3");
            Assert.Contains("30%", game.Screen());
            Assert.Equal(0.3f, MusicVolume, 3);
            game.Do("click Toggle");
            Assert.Contains("KAPALI", game.Screen());
            Assert.Equal(0f, MusicVolume);
            // Unmuting and then restarting must bring back 30%, so the level is kept in the prefs
            // file that Restart reuses.
            game.Do("click Toggle", "click TAMAM").Restart().Do("wait 2", "click OpenSettings");
            Assert.Contains("30%", game.Screen());
            Assert.Equal(0.3f, MusicVolume, 3);
        }

        [Fact]
        public void EachGraphicsChoiceAppliesItsTierScaleAndFrameRate()
        {
            var game = new Game().Do("wait 2");
            // Each tuple names the label to click and the quality tier, URP render scale and
            // target frame rate it must leave.
            var choices = new (string label, int tier, float scale, int fps)[] { ("PERFORMANS", 1, .75f, 30), ("DENGELİ", 2, .85f, 60), ("YÜKSEK KALİTE", 3, 1f, 60) };
            foreach (var c in choices)
            {
                // The error count is taken before each choice, so a switch that logs an error
                // fails in its own round.
                int errors = Engine.Errors;
                game.Do("click OpenSettings", "click GRAFİK", "click " + c.label, "click TAMAM");
                Assert.Equal(c.tier, RA910Quality.ActiveTier);
                Assert.Equal(c.scale, ((UniversalRenderPipelineAsset)QualitySettings.renderPipeline).renderScale);
                Assert.Equal(c.fps, Application.targetFrameRate);
                Assert.Equal(errors, Engine.Errors);
            }
            // No log line tagged [RC2] may appear during any of the switches.
            Assert.DoesNotContain(Engine.Lines, l => l.Contains("[RC2]"));
        }

        [Fact]
        public void EnglishReachesTheMenuHudAndResultAndSystemTurnsItBack()
        {
            var game = Game.Returning().Do("wait 2", "click OpenSettings", "click DİL", "click English", "click OK");
            Assert.Contains("PLAY", game.Screen());
            game.Do("click PLAY", "wait 3");
            Assert.Contains(game.Screen(), l => l.StartsWith("COINS"));
            game.Do("wait 12");
            Assert.Contains("GAME OVER", game.Screen());
            // Once SYSTEM is picked, the labels are Turkish again because Game sets an invariant
            // UI culture, so the confirm button is clicked as TAMAM.
            game.Do("click SETTINGS", "click LANGUAGE", "click SYSTEM", "click TAMAM");
            Assert.Contains("OYUN BİTTİ", game.Screen());
        }

        [Fact]
        public void AnInfoLinkOpensItsAddress()
        {
            var game = new Game().Do("wait 2", "click OpenSettings", "click BİLGİ");
            // The link click logs the address it opens, so the address is read from that output.
            Assert.Contains("URL: https://game-site.example/support/", game.Output("click Destek"));
        }

        [Fact]
        public void ExitAsksFirstAndEndsTheProgramOnYes()
        {
            var game = new Game().Do("wait 2", "click ÇIKIŞ", "click HAYIR");
            Assert.DoesNotContain("OYUNDAN ÇIKIŞ", game.Screen());
            // HAYIR closes the question without ending the program.
            Assert.False(game.Player.Quit);
            game.Do("click ÇIKIŞ", "click EVET");
            Assert.True(game.Player.Quit);
        }
    }
}
