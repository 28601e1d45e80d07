/*
 * Plays one run as a character saved as the choice but not listed first, using the game's click,
 * tap and wait commands. It checks that this character's own Animator goes from the menu pose to
 * running, a jump, a slide and, once the run ends, the hit state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class AnimationTests
    {
        [Fact]
        public void TheChosenRunnerPlaysMenuRunJumpSlideAndHit()
        {
            // Kedi is not the first character, so an animator picked before the choice would be another one's.
            var game = new Game("{\"KosanAdam.KA10.TutorialDone\":1,\"KosanAdam.V094.CharacterId\":\"kedi\"}").Do("wait 2");
            Assert.Equal("MenuRole", Describe.AnimatorState(GameObject.Find("KA0962_Selected").GetComponentInChildren<Animator>()));
            var manager = Object.FindFirstObjectByType<GameManager>();
            // Found by the character's child name under the player, so every later assert reads
            // this character's component and no other.
            var kedi = manager.player.transform.Find("KA_Character_kedi").GetComponent<Animator>();
            game.Do("click OYNA", "wait 2");
            Assert.Equal("Run", Describe.AnimatorState(kedi));
            Assert.Equal(true, Describe.AnimatorParameter(kedi, "StartRun"));
            game.Do("tap space", "wait 0.2");
            Assert.Equal("RunningJump", Describe.AnimatorState(kedi));
            game.Do("wait 1.5");
            Assert.Equal("Run", Describe.AnimatorState(kedi));
            game.Do("tap down", "wait 0.2");
            Assert.Equal("Underpass", Describe.AnimatorState(kedi));
            // Waits a second at a time, at most 60 times, and stops once the run ends, so a run
            // that never ends fails the next assert instead of hanging.
            for (int i = 0; i < 60 && manager.IsRunning; i++) game.Do("wait 1");
            Assert.False(manager.IsRunning);
            Assert.Equal("Hit", Describe.AnimatorState(kedi));
            Assert.Equal(0, Engine.Exceptions);
        }
    }
}
