/*
 * Boots the game, checks the loaded save and that the lobby's main menu opens on the tutorial
 * item, then saves new progress and settings values and boots again to check both are read back,
 * with no frame errors after either stage.
 */
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class StartJobTests
    {
        [Fact]
        public void GameBootsToTheLobbysMainMenuAndASecondBootReadsTheSavesBack()
        {
            TestScene.Boot();
            Assert.True(Game.IsSaveLoaded);
            Assert.Contains("apprentice", Game.Progress.UnlockedContent);

            TestScene.ToLobby();
            var menu = Assert.IsType<MainMenuPanel>(GameLobby.CurrentPanel);
            Assert.True(menu.gameObject.activeInHierarchy);
            Assert.Equal("play tutorial", menu.MainMenuCarousel.CurrentItem.ButtonText.text);
            Assert.Same(menu.TutorialButton, menu.MainMenuCarousel.CurrentItem);
            Assert.Empty(FrameRunner.Errors);

            Game.Progress.UnlockPoints = 1234;
            Game.Progress.Save();
            Game.Settings.MaxFPS = 90;
            Game.Settings.Save();
            // The second boot is given Application.dataPath, and the asserts below expect the 1234
            // points and 90 FPS saved above.
            TestScene.Boot(Application.dataPath);
            Assert.Equal(1234, Game.Progress.UnlockPoints);
            Assert.Equal(90, Game.Settings.MaxFPS);
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
