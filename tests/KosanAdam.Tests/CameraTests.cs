/*
 * Reads the main camera's position to tell the side view from the runner view. It checks the view
 * that holding C or two touches give, a tutorial lesson keeping the side view off, and a slide's
 * slow-motion shot.
 */
using UnityEngine;
using Xunit;

namespace KosanAdam.Tests
{
    public class CameraTests
    {
        static Vector3 Camera => UnityEngine.Camera.main.transform.position;
        /// <summary>
        /// The runner view's camera sits at z = -6.5, so the z test alone rules it out. An x beyond
        /// 3 on either side means the camera has moved sideways.
        /// </summary>
        static bool SideView => Mathf.Abs(Camera.x) > 3f && Camera.z > -3f;
        static bool RunnerView => Camera == new Vector3(0f, 3.2f, -6.5f);

        [Fact]
        public void CHeldOrTwoFingersGiveTheSideViewAndLettingGoBringsTheRunnerViewBack()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 2", "hold c", "wait 0.5");
            Assert.True(SideView);
            game.Do("release c", "wait 0.6");
            Assert.True(RunnerView);
            game.Do("touch 2", "wait 0.6");
            Assert.True(SideView);
            game.Do("touch 0", "wait 0.6");
            Assert.True(RunnerView);
        }

        [Fact]
        public void ATutorialLessonKeepsTheSideViewOff()
        {
            // Built with no saved settings, unlike Game.Returning in the other tests, so C is held
            // while a tutorial lesson runs.
            new Game().Do("wait 2", "click OYNA", "wait 4", "hold c", "wait 1");
            Assert.True(RunnerView);
        }

        [Fact]
        public void ASlideTakesTheViewFromTheSideCameraInSlowMotionUntilItEnds()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 2", "hold c", "wait 0.5", "tap s", "wait 0.3");
            Assert.True(Camera.z > 2f && Mathf.Abs(Camera.x) < 1.5f);
            Assert.True(Time.timeScale < 0.5f);
            game.Do("wait 0.5");
            Assert.Equal(1f, Time.timeScale);
            game.Do("wait 0.3");
            Assert.True(SideView);
        }
    }
}
