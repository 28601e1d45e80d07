/*
 * Plays long runs with the Runner bot, which steps frame by frame and dodges by changing lanes,
 * jumping and sliding. One test checks when the level changes, that waves come faster late in the
 * run, that obstacles are removed behind the player and that the HUD counts agree. The other test
 * steers into the lane of an approaching tram and expects the run to end.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace KosanAdam.Tests
{
    // The street of a long run: what comes, how fast it comes, what the HUD counts.
    public class StreetTests
    {
        [Fact]
        public void AHundredSecondRunClimbsTwoLevelsWithCloserWavesAndTheHudAgrees()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 1");
            var runner = new Runner(game);
            var manager = Object.FindFirstObjectByType<GameManager>();
            var director = Object.FindFirstObjectByType<KosanAdamV09ObstacleDirector>();
            var energy = Object.FindFirstObjectByType<KosanAdamV08EnergySystem>();
            // Counts obstacles passed while the bot plays the given seconds; Run stops early if
            // the run ends.
            int Waves(float seconds) { int before = energy.PassedObstacles; runner.Run(seconds); return energy.PassedObstacles - before; }

            int early = Waves(30f);
            Waves(13f);
            // After 30 + 13 = 43 s, the director is still on level 1; after 4 more seconds (47 s),
            // it must be on level 2, and on level 3 by 100 s.
            Assert.Equal(1, director.Level);
            Waves(4f);
            Assert.Equal(2, director.Level);
            Waves(28f);
            int late = Waves(25f);
            Assert.True(manager.IsRunning);
            Assert.Equal(3, director.Level);
            // Compares rates, not counts: late/25 must exceed 1.1 × early/30; for example, 20
            // early waves need late × 30 > 550, so 19 or more in the last 25 s.
            Assert.True(late * 30f > early * 25f * 1.1f, early + " passed in the first 30 s, " + late + " in the last 25 s");
            // Passed obstacles must be removed before their z falls below -46.
            Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("Obstacle"), o => o.transform.position.z < -46f);
            Assert.True(energy.PassedObstacles > 50 && energy.Energy > 0);

            string[] hud = game.Screen();
            var coins = Object.FindFirstObjectByType<KosanAdamV085CoinSystem>();
            // The score is shown with N0 grouping in the language's culture.
            Assert.Contains(manager.CurrentScore.ToString("N0", RA100Language.Culture), hud);
            Assert.Contains("ALTIN  " + coins.PickedCount, hud);
            Assert.Contains("ENGEL  " + energy.PassedObstacles, hud);
            Assert.Contains(hud, l => l.StartsWith("SEVİYE 3"));
        }

        [Fact]
        public void ATramInTheRunnersLaneEndsTheRun()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 1");
            var runner = new Runner(game);
            var manager = Object.FindFirstObjectByType<GameManager>();
            Transform player = manager.player.transform;
            while (manager.IsRunning && (KosanAdamV0942jTramHit.ActiveTramCount == 0 || KosanAdamV0942jTramHit.GetActiveTram(0).transform.position.z - player.position.z > 14f)) runner.Run(0.1f);
            Transform tram = KosanAdamV0942jTramHit.GetActiveTram(0).transform;
            // At most two taps toward the tram, stopping once the player is within 1 m of its x.
            for (int i = 0; i < 2 && Mathf.Abs(player.position.x - tram.position.x) > 1f; i++) game.Do(player.position.x > tram.position.x ? "tap left" : "tap right");
            game.Do("wait 8");
            Assert.False(manager.IsRunning);
            // When the run stopped, the tram must be less than 2.6 m ahead of the player.
            Assert.True(tram.position.z - player.position.z < 2.6f);
        }
    }
}
