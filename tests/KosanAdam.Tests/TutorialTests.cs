using System.Linq;
using Xunit;

namespace KosanAdam.Tests
{
    public class TutorialTests
    {
        static string Lesson(Game game) => game.Screen().FirstOrDefault(l => l.StartsWith("EĞİTİM "));

        [Fact]
        public void ALessonCompletesOnItsOwnMoveOnly()
        {
            var game = new Game().Do("wait 2", "click OYNA", "wait 4");
            Assert.Equal("EĞİTİM 1/6 · SOLA KAYDIR", Lesson(game));
            game.Do("tap right", "wait 2");
            Assert.Equal("EĞİTİM 1/6 · SOLA KAYDIR", Lesson(game));
            game.Do("tap left", "wait 3");
            Assert.Equal("EĞİTİM 2/6 · SAĞA KAYDIR", Lesson(game));
        }
    }
}
