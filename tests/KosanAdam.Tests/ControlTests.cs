/*
 * Starts each run through one helper that waits out the menu, clicks OYNA and grabs the runner and
 * the game manager. It then drives the run with taps, holds, swipes and touches. It checks lane
 * moves, jumps including a change of ground piece, slides, the turbo, a run ended by an obstacle,
 * and a longer run steered by the Runner helper.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace KosanAdam.Tests
{
    // The run's controls and collisions, through the player's keys and touches.
    public class ControlTests
    {
        static (Game game, PlayerController runner, GameManager manager) Run()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 1");
            return (game, Object.FindFirstObjectByType<PlayerController>(), Object.FindFirstObjectByType<GameManager>());
        }

        [Fact]
        public void LaneChangesMoveOneLaneAndStopAtTheEdges()
        {
            var (game, runner, _) = Run();
            game.Do("tap left", "wait 0.3");
            // Lanes sit 2 units apart: from the centre one tap left reaches -2, and a second tap
            // there leaves the runner at the edge. The last argument is the precision in decimal
            // places.
            Assert.Equal(-2f, runner.transform.position.x, 2);
            game.Do("tap left", "wait 0.3");
            Assert.Equal(-2f, runner.transform.position.x, 2);
            // From -2 the three taps right go to 0, then 2, and the third is lost at the right
            // edge.
            game.Do("tap right", "tap right", "tap right", "wait 0.5");
            Assert.Equal(2f, runner.transform.position.x, 2);
            game.Do("swipe left", "wait 0.3");
            Assert.Equal(0f, runner.transform.position.x, 2);
        }

        [Fact]
        public void AJumpLiftsTheRunnerWhoLandsAboutASecondLaterAndCanJumpAgain()
        {
            var (game, runner, _) = Run();
            game.Do("tap space", "wait 0.4");
            Assert.True(runner.transform.position.y > 1f);
            Assert.False(runner.IsGrounded);
            game.Do("wait 0.8");
            Assert.True(runner.IsGrounded);
            Assert.Equal(0f, runner.transform.position.y, 1);
            game.Do("touch", "wait 0.3");
            Assert.True(runner.transform.position.y > 1f);
            // Crossing onto the next ground piece: the old one ends while the new one already carries the runner.
            game.Do("wait 1");
            // The copy of the ground is made one frame before the old piece drops 5 units. The
            // runner stands on both for a frame and must stay grounded after the old one leaves.
            var ground = GameObject.Find("Ground");
            Object.Instantiate(ground);
            game.Do("frames 1");
            ground.transform.position += Vector3.down * 5f;
            game.Do("frames 1");
            Assert.True(runner.IsGrounded);
            game.Do("tap space", "wait 0.3");
            Assert.True(runner.transform.position.y > 1f);
        }

        [Fact]
        public void ASlideLowersTheBodyUntilReleasedOrItsTimeRunsOut()
        {
            var (game, runner, _) = Run();
            var body = runner.GetComponent<BoxCollider>();
            float standing = body.size.y;
            game.Do("hold down", "wait 0.7");
            Assert.True(runner.IsSliding);
            Assert.Equal(standing * runner.slidingBodyHeightRatio, body.size.y, 3);
            game.Do("release down", "frames 2");
            Assert.False(runner.IsSliding);
            Assert.Equal(standing, body.size.y, 3);
            // Held for 3 seconds, the slide ends on its own time while the key is still down;
            // releasing and swiping down then starts a new one.
            game.Do("hold down", "wait 3");
            Assert.False(runner.IsSliding);
            game.Do("release down", "swipe down");
            Assert.True(runner.IsSliding);
        }

        [Fact]
        public void TheTurboStartsOnlyWithFullEnergyAndSpeedsUpTheStreet()
        {
            var (game, _, _) = Run();
            var energy = Object.FindFirstObjectByType<KosanAdamV08EnergySystem>();
            // Neither a swipe nor a tap up starts the turbo before the energy is full.
            game.Do("swipe up", "tap up", "wait 0.5");
            Assert.False(energy.IsBoosting);
            float cruising = GameManager.WorldSpeedMultiplier;
            energy.KA10_FillEnergy(false);
            game.Do("swipe up", "wait 1");
            Assert.True(energy.IsBoosting);
            Assert.True(GameManager.WorldSpeedMultiplier > cruising + 0.2f);
        }

        [Fact]
        public void StandingInTheLaneOfAnObstacleEndsTheRunWithTheResultCard()
        {
            var (game, _, manager) = Run();
            game.Do("wait 8");
            Assert.False(manager.IsRunning);
            game.Do("wait 3");
            Assert.Contains("OYUN BİTTİ", game.Screen());
        }

        [Fact]
        public void JumpedHurdlesSlidGatesAndCollectedCoinsKeepTheRunGoingAndScore()
        {
            var (game, _, manager) = Run();
            var runner = new Runner(game);
            runner.Run(40f);
            var coins = Object.FindFirstObjectByType<KosanAdamV085CoinSystem>();
            Assert.True(manager.IsRunning);
            Assert.True(runner.Jumps > 0 && runner.Slides > 0 && coins.PickedCount > 0);
            // Picked coins alone give at least their count times the points of a normal coin, so
            // the score must reach that.
            Assert.True(manager.CurrentScore >= coins.PickedCount * coins.normalCoinPoints);
            // The HUD shows ALTIN, two spaces and the number of coins picked.
            Assert.Contains("ALTIN  " + coins.PickedCount, game.Screen());
        }
    }
}
