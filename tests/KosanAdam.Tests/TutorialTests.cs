using System.Linq;
using UnityEngine;
using Xunit;

namespace KosanAdam.Tests
{
    public class TutorialTests
    {
        static string Lesson(Game game) => game.Screen().FirstOrDefault(l => l.StartsWith("EĞİTİM "));
        static GameManager Manager => Object.FindFirstObjectByType<GameManager>();
        // Lessons 2-6: a wrong move, then the lesson's own move (the coins come down the middle lane).
        static readonly (string wrong, string right, string wait, string next)[] Lessons =
        {
            ("tap space", "tap right", "wait 3", "EĞİTİM 3/6 · ZIPLA"),
            ("tap down", "tap space", "wait 3", "EĞİTİM 4/6 · AŞAĞI KAYDIR · KAY"),
            ("tap space", "tap down", "wait 3", "EĞİTİM 5/6 · ALTINLARI TOPLA"),
            ("tap left", "tap right", "wait 8", "EĞİTİM 6/6 · YUKARI KAYDIR · HIZLAN"),
            ("tap space", "tap up", "wait 2", "EĞİTİM TAMAMLANDI!"),
        };

        [Fact]
        public void ALessonCompletesOnItsOwnMoveOnly()
        {
            // A new prefs file means the first run starts with the tutorial.
            var game = new Game().Do("wait 2", "click OYNA", "wait 4");
            Assert.Equal("EĞİTİM 1/6 · SOLA KAYDIR", Lesson(game));
            // A right tap is the wrong move for lesson 1 and must not advance it.
            game.Do("tap right", "wait 2");
            Assert.Equal("EĞİTİM 1/6 · SOLA KAYDIR", Lesson(game));
            game.Do("tap left", "wait 3");
            Assert.Equal("EĞİTİM 2/6 · SAĞA KAYDIR", Lesson(game));
        }

        [Fact]
        public void EachLessonWaitsForItsMoveAndTheScoredRunStartsFromZero()
        {
            var game = new Game().Do("wait 2", "click OYNA", "wait 1");
            Assert.Contains("6 kısa hareketi dene · Bu koşuda puan sayılmaz", game.Screen());
            game.Do("wait 3", "tap left", "wait 3");
            foreach (var (wrong, right, wait, next) in Lessons)
            {
                string shown = Lesson(game);
                // The wrong move plus the lesson's wait must leave the same lesson shown.
                game.Do(wrong, wait);
                Assert.Equal(shown, Lesson(game));
                game.Do(right, wait);
                Assert.Equal(next, Lesson(game));
            }
            // Tutorial moves score nothing; the scored run starts at zero and only gains points
            // after the start message.
            Assert.Equal(0, Manager.CurrentScore);
            Assert.Contains("KOŞ! OYUN BAŞLADI", game.Do("wait 3").Screen());
            Assert.True(Manager.IsRunning);
            Assert.Equal(0, Manager.CurrentScore);
            game.Do("wait 2.5");
            Assert.True(Manager.CurrentScore > 0);
        }

        [Fact]
        public void OnceFinishedTheNextStartPlaysAtOnce()
        {
            // Finishing all six lessons records the tutorial as done in the prefs file, which
            // Restart keeps.
            var game = new Game().Do("wait 2", "click OYNA", "wait 4", "tap left", "wait 3", "tap right", "wait 3",
                "tap space", "wait 3", "tap down", "wait 11", "tap up", "wait 6");
            game.Restart().Do("wait 2", "click OYNA", "wait 1");
            Assert.True(Manager.IsRunning);
            Assert.False(Manager.GetComponent<KA10FirstRunTutorial>().IsTutorialActive);
            Assert.Null(Lesson(game));
        }
    }
}
