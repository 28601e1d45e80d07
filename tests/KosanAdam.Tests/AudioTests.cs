/*
 * Checks sounds by scanning the game's printed output for lines that begin with "Sound: " and a
 * sound's name. It covers a full run with its end and a replay, a tram bell, muted effects beside
 * playing music, and silence while paused.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// The trailing space makes the name match whole: "jump" does not match a line for a longer
        /// name such as "jumpX".
        /// </summary>
        static bool Heard(string[] lines, string sound) => lines.Any(l => l.StartsWith("Sound: " + sound + " "));

        [Fact]
        public void ARunAndItsEndSoundOnceTheMusicIsHeardAndAReplayKeepsIt()
        {
            string[] lines = Game.Returning().Output("wait 2", "click OYNA", "wait 4", "tap space", "wait 1", "tap left", "wait 10", "click YENİDEN KOŞ", "wait 3");
            foreach (string sound in new[] { "jump", "land", "sidestep", "V086_AltinToplama", "collision", "Surprise_Oof_Soft", "Gold_Result_Chimes", "New_Record_Applause_Clear" })
                Assert.True(Heard(lines, sound), sound);
            // Exactly one line announces the music across the run and the replay, so replaying
            // does not start it again.
            Assert.Single(lines, l => l.StartsWith("Sound: Kizim "));
        }

        [Fact]
        public void ATramComingCloseRingsItsBell()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 1");
            var tram = new GameObject("Tram").AddComponent<KosanAdamV0942jTramHit>();
            tram.transform.position = Object.FindFirstObjectByType<GameManager>().player.transform.position + Vector3.forward * 30f;
            Assert.True(Heard(game.Output("wait 0.5"), "tramBell"));
        }

        [Fact]
        public void MutedEffectsLeaveTheMusicPlaying()
        {
            var game = Game.Returning().Do("wait 2", "click OpenSettings", "set EffectsSlider 0", "click TAMAM");
            // Once the effects slider is at zero, not one "Sound:" line may be printed during the
            // run.
            Assert.DoesNotContain(game.Output("click OYNA", "wait 2", "tap space", "wait 1"), l => l.StartsWith("Sound:"));
            var music = GameObject.Find("KosanAdam_Kizim_BackgroundMusic_Persistent").GetComponent<AudioSource>();
            Assert.True(music.isPlaying && music.volume > 0f);
        }

        [Fact]
        public void PauseSilencesEverythingUntilResume()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 2", "background", "foreground");
            // The line count taken before the call is compared after it, so a jump sound played
            // while paused must add no output line.
            int printed = Engine.Lines.Count;
            Object.FindFirstObjectByType<KosanAdamV087Audio>().PlayJump();
            Assert.Equal(printed, Engine.Lines.Count);
            Assert.True(Heard(game.Output("click DEVAM ET", "tap space"), "jump"));
        }
    }
}
