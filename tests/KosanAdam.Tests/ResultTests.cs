/*
 * Drives runs to their end and checks the result card, the best score kept across restarts, and
 * the three card buttons that reload the scene. Also checks pausing when the app goes to the
 * background. Card reads the score, passed obstacles and best score from the three screen lines
 * after PUANIN. GameManager is looked up anew on each use because a reload destroys the old one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace KosanAdam.Tests
{
    public class ResultTests
    {
        // A run left to its first obstacle, up to the result card.
        static Game Ended(Game game) => game.Do("wait 2", "click OYNA", "wait 12");
        /// <summary>
        /// Found anew on each use, since replaying and going to the main menu replace the manager.
        /// </summary>
        static GameManager Manager => UnityEngine.Object.FindFirstObjectByType<GameManager>();
        // The card's score, GEÇİLEN ENGEL and EN İYİ PUAN values, as shown under PUANIN.
        static string[] Card(string[] screen) => screen.SkipWhile(l => l != "PUANIN").Skip(1).Take(3).ToArray();

        [Fact]
        public void ARunThatEndsShowsItsResultWithANewRecord()
        {
            // A single left tap changes lane once, and the later check needs PickedCount above
            // zero; the 25-second wait leaves time for the run to end.
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 5", "tap left", "wait 25");
            var coins = Manager.GetComponent<KosanAdamV085CoinSystem>();
            Assert.True(coins.PickedCount > 0);
            string score = Manager.CurrentScore.ToString();
            string[] screen = game.Screen();
            Assert.Contains("OYUN BİTTİ", screen);
            Assert.Contains("YENİ REKOR!", screen);
            // On a first record, the best score equals this run's score, so the card reads score,
            // passed obstacles, score.
            Assert.Equal(new[] { score, Manager.GetComponent<KosanAdamV08EnergySystem>().PassedObstacles.ToString(), score }, Card(screen));
            Assert.Contains("TOPLANAN ALTIN  " + coins.PickedCount, screen);
            Assert.Equal(0, Engine.Exceptions);
        }

        [Fact]
        public void TheBestScoreOutlivesTheProgramAndIsNoNewRecordWhenOnlyMatched()
        {
            var game = Ended(Game.Returning());
            string best = Manager.CurrentScore.ToString();
            // The same commands after Restart must give the saved best again, so the best is only
            // matched and no new record may be announced.
            string[] screen = Ended(game.Restart()).Screen();
            Assert.Equal(best, Card(screen)[2]);
            Assert.DoesNotContain("YENİ REKOR!", screen);
        }

        [Fact]
        public void ReplayReloadsAndStartsANewRunByItself()
        {
            var game = Ended(Game.Returning());
            GameManager old = Manager;
            game.Do("click YENİDEN KOŞ", "wait 4");
            // A destroyed Unity object compares equal to null, which shows the scene was reloaded.
            Assert.True(old == null);
            Assert.True(Manager.IsRunning);
            Assert.DoesNotContain("OYUN BİTTİ", game.Screen());
        }

        [Fact]
        public void MainMenuReloadsToTheTitleMenu()
        {
            var game = Ended(Game.Returning());
            GameManager old = Manager;
            game.Do("click ANA MENÜ", "wait 4");
            Assert.True(old == null);
            Assert.False(Manager.IsRunning);
            Assert.Contains("OYNA", game.Screen());
        }

        [Fact]
        public void LearnTheGameReloadsIntoTheTutorial()
        {
            var game = Ended(Game.Returning()).Do("click OYUNU ÖĞREN", "wait 3");
            // The tutorial's intro line shows first; four seconds later, the first of six steps is
            // shown.
            Assert.Contains("6 kısa hareketi dene · Bu koşuda puan sayılmaz", game.Screen());
            game.Do("wait 4");
            Assert.Contains("EĞİTİM 1/6 · SOLA KAYDIR", game.Screen());
        }

        [Fact]
        public void LeavingTheAppPausesTheRunUntilContinue()
        {
            var game = Game.Returning().Do("wait 2", "click OYNA", "wait 5", "background", "wait 2");
            // Picks an obstacle more than 10 m ahead to show that motion stops during the pause.
            GameObject ahead = GameObject.FindGameObjectsWithTag("Obstacle").First(o => o.transform.position.z > 10f);
            float z = ahead.transform.position.z;
            int score = Manager.CurrentScore;
            Assert.Contains("OYUN DURAKLATILDI", game.Do("foreground", "wait 2").Screen());
            // Exact equality: while paused, no frame may move the obstacle or add score.
            Assert.Equal(z, ahead.transform.position.z);
            Assert.Equal(score, Manager.CurrentScore);
            game.Do("click DEVAM ET", "wait 0.5");
            Assert.DoesNotContain("OYUN DURAKLATILDI", game.Screen());
            Assert.True(ahead.transform.position.z < z && Manager.IsRunning);
        }
    }
}
