/*
 * Follows a returning player from the title menu into a run. The menu shows the brand, the default
 * runner and the play button. The run scores and shows its score, and obstacles ahead move toward
 * the player without any exception.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheTitleMenuLeadsIntoARunThatScores()
        {
            var game = Game.Returning().Do("wait 2");
            string[] menu = game.Screen();
            Assert.Contains("KOŞAN ADAM", menu);
            Assert.Contains("TELDAVIO", menu);
            Assert.Contains("OYNA", menu);
            game.Do("click OYNA", "wait 5");
            var manager = Object.FindFirstObjectByType<GameManager>();
            Assert.True(manager.IsRunning);
            Assert.True(manager.CurrentScore > 0);
            Assert.Contains(manager.CurrentScore.ToString(), game.Screen());
            // An obstacle more than 10 m ahead must have a smaller z half a second later.
            GameObject ahead = GameObject.FindGameObjectsWithTag("Obstacle").First(o => o.transform.position.z > 10f);
            float z = ahead.transform.position.z;
            game.Do("wait 0.5");
            Assert.True(ahead.transform.position.z < z);
            Assert.Equal(0, Engine.Exceptions);
        }
    }
}
