/*
 * Checks that RA100Language rebinds shown labels between Turkish (index 1) and English (index 2)
 * without a restart, and that Get and Tr hand back unknown keys and texts unchanged.
 */
using Xunit;

namespace KosanAdam.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ChangingTheLanguageRebindsTheShownLabels()
        {
            var game = new Game().Do("wait 2");
            Assert.Contains("OYNA", game.Screen());
            RA100Language.Select(2);
            Assert.Contains("PLAY", game.Screen());
            Assert.DoesNotContain("OYNA", game.Screen());
            RA100Language.Select(1);
            Assert.Contains("OYNA", game.Screen());
        }

        [Fact]
        public void AnUnknownKeyOrTextIsShownAsItIs()
        {
            new Game();
            Assert.Equal("no.such.key", RA100Language.Get("no.such.key"));
            Assert.Equal("Böyle bir metin yok", RA100Language.Tr("Böyle bir metin yok"));
            // A known key still resolves under the Turkish default.
            Assert.Equal("ADAM", RA100Language.Get("brand.second"));
        }
    }
}
