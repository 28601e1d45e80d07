/*
 * Checks that an obstacle's motion follows scaled game time: at speed -10 it covers about 10 m of
 * z per second, stands still while the time scale is zero, and is destroyed within four more
 * seconds.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class FrameLoopTests
    {
        [Fact]
        public void ObstacleMovesWithGameTimeAndIsRemovedBehindThePlayer()
        {
            var game = new Game();
            var go = new GameObject("Hazard");
            var obstacle = go.AddComponent<Obstacle>();
            obstacle.speed = -10f;
            game.Do("wait 1");
            Assert.InRange(go.transform.position.z, -10.5f, -9.5f);
            // With timeScale at zero, a one-second wait must leave z where it was, so the same
            // range is checked again; the scale is restored before the next wait.
            Time.timeScale = 0f;
            game.Do("wait 1");
            Assert.InRange(go.transform.position.z, -10.5f, -9.5f);
            Time.timeScale = 1f;
            game.Do("wait 4");
            Assert.True(go == null);
            Assert.Equal(0, Engine.Exceptions);
        }
    }
}
