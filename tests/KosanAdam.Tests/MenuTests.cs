/*
 * Exercises the character and destination menus. Taps, swipes and clicks on a side card change the
 * selected runner, and the stage actor and gold ring follow the choice. The choice is kept across
 * a restart and decides which model runs. Saved preferences decide the starting runner, and a
 * destination whose scene is not ready cannot be chosen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace KosanAdam.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Maps the selection component's current index to its shown name, so the asserts compare
        /// names rather than indexes.
        /// </summary>
        static string Chosen() { var s = Object.FindFirstObjectByType<KosanAdamV091CharacterSelection>(); return s.CharacterName(s.SelectedCharacterIndex); }

        // The live actor standing in the middle slot of the menu stage, with the gold ring under it.
        static string StageActor() => GameObject.Find("KA0962_Selected").transform.GetChild(0).name;
        /// <summary>
        /// Centre x of the ring's LineRenderer bounds, compared with the stage actor's x to show
        /// that the ring sits under it.
        /// </summary>
        static float RingX() => GameObject.Find("KA0964_Selected_GoldRing").GetComponent<LineRenderer>().bounds.center.x;

        [Fact]
        public void KeysSwipesAndSideCardsChooseTheRunnerAndTheChoiceIsKept()
        {
            var game = Game.Returning().Do("wait 2");
            Assert.Equal("TELDAVIO", Chosen());
            game.Do("tap right", "wait 0.3");
            Assert.Equal("IXBETIA", Chosen());
            // A right swipe moves the other way from a right tap, bringing TELDAVIO back.
            game.Do("swipe right", "wait 0.3");
            Assert.Equal("TELDAVIO", Chosen());
            game.Do("click KEDİ", "wait 0.3");
            Assert.Equal("KEDİ", Chosen());
            Assert.Equal("KA0960_VisualOnly_KA_Character_kedi", StageActor());
            // Precision 2 lets the ring centre and the actor's x differ only within two-decimal
            // rounding.
            Assert.Equal(GameObject.Find("KA0962_Selected").transform.GetChild(0).position.x, RingX(), 2);

            // Restart reuses the same prefs file, so KEDİ must come back from it.
            game.Restart().Do("wait 2");
            Assert.Equal("KEDİ", Chosen());
            Assert.Contains("KEDİ", game.Screen());
            game.Do("click OYNA", "wait 2");
            var player = Object.FindFirstObjectByType<GameManager>().player.transform;
            // Among the player's children, only the chosen runner's model may be active.
            Assert.Equal(new[] { "KA_Character_kedi" }, player.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));
        }

        [Fact]
        public void TheSavedIdWinsOverTheSavedIndexUntilItNoLongerExists()
        {
            new Game("{\"KosanAdam.V094.CharacterId\":\"ixbetia\",\"KosanAdam.V091.SelectedCharacter\":2}").Do("wait 1");
            Assert.Equal("IXBETIA", Chosen());
            // An id that matches no runner falls back to the saved index, and index 2 gives KEDİ.
            new Game("{\"KosanAdam.V094.CharacterId\":\"eski\",\"KosanAdam.V091.SelectedCharacter\":2}").Do("wait 1");
            Assert.Equal("KEDİ", Chosen());
        }

        [Fact]
        public void ADestinationWithoutASceneInTheBuildCannotBeChosen()
        {
            var game = Game.Returning().Do("wait 2");
            string[] screen = game.Screen();
            Assert.Contains("SEÇİLDİ", screen);
            Assert.Contains("SAHNE HAZIR DEĞİL", screen);
            Assert.Contains(game.Output("click ESKİ İSTANBUL"), l => l.Contains("not interactable"));
            // The stored destination is still istiklal3d after the refused click.
            Assert.Equal("istiklal3d", PlayerPrefs.GetString(KosanAdamV0950WorldMenu.ChoiceKey));
        }
    }
}
